/*
 * Builds the page's popup panels in code, each a vertical stack of labels and buttons whose text,
 * commands, enabled state and visibility are bound by property name to FontsetViewModel. No source
 * is given for any binding, so every path resolves against whatever BindingContext the panel
 * inherits once it is placed in the page. The methods keep no state between calls, so each call
 * returns a fresh, independent panel. Each panel shows or hides itself through its own IsVisible
 * binding, and the view model decides which one appears.
 */
using LordaNia.Models;

namespace LordaNia;

public partial class FontsetPage : ContentPage
{
    /// <summary>
    /// The subscribe button has two gates: IsEligibleToSubscribe decides whether it appears at all,
    /// and IsAccountActionEnabled decides whether it can be pressed.
    /// </summary>
    private static View SignUpPopup()
    {
        var subscribeButton = PopupButton("Subscribe", nameof(FontsetViewModel.OnSubscribeCommand), nameof(FontsetViewModel.IsAccountActionEnabled));
        subscribeButton.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsEligibleToSubscribe));

        var cancelButton = PopupButton("Cancel", nameof(FontsetViewModel.OnPopupCancel), nameof(FontsetViewModel.IsNotBusy));

        // Sign Up binds only its command, so unlike the PopupButton entries it has no enabled
        // binding tied to a view model flag.
        var signUpButton = new Button { Text = "Sign Up" };
        signUpButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnSignUpCommand));

        // IsBusy drives both running and visibility, so the spinner takes no layout space while
        // idle.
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
        // The whole panel is tied to IsSignUpHintShown, so the hint, version and every button
        // appear or disappear together.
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
        // TwoWay means a change to the panel's IsVisible made from the view side is written back
        // to IsTermsPopupVisible, keeping the flag in step with what is shown.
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
        // Same TwoWay visibility pattern as the terms panel, bound to IsInfoPopupVisible.
        popup.SetBinding(VisualElement.IsVisibleProperty, nameof(FontsetViewModel.IsInfoPopupVisible), BindingMode.TwoWay);
        return popup;
    }

    private static View ServiceUpgradePopup()
    {
        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, nameof(FontsetViewModel.OnPopupCancel));

        // The upgrade button's label comes from the view model, so the same button can show
        // different action text.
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

    /// <summary>
    /// The panel shows whenever IsUpdateAvailable is true, but the update button also needs
    /// IsUpdateActionVisible. That lets the message and Cancel appear without an action, and the
    /// version label sits last, below the buttons.
    /// </summary>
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

        // Continue is enabled by CanGetRemFav rather than IsNotBusy, unlike the other PopupButton
        // actions.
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

    /// <summary>
    /// Returns a label whose Text follows the given view model property path; the path is looked up
    /// at runtime, not checked at compile time.
    /// </summary>
    private static Label BoundLabel(string path)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, path);
        return label;
    }

    /// <summary>
    /// Gives a button fixed text, a command from commandPath and IsEnabled from enabledPath. When a
    /// bound flag is false the button is disabled, whatever the command allows.
    /// </summary>
    private static Button PopupButton(string text, string commandPath, string enabledPath)
    {
        var button = new Button { Text = text };
        button.SetBinding(Button.CommandProperty, commandPath);
        button.SetBinding(VisualElement.IsEnabledProperty, enabledPath);
        return button;
    }
}
