/*
 * Tests the favorites store through its static API against the shared service: staging and saving
 * favorites, reading them back with Init, and signing in. They also cover activating fonts into
 * the registration folder, version checks, the account's fontset and the single-instance pipe.
 * Every test starts from the state the constructor builds. The tests rely on running one at a
 * time, because FontsetData, FontReg and the service store are static and shared.
 */
using FontService;
using LordaNia.Common;
using LordaNia.Data;
using LordaNia.FontRes;
using Microsoft.Maui.ApplicationModel;

namespace Fontoscope.Tests.Data;

/// <summary>
/// Joining the xUnit collection named Service keeps these tests from running in parallel with the
/// job tests, which change the same static data.
/// </summary>
[Collection("Service")]
public class FontsetDataTests
{
    /// <summary>
    /// The credentials the service accepts; the tests sign in with them and compare UserId with the
    /// e-mail.
    /// </summary>
    private const string email = "demo@fontstore.example";
    private const string pwd = "fontoscope";

    // Each test starts signed out, with no saved data and no registered fonts
    public FontsetDataTests()
    {
        FontsetData.SignOut();
        // The folder is created first because File.Delete throws when the directory is missing,
        // though not when only the file is.
        Directory.CreateDirectory(Storage.AppDataFolder);
        File.Delete(Path.Combine(Storage.AppDataFolder, "fontset.json"));
        // Init runs after the file is deleted, so it finds no saved favorites to read.
        FontsetData.Init();
        FontReg.UnregisterAllFonts();
        // The update-only test sets the subscription flag on the store, so it is cleared here.
        FontServiceApp.Store.Subscribed = false;
    }

    /// <summary>
    /// Turns style codes into saved favorites. Each code is looked up as a service font style and
    /// staged for addition, Save applies the staging, and the Favorite for each code is fetched
    /// back in the order of the codes.
    /// </summary>
    private static List<Favorite> AddFavorites(params string[] codes)
    {
        FontsetData.StagedForAddition.AddRange(codes.Select(c => FontsetData.GetServiceFontStyle(c, false)!));
        FontsetData.Save();
        return [.. codes.Select(c => FontsetData.GetFavorite(c)!)];
    }

    /// <summary>
    /// The file names are sorted, so the assertions do not depend on the order in which the
    /// directory lists them.
    /// </summary>
    private static string[] Registered() => [.. Directory.GetFiles(FontReg.FontFolder).Select(Path.GetFileName).Order()!];

    [Fact]
    public async Task Save_AppliesStaging_AndInitReadsItBack()
    {
        // The second favorite carries the family and style names from the service, and
        // LastAddition ends with the three new favorites in code order.
        var favorites = AddFavorites("northtype/aster/regular", "northtype/aster/bold", "inkwell/quill/bold");
        Assert.Equal(("Aster Sans", "Bold"), (favorites[1].FontFamily, favorites[1].FontStyle));
        Assert.Equal(favorites, FontsetData.LastAddition[^3..]);
        // A single Save applies a removal, an activation flag and a pangram size together.
        FontsetData.StagedForRemoval.Add("northtype/aster/regular");
        favorites[2].IsActive = true;
        FontsetData.PangramSize = 60;
        await FontsetData.Save();

        // In these two cases Init returns true while a saved favorite is active, and false once
        // the last active flag is cleared and saved.
        Assert.True(await FontsetData.Init());
        // The removed style is gone, and the remaining two keep their order.
        Assert.Equal(["northtype/aster/bold", "inkwell/quill/bold"], FontsetData.Favorites.Select(f => f.FontStyleCode));
        Assert.Equal(60, FontsetData.PangramSize);
        FontsetData.Favorites[1].IsActive = false;
        await FontsetData.Save();
        Assert.False(await FontsetData.Init());
    }

    [Fact]
    public async Task SignIn_WithRightAndWrongPassword()
    {
        // A failed sign-in returns the message and stays signed out. A successful one returns an
        // empty string.
        Assert.Equal("Wrong e-mail or password.", await FontsetData.SignIn(email, "wrong"));
        Assert.False(FontsetData.IsSignedIn);
        Assert.Equal("", await FontsetData.SignIn(email, pwd));
        Assert.True(FontsetData.IsSignedIn && Session.IsEligibleToSubscribe);
        Assert.Equal(email, FontsetData.UserId);
    }

    [Fact]
    public async Task Activate_RegistersSelectedAndActive_AndMarksRefusedToken()
    {
        var favorites = AddFavorites("northtype/aster/regular", "northtype/aster/bold", "inkwell/quill/bold");
        favorites[0].IsSelected = true;
        favorites[1].IsActive = true;

        // Without a sign-in, Activate fails and marks the selected favorite and the active one as
        // not authorized, and no file is written.
        Assert.False(await FontsetData.Activate());
        Assert.All(favorites[..2], f => Assert.Equal(UI.NotAuthorized, f.Info));
        Assert.Empty(Registered());

        await FontsetData.SignIn(email, pwd);
        Assert.True(await FontsetData.Activate());
        // After sign-in, the selected and the active favorites end registered and active with
        // empty info, while the third stays out. Each file name is the style code with slashes
        // turned into underscores, plus .ttf.
        Assert.Equal([true, true, false], favorites.Select(f => f.IsRegistered && f.IsActive && f.Info == ""));
        Assert.Equal(["northtype_aster_bold.ttf", "northtype_aster_regular.ttf"], Registered());
    }

    [Fact]
    public async Task ActivateRequestUpdateOnly_RefreshesSessionOnly()
    {
        var favorite = AddFavorites("northtype/aster/regular")[0];
        favorite.IsSelected = true;
        await FontsetData.SignIn(email, pwd);
        FontServiceApp.Store.Subscribed = true;

        // With requestUpdateOnly the call refreshes the session, which picks up the subscription
        // set on the store, but it neither registers nor activates the selected favorite.
        Assert.True(await FontsetData.Activate(requestUpdateOnly: true));
        Assert.True(Session.IsSubscribed);
        Assert.False(favorite.IsRegistered || favorite.IsActive);
        Assert.Empty(Registered());
    }

    [Fact]
    public async Task DeactivateAndRemoveFavorites_Unregister()
    {
        var favorites = AddFavorites("northtype/aster/regular", "northtype/aster/bold");
        favorites.ForEach(f => f.IsSelected = true);
        await FontsetData.SignIn(email, pwd);
        await FontsetData.Activate();
        favorites[1].IsSelected = false;

        // Deactivate acts only on selected favorites. The deselected one stays registered until
        // RemoveFavorites takes it out, which also deletes its file.
        await FontsetData.Deactivate();
        Assert.False(favorites[0].IsActive || favorites[0].IsRegistered);
        Assert.Equal(["northtype_aster_bold.ttf"], Registered());
        await FontsetData.RemoveFavorites([favorites[1]]);
        Assert.Empty(Registered());
    }

    /// <summary>
    /// Each row raises the service version and the minimum version by that many major versions
    /// above the app's own. A newer version offers an update, and a newer minimum makes the update
    /// mandatory.
    /// </summary>
    [Theory]
    [InlineData(0, 0, false, false)]
    [InlineData(1, 0, true, false)]
    [InlineData(1, 1, true, true)]
    public async Task Config_ComparesAppWithServiceVersions(int versionStep, int minVersionStep, bool update, bool mandatory)
    {
        var app = Version.Parse(AppInfo.Current.VersionString);
        // Version reports Build as -1 for a two-part string, and the three-part constructor
        // rejects negatives. Example: app 1.2 with step 1 gives 2.2.0.
        string Step(int step) => new Version(app.Major + step, app.Minor, Math.Max(app.Build, 0)).ToString();
        var store = FontServiceApp.Store;
        (string version, string minVersion) = (store.Version, store.MinVersion);
        (store.Version, store.MinVersion) = (Step(versionStep), Step(minVersionStep));
        // The store is shared by every test in the collection, so its versions are restored even
        // when an assertion fails.
        try
        {
            Assert.Equal(update, await Config.Get(true));
            Assert.Equal(mandatory, Config.MandatoryUpdate);
            // The app page URL reaches ServiceData from the store.
            Assert.Equal(store.UrlAppPage, ServiceData.UrlAppPage);
        }
        finally
        {
            (store.Version, store.MinVersion) = (version, minVersion);
        }
    }

    [Fact]
    public async Task GetServiceFontset_SignedInAndNot()
    {
        // Signed out, the fontset is empty and comes with the not-authorized error. Signed in, it
        // equals the account's fontset on the store, with a null error.
        var (codes, error) = await ServiceFontset.GetServiceFontset();
        Assert.Equal(("", UI.NotAuthorized), (string.Join(" ", codes), error));
        await FontsetData.SignIn(email, pwd);
        (codes, error) = await ServiceFontset.GetServiceFontset();
        Assert.Equal((string.Join(" ", FontServiceApp.Store.Account.Fontset), null), (string.Join(" ", codes), error));
    }

    [Fact]
    public void PipeInitServer_RefusesASecondServer()
    {
        // The first server takes the pipe and a second one in the same process is refused. The
        // finally releases the pipe, because a started app quits when the pipe is already held.
        Assert.True(Pipe.InitServer());
        try
        {
            Assert.False(Pipe.InitServer());
        }
        finally
        {
            ServiceFixture.ReleasePipe();
        }
    }
}
