/*
 * Builds the item template for the home page's shortcut tiles. Each tile is a two-row grid with a
 * bordered icon above a title, both bound to the item, while a tap is bound to a command found on
 * the surrounding NewHomeViewModel. Styles come from FindStyle, which checks this view's resources
 * before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Border;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services.TemplateSelector;
using Alvevo.Arclight.Base.Core.ViewModels;


namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewHomePageSegmentView : BaseSimpleContentView
    {
        #region ACCESSORS

        /// <summary>
        /// Access this view's backing ViewModel strongly (static typed)
        /// </summary>
        protected new NewHomeViewModel ViewModel => (NewHomeViewModel)base.ViewModel;

        #endregion END ACCESSORS

        #region TEMPLATES

        /// <summary>
        /// Template for a single shortcut tile: an icon in a border above its title.
        /// </summary>
        private DataTemplate CreateShortcutItemTemplate()
        {
            // The factory runs once per rendered item, so each tile gets its own grid, labels and
            // gesture recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(12, 0, 12, 12),
                    RowSpacing = 0
                };
                // The basis is relative, at 24% of the parent's main axis, so a wrapping
                // FlexLayout fits four tiles per line (4 × 0.24 = 0.96).
                FlexLayout.SetBasis(grid, new FlexBasis(0.24f, true));
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var tap = new TapGestureRecognizer();
                // The source walks up to the nearest ancestor binding context of type
                // NewHomeViewModel. No CommandParameter is set, so every tile fires the same
                // command with a null parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "GotoSettingsCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewHomeViewModel))));
                grid.GestureRecognizers.Add(tap);

                var iconLabel = new Label
                {
                    Style = FindStyle("TaskIcon")
                };
                iconLabel.SetBinding(Label.TextProperty, nameof(ShortcutItemViewModel.FontIcon));

                var iconBorder = new SfBorder
                {
                    Style = FindStyle("TaskIconBorder"),
                    Content = iconLabel
                };
                Grid.SetRow(iconBorder, 0);
                grid.Children.Add(iconBorder);

                var titleLabel = new Label
                {
                    Style = FindStyle("TaskTitle")
                };
                Grid.SetRow(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, nameof(ShortcutItemViewModel.Text));
                grid.Children.Add(titleLabel);

                return grid;
            });
        }

        private Style FindStyle(string key)
        {
            // View-level resources win over application ones. A found key whose value isn't a
            // Style yields null rather than falling through to the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var local))
                return local as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var global))
                return global as Style;

            // A missing key gives a null Style, leaving the control without an explicit style.
            return null;
        }

        #endregion END TEMPLATES
    }
}
