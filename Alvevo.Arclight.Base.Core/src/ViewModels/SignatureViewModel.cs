/*
 * Signature capture page that takes a bool parameter and, through SaveSignatureAsync, closes with
 * the image passed in as its result.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class SignatureViewModel : BaseViewModel<bool, ImageSource>
	{
		public override string Title => AppResource.Signature;

		private ImageSource _signatureImage;

		public ImageSource SignatureImage
		{
			get => _signatureImage;
			set
			{
				if (object.Equals(_signatureImage, value))
				{
					return;
				}

				_signatureImage = value;
				RaisePropertyChanged(nameof(SignatureImage));
			}
		}

		public async Task SaveSignatureAsync(ImageSource image)
		{
			// Returns the image passed in, not SignatureImage, so the caller must supply the
			// captured image.
			await Navigation.Close(this, image);
		}
	}
}
