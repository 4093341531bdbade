/*
 * Builds in code the content of a popup's confirm button. It is a one-column grid whose binding
 * context follows the page's BindingContext.DataContext, and it holds a translated "Confirm"
 * button bound to IsConfirmButtonEnabled and ConfirmCommand on that context. Two data triggers
 * switch the button between the enabled and disabled popup styles as the flag changes.
 * FindPopupStyle looks up each style key first in page resources, then in application resources.
 */
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Constants;
using System.IO;
using DynamicData.Binding;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.Core.Services.Connectivity;
using Alvevo.Arclight.Base.Core.Entities.Shared;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class EpodDeliveryFlowPage : BaseContentPage<EpodDeliveryFlowViewModel>
    {
            #region Template for popup confirm button

            internal object LoadDataTemplate()
            {
                Grid contentView = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition { Width = Xamarin.Forms.GridLength.Star } },
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // Source = this makes the grid's context follow the page's
                // BindingContext.DataContext, so the button's source-less paths below resolve
                // against that inner object rather than the page view model.
                contentView.SetBinding(BindableObject.BindingContextProperty, new Binding { Source = this, Path = "BindingContext.DataContext"});

                Syncfusion.XForms.Buttons.SfButton sfButton = new Syncfusion.XForms.Buttons.SfButton
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(12),
                    Style = FindPopupStyle("PopupButtonStyle"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = new TranslateExtension { Text = "Confirm"}.ProvideValue(null) as string,
                };
                // IsEnabled and the style triggers read the same flag, so the button is disabled
                // and shown with the disabled style together.
                sfButton.SetBinding(VisualElement.IsEnabledProperty, new Binding { Path = "IsConfirmButtonEnabled"});
                sfButton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandProperty, new Binding { Path = "ConfirmCommand"});
                // While the flag is False this trigger applies the disabled style; the second
                // trigger sets the normal style back when it is True.
                sfButton.Triggers.Add(new DataTrigger(typeof(Syncfusion.XForms.Buttons.SfButton))
                {
                    Binding = new Binding { Path = "IsConfirmButtonEnabled"},
                    Value = "False",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Xamarin.Forms.VisualElement.StyleProperty,
                            Value = FindPopupStyle("PopupButtonDisabledStyle"),
                        },
                    },
                });
                sfButton.Triggers.Add(new DataTrigger(typeof(Syncfusion.XForms.Buttons.SfButton))
                {
                    Binding = new Binding { Path = "IsConfirmButtonEnabled" },
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Xamarin.Forms.VisualElement.StyleProperty,
                            Value = FindPopupStyle("PopupButtonStyle"),
                        },
                    },
                });


                contentView.Children.Add(sfButton);

                return contentView;
            }

            /// <summary>
            /// Page resources win over application resources for the same key; a missing key, or a
            /// value that is not a Style, yields null.
            /// </summary>
            private Xamarin.Forms.Style FindPopupStyle(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out object value))
                    return value as Xamarin.Forms.Style;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value as Xamarin.Forms.Style;
                return null;
            }
        #endregion
    }
}
