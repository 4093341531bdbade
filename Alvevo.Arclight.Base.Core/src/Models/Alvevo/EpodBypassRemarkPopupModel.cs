/*
 * Backing model for a popup that collects a bypass remark and hands it to the parent view model,
 * which also controls whether the prompt is visible.
 */
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class EpodBypassRemarkPopupModel
    {
        public string Remark { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public EpodDeliveryFlowViewModel ParentContext { get; internal set; }

        public string Cancel => AppResource.Cancel;

        public string Accept => AppResource.Confirm;

        /// <summary>
        /// The remark is copied to the parent before the parent's confirm command runs, so that
        /// command sees it; ParentContext must be set first, or either command throws.
        /// </summary>
        public ICommand ConfirmPopupCommand =>
            new Command(
                execute: () =>
                {
                    ParentContext.BypassingRemark = Remark;
                    ParentContext.IsPromptVisible = false;
                    ParentContext.ConfirmCommand.Execute(null);
                });
        public ICommand DismissPopupCommand =>
            new Command(
                execute: () =>
                {
                    ParentContext.IsPromptVisible = false;
                });
    }
}
