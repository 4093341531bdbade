/*
 * Sets up a page listing composite component requirements under a header. The constructor shows
 * the given list in the list view, keeps the request type and the completion and read-only flags
 * in fields, and sets the header text. A static factory builds an item template that shows, for
 * each requirement, an editable eligibility row above a disabled copy bound to the same
 * properties.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Interfaces;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.SharedLibrary.EnumUtilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AbnormalResult = Alvevo.SharedLibrary.EnumUtilities.AbnormalResult;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SelectCompositeComponentsPage : BaseContentPage<SelectCompositeComponentsViewModel>
    {
        public SelectCompositeComponentsPage(string header, List<CompositeComponentRequirement> components, RequestType requestType, bool isToBeCompleted, bool isReadOnly)
        {
            // Must run first: lstComponents and lbl_Header are created by the XAML load, so
            // touching them earlier would hit null references.
            InitializeComponent();
            // The list object itself becomes the source, so the rows show the caller's own
            // requirement instances rather than copies.
            lstComponents.ItemsSource = components;
            _requestType = requestType;
            _isToBeCompleted = isToBeCompleted;
            _isReadOnly = isReadOnly;
            lbl_Header.Text = header;
        }

        private static DataTemplate CreateComponentTemplate()
        {
            return new DataTemplate(() =>
            {
                var chkEligible = new CheckBox();
                // Two-way mode makes ticking the box write IsEligible straight back onto the bound
                // requirement object.
                chkEligible.SetBinding(CheckBox.IsCheckedProperty, nameof(CompositeComponentRequirement.IsEligible), BindingMode.TwoWay);

                var lblRequirement = new Label();
                lblRequirement.SetBinding(Label.TextProperty, nameof(CompositeComponentRequirement.Requirement));

                // Disabled, so this box only mirrors IsEligible and the user cannot toggle it.
                var readOnlyEligible = new CheckBox { IsEnabled = false };
                readOnlyEligible.SetBinding(CheckBox.IsCheckedProperty, nameof(CompositeComponentRequirement.IsEligible));

                var readOnlyRequirement = new Label();
                readOnlyRequirement.SetBinding(Label.TextProperty, nameof(CompositeComponentRequirement.Requirement));

                // Every item gets both rows, the editable one first, stacked vertically by the
                // outer layout's default orientation.
                return new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            // Horizontal keeps each checkbox beside its requirement text.
                            Orientation = StackOrientation.Horizontal,
                            Children = { chkEligible, lblRequirement }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { readOnlyEligible, readOnlyRequirement }
                        }
                    }
                };
            });
        }
    }
}
