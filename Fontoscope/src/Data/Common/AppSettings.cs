namespace LordaNia.Common;

/// <summary>The "Settings" section of appsettings.json.</summary>
public class AppSettings
{
    public string ServiceUrl { get; set; } = "";
    public string CdnUrl { get; set; } = "";
    public string StoreUrl { get; set; } = "";

    // Store pages: StoreUrl + "fonts/<foundry>/<font>" or StoreUrl + "fonts/<foundry>"
    public string GetFontFamilyStoreUrl(string fontKey) => StoreUrl + fontKey;

    /// <summary>
    /// A null or empty foundry code gives "" rather than a bare store link.
    /// </summary>
    public string GetFoundryStoreUrl(string? foundryCode) =>
        string.IsNullOrEmpty(foundryCode) ? "" : StoreUrl + Gallery.Gallery.CombinePathParts(Gallery.Gallery.FontGalleryTopFolder, foundryCode);
}
