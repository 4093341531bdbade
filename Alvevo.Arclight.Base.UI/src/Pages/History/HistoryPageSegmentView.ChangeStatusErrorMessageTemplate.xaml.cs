/*
 * Builds a data template that shows each bound item as a separator line above a padded message
 * label, with styles looked up by key. The template's factory calls FindStyle on this view each
 * time it creates content, so styles come from this view, its current ancestors and then the
 * application resources.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Views.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Disposables;
using MvvmCross.Forms.Bindings;
using System.Reactive.Linq;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class HistoryPageSegmentView : BaseSimpleContentView
    {
        private DataTemplate CreateChangeStatusErrorMessageTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0d };

                layout.Children.Add(new BoxView
                {
                    Margin = new Thickness(0d, 0d, 0d, 8d),
                    Style = FindStyle("Separator")
                });

                var message = new Label
                {
                    Padding = new Thickness(0d, 8d),
                    AutomationId = "textChangeStatusErrorMessage",
                    Style = FindStyle("LabelMain")
                };
                // Path "." binds the item itself as the text, so each item is the message rather
                // than an object holding one.
                message.SetBinding(Label.TextProperty, ".");
                layout.Children.Add(message);

                return layout;
            });
        }

        private Style FindStyle(string key)
        {
            // The nearest element's resources win over outer ones; before the view has a parent,
            // only its own and application resources are searched.
            for (Element element = this; element != null; element = element.Parent)
            {
                // A key whose value isn't a Style returns null here instead of continuing outward.
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return value as Style;
            }

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out var appValue))
                return appValue as Style;

            // Null leaves the element with its default styling.
            return null;
        }
    }
}
