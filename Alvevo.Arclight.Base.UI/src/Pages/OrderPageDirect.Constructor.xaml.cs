/*
 * Declares the direct order page, typed to OrderViewModelDirect through its generic base class and
 * shown by MvvmCross inside a navigation page, with a constructor that only loads its XAML layout.
 */
using System.Reactive;
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.RESX;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.SharedLibrary.Models;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.SharedLibrary.Services;
using MvvmCross.Commands;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ButtonView;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using ContentPage = Xamarin.Forms.ContentPage;
using SelectionChangedEventArgs = Syncfusion.XForms.ComboBox.SelectionChangedEventArgs;
 
namespace Alvevo.Arclight.Base.UI.Pages
{
  [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        public OrderPageDirect()
        {
            // Builds the controls declared in this page's XAML and sets its named element fields,
            // so any code using those elements must run after this call.
            InitializeComponent();
        }
      
    }
}
