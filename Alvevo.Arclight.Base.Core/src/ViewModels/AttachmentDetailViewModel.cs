/*
 * Accepts a WpPost initial parameter through BaseViewModel<WpPost> but exposes only a localized
 * Title. Initialize completes immediately without loading anything.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class AttachmentDetailViewModel : BaseViewModel<WpPost>
    {
        public AttachmentDetailViewModel()
        {
        }

        public override string Title => AppResource.AttachmentDetails;

        public override Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
