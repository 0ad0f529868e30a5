using LordaNia.Models;

namespace LordaNia;

public partial class FontsetPage : ContentPage
{
    public FontsetPage(FontsetViewModel viewModel)
    {
        var controlPanelHeader = InfoDescriptionsTerm("\uE156",
            "Control Panel",
            "Provides an overview of the account while allowing to perform account management actions.");
        var licenseActionInfoView = InfoActionView("Top up", "Increase licensing duration by adding more credits and balance.");
        var upgradeActionInfoView = InfoActionView("Upgrade Service", "Upgrades the service to account levels that support advanced functionality.");
        var signupHeader = InfoDescriptions(
             ("Account Creation",
             "Accounts provide a secure storage of user data including custom favorites for easy font selection."),
             ("Sign Up Benefits",
             "Once signed up can download an all-in-one sample document, track download history and manage account activities."));

        var accountHeader = InfoDescriptions(
             ("Account Management",
             "Accounts provide account based restricted access. Tokens have an expiration date and must be periodically refreshed. "),
             ("Privacy Policy",
            "Our privacy policy outlines the collection and usage of personal information."));

        Content = new VerticalStackLayout
        {
            new CanvasView
            {
                PageScrollView = true,
                PageFixedContent = FontoscopeDesigns.GetPageHeader("Account"),
                PageContent = VerticalStackLayout.FromObject()
                    .WithChildren(controlPanelHeader)
                    .WithChildren(licenseActionInfoView)
                    .WithChildren(upgradeActionInfoView)
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .WithChildren(signupHeader, SignUpPopup())
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .WithChildren(
                         accountHeader,
                         TermsPopup(),
                         InfoPopup()
                    )
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .WithChildren(ServiceUpgradePopup())
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .WithChildren(UpdatePopup())
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .WithChildren(
                          DividerView.FromObject("Content Instances"),
                          topUpLicenseCell.WithRedirect(OnTopUpCommand),
                          templateGalleryCell.WithRedirect(OnGalleryCommand),
                          resourceCell.WithRedirect(OnResourceCommand),
                          subscribeCell.WithRedirect(OnSubscribeCommand)
                    )
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .WithChildren(RemoveFavoritePopup())
                    .WithChildren(FontoscopeDesigns.GetEmptyCells(1))
                    .Build()
            },
            FontoscopeDesigns.PageFooter()
        };

        viewModel.TermsPopupClosed += (sender, e) =>
        {
            var model = (TypedEventDispatcherArgs<InfoPopupViewModel>)e;

            (Application.Current as ThisApp)!.AppTermsAccepted = model.EventModel.IsAccepted;
        };
        viewModel.ProductSignUpActivated += (sender, e) =>
        {
            var p = (bool)sender!;
            if (p)
            {
                Shell.SetNavBarIsVisible(this, false);
                Shell.SetTabBarIsVisible(this, false);
            }
        };
        viewModel.ProductSignUpFinished += (sender, e) =>
        {
            Shell.SetNavBarIsVisible(this, true);
            Shell.SetTabBarIsVisible(this, true);
        };

        BindingContext = viewModel;
    }

    private static View SignUpPopup()
    {
        var subscribeButton = PopupButton("Subscribe", nameof(FontsetViewModel.OnSubscribeCommand), nameof(FontsetViewModel.IsAccountActionEnabled));
        subscribeButton.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsEligibleToSubscribe));

        var cancelButton = PopupButton("Cancel", nameof(FontsetViewModel.OnPopupCancel), nameof(FontsetViewModel.IsNotBusy));

        var signUpButton = new Button { Text = "Sign Up" };
        signUpButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnSignUpCommand));

        var busyIndicator = new ActivityIndicator();
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FontsetViewModel.IsBusy));
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsBusy));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.AppVersion)),
            BoundLabel(nameof(FontsetViewModel.SignUpHint)),
            signUpButton,
            busyIndicator,
            subscribeButton,
            cancelButton
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsSignUpHintShown));
        return popup;
    }

    private static View TermsPopup()
    {
        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnPopupCancel));

        var acceptButton = PopupButton("Accept", nameof(FontsetViewModel.OnTermsCommand), nameof(FontsetViewModel.IsNotBusy));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.TermsHeader)),
            BoundLabel(nameof(FontsetViewModel.TermsBody)),
            acceptButton,
            cancelButton
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsTermsPopupVisible), BindingMode.TwoWay);
        return popup;
    }

    private static View InfoPopup()
    {
        var closeButton = PopupButton("Close", nameof(FontsetViewModel.OnPopupCancel), nameof(FontsetViewModel.IsNotBusy));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.AppVersion)),
            closeButton
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsInfoPopupVisible), BindingMode.TwoWay);
        return popup;
    }

    private static View ServiceUpgradePopup()
    {
        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnPopupCancel));

        var upgradeButton = new Button();
        upgradeButton.SetBinding(Button.TextProperty, nameof(FontsetViewModel.InfoServiceUpgradeActionText));
        upgradeButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnServiceUpgradeCommand));
        upgradeButton.SetBinding(VisualElement.IsEnabledProperty, nameof(FontsetViewModel.IsNotBusy));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.InfoServiceTierText)),
            BoundLabel(nameof(FontsetViewModel.InfoServiceUpgradeText)),
            upgradeButton,
            cancelButton
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsUpgradeAvailable));
        return popup;
    }

    private static View UpdatePopup()
    {
        var updateButton = new Button();
        updateButton.SetBinding(Button.TextProperty, nameof(FontsetViewModel.InfoUpdateActionText));
        updateButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnUpdateCommand));
        updateButton.SetBinding(VisualElement.IsEnabledProperty, nameof(FontsetViewModel.IsNotBusy));
        updateButton.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsUpdateActionVisible));

        var cancelButton = PopupButton("Cancel", nameof(FontsetViewModel.OnPopupCancel), nameof(FontsetViewModel.IsNotBusy));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.InfoUpdateText)),
            updateButton,
            cancelButton,
            BoundLabel(nameof(FontsetViewModel.AppVersion))
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsUpdateAvailable));
        return popup;
    }

    private static View RemoveFavoritePopup()
    {
        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnPopupCancel));

        var actionButton = PopupButton("Continue", nameof(FontsetViewModel.OnRemFavActionCommand), nameof(FontsetViewModel.CanGetRemFav));

        var popup = new VerticalStackLayout
        {
            BoundLabel(nameof(FontsetViewModel.InfoRemFavText)),
            actionButton,
            cancelButton
        };
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsRemFavPopupVisible), BindingMode.TwoWay);
        return popup;
    }

    private static Label BoundLabel(string path)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, path);
        return label;
    }

    private static Button PopupButton(string text, string commandPath, string enabledPath)
    {
        var button = new Button { Text = text };
        button.SetBinding(Button.CommandProperty, commandPath);
        button.SetBinding(VisualElement.IsEnabledProperty, enabledPath);
        return button;
    }
}
