/*
 * Extends IPage with a visibility flag and a command for a support WhatsApp button.
 */
using Xamarin.Forms;

public interface IGuessPage : IPage
{
	bool IsSupportWhatsAppButtonVisible { get; }
    Command ClickSupportWhatsappCommand { get; }
}
