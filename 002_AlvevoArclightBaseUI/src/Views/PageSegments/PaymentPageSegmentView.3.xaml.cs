using Alvevo.Arclight.Base.Core.Models.Card;
using Alvevo.Arclight.Base.Core.ViewModels.PageSegments;
using Alvevo.Arclight.Base.UI.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Syncfusion.XForms.ComboBox;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPageSegmentView : BaseSimpleContentView
    {
    }
}
