/*
 * A selectable unit-of-measure row inside an edit-sales-return cart item, holding an option label
 * and a checked flag. Selecting a row does not change this object itself: the command hands the
 * chosen row to the owning cart item's SelectUom, which does the actual selection. The parent
 * reference is therefore required before the command is run.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.EditSalesReturnItemViewModels
{
    public class EditSalesReturnUomItemViewModel : BaseItemViewModel
    {
        private EditSalesReturnCartItemViewModel _parent;
        private string _productSelectedAttributeOption;
        private bool _isChecked;

        public EditSalesReturnCartItemViewModel Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;

                // The command is rebuilt on every read and calls through Parent, so raising it
                // here makes bindings pick up a command tied to the new parent.
                RaisePropertyChanged(() => SelectUomCommand);
                RaisePropertyChanged(() => Parent);
            }
        }

        public string ProductSelectedAttributeOption
        {
            get => _productSelectedAttributeOption;
            set
            {
                if (string.Equals(_productSelectedAttributeOption, value))
                {
                    return;
                }
                _productSelectedAttributeOption = value;
                RaisePropertyChanged(() => ProductSelectedAttributeOption);
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public ICommand SelectUomCommand
        {
            get
            {
                // A new Command is created on each read, and the row to select comes from the
                // command parameter, not from this instance, so the binding must pass the row in.
                return new Command<EditSalesReturnUomItemViewModel>((uom) =>
                {
                    SelectUom(uom);
                });
            }
        }

        /// <summary>
        /// Assignments go through the setters, so change notifications fire during construction;
        /// isChecked defaults to false when omitted.
        /// </summary>
        public EditSalesReturnUomItemViewModel(EditSalesReturnCartItemViewModel parent, string productSelectedAttributeOption, bool isChecked = false)
        {
            Parent = parent;
            ProductSelectedAttributeOption = productSelectedAttributeOption;
            IsChecked = isChecked;
        }

        public void SelectUom(EditSalesReturnUomItemViewModel selectedUom)
        {
            // All selection logic lives in the parent cart item; with no Parent set this throws
            // NullReferenceException.
            Parent.SelectUom(selectedUom);
        }
    }
}
