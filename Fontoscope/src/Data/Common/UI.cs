/*
 * Gathers the texts shown to the user, the pangram size bounds, the border colors and small
 * helpers that build status messages and sort or filter labels.
 */
using LordaNia.Data;

namespace LordaNia.Common;

/// <summary>Texts and values shown to the user.</summary>
public static class UI
{
    public const string Initialization = "Starting Fontoscope...";
    public const string InitFailedNoInternet = "The font service cannot be reached. Check the Internet connection and start Fontoscope again.";
    public const string StorageFailed = "Fontoscope cannot write its data folders.";
    public const string CatalogFailed = "The font catalog could not be loaded.";
    /// <summary>
    /// Appended by TextWithInternetStatus when the service cannot be reached.
    /// </summary>
    public const string NoInternet = "(No connection to the font service.)";

    public const string Pangram = "The quick brown fox jumps over the lazy dog";
    /// <summary>
    /// FontsetData's saved state starts with this size until the user changes it.
    /// </summary>
    public const int DefaultPangramSize = 48;
    /// <summary>
    /// Bounds for the sample text size: 12 and 144.
    /// </summary>
    public const int MinPangramSize = 12;
    public const int MaxPangramSize = 144;

    public const string FailedDownloadImage = "The image could not be downloaded.";
    public const string FontStylesInfoFailed = "No font styles to show.";
    public const string FontStyleInfoFailed = "Unknown font style.";
    public const string FontStylePangramFailed = "Drawing failed.";

    public const string HintMoreInfoText = "Tap the name for more about the font or the foundry.";
    public const string HintFavoritesManageText = "Tap a style to add it to your favorites, again to remove it.";
    public const string HintFavoritesNavigateText = "Your favorites are on the Favorites page.";
    public const string HintActivationText = "Select favorites and activate them to use the fonts in your apps.";

    public const string NoFavorites = "No favorites yet. Tap font styles on a family's styles page to add them.";
    /// <summary>
    /// Service.ErrorText shows this in place of the failure text when the service answers 401.
    /// </summary>
    public const string NotAuthorized = "Not authorized: please sign in again.";
    public const string FontDownloadFailed = "The font could not be downloaded.";
    /// <summary>
    /// ValidateFavorites sets this as a favorite's Info when it cannot find the favorite's style in
    /// the loaded catalog.
    /// </summary>
    public const string NotInCatalog = "No longer in the catalog.";
    public const string NoRemFavToAdd = "Your account has no favorites to select.";
    public const string RemFavFailed = "Your account's favorites could not be read.";

    public const string TermsHeader = "Terms of use";
    public const string TermsText = "Activated fonts are for your own use on this computer while you are signed in. They are removed when you sign out or deactivate them.";
    /// <summary>
    /// Ends with a space, unlike the other texts.
    /// </summary>
    public const string DemoNotice = "Without a subscription the fonts are for trying out only. ";

    public const string EnterCredentials = "Sign in with your font store account.";
    public const string AccountInfo = "You are signed in.";
    public const string SignUpHint = "No account yet? Sign up at the font store.";
    public const string SignInFailed = "Sign-in failed.";
    public const string AccountActionInText = "Sign In";
    public const string AccountActionOutText = "Sign Out";

    public const string ServiceTierInfoText = "You are using the free service tier.";
    public const string UpgradeEligibleInfoText = "Subscribe to use all fonts of the store.";
    public const string UpgradeNotEligibleInfoText = "Your account cannot subscribe yet: see the font store for details.";
    public const string UpgradeEligibleActionText = "Subscribe";
    public const string UpgradeNotEligibleActionText = "Learn more";

    public const string MandatoryUpdateInfoText = "This version of Fontoscope is no longer supported. Please update it: the app closes now.";
    public const string OptionalUpdateInfoText = "A new version of Fontoscope is available.";
    public const string UpdateActionText = "Update";

    /// <summary>
    /// Read by FontStyleItem.BorderColor, where highlighted wins over selected, and an item that is
    /// neither gets a transparent border.
    /// </summary>
    public static Color BorderColorHighlighted { get; } = Colors.Gray;
    public static Color BorderColorSelected { get; } = Colors.DodgerBlue;

    /// <summary>The route that opens a family from the catalog: the posters page or the styles page, whichever was used last.</summary>
    public static string FontDetailsRoute { get; set; } = "FontFamilyPage";

    /// <summary>
    /// Shows the enum member name as it stands, such as Featured; the service receives the
    /// lowercased form.
    /// </summary>
    public static string SortOrderName(ServiceSortOrder sortOrder) => sortOrder.ToString();

    /// <summary>
    /// Same as SortOrderName, for filters.
    /// </summary>
    public static string FontFilterName(ServiceFontFilter fontFilter) => fontFilter.ToString();

    /// <summary>
    /// Sends a blocking request to the service with a two-second limit, so a caller may wait that
    /// long. When offline, CatalogFailed becomes the same text followed by a space and NoInternet.
    /// </summary>
    public static string TextWithInternetStatus(string text) => Service.IsInternetOn() ? text : text + " " + NoInternet;
}
