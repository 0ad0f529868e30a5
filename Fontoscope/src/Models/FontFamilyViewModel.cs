/*
 * View model for a page that shows one catalog item's image with its font family and foundry
 * names, and steps through a FontFamilyHistory. When started, a System.Threading.Timer calls
 * OnTimer every timerInterval milliseconds, which shows the item returned by SetCurrentItem(null)
 * through the page dispatcher; every manual navigation handler calls Stop first. The page
 * reference is captured on the first size allocation or navigation and is dropped once Shell
 * navigation no longer finds the page on the stack. ShowItem fades the old image out while the new
 * one downloads, then sizes it with AspectFitImage and fades it in. The handlers share the stopped
 * flag, the page, the history and the cached source and page dimensions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using LordaNia.Common;
using LordaNia.Data;
using Gallery;

namespace LordaNia.Models
{
    /// <summary>
    /// Slideshow state lives here; the page forwards its lifecycle and button events to the
    /// internal handlers.
    /// </summary>
    public class FontFamilyViewModel : BaseProperties
    {
        /// <param name="config"></param>
        public FontFamilyViewModel(IConfiguration config)
        {
            // GetRequiredSection throws if the configuration has no "Settings" section; the bound
            // AppSettings may still be null and is passed on as is.
            AppSettings? appSettings = config.GetRequiredSection("Settings").Get<AppSettings>();
            // This history is used until OnNavigatedTo receives one as a navigation parameter and
            // replaces it.
            fontFamilyHistory = new FontFamilyHistory(appSettings);

            OnBackCommand = new Command(
                execute: async () => {
                    // Goes up one level in the Shell route, with animation.
                    await Shell.Current.GoToAsync("..", true);    
                }
            );
        }

        /// <param name="state"></param>
        private void OnTimer(object? state)
        {
            // Timer callbacks run on a thread-pool thread and one may already be pending when Stop
            // disposes the timer, so the flag is checked again here.
            if (stopped) {
                return;
            }
            if (page is not null) {
                // Page controls may only be changed on the UI thread, so the work is dispatched
                // and the returned task is discarded.
                _ = page.Dispatcher.DispatchAsync(async () =>
                {
                    await ShowItem(page, fontFamilyHistory.SetCurrentItem(null));
                });
            }
        }

        internal void OnStartStop()
        {
            if (stopped) {
                Start();
            } else {
                Stop();
            }
        }

        /// <param name="pageParam"></param>
        internal void OnSizeAllocated(FontFamilyPage pageParam, double width, double height)
        {
            // Whichever of this method and OnNavigatedTo runs first stores the page and subscribes
            // to Navigated, so the handler is added once.
            if (firstTime) {
                page = pageParam;
                Shell.Current.Navigated += OnNavigated;
                firstTime = false;
            }
            // The cast truncates, e.g. 411.7 becomes 411.
            pageWidth = (int) width;
            pageHeight = (int) height;
            // Re-fits the image already shown to the new size using the cached source dimensions;
            // while those are still -1 the fit is (0, 0).
            if (page!.ImageItem is not null) {
                (int aspectFittedWidth, int aspectFittedHeight) = AspectFitImage(srcImageWidth, srcImageHeight, pageWidth, pageHeight);
                page.ImageItem.WidthRequest = aspectFittedWidth;
                page.ImageItem.HeightRequest = aspectFittedHeight;
            }
        }

        internal void OnNavigatedTo(FontFamilyPage pageParam, CatalogItem? catalogItemNavigationParam, FontFamilyHistory? fontFamilyHistoryNavigationParam)
        {
            if (firstTime) {
                page = pageParam;
                Shell.Current.Navigated += OnNavigated;
                firstTime = false;
            }
            // A history passed in navigation replaces the current one and enables the start/stop,
            // next and prev buttons through noHistory.
            if (fontFamilyHistoryNavigationParam != null) {
                fontFamilyHistory = fontFamilyHistoryNavigationParam;
                noHistory = false;
            }
            CatalogItem? catalogItem = null;
            // An explicit item becomes the history's current item; without one, the current item
            // is shown again.
            if (catalogItemNavigationParam != null) {
                UI.FontDetailsRoute = "FontFamilyPage";
                catalogItem = catalogItemNavigationParam;
                fontFamilyHistory.SetCurrentItem(catalogItem);
            }
            else {
                catalogItem = fontFamilyHistory.GetCurrentItem();
            }
            if (catalogItem != null) {
                // Showing a chosen item stops a running slideshow.
                if (!stopped) {
                    Stop();
                }
                page!.Dispatcher.Dispatch(async () => {
                    await ShowItem(page, catalogItem);
                });
            }
        }

        /// <summary>
        /// Unsubscribes and forgets the page once navigation removes it, so later handlers see a
        /// null page and ShowItem returns early.
        /// </summary>
        internal void OnNavigated(object? sender, ShellNavigatedEventArgs e)
        {
            if (page is null) {
                return;
            }
            // The search compares page references, not values.
            if (page.Navigation.NavigationStack.FirstOrDefault(p => p == page) == null) {
                // Page instance NOT found in the navigation stack.
                page = null;
                Shell.Current.Navigated -= OnNavigated;
            }
        }
        
        internal async void OnNavigatingFrom()
        {
            Stop();
            // Passing a null item clears the names and the image.
            await ShowItem(page, null);
        }

        internal void OnDisappearing()
        {
            Stop();
        }

        internal async Task OnImageTapped() 
        {
            // A tap opens the font family's store page while stopped; while playing, it only
            // pauses.
            if (stopped) {
                await StoreNavigateFontFamily();
            } else {
                Stop();
            }
        }

        internal async Task OnStoreNavigateFontFamily()
        {
            Stop();
            await StoreNavigateFontFamily();
        }

        internal async Task OnStoreNavigateFoundry()
        {
            Stop();
            // The foundry link is opened only when the history returns a non-empty URL.
            string url = fontFamilyHistory.GetItemFoundryStoreUrl();
            if (!string.IsNullOrEmpty(url)) {
                await Launcher.OpenAsync(url);
            }
        }

        internal async void OnPrevImage()
        {
            if (!stopped) {
                Stop();
            }
            CatalogItem? catalogItem = fontFamilyHistory.GetCurrentItem();
            if (catalogItem != null) {
                // Steps within the current item's images, not between items; nothing happens when
                // there is no current item or no previous image.
                CatalogImage? catalogImage = catalogItem.GetPrevImage();
                if (catalogImage!=null) {
                    await ShowItem(page, catalogItem, catalogImage);
                }
            }
        }

        internal async void OnNextImage()
        {
            if (!stopped) {
                Stop();
            }
            CatalogItem? catalogItem = fontFamilyHistory.GetCurrentItem();
            if (catalogItem != null) {
                CatalogImage? catalogImage = catalogItem.GetNextImage();
                if (catalogImage!=null) {
                    await ShowItem(page, catalogItem, catalogImage);
                }
            }
        }

        internal async void OnPrev()
        {
            if (!stopped) {
                Stop();
            }
            CatalogItem? catalogItem = fontFamilyHistory.GetPrevItem();
            if (catalogItem != null) {
                await ShowItem(page, catalogItem);
            }
        }

        internal async void OnNext()
        {
            if (!stopped) {
                Stop();
            }
            // Unlike OnPrev, the result is passed to ShowItem without a null check.
            CatalogItem? catalogItem = fontFamilyHistory.GetNextItem();
            // item can not be null
            await ShowItem(page, catalogItem);
        }

        internal void Stop()
        {
            // Safe to call repeatedly: a null timer is skipped and the buttons are refreshed each
            // time.
            stopped = true;
            timer?.Dispose();
            timer = null;
            SetControlButtons(page);
        }

        internal void Start()
        {
            stopped = false;
            // Buttons are updated before the timer exists so the pause symbol shows and image
            // stepping is disabled during play.
            SetControlButtons(page);
            timer = new Timer(new TimerCallback(OnTimer));
            // Due time 0 fires the first callback at once, then every timerInterval ms.
            timer.Change(0, timerInterval);
        }

        internal void OnViewToggle()
        {
            Stop();
        }

        /// <param name="pageParam"></param>
        /// <param name="catalogItem"></param>
        /// <param name="catalogImage"></param>
        private async Task ShowItem(FontFamilyPage? pageParam, CatalogItem? catalogItem, CatalogImage? catalogImage = null)
        {
            // Without a page there is nothing to draw; this happens before the first capture and
            // after OnNavigated clears it.
            if (pageParam is null) {
                return;
            }
            pageParam.LabelNoItem.IsVisible = false;
            pageParam.LabelNoItem.Text = string.Empty;

            byte[]? data = null;

            try {
                if (catalogItem != null) {

                    // The fade-out runs on the UI thread while serverTask below downloads on the
                    // thread pool, so neither waits for the other.
                    Task uiTask = pageParam.Dispatcher.DispatchAsync(async () =>
                    {
                        if (pageParam.ImageItem.Source is not null) {
                            await pageParam.ImageItem.FadeTo(0, animationInterval);
                        } else {
                            pageParam.ImageItem.Opacity = 0;
                        }
                        pageParam.ImageItem.Source = null;
                    });

                    // These stay -1 when no image is found, which makes AspectFitImage return (0,
                    // 0).
                    int imageWidth = -1, imageHeight = -1;
                    Task serverTask = Task.Run(async () => {
                        // An explicit image from OnPrevImage or OnNextImage wins over the item's
                        // default image.
                        CatalogImage? defaultImage = catalogImage ?? catalogItem.GetDefaultImage();
                        if (defaultImage != null) {
                            string? imageUrl = Gallery.Gallery.GetImageUrl(CatalogData.SizeVariants, CatalogData.ImageBaseUrl, defaultImage.ImageKey, defaultImage.ImageSizes, DataImageHeightVariant.Large, DataImageFormat.Webp, out imageWidth, out imageHeight);
                            data = await Service.GetByteArray(imageUrl, false);
                        }
                    });

                    // Any exception from either task lands in the catch below and leaves the
                    // source unset, so the failure label appears.
                    await Task.WhenAll(serverTask, uiTask);
                    (srcImageWidth, srcImageHeight) = (imageWidth, imageHeight);
                    if (data is not null) {
                        // The factory builds a new MemoryStream over the same bytes each time the
                        // image asks for its stream.
                        pageParam.ImageItem.Source = ImageSource.FromStream(() => new MemoryStream(data));
                    }

                    (int aspectFittedWidth, int aspectFittedHeight) = AspectFitImage(srcImageWidth, srcImageHeight, pageWidth, pageHeight);
                    pageParam.ImageItem.WidthRequest = aspectFittedWidth;
                    pageParam.ImageItem.HeightRequest = aspectFittedHeight;
                    (string fontFamily, string foundry) = fontFamilyHistory.GetFontFamily();
                    FontFamily = fontFamily; 
                    Foundry = foundry; 
                    
                    SetControlButtons(pageParam);

                    // Fades in only when an image was actually set.
                    if (pageParam.ImageItem.Source is not null) {
                        await pageParam.ImageItem.FadeTo(1, animationInterval);
                    }
                } else {
                    FontFamily = string.Empty; 
                    Foundry = string.Empty; 
                    pageParam.ImageItem.Source = null;
                }
            } catch(Exception) {
            }
            // The failure text is shown when an item was requested but no image ended up set, e.g.
            // the download returned null or threw.
            if (pageParam.ImageItem.Source is null && catalogItem is not null) {
                pageParam.LabelNoItem.Text = UI.TextWithInternetStatus(UI.FailedDownloadImage);
                pageParam.LabelNoItem.IsVisible = true;
            }
        }

        /// <param name="srcImageWidth"></param>
        /// <param name="srcImageHeight"></param>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        private (int width, int height) AspectFitImage(int srcImageWidth, int srcImageHeight, int pageWidth, int pageHeight)
        {
            // Unknown (-1) or empty source dimensions give a zero size, hiding the image.
            if (srcImageHeight<=0 || srcImageWidth<=0) {
                return (0, 0);
            }

            if (this.pageHeight<=0 || pageWidth<=0) {
                return (0, 0);
            }
    
            // For a 400x800 page: width 400 - 10 - 10 = 380 and height 800 - 20 - 60 - 60 = 660;
            // Gallery.AspectFit then scales the source into that box.
            int desiredWidth = pageWidth - gridMargin - gridMargin;
            int desiredHeight = this.pageHeight - gridMargin - gridMargin - fontFamilyRowHeight - controlsRowHeight;
            Gallery.Gallery.AspectFit(srcImageWidth, srcImageHeight, desiredWidth, desiredHeight, out int aspectFittedWidth, out int aspectFittedHeight);
            return (aspectFittedWidth, aspectFittedHeight);
        }

        /// <param name="pageParam"></param>
        private void SetControlButtons(FontFamilyPage? pageParam)
        {
            if (pageParam is null) {
                return;
            }

            // Without a navigation-supplied history, play, next and prev stay disabled.
            pageParam.ButtonStartStop.IsEnabled = !noHistory;         
            pageParam.ButtonStartStop.Text = stopped ? "▶" : "⏸";
            pageParam.ButtonNext.IsEnabled = !noHistory;
            // Prev also needs the history to report an earlier item.
            pageParam.ButtonPrev.IsEnabled = !noHistory && fontFamilyHistory.PeekPrev();
            CatalogItem? catalogItem = fontFamilyHistory.GetCurrentItem();
            // Image stepping is allowed only while stopped, and only when the current item has
            // another image in that direction.
            pageParam.ButtonNextImage.IsEnabled = stopped && catalogItem !=null && catalogItem.PeekNextImage();
            pageParam.ButtonPrevImage.IsEnabled = stopped && catalogItem !=null && catalogItem.PeekPrevImage();
        }

        private async Task StoreNavigateFontFamily()
        {
            string url = fontFamilyHistory.GetItemStoreUrl();
            if (!string.IsNullOrEmpty(url)) {
                await Launcher.OpenAsync(url);
            }
        }

        private static int countInstances = 0;

        /// <summary>
        /// Fixed layout sizes in pixels that AspectFitImage subtracts from the page size.
        /// </summary>
        private static int fontFamilyRowHeight = 60;
        private static int controlsRowHeight = 60;
        private static int gridMargin = 10;

        private FontFamilyPage? page = null;
        private FontFamilyHistory fontFamilyHistory;

        /// <summary>
        /// Setters raise PropertyChanged so bound labels update.
        /// </summary>
        public string FontFamily { get => fontFamily; set { fontFamily = value; OnPropertyChanged(nameof(FontFamily)); } }
        public string Foundry { get => foundry; set { foundry = value; OnPropertyChanged(nameof(Foundry)); } }
        private string fontFamily = string.Empty;
        private string foundry = string.Empty;
        
        /// <summary>
        /// -1 marks a size not yet known.
        /// </summary>
        private int srcImageWidth = -1;
        private int srcImageHeight = -1;
        private int pageWidth = -1;
        private int pageHeight = -1;

        private Timer? timer = null;

        /// <summary>
        /// Milliseconds between slides and for each fade.
        /// </summary>
        private uint timerInterval = 3000;
        private uint animationInterval = 750;
        /// <summary>
        /// Starts stopped; playback begins only when OnStartStop calls Start.
        /// </summary>
        private bool stopped = true;

        private bool firstTime = true;
        /// <summary>
        /// Stays true until OnNavigatedTo receives a history.
        /// </summary>
        private bool noHistory = true;

        public Command? OnBackCommand { get; set; }

        private async void ShowNextItem()
        {
            // Same call as OnTimer, but without the stopped check or the dispatcher hop.
            await ShowItem(page, fontFamilyHistory.SetCurrentItem(null));
        }
    }
}
