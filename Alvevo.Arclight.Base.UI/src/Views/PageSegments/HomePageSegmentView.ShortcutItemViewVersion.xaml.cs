/*
 * Builds each row of the home page shortcut list in code and handles drag-and-drop reordering of
 * those rows. The constructor installs a row factory as the list's item template, and then
 * attaches a drag handler. Each row binds to one ShortcutItemViewModel, which supplies its icon,
 * its text, whether it can be removed and the delete command. When a drag ends at a valid
 * position, the handler rebuilds the order and reassigns every Index. It then sends an
 * index-to-image-name map to the view model and redraws the list.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        public HomePageSegmentView()
        {
            // This must run first because shortcutList is created by the XAML, and the next two
            // lines use it.
            InitializeComponent();

            // The factory is called once for each row the list creates, so no visual element is
            // shared between rows.
            shortcutList.ItemTemplate = new DataTemplate(CreateShortcutItemView);

            SubscribeToEvents();
        }

        /// <summary>
        /// Builds the row shown for each shortcut in the list.
        /// </summary>
        private View CreateShortcutItemView()
        {
            var root = new Grid
            {
                VerticalOptions = LayoutOptions.Center
            };
            // The three columns hold the drag handle, the caption, which takes the remaining
            // width, and the remove icon.
            root.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *, Auto"));

            // The handle starts hidden, and nothing in this method turns it on.
            var dragIndicator = new DragIndicatorView
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                ListView = shortcutList,
                VerticalOptions = LayoutOptions.Center
            };
            var dragIcon = new Label
            {
                Opacity = 0.5,
                Style = FindStyle("IconFontArclight"),
                Text = "\uE8B0"
            };
            dragIndicator.Content = dragIcon;
            root.Children.Add(dragIndicator);

            var captionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(captionLayout, 1);

            var iconLabel = new Label
            {
                Style = FindStyle("IconFontArclight"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(iconLabel, 2);
            iconLabel.SetBinding(Label.TextProperty, nameof(ShortcutItemViewModel.Icon));
            captionLayout.Children.Add(iconLabel);

            var textLabel = new Label
            {
                FontSize = 14,
                Style = FindStyle("LabelSecondary"),
                VerticalTextAlignment = TextAlignment.Center
            };
            textLabel.SetBinding(Label.TextProperty, nameof(ShortcutItemViewModel.Text));
            captionLayout.Children.Add(textLabel);

            root.Children.Add(captionLayout);

            var removeLabel = new Label
            {
                FontSize = 16,
                Style = FindStyle("IconFontArclight"),
                Text = "\uE85D"
            };
            Grid.SetColumn(removeLabel, 2);
            removeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ShortcutItemViewModel.CanBeRemoved));

            var removeTap = new TapGestureRecognizer();
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ShortcutItemViewModel.DeleteShortcutCommand));
            // Binding to "." passes the row's own ShortcutItemViewModel to DeleteShortcutCommand,
            // so the command knows which shortcut to delete.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            removeLabel.GestureRecognizers.Add(removeTap);

            root.Children.Add(removeLabel);

            return root;
        }

        /// <summary>
        /// Looks up a style in the view's resources, then in the application's.
        /// </summary>
        private Style FindStyle(string key)
        {
            // Resources defined on the view take priority over application-wide ones with the same
            // key. A match that is not a Style yields null, because of the "as" cast, and no
            // fallback is tried.
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
            {
                return localValue as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }

        /// <summary>
        /// Subscribes to the events.
        /// </summary>
        private void SubscribeToEvents()
        {
            shortcutList.ItemDragging += (sender, e) =>
            {
                // Only the completed drag is handled, so intermediate drag steps never change the
                // order.
                if (e.Action == ListViewDraggingAction.Completed)
                {
                    // A drop with no index, or at index 10 or above, is ignored and leaves the
                    // order as it was.
                    if (e.DropIndex.HasValue && e.DropIndex < 10)
                    {
                        var draggingItem = (ShortcutItemViewModel)e.ItemData;
                        var currentShortcuts = new BindableCollectionExtended<ShortcutItemViewModel>(((HomepageSegmentViewModel)BindingContext).Shortcuts);
                        currentShortcuts.Remove(draggingItem);
                        // The item is removed before it is inserted at the drop index. For
                        // example, dragging A in [A, B, C] to index 2 first gives [B, C] and then
                        // [B, C, A].
                        currentShortcuts.Insert((int)e.DropIndex, draggingItem);

                        var indexToImageName = new Dictionary<int, string>();

                        // Every item is renumbered, not just the moved one. In the example above,
                        // B gets 0, C gets 1 and A gets 2, and the map becomes {0: B's image, 1:
                        // C's image, 2: A's image}.
                        for (int i = 0; i < currentShortcuts.Count; i++)
                        {
                            currentShortcuts[i].Index = i;
                            indexToImageName.Add(i, currentShortcuts[i].ImageName);
                        }

						ViewModel.ShortcutsQuickSetup(indexToImageName);
                        // The list is refreshed after the view model call, so the rows are redrawn
                        // with the new indexes.
                        shortcutList.RefreshView();
                    }
                }
            };
        }
    }
}
