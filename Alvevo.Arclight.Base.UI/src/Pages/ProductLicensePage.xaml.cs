/*
 * Shows the product-license page for a ProductLicenseViewModel and fills its multi-select combo
 * box text. When the drop-down closes, the names of the checked product groups are joined and
 * written into the box.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages;
using J2N.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductLicensePage : BaseContentPage<ProductLicenseViewModel>
    {
        public ProductLicensePage()
        {
            InitializeComponent();
        }

        private void SfComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
        }

        private void SfComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var item = sender as Syncfusion.XForms.ComboBox.SfComboBox;
            // Any other data source type makes this cast null, leaving the text unchanged.
            var count = item.DataSource as ObservableCollection<ProductGroupItemViewModel>;

            if (count != null)
            {
                var items = new List<string>();
                foreach (var item1 in count)
                {
                    // Only checked groups are taken, in data-source order; checked "A" and "C"
                    // with "B" unchecked give "A, C".
                    if (item1.IsChecked)
                    {
                        items.Add(item1.ProductGroupName);
                    }
                }

                if (!items.IsNullOrEmpty())
                {
                    var vals = items.ToArray();
                    var joinText = String.Join(", ", vals);
                    item.Text = joinText;
                }
                else
                {
                    // With nothing checked, the text is cleared so earlier names don't linger.
                    item.Text = string.Empty;
                }
            }
        }
    }
}
