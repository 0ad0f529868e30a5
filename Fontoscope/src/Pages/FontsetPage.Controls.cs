using LordaNia.Data;
using LordaNia.Models;

namespace LordaNia;

public partial class FontsetPage : ContentPage
{
    /// <summary>
    /// These fields are assigned while InitializeComponent runs and stay null until it has run.
    /// </summary>
    private CollectionView collectionView;
    private Entry entryEmail;
    private Entry entryPassword;

    /// <summary>
    /// Every binding path here names a FontsetViewModel member, so these bindings only resolve when
    /// that view model is the BindingContext.
    /// </summary>
    private void InitializeComponent()
    {
        var hintColor = new Color(1f, 0.6f, 0f, 1f);

        Shell.SetNavBarIsVisible(this, false);
        Appearing += ContentPage_Appearing;
        NavigatedTo += ContentPage_NavigatedTo;
        NavigatingFrom += ContentPage_NavigatingFrom;
        NavigatedFrom += ContentPage_NavigatedFrom;

        var backButtonBehavior = new BackButtonBehavior { IsVisible = false };
        backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, nameof(FontsetViewModel.OnBackCommand));
        Shell.SetBackButtonBehavior(this, backButtonBehavior);

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(45))
            }
        };

        // Header
        var headerLayout = new VerticalStackLayout { Padding = new Thickness(10), Spacing = 4 };
        Grid.SetRow(headerLayout, 0);
        headerLayout.Children.Add(new Label { Text = "Favorites", FontSize = 20, HorizontalOptions = LayoutOptions.Center });

        var labelHintActivation = new Label
        {
            StyleId = "labelHintActivation",
            FontSize = 12,
            TextColor = hintColor,
            HorizontalOptions = LayoutOptions.Center
        };
        labelHintActivation.SetBinding(Label.TextProperty, nameof(FontsetViewModel.HintActivationText));
        labelHintActivation.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.HintActivation));
        headerLayout.Children.Add(labelHintActivation);
        rootGrid.Children.Add(headerLayout);

        // Favorites list
        var emptyLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        emptyLabel.SetBinding(Label.TextProperty, nameof(FontsetViewModel.Info));

        var itemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        itemsLayout.SetBinding(LinearItemsLayout.ItemSpacingProperty, nameof(FontsetViewModel.CollectionViewItemSpacing));

        collectionView = new CollectionView
        {
            StyleId = "collectionView",
            Margin = new Thickness(20, 10, 20, 5),
            SelectionMode = SelectionMode.None,
            ItemsLayout = itemsLayout,
            ItemTemplate = new DataTemplate(LoadFavoriteTemplate),
            EmptyView = new ContentView { VerticalOptions = LayoutOptions.Center, Content = emptyLabel }
        };
        Grid.SetRow(collectionView, 1);
        rootGrid.Children.Add(collectionView);

        // Footer
        var footerLayout = new HorizontalStackLayout
        {
            Spacing = 8,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 5)
        };
        Grid.SetRow(footerLayout, 2);

        var backButton = PopupButton("←", nameof(FontsetViewModel.OnBackCommand), nameof(FontsetViewModel.CanNavigateFrom));
        footerLayout.Children.Add(backButton);
        footerLayout.Children.Add(PopupButton("\uF2FB Catalog", nameof(FontsetViewModel.OnCatalogCommand), nameof(FontsetViewModel.CanNavigateFrom)));

        var fontStylesButton = PopupButton(string.Empty, nameof(FontsetViewModel.OnFontStylesCommand), nameof(FontsetViewModel.CanNavigateToFontStyles));
        fontStylesButton.SetBinding(Button.TextProperty, nameof(FontsetViewModel.ToFontStylesText));
        footerLayout.Children.Add(fontStylesButton);

        footerLayout.Children.Add(ClickedButton("Activate", OnActivate, nameof(FontsetViewModel.CanActivate)));
        footerLayout.Children.Add(ClickedButton("Deactivate", OnDeactivate, nameof(FontsetViewModel.CanDeactivate)));
        footerLayout.Children.Add(ClickedButton("Remove", OnRemove, nameof(FontsetViewModel.CanRemove)));

        var remFavButton = PopupButton("Remote favorites", nameof(FontsetViewModel.OnRemFavCommand), nameof(FontsetViewModel.CanNavigateFrom));
        remFavButton.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsRemFavButtonVisible));
        footerLayout.Children.Add(remFavButton);

        footerLayout.Children.Add(PopupButton("Account", nameof(FontsetViewModel.OnAccountCommand), nameof(FontsetViewModel.IsNotBusy)));

        var infoButton = PopupButton("Info", nameof(FontsetViewModel.OnInfoCommand), nameof(FontsetViewModel.IsNotBusy));
        infoButton.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsInfoButtonVisible));
        footerLayout.Children.Add(infoButton);
        rootGrid.Children.Add(footerLayout);

        // Popups
        var popups = new VerticalStackLayout
        {
            WidthRequest = 420,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            ZIndex = 1024
        };
        Grid.SetRow(popups, 1);
        popups.Children.Add(AccountPopup());
        popups.Children.Add(TermsPopup());

        var infoPopup = new VerticalStackLayout { ServiceUpgradePopup(), UpdatePopup(), InfoPopup() };
        infoPopup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsInfoPopupVisible));
        popups.Children.Add(infoPopup);

        var remFavInfoTap = new TapGestureRecognizer();
        remFavInfoTap.Tapped += OnRemFavInfoTapped;
        var remFavInfoLabel = new Label { Text = "About remote favorites..." };
        remFavInfoLabel.GestureRecognizers.Add(remFavInfoTap);
        var remFavPopup = new VerticalStackLayout { RemoveFavoritePopup(), remFavInfoLabel };
        remFavPopup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsRemFavPopupVisible));
        popups.Children.Add(remFavPopup);
        rootGrid.Children.Add(popups);

        // Busy indicator
        var busyIndicator = new ActivityIndicator { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        Grid.SetRow(busyIndicator, 1);
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FontsetViewModel.IsBusy));
        rootGrid.Children.Add(busyIndicator);

        Content = rootGrid;
    }

    /// <summary>
    /// Assigns entryEmail and entryPassword; SetAccountEntriesFocus relies on both being set.
    /// </summary>
    private View AccountPopup()
    {
        entryEmail = new Entry { StyleId = "entryEmail", Placeholder = "E-mail" };
        entryEmail.SetBinding(Entry.TextProperty, nameof(FontsetViewModel.Email));
        entryEmail.SetBinding(VisualElement.IsEnabledProperty, nameof(FontsetViewModel.CanEnterCredentials));

        entryPassword = new Entry { StyleId = "entryPassword", Placeholder = "Password", IsPassword = true };
        entryPassword.SetBinding(Entry.TextProperty, nameof(FontsetViewModel.Pwd));
        // CanEnterCredentials disables the email entry but hides the password entry.
        // SetAccountEntriesFocus checks the password's IsVisible for this reason.
        entryPassword.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.CanEnterCredentials));

        var statusLabel = BoundLabel(nameof(FontsetViewModel.SignInStatus));
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsSignInStatusVisible));

        var actionButton = PopupButton(string.Empty, nameof(FontsetViewModel.OnAccountActionCommand), nameof(FontsetViewModel.IsAccountActionEnabled));
        actionButton.SetBinding(Button.TextProperty, nameof(FontsetViewModel.AccountActionText));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.SignInHint)),
            entryEmail,
            entryPassword,
            statusLabel,
            actionButton,
            PopupButton("Close", nameof(FontsetViewModel.OnPopupCancel), nameof(FontsetViewModel.IsNotBusy)),
            SignUpPopup()
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsAccountPopupVisible));
        return popup;
    }

    /// <summary>
    /// The Border is the template root and the sender seen by the tap and pointer handlers, which
    /// read the Favorite from its BindingContext.
    /// </summary>
    private object LoadFavoriteTemplate()
    {
        var itemBorder = new Border { StrokeThickness = 1d, Padding = new Thickness(10) };
        itemBorder.SetBinding(Border.StrokeProperty, nameof(Favorite.BorderColor));

        var tapRecognizer = new TapGestureRecognizer();
        tapRecognizer.Tapped += OnItemTapped;
        itemBorder.GestureRecognizers.Add(tapRecognizer);
        var pointerRecognizer = new PointerGestureRecognizer();
        pointerRecognizer.PointerEntered += PointerGestureRecognizer_PointerEntered;
        pointerRecognizer.PointerExited += PointerGestureRecognizer_PointerExited;
        itemBorder.GestureRecognizers.Add(pointerRecognizer);

        // Family and style split the free width equally, info sizes to its content, and the outer
        // columns are a fixed 20 units.
        var itemGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(20)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(20))
            }
        };

        // No column is set, so the check mark sits in the 20-unit column 0.
        var selectedLabel = new Label { Text = "✓" };
        selectedLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Favorite.IsSelected));
        itemGrid.Children.Add(selectedLabel);

        var familyLabel = BoundLabel(nameof(Favorite.FontFamily));
        Grid.SetColumn(familyLabel, 1);
        itemGrid.Children.Add(familyLabel);

        var styleLabel = BoundLabel(nameof(Favorite.FontStyle));
        Grid.SetColumn(styleLabel, 2);
        itemGrid.Children.Add(styleLabel);

        var infoLabel = BoundLabel(nameof(Favorite.Info));
        infoLabel.Padding = new Thickness(0, 0, 20, 0);
        Grid.SetColumn(infoLabel, 3);
        itemGrid.Children.Add(infoLabel);

        var registeredLabel = new Label { Text = "⚐", HorizontalOptions = LayoutOptions.Center };
        registeredLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Favorite.IsRegistered));
        Grid.SetColumn(registeredLabel, 4);
        itemGrid.Children.Add(registeredLabel);

        itemBorder.Content = itemGrid;
        return itemBorder;
    }

    /// <summary>
    /// Wires a Clicked handler instead of a command, so the enabled state comes only from the bound
    /// path.
    /// </summary>
    private static Button ClickedButton(string text, EventHandler clicked, string enabledPath)
    {
        var button = new Button { Text = text };
        button.Clicked += clicked;
        button.SetBinding(VisualElement.IsEnabledProperty, enabledPath);
        return button;
    }
}
