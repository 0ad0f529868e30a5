/*
 * Builds in code the view tree for one item of the font styles list. The card's layout sizes come
 * from the nearest FontStylesViewModel up the tree, while its text, colors, flags and pangram
 * image bind to the item itself. Each item is a bordered card with a header row (style name, info
 * text, a registered flag and a favorite star) above a clipped preview row. In the preview, a
 * gradient overlay fades the image out at the right edge. Taps and pointer enter/exit on the card
 * go to handlers on the root page, so root must be assigned before LoadDataTemplate is called, or
 * the first dereference throws.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using LordaNia.Models;

namespace LordaNia
{
    public partial class FontStylesPage : ContentPage
    {
        private sealed class StyleItemTemplate
        {
            // The page whose item template this builds (XAML compilation gives a data template its root).
            internal FontStylesPage root = null!;

            /// <summary>
            /// Returns a fresh item tree on each call, wiring new gesture recognizers to the same
            /// page handlers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var itemGrid = new Grid();
                itemGrid.SetBinding(VisualElement.HeightRequestProperty, ViewModelBinding("CollectionViewItemHeight"));
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                var marginColumn = new ColumnDefinition();
                // The trailing column is as wide as the collection view's left margin, so each
                // card keeps a gap of that width on its right.
                marginColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("Margin.Left", source: root.FindByName("collectionView")));
                itemGrid.ColumnDefinitions.Add(marginColumn);

                var itemBorder = new Border();
                Grid.SetColumn(itemBorder, 0);
                itemBorder.SetBinding(Border.StrokeProperty, "BorderColor");
                itemBorder.StrokeThickness = 1d;
                itemBorder.Margin = new Thickness(0d);
                itemBorder.SetBinding(Border.PaddingProperty, ViewModelBinding("CollectionViewItemPadding"));

                // Recognizers sit on the card border, not the outer grid, so taps and hover in the
                // trailing gap column are not reported.
                var tapRecognizer = new TapGestureRecognizer();
                tapRecognizer.Tapped += root.OnItemTapped;
                itemBorder.GestureRecognizers.Add(tapRecognizer);
                var pointerRecognizer = new PointerGestureRecognizer();
                pointerRecognizer.PointerEntered += root.PointerGestureRecognizer_PointerEntered;
                pointerRecognizer.PointerExited += root.PointerGestureRecognizer_PointerExited;
                itemBorder.GestureRecognizers.Add(pointerRecognizer);

                var contentGrid = new Grid();
                contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));

                var headerGrid = new Grid();
                Grid.SetRow(headerGrid, 0);
                // The name column takes the leftover width and the info column sizes to its text.
                // The last two columns are fixed at 20 units, so the flag and star keep their
                // places whether or not they are visible.
                headerGrid.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(20d)),
                    new ColumnDefinition(new GridLength(20d)));
                headerGrid.Padding = new Thickness(1d);
                headerGrid.SetBinding(VisualElement.HeightRequestProperty, ViewModelBinding("FontStyleLabelHeight"));

                var fontStyleLabel = new Label();
                Grid.SetColumn(fontStyleLabel, 0);
                fontStyleLabel.SetBinding(Label.TextProperty, "FontStyle");
                headerGrid.Children.Add(fontStyleLabel);

                var infoLabel = new Label();
                Grid.SetColumn(infoLabel, 1);
                infoLabel.SetBinding(Label.TextProperty, "Info");
                infoLabel.Padding = new Thickness(0d, 0d, 20d, 0d);
                infoLabel.HorizontalOptions = LayoutOptions.End;
                headerGrid.Children.Add(infoLabel);

                var registeredLabel = new Label();
                Grid.SetColumn(registeredLabel, 2);
                registeredLabel.Text = "⚐";
                // Shown only for registered styles; its enabled state follows WillBeFavorite, the
                // same property as the star.
                registeredLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRegistered");
                registeredLabel.SetBinding(VisualElement.IsEnabledProperty, "WillBeFavorite");
                registeredLabel.HorizontalOptions = LayoutOptions.Center;
                headerGrid.Children.Add(registeredLabel);

                var favoriteLabel = new Label();
                Grid.SetColumn(favoriteLabel, 3);
                favoriteLabel.Text = "☆";
                favoriteLabel.SetBinding(VisualElement.IsVisibleProperty, "IsFavoriteVisible");
                favoriteLabel.SetBinding(VisualElement.IsEnabledProperty, "WillBeFavorite");
                favoriteLabel.HorizontalOptions = LayoutOptions.Center;
                headerGrid.Children.Add(favoriteLabel);
                contentGrid.Children.Add(headerGrid);

                var previewLayout = new AbsoluteLayout();
                Grid.SetRow(previewLayout, 1);
                previewLayout.Margin = new Thickness(0d);
                // Clipping cuts off any part of the pangram image that is wider or taller than
                // this row.
                previewLayout.IsClippedToBounds = true;
                previewLayout.SetBinding(VisualElement.HeightRequestProperty, ViewModelBinding("PangramImageMaxHeight"));

                var pangramImage = new Image();
                pangramImage.SetBinding(Image.SourceProperty, "Source");
                // With PositionProportional, x = 0 pins the image to the left and y = 0.5 centers
                // it vertically. The -1 size is AbsoluteLayout's auto-size, so the bound
                // WidthRequest and HeightRequest set its size.
                AbsoluteLayout.SetLayoutBounds(pangramImage, new Rect(0d, 0.5, -1d, -1d));
                AbsoluteLayout.SetLayoutFlags(pangramImage, AbsoluteLayoutFlags.PositionProportional);
                pangramImage.SetBinding(VisualElement.WidthRequestProperty, "Width");
                pangramImage.SetBinding(VisualElement.HeightRequestProperty, "Height");
                previewLayout.Children.Add(pangramImage);

                var edgeLine = new BoxView();
                edgeLine.WidthRequest = 1d;
                edgeLine.SetBinding(VisualElement.HeightRequestProperty, ViewModelBinding("OpacityGradientHeight"));
                // A proportional x of 1 places the element's right edge on the layout's right
                // edge: for a 300-wide layout and a 1-wide line, x = (300 − 1) × 1 = 299.
                AbsoluteLayout.SetLayoutBounds(edgeLine, new Rect(1d, 0.5, -1d, -1d));
                AbsoluteLayout.SetLayoutFlags(edgeLine, AbsoluteLayoutFlags.PositionProportional);
                // Light theme takes the first value and dark theme the second, so the line matches
                // the White or Black resource of the current theme.
                edgeLine.SetAppTheme(BoxView.ColorProperty, FindResource("White"), FindResource("Black"));
                previewLayout.Children.Add(edgeLine);

                var fadeBorder = new Border();
                fadeBorder.SetBinding(VisualElement.WidthRequestProperty, ViewModelBinding("OpacityGradientWidth"));
                fadeBorder.SetBinding(VisualElement.HeightRequestProperty, ViewModelBinding("OpacityGradientHeight"));
                // Same anchor as the edge line; added after it, so the fade is drawn on top of the
                // line.
                AbsoluteLayout.SetLayoutBounds(fadeBorder, new Rect(1d, 0.5, -1d, -1d));
                AbsoluteLayout.SetLayoutFlags(fadeBorder, AbsoluteLayoutFlags.PositionProportional);
                fadeBorder.StrokeThickness = 0d;

                // The gradient runs left to right across the border, from a transparent color to
                // the opaque theme color, fading the image toward the right edge.
                var fadeBrush = new LinearGradientBrush();
                fadeBrush.StartPoint = new Point(0d, 0d);
                fadeBrush.EndPoint = new Point(1d, 0d);
                var fadeStart = new GradientStop();
                fadeStart.SetAppTheme(GradientStop.ColorProperty, FindResource("TransparentWhite"), FindResource("TransparentBlack"));
                fadeStart.Offset = 0f;
                fadeBrush.GradientStops.Add(fadeStart);
                var fadeEnd = new GradientStop();
                fadeEnd.SetAppTheme(GradientStop.ColorProperty, FindResource("White"), FindResource("Black"));
                fadeEnd.Offset = 1f;
                fadeBrush.GradientStops.Add(fadeEnd);
                fadeBorder.Background = fadeBrush;
                previewLayout.Children.Add(fadeBorder);

                contentGrid.Children.Add(previewLayout);
                itemBorder.Content = contentGrid;
                itemGrid.Children.Add(itemBorder);
                return itemGrid;
            }

            /// <summary>
            /// FindAncestorBindingContext walks up to the first ancestor whose BindingContext is a
            /// FontStylesViewModel. This lets every item read shared sizes while its own
            /// BindingContext stays the item.
            /// </summary>
            private static Binding ViewModelBinding(string path)
            {
                return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FontStylesViewModel)));
            }

            /// <summary>
            /// Looks in the page's resources first, then the application's, and returns null if
            /// neither holds the key.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
