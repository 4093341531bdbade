/*
 * Builds a popup body in code: a bold title, a message, and a row with a cancel and a confirm
 * button, all on a white padded stack. The title, the message and the two commands are bindable
 * properties. The inner labels and buttons bind to them with the control itself as the source, so
 * values the host sets flow straight into the children. IsDanger is the only property with a
 * change callback, which recolours the title and the confirm button.
 */
using System.Windows.Input;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.PopupWindow.Templates
{
    /// <summary>
    /// The confirm / cancel window PopupView shows: a title, a message and two buttons. With
    /// IsDanger set, the title and the confirm button take the danger colour.
    /// </summary>
    public class GeneralPopupWindowTemplate : ContentView
    {
        /// <summary>
        /// The default is false, and the callback runs only when the value changes, so ApplyDanger
        /// first runs once IsDanger is set to true. A template left at false keeps its default
        /// colours without the callback ever running.
        /// </summary>
        public static readonly BindableProperty IsDangerProperty = BindableProperty.Create(nameof(IsDanger), typeof(bool), typeof(GeneralPopupWindowTemplate), false, propertyChanged: (b, o, n) => ((GeneralPopupWindowTemplate)b).ApplyDanger());
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(GeneralPopupWindowTemplate), null);
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(GeneralPopupWindowTemplate), null);
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(GeneralPopupWindowTemplate), null);
        public static readonly BindableProperty ConfirmCommandProperty = BindableProperty.Create(nameof(ConfirmCommand), typeof(ICommand), typeof(GeneralPopupWindowTemplate), null);

        /// <summary>
        /// The title label and the confirm button are kept as fields, unlike the message label and
        /// the cancel button, because ApplyDanger recolours them after construction.
        /// </summary>
        private readonly Label _titleLabel = new Label { AutomationId = "textPopupWindowTitle", FontAttributes = FontAttributes.Bold };
        private readonly SfButton _confirmButton = new SfButton { AutomationId = "btnPopupWindowConfirm", Text = "OK", HorizontalOptions = LayoutOptions.FillAndExpand };

        public bool IsDanger { get => (bool)GetValue(IsDangerProperty); set => SetValue(IsDangerProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
        public ICommand CancelCommand { get => (ICommand)GetValue(CancelCommandProperty); set => SetValue(CancelCommandProperty, value); }
        public ICommand ConfirmCommand { get => (ICommand)GetValue(ConfirmCommandProperty); set => SetValue(ConfirmCommandProperty, value); }

        public GeneralPopupWindowTemplate()
        {
            // The source is this control, not the BindingContext, so the labels and buttons follow
            // the control's own properties whatever context the host page sets.
            _titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var messageLabel = new Label { AutomationId = "textPopupWindowMessage" };
            messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(Message), source: this));

            var cancelButton = new SfButton { AutomationId = "btnPopupWindowCancel", Text = "Cancel", HorizontalOptions = LayoutOptions.FillAndExpand };
            cancelButton.SetBinding(SfButton.CommandProperty, new Binding(nameof(CancelCommand), source: this));
            _confirmButton.SetBinding(SfButton.CommandProperty, new Binding(nameof(ConfirmCommand), source: this));

            Content = new StackLayout
            {
                Padding = new Thickness(16),
                Spacing = 12,
                BackgroundColor = Color.White,
                Children =
                {
                    _titleLabel,
                    messageLabel,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancelButton, _confirmButton } }
                }
            };
        }

        private void ApplyDanger()
        {
            // Falls back to Color.Default when IsDanger is false, when there is no application or
            // resource dictionary, or when DangerColor is missing or holds something other than a
            // Color. For example, turning IsDanger off again restores the default colour on both
            // views.
            var colour = IsDanger && Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("DangerColor", out var danger) && danger is Color dangerColour
                ? dangerColour
                : Color.Default;
            _titleLabel.TextColor = colour;
            _confirmButton.TextColor = colour;
        }
    }
}
