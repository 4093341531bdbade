/*
 * Builds, in code, the row template for a list of loan items, with each row bound to a
 * MangoCreditLoanItemViewModel through its BindingContext. Each row shows a selection checkbox,
 * the document number and the due date. The IsOverdue flag controls a red side strip and an
 * "Overdue" label, and it drives data triggers that turn the text red and tint the row.
 * CreateOverdueTrigger builds each of those triggers.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using ReactiveUI;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MangoCreditPageSegmentView : ContentView
    {
        private static DataTemplate CreateLoanItemTemplate()
        {
            // The factory lambda runs once for each row it builds, so every row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var selectedCheckBox = new CheckBox
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // TwoWay so that ticking the box writes back to IsSelected, not just reflects it.
                selectedCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(MangoCreditLoanItemViewModel.IsSelected), BindingMode.TwoWay));

                var documentNumberLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold
                };
                documentNumberLabel.SetBinding(Label.TextProperty, new Binding(nameof(MangoCreditLoanItemViewModel.DocumentNumber)));
                // While IsOverdue is true the text turns red; when it goes false the trigger's
                // setter is undone and the label's own colour returns.
                documentNumberLabel.Triggers.Add(CreateOverdueTrigger(typeof(Label), Label.TextColorProperty, Color.Red));

                var overdueLabel = new Label
                {
                    Text = "Overdue",
                    TextColor = Color.Red,
                    FontSize = 12
                };
                overdueLabel.SetBinding(IsVisibleProperty, new Binding(nameof(MangoCreditLoanItemViewModel.IsOverdue)));

                var overdueIndicator = new BoxView
                {
                    Color = Color.Red,
                    WidthRequest = 4
                };
                overdueIndicator.SetBinding(IsVisibleProperty, new Binding(nameof(MangoCreditLoanItemViewModel.IsOverdue)));

                var dueDateLabel = new Label
                {
                    FontSize = 12
                };
                // Renders the date with the day, then month, then four-digit year.
                dueDateLabel.SetBinding(Label.TextProperty, new Binding(nameof(MangoCreditLoanItemViewModel.DueDate), stringFormat: "{0:dd/MM/yyyy}"));
                dueDateLabel.Triggers.Add(CreateOverdueTrigger(typeof(Label), Label.TextColorProperty, Color.Red));

                var container = new Grid
                {
                    Padding = new Thickness(8),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // An alpha of 20 out of 255 gives a faint red tint of about 8% opacity, not a
                // solid fill.
                container.Triggers.Add(CreateOverdueTrigger(typeof(Grid), BackgroundColorProperty, Color.FromRgba(255, 0, 0, 20)));

                var detailsLayout = new StackLayout
                {
                    Spacing = 2,
                    Children = { documentNumberLabel, dueDateLabel, overdueLabel }
                };

                // The strip sits in an Auto column, so that column collapses when the strip is
                // hidden. The details take the remaining Star width.
                container.Children.Add(overdueIndicator, 0, 0);
                container.Children.Add(selectedCheckBox, 1, 0);
                container.Children.Add(detailsLayout, 2, 0);

                return container;
            });
        }

        /// <summary>
        /// The targetType must match the element the trigger is added to, so callers pass
        /// typeof(Label) or typeof(Grid).
        /// </summary>
        private static DataTrigger CreateOverdueTrigger(Type targetType, BindableProperty property, Color color)
        {
            return new DataTrigger(targetType)
            {
                Binding = new Binding(nameof(MangoCreditLoanItemViewModel.IsOverdue)),
                Value = true,
                Setters = { new Setter { Property = property, Value = color } }
            };
        }
    }
}
