/*
 * Builds the group header template for the more-menu segment view. Each header is a separator line
 * above a grey label that shows the group's Key after conversion. Styles and the converter are
 * looked up by key through FindResource, which searches this view's ancestors before the
 * application resources.
 */
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    using Xamarin.Forms;

    /// <summary> その他メニューのページセグメントビュー </summary>
    public partial class MorePageSegmentView : ContentView
    {
        /// <summary> グループヘッダーのテンプレートを作成します </summary>
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs for each header the template creates, so resources are resolved at
            // that time, starting from this view rather than from the header.
            return new DataTemplate(() =>
            {
                var separator = new BoxView
                {
                    Margin = new Thickness(16, 0, 16, 16),
                    Style = (Style)FindResource("Separator"),
                };

                var headerLabel = new Label
                {
                    Margin = new Thickness(16, 0, 16, 16),
                    FontSize = 10,
                    Style = (Style)FindResource("LabelMain"),
                };
                headerLabel.SetBinding(Label.TextProperty,
                                       new Binding("Key",
                                                   converter: (IValueConverter)FindResource("SettingsMenuTranslateConverter")));
                // Unboxing to Color requires "Gray" to resolve, because the cast throws on null.
                headerLabel.TextColor = (Color)FindResource("Gray");

                var layout = new StackLayout();
                layout.Children.Add(separator);
                layout.Children.Add(headerLabel);
                return layout;
            });
        }

        /// <summary> 親要素とアプリケーションのリソースからキーに対応する値を探します </summary>
        private object FindResource(string key)
        {
            Element element = this;
            while (element != null)
            {
                // The nearest ancestor that defines the key wins, so local resources override
                // outer ones.
                if (element is VisualElement visual
                    && visual.Resources != null
                    && visual.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }

                element = element.Parent;
            }

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out var appValue))
            {
                return appValue;
            }

            // Callers that cast the result to a reference type receive null.
            return null;
        }
    }
}
