/*
 * Shows a list bound to the injected view model and, when that view model sends a download or zip
 * message carrying a FontsetButton, places a progress panel on fontOverlay. Each handler creates a
 * label, a bar and a Cancel button, and subscribes to the matching progress message. It then
 * awaits the operation and afterwards unsubscribes and removes the panel. All subscriptions are
 * keyed on this page, so the progress subscription has to be removed before another can take its
 * place.
 */
using LordaNia.ViewModels;

namespace LordaNia;

public partial class FontsetPage : ContentPage
{
	public FontsetPage(FontsetViewModel viewModel)
	{
		InitializeComponent();
		// The list source is set directly, apart from the BindingContext set on the next line.
		yyy.ItemsSource = viewModel.yyy;
		BindingContext = viewModel;
		MessagingCenter.Subscribe<FontsetViewModel, FontsetButton>(this, FontsetViewModel.FontDownload, async (sender, arg) =>
		{
			try
			{
				// A fresh source for each message, so Cancel only affects the operation started by
				// this message.
				var cancelator = new CancellationTokenSource();
				var progressGrid = new Grid
				{
					RowDefinitions = new RowDefinitionCollection
					{
						new RowDefinition(GridLength.Auto),
						new RowDefinition(GridLength.Auto),
						new RowDefinition(GridLength.Auto)
					},
					Margin = 20
				};

				var downloadLabel = new Label
				{
					FontSize = 18,
					HorizontalOptions = LayoutOptions.Fill,
					HorizontalTextAlignment = TextAlignment.Center
				};
				progressGrid.Add(downloadLabel, 0, 0);

				var progressBar = new ProgressBar();
				progressGrid.Add(progressBar, 0, 1);

				var button = new Button
				{
					Text = "Cancel",
					WidthRequest = 100
				};
				button.Clicked += (sender, arg) => cancelator.Cancel();
				progressGrid.Add(button, 0, 2);

				// Subscribed before DownloadFontmap is awaited so that its first progress messages
				// are shown. Progress 0.5 gives a bar at half and "50.0%" with the N1 format.
				MessagingCenter.Subscribe<FontsetViewModel, FileProgress>(this, FontsetViewModel.DownloadProgress, (sender, arg) =>
				{
					var progress = arg.Progress;
					downloadLabel.Text = $"Downloading {arg.FontName}: {(progress * 100).ToString("N1")}%";
					progressBar.Progress = progress;
					progressBar.ProgressColor = Colors.Blue;
				});
				fontOverlay.Children.Add(progressGrid);

				// On success, only this grid is removed from the overlay.
				await arg.DownloadFontmap(cancelator);
				MessagingCenter.Unsubscribe<FontsetViewModel, FileProgress>(this, FontsetViewModel.DownloadProgress);
				fontOverlay.Children.Remove(progressGrid);
			}
			catch (Exception)
			{
				// On any exception the progress subscription is dropped, and Clear removes every
				// child of fontOverlay, not only this grid.
				MessagingCenter.Unsubscribe<FontsetViewModel, FileProgress>(this, FontsetViewModel.DownloadProgress);
				fontOverlay.Children.Clear();
			}
		});
		// Same flow as the download handler, but using the zipping message, text and ZipFontmap.
		MessagingCenter.Subscribe<FontsetViewModel, FontsetButton>(this, FontsetViewModel.FontZipping, async (sender, arg) =>
		{
			try
			{
				var cancelator = new CancellationTokenSource();
				var progressGrid = new Grid
				{
					RowDefinitions = new RowDefinitionCollection
					{
						new RowDefinition(GridLength.Auto),
						new RowDefinition(GridLength.Auto),
						new RowDefinition(GridLength.Auto)
					},
					Margin = 20
				};

				var downloadLabel = new Label
				{
					FontSize = 18,
					HorizontalOptions = LayoutOptions.Fill,
					HorizontalTextAlignment = TextAlignment.Center
				};
				progressGrid.Add(downloadLabel, 0, 0);

				var progressBar = new ProgressBar();
				progressGrid.Add(progressBar, 0, 1);

				var button = new Button
				{
					Text = "Cancel",
					WidthRequest = 100
				};
				button.Clicked += (sender, arg) => cancelator.Cancel();
				progressGrid.Add(button, 0, 2);

				MessagingCenter.Subscribe<FontsetViewModel, FileProgress>(this, FontsetViewModel.ZippingProgress, (sender, arg) =>
				{
					var progress = arg.Progress;
					downloadLabel.Text = $"Zipping {arg.FontName}: {(progress * 100).ToString("N1")}%";
					progressBar.Progress = progress;
					progressBar.ProgressColor = Colors.Blue;
				});
				fontOverlay.Children.Add(progressGrid);

				await arg.ZipFontmap(cancelator);
				MessagingCenter.Unsubscribe<FontsetViewModel, FileProgress>(this, FontsetViewModel.ZippingProgress);
				fontOverlay.Children.Remove(progressGrid);
			}
			catch (Exception)
			{
				// As in the download handler, an exception clears the whole overlay.
				MessagingCenter.Unsubscribe<FontsetViewModel, FileProgress>(this, FontsetViewModel.ZippingProgress);
				fontOverlay.Children.Clear();
			}
		});
	}
}
