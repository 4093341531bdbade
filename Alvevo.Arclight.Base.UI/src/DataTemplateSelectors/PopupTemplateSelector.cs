/*
 * Chooses the popup layout for a PopupModel from its PopupTemplate enum value, using the templates
 * assigned to the three properties.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class PopupTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GeneralPopupTemplate { get; set; }

        public DataTemplate AlertPopupTemplate { get; set; }

        public DataTemplate SyncDataTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a PopupModel, or the cast throws.
            PopupModel popupModel = (PopupModel)item;
            switch(popupModel.PopupTemplate)
            {
                case PopupTemplate.SyncData:
                    return SyncDataTemplate;

                case PopupTemplate.General:
                    return GeneralPopupTemplate;

                case PopupTemplate.Alert:
                    return AlertPopupTemplate;

                // Any enum value not matched above falls back to the sync-data layout.
                default:
                return SyncDataTemplate;
            }   
        }
    }
}
