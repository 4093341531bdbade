/*
 * Shows the sign-in page for SignInViewModel, presented inside a navigation page. Each time the
 * binding context changes, it puts three radio buttons into one shared group before running the
 * base handling, and sends any exception to the view model.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]    
    public partial class SignInPage : BaseContentPage<SignInViewModel>
    {
        public SignInPage()
        {
            InitializeComponent();                    
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                // Runs on every binding context change, and each run creates a new group key.
                SetupDummySites();
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                // Errors from the grouping or from the base handler both end up here.
                ViewModel.HandleException(ex, true);
            }
        }

        void SetupDummySites()
        {
            // Buttons that share one SfRadioGroupKey instance act as a single group, so checking
            // one unchecks the other two.
            var radioGroup = new SfRadioGroupKey();
            rdTestOne.GroupKey = radioGroup;
            rdTestTwo.GroupKey = radioGroup;
            rdUat.GroupKey = radioGroup;
        }

        void webViewArticleContent_Navigating(object sender, WebNavigatingEventArgs e)
        {
            
        }

        void radioButtons_StateChanged(object sender, StateChangedEventArgs e)
        {
            
        }
    }
}
