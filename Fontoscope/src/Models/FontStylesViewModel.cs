using LordaNia.Common;
using LordaNia.Data;
using Microsoft.Extensions.Configuration;
using System.Collections.ObjectModel;
using System.Threading.Tasks.Dataflow;

namespace LordaNia.Models
{
    public class FontStylesViewModel : BaseProperties
    {
        #region Attributes

        private static int countInstances = 0;
        private string instanceId = string.Empty;

        private CatalogItem catalogItem;
        private List<string> fontStyleCodes;
        private readonly List<ServiceFontStyle> fontStyles = [];
        private ObservableCollection<ServiceFontStyle> items = [];

        private readonly int countBuffersMax = 1;
        private readonly int countBuffersMin = 1;
        private readonly int sizeBucketPangrams = 1;
        private int indexLastItemVisible = -1;

        private AppSettings appSettings;
        private string fontFamily = string.Empty;
        private string foundry = string.Empty;
        private string pangramTextPrev = string.Empty;
        private string pangramTemplate = string.Empty;
        private string pangramText = UI.Pangram;
        private string info = string.Empty;
        private int pangramSizePrev = -1;
        private int pangramSize = UI.DefaultPangramSize;
        private bool firstTime = true;

        private FontStylesPage page = null;
        private long isOnNavStack = 1;

        private int maxImageFrameWidth = 1400;
        private double factorMaxHeight = 1.4;

        private bool hintMoreInfo = false;
        private bool hintFavoritesManage = false;
        private bool hintFavoritesNavigate = false;

        private int countItemsVisible = 0;
        private int indexItemBuffer  = 0;
        
        private long stopDraw = 0;
        private int collectionViewWidth = 0;
        private ActionBlock<(int, int, string, int, FontStylesViewModel)> queueDraw = null;

        #endregion

        #region Properties

        public ObservableCollection<ServiceFontStyle> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Command OnBackCommand { get; set; }

        private bool IsOnNavStack
        {
            get { return (Interlocked.Read(ref isOnNavStack) == 1); }
            set { Interlocked.Exchange(ref isOnNavStack, Convert.ToInt64(value)); }
        }

        private bool StopDraw
        {
            get { return (Interlocked.Read(ref stopDraw) == 1); }
            set { Interlocked.Exchange(ref stopDraw, Convert.ToInt64(value)); }
        }

        #endregion

        #region Exposed properties

        public int CollectionViewWidth
        {
            get => collectionViewWidth;
            set
            {
                collectionViewWidth = value;
                OnPropertyChanged(nameof(CollectionViewWidth));
            }
        }

        public int ScrollbarColumnWidth
        {
            get
            {
                return (int)CollectionViewMargin.Left;
            }
        }

        public int PangramImageMaxHeight
        {
            get
            {
                return (int)Math.Round(PangramSize * factorMaxHeight, MidpointRounding.ToPositiveInfinity);
            }
        }

        public int CollectionViewItemHeight
        {
            get
            {
                return PangramImageMaxHeight + FontStyleLabelHeight + 2 * CollectionViewItemPadding;
            }
        }

        public int OpacityGradientHeight
        {
            get
            {
                return CollectionViewItemHeight - FontStyleLabelHeight;
            }
        }

        public int OpacityGradientWidth
        {
            get
            {
                return OpacityGradientHeight * 2;
            }
        }

        public int FavoriteIconOpacity
        {
            get
            {
                return OneFontFamilyMode == true ? 1 : 0;
            }
        }

        public Thickness CollectionViewMargin { get; } =  new Thickness(20, 10, 0, 5);
        public int CollectionViewItemSpacing { get; } = 5;
        public int CollectionViewItemPadding { get; } = 10;
        public int FontStyleLabelHeight { get; } = 24;

        public int PangramSize
        {
            get
            {
                return pangramSize;
            }
            set
            {
                pangramSize = value;
                OnPropertyChanged(nameof(PangramSize));
            }
        }

        public string FontFamily
        {
            get
            {
                return fontFamily;
            }
            set
            {
                fontFamily = value;
                OnPropertyChanged(nameof(FontFamily));
            }
        }

        public string Foundry
        {
            get
            {
                return foundry;
            }
            set
            {
                foundry = value;
                OnPropertyChanged(nameof(Foundry));
            }
        }

        public string PangramText
        {
            get
            {
                return pangramText;
            }
            set
            {
                pangramText = value;
                OnPropertyChanged(nameof(PangramText));
            }
        }

        public string Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
                OnPropertyChanged(nameof(Info));
                OnPropertyChanged(nameof(CanChangePangram));
            }
        }

        public bool CanChangePangram
        {
            get
            {
                return Info.Length == 0;
            }
        }

        public bool HintMoreInfo
        {
            get
            {
                return hintMoreInfo && OneFontFamilyMode; 
            }
            set
            {
                hintMoreInfo = value;
                OnPropertyChanged(nameof(HintMoreInfo));
            }
        }

        public bool HintFavoritesNavigate
        {
            get
            {
                return hintFavoritesNavigate && OneFontFamilyMode;
            }
            set
            {
                hintFavoritesNavigate = value;
                OnPropertyChanged(nameof(HintFavoritesNavigate));
                OnPropertyChanged(nameof(HintFavorites));
                OnPropertyChanged(nameof(HintFavoritesText));
            }
        }

        public bool HintFavoritesManage
        {
            get
            {
                return hintFavoritesManage && OneFontFamilyMode;
            }
            set
            {
                hintFavoritesManage = value;
                OnPropertyChanged(nameof(HintFavoritesManage));
                OnPropertyChanged(nameof(HintFavorites));
                OnPropertyChanged(nameof(HintFavoritesText));
            }
        }

        public bool HintFavorites
        {
            get
            {
                return (HintFavoritesManage || HintFavoritesNavigate) && OneFontFamilyMode;
            }
        }

        public string HintMoreInfoText
        {
            get
            {
                return UI.HintMoreInfoText;
            }
        }
        
        public string HintFavoritesText
        {
            get
            {
                if (HintFavoritesManage)
                {
                    return UI.HintFavoritesManageText;
                }
                else if (HintFavoritesNavigate)
                {
                    return UI.HintFavoritesNavigateText;
                }

                return string.Empty;
            }
        }

        public bool OneFontFamilyMode
        {
            get
            {
                return catalogItem != null;
            }
        }

        public bool CanToggleView
        {
            get
            {
                return OneFontFamilyMode && catalogItem.CatalogImages.Count > 0;
            }
        }

        #endregion

        #region Constructors

        public FontStylesViewModel(IConfiguration config)
		{
            appSettings = config.GetRequiredSection("Settings").Get<AppSettings>();

            instanceId = Storage.GetInstanceId();

            OnBackCommand = new Command(async () =>
            {
                await Shell.Current.GoToAsync("..", true);
            });
        }

        #endregion

        #region Event handlers

        internal void OnNavigatedTo(FontStylesPage pageParam, CatalogItem paramCatalogItem, List<string> paramFontStyleCodes)
        {
            IsBusy = true;

            if (firstTime)
            {
                page = pageParam;

                Shell.Current.Navigated += OnNavigated;

                page.CollectionViewControl.ItemsSource = Items;

                if (paramCatalogItem == null || paramCatalogItem.CatalogImages.Count > 0) UI.FontDetailsRoute = "FontStylesPage";

                if (paramCatalogItem != null) catalogItem = paramCatalogItem;
                else if (paramFontStyleCodes != null) fontStyleCodes = paramFontStyleCodes;

                OnPropertyChanged(nameof(OneFontFamilyMode));
                OnPropertyChanged(nameof(CanToggleView));

                if (FontsetData.Pangram.Length > 0) PangramText = FontsetData.Pangram;
                if (FontsetData.PangramSize >= UI.MinPangramSize && FontsetData.PangramSize <= UI.MaxPangramSize)
                    PangramSize = FontsetData.PangramSize;

                FontFamily = OneFontFamilyMode ? catalogItem.FontFamily : string.Empty;
                Foundry = OneFontFamilyMode ? catalogItem.Foundry : string.Empty;

                pangramTextPrev = PangramText;
                pangramSizePrev = PangramSize;

                if (OneFontFamilyMode)
                {
                    fontStyles.AddRange(catalogItem.FontStyles);
                }
                else
                {
                    foreach (string fontStyleCode in fontStyleCodes)
                    {
                        ServiceFontStyle fontStyle = FontsetData.GetServiceFontStyle(fontStyleCode, true);
                        if (fontStyle != null)
                        {
                            fontStyles.Add(fontStyle);
                        }
                    }
                }

                if (fontStyles.Count == 0)
                {
                    Info = UI.FontStylesInfoFailed;
                    IsBusy = false;
                    firstTime = false;
                    
                    return;
                }

                page.Dispatcher.Dispatch(async () =>
                {   
                    countItemsVisible = GetCountItemsVisible(page);
                    indexItemBuffer = GetIndexItemBuffer(indexLastItemVisible, countItemsVisible, countBuffersMax, sizeBucketPangrams);
                    await QueueDrawRestart();
                    queueDraw.Post((0, indexItemBuffer, PangramText, PangramSize, this));
                });
            }
            else
            {
                int countItemsVisibleNow = GetCountItemsVisible(page);
                int delta = countItemsVisibleNow - countItemsVisible;
                countItemsVisible = countItemsVisibleNow;
                if (delta > 0)
                {
                    int indexItemBufferNew = GetIndexItemBuffer(indexLastItemVisible, countItemsVisible, countBuffersMax, sizeBucketPangrams);
                    if (indexItemBufferNew > indexItemBuffer)
                    {
                        int indexFirstItemInBuffer = indexItemBuffer + 1;
                        indexItemBuffer = indexItemBufferNew;
                        queueDraw.Post((indexFirstItemInBuffer, indexItemBuffer, PangramText, PangramSize, this));
                    }
                }
            }

            foreach (ServiceFontStyle fontStyle in fontStyles)
            {
                SetFavoriteProperties(fontStyle);
            }

            HintMoreInfo = FontsetData.HintMoreInfo;
            HintFavoritesManage = FontsetData.HintFavoritesManage;
            HintFavoritesNavigate = FontsetData.HintFavoritesNavigate;

            IsBusy = false;
            firstTime = false;
        }

        internal void OnNavigatedFrom()
        {
            if (Info.Length > 0)
            {
                return;
            }

            if (fontStyles != null)
            {
                foreach (ServiceFontStyle fontStyle in fontStyles)
                {
                    if (fontStyle != null)
                    {
                        fontStyle.IsSelected = fontStyle.IsHighlighted = false;
                    }
                }
            }

            SaveChanges();
        }

        internal async void OnNavigated(object sender, ShellNavigatedEventArgs e)
        {
            if (page == null)
            {
                return;
            }

            if(page.Navigation.NavigationStack.FirstOrDefault(p => p == page) == null)
            {
                IsOnNavStack = false;

                await QueueDrawStop();

                page = null;

                Storage.ClearImageCache(instanceId);
                Shell.Current.Navigated -= OnNavigated;
            }
        }

        internal void OnPageTapped(FontStylesPage pageParam)
        {
            if (PangramSize != pangramSizePrev)
            {
                OnEntrySizeCompleted(pageParam);
            }
            else
            {
                OnEntryPangramCompleted();
            }
        }

        internal void OnEntrySizeCompleted(FontStylesPage pageParam)
        {
            if (PangramSize < UI.MinPangramSize)
            {
                PangramSize = UI.MinPangramSize;
            }

            if (PangramSize > UI.MaxPangramSize)
            {
                PangramSize = UI.MaxPangramSize;
            }

            if (PangramSize == pangramSizePrev)
            {
                PangramSize = pangramSizePrev;
                return;
            }

            pangramSizePrev = PangramSize;

            PangramSize = pangramSizePrev;

            if (Info.Length > 0) return;

            StopDraw = true;

            IsBusy = true;

            FontsetData.PangramSize = PangramSize;

            countItemsVisible = GetCountItemsVisible(pageParam);
            indexItemBuffer = GetIndexItemBuffer(countItemsVisible, countItemsVisible, countBuffersMax, sizeBucketPangrams);
            
            queueDraw?.Post((0, indexItemBuffer, PangramText, PangramSize, this));

            IsBusy = false;
        }

        internal void OnEntryPangramCompleted()
        {
            if (PangramText.Length == 0)
            {
                PangramText = UI.Pangram;
            }

            if (PangramText == pangramTextPrev)
            {
                return;
            }

            pangramTextPrev = PangramText;

            if (Info.Length > 0) return;

            StopDraw = true;

            IsBusy = true;

            FontsetData.Pangram = PangramText;

            indexItemBuffer = GetIndexItemBuffer(countItemsVisible, countItemsVisible, countBuffersMax, sizeBucketPangrams);

            queueDraw?.Post((0, indexItemBuffer, PangramText, PangramSize, this));

            IsBusy = false;
        }

        #endregion

        #region Internal functions (drawing)

        private int GetIndexItemBuffer(int indexLastItemVisible, int countItemsVisible, int countBuffers, int sizeBucket)
        {
            if (indexLastItemVisible < 0)
            {
                indexLastItemVisible = countItemsVisible;
            }

            int indexLastItem2Show = indexLastItemVisible + countItemsVisible * countBuffers;
            int indexBucket = (indexLastItem2Show + 1) / sizeBucket;
            if (indexLastItem2Show % sizeBucket != 0)
            {
                indexBucket++;
            }

            return Math.Min((indexBucket * sizeBucket) - 1, fontStyles.Count - 1);
        }

        private int GetCountItemsVisible(FontStylesPage pageParam)
        {
            if (pageParam == null)
            {
                return 0;
            }

            if (pageParam.CollectionViewControl.Bounds.Height < 0)
            {
                return 0;
            }

            return (int)Math.Round(
                pageParam.CollectionViewControl.Bounds.Height / (CollectionViewItemHeight + CollectionViewItemSpacing),
                MidpointRounding.ToPositiveInfinity
            );
        }

        private async Task QueueDrawStop()
        {
            StopDraw = true;

            if (queueDraw != null)
            {
                queueDraw.Complete();
                await queueDraw.Completion;
            }
        }

        private async Task QueueDrawRestart()
        {
            await QueueDrawStop();

            queueDraw = new ActionBlock<(int, int, string, int, FontStylesViewModel)>(
                 async drawRequest => await drawRequest.Item5.Draw(drawRequest.Item1, drawRequest.Item2, drawRequest.Item3, drawRequest.Item4)
            );

            StopDraw = false;
        }

        internal void OnSizeAllocated(FontStylesPage pageParam, double width, double height)
        {
            int widthRounded = (int)width;

            CollectionViewWidth = Math.Min(maxImageFrameWidth + 2 * CollectionViewItemPadding + ScrollbarColumnWidth, widthRounded - (int)CollectionViewMargin.Left - (int)CollectionViewMargin.Right);

            int countItemsVisibleNow = GetCountItemsVisible(pageParam);
            int delta = countItemsVisibleNow - countItemsVisible;
            countItemsVisible = countItemsVisibleNow;
            if (delta > 0)
            {
                OnLastItemVisible((indexLastItemVisible >= 0 ? indexLastItemVisible : countItemsVisible) + delta);
            }
        }

        internal void OnLastItemVisible(int indexLastItemVisibleParam)
        {
            indexLastItemVisible = indexLastItemVisibleParam;

            if (Info.Length > 0) return;

            if (!OneFontFamilyMode) return;

            int indexItemBufferNew = GetIndexItemBuffer(indexLastItemVisible, countItemsVisible, countBuffersMin, sizeBucketPangrams);
            if (indexItemBufferNew > indexItemBuffer)
            {
                int indexFirstItemInBuffer = indexItemBuffer + 1;
                indexItemBuffer = indexItemBufferNew;
                queueDraw?.Post((indexFirstItemInBuffer, indexItemBuffer, PangramText, PangramSize, this));
            }
        }

        private async Task Draw(int indexFirst, int indexLast, string pangramTextParam, int pangramSizeParam)
        {
            if (!IsOnNavStack)
            {
                return;
            }

            if (page != null)
            {
                await page.Dispatcher.DispatchAsync(() =>
                {
                    IsBusy = true;

                    if (indexFirst == 0)
                    {
                        Items.Clear();
                        indexLastItemVisible = -1;

                        foreach (ServiceFontStyle fontStyle in fontStyles)
                        {
                            if (fontStyle != null)
                            {
                                fontStyle.Source = null;
                                if (!string.IsNullOrEmpty(fontStyle.Info))
                                {
                                    fontStyle.Info = string.Empty;
                                }
                            }
                        }

                        OnPropertyChanged(nameof(PangramImageMaxHeight));
                        OnPropertyChanged(nameof(CollectionViewItemHeight));

                        StopDraw = false;
                    }
                });
            }

            if (OneFontFamilyMode)
            {
                await GetPangramsAndAddItems(indexFirst, indexLast, pangramTextParam, pangramSizeParam);
            }
            else
            {
                if (indexFirst == 0)
                {
                    await GetPangramsAndAddItems(0, fontStyles.Count - 1, pangramTextParam, pangramSizeParam);
                }
            }

            if (page != null)
            {
                await page.Dispatcher.DispatchAsync(() =>
                {
                    IsBusy = false;
                });
            }
        }

        private async Task GetPangramsAndAddItems(int indexFirst, int indexLast, string pangramTextParam, int pangramSizeParam)
        {
            indexLast = Math.Min(indexLast, fontStyles.Count - 1);

            for (int indexFirstBucket = indexFirst; indexFirstBucket <= indexLast;)
            {
                int indexLastBucket = Math.Min(indexFirstBucket + sizeBucketPangrams - 1, fontStyles.Count - 1);

                if (StopDraw || !IsOnNavStack)
                {
                    return;
                }

                await GetPangramsOneBucket(indexFirstBucket, indexLastBucket, pangramTextParam, pangramSizeParam);

                for (int indexFontStyle = indexFirstBucket; indexFontStyle <= indexLastBucket; indexFontStyle++)
                {
                    if (StopDraw || !IsOnNavStack)
                    {
                        return;
                    }

                    int itemIndex = indexFontStyle;

                    if (page != null)
                    {
                        page.Dispatcher.Dispatch(() =>
                        {
                            Items.Add(fontStyles[itemIndex]);
                        });
                    }
                }

                indexFirstBucket = indexLastBucket + 1;
            }
        }

        private async Task GetPangramsOneBucket(int indexFirst, int indexLast, string pangramTextParam, int pangramSizeParam)
        {
            ServiceFontStyle fontStyle;
            List<Task> bucketTasks = [];
            for (int indexFontStyle = indexFirst; indexFontStyle <= indexLast; indexFontStyle++)
            {
                fontStyle = fontStyles[indexFontStyle];
                if (fontStyle != null)
                {
                    bucketTasks.Add(GetPangramAndSetItemSource(fontStyle, pangramTextParam, pangramSizeParam));
                }
            }

            await Task.WhenAll(bucketTasks);
        }

        private async Task GetPangramAndSetItemSource(ServiceFontStyle item, string pangramTextParam, int pangramSizeParam)
        {
            if (StopDraw || !IsOnNavStack) return;

            if (item.FontStyleCode.Length == 0)
            {
                item.Info = UI.FontStyleInfoFailed;
                return;
            }

            double dpiFactor = 1D;
            double appScaling = 1D;

#if MACCATALYST
            if (page != null)
            {
                await page.Dispatcher.DispatchAsync(() =>
                {
                    try
                    {
                        foreach (var uiscene in UIKit.UIApplication.SharedApplication.ConnectedScenes)
                        {
                            UIKit.UIScreen screen = (uiscene as UIKit.UIWindowScene).Screen;
                            if (screen != null)
                            {
                                dpiFactor = screen.NativeScale;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
#endif

            if (dpiFactor <= 0)
            {
                dpiFactor = 1D;
            }

            byte[] data = null;
            if (!StopDraw && IsOnNavStack)
            {
                data = await Service.GetByteArray(ServiceData.GetPangramUrl(item.FontStyleId, pangramTextParam, dpiFactor * appScaling, maxImageFrameWidth, pangramSizeParam), false);
            }

            if (data != null && !StopDraw && IsOnNavStack)
            {
                try
                {
                    var (width, height) = Storage.GetImageSize(data);

                    if (width < 0 || height < 0)
                    {
                        using (var image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(new MemoryStream(data)))
                        {
                            width = (int)image.Width;
                            height = (int)image.Height;
                        }
                    }

                    item.Width = width / dpiFactor;
                    item.Height = height / dpiFactor;

                    item.Source = ImageSource.FromStream(() => { return new MemoryStream(data); });
                }
                catch
                {
                    item.Source = null;
                }
            }
            else
            {
                item.Source = null;
            }

            if (item.Source == null)
            {
                item.Info = UI.FontStylePangramFailed;
            }
        }

        #endregion

        #region Internal functions (favorites)

        internal void OnItemTapped(ServiceFontStyle fontStyle)
        {
            if (!OneFontFamilyMode || fontStyle.FontStyleCode.Length == 0)
            {
                return;
            }

            fontStyle.WillBeFavorite = !fontStyle.WillBeFavorite;

            if (fontStyle.WillBeFavorite)
            {
                if (!fontStyle.IsFavorite)
                {
                    FontsetData.StagedForAddition.Add(fontStyle);
                }
                else
                {
                    FontsetData.StagedForRemoval.Remove(fontStyle.FontStyleCode);
                }
            }
            else
            {
                if (fontStyle.IsFavorite)
                {
                    FontsetData.StagedForRemoval.Add(fontStyle.FontStyleCode);
                }
                else
                {
                    FontsetData.StagedForAddition.Remove(fontStyle);
                }
            }

            if (HintFavoritesManage)
            {
                HintFavoritesManage = FontsetData.HintFavoritesManage = false;
            }
            fontStyle.IsSelected = !fontStyle.IsSelected;
        }

        private async void SaveChanges()
        {
            if (!OneFontFamilyMode)
            {
                return;
            }

            await FontsetData.Save();
        }

        #endregion

        #region Internal functions (other)

        internal async Task OnStoreNavigateFontFamily()
        {
            if (catalogItem == null)
            {
                return;
            }

            string fontKey = Gallery.Gallery.GetFontKeyFromFontCode(catalogItem.FontCode);

            string storeUrl = appSettings.GetFontFamilyStoreUrl(fontKey);
            if (!string.IsNullOrEmpty(storeUrl))
            {
                await Launcher.OpenAsync(storeUrl);
            }

            if (HintMoreInfo)
            {
                HintMoreInfo = FontsetData.HintMoreInfo = false;
            }
        }

        internal async Task OnStoreNavigateFoundry()
        {
            if (catalogItem == null)
            {
                return;
            }

            string foundryCode = Gallery.Gallery.GetFoundryCodeFromFontCode(catalogItem.FontCode);
            string storeUrl = appSettings.GetFoundryStoreUrl(foundryCode);
            if (!string.IsNullOrEmpty(storeUrl))
            {
                await Launcher.OpenAsync(storeUrl);
            }


            if (HintMoreInfo)
            {
                HintMoreInfo = FontsetData.HintMoreInfo = false;
            }    
        }

        private void SetFavoriteProperties(ServiceFontStyle fontStyle)
        {
            if (fontStyle == null)
            {
                return;
            }

            Favorite favorite = FontsetData.GetFavorite(fontStyle.FontStyleCode);
            if (favorite != null && OneFontFamilyMode)
            {
                fontStyle.WillBeFavorite = fontStyle.IsFavorite = true;
                fontStyle.IsRegistered = favorite.IsRegistered;
            }
            else
            {
                fontStyle.WillBeFavorite = fontStyle.IsFavorite = fontStyle.IsRegistered = false;
            }
        }

        #endregion
    }
}
