/*
 * Page code tied to SignatureViewModel: the sign button saves the signature pad and passes its
 * image source to the view model, while the reset button clears the pad.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using System;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SignaturePage : Alvevo.Arclight.Base.UI.Pages.BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.SignatureViewModel> {
        public bool HasSignature { get; set; }

        public SignaturePage() {
            this.InitializeComponent();
        }

        void Sign_Clicked(object sender, EventArgs e)
        {
            signaturePad.Save();
            
            // The image source is read only after Save has been called on the pad.
            ViewModel.SaveSignatureAsync(signaturePad.ImageSource); 
        }

        void Reset_Clicked(object sender, EventArgs e)
        {
            signaturePad.Clear();
        }
    }
}
