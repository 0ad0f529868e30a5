/*
 * Fetches the service's config once and derives the update flags and web addresses from it,
 * storing the addresses in ServiceData.
 */
using LordaNia.Data;

namespace LordaNia.Common;

/// <summary>The service's configuration: app versions, remote favorites and web addresses.</summary>
public static class Config
{
    private static bool loaded;

    public static bool Update { get; private set; }
    public static bool MandatoryUpdate { get; private set; }
    public static bool RemoteFavorites { get; private set; }

    /// <summary>Reads the configuration once (again with refresh); true when a newer app version is out.</summary>
    public static async Task<bool> Get(bool refresh = false)
    {
        // Later calls return the cached flag without sending a request.
        if (loaded && !refresh)
        {
            return Update;
        }

        var config = await Service.GetJson<ConfigAnswer>("config");
        if (config == null)
        {
            // A failed call keeps the old values and leaves loaded false, so the next call asks
            // again.
            return Update;
        }

        var app = Version.Parse(AppInfo.Current.VersionString);
        // A service version of 2.1 against an app version of 2.0.3 gives true; an unparsable
        // version gives false.
        Update = Version.TryParse(config.Version, out var version) && version > app;
        // The update is mandatory only when the app is older than the minimum; a missing minimum
        // never forces it.
        MandatoryUpdate = Version.TryParse(config.MinVersion, out var minVersion) && app < minVersion;
        RemoteFavorites = config.RemoteFavorites;
        ServiceData.UrlAppPage = config.UrlAppPage ?? "";
        ServiceData.UrlSubscribe = config.UrlSubscribe ?? "";
        ServiceData.UrlSignUp = config.UrlSignUp ?? "";
        ServiceData.UrlSiteCatalog = config.UrlSiteCatalog ?? "";
        ServiceData.UrlRemoteFavorites = config.UrlRemoteFavorites ?? "";
        loaded = true;
        return Update;
    }

    private record ConfigAnswer(string? Version, string? MinVersion, bool RemoteFavorites, string? UrlAppPage, string? UrlSubscribe,
        string? UrlSignUp, string? UrlSiteCatalog, string? UrlRemoteFavorites);
}
