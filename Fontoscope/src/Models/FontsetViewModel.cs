using LordaNia.Common;
using LordaNia.Data;

using Microsoft.IdentityModel.Tokens;

namespace LordaNia.Models
{
    /// <summary>
    /// The <c>FontsetViewModel</c> is a view model for <c>FontsetPage</c>.
    /// </summary>
    public class FontsetViewModel : BaseProperties
    {
        private bool isWaitingSignIn = false;
        private bool favoritesValidated = false;
        private bool hintActivation = false;
        private bool isAccountPopupVisible = false;
        private bool isTermsPopupVisible = false;
        private bool isInfoPopupVisible = false;
        private bool isRemFavPopupVisible = false;
        private string email = string.Empty;
        private string pwd = string.Empty;
        private string info = string.Empty;
        private string signInStatus = string.Empty;
        private string infoUpdateText = string.Empty;
        private string infoUpdateActionText = string.Empty;
        private string infoRemFavText = string.Empty;
        private string infoServiceTierText = string.Empty;
        private string infoServiceUpgradeText = string.Empty;
        private string infoServiceUpgradeActionText = string.Empty;
        private bool firstTime = true;
        private bool isNavigatedFrom = true;
        private bool isSignedIn = FontsetData.IsSignedIn;
        private FontsetPage page;
        private Mutex? mutex;

        /// <summary>
        /// Gets or sets a command to navigate back.
        /// </summary>
        public Command OnBackCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to open remote favorites entry popup.
        /// </summary>
        public Command OnRemFavCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to perform remote favorites entry.
        /// </summary>
        public Command OnRemFavActionCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to open account popup.
        /// </summary>
        public Command OnAccountCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to navigate to the Catalog page.
        /// </summary>
        public Command OnCatalogCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to sign in and out.
        /// </summary>
        public Command OnAccountActionCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to sign up.
        /// </summary>
        public Command OnSignUpCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to accept terms.
        /// </summary>
        public Command OnTermsCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to navigate to Font Styles page.
        /// </summary>
        public Command OnFontStylesCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to navigate to subscription page.
        /// </summary>
        public Command OnSubscribeCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to open information screen.
        /// </summary>
        public Command OnInfoCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to navigate to subscription page to upgrade service.
        /// </summary>
        public Command OnServiceUpgradeCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to navigate to net version page to update the app.
        /// </summary>
        public Command OnUpdateCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to close a popup.
        /// </summary>
        public Command OnPopupCancel { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged(nameof(Email));
                // The sign-up hint is shown only while Email is empty and the user is signed out.
                OnPropertyChanged(nameof(IsAccountActionEnabled));
                OnPropertyChanged(nameof(IsSignUpHintShown));
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Pwd
        {
            get => pwd;
            set
            {
                pwd = value;
                OnPropertyChanged(nameof(Pwd));
                OnPropertyChanged(nameof(IsAccountActionEnabled));
            }
        }

        /// <summary>
        /// Gets or sets value indicating that user has been signed in.
        /// </summary>
        public bool IsSignedIn
        {
            get => FontsetData.IsSignedIn;
            set
            {
                // The assigned value is ignored. Sign-in state lives only in
                // FontsetData.IsSignedIn, and this setter only raises notifications for every
                // dependent property. Assigning false does not sign out.
                OnPropertyChanged(nameof(IsSignedIn));
                OnPropertyChanged(nameof(IsNotSignedIn));
                OnPropertyChanged(nameof(TermsBody));
                OnPropertyChanged(nameof(TermsBody));
                OnPropertyChanged(nameof(AccountActionText));
                OnPropertyChanged(nameof(SignInHint));
                OnPropertyChanged(nameof(IsSignUpHintShown));
                OnPropertyChanged(nameof(CanEnterCredentials));
                OnPropertyChanged(nameof(IsUpgradeAvailable));
                OnPropertyChanged(nameof(IsEligibleToSubscribe));
                OnPropertyChanged(nameof(IsAccountActionEnabled));
                OnPropertyChanged(nameof(IsInfoButtonVisible));
            }
        }

        /// <summary>
        /// Gets value indicating that user is signed out.
        /// </summary>
        public bool IsNotSignedIn => !IsSignedIn;

        /// <summary>
        /// Gets terms header text.
        /// </summary>
        public string TermsHeader => UI.TermsHeader;

        /// <summary>
        /// Gets terms text.
        /// </summary>
        public string TermsBody => ((Session.IsSubscribed || Session.IsAdmin) ? string.Empty : UI.DemoNotice) + UI.TermsText;

        /// <summary>
        /// Gets value indicating that app update is available.
        /// </summary>
        public bool IsUpdateAvailable => Config.Update;

        /// <summary>
        /// Gets or sets text of update info.
        /// </summary>
        public string InfoUpdateText
        {
            get => infoUpdateText;
            set
            {
                infoUpdateText = value;
                OnPropertyChanged(nameof(InfoUpdateText));
            }
        }

        /// <summary>
        /// Gets or sets text of update action.
        /// </summary>
        public string InfoUpdateActionText
        {
            get => infoUpdateActionText;
            set
            {
                infoUpdateActionText = value;
                OnPropertyChanged(nameof(InfoUpdateActionText));
            }
        }

        /// <summary>
        /// Gets value indicating that update action should be visible.
        /// </summary>
        public bool IsUpdateActionVisible => !ServiceData.UrlAppPage.IsNullOrEmpty();

        /// <summary>
        /// Gets value indicating that user is on the not default service tier.
        /// </summary>
        public bool IsUpgradeAvailable => IsSignedIn && !Session.IsSubscribed;

        /// <summary>
        /// Gets value indicating that user has been a registered user and can be eligable to subscribe.
        /// </summary>
        public bool IsEligibleToSubscribe => IsSignedIn && Session.IsEligibleToSubscribe;

        /// <summary>
        /// Gets or sets text of service upgrade info.
        /// </summary>
        public string InfoServiceTierText
        {
            get => infoServiceTierText;
            set
            {
                infoServiceTierText = value;
                OnPropertyChanged(nameof(InfoServiceTierText));
            }
        }

        /// <summary>
        /// Gets or sets text of service upgrade info.
        /// </summary>
        public string InfoServiceUpgradeText
        {
            get => infoServiceUpgradeText;
            set
            {
                infoServiceUpgradeText = value;
                OnPropertyChanged(nameof(InfoServiceUpgradeText));
            }
        }

        /// <summary>
        /// Gets or sets text of service upgrade action.
        /// </summary>
        public string InfoServiceUpgradeActionText
        {
            get => infoServiceUpgradeActionText;
            set
            {
                infoServiceUpgradeActionText = value;
                OnPropertyChanged(nameof(InfoServiceUpgradeActionText));
            }
        }

        /// <summary>
        /// Gets or sets text of remote favorites info.
        /// </summary>
        public string InfoRemFavText
        {
            get => infoRemFavText;
            set
            {
                infoRemFavText = value;
                OnPropertyChanged(nameof(InfoRemFavText));
                OnPropertyChanged(nameof(CanGetRemFav));
            }
        }

        /// <summary>
        /// Gets value indicating that remote favorites capability is enabled.
        /// </summary>
        public bool IsRemFavButtonVisible => Config.RemoteFavorites;

        /// <summary>
        /// Gets value indicating that info button must be visible.
        /// </summary>
        public bool IsInfoButtonVisible => IsUpdateAvailable || IsUpgradeAvailable;

        /// <summary>
        /// Gets or sets status of sign in flow.
        /// </summary>
        public string SignInStatus
        {
            get => signInStatus;
            set
            {
                signInStatus = value;
                OnPropertyChanged(nameof(SignInStatus));
                OnPropertyChanged(nameof(IsSignInStatusVisible));
            }
        }

        /// <summary>
        /// Gets value indicating that sign-in status should be visible.
        /// </summary>
        public bool IsSignInStatusVisible => !SignInStatus.IsNullOrEmpty();

        /// <summary>
        /// Gets the sign in hint depends on state.
        /// </summary>
        public string SignInHint => IsSignedIn ? UI.AccountInfo : UI.EnterCredentials;

        /// <summary>
        /// Gets the sign up hint.
        /// </summary>
        public string SignUpHint => UI.SignUpHint;

        /// <summary>
        /// Gets the account action text depends on state.
        /// </summary>
        public string AccountActionText => !IsSignedIn ? UI.AccountActionInText : UI.AccountActionOutText;

        /// <summary>
        /// Gets value indicating that sign up hint is shown.
        /// </summary>
        public bool IsSignUpHintShown => !IsSignedIn && string.IsNullOrEmpty(Email);

        public bool IsWaitingSignIn
        {
            get => isWaitingSignIn;
            set
            {
                isWaitingSignIn = value;
                OnPropertyChanged(nameof(IsWaitingSignIn));
                OnPropertyChanged(nameof(CanEnterCredentials));
            }
        }

        /// <summary>
        /// Gets value indicating that it is possible to enter credentials.
        /// </summary>
        public bool CanEnterCredentials => !IsSignedIn && !IsWaitingSignIn;

        /// <summary>
        /// Gets or sets value indicating that account popup is shown.
        /// </summary>
        public bool IsAccountPopupVisible
        {
            get => isAccountPopupVisible;
            set
            {
                isAccountPopupVisible = value;
                OnPropertyChanged(nameof(IsAccountPopupVisible));
                SetActionsEnablement();
            }
        }

        /// <summary>
        /// Gets or sets value indicating that terms popup is shown.
        /// </summary>
        public bool IsTermsPopupVisible
        {
            get => isTermsPopupVisible;
            set
            {
                isTermsPopupVisible = value;
                OnPropertyChanged(nameof(IsTermsPopupVisible));
                SetActionsEnablement();
            }
        }

        /// <summary>
        /// Gets or sets value indicating that information popup is shown.
        /// </summary>
        public bool IsInfoPopupVisible
        {
            get => isInfoPopupVisible;
            set
            {
                isInfoPopupVisible = value;
                OnPropertyChanged(nameof(IsInfoPopupVisible));
                SetActionsEnablement();
            }
        }

        /// <summary>
        /// Gets or sets value indicating that remote favorites popup is shown.
        /// </summary>
        public bool IsRemFavPopupVisible
        {
            // The popup is reported hidden whenever remote favorites are disabled, regardless of
            // the stored flag.
            get => isRemFavPopupVisible && Config.RemoteFavorites;
            set
            {
                isRemFavPopupVisible = value;
                OnPropertyChanged(nameof(IsRemFavPopupVisible));
                SetActionsEnablement();
            }
        }

        /// <summary>
        /// Gets or sets value indicating that navigating from this view model is in progress.
        /// </summary>
        public bool IsNavigatedFrom
        {
            get => isNavigatedFrom;
            set
            {
                isNavigatedFrom = value;
                OnPropertyChanged(nameof(IsNavigatedFrom));
                SetActionsEnablement();
            }
        }

        /// <summary>
        /// Gets value indicating to navigating to list of stacked font styles.
        /// </summary>
        public string ToFontStylesText => GetCountSelected() switch
        {
            0 => "Font styles",
            1 => "Font styles",
            _ => "Font comparison"
        };

        /// <summary>
        /// Gets or sets hint displaying activation of fonts registration.
        /// </summary>
        public bool HintActivation
        {
            // The hint shows only when favorites exist and none are selected, so the first
            // selection hides it.
            get => hintActivation && FontsetData.Favorites.Count > 0 && GetCountSelected() <= 0;
            set
            {
                hintActivation = value;
                OnPropertyChanged(nameof(HintActivation));
            }
        }

        /// <summary>
        /// Gets the text of hint for activation of fonts registration.
        /// </summary>
        public string HintActivationText => UI.HintActivationText;

        /// <summary>
        /// Gets value indicating that account action should be enabled.
        /// </summary>
        public bool IsAccountActionEnabled
        {
            get
            {
                if (IsSignedIn)
                {
                    return true;
                }

                // This getter has a side effect. Once both credentials are entered and the view
                // model is not busy, any previous sign-in error text is cleared.
                var isEnabled = Pwd.Length > 0 && Email!.Length > 0 && !IsBusy;
                if (isEnabled && !SignInStatus.IsNullOrEmpty())
                {
                    SignInStatus = string.Empty;
                }
                return isEnabled;
            }
        }

        /// <summary>
        /// Gets or sets info shown on empty page.
        /// </summary>
        public string Info
        {
            get => info;
            set
            {
                info = value;
                OnPropertyChanged(nameof(Info));
            }
        }

        /// <summary>
        /// Gets app version.
        /// </summary>
        public string AppVersion => Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;

        /// <summary>
        /// Gets collection view item spacing.
        /// </summary>
        public int CollectionViewItemSpacing { get; } = 5;

        /// <summary>
        /// Initializes a new instance of the <c>FontsetViewModel</c> and its commands.
        /// </summary>
        public FontsetViewModel()
        {
            OnBackCommand = new Command(async () =>
            {
                // Back navigation is ignored while busy, while a popup is shown, or while
                // navigating away.
                if (CanNavigateFrom)
                {
                    await Shell.Current.GoToAsync("..");
                }
            });

            OnCatalogCommand = new Command(async () =>
            {
                if (CanNavigateFrom)
                {
                    await Shell.Current.GoToAsync("//CatalogPage");
                }
            });

            OnFontStylesCommand = new Command(async () =>
            {
                if (!CanNavigateToFontStyles) 
                {
                    return;
                }

                var fontStyleCodes = GetSelectedFontStyleCodes();
                if (fontStyleCodes.Count <= 0)
                {
                    return;
                }

                // A single selection opens the family view with its catalog item. Two or more open
                // the comparison view by font style codes.
                if (fontStyleCodes.Count == 1)
                {
                    var fontCode = Gallery.Gallery.GetFontCodeFromFontStyleCode(fontStyleCodes[0]);
                    // A code that cannot be mapped to a font or catalog item silently cancels the
                    // navigation.
                    if (fontCode == null || fontCode.Length <= 0)
                    {
                        return;
                    }

                    var catalogItem = CatalogData.CatalogItemFromFontCode(fontCode);
                    if (catalogItem == null)
                    {
                        return;
                    }

                    // The parameter keys must match the names FontStylesViewModel.OnNavigatedTo
                    // receives: paramCatalogItem or paramFontStyleCodes.
                    var parameters = new Dictionary<string, object>
                    {
                        { "paramCatalogItem", catalogItem }
                    };
                    await Shell.Current.GoToAsync(nameof(FontStylesPage), true, parameters);
                }
                else
                {
                    var parameters = new Dictionary<string, object>
                    {
                        { "paramFontStyleCodes", fontStyleCodes }
                    };
                    await Shell.Current.GoToAsync(nameof(FontStylesPage), true, parameters);
                }
            });

            OnInfoCommand = new Command(async () => await ShowInfoPopup());

            OnPopupCancel = new Command(() =>
            {
                // Popups cannot be closed while an operation is running.
                if (IsBusy)
                {
                    return;
                }

                ClosePopups();
            });

            OnServiceUpgradeCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                if (IsUpgradeAvailable)
                {
                    try
                    {
                        await Launcher.OpenAsync(ServiceData.UrlSubscribe);
                    }
                    catch (Exception)
                    {
                    }
                }

                ClosePopups();
            });

            OnUpdateCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                if (Config.Update)
                {
                    try
                    {
                        await Launcher.OpenAsync(ServiceData.UrlAppPage);
                    }
                    catch (Exception)
                    {
                    }
                }

                ClosePopups();
            });

            OnRemFavCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    return;
                }

                // Clearing the text re-enables CanGetRemFav for a new attempt.
                InfoRemFavText = string.Empty;
                IsRemFavPopupVisible = true;
            });

            OnRemFavActionCommand = new Command(async () =>
            {
                if (IsBusy)
                {
                    return;
                }

                // CanGetRemFav reads IsNotBusy, but the IsBusy override does not raise it, so it
                // is raised explicitly here.
                IsBusy = true;
                OnPropertyChanged(nameof(CanGetRemFav));

                var (serviceFontset, error) = await ServiceFontset.GetServiceFontset();
                // A non-empty error keeps the popup open with that text, which also disables the
                // enter action through CanGetRemFav.
                InfoRemFavText = error == null ? string.Empty : error;
                if (InfoRemFavText.Length <= 0)
                {
                    // An empty remote list counts as a failure for the popup and shows a message
                    // instead of changing the selection.
                    if (serviceFontset.Count <= 0)
                    {
                        InfoRemFavText = UI.NoRemFavToAdd;
                    }

                    if (InfoRemFavText.Length <= 0)
                    { 
                        foreach (var fav in FontsetData.Favorites)
                        {
                            if (fav.IsSelected)
                            {
                                fav.IsSelected = false;
                            }
                            // A local favorite ends up selected only when its font style code
                            // appears in the remote list. All other favorites are deselected.
                            if (serviceFontset.Where(i => i == fav.FontStyleCode).FirstOrDefault() != null)
                            { 
                                fav.IsSelected = true;
                            }
                        }
                    }
                }

                IsBusy = false;
                // The popup closes only on success. On failure it stays open to show
                // InfoRemFavText.
                if (InfoRemFavText.Length <= 0)
                {
                    IsRemFavPopupVisible = false;
                }
            });

            OnAccountCommand = new Command((status) =>
            {
                if (IsBusy)
                {
                    return;
                }

                var statusString = status as string;
                // The optional command parameter is shown as the sign-in status. A null or
                // non-string parameter clears it.
                SignInStatus = statusString ?? string.Empty;

                IsAccountPopupVisible = true;
                page.SetAccountEntriesFocus();
            });

            OnAccountActionCommand = new Command(async () =>
            {
                IsBusy = true;
                // IsAccountActionEnabled reads IsBusy but is not raised by the IsBusy override.
                OnPropertyChanged(nameof(IsAccountActionEnabled));

                if (!IsSignedIn)
                {
                    IsWaitingSignIn = true;
                    var signIn = Task.Run(async () =>
                    {
                        var status = await FontsetData.SignIn(Email, Pwd);
                        // The status is assigned from a thread-pool thread. An empty status means
                        // success, which is what the check after the wait tests.
                        return SignInStatus = status;
                    });
 
                    // ConfigureAwait(true) resumes on the captured context, so the property
                    // setters below run there. WhenAny does not rethrow a failure from the sign-in
                    // task.
                    await Task.WhenAny(new[] { signIn }).ConfigureAwait(true);

                    IsWaitingSignIn = false;
                    Pwd = string.Empty;
                    IsBusy = false;

                    // An empty status means sign-in succeeded.
                    if (SignInStatus.Length == 0)
                    {
                        IsSignedIn = true;
                        ClosePopups();

                        // Upgrade availability depends on being signed in, so the info popup may
                        // become relevant only now.
                        if (IsInfoButtonVisible) 
                        { 
                            await ShowInfoPopup();
                        }

                        // Activation is dispatched again, because OnActivate opens this account
                        // popup when the user is not signed in. This resumes the activation that
                        // needed the sign-in.
                        page?.Dispatcher.Dispatch(async () => await OnActivate());
                    }
                    else
                    {
                        // On failure the popup stays open and focus returns to the entries. IsBusy
                        // was already reset above, so the early return leaves no busy state
                        // behind.
                        IsSignedIn = false;
                        page.SetAccountEntriesFocus();
                        return;
                    }
                }
                else
                {
                    // After sign-out, all active favorites are unregistered.
                    FontsetData.SignOut();
                    IsSignedIn = false;
                    await FontsetData.UnregisterAllActiveFavorites();
                }
                IsBusy = false;
            });

            OnSignUpCommand = new Command(async () => await Launcher.OpenAsync(ServiceData.UrlSignUp));

            OnTermsCommand = new Command(() =>
            {
                FontsetData.SetTermsAccepted();
                ClosePopups();
                page?.Dispatcher.Dispatch(async () => await OnActivate());
            });

            OnSubscribeCommand = new Command(async () =>
            {
                if (IsUpgradeAvailable) 
                {
                    await Launcher.OpenAsync(ServiceData.UrlSubscribe);
                }
            });
        }

        /// <summary>
        /// Shows popup with terms.
        /// </summary>
        private void ShowTermsPopup()
        { 
            if (IsBusy)
            {
                return;
            }

            if (IsAccountPopupVisible)
            { 
                IsAccountPopupVisible = false;
            }
            IsTermsPopupVisible = true;
        }

        /// <summary>
        /// Shows popup with information.
        /// </summary>
        private async Task ShowInfoPopup()
        {
            if (IsBusy)
            {
                return;
            }

            if (!IsUpgradeAvailable && !IsUpdateAvailable)
            {
                return;
            }

            if (IsUpgradeAvailable)
            {
                InfoServiceTierText = UI.ServiceTierInfoText;
                InfoServiceUpgradeText = Session.IsEligibleToSubscribe ? UI.UpgradeEligibleInfoText : UI.UpgradeNotEligibleInfoText;
                InfoServiceUpgradeActionText = Session.IsEligibleToSubscribe ? UI.UpgradeEligibleActionText : UI.UpgradeNotEligibleActionText;
            }

            if (IsUpdateAvailable)
            {
                InfoUpdateText = Config.MandatoryUpdate ? UI.MandatoryUpdateInfoText : UI.OptionalUpdateInfoText;
                InfoUpdateActionText = UI.UpdateActionText;
            }

            if (IsAccountPopupVisible)
            {
                IsAccountPopupVisible = false;
            }

            if (IsTermsPopupVisible)
            {
                IsTermsPopupVisible = false;
            }

            IsInfoPopupVisible = true;
            // This flag is static, so it is shared by all instances. Clearing it stops later
            // navigations from showing the popup again until OnNavigatedFrom finds a change in
            // upgrade or update availability.
            showInfoOnNavigatedTo = false;

            // The mutex is created already owned by the current thread, so the background WaitOne
            // below blocks until ClosePopups calls ReleaseMutex. This makes the method wait for
            // the popup to be dismissed. ReleaseMutex must be called on the thread that created
            // the mutex, or the framework throws.
            mutex = new Mutex(true);
            var task = Task.Run(() => { return mutex.WaitOne(); });
            // WhenAny with a single task completes when that task completes and never rethrows its
            // exception. Code below runs only after the popup has been closed.
            await Task.WhenAny(new[] { task });

            // The popup has been closed at this point. With a mandatory update, the app cleans up
            // and quits instead of returning to the page.
            if (Config.MandatoryUpdate)
            {
                FontsetData.Cleanup();
                try
                {
                    Application.Current?.Quit();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Closes account popup.
        /// </summary>
        private void ClosePopups()
        {
            // The password is always cleared when any popup closes, even if none was visible.
            Pwd = string.Empty;

            if (IsAccountPopupVisible)
            {
                IsAccountPopupVisible = false;
            }

            if (IsTermsPopupVisible)
            {
                IsTermsPopupVisible = false;
            }

            if (IsInfoPopupVisible)
            {
                IsInfoPopupVisible = false;
            }

            if (IsRemFavPopupVisible)
            { 
                IsRemFavPopupVisible = false;
            }

            // Releasing the mutex lets a pending ShowInfoPopup finish.
            ReleaseMutex();
        }

        /// <summary>
        /// Gets value indicating that some favorite fonts were selected.
        /// </summary>
        public bool CanRemove
        {
            get
            {
                // All action properties are also false while CanNavigateFrom is false, that is,
                // while busy, showing a popup or navigating away.
                if (FontsetData.Favorites == null || !CanNavigateFrom)
                {
                    return false;
                }

                foreach (var fav in FontsetData.Favorites)
                {
                    if (fav.IsSelected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets value indicating that activation is allowed.
        /// </summary>
        public bool CanActivate
        {
            get
            {
                if (FontsetData.Favorites == null || !CanNavigateFrom)
                {
                    return false;
                }

                foreach (var fav in FontsetData.Favorites)
                {
                    if (fav.IsSelected && !fav.IsRegistered)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets value indicating that deactivation is allowed.
        /// </summary>
        public bool CanDeactivate
        {
            get
            {
                if (FontsetData.Favorites == null || !CanNavigateFrom)
                {
                    return false;
                }

                foreach (var fav in FontsetData.Favorites)
                {
                    if (fav.IsSelected && fav.IsActive)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets value indicating that back button can be used.
        /// </summary>
        public bool CanNavigateFrom => !IsNavigatedFrom && !IsBusy && !IsPopupVisible;

        /// <summary>
        /// Gets value indicating that navigation to stacked font styles is possible.
        /// </summary>
        public bool CanNavigateToFontStyles => CanNavigateFrom && GetCountSelected() > 0;

        /// <summary>
        /// Gets value indicating that enter command from remote favorites popup can be executed.
        /// </summary>
        public bool CanGetRemFav => InfoRemFavText.Length <= 0 && IsNotBusy;

        /// <summary>
        /// Gets value indicating that any of popups displayed.
        /// </summary>
        private bool IsPopupVisible => IsAccountPopupVisible || IsTermsPopupVisible || IsInfoPopupVisible || IsRemFavPopupVisible;

        private static int countInstances = 0;

        private static bool showInfoOnNavigatedTo = true;

        /// <summary>
        /// Gets or sets the value indicating that the app is doing some work.
        /// </summary>
        public override bool IsBusy
        {
            // CanNavigateFrom and the Can* properties depend on IsBusy, so every change re-raises
            // action enablement.
            get => base.IsBusy;
            set
            {
                base.IsBusy = value;
                SetActionsEnablement();
            }
        }

        /// <summary>
        /// Initializes the viewmodel with favorites items.
        /// </summary>
        internal bool InitFavoritesItems()
        {
            Email = FontsetData.UserId;
            // No favorites shows the empty-page message. Otherwise Info is cleared.
            Info = FontsetData.Favorites.Count == 0 ? UI.NoFavorites : string.Empty;

            var activationRequired = false;
            foreach (var fav in FontsetData.Favorites)
            {
                if (fav.IsActive && !fav.IsRegistered)
                {
                    activationRequired = true;
                    break;
                }
            }
            return activationRequired;
        }

        /// <summary>
        /// Handles on appearing.
        /// </summary>
        internal void OnAppearing()
        {
            // The page stays busy from first appearance until OnNavigatedTo finishes the
            // first-time setup.
            if (firstTime)
            {
                IsBusy = true;
            }
        }
 
        /// <summary>
        /// Handles on navigating to page associated with this viewmodel. As side effect, commands are re-queried.
        /// </summary>
        internal async void OnNavigatedTo()
        {
            var activationRequired = false;

            if (firstTime)
            {
                page = Shell.Current.CurrentPage as FontsetPage;
                // A true result means some active favorite is not registered. Activation then runs
                // below instead of selecting the last additions.
                activationRequired = InitFavoritesItems();

                // The view binds directly to the shared favorites collection, so removals in
                // OnRemove update the list.
                page.CollectionViewControl.ItemsSource = FontsetData.Favorites;
                SetInfoEnablement();

                firstTime = false;
                IsBusy = false;
            }

            if (!favoritesValidated)
            { 
                // Validation is retried on each navigation until it succeeds once.
                favoritesValidated = FontsetData.ValidateFavorites();
            }

            // Any previous selection is cleared before the last additions are selected.
            foreach (var fav in FontsetData.Favorites)
            {
                fav.IsSelected = fav.IsHighlighted = false;
            }

            // A mandatory update shows the popup on every navigation, not only when the static
            // flag is set.
            if (showInfoOnNavigatedTo || Config.MandatoryUpdate)
            {
                await ShowInfoPopup();
            }

            if (activationRequired)
            { 
                await OnActivate();
            }
            else
            {
                foreach (var item in FontsetData.LastAddition)
                {
                    var fav = FontsetData.GetFavorite(item.FontStyleCode);
                    if (fav != null)
                    {
                        fav.IsSelected = true;
                    }
                }
                // Last additions are highlighted once and then forgotten.
                FontsetData.LastAddition.Clear();
            }

            HintActivation = FontsetData.HintActivation;
            // isNavigatedFrom starts true, so navigation actions stay disabled until the first
            // OnNavigatedTo completes.
            IsNavigatedFrom = false;
            SetActionsEnablement();
        }

        /// <summary>
        /// Handles navigating from page associated with this viewmodel.
        /// </summary>
        internal void OnNavigatingFrom()
        {
            // Closing popups here also releases the mutex of a pending info popup.
            ClosePopups();
            // This disables actions during the transition away from the page.
            IsNavigatedFrom = true;
        }

        /// <summary>
        /// Handles navigated from page associated with this viewmodel. As side effect, resets selection of fonts.
        /// </summary>
        internal async void OnNavigatedFrom()
        {
            foreach (var fav in FontsetData.Favorites)
            {
                fav.IsSelected = fav.IsHighlighted = false;
            }

            // Availability is sampled before the configuration refresh. The info button is
            // updated, and the popup scheduled for the next visit, only when either value changes.
            var wasUpgradeAvailable = IsUpgradeAvailable;
            var wasUpdateAvailable = IsUpdateAvailable;
            await Config.Get(true);
            // The info popup is not shown here. It is only scheduled for the next OnNavigatedTo.
            if (wasUpgradeAvailable != IsUpgradeAvailable || wasUpdateAvailable != IsUpdateAvailable)
            { 
                SetInfoEnablement();
                if (IsUpgradeAvailable || IsUpdateAvailable)
                {
                    // This is set only when something became available, not when it disappeared.
                    showInfoOnNavigatedTo = true;
                }
            }
        }

        /// <summary>
        /// Activates selected fonts.
        /// </summary>
        internal async Task OnActivate()
        {
            // With a mandatory update this awaits the info popup, which ends by quitting the app
            // after it is closed.
            if (Config.MandatoryUpdate) 
            {
                await ShowInfoPopup();
            }

            if (!IsSignedIn)
            {
                // The account popup opens instead. A successful sign-in dispatches OnActivate
                // again.
                OnAccountCommand.Execute(null);
                return;
            }

            if (!FontsetData.TermsAccepted)
            {
                // With terms not yet accepted, Activate runs with requestUpdateOnly. The terms
                // popup appears only when that call returns true. OnTermsCommand then dispatches
                // OnActivate again.
                if (await FontsetData.Activate(requestUpdateOnly: true))
                { 
                    ShowTermsPopup();
                }
                return;
            }
 
            // IsBusy is reset by FinalizeChanges after the favorites are saved, not here.
            IsBusy = true;
            await FontsetData.Activate();
            FinalizeChanges();

            foreach (var fav in FontsetData.Favorites)
            {
                // A favorite rejected as not authorized reopens the account popup. While still
                // signed in, the action command takes its sign-out branch, leaving the popup ready
                // for new credentials.
                if (fav.Info == UI.NotAuthorized)
                {
                    IsAccountPopupVisible = true;
                    OnAccountActionCommand.Execute(null);
                    break;
                }
            }
        }

        /// <summary>
        /// Deactivates selected fonts.
        /// </summary>
        internal async Task OnDeactivate()
        {
            IsBusy = true;
            await FontsetData.Deactivate();
            FinalizeChanges();
        }

        /// <summary>
        /// Removes selected fonts.
        /// </summary>
        internal async void OnRemove()
        {
            IsBusy = true;

            var itemsToRemove = new List<Favorite>();
            // Selected items are collected into a separate list first, because the favorites
            // collection cannot be modified while it is being enumerated.
            foreach (var fav in FontsetData.Favorites)
            {
                if (fav.IsSelected)
                {
                    itemsToRemove.Add(fav);
                }
            }

            // Favorites are removed through FontsetData before they leave the bound collection.
            await FontsetData.RemoveFavorites(itemsToRemove);

            foreach (var item in itemsToRemove)
            {                         
                FontsetData.Favorites.Remove(item);
            }

            FinalizeChanges();
        }

        /// <summary>
        /// Finalizes changes.
        /// </summary>
        private async void FinalizeChanges(bool notifyFontChange = true)
        {
            // All callers here use the default, so the font change notification is always sent.
            if (notifyFontChange)
            {
                FontRes.FontReg.NotifyFontChange();
            }

            foreach (var fav in FontsetData.Favorites)
            {
                fav.IsSelected = false;
            }
            SetActionsEnablement();

            await FontsetData.Save();
            // The empty-page message is recalculated because removals can leave no favorites.
            Info = FontsetData.Favorites.Count == 0 ? UI.NoFavorites : string.Empty;
            IsBusy = false;
        }

        /// <summary>
        /// Toggles selection state of specified font style.
        /// </summary>
        internal void OnToggleSelection(Favorite favorite)
        {
            if (HintActivation)
            {
                // The hint is dismissed on the first toggle, and the dismissal is stored in
                // FontsetData.
                FontsetData.HintActivation = HintActivation = false;
            }

            favorite.IsSelected = !favorite.IsSelected;
            SetActionsEnablement();
        }

        /// <summary>
        /// Sets actions enablement.
        /// </summary>
        private void SetActionsEnablement()
        {
            OnPropertyChanged(nameof(CanRemove));
            OnPropertyChanged(nameof(CanActivate));
            OnPropertyChanged(nameof(CanDeactivate));
            OnPropertyChanged(nameof(CanNavigateToFontStyles));
            OnPropertyChanged(nameof(ToFontStylesText));
            OnPropertyChanged(nameof(CanNavigateFrom));
            OnPropertyChanged(nameof(HintActivation));
            OnPropertyChanged(nameof(IsRemFavButtonVisible));
        }

        /// <summary>
        /// Sets info button enablement.
        /// </summary>
        private void SetInfoEnablement()
        {
            OnPropertyChanged(nameof(IsInfoButtonVisible));
            OnPropertyChanged(nameof(IsUpgradeAvailable));
            OnPropertyChanged(nameof(IsUpdateAvailable));
            OnPropertyChanged(nameof(IsUpdateActionVisible));
        }

        /// <summary>
        /// Gets number of selected favorites.
        /// </summary>
        /// <returns><c>int</c> value that indicates number of selected favorites.</returns>
        private int GetCountSelected()
        {
            if (FontsetData.Favorites == null)
            {
                return 0;
            }

            int countSelected = 0;
            foreach (var fav in FontsetData.Favorites)
            {
                if (fav.IsSelected)
                {
                    countSelected++;
                }
            }
            return countSelected;
        }

        /// <summary>
        /// Gets font style codes as list of selected favorites.
        /// </summary>
        /// <returns><c>List of font style codes</c> value that indicates codes of selected favorites.</returns>
        private List<string> GetSelectedFontStyleCodes()
        { 
            var fontStyleCodes = new List<string>();
            foreach (var fav in FontsetData.Favorites)
            {
                if (fav.IsSelected)
                {
                    fontStyleCodes.Add(fav.FontStyleCode);
                }
            }
            return fontStyleCodes;
        }

        /// <summary>
        /// Releases wait mutex.
        /// </summary>
        private void ReleaseMutex()
        {
            if (mutex != null)
            {
                // The mutex is disposed and nulled after release, so later calls to ClosePopups
                // are no-ops until ShowInfoPopup creates a new one.
                mutex.ReleaseMutex();
                mutex.Dispose();
                mutex = null;
            }
        }
    }
}
