#region [ NameSpaces ]

using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services.Interface;
using Alvevo.Arclight.Base.Core.Services.Notifications;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Globalization;
using Alvevo.SharedLibrary.Enums;
using Humanizer;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Syncfusion.Data.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion [ NameSpaces ]

namespace Alvevo.Arclight.Base.UI.Pages
{
    #region [ OrderPage ]

    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {

    }

    #endregion [ OrderPage ]
}
