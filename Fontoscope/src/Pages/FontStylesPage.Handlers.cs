/*
 * Code-behind for the font styles page: it wires XAML events to a FontStylesViewModel and handles
 * Shell navigation. The view model is injected, set as the binding context, and given this page so
 * it can use controls and ScrollTo. Navigation parameters arrive through the query properties
 * before NavigatedTo forwards them to the view model. A subscription to Shell.Navigated detects
 * when the page has left the navigation stack, then detaches the list, bindings and view model and
 * unsubscribes itself.
 */
using LordaNia.Data;
using LordaNia.Models;

using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics.Platform;


namespace LordaNia;

/// <summary>
/// Page for viewing information about styles of a font.
/// </summary>
[QueryProperty(nameof(ParamCatalogItem), "paramCatalogItem")]
[QueryProperty(nameof(ParamFontStyleCodes), "paramFontStyleCodes")]
[QueryProperty(nameof(ParamFontFamilyHistory), "paramFontFamilyHistory")]
public partial class FontStylesPage: ContentPage
{
    static private int countInstances =0;
    private FontStylesViewModel viewModel;

    /// <summary>
    /// A CatalogItem parameter passed to page navigated from CatalogPage.
    /// </summary>
    public CatalogItem ParamCatalogItem { get; set; } = null;

    /// <summary>
    /// A List of styles codes as string parameter passed to page navigated from FontsetPage.
    /// </summary>
    public List<string> ParamFontStyleCodes { get; set; } = null;

    /// <summary>
    /// A FontFamilyHistory parameter passed to page navigated from FontFamilyPage.
    /// </summary>
    public FontFamilyHistory ParamFontFamilyHistory { get; set; } = null;

    /// <summary>
    /// Set in the constructor to the XAML collectionView, so it exposes the same list control
    /// outside the page.
    /// </summary>
    public Microsoft.Maui.Controls.CollectionView CollectionViewControl { get; set; } = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="FontStylesPage"/> class.
    /// </summary>
    public FontStylesPage(FontStylesViewModel fontStylesViewModel)
	{
        viewModel= fontStylesViewModel;

        // Must run before the next line, because collectionView only exists once the XAML has been
        // loaded.
        InitializeComponent();
        
        CollectionViewControl = collectionView;

        BindingContext = viewModel;

        // This handler stays attached to the shared Shell until OnNavigated finds the page gone
        // from the stack.
        Shell.Current.Navigated += OnNavigated;
    }

    internal void OnNavigated(object sender, ShellNavigatedEventArgs e)
    {
        // Every Shell navigation, including unrelated ones, reaches this check; a null result
        // means this instance was popped or replaced.
        var node = Navigation.NavigationStack.FirstOrDefault(p => p == this);
        if (node == null)
        {
            if (BindingContext != null)
            {
                // Clearing ItemsSource and the binding context first stops bound items and hints
                // from updating a page that is being discarded.
                collectionView.ItemsSource = null;
                labelHintFavorites.IsVisible = false;
                labelHintMoreInfo.IsVisible = false;
 
                BindingContext = null;
                // Once cleared, only the handlers that test viewModel for null skip their work.
                viewModel = null;
            }
            Shell.Current.Navigated -= OnNavigated;
        }
    }

    private void ContentPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        // ParamFontFamilyHistory is not passed here; it is only forwarded to FontFamilyPage by
        // OnViewToggle.
        viewModel.OnNavigatedTo(this, ParamCatalogItem, ParamFontStyleCodes);
    }

    private void ContentPage_NavigatingFrom(object sender, Microsoft.Maui.Controls.NavigatingFromEventArgs e)
    {
        viewModel.OnNavigatedFrom();
    }

    private void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
    {
        Storage.GCCollect();
    }

    private void EntrySize_Completed(object? sender, EventArgs e)
    {
        if (sender is Entry entry)
        {
            // Moves the cursor to the end of the text and drops focus before the view model
            // applies the new size.
            entry.CursorPosition = entry.Text.Length;
            entry.SelectionLength = entry.Text.Length;
            entry.Unfocus();
        }
        viewModel.OnEntrySizeCompleted(this);
    }

    private void EntryPangram_Completed(object? sender, EventArgs e)
    {
        viewModel.OnEntryPangramCompleted();
        (sender as Entry)?.Unfocus();
    }

    private void Page_Tapped(object sender, TappedEventArgs e)
    {
        viewModel.OnPageTapped(this);

        entryPangramText.Unfocus();

        entryPangramSize.Unfocus();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        viewModel.OnSizeAllocated(this, width, height);
    }
    
    private void OnItemTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            if (border.BindingContext is ServiceFontStyle serviceFontStyle)
            {
                viewModel.OnItemTapped(serviceFontStyle);
            }
        }
    }

    private async void OnNavigateCatalog(object? sender, EventArgs e)
    {
        viewModel.IsBusy = false;
        await Shell.Current.GoToAsync("//CatalogPage");
    }
    
    private async void OnNavigateToFontset(object? sender, EventArgs e)
    {
        if (viewModel != null)
        {
            // The navigate hint is cleared only while the manage hint is off; the false value goes
            // to both the view model and FontsetData.
            if (viewModel.HintFavoritesNavigate && !viewModel.HintFavoritesManage)
            {
                viewModel.HintFavoritesNavigate = FontsetData.HintFavoritesNavigate = false;
            }
        }

        // For example, "//CatalogPage/FontsetPage/FontStylesPage" splits into three segments whose
        // second to last is "FontsetPage", so the code goes back instead of pushing another
        // FontsetPage.
        var parts = Shell.Current.CurrentState.Location.ToString().TrimStart('/').Split('/');
        if (parts.Length >= 2 && parts[^2] == "FontsetPage")
        {
            await Shell.Current.GoToAsync("..");
        }
        else
        {
            await Shell.Current.GoToAsync("FontsetPage");
        }
    }

    private async void OnViewToggle(object? sender, System.EventArgs e)
    {
        // The relative route replaces this page with FontFamilyPage without animation, carrying
        // the catalog item and family history across.
        await Shell.Current.GoToAsync("../FontFamilyPage", false, new Dictionary<string, object>()
        {
            { "paramCatalogItem", ParamCatalogItem },  
            { "paramFontFamilyHistory", ParamFontFamilyHistory }   
        });
    }

    private async void OnStoreNavigateFontFamily(object? sender, System.EventArgs e)
    {
        await viewModel.OnStoreNavigateFontFamily();
    }

    private async void OnStoreNavigateFoundry(object? sender, System.EventArgs e)
    {
        await viewModel.OnStoreNavigateFoundry();
    }

    private void collectionView_Scrolled(object? sender, Microsoft.Maui.Controls.ItemsViewScrolledEventArgs e)
    {
        // Reports the index of the last visible item on each scroll.
        viewModel.OnLastItemVisible(e.LastVisibleItemIndex);
    }

    internal void ScrollTo(int indexFirstVisible)
    {
        // Group index -1 means no group; the item is aligned to the top with animation.
        collectionView.ScrollTo(indexFirstVisible, -1, Microsoft.Maui.Controls.ScrollToPosition.Start, true);
    }

    private void PointerGestureRecognizer_PointerEntered(object? sender, PointerEventArgs e)
    {
        // Hover highlighting applies only in one-font-family mode and after the view model has
        // been released is skipped.
        if (viewModel == null || !viewModel.OneFontFamilyMode)
        {
            return;
        }
        var border = sender as Microsoft.Maui.Controls.Border;
        if (border == null)
        {
            return;
        }
        var serviceFontStyle = border.BindingContext as ServiceFontStyle;
        if (serviceFontStyle != null)
        {
            serviceFontStyle.IsHighlighted = true;
        }
        return;
    }

    /// <summary>
    /// Mirrors PointerEntered so that leaving the item clears the highlight it set.
    /// </summary>
    private void PointerGestureRecognizer_PointerExited(object? sender, PointerEventArgs e)
    {
        if (viewModel == null || !viewModel.OneFontFamilyMode)
        {
            return;
        }
        var border = sender as Microsoft.Maui.Controls.Border;
        if (border == null)
        {
            return;
        }
        var serviceFontStyle = border.BindingContext as ServiceFontStyle;
        if (serviceFontStyle != null)
        {
            serviceFontStyle.IsHighlighted = false;
        }
        return;
    }
}
