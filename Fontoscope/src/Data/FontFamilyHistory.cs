using LordaNia.Common;

namespace LordaNia.Data;

/// <summary>The families seen on the posters page, with a current position; past the newest one comes the slideshow.</summary>
public class FontFamilyHistory(AppSettings? appSettings)
{
    private readonly List<CatalogItem> items = [];
    /// <summary>
    /// -1 while empty; otherwise an index into items.
    /// </summary>
    private int current = -1;

    /// <summary>Appends the item and makes it current; for null the family after the newest one in CatalogViewItems.</summary>
    public CatalogItem? SetCurrentItem(CatalogItem? item)
    {
        item ??= GetFollowingItem();
        if (item != null)
        {
            // Duplicates are kept: a family seen twice appears twice.
            items.Add(item);
            current = items.Count - 1;
        }
        return item;
    }

    public CatalogItem? GetCurrentItem() => current >= 0 ? items[current] : null;

    public bool PeekPrev() => current > 0;

    public CatalogItem? GetPrevItem() => PeekPrev() ? items[--current] : null;

    /// <summary>
    /// Past the newest entry a following family is appended, so going forward keeps working while
    /// the view has items.
    /// </summary>
    public CatalogItem? GetNextItem() => current < items.Count - 1 ? items[++current] : SetCurrentItem(null);

    public (string, string) GetFontFamily() => (GetCurrentItem()?.FontFamily ?? "", GetCurrentItem()?.Foundry ?? "");

    public string GetItemStoreUrl() => GetCurrentItem() is CatalogItem item && appSettings != null
        ? appSettings.GetFontFamilyStoreUrl(Gallery.Gallery.GetFontKeyFromFontCode(item.FontCode)) : "";

    public string GetItemFoundryStoreUrl() => GetCurrentItem() is CatalogItem item && appSettings != null
        ? appSettings.GetFoundryStoreUrl(Gallery.Gallery.GetFoundryCodeFromFontCode(item.FontCode)) : "";

    private CatalogItem? GetFollowingItem()
    {
        var view = CatalogData.CatalogViewItems;
        // The newest family's place in the view; -1 when it is not there, which restarts at the
        // first family.
        int newest = items.Count > 0 ? view.FindIndex(i => i.FontCode == items[^1].FontCode) : -1;
        // Wraps around, e.g. the newest at index 9 of 10 gives index 0.
        return view.Count > 0 ? view[(newest + 1) % view.Count] : null;
    }
}
