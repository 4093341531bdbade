/*
 * Carries an order and a cart name to the Epod terms screen, plus a flag for going on to the Epod
 * QR code page.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class EpodTermsAndConditionsParameter
    {
        public bool IsNavigatingToEpodQrCodePage { get; set; }
        public WpOrder Order { get; set; }
        public string CartName { get; set; }
    }
}
