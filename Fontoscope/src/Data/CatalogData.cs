/*
 * Holds the font catalog in static state. Initialize fetches gallery.json and the service's
 * featured list, attaches each family's poster folder and keeps the result. SetCatalogViewItems,
 * Sort and Filter ask the service for another order or filter, map the answer back onto those kept
 * items and download thumbnails before publishing the view list. Initialize must succeed first,
 * because the view, Search and lookups only read the kept items.
 */
using System.Text.Json;
using Gallery;
using LordaNia.Common;

namespace LordaNia.Data;

/// <summary>The catalog: the gallery's poster images (gallery.json) joined with the service's font list.</summary>
public static class CatalogData
{
    /// <summary>
    /// Passed with the running count to Gallery.EnforceTaskCountLimit before each thumbnail
    /// download starts.
    /// </summary>
    private const int maxDownloads = 8;
    /// <summary>
    /// Empty until Initialize succeeds, so IsLoaded is false before then and also when the service
    /// returns an empty list.
    /// </summary>
    private static List<CatalogItem> catalogItems = [];
    /// <summary>
    /// The last sort and filter are kept so that Sort changes only the order and Filter changes
    /// only the filter.
    /// </summary>
    private static ServiceSortOrder sortOrder;
    private static ServiceFontFilter fontFilter;

    public static List<ImageSize> SizeVariants => Gallery.Gallery.DataImageSizeVariants;
    public static string ImageBaseUrl => Gallery.Gallery.ImageBaseUrl;

    /// <summary>The families shown that have posters, in the service's order; a new list each time.</summary>
    public static List<CatalogItem> CatalogViewItems { get; private set; } = [];

    internal static bool IsLoaded => catalogItems.Count > 0;

    /// <summary>Loads gallery.json and the service's font list: "" or an error text.</summary>
    public static async Task<string> Initialize()
    {
        byte[]? data = await Service.GetByteArray(Gallery.Gallery.DataCatalogUrl, false);
        DataGalleryCatalog? catalog = data == null ? null : Service.FromJson<DataGalleryCatalog>(data);
        var items = await GetFonts(ServiceSortOrder.Featured, ServiceFontFilter.All);
        // Either failure returns the error text and leaves the earlier state untouched.
        if (catalog == null || items == null)
        {
            return UI.TextWithInternetStatus(UI.CatalogFailed);
        }

        Gallery.Gallery.ImageBaseUrl = catalog.ImageBaseUrlJson;
        Gallery.Gallery.DataImageSizeVariants = catalog.SizeVariantsJson;
        Gallery.Gallery.Formats = catalog.FormatsJson;
        foreach (var item in items)
        {
            string key = Gallery.Gallery.GetFontKeyFromFontCode(item.FontCode);
            // A family without a folder gets no images, so it is left out of the view list.
            item.SetImages(key, catalog.Folders.GetValueOrDefault(key));
        }
        catalogItems = items;
        return "";
    }

    /// <summary>The service sorts and filters; the result, with thumbnails downloaded, becomes CatalogViewItems.</summary>
    public static async Task SetCatalogViewItems(ServiceSortOrder sortOrderParam, ServiceFontFilter fontFilterParam)
    {
        sortOrder = sortOrderParam;
        fontFilter = fontFilterParam;
        var fonts = await GetFonts(sortOrder, fontFilter) ?? [];
        // Codes missing from the kept items become null and are dropped, as are families without
        // posters.
        List<CatalogItem> items = [.. fonts.Select(f => CatalogItemFromFontCode(f.FontCode)).OfType<CatalogItem>().Where(i => i.CatalogImages.Count > 0)];

        List<Task> tasks = [];
        int countTasks = 0;
        foreach (var item in items)
        {
            countTasks = await Gallery.Gallery.EnforceTaskCountLimit(tasks, countTasks, maxDownloads);
            tasks.Add(SetThumbnail(item));
            countTasks++;
        }
        await Task.WhenAll(tasks);
        // The list is replaced only after every thumbnail task has ended, so readers never see a
        // half-filled list.
        CatalogViewItems = items;
    }

    public static Task Sort(ServiceSortOrder sortOrderParam) => SetCatalogViewItems(sortOrderParam, fontFilter);

    public static Task Filter(ServiceFontFilter fontFilterParam) => SetCatalogViewItems(sortOrder, fontFilterParam);

    /// <summary>Families whose family or foundry name contains the term; null for an empty term.</summary>
    public static List<CatalogItem>? Search(string? term) => string.IsNullOrWhiteSpace(term) ? null :
        [.. catalogItems.Where(i => i.FontFamily.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase)
            || i.Foundry.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase))];

    public static CatalogItem? CatalogItemFromFontCode(string fontCode) => catalogItems.Find(i => i.FontCode == fontCode);

    /// <summary>
    /// Enum names are lowercased: Featured and All give fonts?sort=featured&amp;filter=all.
    /// </summary>
    private static Task<List<CatalogItem>?> GetFonts(ServiceSortOrder sortOrderParam, ServiceFontFilter fontFilterParam) =>
        Service.GetJson<List<CatalogItem>>($"fonts?sort={sortOrderParam.ToString().ToLowerInvariant()}&filter={fontFilterParam.ToString().ToLowerInvariant()}");

    // The default poster at the small variant
    private static async Task SetThumbnail(CatalogItem item)
    {
        // Never null here, because view items have at least one image and the default index is
        // clamped into range.
        var image = item.GetDefaultImage()!;
        string url = Gallery.Gallery.GetImageUrl(SizeVariants, ImageBaseUrl, image.ImageKey, image.ImageSizes, DataImageHeightVariant.Small, DataImageFormat.Webp, out _, out _);
        // A failed download leaves ""; otherwise this is the path of the cached file.
        item.ImageFilePath = await Service.GetByteArray(url, true) != null ? Storage.GetCacheFilePath(url) : "";
    }
}
