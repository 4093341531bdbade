/*
 * Code-behind for a survey page where the user picks one milk brand from fifteen Syncfusion radio
 * buttons. The constructor builds the XAML controls, puts them all in one shared radio group, then
 * maps each button's Id to a localized brand name. When a button becomes checked, the state-change
 * handler unticks every other button, writes the mapped name to the view model, enables submission
 * and asks the view model to refresh.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SurveyPage : BaseContentPage<SurveyViewModel>
    {
        public SurveyPage()
        {
            try
            {
                InitializeComponent();
                Initialize();
                // Must run after InitializeComponent, because GetMilks reads the Id of each
                // generated control.
                Milks = GetMilks();
            }
            catch (Exception e)
            {
                // Construction errors are only printed for debugging, so the page is still
                // created.
                PrintingService.PrintDebugInfo(e);
            }
        }

        private void Initialize()
        {
            // Giving every button the same key object joins them into one mutually exclusive
            // group.
            SfRadioGroupKey key = new SfRadioGroupKey();
            rdAnmumEssentialEssentialGold.GroupKey = key;
            rdAnmumMaternaLacta.GroupKey = key;
            rdDugro.GroupKey = key;
            rdDutchLady.GroupKey = key;
            rdEnfagrow.GroupKey = key;
            rdEnfamama.GroupKey = key;
            rdFrisoGold.GroupKey = key;
            rdMorinagaChilKid.GroupKey = key;
            rdOtherMilk.GroupKey = key;
            rdPromama.GroupKey = key;
            rdS26ProgressGoldProgress.GroupKey = key;
            rdS26PromiseGoldPromise.GroupKey = key;
            rdSimilacGainPlusGainKid.GroupKey = key;
            rdSimilacIntelliPro.GroupKey = key;
            rdSimilacMum.GroupKey = key;
        }

        /// <summary>
        /// Key is a button's Id and value is the localized brand text that ends up in the view
        /// model.
        /// </summary>
        private Dictionary<Guid, string> Milks { get; }

        private Dictionary<Guid, string> GetMilks()
        {
            return new Dictionary<Guid, string>()
            {
                {rdAnmumEssentialEssentialGold.Id, AppResource.AnmumEssentialEssentialGold},
                {rdAnmumMaternaLacta.Id, AppResource.AnmumMaternaLacta},
                {rdDugro.Id, AppResource.Dugro},
                {rdDutchLady.Id, AppResource.DutchLady},
                {rdEnfagrow.Id, AppResource.Enfagrow},
                {rdEnfamama.Id, AppResource.Enfamama},
                {rdFrisoGold.Id, AppResource.FrisoGold},
                {rdMorinagaChilKid.Id, AppResource.MorinagaChilKid},
                {rdOtherMilk.Id, AppResource.OtherMilk},
                {rdPromama.Id, AppResource.Promama},
                {rdS26ProgressGoldProgress.Id, AppResource.S26ProgressGoldProgress},
                {rdS26PromiseGoldPromise.Id, AppResource.S26PromiseGoldPromise},
                {rdSimilacGainPlusGainKid.Id, AppResource.SimilacGainPlusGainKid},
                {rdSimilacIntelliPro.Id, AppResource.SimilacIntelliPro},
                {rdSimilacMum.Id, AppResource.SimilacMum},
            };
        }

        /// <summary>
        /// Any failure here, including a sender that is not an SfRadioButton, is passed to the view
        /// model's exception handler with the flag true.
        /// </summary>
        private void radioButtons_StateChanged(object sender, StateChangedEventArgs e)
        {
            try
            {
                SfRadioButton radioButton = (SfRadioButton) sender;
                PrepareSubmission(radioButton, e);
            }
            catch (Exception ex)
            {
                ViewModel.HandleException(ex, true);
            }
        }

        private void PrepareSubmission(SfRadioButton source, StateChangedEventArgs e)
        {
            // Unticking a button also raises this event, so only a change to checked goes on;
            // those events return here, which keeps the unticking below from recursing.
            if (e.IsChecked != true) return;
            Guid guid = source.Id;
            // Buttons that are not in the map are ignored.
            if (!Milks.ContainsKey(guid)) return;

            // Each button's IsChecked is set explicitly, so only the source stays ticked even
            // without relying on the group key.
            UntickRadioButtonOtherThanticked(rdAnmumEssentialEssentialGold, source);
            UntickRadioButtonOtherThanticked(rdAnmumMaternaLacta, source);
            UntickRadioButtonOtherThanticked(rdDugro, source);
            UntickRadioButtonOtherThanticked(rdDutchLady, source);
            UntickRadioButtonOtherThanticked(rdEnfagrow, source);
            UntickRadioButtonOtherThanticked(rdEnfamama, source);
            UntickRadioButtonOtherThanticked(rdFrisoGold, source);
            UntickRadioButtonOtherThanticked(rdMorinagaChilKid, source);
            UntickRadioButtonOtherThanticked(rdOtherMilk, source);
            UntickRadioButtonOtherThanticked(rdPromama, source);
            UntickRadioButtonOtherThanticked(rdS26ProgressGoldProgress, source);
            UntickRadioButtonOtherThanticked(rdS26PromiseGoldPromise, source);
            UntickRadioButtonOtherThanticked(rdSimilacGainPlusGainKid, source);
            UntickRadioButtonOtherThanticked(rdSimilacIntelliPro, source);
            UntickRadioButtonOtherThanticked(rdSimilacMum, source);

            // For example, ticking rdDugro stores AppResource.Dugro as the chosen brand.
            ViewModel.NorrovosMilkBrand = Milks[guid];
            ViewModel.CanSubmit = true;
            ViewModel.UpdateUi();
        }
        
        private static void UntickRadioButtonOtherThanticked(SfRadioButton control, SfRadioButton source)
        {
            // True only for the button whose Id matches the source, false for all others.
            control.IsChecked = control.Id == source.Id;
        }

        protected override void OnViewModelSet()
        {
            // Adds nothing beyond the base behaviour.
            base.OnViewModelSet();
        }
    }
}
