/*
 * Builds, in code, the bottom action bar of a verification popup on the delivery flow page: a
 * two-column grid with a danger-coloured Bypass button on the left, and on the right either a Send
 * Verification Code button or a Confirm button. The grid's binding context is taken from the
 * element named "This", so every button binding resolves against that view model. The button text
 * comes from TranslateExtension. FindByName and FindResource both walk parentValues to resolve
 * names and styles, and FindResource falls back to the application resources.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.UI.Resources;
    using Syncfusion.XForms.Buttons;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel> {

        private sealed partial class VerificationActionsTemplate
        {
            internal object LoadDataTemplate()
	        {
		        // Both columns are one star wide, so they split the width evenly after spacing;
		        // for example, a 300-wide grid with spacing 8 gives each column (300 - 8) / 2 =
		        // 146.
		        Grid Bottom = new Grid {
                	ColumnDefinitions = {
          				new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
          				new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
          			},
          			ColumnSpacing = 8,
          			RowSpacing = 0.000000
             	};
		        // The binding path goes through the named element's BindingContext to its
		        // DataContext, so the paths below such as BypassCommand and
		        // CanSendVerificationCode resolve on that object and not on the item the template
		        // is applied to.
		        Bottom.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source : FindByName("This")));

		        SfButton BypassButton = new SfButton {
                	HorizontalTextAlignment = TextAlignment.Center,
          			Style = (Style)FindResource("PopupButtonInvertedStyle"),
          			BorderColor = (Color)FindResource("DangerColor"),
          			TextColor = (Color)FindResource("DangerColor"),
          			HorizontalOptions = LayoutOptions.FillAndExpand,
          			Text = (string)new TranslateExtension{Text = "Bypass"}.ProvideValue(null)
          		};
		        // Bypass has no visibility binding, so it stays in column 0 whichever button holds
		        // column 1.
		        Grid.SetColumn(BypassButton, 0);
		        BypassButton.SetBinding(SfButton.CommandProperty, new Binding("BypassCommand"));
		        Bottom.Children.Add(BypassButton);

		        SfButton RequestSendVerificationCodeButton = new SfButton {
                	HorizontalTextAlignment = TextAlignment.Center,
          			Style = (Style)FindResource("PopupButtonStyle"),
          			HorizontalOptions = LayoutOptions.FillAndExpand,
          			Text = (string)new TranslateExtension{Text = "SendVerificationCode"}.ProvideValue(null)
          		};
		        Grid.SetColumn(RequestSendVerificationCodeButton, 1);
		        RequestSendVerificationCodeButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanSendVerificationCode"));
		        // InverseBoolConverter shows this button only while
		        // IsVerificationCodeRequestedOrBypassed is false. Confirm binds the same property
		        // without inversion, so the two buttons take turns in column 1.
		        RequestSendVerificationCodeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerificationCodeRequestedOrBypassed", converter : (IValueConverter)FindResource("InverseBoolConverter")));
		        RequestSendVerificationCodeButton.SetBinding(SfButton.CommandProperty, new Binding("SendVerificationCodeCommand"));
		        // These two triggers change the style when CanSendVerificationCode changes. The
		        // True trigger puts back PopupButtonStyle after the False trigger has swapped in
		        // the disabled look.
		        RequestSendVerificationCodeButton.Triggers.Add(new DataTrigger (typeof(SfButton)) {
		          Binding = new Binding("CanSendVerificationCode"),
		          Value = "False",
		          Setters = {
		              new Setter { Property = VisualElement.StyleProperty, Value = FindResource("PopupButtonDisabledStyle") },
		          }
		        });
		        RequestSendVerificationCodeButton.Triggers.Add(new DataTrigger (typeof(SfButton)) {
		          Binding = new Binding("CanSendVerificationCode"),
		          Value = "True",
		          Setters = {
		              new Setter { Property = VisualElement.StyleProperty, Value = FindResource("PopupButtonStyle") },
		          }
		        });
		        Bottom.Children.Add(RequestSendVerificationCodeButton);

		        SfButton ConfirmButton = new SfButton {
                	HorizontalTextAlignment = TextAlignment.Center,
          			Style = (Style)FindResource("PopupButtonStyle"),
          			HorizontalOptions = LayoutOptions.FillAndExpand,
          			Text = (string)new TranslateExtension{Text = "Confirm"}.ProvideValue(null)
          		};
		        Grid.SetColumn(ConfirmButton, 1);
		        ConfirmButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVerificationCodeRequestedOrBypassed"));
		        ConfirmButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsConfirmButtonEnabled"));
		        ConfirmButton.SetBinding(SfButton.CommandProperty, new Binding("ConfirmCommand"));
		        // This is the same pair of style triggers as on the send button, here keyed to
		        // IsConfirmButtonEnabled, which also drives IsEnabled above.
		        ConfirmButton.Triggers.Add(new DataTrigger (typeof(SfButton)) {
		          Binding = new Binding("IsConfirmButtonEnabled"),
		          Value = "False",
		          Setters = {
		              new Setter { Property = VisualElement.StyleProperty, Value = FindResource("PopupButtonDisabledStyle") },
		          }
		        });
		        ConfirmButton.Triggers.Add(new DataTrigger (typeof(SfButton)) {
		          Binding = new Binding("IsConfirmButtonEnabled"),
		          Value = "True",
		          Setters = {
		              new Setter { Property = VisualElement.StyleProperty, Value = FindResource("PopupButtonStyle") },
		          }
		        });
		        Bottom.Children.Add(ConfirmButton);

		        return Bottom;
	        }

            /// <summary>
            /// Each entry of parentValues is checked in order, but only bindable ones that carry a
            /// name scope take part. The first scope that knows the name wins, and the result is
            /// null if none does.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        object found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// The first VisualElement in parentValues whose own dictionary holds the key wins, so
            /// a nearer entry shadows an application-wide resource with the same key. If no element
            /// has it, Application.Current is tried, and the result is null when no match is found
            /// anywhere.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;
                return null;
            }
        }
    }
}
