/*
 * Keeps the user's favorites and preferences in one State object that mirrors fontset.json. Init
 * loads it, and every preference setter, Save, sign-in and Cleanup rewrite the whole file through
 * Write. Favorites change in two steps: pages stage additions and removals, and Save applies them.
 * The sign-in token lives only in memory and authorizes the session and font calls, whose files
 * FontReg writes; names and styles come from CatalogData, so calls that depend on the catalog need
 * it loaded.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using LordaNia.Common;
using LordaNia.FontRes;

namespace LordaNia.Data;

/// <summary>The user's fontset (favorites) and preferences, saved as JSON in the app data folder; the session's sign-in.</summary>
public static class FontsetData
{
    /// <summary>
    /// Serializes Write, so two writers cannot interleave copying Favorites and writing the file.
    /// </summary>
    private static readonly Lock writeLock = new();
    private static State state = new();

    public static ObservableCollection<Favorite> Favorites { get; } = [];
    /// <summary>
    /// Staged additions are catalog styles, while staged removals are only style codes; Save
    /// empties both.
    /// </summary>
    public static List<ServiceFontStyle> StagedForAddition { get; } = [];
    public static List<string> StagedForRemoval { get; } = [];

    /// <summary>The favorites the last Save added (the Fontset page preselects them).</summary>
    public static List<Favorite> LastAddition { get; } = [];

    /// <summary>
    /// Each setter rewrites the whole file at once.
    /// </summary>
    public static ServiceSortOrder SortOrder { get => state.SortOrder; set { state.SortOrder = value; Write(); } }
    public static string Pangram { get => state.Pangram; set { state.Pangram = value; Write(); } }
    public static int PangramSize { get => state.PangramSize; set { state.PangramSize = value; Write(); } }
    public static bool HintActivation { get => state.HintActivation; set { state.HintActivation = value; Write(); } }
    public static bool HintMoreInfo { get => state.HintMoreInfo; set { state.HintMoreInfo = value; Write(); } }
    public static bool HintFavoritesManage { get => state.HintFavoritesManage; set { state.HintFavoritesManage = value; Write(); } }
    public static bool HintFavoritesNavigate { get => state.HintFavoritesNavigate; set { state.HintFavoritesNavigate = value; Write(); } }
    public static bool TermsAccepted => state.TermsAccepted;

    /// <summary>The e-mail of the last sign-in.</summary>
    public static string UserId { get => state.UserId; private set { state.UserId = value; Write(); } }

    /// <summary>
    /// Token is never saved, so every start begins signed out while UserId keeps the last e-mail.
    /// </summary>
    public static bool IsSignedIn => Token != null;

    internal static string? Token { get; private set; }

    private static string FilePath => Path.Combine(Storage.AppDataFolder, "fontset.json");

    /// <summary>Loads the saved data; true when a favorite is active (its font must be registered again).</summary>
    public static Task<bool> Init()
    {
        try
        {
            // A missing file, a read error or bad JSON all fall back to defaults, and so does a
            // JSON null.
            state = JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath)) ?? new();
        }
        catch (Exception e) when (e is IOException or JsonException)
        {
            state = new();
        }
        // Cleared first, so calling Init again does not duplicate favorites.
        Favorites.Clear();
        foreach (var favorite in state.Favorites)
        {
            Favorites.Add(favorite);
        }
        // IsRegistered is not saved, so loaded favorites start unregistered and active ones need
        // Activate.
        return Task.FromResult(Favorites.Any(f => f.IsActive));
    }

    /// <summary>Applies the staged additions and removals, then writes.</summary>
    public static Task Save()
    {
        // Where runs lazily, so a code staged twice is checked after its first addition and added
        // only once.
        foreach (var style in StagedForAddition.Where(s => GetFavorite(s.FontStyleCode) == null))
        {
            // The family name comes from the catalog, and is "" when the catalog lacks the style.
            var favorite = new Favorite { FontStyleCode = style.FontStyleCode, FontFamily = Find(style.FontStyleCode).Item?.FontFamily ?? "", FontStyle = style.FontStyle };
            Favorites.Add(favorite);
            LastAddition.Add(favorite);
        }
        // Copied to a list first, because removing from the collection while enumerating it would
        // throw.
        var removed = Favorites.Where(f => StagedForRemoval.Contains(f.FontStyleCode)).ToList();
        // Files are deleted first, and fc-cache runs only when a file was actually deleted.
        if (Unregister(removed))
        {
            FontReg.NotifyFontChange();
        }
        foreach (var favorite in removed)
        {
            Favorites.Remove(favorite);
        }
        StagedForAddition.Clear();
        StagedForRemoval.Clear();
        Write();
        return Task.CompletedTask;
    }

    public static Favorite? GetFavorite(string fontStyleCode) => Favorites.FirstOrDefault(f => f.FontStyleCode == fontStyleCode);

    /// <summary>The catalog's style (with copy: a separate copy whose FontStyle also names the family); null when the catalog lacks it.</summary>
    public static ServiceFontStyle? GetServiceFontStyle(string fontStyleCode, bool copy)
    {
        var (item, style) = Find(fontStyleCode);
        // With copy, family Inter and style Bold give the FontStyle "Inter Bold"; item is non-null
        // whenever style is.
        return style == null || !copy ? style
            : new ServiceFontStyle { FontStyleCode = style.FontStyleCode, FontStyleId = style.FontStyleId, FontStyle = item!.FontFamily + " " + style.FontStyle };
    }

    /// <summary>Takes the names from the catalog and marks favorites it no longer has; false while the catalog is not loaded.</summary>
    public static bool ValidateFavorites()
    {
        // Without the catalog, Find finds nothing and every favorite would be marked as gone.
        if (!CatalogData.IsLoaded)
        {
            return false;
        }

        foreach (var favorite in Favorites)
        {
            var (item, style) = Find(favorite.FontStyleCode);
            if (item != null && style != null)
            {
                favorite.FontFamily = item.FontFamily;
                favorite.FontStyle = style.FontStyle;
            }
            else
            {
                favorite.Info = UI.NotInCatalog;
            }
        }
        return true;
    }

    public static void SetTermsAccepted()
    {
        state.TermsAccepted = true;
        Write();
    }

    /// <summary>"" or the refusal text.</summary>
    public static async Task<string> SignIn(string email, string pwd)
    {
        // The body makes this a POST, and web defaults name the fields email and password.
        var (status, body) = await Service.Call("signin", null, new { email, password = pwd });
        var answer = status == 200 ? Service.FromJson<SessionAnswer>(body) : null;
        if (answer?.Token == null)
        {
            // On 401 this is the service's own error text if its body parses, otherwise the
            // generic text; other failures get the connection status added.
            return status == 401 ? Service.FromJson<ErrorAnswer>(body)?.Error ?? UI.SignInFailed : UI.TextWithInternetStatus(UI.SignInFailed);
        }

        Token = answer.Token;
        Session.Set(answer);
        UserId = email;
        return "";
    }

    public static void SignOut()
    {
        // Only forgets the token and the flags; no font file is touched here.
        Token = null;
        Session.Set(null);
    }

    /// <summary>Refreshes the session; unless requestUpdateOnly, registers each selected or active favorite's font. True when all went well.</summary>
    public static async Task<bool> Activate(bool requestUpdateOnly = false)
    {
        var (status, body) = await Service.Call("session", Token);
        if (status == 200)
        {
            // An unreadable body clears the flags through Session.Set(null).
            Session.Set(Service.FromJson<SessionAnswer>(body));
        }
        // ok starts from the result of the session call, and any failed download also turns it
        // false.
        bool ok = status == 200;
        if (requestUpdateOnly)
        {
            return ok;
        }

        // A snapshot of favorites that are selected or active and not yet registered; registered
        // ones are skipped, so repeat calls download only what is missing.
        foreach (var favorite in Favorites.Where(f => (f.IsSelected || f.IsActive) && !f.IsRegistered).ToList())
        {
            // The code is escaped, so foundry/font/style is sent as foundry%2Ffont%2Fstyle.
            var (fontStatus, font) = await Service.Call("font?code=" + Uri.EscapeDataString(favorite.FontStyleCode), Token);
            if (fontStatus == 200)
            {
                FontReg.RegisterFont(FontFileName(favorite), font);
                // Init checks IsActive on the next start to decide whether to register the font
                // again.
                favorite.IsActive = favorite.IsRegistered = true;
                favorite.Info = "";
            }
            else
            {
                // A failed download shows its reason on the favorite, and the loop goes on with
                // the others.
                favorite.Info = Service.ErrorText(fontStatus, UI.FontDownloadFailed);
                ok = false;
            }
        }
        return ok;
    }

    /// <summary>Unregisters the selected active favorites.</summary>
    public static Task Deactivate()
    {
        // IsActive is cleared for each selected active favorite, while Unregister deletes files
        // only for the registered ones.
        var favorites = Favorites.Where(f => f.IsSelected && f.IsActive).ToList();
        Unregister(favorites);
        foreach (var favorite in favorites)
        {
            favorite.IsActive = false;
        }
        return Task.CompletedTask;
    }

    /// <summary>Unregisters the favorites (the caller removes them from Favorites).</summary>
    public static Task RemoveFavorites(List<Favorite> favorites)
    {
        Unregister(favorites);
        return Task.CompletedTask;
    }

    /// <summary>Removes the font files a previous run left registered.</summary>
    public static Task UnregisterAllFontFiles()
    {
        // fc-cache runs only when a leftover file was deleted.
        if (FontReg.UnregisterAllFonts())
        {
            FontReg.NotifyFontChange();
        }
        return Task.CompletedTask;
    }

    /// <summary>On sign-out: IsActive stays, so the next sign-in registers them again.</summary>
    public static Task UnregisterAllActiveFavorites()
    {
        if (Unregister(Favorites))
        {
            FontReg.NotifyFontChange();
        }
        return Task.CompletedTask;
    }

    public static void Cleanup()
    {
        // Unregisters every font but keeps IsActive, so the saved file still marks these fonts for
        // the next start.
        if (Unregister(Favorites))
        {
            FontReg.NotifyFontChange();
        }
        Write();
    }

    private static (CatalogItem? Item, ServiceFontStyle? Style) Find(string fontStyleCode)
    {
        // The style code yields the family's font code, which is matched exactly against the
        // loaded catalog.
        var item = CatalogData.CatalogItemFromFontCode(Gallery.Gallery.GetFontCodeFromFontStyleCode(fontStyleCode) ?? "");
        return (item, item?.FontStyles.Find(s => s.FontStyleCode == fontStyleCode));
    }

    /// <summary>
    /// Slashes become underscores: foundry/font/style gives foundry_font_style.ttf.
    /// </summary>
    private static string FontFileName(Favorite favorite) => favorite.FontStyleCode.Replace('/', '_') + ".ttf";

    // Unregisters the registered ones; true when there was one
    private static bool Unregister(IEnumerable<Favorite> favorites)
    {
        bool any = false;
        foreach (var favorite in favorites.Where(f => f.IsRegistered))
        {
            FontReg.UnregisterFont(FontFileName(favorite));
            // Cleared so that a second call finds nothing to delete.
            favorite.IsRegistered = false;
            any = true;
        }
        return any;
    }

    private static void Write()
    {
        lock (writeLock)
        {
            // The collection is copied into state on each write, so the file always holds the
            // current favorites.
            state.Favorites = [.. Favorites];
            Directory.CreateDirectory(Storage.AppDataFolder);
            // Serialized without options, so the C# property names are used except for the code
            // and name keys of Favorite's base class; ignored properties such as Info and
            // IsSelected are left out.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(state));
        }
    }

    /// <summary>
    /// Defaults apply on a first start: all hints on, an empty pangram, size 48 and terms not
    /// accepted.
    /// </summary>
    private sealed class State
    {
        public List<Favorite> Favorites { get; set; } = [];
        public ServiceSortOrder SortOrder { get; set; }
        public string Pangram { get; set; } = "";
        public int PangramSize { get; set; } = UI.DefaultPangramSize;
        public bool HintActivation { get; set; } = true;
        public bool HintMoreInfo { get; set; } = true;
        public bool HintFavoritesManage { get; set; } = true;
        public bool HintFavoritesNavigate { get; set; } = true;
        public bool TermsAccepted { get; set; }
        public string UserId { get; set; } = "";
    }
}
