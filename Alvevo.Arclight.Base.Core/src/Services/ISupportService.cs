/*
 * Opens support chat over Telegram or WhatsApp, with a WhatsApp variant for login problems.
 */
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISupportService
    {
        Task LaunchTelegramSupportAsync();
        Task LaunchWhatsappSupportAsync();
        Task LaunchWhatsappSupportForLoginProblemAsync(IGuessPage guessPage);
    }
}
