using LordaNia.Models;

namespace LordaNia;

// Page that shows gallery of Styles from selected CatalogItem
[QueryProperty(nameof(ParamCatalogItem), "paramCatalogItem")]
[QueryProperty(nameof(ParamFontStyleCodes), "paramFontStyleCodes")]
[QueryProperty(nameof(ParamFontFamilyHistory), "paramFontFamilyHistory")]

public partial class FontStylesPage : ContentPage
{
    // Back command button
    public Command OnBackCommand { get; set; }

    /// <summary>
    /// Calls the InitializeComponent in FontStylesPage.Controls.cs, which builds the whole layout
    /// in code. No BindingContext is set here.
    /// </summary>
    public FontStylesPage()
	{
		InitializeComponent();
	}

    // Called to reset ViewModel to empty/null conditions
    public void ClearViewModel()
    {
    }

    // Method to proceed back to CatalogItem page
    public async void OnBackTapped(object sender, EventArgs args)
    {
        // Go back
        await Shell.Current.GoToAsync("..");
    }
}
