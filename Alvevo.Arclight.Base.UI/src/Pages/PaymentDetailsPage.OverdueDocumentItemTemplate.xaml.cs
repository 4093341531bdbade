/*
 * Defines a shared item template for the payment details page, where each document is shown as a
 * tappable row with overdue styling. The template is built once, when the static
 * DocumentItemTemplate property is initialized. Each row is a ViewCell holding a two-column grid:
 * a red side bar in the first column and a stack of labels in the second. Labels bind by name to
 * DocumentItemViewModel properties. CreateOverdueTrigger supplies the DataTriggers that tint text
 * and backgrounds whenever IsOverdue is true.
 */
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using System;
using ReactiveUI;
using ItemVMs = Alvevo.Arclight.Base.Core.ItemViewModels;
using VMs = Alvevo.Arclight.Base.Core.ViewModels;

#pragma warning disable CS1591
#pragma warning disable RCS1090
#pragma warning disable RCS1216
#pragma warning disable RCS1110 // Declare type inside namespace.

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Represents the payment details page user interface.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class PaymentDetailsPage : BaseContentPage<VMs.PaymentDetailsViewModel>
    {
        /// <summary>
        /// Gets the template used to display a single document of the payment.
        /// </summary>
        public static DataTemplate DocumentItemTemplate { get; } = CreateDocumentItemTemplate();

        /// <summary>
        /// InitializeComponent loads the XAML half of this partial class and must run before any
        /// named XAML element is used.
        /// </summary>
        public PaymentDetailsPage()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateDocumentItemTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every cell gets its own
            // controls, bindings and triggers. All bindings resolve against that cell's
            // BindingContext by property name.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // A tap anywhere on the grid executes the item's SelectCommand. No
                // CommandParameter is set, so the command receives none.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ItemVMs.DocumentItemViewModel.SelectCommand));

                var documentNumberLabel = new Label { FontAttributes = FontAttributes.Bold };
                documentNumberLabel.SetBinding(Label.TextProperty, nameof(ItemVMs.DocumentItemViewModel.DocumentNumber));
                // While IsOverdue is true, the text turns red. When it becomes false, the trigger
                // restores the label's previous color.
                documentNumberLabel.Triggers.Add(CreateOverdueTrigger(typeof(Label), Label.TextColorProperty, Color.Red));

                // A 4-unit-wide red bar marks overdue items. Its visibility follows IsOverdue, so
                // it appears only for those items.
                var overdueIndicator = new BoxView { WidthRequest = 4, Color = Color.Red };
                overdueIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(ItemVMs.DocumentItemViewModel.IsOverdue));

                var overdueLabel = new Label { Text = "Overdue", TextColor = Color.Red, FontSize = 12 };
                overdueLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ItemVMs.DocumentItemViewModel.IsOverdue));

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { documentNumberLabel, overdueLabel }
                };
                // The misty-rose background covers the whole header row, behind both the number
                // and the "Overdue" label.
                header.Triggers.Add(CreateOverdueTrigger(typeof(StackLayout), VisualElement.BackgroundColorProperty, Color.MistyRose));

                var detailDocumentNumberLabel = new Label { FontSize = 12 };
                detailDocumentNumberLabel.SetBinding(Label.TextProperty, nameof(ItemVMs.DocumentItemViewModel.DocumentNumber));
                detailDocumentNumberLabel.Triggers.Add(CreateOverdueTrigger(typeof(Label), Label.TextColorProperty, Color.Red));

                var dueDateLabel = new Label { FontSize = 12 };
                dueDateLabel.SetBinding(Label.TextProperty, nameof(ItemVMs.DocumentItemViewModel.DueDate));

                var externalDocumentNumberLabel = new Label { FontSize = 12 };
                externalDocumentNumberLabel.SetBinding(Label.TextProperty, nameof(ItemVMs.DocumentItemViewModel.ExternalDocumentNumber));
                externalDocumentNumberLabel.Triggers.Add(CreateOverdueTrigger(typeof(Label), Label.TextColorProperty, Color.Red));

                var proformaLabel = new Label { FontSize = 12, FontAttributes = FontAttributes.Italic };
                proformaLabel.SetBinding(Label.TextProperty, nameof(ItemVMs.DocumentItemViewModel.ExternalDocumentNumber));
                proformaLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ItemVMs.DocumentItemViewModel.IsProformaInvoice));

                var settledLabel = new Label { Text = "Settled", FontSize = 12, TextColor = Color.Green };
                // Settled and Outstanding each follow their own view model flag, so which of them
                // appear depends only on those two values.
                settledLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ItemVMs.DocumentItemViewModel.IsNotOutstandinOrPendingApproval));

                var outstandingLabel = new Label { Text = "Outstanding", FontSize = 12, TextColor = Color.Orange };
                outstandingLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ItemVMs.DocumentItemViewModel.IsOutstanding));

                var content = new StackLayout
                {
                    Spacing = 2,
                    Children =
                    {
                        header,
                        detailDocumentNumberLabel,
                        dueDateLabel,
                        externalDocumentNumberLabel,
                        proformaLabel,
                        settledLabel,
                        outstandingLabel
                    }
                };

                // The Auto column sizes to the side bar, and the Star column gives all remaining
                // width to the label stack.
                var grid = new Grid
                {
                    Padding = new Thickness(8),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // The arguments are (view, column, row), so the bar goes in column 0 and the
                // content in column 1, both in row 0.
                grid.Children.Add(overdueIndicator, 0, 0);
                grid.Children.Add(content, 1, 0);
                grid.GestureRecognizers.Add(tapGesture);

                // The grid is wrapped in a ViewCell because list templates must produce a Cell
                // rather than a bare View.
                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Returns a new trigger for each call, because one trigger instance cannot be attached to
        /// several elements. The target type must match the element the trigger is added to, which
        /// is why callers pass typeof(Label) or typeof(StackLayout).
        /// </summary>
        private static DataTrigger CreateOverdueTrigger(Type targetType, BindableProperty property, Color color)
        {
            // Value = true is compared with the bound IsOverdue, so the setter applies only while
            // that flag is true.
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(nameof(ItemVMs.DocumentItemViewModel.IsOverdue)),
                Value = true
            };
            trigger.Setters.Add(new Setter { Property = property, Value = color });
            return trigger;
        }
    }
}
