/*
 * Builds the stock operation cart screen in code as one vertical stack: a header, a segment
 * selector, a locations block, remarks controls, and a footer with a busy indicator and a confirm
 * button. No control holds state of its own. Each one gets its text, visibility, enabled state and
 * command through string-path bindings, resolved against the BindingContext it inherits, so the
 * view model behind it drives the whole screen. Binding paths are plain strings, so a renamed
 * view-model property leaves the matching control at its default value instead of failing.
 */
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockOperationCartPageSegmentView : BaseSimpleContentView
    {
        /// <summary>
        /// Each call builds a new, separate tree of controls. The tree has no BindingContext of its
        /// own and takes one from the parent it is placed under.
        /// </summary>
        private View CreateCartSections()
        {
            // Header
            var menuButton = new ImageButton();
            // The menu button, supplier name, supplier logo and notification badge all bind to the
            // same visibility flag, so they show and hide together.
            menuButton.SetBinding(VisualElement.IsVisibleProperty, "IsSupplierLogoNotificationVisible");
            menuButton.SetBinding(ImageButton.CommandProperty, "ShowMenuCommand");

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, "PageTitle");

            var supplierNameLabel = new Label();
            supplierNameLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSupplierLogoNotificationVisible");
            supplierNameLabel.SetBinding(Label.TextProperty, "CurrentSupplierName");

            var supplierLogo = new Image();
            supplierLogo.SetBinding(VisualElement.IsVisibleProperty, "IsSupplierLogoNotificationVisible");
            supplierLogo.SetBinding(Image.SourceProperty, "CurrentSupplierLogoUrl");

            var notificationTap = new TapGestureRecognizer();
            // The tap command resolves against the badge's inherited binding context, so tapping
            // anywhere on the badge runs the notifications command.
            notificationTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToPushNotificationsCommand");

            var notificationBadge = new SfBadgeView { Content = new Image() };
            notificationBadge.SetBinding(VisualElement.IsVisibleProperty, "IsSupplierLogoNotificationVisible");
            // TwoWay means any change the badge makes to its text is written back to
            // UnreadNotificationsCount.
            notificationBadge.SetBinding(SfBadgeView.BadgeTextProperty, "UnreadNotificationsCount", BindingMode.TwoWay);
            notificationBadge.GestureRecognizers.Add(notificationTap);

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { menuButton, titleLabel, supplierNameLabel, supplierLogo, notificationBadge }
            };

            // Segments
            var segmentedControl = new SfSegmentedControl();
            segmentedControl.SetBinding(VisualElement.IsVisibleProperty, "IsSegmentedControlVisible");
            segmentedControl.SetBinding(SfSegmentedControl.ItemsSourceProperty, "SegmentOptions");
            // TwoWay keeps the selection in step both ways: tapping a segment writes its index to
            // the view model, and setting the index in the view model moves the selection.
            segmentedControl.SetBinding(SfSegmentedControl.SelectedIndexProperty, "HeaderButtonsSelectedIndex", BindingMode.TwoWay);

            // Locations
            var documentToggleButton = new Button();
            // The button can only show when this flag and the row's IsSegmentedControlVisible flag
            // are both true, because a hidden parent hides its children.
            documentToggleButton.SetBinding(VisualElement.IsVisibleProperty, "IsDocumentFieldToggleButtonVisible", BindingMode.TwoWay);
            documentToggleButton.SetBinding(Button.CommandProperty, "ToggleDocumentFieldCommand");

            var documentToggleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { documentToggleButton }
            };
            documentToggleRow.SetBinding(VisualElement.IsVisibleProperty, "IsSegmentedControlVisible");

            var fromLocationTap = new TapGestureRecognizer();
            fromLocationTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToFromLocationsPageCommand");

            var fromLocationLabel = new Label();
            fromLocationLabel.SetBinding(VisualElement.IsEnabledProperty, "IsFromLocationEnabled");
            fromLocationLabel.SetBinding(Label.TextProperty, "FromLocationName");

            var fromLocationRow = new StackLayout { Children = { fromLocationLabel } };
            // The label and the row that carries the tap gesture share one enabled flag, so both
            // follow IsFromLocationEnabled together.
            fromLocationRow.SetBinding(VisualElement.IsEnabledProperty, "IsFromLocationEnabled");
            fromLocationRow.GestureRecognizers.Add(fromLocationTap);

            var documentTap = new TapGestureRecognizer();
            documentTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToDocumentsPageCommand");

            var documentLabel = new Label();
            documentLabel.SetBinding(Label.TextProperty, "DocumentName");

            var documentRow = new StackLayout { Children = { documentLabel } };
            // Whether this row shows depends only on IsDocumentFieldVisible, not on the toggle
            // button's visibility.
            documentRow.SetBinding(VisualElement.IsVisibleProperty, "IsDocumentFieldVisible", BindingMode.TwoWay);
            documentRow.GestureRecognizers.Add(documentTap);

            var toLocationTap = new TapGestureRecognizer();
            toLocationTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoToToLocationsPageCommand");

            var toLocationLabel = new Label();
            toLocationLabel.SetBinding(VisualElement.IsEnabledProperty, "IsToLocationEnabled");
            toLocationLabel.SetBinding(Label.TextProperty, "ToLocationName");

            var toLocationRow = new StackLayout { Children = { toLocationLabel } };
            // The same pattern as the from-location row: one flag sets the enabled state of both
            // the label and the tappable row.
            toLocationRow.SetBinding(VisualElement.IsEnabledProperty, "IsToLocationEnabled");
            toLocationRow.GestureRecognizers.Add(toLocationTap);

            var stockIssueReceiveButton = new Button();
            stockIssueReceiveButton.SetBinding(Button.CommandProperty, "ToggleStockIssueReceiveCommand");

            var locationsSection = new StackLayout
            {
                Children = { documentToggleRow, fromLocationRow, documentRow, toLocationRow, stockIssueReceiveButton }
            };
            // Hiding this stack hides all five rows inside it, whatever their own visibility flags
            // say.
            locationsSection.SetBinding(VisualElement.IsVisibleProperty, "IsLocationsSectionVisible", BindingMode.TwoWay);

            // Remarks
            var remarksButton = new Button();
            remarksButton.SetBinding(Button.CommandProperty, "ToggleRemarksCommand");

            var remarksEditor = new Editor();
            // Visibility and text are bound separately, so hiding the editor does not clear
            // Remarks.
            remarksEditor.SetBinding(VisualElement.IsVisibleProperty, "IsRemarkVisible", BindingMode.TwoWay);
            remarksEditor.SetBinding(Editor.TextProperty, "Remarks", BindingMode.TwoWay);

            var locationVisibilityButton = new Button();
            locationVisibilityButton.SetBinding(Button.CommandProperty, "ToggleLocationVisibilityCommand");

            // Footer
            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.TwoWay);

            var confirmButton = new Button();
            // A button with a Command is also disabled while that command cannot execute. Confirm
            // therefore needs HasItems to be true and ConfirmCommand to be executable.
            confirmButton.SetBinding(VisualElement.IsEnabledProperty, "HasItems");
            confirmButton.SetBinding(Button.CommandProperty, "ConfirmCommand");
            // The path must match the view-model property name exactly as written here.
            confirmButton.SetBinding(Button.TextProperty, "ConfirmButtomText");

            // The order of the children sets the top-to-bottom order of the sections on screen.
            return new StackLayout
            {
                Children =
                {
                    header,
                    segmentedControl,
                    locationsSection,
                    remarksButton,
                    remarksEditor,
                    locationVisibilityButton,
                    busyIndicator,
                    confirmButton
                }
            };
        }
    }
}
