/*
 * Drives the font family page. A catalog item arriving as a Shell query parameter is expanded into
 * a set of example fonts, which is added to a collection reached through the FontFamilyViewModel
 * type. Each Shell navigation may also queue an auto-advance loop on the UI thread. The loop runs
 * the view model's start action, then repeatedly evaluates its call-to-action and steps back or
 * forward until that action reports done or the current page changes. A shared stop flag links the
 * buttons and the loop: it is read when navigation fires, and the manual step buttons set it
 * before running their commands.
 */
using LordaNia.Converters;
using LordaNia.Data;
using LordaNia.DataCatalog;
using LordaNia.Extensions;
using LordaNia.Models;
using LordaNia.Resources.Styles;

namespace LordaNia.Pages;


[QueryProperty(nameof(ParamCatalogItem), "paramCatalogItem")]
[QueryProperty(nameof(ParamFontFamilyHistory), "paramFontFamilyHistory")]
public partial class FontFamilyPage : ContentPage
{
    public FontFamilyPage(FontFamilyViewModel fontFamilyViewModel)
    {

        #region Resources Init! =================================================================================
   
        // Subscribed before InitializeComponent, so OnNavigated runs after every Shell navigation
        // in the app, not only those to this page; the handler therefore checks the current page
        // itself.
        Shell.Current.Navigated += OnNavigated;
        InitializeComponent();

        #endregion Resources Init! =================================================================================

        // The view model receives this page before it becomes the binding context.
        fontFamilyViewModel.Subscribe(this);
        BindingContext = fontFamilyViewModel;

    }

    #region CatalogItem Params! ====================================================
    internal Image ImageItem { get; private set; }
    internal Label LabelNoItem { get; private set; }

    internal Button ButtonStartStop { get; private set; }
    internal Button ButtonPrev { get; private set; }
    internal Button ButtonNext { get; private set; }
    internal Button ButtonPrevImage { get; private set; }
    internal Button ButtonNextImage { get; private set; }

    /// <summary>
    /// Shell sets this from the paramCatalogItem query parameter during navigation; there is no
    /// getter, and the value is only used here to build one example fontset.
    /// </summary>
    public CatalogItem ParamCatalogItem
    {
        set
        {
            #region Header
            this.Title = value.Filter.Header.FamilyName;
            #endregion


            // The start/stop button shows the first Ui key as it is, while the prev button shows
            // the last key without its first character, e.g. a key "xAB" gives "AB". Keys.First
            // and Keys.Last throw when there are no keys, and a zero-length key makes Substring
            // throw because its length argument becomes -1.
            buttonStartStop.Text = value.Filter.Controls.Ui.Keys.First();
            buttonPrev.Text = value.Filter.Controls.Ui.Keys.Last().Substring(1, value.Filter.Controls.Ui.Keys.Last().Length - 1);

            // Header fields are copied into the new set's history record, and the set's Id becomes
            // the ExampleFontId of every item below, tying the items to this set.
            ModelExampleFontset modelExampleFontset = new ModelExampleFontset();
            modelExampleFontset.DataFontFamilyHistory.FontFamilyId = value.Filter.Header.Id;
            modelExampleFontset.DataFontFamilyHistory.FontFamilyName = value.Filter.Header.FamilyName;
            modelExampleFontset.DataFontFamilyHistory.FontSubFamilyName = value.Filter.Header.SubFamilyName;
            modelExampleFontset.DataFontFamilyHistory.FontRevision = value.Filter.Header.Revision;
            modelExampleFontset.DataFontFamilyHistory.FoundryName = value.Filter.Header.FoundryName;
            modelExampleFontset.DataFontFamilyHistory.FontFilePath = value.InstallFolderFontResource;

            // One item per state: its button label is the state, and its name wraps the state
            // between the first and last Ui values, e.g. values "a" and "z" with state "B" give
            // "aBz". Its image is the first PNG that WhereCustom returns for the state with a null
            // second filter, and First throws if nothing matches.
            foreach (var item in value.Filter.Controls.States)
            {
                ButtonControl buttonControl = new ButtonControl();
                buttonControl.LabelContent = item;
                ExampleFontModel exampleFontModel = new ExampleFontModel();
                exampleFontModel.ButtonControl = buttonControl;
                exampleFontModel.ExampleFont = new ExampleFont();
                exampleFontModel.ExampleFont.ExampleFontId = modelExampleFontset.Id;
                exampleFontModel.ExampleFont.ExampleFontName = value.Filter.Controls.Ui.Values.First() + item + value.Filter.Controls.Ui.Values.Last();
                exampleFontModel.ExampleFont.ExampleFontFilePath = value.FilterImages.WhereCustom(item, null, Data.Controls.Ui.node.output.format.png).First().InstallFilePathImage;
                modelExampleFontset.Items.Add(exampleFontModel);
            }

            {
            // Four unlabelled items follow, each named after the family and using the image
            // matched by one Ui key (first character dropped) and one Ui value, in the order
            // first/first, first/last, last/first, last/last.
            ButtonControl buttonControl = new ButtonControl();
            buttonControl.LabelContent=null;
            ExampleFontModel exampleFontModel = new ExampleFontModel();
            exampleFontModel.ButtonControl = buttonControl;
            exampleFontModel.ExampleFont = new ExampleFont();
            exampleFontModel.ExampleFont.ExampleFontId = modelExampleFontset.Id;
            exampleFontModel.ExampleFont.ExampleFontName = value.Filter.Header.FamilyName;
            exampleFontModel.ExampleFont.ExampleFontFilePath = value.FilterImages.WhereCustom(value.Filter.Controls.Ui.Keys.First().Substring(1, value.Filter.Controls.Ui.Keys.First().Length - 1), value.Filter.Controls.Ui.Values.First(), Data.Controls.Ui.node.output.format.png).First().InstallFilePathImage;
            modelExampleFontset.Items.Add(exampleFontModel);
			}

			{
			ButtonControl buttonControl = new ButtonControl();
			buttonControl.LabelContent=null;
			ExampleFontModel exampleFontModel = new ExampleFontModel();
			exampleFontModel.ButtonControl = buttonControl;
			exampleFontModel.ExampleFont = new ExampleFont();
			exampleFontModel.ExampleFont.ExampleFontId = modelExampleFontset.Id;
			exampleFontModel.ExampleFont.ExampleFontName = value.Filter.Header.FamilyName;
			exampleFontModel.ExampleFont.ExampleFontFilePath = value.FilterImages.WhereCustom(value.Filter.Controls.Ui.Keys.First().Substring(1, value.Filter.Controls.Ui.Keys.First().Length - 1), value.Filter.Controls.Ui.Values.Last(), Data.Controls.Ui.node.output.format.png).First().InstallFilePathImage;
			modelExampleFontset.Items.Add(exampleFontModel);
			}

			{
			ButtonControl buttonControl = new ButtonControl();
			buttonControl.LabelContent=null;
			ExampleFontModel exampleFontModel = new ExampleFontModel();
			exampleFontModel.ButtonControl = buttonControl;
			exampleFontModel.ExampleFont = new ExampleFont();
			exampleFontModel.ExampleFont.ExampleFontId = modelExampleFontset.Id;
			exampleFontModel.ExampleFont.ExampleFontName = value.Filter.Header.FamilyName;
			exampleFontModel.ExampleFont.ExampleFontFilePath = value.FilterImages.WhereCustom(value.Filter.Controls.Ui.Keys.Last().Substring(1, value.Filter.Controls.Ui.Keys.Last().Length - 1), value.Filter.Controls.Ui.Values.First(),  Data.Controls.Ui.node.output.format.png).First().InstallFilePathImage;
			modelExampleFontset.Items.Add(exampleFontModel);
            }

            {
            ButtonControl buttonControl = new ButtonControl();
            buttonControl.LabelContent=null;
            ExampleFontModel exampleFontModel = new ExampleFontModel();
            exampleFontModel.ButtonControl = buttonControl;
            exampleFontModel.ExampleFont = new ExampleFont();
            exampleFontModel.ExampleFont.ExampleFontId = modelExampleFontset.Id;
            exampleFontModel.ExampleFont.ExampleFontName = value.Filter.Header.FamilyName;
            exampleFontModel.ExampleFont.ExampleFontFilePath = value.FilterImages.WhereCustom(value.Filter.Controls.Ui.Keys.Last().Substring(1, value.Filter.Controls.Ui.Keys.Last().Length - 1), value.Filter.Controls.Ui.Values.Last(), Data.Controls.Ui.node.output.format.png).First().InstallFilePathImage;
            modelExampleFontset.Items.Add(exampleFontModel);
			}
            // Each assignment of a catalog item adds one more set to this collection.
            FontFamilyViewModel.ResponsedExampleFonts.Add(modelExampleFontset);
        }
    }
    #endregion
    #region FontFamilyPage History! ================================================
    public FontFamilyHistory ParamFontFamilyHistory
    {
        set
        {
        }
    }
    #endregion


    #region Navigate

    /// <summary>
    /// When the shared stop flag is not set, it queues work on the main dispatcher. If the landing
    /// page is a FontFamilyPage, that work runs the start action and then loops until the
    /// call-to-action reports done or the current page changes.
    /// </summary>
    internal void OnNavigated(object sender, ShellNavigatedEventArgs e)
    {
            // The flag is read only here, at navigation time; a loop that is already running never
            // checks it.
            if (FontFamilyViewModel.IsPageStoped is true)
            {
                return;
            }
            else
            {
                // DispatchAsync is not awaited, so OnNavigated returns at once while the loop
                // lives on as queued UI-thread work.
                Application.Current.Dispatcher.DispatchAsync(task);
                async Task task()
                {
                    // Captured once; every later check compares Shell.Current.CurrentPage with
                    // this instance, so moving to a different page instance ends the loop.
                    Page currentPage = Shell.Current.CurrentPage;
                    if (currentPage is FontFamilyPage)
                    {
                        {
                            // Called without await, before the start action.
                            FontFamilyViewModel.IsPageStopedAsync(true);


                        }
                        {

                            // Awaited, so the loop begins only after the start action finishes.
                            await FontFamilyViewModel.FontFamilyPageCallToStartActionAsync();
                        }

                    #region callToAction
                    {
                        // autoActionLoopRun ends the loop once the action reports completion,
                        // lastRunComplete blocks a new run while one is in progress, and interval
                        // counts runs, starting at -1.
                        bool autoActionLoopRun = true;
                        bool lastRunComplete = true;
                        int everyMilliseconds = 1200;

                        int interval = -1;

                        do
                        {
                            // The wait is max(0, 100 + 1200 * min(interval, 1)): interval -1 gives
                            // max(0, -1100) = 0 ms before the first run, 0 gives 100 ms before the
                            // second, and 1 or more gives 1300 ms before every later run.
                            await Task.Delay(Math.Max(0, 100 + (everyMilliseconds * Math.Min(interval, 1))));

                            // A run starts only while the loop is on, the previous run has
                            // finished and the captured page is still current.
                            if (autoActionLoopRun is true && lastRunComplete is true && Shell.Current.CurrentPage == currentPage)
                            {

                                // Awaiting the dispatched run makes the outer loop wait for the
                                // whole run, including the hold at its end, before the next delay.
                                await Application.Current.Dispatcher.DispatchAsync(task);
                                async Task task()
                                {
                                    // The count taken here feeds the delay formula above.
                                    interval = interval + 1;
                                    lastRunComplete = false;

                                    // FontFamilyPageCallToActionX false keeps the loop going, with
                                    // FontFamilyPageCallToActionXProvider choosing the step
                                    // direction; true stops the loop and awaits the cancel action.
                                    await FontFamilyViewModel.FontFamilyPageCallToActionXAsync();
                                    {
                                        #region ControllerCallMethodeName

                                        if (FontFamilyViewModel.FontFamilyPageCallToActionX is false)
                                        {
                                            // Back steps with Prev(0) and Forward with Next(0);
                                            // any other provider value makes the run a no-op, and
                                            // the loop continues.
                                            switch (FontFamilyViewModel.FontFamilyPageCallToActionXProvider)
                                            {
                                                case CallActionPosition.Back:
                                                {
                                                    FontFamilyViewModel.Prev(0);
                                                    break;
                                                }
                                                case CallActionPosition.Forward:
                                                {
                                                    FontFamilyViewModel.Next(0);
                                                    break;
                                                }
                                                default:
                                                break;
                                            }
                                        }
                                        else
                                        {
                                                // Cleared before the cancel is awaited, so neither
                                                // loop condition allows another run.
                                                autoActionLoopRun = false;
                                                await FontFamilyViewModel.FontFamilyPageCallToActionCancel();
                                        }

                                        #endregion
                                    }

                                            // The run is marked finished before the hold. The hold
                                            // polls every 500 ms and keeps the run, and so the
                                            // outer loop, waiting while IsControlActive is true,
                                            // the loop is on and the page is unchanged.
                                            lastRunComplete = true;
                                    do
                                    {
                                        await Task.Delay(500);
                                    } while (autoActionLoopRun is true && Shell.Current.CurrentPage == currentPage && FontFamilyViewModel.IsControlActive);


                                }
                            }
                        }
                        while (autoActionLoopRun is true && Shell.Current.CurrentPage == currentPage);
                        autoActionLoopRun = false;
                    }
                    #endregion
                    }
                }
            }

        }

        private void ContentPage_NavigatedTo(object sender, NavigatedToEventArgs e)
        {
        }

        private void ContentPage_NavigatingFrom(object sender, NavigatingFromEventArgs e)
        {


        }

        private void ContentPage_NavigatedFrom(object sender, NavigatedFromEventArgs e)
        {
        }
        #endregion
        #region FontFamilyPage Actions! ================================================
        /// <summary>
        /// Setting the stop flag makes the next Navigated event return early, so no new loop
        /// starts; a loop that is already running is not affected.
        /// </summary>
        internal void OnStopped()
        {
            FontFamilyViewModel.IsPageStoped = true;




        }
        internal void OnDestroying()
        {

        }

        #endregion

        /// <summary>
        /// This toggle is keyed on the sender's text colour, and the sender must be a Button. Any
        /// colour other than #8150FF switches to the purple look and clears the stop flag. Purple
        /// switches to grey, sets the flag and runs CancelCommand with this page as its parameter.
        /// Clearing the flag does not start a loop by itself; only OnNavigated starts one.
        /// </summary>
        void OnStartStopTapped(System.Object sender, System.EventArgs e)
        {
            if (((sender as Button).TextColor != Color.FromArgb("#8150FF")) is true)
            {

                (sender as Button).TextColor = Color.FromArgb("#8150FF");
                (sender as Button).BorderColor = Color.FromArgb("#8150FF");
                FontFamilyViewModel.IsPageStoped = false;
            }
            else
            {

                (sender as Button).TextColor = Color.FromArgb("#999999");
                (sender as Button).BorderColor = Color.FromArgb("#999999");
                FontFamilyViewModel.IsPageStoped = true;
                ((FontFamilyViewModel)this.BindingContext).CancelCommand.Execute(this);
            }
        }

        /// <summary>
        /// Manual steps set the stop flag and then run the view model command. Only when the
        /// start/stop button's border is red is its purple look restored and the flag cleared; with
        /// any other border colour the flag stays set after the step.
        /// </summary>
        void OnPrevTapped(System.Object sender, System.EventArgs e)
        {
            FontFamilyViewModel.IsPageStoped = true;
            ((FontFamilyViewModel)this.BindingContext).PrevCommand.Execute(null);
            if ((ButtonStartStop.BorderColor == Colors.Red) is true)
            {
                ButtonStartStop.TextColor = Color.FromArgb("#8150FF");
                ButtonStartStop.BorderColor = Color.FromArgb("#8150FF");
                FontFamilyViewModel.IsPageStoped = false;
            }
        }

        /// <summary>
        /// Same pattern, running NextCommand.
        /// </summary>
        void OnNextTapped(System.Object sender, System.EventArgs e)
        {
            FontFamilyViewModel.IsPageStoped = true;
            ((FontFamilyViewModel)this.BindingContext).NextCommand.Execute(null);
            if ((ButtonStartStop.BorderColor == Colors.Red) is true)
            {
                ButtonStartStop.TextColor = Color.FromArgb("#8150FF");
                ButtonStartStop.BorderColor = Color.FromArgb("#8150FF");
                FontFamilyViewModel.IsPageStoped = false;
            }
        }

        void OnPrevImageTapped(System.Object sender, System.EventArgs e)
        {
            FontFamilyViewModel.IsPageStoped = true;
            ((FontFamilyViewModel)this.BindingContext).PrevImageCommand.Execute(null);
            if ((ButtonStartStop.BorderColor == Colors.Red) is true)
            {
                ButtonStartStop.TextColor = Color.FromArgb("#8150FF");
                ButtonStartStop.BorderColor = Color.FromArgb("#8150FF");
                FontFamilyViewModel.IsPageStoped = false;
            }
        }

        void OnNextImageTapped(System.Object sender, System.EventArgs e)
        {
            FontFamilyViewModel.IsPageStoped = true;
            ((FontFamilyViewModel)this.BindingContext).NextImageCommand.Execute(null);
            if ((ButtonStartStop.BorderColor == Colors.Red) is true)
            {
                ButtonStartStop.TextColor = Color.FromArgb("#8150FF");
                ButtonStartStop.BorderColor = Color.FromArgb("#8150FF");
                FontFamilyViewModel.IsPageStoped = false;
            }
        }

        void OnNavigateCatalog(System.Object sender, System.EventArgs e)
        {
            ((FontFamilyViewModel)BindingContext).NavigateCatalogCommand.Execute(null);
        }
        #region Layout

        protected override void OnSizeAllocated(double width, double height)
        {

            base.OnSizeAllocated(width, height);

        }


        #endregion

        void OnViewToggle(System.Object sender, System.EventArgs e)
        {
        }

        private void OnImageTapped(System.Object sender, TappedEventArgs e)
        {

        }

        /// <summary>
        /// The tapped view's binding context is passed on only when it is a CatalogItem; otherwise
        /// the command receives null.
        /// </summary>
        void OnStoreNavigateFontFamily(System.Object sender, System.EventArgs e)
        {
            ((FontFamilyViewModel)this.BindingContext).NavigateFontFamilyCommand.Execute((sender as BindableObject)?.BindingContext as CatalogItem);
        }


        void OnStoreNavigateFoundry(System.Object sender, System.EventArgs e)
        {
        }
        private void OnNavigateToFontset(System.Object sender, System.EventArgs e)
        {
            ((FontFamilyViewModel)BindingContext).NavigateResources();
        }

        /// <summary>
        /// This swipe handler overloads OnNextTapped by argument type. Unlike the button version,
        /// it neither sets the stop flag nor changes the start/stop button's colours.
        /// </summary>
        private void OnNextTapped(object sender, SwipedEventArgs e)
        {
            ((FontFamilyViewModel)BindingContext).NextCommand.Execute(null);
        }
}
