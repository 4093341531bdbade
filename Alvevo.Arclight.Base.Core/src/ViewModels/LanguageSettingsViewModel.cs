/*
 * Lists the app's selectable languages and applies the one the user picks. Initialize fills
 * Languages with three items, plus three more in B2B sessions, then marks the item whose culture
 * matches the one saved in Session. Assigning SelectedLanguage runs SetAppLanguage. That method
 * saves the new culture to Session, switches the current and default thread cultures, re-marks the
 * items through SelectCurrentlySelectedLanguage and shows a toast. Initialize sets the backing
 * field rather than the property, so opening the page neither changes the culture nor shows a
 * toast.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class LanguageSettingsViewModel : Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Display names are written in each language's own script, and SetAppLanguage puts the
        /// chosen one into the toast message.
        /// </summary>
        private const string EnglishLanguage = "English";
        private const string MandarinLanguage = "中文(简体)";
        private const string MalayLanguage = "Bahasa Melayu";
        private const string TamilLanguage = "தமிழ்";
        private const string ThaiLanguage = "ภาษาไทย";
        private const string IndonesianLanguage = "Bahasa Indonesia";

        /// <summary>
        /// These culture names are stored in Session.LanguageCulture and passed to CultureInfo, so
        /// each must be a name CultureInfo accepts, or SetAppLanguage throws when that language is
        /// picked.
        /// </summary>
        private const string EnglishCulture = "en-US";
        private const string MandarinCulture = "zh-CN";
        private const string MalayCulture = "ms-MY";
        private const string TamilCulture = "ta-IN";
        private const string ThaiCulture = "th-TH";
        private const string IndonesianCulture = "id-ID";

        private Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel _selectedLanguage;

        public Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel SelectedLanguage { get
        {
            return this._selectedLanguage;
        }
        set
        {
            // Picking the item that is already selected returns here, so the culture is not
            // reapplied and no toast appears.
            if (object.Equals(this._selectedLanguage, value))
                return;
            this._selectedLanguage = value;
            this.RaisePropertyChanged(nameof(SelectedLanguage));
            // Runs after the field is set, so SetAppLanguage reads the new item through the
            // getter.
            this.SetAppLanguage();
        } }

        public override string Title
        {
            get
            {
                return AppResource.Language;
            }
        }

        /// <summary>
        /// Items show their flag in every session except direct B2C ones.
        /// </summary>
        private bool IsShowingFlag
        {
            get
            {
                return !this.IsDirectB2C;
            }
        }

        public override Task Initialize()
        {
            // Read once and shared by all items created below.
            bool showFlag = this.IsShowingFlag;
            Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel languageItemViewModel1 = new Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel(showFlag)
            {
                Language = EnglishLanguage,
                Culture = EnglishCulture,
                SvgIconPath = "resource://Alvevo.Arclight.Base.UI.Resources.Images.Languages.EN.svg"
            };
            this.Languages.Add(languageItemViewModel1);
            Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel languageItemViewModel2 = new Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel(showFlag)
            {
                Language = MandarinLanguage,
                Culture = MandarinCulture,
                SvgIconPath = "resource://Alvevo.Arclight.Base.UI.Resources.Images.Languages.CN.svg"
            };
            this.Languages.Add(languageItemViewModel2);
            Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel languageItemViewModel3 = new Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel(showFlag)
            {
                Language = MalayLanguage,
                Culture = MalayCulture,
                SvgIconPath = "resource://Alvevo.Arclight.Base.UI.Resources.Images.Languages.MY.svg"
            };
            this.Languages.Add(languageItemViewModel3);
            // Tamil, Thai and Indonesian are offered only in B2B sessions, so other sessions get
            // three items.
            if (this.IsB2B)
            {
                Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel languageItemViewModel4 = new Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel(showFlag)
                {
                    Language = TamilLanguage,
                    Culture = TamilCulture,
                    SvgIconPath = "resource://Alvevo.Arclight.Base.UI.Resources.Images.Languages.IN.svg"
                };
                this.Languages.Add(languageItemViewModel4);
                Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel languageItemViewModel5 = new Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel(showFlag)
                {
                    Language = ThaiLanguage,
                    Culture = ThaiCulture,
                    SvgIconPath = "resource://Alvevo.Arclight.Base.UI.Resources.Images.Languages.TH.svg"
                };
                this.Languages.Add(languageItemViewModel5);
                Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel languageItemViewModel6 = new Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel(showFlag)
                {
                    Language = IndonesianLanguage,
                    Culture = IndonesianCulture,
                    SvgIconPath = "resource://Alvevo.Arclight.Base.UI.Resources.Images.Languages.ID.svg"
                };
                this.Languages.Add(languageItemViewModel6);
            }
            // Falls back to the first item when no saved culture matches the items added above.
            this.SelectCurrentlySelectedLanguage();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks exactly the item whose culture equals the saved session culture, or the first item
        /// when none does, and sets the backing field directly, so the setter's SetAppLanguage is
        /// not run again.
        /// </summary>
        private void SelectCurrentlySelectedLanguage() 
        {
            string savedCulture = Session.LanguageCulture;
            // Sets IsSelected on every item, true only where Culture equals the saved culture, so
            // any previously marked item is cleared too.
            this.Languages.ForEach<Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel>(l => l.IsSelected = l.Culture == savedCulture);
            // When nothing matches, such as a saved culture of a B2B-only language in a non-B2B
            // session, the first item is marked instead.
            this._selectedLanguage = this.Languages.FirstOrDefault<Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel>(l => l.IsSelected);
            if (this._selectedLanguage == null)
            {
                // Initialize always adds at least three items before calling this method, so First
                // has an item to return here.
                this._selectedLanguage = this.Languages.First<Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel>();
                this._selectedLanguage.IsSelected = true;
            }
        }

        private void SetAppLanguage()
        {
          // The culture is saved first, so that the re-marking at the end of this method finds the
          // chosen item by its culture.
          Session.LanguageCulture = this.SelectedLanguage.Culture;
          CultureInfo cultureInfo = new CultureInfo(this.SelectedLanguage.Culture);
          // Setting both the current and the default cultures makes this thread, and threads that
          // have not been given their own culture, format with the new language.
          CultureInfo.CurrentCulture = cultureInfo;
          CultureInfo.CurrentUICulture = cultureInfo;
          CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
          CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
          // Updates the IsSelected flags so that only the new item stays marked. The field stays
          // on the new item because its culture was just saved.
          this.SelectCurrentlySelectedLanguage();
          // LanguageChangedMessage is formatted with the native display name, for example "Bahasa
          // Melayu" when ms-MY is picked.
          this.ShowToast(string.Format(AppResource.LanguageChangedMessage, this.SelectedLanguage.Language), new TimeSpan?());
        }

        /// <summary>
        /// The collection is created at construction, so it exists before Initialize fills it.
        /// Being get-only, the instance is never replaced and only its contents change.
        /// </summary>
        public ObservableCollection<Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel> Languages { get; } = new ObservableCollection<Alvevo.Arclight.Base.Core.ItemViewModels.LanguageItemViewModel>();
    }
}
