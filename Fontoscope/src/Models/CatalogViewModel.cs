/*
 * Drives the catalog page by loading the catalog view on first navigation, then reusing one popup
 * list for search results, sort choices or filter choices according to optionsMode. OnSearch,
 * OnSort and OnFilter fill the shared Options collection and call ShowOptions, and OnOption reads
 * optionsMode to decide whether a pick opens a font page or re-sorts or re-filters the catalog.
 * Typing in search restarts a 400 ms timer, so a query runs only after a pause, and its results
 * are handed back to the page's dispatcher. IsBusy brackets catalog reloads, and while it is set
 * OnSearch, OnSort, OnFilter and the close command return early. OnAppearing must run before
 * OnNavigatedTo because page is stored there.
 */
using System.Collections.ObjectModel;
using System.Timers;
using LordaNia.Common;
using LordaNia.Data;
using Microsoft.Extensions.Configuration;
using Timer = System.Timers.Timer;

namespace LordaNia.Models;

public class CatalogViewModel : BaseProperties
{
    /// <summary>
    /// Set only on the first OnAppearing; the methods that touch controls dereference it directly,
    /// so they rely on OnAppearing having run first.
    /// </summary>
    private CatalogPage page;
    /// <summary>
    /// Which list the popup shows. OnOption uses it to interpret a tap, and the search path uses it
    /// to ignore text changes and timer ticks outside search mode.
    /// </summary>
    private OptionsMode optionsMode;
    private string error = "";

    public string Error
    {
        get => error;
        set
        {
            error = value;
            OnPropertyChanged("Error");
        }
    }

    private string sortOrder;

    public string SortOrder
    {
        get => sortOrder;
        set
        {
            sortOrder = value;
            OnPropertyChanged("SortOrder");
        }
    }

    private string fontFilter;

    public string FontFilter
    {
        get => fontFilter;
        set
        {
            fontFilter = value;
            OnPropertyChanged("FontFilter");
        }
    }

    private string? entryText = string.Empty;

    public string? EntryText
    {
        get => entryText;
        set
        {
            entryText = value;
            OnPropertyChanged("EntryText");
        }
    }

    /// <summary>
    /// Latest text given to OnSearchTextChange; the timer callback reads it when it fires, so only
    /// the last value before the pause is searched.
    /// </summary>
    private string searchTerm = string.Empty;

    /// <summary>
    /// optionsMode has no notifying setter, so this change is raised by the IsOptionsPopupVisible
    /// setter instead.
    /// </summary>
    public bool IsEntryVisible
    {
        get => optionsMode == OptionsMode.Search;
    }

    public bool IsHelpVisible
    {
        // Recomputed on screen only when OnNavigatedTo raises its change notification.
        get => !string.IsNullOrEmpty(ServiceData.UrlAppPage);
    }

    private bool isOptionsPopupVisible;

    public bool IsOptionsPopupVisible
    {
        get => isOptionsPopupVisible;
        set
        {
            isOptionsPopupVisible = value;
            OnPropertyChanged("IsOptionsPopupVisible");
            OnPropertyChanged("IsEntryVisible");
        }
    }

    public ObservableCollection<Option> Options { get; } = [];
    private FontFamilyHistory fontFamilyHistory;


    /// <summary>
    /// GetRequiredSection throws if the Settings section is missing. The close command ignores taps
    /// during a reload, detaches the list from the options view, clears it, then hides the popup.
    /// </summary>
    public CatalogViewModel(IConfiguration config)
    {
        var appSettings = config.GetRequiredSection("Settings").Get<AppSettings>();
        fontFamilyHistory = new FontFamilyHistory(appSettings);

        OnOptionsClose = new Command(() =>
        {
            if (IsBusy)
            {
                return;
            }

            SetOptionsItemsSource(null);
            Options.Clear();
            IsOptionsPopupVisible = false;
        });
    }

    public Command OnOptionsClose { get; set; }

    /// <summary>
    /// Stays true until the first OnNavigatedTo finishes loading; both lifecycle methods do their
    /// one-time work only while it is set.
    /// </summary>
    private bool firstTime = true;

    /// <summary>
    /// Setting IsBusy here keeps the popup commands disabled from first appearance until the
    /// initial load in OnNavigatedTo completes.
    /// </summary>
    internal void OnAppearing(CatalogPage page)
    {
        if (firstTime)
        {
            this.page = page;
            IsBusy = true;
        }
    }

    /// <summary>
    /// The timer's Elapsed handler is attached once, here, after the catalog has loaded.
    /// </summary>
    public async void OnNavigatedTo()
    {
        if (firstTime)
        {
            await Initialize();
            firstTime = false;
            IsBusy = false;
            timer.Elapsed += OnTimer;
        }

        OnPropertyChanged("IsHelpVisible");
    }

    private async Task Initialize()
    {
        // Builds the view items with the stored sort order and no filter, sets both labels, then
        // binds the list.
        await CatalogData.SetCatalogViewItems(FontsetData.SortOrder, ServiceFontFilter.All);
        StartSetItemsSource();
        SortOrder = UI.SortOrderName(FontsetData.SortOrder);
        FontFilter = UI.FontFilterName(ServiceFontFilter.All);
        FinishSetItemsSource();
    }

    void SetOptionsItemsSource(ObservableCollection<Option>? options)
    {
        page.CollectionViewOptions.ItemsSource = options;
    }

    internal void OnSearch()
    {
        if (IsBusy)
        {
            return;
        }

        Options.Clear();
        ShowOptions(OptionsMode.Search);
        page.EntrySearch.Focus();
        if (!string.IsNullOrEmpty(page.EntrySearch.Text))
        {
            page.EntrySearch.CursorPosition = 0;
            page.EntrySearch.SelectionLength = page.EntrySearch.Text.Length;
            OnSearchTextChange(page.EntrySearch.Text);
        }
    }

    /// <summary>
    /// Debounce interval in milliseconds; its Elapsed handler is attached in OnNavigatedTo.
    /// </summary>
    Timer timer = new(400);

    /// <summary>
    /// Stop then Start restarts the interval, so typing "abc" quickly schedules one search for
    /// "abc" 400 ms after the last key instead of three searches.
    /// </summary>
    public void OnSearchTextChange(string? searchTermParam)
    {
        if (optionsMode != OptionsMode.Search)
        {
            return;
        }

        searchTerm = searchTermParam;
        timer.Stop();
        timer.Start();
    }

    /// <summary>
    /// Elapsed is raised on a thread-pool thread, so the search is dispatched to the page's UI
    /// thread; optionsMode is checked again there because the popup may have switched to another
    /// list while waiting.
    /// </summary>
    void OnTimer(object? source, ElapsedEventArgs? e)
    {
        timer.Stop();
        page?.Dispatcher.Dispatch(() =>
        {
            if (optionsMode != OptionsMode.Search)
            {
                return;
            }

            GetSearchResults(Options, searchTerm);
        });
    }

    /// <summary>
    /// A null result leaves the list empty and still attached. Otherwise the view is detached while
    /// entries are added and reattached afterwards; each entry shows the family name with " by "
    /// plus the foundry below it.
    /// </summary>
    void GetSearchResults(ObservableCollection<Option> options, string searchTerm)
    {
        var catalogItems = CatalogData.Search(searchTerm);
        options.Clear();
        if (catalogItems == null)
        {
            return;
        }

        SetOptionsItemsSource(null);
        foreach (var item in catalogItems)
        {
            var option = new Option()
            {
                Name = item.FontFamily,
                SubName = GetFoundryNameDisplay(item),
                FontCode = item.FontCode
            };
            options.Add(option);
        }

        SetOptionsItemsSource(options);
    }

    /// <summary>
    /// Lists the five sort orders in a fixed order; the chosen one is applied in OnOption.
    /// </summary>
    internal void OnSort()
    {
        if (IsBusy)
        {
            return;
        }

        Options.Clear();
        Options.Add(new Option()
        {
            Name = UI.SortOrderName(ServiceSortOrder.Featured),
            SortOrder = ServiceSortOrder.Featured
        });
        Options.Add(new Option()
        {
            Name = UI.SortOrderName(ServiceSortOrder.Popularity),
            SortOrder = ServiceSortOrder.Popularity
        });
        Options.Add(new Option()
        {
            Name = UI.SortOrderName(ServiceSortOrder.Alphabet),
            SortOrder = ServiceSortOrder.Alphabet
        });
        Options.Add(new Option()
        {
            Name = UI.SortOrderName(ServiceSortOrder.Recency),
            SortOrder = ServiceSortOrder.Recency
        });
        Options.Add(new Option()
        {
            Name = UI.SortOrderName(ServiceSortOrder.Random),
            SortOrder = ServiceSortOrder.Random
        });
        ShowOptions(OptionsMode.Sort);
    }

    /// <summary>
    /// Lists the five font filters in a fixed order; the chosen one is applied in OnOption.
    /// </summary>
    internal void OnFilter()
    {
        if (IsBusy)
        {
            return;
        }

        Options.Clear();
        Options.Add(new Option()
        {
            Name = UI.FontFilterName(ServiceFontFilter.All),
            FontFilter = ServiceFontFilter.All
        });
        Options.Add(new Option()
        {
            Name = UI.FontFilterName(ServiceFontFilter.Sans),
            FontFilter = ServiceFontFilter.Sans
        });
        Options.Add(new Option()
        {
            Name = UI.FontFilterName(ServiceFontFilter.Serif),
            FontFilter = ServiceFontFilter.Serif
        });
        Options.Add(new Option()
        {
            Name = UI.FontFilterName(ServiceFontFilter.Script),
            FontFilter = ServiceFontFilter.Script
        });
        Options.Add(new Option()
        {
            Name = UI.FontFilterName(ServiceFontFilter.Display),
            FontFilter = ServiceFontFilter.Display
        });
        ShowOptions(OptionsMode.Filter);
    }

    /// <summary>
    /// The mode is stored before IsOptionsPopupVisible changes, because that setter notifies
    /// IsEntryVisible, which reads the mode.
    /// </summary>
    private void ShowOptions(OptionsMode optionsMode)
    {
        this.optionsMode = optionsMode;
        IsOptionsPopupVisible = true;
        SetOptionsItemsSource(Options);
    }

    private static string GetFoundryNameDisplay(CatalogItem item)
    {
        return " by " + item.Foundry;
    }

    /// <summary>
    /// Hides and clears the popup first, but optionsMode is left unchanged, so the switch still
    /// knows which list the option came from.
    /// </summary>
    internal async Task OnOption(Option option)
    {
        IsOptionsPopupVisible = false;
        Options.Clear();
        switch (optionsMode)
        {
            case OptionsMode.Search:
                var catalogItem = CatalogData.CatalogItemFromFontCode(option.FontCode);
                if (catalogItem != null)
                {
                    var route = UI.FontDetailsRoute;
                    // A family with no catalog images goes to the styles page instead of the
                    // details page.
                    if (catalogItem.CatalogImages.Count <= 0)
                    {
                        route = nameof(FontStylesPage);
                    }
                    await Shell.Current.GoToAsync(route, true, new Dictionary<string, object>
                    {
                        {
                            "paramCatalogItem", catalogItem
                        },
                        {
                            "paramFontFamilyHistory", fontFamilyHistory
                        }
                    });
                }

                break;
            case OptionsMode.Sort:
                StartSetItemsSource();
                SortOrder = UI.SortOrderName(option.SortOrder);
                // The work is queued 10 ms later on the page's dispatcher, after IsBusy and the
                // label are set; the new order is stored in FontsetData only once the sort has
                // completed.
                page.Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(10), async () =>
                {
                    await CatalogData.Sort(option.SortOrder);
                    FontsetData.SortOrder = option.SortOrder;
                    FinishSetItemsSource();
                });
                break;
            case OptionsMode.Filter:
                StartSetItemsSource();
                FontFilter = UI.FontFilterName(option.FontFilter);
                page.Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(10), async () =>
                {
                    // Unlike sorting, the chosen filter is not stored, so Initialize always starts
                    // from All.
                    await CatalogData.Filter(option.FontFilter);
                    FinishSetItemsSource();
                });
                break;
        }
    }

    private void StartSetItemsSource()
    {
        IsBusy = true;
    }

    /// <summary>
    /// Rebinds the catalog list and scrolls to the first item only when there is one, since an
    /// empty list skips ScrollTo; IsBusy is cleared last.
    /// </summary>
    private void FinishSetItemsSource()
    {
        page.CollectionViewCatalog.ItemsSource = CatalogData.CatalogViewItems;
        if (CatalogData.CatalogViewItems.Count > 0)
        {
            page.CollectionViewCatalog.ScrollTo(0, -1, ScrollToPosition.Start, true);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Looks up the full item by font code and always opens the details route, without the image
    /// check done for search picks.
    /// </summary>
    internal async Task OnItemTapped(CatalogItem catalogViewItem)
    {
        var catalogItem = CatalogData.CatalogItemFromFontCode(catalogViewItem.FontCode);
        await Shell.Current.GoToAsync(UI.FontDetailsRoute, true,
            new Dictionary<string, object> { { "paramCatalogItem", catalogItem }, { "paramFontFamilyHistory", fontFamilyHistory } });
    }

    internal async Task NavigateToFontset()
    {
        await Shell.Current.GoToAsync("FontsetPage", true, new Dictionary<string, object>());
    }
}

/// <summary>
/// One popup row. Search rows set FontCode and SubName, sort rows set SortOrder, and filter rows
/// set FontFilter; the other fields keep their defaults.
/// </summary>
public class Option
{
    public string Name { get; set; }
    public string FontCode { get; set; }
    public string SubName { get; set; } = string.Empty;
    public ServiceSortOrder SortOrder { get; set; }
    public ServiceFontFilter FontFilter { get; set; }
}
