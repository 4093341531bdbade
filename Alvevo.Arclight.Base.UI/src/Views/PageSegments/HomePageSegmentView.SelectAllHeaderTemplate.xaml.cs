/*
 * Builds a data template for a list header: a grid with a select-all checkbox in an auto-width
 * column and a caption label filling the rest. Both controls bind to IsSelectAllChecked and
 * SelectAllText on the header's binding context, and checkbox state changes are routed to
 * SfCheckBox_StateChanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Newtonsoft.Json;
using Alvevo.Arclight.Base.Core.Interfaces;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Reactive.Disposables;
using ReactiveUI;
using Syncfusion.XForms.Buttons;
using Syncfusion.ListView.XForms.Control;
using ZXing.Net.Mobile.Forms;
using ZXing;
using FFImageLoading.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        private DataTemplate CreateSelectAllHeaderTemplate()
        {
            // The factory lambda runs for every header instance the template creates, so each
            // header gets its own grid, controls and event subscription.
            return new DataTemplate(() =>
            {
                var unselectedListViewGrid = new Xamarin.Forms.Grid
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // Giving each grid its own name scope keeps the registered name unique per header
                // instance rather than shared across them.
                var nameScope = new NameScope();
                NameScope.SetNameScope(unselectedListViewGrid, nameScope);
                ((INameScope)nameScope).RegisterName("unselectedListViewGrid", unselectedListViewGrid);
                // StyleId is only filled in when empty, so a value set earlier is kept.
                if (unselectedListViewGrid.StyleId == null)
                {
                    unselectedListViewGrid.StyleId = "unselectedListViewGrid";
                }
                // The Auto column sizes to the checkbox; the Star column gives the caption all
                // remaining width.
                unselectedListViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                unselectedListViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Two-state only, so the bound value is plain checked or unchecked.
                var selectAllCheckBox = new SfCheckBox
                {
                    IsThreeState = false
                };
                selectAllCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelectAllChecked"));
                selectAllCheckBox.StateChanged += SfCheckBox_StateChanged;
                unselectedListViewGrid.Children.Add(selectAllCheckBox);

                var captionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Xamarin.Forms.Grid.SetColumn(captionLayout, 1);

                // The view's own resources are searched first, then the application's; if neither
                // has the key, labelStyle stays null and the label falls back to default styling.
                object labelStyle;
                if (!Resources.TryGetValue("LabelSecondary", out labelStyle) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("LabelSecondary", out labelStyle);
                }

                var selectAllLabel = new Xamarin.Forms.Label
                {
                    FontSize = 14,
                    Style = labelStyle as Style,
                    VerticalTextAlignment = TextAlignment.Center
                };
                selectAllLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("SelectAllText", BindingMode.OneWay));
                captionLayout.Children.Add(selectAllLabel);
                unselectedListViewGrid.Children.Add(captionLayout);

                return unselectedListViewGrid;
            });
        }
    }
}
