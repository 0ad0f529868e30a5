/*
 * Builds the page's layout in code: a header, a data-bound style list, a footer with pangram
 * inputs, and a busy indicator.
 */
using LordaNia.Models;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Layouts;

namespace LordaNia;

public partial class FontStylesPage : ContentPage
{
    private Label labelHintMoreInfo;
    private Label labelHintFavorites;
    private CollectionView collectionView;
    /// <summary>
    /// Edits are committed on both Unfocused and Completed, so leaving the field also applies them.
    /// </summary>
    private Entry entryPangramText;
    private Entry entryPangramSize;

    private void InitializeComponent()
    {
        var hintColor = new Color(1f, 0.6f, 0f, 1f);

        Shell.SetNavBarIsVisible(this, false);
        NavigatedTo += ContentPage_NavigatedTo;
        NavigatingFrom += ContentPage_NavigatingFrom;
        NavigatedFrom += ContentPage_NavigatedFrom;

        var backButtonBehavior = new BackButtonBehavior { IsVisible = false };
        backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, "OnBackCommand");
        Shell.SetBackButtonBehavior(this, backButtonBehavior);

        var rootGrid = new Grid
        {
            Margin = new Thickness(0, 0, 0, 0),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(45))
            }
        };
        var pageTap = new TapGestureRecognizer();
        pageTap.Tapped += Page_Tapped;
        rootGrid.GestureRecognizers.Add(pageTap);

        // Header
        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(30)),
                new ColumnDefinition(new GridLength(700)),
                new ColumnDefinition(new GridLength(30))
            },
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Center,
            MaximumWidthRequest = 1440,
            Margin = new Thickness(0, 5, 0, 0)
        };
        Grid.SetRow(headerGrid, 0);

        var headerBackButton = new Button { Text = "←", HorizontalOptions = LayoutOptions.Start };
        Grid.SetColumn(headerBackButton, 0);
        headerBackButton.SetBinding(Button.CommandProperty, "OnBackCommand");
        headerGrid.Children.Add(headerBackButton);

        var titleGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(20)),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(20)),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(titleGrid, 1);

        var familyGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(36)),
                new RowDefinition(new GridLength(24))
            }
        };
        Grid.SetColumn(familyGrid, 2);

        var fontFamilyButton = new Button
        {
            FontSize = 24,
            HeightRequest = 36,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(5, 0)
        };
        Grid.SetRow(fontFamilyButton, 0);
        fontFamilyButton.SetBinding(Button.TextProperty, "FontFamily");
        fontFamilyButton.SetBinding(ToolTipProperties.TextProperty, new Binding("FontFamily", stringFormat: "More on {0}..."));
        fontFamilyButton.Clicked += OnStoreNavigateFontFamily;
        fontFamilyButton.SetBinding(VisualElement.IsVisibleProperty, "OneFontFamilyMode");
        familyGrid.Children.Add(fontFamilyButton);

        var foundryButton = new Button
        {
            FontSize = 18,
            HeightRequest = 24,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(5, 0)
        };
        Grid.SetRow(foundryButton, 1);
        foundryButton.SetBinding(Button.TextProperty, "Foundry");
        foundryButton.SetBinding(ToolTipProperties.TextProperty, new Binding("Foundry", stringFormat: "More by {0}..."));
        foundryButton.Clicked += OnStoreNavigateFoundry;
        foundryButton.SetBinding(VisualElement.IsVisibleProperty, "OneFontFamilyMode");
        familyGrid.Children.Add(foundryButton);

        titleGrid.Children.Add(familyGrid);

        labelHintMoreInfo = new Label
        {
            StyleId = "labelHintMoreInfo",
            FontSize = 12,
            TextColor = hintColor,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(labelHintMoreInfo, 0);
        labelHintMoreInfo.SetBinding(Label.TextProperty, "HintMoreInfoText");
        labelHintMoreInfo.SetBinding(VisualElement.IsVisibleProperty, "HintMoreInfo");
        titleGrid.Children.Add(labelHintMoreInfo);

        labelHintFavorites = new Label
        {
            StyleId = "labelHintFavorites",
            FontSize = 12,
            TextColor = hintColor,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(labelHintFavorites, 4);
        labelHintFavorites.SetBinding(Label.TextProperty, "HintFavoritesText");
        labelHintFavorites.SetBinding(VisualElement.IsVisibleProperty, "HintFavorites");
        titleGrid.Children.Add(labelHintFavorites);

        headerGrid.Children.Add(titleGrid);
        rootGrid.Children.Add(headerGrid);

        // Styles list
        var contentGrid = new Grid();
        Grid.SetRow(contentGrid, 1);

        var itemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        itemsLayout.SetBinding(LinearItemsLayout.ItemSpacingProperty, "CollectionViewItemSpacing");

        var emptyLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        emptyLabel.SetBinding(Label.TextProperty, "Info");

        var emptyFlex = new FlexLayout
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        emptyFlex.Children.Add(emptyLabel);

        var emptyView = new ContentView
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Content = emptyFlex
        };

        collectionView = new CollectionView
        {
            StyleId = "collectionView",
            HorizontalOptions = LayoutOptions.Center,
            ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
            SelectionMode = SelectionMode.None,
            ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
            ItemsLayout = itemsLayout,
            ItemTemplate = new DataTemplate(new StyleItemTemplate { root = this }.LoadDataTemplate),
            EmptyView = emptyView
        };
        Grid.SetRow(collectionView, 0);
        collectionView.SetBinding(View.MarginProperty, "CollectionViewMargin");
        collectionView.SetBinding(VisualElement.WidthRequestProperty, "CollectionViewWidth");
        collectionView.Scrolled += collectionView_Scrolled;
        contentGrid.Children.Add(collectionView);

        rootGrid.Children.Add(contentGrid);

        // Footer
        var footerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(30)),
                new ColumnDefinition(new GridLength(90)),
                new ColumnDefinition(new GridLength(90)),
                new ColumnDefinition(new GridLength(360)),
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(new GridLength(120)),
                new ColumnDefinition(new GridLength(30))
            },
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Center,
            MaximumWidthRequest = 1440,
            Margin = new Thickness(0, 0, 0, 5)
        };
        Grid.SetRow(footerGrid, 2);

        var footerBackButton = new Button { Text = "←", HorizontalOptions = LayoutOptions.Start };
        Grid.SetColumn(footerBackButton, 0);
        footerBackButton.SetBinding(Button.CommandProperty, "OnBackCommand");
        footerGrid.Children.Add(footerBackButton);

        var catalogButton = new Button
        {
            Text = "\uF2FB Catalog",
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0)
        };
        Grid.SetColumn(catalogButton, 1);
        catalogButton.Clicked += OnNavigateCatalog;
        footerGrid.Children.Add(catalogButton);

        var postersButton = new Button
        {
            Text = "\uF2FA Posters",
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0)
        };
        Grid.SetColumn(postersButton, 2);
        postersButton.Clicked += OnViewToggle;
        postersButton.SetBinding(VisualElement.IsVisibleProperty, "CanToggleView");
        footerGrid.Children.Add(postersButton);

        var pangramGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(new GridLength(240)),
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(new GridLength(40))
            },
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(pangramGrid, 3);

        var textLabel = new Label
        {
            Text = "Text:",
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(textLabel, 0);
        textLabel.SetBinding(VisualElement.IsEnabledProperty, "CanChangePangram");
        pangramGrid.Children.Add(textLabel);

        entryPangramText = new Entry
        {
            StyleId = "entryPangramText",
            Margin = new Thickness(0, 0, 0, 0),
            HorizontalTextAlignment = TextAlignment.Start
        };
        Grid.SetColumn(entryPangramText, 1);
        entryPangramText.SetBinding(Entry.TextProperty, "PangramText");
        entryPangramText.SetBinding(VisualElement.IsEnabledProperty, "CanChangePangram");
        entryPangramText.Unfocused += EntryPangram_Completed;
        entryPangramText.Completed += EntryPangram_Completed;
        pangramGrid.Children.Add(entryPangramText);

        var sizeLabel = new Label
        {
            Text = "Size:",
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(sizeLabel, 2);
        sizeLabel.SetBinding(VisualElement.IsEnabledProperty, "CanChangePangram");
        pangramGrid.Children.Add(sizeLabel);

        entryPangramSize = new Entry
        {
            StyleId = "entryPangramSize",
            Margin = new Thickness(0, 0, 0, 0)
        };
        Grid.SetColumn(entryPangramSize, 3);
        entryPangramSize.SetBinding(Entry.TextProperty, "PangramSize");
        entryPangramSize.SetBinding(VisualElement.IsEnabledProperty, "CanChangePangram");
        entryPangramSize.Unfocused += EntrySize_Completed;
        entryPangramSize.Completed += EntrySize_Completed;
        pangramGrid.Children.Add(entryPangramSize);

        footerGrid.Children.Add(pangramGrid);

        var favoritesButton = new Button
        {
            Text = "☆ Favorites",
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(favoritesButton, 5);
        favoritesButton.Clicked += OnNavigateToFontset;
        footerGrid.Children.Add(favoritesButton);

        rootGrid.Children.Add(footerGrid);

        // Busy indicator
        var busyIndicator = new ActivityIndicator
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(busyIndicator, 1);
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        rootGrid.Children.Add(busyIndicator);

        Content = rootGrid;
    }
}
