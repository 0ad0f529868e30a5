/*
 * Drives the whole app through TextScreen. Each test builds the MAUI app, waits for it to settle,
 * and sends text commands such as tap, type and size. It then checks the rendered text of the
 * current page, the font registration folder and the saved fontset file. The constructor resets
 * the shared static data so that each start sees what a new process would. Items and Families
 * parse the rendered list rows.
 */
using FontService;
using LordaNia;
using LordaNia.Common;
using LordaNia.Data;
using LordaNia.FontRes;
using MauiHost;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace Fontoscope.Tests.Jobs;

// The jobs of the app, each from its start on the stand-in host as a user runs them, against the stand-in service
[Collection("Service")]
public class JobTests
{
    private const string email = "demo@fontstore.example";
    /// <summary>
    /// Its Root is the service address that Start points the app at, unless a test passes another.
    /// </summary>
    private readonly ServiceFixture service;

    // Each test is a new run of the app: what a new process has, no saved data, no registered fonts
    public JobTests(ServiceFixture service)
    {
        this.service = service;
        // A test may have pointed the app elsewhere, so the fixture's root is restored.
        ServiceFixture.PointAt(service.Root);
        // A pipe still held from an earlier test would make the next app quit as a second
        // instance.
        ServiceFixture.ReleasePipe();
        // Opening a styles page changes the remembered details view, so it is reset here and a
        // family opens on its posters page again.
        UI.FontDetailsRoute = "FontFamilyPage";
        FontsetData.SignOut();
        Directory.CreateDirectory(Storage.AppDataFolder);
        File.Delete(Path.Combine(Storage.AppDataFolder, "fontset.json"));
        // A constructor cannot await, so Init and Config.Get are waited on synchronously.
        FontsetData.Init().Wait();
        FontReg.UnregisterAllFonts();
        // Equal version and minimum mean no update is offered. Config.Get then takes them in, so a
        // version left by an earlier test has no effect.
        FontServiceApp.Store.Version = FontServiceApp.Store.MinVersion = "1.0.0";
        Config.Get(true).Wait();
    }

    private TextScreen Start(string? root = null)
    {
        // The service is pointed at after CreateMauiApp and before the screen is made. Waiting for
        // quiet lets the first Render show the settled page.
        var app = MauiProgram.CreateMauiApp();
        ServiceFixture.PointAt(root ?? service.Root);
        var screen = new TextScreen(app);
        TextScreen.WaitForQuiet();
        return screen;
    }

    private static string Run(TextScreen screen, params string[] commands)
    {
        foreach (var command in commands)
        {
            // Every command must be accepted, and the failing command becomes the assertion
            // message.
            Assert.True(screen.Execute(command), command);
        }
        return screen.Render();
    }

    /// <summary>
    /// List rows render as two spaces, a dash and a space, and that four-character prefix is
    /// stripped.
    /// </summary>
    private static string[] Items(string screen) =>
        [.. screen.Split(Environment.NewLine).Where(line => line.StartsWith("  - ")).Select(line => line[4..])];

    /// <summary>
    /// Fields in a row are separated by two spaces and the family is the last field. For example,
    /// "image 990x660  Name" gives "Name".
    /// </summary>
    private static string[] Families(string screen) => [.. Items(screen).Select(item => item.Split("  ")[^1])];

    private static void AddFavorites(params string[] codes)
    {
        FontsetData.StagedForAddition.AddRange(codes.Select(code => FontsetData.GetServiceFontStyle(code, false)!));
        FontsetData.Save().Wait();
        // Clearing LastAddition means the started app sees these favorites as already saved, with
        // no recent additions.
        FontsetData.LastAddition.Clear();
    }

    /// <summary>
    /// GetFiles would throw on a missing folder, so that case counts as no fonts.
    /// </summary>
    private static string[] RegisteredFonts() => Directory.Exists(FontReg.FontFolder) ? Directory.GetFiles(FontReg.FontFolder) : [];

    // A family without posters opens on its styles page
    private static string OpenFromSearch(TextScreen screen, string family) =>
        Run(screen, "tap Search", $"type entrySearch {family}", $"tap {family}");

    /// <summary>
    /// Fills the sign-in form on the current page and taps Sign In. The password defaults to the
    /// one the service accepts.
    /// </summary>
    private static string SignIn(TextScreen screen, string pwd = "fontoscope") =>
        Run(screen, $"type entryEmail {email}", $"type entryPassword {pwd}", "tap Sign In");

    [Fact]
    public void Start_UnregistersLeftoverFonts_AndShowsTheCatalog()
    {
        Directory.CreateDirectory(FontReg.FontFolder);
        // Four bytes are enough, since the file only has to be gone after start.
        File.WriteAllBytes(Path.Combine(FontReg.FontFolder, "leftover.ttf"), [0, 1, 0, 0]);

        var screen = Start();

        var shown = screen.Render();
        // The six families show in featured order, each drawn with an image, and none is
        // registered. The app has not asked to quit.
        Assert.StartsWith("== //CatalogPage", shown);
        Assert.Equal(["Marlowe Text", "Aster Sans", "Quill Script", "Marquee Display", "Fjord Grotesk", "Boulevard Stencil"], Families(shown));
        Assert.All(Items(shown), item => Assert.StartsWith("image ", item));
        Assert.Empty(RegisteredFonts());
        Assert.False(screen.QuitRequested.IsCompleted);
    }

    [Fact]
    public void Start_QuitsWhenAnotherInstanceRuns()
    {
        // Holding the pipe here makes the started app the second instance, which requests a quit.
        Assert.True(Pipe.InitServer());

        var screen = Start();

        Assert.True(screen.QuitRequested.IsCompleted);
    }

    [Fact]
    public void Start_WithoutConnection_TheLoadingPageSaysSo()
    {
        // Nothing answers at this address, so the loading page shows only the no-internet message.
        var screen = Start("http://127.0.0.1:9/");

        Assert.Equal(UI.InitFailedNoInternet, screen.Render());
    }

    [Fact]
    public void Catalog_ColumnsFollowTheWindowWidth()
    {
        var screen = Start();

        var shown = screen.Render();
        // The default window gives three columns, 800 wide gives two, and 3000 wide gives six.
        Assert.Contains("(3 columns)", shown);
        Assert.Equal(6, Items(shown).Length);
        Assert.Contains("(2 columns)", Run(screen, "size 800 600"));
        Assert.Contains("(6 columns)", Run(screen, "size 3000 800"));
    }

    [Fact]
    public void Sort_OrdersTheCatalog_AndIsRemembered()
    {
        var shown = Run(Start(), "tap Sort: Featured", "tap Alphabet");

        string[] alphabet = ["Aster Sans", "Boulevard Stencil", "Fjord Grotesk", "Marlowe Text", "Marquee Display", "Quill Script"];
        Assert.Equal(alphabet, Families(shown));
        // A new start keeps the chosen sort, showing its label and the same order.
        shown = Start().Render();
        Assert.Contains("[Sort: Alphabet]", shown);
        Assert.Equal(alphabet, Families(shown));
    }

    [Fact]
    public void Filter_ShowsOneStyleOfFamilies()
    {
        var shown = Run(Start(), "tap Style: All", "tap Script");

        Assert.Contains("[Style: Script]", shown);
        // Filtering to the Script style leaves a single family.
        Assert.Equal(["Quill Script"], Families(shown));
    }

    [Fact]
    public void Search_FindsFoundryFamilies_AndOpensOne()
    {
        var screen = Start();

        var shown = Run(screen, "tap Search", "type entrySearch Parade");
        // Searching a foundry name lists its families, each followed by three spaces and "by" with
        // the foundry.
        Assert.Contains("Marquee Display   by Parade Letters", Items(shown));
        Assert.Contains("Boulevard Stencil   by Parade Letters", Items(shown));

        shown = Run(screen, "tap Boulevard Stencil");
        // A family with posters opens on its posters page, which also names the foundry.
        Assert.StartsWith("== //CatalogPage/FontFamilyPage", shown);
        Assert.Contains("Parade Letters", shown);
    }

    [Fact]
    public void OpenFamily_PostersOrStyles_AsItHasPosters_OrWasLastUsed()
    {
        var screen = Start();

        // Once Styles is chosen, the next family opens on styles, and choosing Posters there makes
        // families open on posters again.
        Assert.StartsWith("== //CatalogPage/FontFamilyPage", Run(screen, "tap Aster Sans"));
        Assert.StartsWith("== //CatalogPage/FontStylesPage", Run(screen, "tap Styles"));
        Run(screen, "tap ←");
        Assert.StartsWith("== //CatalogPage/FontStylesPage", Run(screen, "tap Marlowe Text"));
        Run(screen, "tap Posters", "tap Back");
        Assert.StartsWith("== //CatalogPage/FontFamilyPage", Run(screen, "tap Marlowe Text"));
        Run(screen, "tap Back");
        Assert.StartsWith("== //CatalogPage/FontStylesPage", OpenFromSearch(screen, "Ribbon Hand"));
        // A family without posters is no choice of view: the next family opens on its posters again
        Run(screen, "tap ←");
        Assert.StartsWith("== //CatalogPage/FontFamilyPage", Run(screen, "tap Aster Sans"));
    }

    [Fact]
    public void CatalogButtons_Help_WebCatalog_Favorites()
    {
        // Help and Web Catalog only open the browser, which the rendered text records. Favorites
        // then opens the empty fontset page.
        var shown = Run(Start(), "tap Help", "tap Web Catalog", "tap Favorites");

        Assert.Contains("browser: https://fontstore.example/fontoscope", shown);
        Assert.Contains("browser: https://fontstore.example/catalog", shown);
        Assert.StartsWith("== //CatalogPage/FontsetPage", shown);
        Assert.Contains(UI.NoFavorites, shown);
    }

    [Fact]
    public void Posters_ImagesFamiliesSlideshowAndLinks()
    {
        var screen = Start();

        var shown = Run(screen, "tap Aster Sans");
        // On the first poster of the first family, both backward buttons are disabled. The two
        // posters share the 660 height but differ in width, and > disables itself on the last one.
        Assert.Contains("[<] (disabled)", shown);
        Assert.Contains("[Prev] (disabled)", shown);
        Assert.Contains("image 990x660", shown);
        Assert.Contains("image 1173x660", Run(screen, "tap >"));
        Assert.Contains("[>] (disabled)", Run(screen, "tap >"));
        Assert.Contains("[<] (disabled)", Run(screen, "tap <", "tap <"));

        // Next and Prev move between families, and Prev is disabled again back on the first.
        Assert.Contains("Quill Script", Run(screen, "tap Next"));
        Assert.Contains("Aster Sans", shown = Run(screen, "tap Prev"));
        Assert.Contains("[Prev] (disabled)", shown);

        // The slideshow goes on from the newest family seen
        shown = Run(screen, "tap ▶");
        Assert.Contains("[⏸]", shown);
        Assert.Contains("Marquee Display", shown);
        Assert.Contains("[▶]", Run(screen, "tap ⏸"));

        // Tapping the family name and then the foundry name opens each one's web page.
        shown = Run(screen, "tap Marquee Display", "tap Parade Letters");
        Assert.Contains("browser: https://fontstore.example/fonts/parade/marquee", shown);
        Assert.Contains("browser: https://fontstore.example/fonts/parade", shown);

        // Styles opens for the family shown, Posters comes back, and Back ends on the catalog
        // root, whose header line holds no further route.
        Assert.StartsWith("== //CatalogPage/FontStylesPage", shown = Run(screen, "tap Styles"));
        Assert.Contains("[Marquee Display]", shown);
        Assert.StartsWith("== //CatalogPage/FontFamilyPage", Run(screen, "tap Posters"));
        Assert.StartsWith("== //CatalogPage" + Environment.NewLine, Run(screen, "tap Back"));
    }

    [Fact]
    public void Styles_PangramTextAndSize_AreDrawnAndRemembered()
    {
        var screen = Start();

        var shown = OpenFromSearch(screen, "Lindgren Serif");
        // At the default size each of the three styles draws as a 1136x60 image.
        Assert.Equal(["Regular  image 1136x60", "Italic  image 1136x60", "Semibold  image 1136x60"], Items(shown));

        shown = Run(screen, "type entryPangramText Hello", "type entryPangramSize 500");
        // A size of 500 is shown as 144, and the short text at that size draws 397x180.
        Assert.Contains("entry entryPangramSize: 144", shown);
        Assert.Equal(["Regular  image 397x180", "Italic  image 397x180", "Semibold  image 397x180"], Items(shown));

        // Both the text and the size come back after a new start.
        shown = OpenFromSearch(Start(), "Lindgren Serif");
        Assert.Contains("entry entryPangramText: Hello", shown);
        Assert.Contains("entry entryPangramSize: 144", shown);
    }

    [Fact]
    public void Styles_MoreAreDrawnInALargerWindow()
    {
        var screen = Start();

        // A 100-high window draws between one and five style rows, and an 800-high one draws all
        // six.
        Assert.InRange(Items(Run(screen, "size 1200 100", "tap Marlowe Text", "tap Styles")).Length, 1, 5);
        Assert.Equal(6, Items(Run(screen, "size 1200 800")).Length);

        // The window grows in the same turn as the page opens, before its first draw has begun
        Run(screen, "tap Posters", "size 1200 100");
        // Tap and relayout run in one UI-thread call, so the size changes before the new page
        // first draws, and the page must still end with all six rows.
        UIThread.Invoke(() =>
        {
            InputHandler.Tap(Shell.Current.CurrentPage.ToolbarItems.First(item => item.Text == "Styles"));
            Shell.Current.Layout(new Rect(0, 0, 1200, 800));
        });
        TextScreen.WaitForQuiet();
        Assert.Equal(6, Items(screen.Render()).Length);
    }

    [Fact]
    public void Favorites_StagedOnStyles_SavedAndPreselected()
    {
        var screen = Start();

        OpenFromSearch(screen, "Lindgren Serif");
        // Tapping a style stages it, shown with ☆.
        var shown = Run(screen, "tap Italic");
        Assert.Contains("Italic  ☆  image 1136x60", Items(shown));

        // Opening Favorites saves the staged style to fontset.json and shows it preselected with
        // ✓.
        shown = Run(screen, "tap Favorites");
        Assert.StartsWith("== //CatalogPage/FontStylesPage/FontsetPage", shown);
        Assert.Equal(["✓  Lindgren Serif  Italic"], Items(shown));
        Assert.Contains("northtype/lindgren/italic", File.ReadAllText(Path.Combine(Storage.AppDataFolder, "fontset.json")));
    }

    [Fact]
    public void Fontset_SelectAndRemove()
    {
        AddFavorites("northtype/lindgren/regular", "northtype/lindgren/italic");
        var screen = Start();

        var shown = Run(screen, "tap Favorites");
        Assert.Contains(UI.HintActivationText, shown);
        // Remove is disabled with nothing selected, and removing the last favorite brings back the
        // empty-list text.
        Assert.Contains("[Remove] (disabled)", shown);

        shown = Run(screen, "tap Italic", "tap Remove");
        Assert.Equal(["Lindgren Serif  Regular"], Items(shown));
        shown = Run(screen, "tap Regular", "tap Remove");
        Assert.Contains(UI.NoFavorites, shown);
    }

    [Fact]
    public void Activate_NeedsSignInAndTerms_Deactivate_AndAfterARestart()
    {
        AddFavorites("northtype/lindgren/italic");
        var screen = Start();

        var shown = Run(screen, "tap Favorites", "tap Italic", "tap Activate");
        // Activate asks for credentials first. After sign-in, Close leads to the terms, and Accept
        // activates the favorite (⚐) and registers one font file.
        Assert.Contains(UI.EnterCredentials, shown);
        SignIn(screen);
        Assert.Contains(UI.TermsHeader, Run(screen, "tap Close"));
        Assert.Equal(["Lindgren Serif  Italic  ⚐"], Items(Run(screen, "tap Accept")));
        Assert.Single(RegisteredFonts());

        // A new process: no token; the leftover font goes, the active favorite is registered again after sign-in
        FontsetData.SignOut();
        ServiceFixture.ReleasePipe();
        screen = Start();
        shown = screen.Render();
        Assert.StartsWith("== //CatalogPage/FontsetPage", shown);
        Assert.Contains(UI.EnterCredentials, shown);
        Assert.Empty(RegisteredFonts());
        SignIn(screen);
        // This time Close goes straight to the active favorite without a terms page, and its font
        // is registered again.
        Assert.Equal(["Lindgren Serif  Italic  ⚐"], Items(Run(screen, "tap Close")));
        Assert.Single(RegisteredFonts());

        // Deactivate clears the flag and deletes the font file.
        Assert.Equal(["Lindgren Serif  Italic"], Items(Run(screen, "tap Italic", "tap Deactivate")));
        Assert.Empty(RegisteredFonts());
    }

    [Fact]
    public void Account_SignUpSignInSubscribeSignOut()
    {
        var screen = Start();

        var shown = Run(screen, "tap Favorites", "tap Account", "tap Sign Up");
        // Sign Up only opens the browser.
        Assert.Contains("browser: https://fontstore.example/signup", shown);

        shown = SignIn(screen, "wrong");
        // The service's message is shown for a wrong password, and no session starts.
        Assert.Contains("Wrong e-mail or password.", shown);
        Assert.False(FontsetData.IsSignedIn);

        shown = SignIn(screen);
        Assert.Contains(UI.ServiceTierInfoText, shown);
        // After sign-in the tier information offers Subscribe, which opens the browser and keeps
        // the session.
        shown = Run(screen, "tap Subscribe");
        Assert.Contains("browser: https://fontstore.example/subscribe", shown);
        Assert.True(FontsetData.IsSignedIn);

        shown = Run(screen, "tap Cancel", "tap Account");
        Assert.Contains(UI.AccountInfo, shown);
        // Sign Out ends the session and returns to the credentials form.
        shown = Run(screen, "tap Sign Out");
        Assert.False(FontsetData.IsSignedIn);
        Assert.Contains(UI.EnterCredentials, shown);
    }

    [Fact]
    public void Info_UpdateOutWhileRunning()
    {
        var screen = Start();

        // No Info notice appears while the app is current.
        Assert.DoesNotContain("[Info]", Run(screen, "tap Favorites"));
        // The newer version shows only when the page is opened again, hence the trip through the
        // catalog.
        FontServiceApp.Store.Version = "1.1.0";
        var shown = Run(screen, "tap Catalog", "tap Favorites");
        Assert.Contains(UI.OptionalUpdateInfoText, shown);

        // Update opens the browser and hides the notice, and since the update is optional the app
        // does not quit.
        shown = Run(screen, "tap Update");
        Assert.Contains("browser: https://fontstore.example/fontoscope", shown);
        Assert.DoesNotContain(UI.OptionalUpdateInfoText, shown);
        Assert.False(screen.QuitRequested.IsCompleted);
    }

    [Fact]
    public void Info_MandatoryUpdate_QuitsAfterClosing()
    {
        // Both versions above the app's make the update mandatory. Config is refreshed before the
        // start, so the app opens on the notice and quits only after Close.
        FontServiceApp.Store.Version = FontServiceApp.Store.MinVersion = "1.1.0";
        Config.Get(true).Wait();
        var screen = Start();

        var shown = screen.Render();
        Assert.StartsWith("== //CatalogPage/FontsetPage", shown);
        Assert.Contains(UI.MandatoryUpdateInfoText, shown);
        Assert.False(screen.QuitRequested.IsCompleted);

        Run(screen, "tap Close");
        Assert.True(screen.QuitRequested.IsCompleted);
    }

    [Fact]
    public void RemoteFavorites_SelectTheAccountsFontset()
    {
        AddFavorites("northtype/aster/regular", "northtype/aster/bold", "northtype/lindgren/italic");
        var screen = Start();

        Run(screen, "tap Favorites", "tap Account");
        SignIn(screen);
        // Continuing loads the account's fontset, which selects the matching favorites and leaves
        // the rest unselected.
        var shown = Run(screen, "tap Close", "tap Cancel", "tap Remote favorites", "tap Continue");

        Assert.Equal(["✓  Aster Sans  Regular", "✓  Aster Sans  Bold", "Lindgren Serif  Italic"], Items(shown));
    }

    [Fact]
    public void FontStylesOfSelectedFavorites_OneFamilyOrAComparison()
    {
        AddFavorites("northtype/aster/bold", "northtype/lindgren/italic");
        var screen = Start();

        // One selected favorite opens the styles page of its whole family, with four styles.
        var shown = Run(screen, "tap Favorites", "tap Bold", "tap Font styles");
        Assert.StartsWith("== //CatalogPage/FontsetPage/FontStylesPage", shown);
        Assert.Contains("[Aster Sans]", shown);
        Assert.Equal(4, Items(shown).Length);

        // Two favorites from different families give a comparison, one row per favorite, labelled
        // with family and style.
        shown = Run(screen, "tap ←", "tap Bold", "tap Italic", "tap Font comparison");
        Assert.Equal(["Aster Sans Bold  image 1136x60", "Lindgren Serif Italic  image 1136x60"], Items(shown));
    }
}
