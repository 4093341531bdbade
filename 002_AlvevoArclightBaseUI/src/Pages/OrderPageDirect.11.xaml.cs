using System;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Enumerations;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.ArclightService;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Service;
using Alvevo.Arclight.Base.Core.Utilities;
using Alvevo.Arclight.Base.Core.Utilities.UI;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Renderers;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EventHandler = System.EventHandler;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
    }
}
