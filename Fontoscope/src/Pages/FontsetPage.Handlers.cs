/*
 * Forwards page lifecycle, navigation and button events to the view model passed to the
 * constructor, which is also the page's binding context. Tap and pointer handlers read the
 * Favorite bound to the sending Border, and either toggle its selection through the view model or
 * set its highlight flag. After leaving the page it calls Storage.GCCollect, and one tap handler
 * opens the remote favorites URL when one is set.
 */
using LordaNia.Models;
using LordaNia.Data;
using Microsoft.IdentityModel.Tokens;


namespace LordaNia;

public partial class FontsetPage : ContentPage
{
    private static int countInstances = 0;


    private FontsetViewModel viewModel;
    public CollectionView CollectionViewControl { get; set; }    


    public FontsetPage(FontsetViewModel viewModel)
    {
        this.InitializeComponent();
        this.viewModel = viewModel;
        // Exposes the XAML-named collectionView through a public property.
        this.CollectionViewControl = collectionView;
        this.BindingContext = viewModel;
    }

    private void ContentPage_Appearing(object sender, EventArgs e)
    {
        // The ?. skips the call when viewModel is null.
        viewModel?.OnAppearing();
    }

    private void ContentPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        this.viewModel.OnNavigatedTo();
    }

    private void ContentPage_NavigatingFrom(object sender, NavigatingFromEventArgs e)
    {
        this.viewModel.OnNavigatingFrom();
    }

    private void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
    {
        this.viewModel.OnNavigatedFrom();
        // Runs only after the view model's own navigated-from handling.
        Storage.GCCollect();
    }

    private void OnRemove(object sender, EventArgs e)
    {
        this.viewModel.OnRemove();
    }

    private async void OnActivate(object sender, EventArgs e)
    {
        await this.viewModel.OnActivate();
    }

    private async void OnDeactivate(object sender, EventArgs e)
    {
        await this.viewModel.OnDeactivate();
    }

    private void OnItemTapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            if (border.BindingContext is Favorite tappedItem)
            {
                viewModel.OnToggleSelection(tappedItem);
            }
        }
    }


    /// <summary>
    /// If the email entry is empty, it gets focus. Otherwise the password entry gets focus only if
    /// it is visible, so a filled email with a hidden password changes nothing.
    /// </summary>
    internal void SetAccountEntriesFocus()
    {
        if (entryEmail.Text.Length == 0)
        {
            entryEmail.Focus();
        }
        else if (entryPassword.IsVisible)
        {
            entryPassword.Focus();
        }
    }

    private void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
    {
        if (sender is not Border border)
        {
            return;
        }

        if (border.BindingContext is Favorite tappedItem)
        {
            // Paired with PointerExited, which clears the same flag.
            tappedItem.IsHighlighted = true;
        }
    }

    private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        if (sender is not Border border)
        {
            return;
        }

        if (border.BindingContext is Favorite tappedItem)
        {
            tappedItem.IsHighlighted = false;
        }
    }


    private async void OnRemFavInfoTapped(object sender, TappedEventArgs e)
    {
        try
        {
            // IsNullOrEmpty here is the string extension from Microsoft.IdentityModel.Tokens.
            if (!ServiceData.UrlRemoteFavorites.IsNullOrEmpty())
            {
                await Launcher.OpenAsync(ServiceData.UrlRemoteFavorites);
            }
        }
        catch(Exception) { }
    }
}
