/*
 * Supplies the order page's template for note items: each item gets a new note view whose
 * attachment command comes from the enclosing order view model, with expansion switched off.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Templates;
using Syncfusion.Data;
using Xamarin.Forms.Xaml;
using Syncfusion.Data.Extensions;
using Alvevo.Arclight.Base.Core;
using Xamarin.Forms;
using System.Reactive.Linq;
using MvvmCross;
using FFImageLoading.Forms;
using Refit;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms.Shapes;
using Path = Xamarin.Forms.Shapes.Path;
using Xamarin.CommunityToolkit.Converters;
using ImageSource = Xamarin.Forms.ImageSource;
using FFImageLoading.Svg.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {

        #region Order Note Item Template  
        /// <summary>
        /// The expression-bodied getter builds a new DataTemplate on every read, so two reads never
        /// return the same template object.
        /// </summary>
        public DataTemplate OrderNotesItemTemplate => new DataTemplate(() =>
        {
            var orderNotesItemTemplate = new OrderNoteItemView
            {
                StyleId = "OrderNoteTemplate"
            };
            // FindAncestorBindingContext walks up the visual tree to the nearest
            // OrderViewModelDirect context, so the command comes from the page rather than the
            // item's own binding context.
            orderNotesItemTemplate.SetBinding(OrderNoteItemView.AttachmentCommandProperty, new Binding("ViewAttachmentCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderViewModelDirect))));
            orderNotesItemTemplate.SetValue(OrderNoteItemView.IsExpandableProperty, false);

            return orderNotesItemTemplate;
        });
        #endregion
    }
}
