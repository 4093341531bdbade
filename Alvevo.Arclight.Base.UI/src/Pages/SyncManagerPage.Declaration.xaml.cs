using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages;

public partial class SyncManagerPage : BaseContentPage<SyncManagerViewModel>
{
}
