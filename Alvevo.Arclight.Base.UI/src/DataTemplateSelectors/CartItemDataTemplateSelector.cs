/*
 * Chooses between two cart row templates. Items that are an OrderPromptingCartItemViewModel, or
 * derive from it, get the prompting template, and every other item, null included, gets the plain
 * cart item template.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class CartItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CartItemTemplate { get; set; }
        public DataTemplate OrderPromptingCartItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is OrderPromptingCartItemViewModel)
            {
                return OrderPromptingCartItemTemplate;
            }

            return CartItemTemplate;
        }
    }
}
