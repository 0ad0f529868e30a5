/*
 * Builds a shell with no flyout that holds one Catalog page route.
 */
namespace LordaNia;

public partial class AppShell : Shell
{
    private void InitializeComponent()
    {
        FlyoutBehavior = FlyoutBehavior.Disabled;

        Items.Add(new ShellContent
        {
            Title = "Catalog",
            Route = "CatalogPage",
            ContentTemplate = new DataTemplate(typeof(CatalogPage))
        });
    }
}
