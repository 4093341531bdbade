/*
 * Defines the code-behind for a page bound to a StampProgramViewModel, which loads its compiled
 * XAML layout when constructed. It also has a static helper that builds a template for milestone
 * items: a number label above a date label, both bound to the item, placed in the grid column the
 * item specifies, with taps running the item's popup command.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.SfProgressBar.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages/StampProgramPage.xaml")]
    public partial class StampProgramPage : BaseContentPage<StampProgramViewModel>
    {
        public StampProgramPage()
        {
            // Loads the compiled XAML named in the XamlFilePath attribute; elements declared there
            // exist only after this runs.
            InitializeComponent();
        }

        private static DataTemplate CreateMilestoneTemplate()
        {
            // The factory runs once per rendered item, so every milestone gets its own labels and
            // tap recognizer, and bindings resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var numberLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                numberLabel.SetBinding(Label.TextProperty, nameof(MilestoneItem.NumberText));

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MilestoneItem.ShowStampProgramPopupCommand));

                var dateLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                // The date label is hidden while IsDateVisible is false, leaving only the number
                // visible.
                dateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(MilestoneItem.IsDateVisible));
                dateLabel.SetBinding(Label.TextProperty, nameof(MilestoneItem.UpdatedDateText));

                var milestoneLayout = new StackLayout
                {
                    Children = { numberLabel, dateLabel }
                };
                // Places the whole stack in the column given by the item's Column value when it
                // sits inside a Grid.
                milestoneLayout.SetBinding(Grid.ColumnProperty, nameof(MilestoneItem.Column));
                // The recognizer is attached to the stack rather than to one label, so a tap on
                // either label runs the command.
                milestoneLayout.GestureRecognizers.Add(tapGesture);

                return milestoneLayout;
            });
        }
    }
}
