/*
 * Builds, in code, the visual tree for one menu row: a root grid with a single auto-height row, an
 * inner grid, and a horizontal stack holding an icon label bound to FontIcon and a text label
 * bound to Text. Each label's style comes from FindStyle, which searches resource dictionaries
 * from nearest to farthest. The search covers the new containers, then the ancestors held in
 * parentValues, then the application, so a closer dictionary overrides a farther one.
 */
using System.Collections.Generic;

using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class MorePageSegmentView : ContentView
    {
        private sealed partial class SettingMenuItemTemplateLoader
        {
            /// <summary>
            /// Optional ancestor chain searched after the new elements; null skips that step, and
            /// entries that are not VisualElements are ignored.
            /// </summary>
            internal object[] parentValues;
            internal object LoadDataTemplate()
            {
                var rootGrid = new Grid();
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var itemGrid = new Grid();

                var stackLayout = new StackLayout
                {
                    Margin = new Thickness(8.0, 0.0, 8.0, 16.0),
                    Orientation = StackOrientation.Horizontal
                };

                var iconLabel = new Label
                {
                    Opacity = 0.8,
                    Style = FindStyle("IconFontArclight", iconLabel: true, stackLayout, itemGrid, rootGrid)
                };
                iconLabel.SetBinding(Label.TextProperty, nameof(SettingMenuItemViewModel.FontIcon));
                // A fixed width puts the text label at the same offset in every row, whatever the
                // glyph's own width.
                iconLabel.WidthRequest = 35.0;
                stackLayout.Children.Add(iconLabel);

                var textLabel = new Label
                {
                    Style = FindStyle("LabelSecondary", iconLabel: false, stackLayout, itemGrid, rootGrid)
                };
                textLabel.SetBinding(Label.TextProperty, nameof(SettingMenuItemViewModel.Text));
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                stackLayout.Children.Add(textLabel);

                itemGrid.Children.Add(stackLayout);
                rootGrid.Children.Add(itemGrid);
                return rootGrid;
            }

            /// <summary>
            /// Returns the first match in search order. A value under the key that is not a Style
            /// makes the cast throw InvalidCastException.
            /// </summary>
            private Style FindStyle(string key, bool iconLabel, params VisualElement[] elements)
            {
                foreach (VisualElement element in elements)
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return (Style)value;
                }

                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return (Style)value;
                    }
                }

                // Application resources are the last fallback and are skipped when there is no
                // current application.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return (Style)appValue;

                // Reached only when no dictionary at any level holds the key.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
