/*
 * Runs page lifecycle and input handlers. On appearing it deactivates, removes, then activates;
 * navigating to it removes then activates; navigating away deactivates. Removing clears the medium
 * tint and the highlight, then calls the tap handler with null arguments. The other handlers
 * recolor a hint label on pointer enter and exit, focus an account entry, and mark a tapped
 * favorite as loading.
 */
using LordaNia.Data;
using LordaNia.Models;

namespace LordaNia;

public partial class FontsetPage : ContentPage
{
	public CollectionView CollectionViewControl
	{
		set { collectionView = value; }
	}

	public FontsetPage(FontsetViewModel viewModel)
	{
		InitializeComponent();
	}

	void ContentPage_Appearing(object sender, EventArgs e)
	{
		OnDeactivate(this, null);
		OnRemove(this, null);
		OnActivate(this, null);
	}

	void ContentPage_NavigatedTo(object sender, NavigatedToEventArgs e)
	{
		OnRemove(this, null);
		OnActivate(this, null);
	}

	void ContentPage_NavigatingFrom(object sender, NavigatingFromEventArgs e)
	{
		OnDeactivate(this, null);
	}

	void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
	{
	}

	void OnRemove(object sender, EventArgs e)
	{
		this.ClearMediumTint();
		this.ClearHighlight();
		OnItemTapped(null, null);
	}

	void OnActivate(object sender, EventArgs e)
	{
	}

	void OnDeactivate(object sender, EventArgs e)
	{
	}

	void OnItemTapped(object sender, TappedEventArgs e)
	{
	}

	internal void SetAccountEntriesFocus()
	{
		// The password entry wins when both entries are visible; if neither is visible, focus
		// stays where it is.
		if (this.entryPassword.IsVisible)
		{
			entryPassword.Focus();
		}
		else if (this.entryEmail.IsVisible)
		{
			entryEmail.Focus();
		}
	}

	private void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
	{
		labelHintActivation.TextColor = Colors.Red;
	}

	private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
	{
		labelHintActivation.TextColor = Color.Parse("White");
	}

	private void OnRemFavInfoTapped(object sender, TappedEventArgs e)
	{
		// Acts only when the sender is an AccessibleLabel bound to a Favorite and VM is set.
		if (sender is MauiBinding.AccessibleLabel al
			&& al.BindingContext is Favorite fav && VM is not null)
		{
			fav.SetProperty(x => x.Exists, "false", x => { x.Loading = true; });

			// Clears Loading about one second later, without awaiting the delay.
			_ = Task.Delay(1000).ContinueWith((ts) => { fav.Loading = false; });
		}
	}
}
