/*
 * Code-behind for a font catalog page. It forwards search, sort, filter, option, item and
 * navigation events to the injected CatalogViewModel, opens external pages with Launcher, and
 * highlights item borders on pointer hover. It also rebuilds the grid layout whenever the page
 * width yields a different column count. The window width limits come from the same column width
 * and margins that the span calculation uses.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using LordaNia.Common;
using LordaNia.Models;
using LordaNia.Data;
using Microsoft.IdentityModel.Tokens;

namespace LordaNia;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CatalogPage : ContentPage
{
    /// <summary>
    /// The view model receives this page in OnAppearing, so these accessors expose the named XAML
    /// controls outside the page.
    /// </summary>
    public CollectionView CollectionViewCatalog => collectionViewCatalog;
    public CollectionView CollectionViewOptions => collectionViewOptions;
    public Entry EntrySearch => entrySearch;
    const string optionAlphabet = "Alphabet";
    const string optionRandom = "Random";
    const string optionPopularity = "Popularity";
    const string optionRecency = "Recency";
    const string optionAll = "All";
    const string optionSerif = "Serif";
    const string optionSansSerif = "Sans";
    const string optionDisplay = "Display";
    const string optionScript = "Script";
    static int initialSpan  = 3;                    // grid items layout span (column count) upon app launch and initial window width
    static int maxSpan      = 6;                    // grid items layout span (column count) maximum
    static int minSpan      = 2;                    // grid items layout span (column count) minimum
    static int columnWidth  = 250 + 124;	        // grid items layout column width including grid items horizontal spacing (0)
    static int pageMargin   = 14;                   // item page thickness horizontal margin in CatalogPage.xaml
    static int extraWindowWidth = 20;               // extra width for content padding
    static int extraMenuWidth = 0;                  // extra width for MacCatalyst native main application window menu
    /// <summary>
    /// With the values above: initial 374*3+14+20 = 1156, minimum 374*2+14+20+0 = 782, maximum
    /// 374*6+14+20 = 2278.
    /// </summary>
    internal static int InitialWindowWidth = (columnWidth * initialSpan) + pageMargin + extraWindowWidth;
    internal static int MinWindowWidth = (columnWidth * minSpan) + pageMargin + extraWindowWidth + extraMenuWidth;
    internal static int MaxWindowWidth = (columnWidth * maxSpan) + pageMargin + extraWindowWidth;
    CatalogViewModel viewModel;
    public CatalogPage(CatalogViewModel catalogViewModel)
    {
        InitializeComponent();
        viewModel = catalogViewModel;
        BindingContext = viewModel;
    }

    /// <summary>
    /// Subtracts the page margin, raises the result to at least one column width, divides by the
    /// column width with integer division, and caps the result at maxSpan. For example, 1156 gives
    /// 1142/374 = 3 and 300 gives 374/374 = 1, so the result is never below 1.
    /// </summary>
    static int GetSpan(double width)
    {
        return Math.Min(Math.Max((int) width - pageMargin, columnWidth) / columnWidth, maxSpan);
    }

    async void OnHelp(object sender, EventArgs e)
    {
        try
        {
            // The page is opened only when a URL is configured, and launch failures are swallowed
            // so the page stays as it was.
            if (!ServiceData.UrlAppPage.IsNullOrEmpty())
                await Launcher.OpenAsync(ServiceData.UrlAppPage);
        }
        catch (Exception)
        {
        }
    }

    async void OnSiteCatalog(object sender, EventArgs e)
    {
        try
        {
            // No empty check is made here; launch failures are swallowed as in OnHelp.
            await Launcher.OpenAsync(ServiceData.UrlSiteCatalog);
        }
        catch (Exception)
        {
        }
    }    

    void OnSearchTextChange(object sender, TextChangedEventArgs e)
    {
        viewModel?.OnSearchTextChange(e.NewTextValue);
    }

    void ContentPage_Appearing(object sender, EventArgs e)
    {
        if (viewModel != null)
            viewModel.OnAppearing(this);
    }

    void ContentPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        viewModel?.OnNavigatedTo();
    }

    void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
    {
        // Closes the options panel through its command when leaving the page, then calls
        // Storage.GCCollect.
        viewModel?.OnOptionsClose.Execute(null);
        Storage.GCCollect();
    }

    void OnSort(object sender, EventArgs e)
    {
        viewModel?.OnSort();
    }

    void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
    {
        // Only Border senders react, and the exited handler restores a transparent stroke, so the
        // highlight lasts only while the pointer is inside.
        var border = sender as Border;
        if (border is null)
            return;
        border.Stroke = UI.BorderColorHighlighted;
    }

    void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        var border = sender as Border;
        if (border is null)
            return;
        border.Stroke = Colors.Transparent;
    }

    void OnFilter(object sender, EventArgs e)
    {
        viewModel?.OnFilter();
    }

    void OnSearch(object sender, EventArgs e)
    {
        viewModel?.OnSearch();
    }

    async void OnItemTapped(object sender, EventArgs e)
    {
        // The tapped view's binding context is expected to be a CatalogItem and is passed as is,
        // even when it is null.
        var catalogItem = (sender as BindableObject)?.BindingContext as CatalogItem;
        await viewModel?.OnItemTapped(catalogItem);
    }

    async void OnNavigateToFontset(object sender, EventArgs e)
    {
        await viewModel?.NavigateToFontset();
    }

    async void OptionItemTapped(object sender, TappedEventArgs e)
    {
        // Taps are forwarded only when the binding context is an Option.
        var option = (sender as BindableObject)?.BindingContext as Option;
        if (option is not null)
            await viewModel?.OnOption(option);
    }

    /// <summary>
    /// Starts at -1 so the first size allocation always builds the layout, because GetSpan returns
    /// at least 1.
    /// </summary>
    private int curSpan = -1;
    protected override void OnSizeAllocated(double width, double height)
    {
        if (viewModel is null)
            return;
        // While the page is busy, size changes are ignored, including the base handling.
        if (IsBusy)
            return;
        base.OnSizeAllocated(width, height);
        var span = GetSpan(width);
        if (span != curSpan)
        {
            curSpan = span;
            // Sets the view model busy and detaches the items before the layout change, which runs
            // on a later dispatcher turn. The lambda reads curSpan when it runs, so it uses the
            // latest span.
            viewModel.IsBusy = true;
            collectionViewCatalog.ItemsSource = null;
            Dispatcher.Dispatch(() =>
            {
                // The grid is sized to whole columns, for example 3 * 374 = 1122.
                collectionViewCatalog.WidthRequest = curSpan * columnWidth;
                collectionViewCatalog.ItemsLayout = new GridItemsLayout(curSpan, ItemsLayoutOrientation.Vertical);
                collectionViewCatalog.ItemsSource = CatalogData.CatalogViewItems;
                viewModel.IsBusy = false;
            });
        }
    }      

    ~CatalogPage()
    {
    }
}
