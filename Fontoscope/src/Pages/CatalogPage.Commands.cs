/*
 * Code-behind for the catalog page. It binds the injected CatalogViewModel and sets both
 * collection views to single-column grids. It forwards item taps, resource navigation and one sort
 * choice to the view model, and dims a row while the pointer hovers over it.
 */
using LordaNia.Data;
using LordaNia.DataCatalog;
using LordaNia.Models;

namespace LordaNia.Pages;

public partial class CatalogPage : ContentPage
{
    public CatalogPage(CatalogViewModel catalogViewModel)
    {
        InitializeComponent();
        BindingContext = catalogViewModel;

        // Span 1 makes each grid a single column; catalog rows sit 1 unit apart while the options
        // list uses 16. Either block is skipped when its layout is not a GridItemsLayout.
        if (collectionViewCatalog.ItemsLayout is GridItemsLayout gridLayout)
        {
            gridLayout.VerticalItemSpacing = 1;
            gridLayout.HorizontalItemSpacing = 1;
            gridLayout.Span = 1;
        }

        if (collectionViewOptions.ItemsLayout is GridItemsLayout gridLayoutOptions)
        {
            gridLayoutOptions.VerticalItemSpacing = 16;
            gridLayoutOptions.HorizontalItemSpacing = 16;
            gridLayoutOptions.Span = 1;
        }

    }

    void OnHelp(System.Object sender, System.EventArgs e)
    {
    }

    void OnSiteCatalog(System.Object sender, System.EventArgs e)
    {
        Launcher.OpenAsync(new Uri("http://catalog.example/"));
    }

    void OnSearchTextChange(System.Object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    {
    }

    void ContentPage_Appearing(System.Object sender, System.EventArgs e)
    {
    }

    void ContentPage_NavigatedTo(System.Object sender, NavigatedToEventArgs e)
    {
    }

    void ContentPage_NavigatedFrom(System.Object sender, NavigatedFromEventArgs e)
    {
      
    }

    void OnSort(System.Object sender, System.EventArgs e)
    {
        // Only sort index 1 acts: it replaces the binding context with a newly constructed
        // CatalogViewModel, which drops the injected instance and any state it held. Every other
        // index does nothing.
        if (Options.SelectedSortIndex >= 1)
        {
            switch (Options.SelectedSortIndex)
            {
                case 1:
                    BindingContext = (CatalogViewModel)BindingContext;
                    BindingContext = new CatalogViewModel();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Hovering halves the row's opacity and lets it take input; leaving restores full opacity and
    /// makes it input-transparent again. The sender must be a HorizontalStackLayout for either
    /// handler to work.
    /// </summary>
    void PointerGestureRecognizer_PointerEntered(System.Object sender, Microsoft.Maui.Controls.PointerEventArgs e)
    {
        (sender as HorizontalStackLayout).Opacity = 0.5;
        (sender as HorizontalStackLayout).InputTransparent = false;
    }

    void PointerGestureRecognizer_PointerExited(System.Object sender, Microsoft.Maui.Controls.PointerEventArgs e)
    {
        (sender as HorizontalStackLayout).Opacity = 1;
        (sender as HorizontalStackLayout).InputTransparent = true;
    }

    void OnFilter(System.Object sender, System.EventArgs e)
    {
    }

    void OnSearch(System.Object sender, System.EventArgs e)
    {
    }
    /// <summary>
    /// The tapped view's binding context is passed to the family navigation command when it is a
    /// CatalogItem, and null is passed otherwise.
    /// </summary>
    private async void OnItemTapped(System.Object sender, System.EventArgs e)
    {

        ((CatalogViewModel)BindingContext).NavigateFontFamilyCommand.Execute((sender as BindableObject)?.BindingContext as CatalogItem);
    }

    void OnNavigateToFontset(System.Object sender, System.EventArgs e)
    {
        ((CatalogViewModel)BindingContext).NavigateResources();
    }

    void OptionItemTapped(System.Object sender, TappedEventArgs e)
    {
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }
}
