/*
 * Builds the page from its compiled XAML and binds the page to itself.
 */
using LordaNia.Models;
namespace LordaNia;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FontsetPage : ContentPage
{
	public FontsetPage()
	{
		InitializeComponent();

		// XAML bindings resolve against this page's own properties.
		BindingContext = this;
	}
}
