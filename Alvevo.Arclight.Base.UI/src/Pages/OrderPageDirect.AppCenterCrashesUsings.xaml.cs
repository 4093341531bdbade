using System;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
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
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
    }
}
