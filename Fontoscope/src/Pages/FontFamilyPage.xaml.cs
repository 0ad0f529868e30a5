/*
 * Shows a font family on a MAUI Shell page by passing navigation, sizing and button events to a
 * FontFamilyViewModel handed in through the constructor. Shell query parameters fill
 * ParamCatalogItem and ParamFontFamilyHistory, which go to the view model when the page appears
 * and are passed on again when switching to the styles page. The page listens to every Shell
 * navigation. Once it is no longer on the navigation stack, it drops its binding context and view
 * model and stops listening.
 */
using LordaNia.Data;
using LordaNia.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Linq;
using Microsoft.Maui.Platform;
using Microsoft.Maui;
using Microsoft.Maui.Storage;

namespace LordaNia;

[QueryProperty(nameof(ParamCatalogItem), "paramCatalogItem")]
[QueryProperty(nameof(ParamFontFamilyHistory), "paramFontFamilyHistory")]
public partial class FontFamilyPage : ContentPage
{
	static int countInstances = 0;

	/// <summary>
	/// Nullable because OnNavigated clears it after the page leaves the stack; OnStopped checks for
	/// null, while the tap handlers assume it is still set.
	/// </summary>
	FontFamilyViewModel? viewModel;

    /// <summary>
    /// These mirror the XAML-named controls, so code that holds this page can reach them, such as
    /// the view model that receives it in OnNavigatedTo and OnSizeAllocated.
    /// </summary>
    internal Image ImageItem { get; private set; }
    internal Label LabelNoItem { get; private set; }
    internal Button ButtonStartStop { get; private set; }
    internal Button ButtonPrev { get; private set; }
    internal Button ButtonNext { get; private set; }
    internal Button ButtonPrevImage { get; private set; }
    internal Button ButtonNextImage { get; private set; }

	public CatalogItem? ParamCatalogItem { get; set; }
	public FontFamilyHistory? ParamFontFamilyHistory { get; set; }

	public FontFamilyPage(FontFamilyViewModel fontFamilyViewModel)
	{
		InitializeComponent();

		viewModel = fontFamilyViewModel;
		BindingContext = viewModel;

        ImageItem = imageItem;
        LabelNoItem = labelNoItem;
        ButtonStartStop = buttonStartStop;
        ButtonPrev = buttonPrev;
        ButtonNext = buttonNext;
        ButtonPrevImage = buttonPrevImage;
        ButtonNextImage = buttonNextImage;

        // Shell.Current keeps a reference to this page through this handler until OnNavigated
        // removes it.
        Shell.Current.Navigated += OnNavigated;
    }

    internal void OnNavigated(object? sender, ShellNavigatedEventArgs e)
    {
        // Runs after each Shell navigation. When this page is not in the stack, it releases the
        // view model once, guarded by the BindingContext check, and unsubscribes so it will not
        // run again.
        if (Navigation.NavigationStack.FirstOrDefault(p => p == this) == null)
        {
            if (BindingContext != null)
            {
                BindingContext = null;
                viewModel = null;
            }
            Shell.Current.Navigated -= OnNavigated;
        }
    }

    void ContentPage_NavigatedTo(object sender, NavigatedToEventArgs e)
	{
		viewModel.OnNavigatedTo(this, ParamCatalogItem, ParamFontFamilyHistory);
	}

	void ContentPage_NavigatingFrom(object sender, NavigatingFromEventArgs e)
	{
		viewModel.OnNavigatingFrom();
	}

	void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
	{
		Storage.GCCollect();
    }

    internal void OnStopped() => viewModel?.Stop();
    internal void OnDestroying() { }

    void OnStartStopTapped(object? sender, EventArgs e)
        => viewModel!.OnStartStop();

    void OnPrevTapped(object? sender, EventArgs e)
        => viewModel!.OnPrev();

    void OnNextTapped(object? sender, EventArgs e)
        => viewModel!.OnNext();

    void OnPrevImageTapped(object? sender, EventArgs e)
        => viewModel!.OnPrevImage();

    void OnNextImageTapped(object? sender, EventArgs e)
        => viewModel!.OnNextImage();

    async void OnNavigateCatalog(object? sender, EventArgs e)
        => await Shell.Current.GoToAsync("//CatalogPage");

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        viewModel!.OnSizeAllocated(this, width, height);
    }

    async void OnViewToggle(object? sender, EventArgs e)
    {
        viewModel!.OnViewToggle();
        // With a history, its current item takes precedence over the catalog item first passed in.
        // Without one, the original catalog item is forwarded.
        var paramCatalogItem = ParamFontFamilyHistory == null ? ParamCatalogItem
                : ParamFontFamilyHistory.GetCurrentItem();
        // The relative route "../FontStylesPage" replaces this page with the styles page, without
        // animation. Both values are passed under the same query keys this page reads.
        await Shell.Current.GoToAsync("../FontStylesPage", false,
            new Dictionary<string, object>
            {
                ["paramCatalogItem"] = paramCatalogItem!,
                ["paramFontFamilyHistory"] = ParamFontFamilyHistory!
            });
    }

    async void OnImageTapped(object? sender, TappedEventArgs e)
    {
        await viewModel!.OnImageTapped();
    }

    async void OnStoreNavigateFontFamily(object? sender, EventArgs e)
    {
        await viewModel.OnStoreNavigateFontFamily();
    }

    async void OnStoreNavigateFoundry(object? sender, EventArgs e)
    {
        await viewModel.OnStoreNavigateFoundry();
    }

    async void OnNavigateToFontset(object? sender, EventArgs e)
    {
        // Shell.Current.CurrentState.Location is a string like "//MenuPage/FontsetPage/FontFamilyPage"

        string[] segments = Shell.Current.CurrentState.Location.ToString().TrimStart('/').Split('/');
        // After the leading slashes are trimmed, the second-to-last segment names the page beneath
        // this one. If that page is the fontset page, popping returns to it instead of pushing a
        // second copy.
        if (segments.Length >= 2 && segments[segments.Length - 2] == "FontsetPage")
        {
            // For example if in "MenuPage/FontsetPage/FontFamilyPage"
            await Shell.Current.GoToAsync("..");
        }
        else
        {
            // For example if in MenuPage/HistoryPage/FontFamilyPage
            await Shell.Current.GoToAsync("FontsetPage");
        }
    }

    void OnNextTapped(object? sender, SwipedEventArgs e)
    {
    }
}
