using System.Globalization;
using LordaNia.Common;

namespace LordaNia.Data;

/// <summary>The service's addresses: from the settings, and the web addresses from the service's config.</summary>
public static class ServiceData
{
    public static string ServiceUrl { get; private set; } = "";
    public static string UrlAppPage { get; internal set; } = "";
    public static string UrlSubscribe { get; internal set; } = "";
    public static string UrlSignUp { get; internal set; } = "";
    public static string UrlSiteCatalog { get; internal set; } = "";
    public static string UrlRemoteFavorites { get; internal set; } = "";

    /// <summary>Takes the settings: the service's address, and the CDN's for Gallery.</summary>
    public static void Init(AppSettings appSettings)
    {
        ServiceUrl = appSettings.ServiceUrl;
        Gallery.Gallery.CdnUrl = appSettings.CdnUrl;
        // This is plain concatenation, so CdnUrl must end with the separator the file name needs.
        Gallery.Gallery.DataCatalogUrl = appSettings.CdnUrl + Gallery.Gallery.DataCatalogFileName;
    }

    /// <summary>
    /// InvariantCulture keeps the decimal point of scale as "." on any device locale. Only the text
    /// is escaped. ServiceUrl is joined with no separator, so it must end with "/".
    /// </summary>
    public static string GetPangramUrl(int fontStyleId, string text, double scale, int maxWidth, int size) =>
        string.Create(CultureInfo.InvariantCulture,
            $"{ServiceUrl}pangram?id={fontStyleId}&text={Uri.EscapeDataString(text)}&scale={scale}&width={maxWidth}&size={size}");
}
