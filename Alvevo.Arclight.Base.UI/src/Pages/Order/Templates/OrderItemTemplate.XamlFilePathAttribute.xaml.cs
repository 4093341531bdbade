using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates
{
#pragma warning disable XLS0703 // An element with x:DataType applied but without having this value set might lead to invalid code generation or unintended behaviors of converters that depend on the value of x:DataType.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages/Order/Templates/OrderItemTemplate.xaml")]
    public partial class OrderItemTemplate : ContentView
    {
    }    
}
