/*
 * Extends a stamp program record with members for display and navigation; those marked JsonIgnore
 * stay out of JSON serialization. StatusText picks a label from the program state, and
 * IsStatusVisible follows it. The image URL overrides map onto the large and medium sources of
 * Image and create an empty image on the first write. ShowDetailCommand navigates to the stamp
 * detail view model, passing this item and the list view model held in Source.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class StampProgramItem : WpStampProgram
    {
        MvvmCross.Navigation.IMvxNavigationService _navigation;

        [JsonIgnore]
        public Command ShowDetailCommand => new Command(async () => await GoToStampDetailAsync());

        [JsonIgnore]
        public string StatusText
        {
            get
            {
                // IsPast is checked first, so a past program the user joined still shows Ended.
                if (IsPast)
                {
                    return AppResource.Ended;
                }
                else if (IsParticipated)
                {
                    return AppResource.Participant;
                }

                return string.Empty;
            }
        }

        [JsonIgnore]
        public bool IsStatusVisible => !string.IsNullOrEmpty(StatusText);

        [JsonIgnore]
        public bool IsParticipated { get; set; }

        /// <summary>
        /// Large image URL of <see cref="WpStampProgram.Image"/>; safe to use when the image does not exist yet.
        /// </summary>
        [JsonIgnore]
        public override string BannerImageUrl
        {
            get => Image?.SourceUrlLarge ?? string.Empty;
            set
            {
                if (Image is null)
                    Image = new WpStampImage();

                Image.SourceUrlLarge = value;
            }
        }

        [JsonIgnore]
        public override string TileImageUrl
        {
            get => Image?.SourceUrlMedium ?? string.Empty;
            set
            {
                if (Image is null)
                    Image = new WpStampImage();

                Image.SourceUrlMedium = value;
            }
        }

        /// <summary>
        /// Equals to <see cref="WpStampProgram.Milestones"/>.<see cref="WpMilestone.StampNumber"/> with the highest value.
        /// </summary>
        [JsonIgnore]
        public int MaximumStampNumber => Milestones?.Max(i => i.StampNumber) ?? 0;

        public StampProgramListViewModel Source { get; internal set; }

        protected MvvmCross.Navigation.IMvxNavigationService Navigation
        {
            get
            {
                // Resolves the navigation service from the MvvmCross IoC container on first use
                // and caches it in the field for later reads.
                _navigation = _navigation ?? MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>();
                return _navigation;
            }
        }

        async Task GoToStampDetailAsync()
        {
            try
            {
                var parameter = new StampDetailPageParameter(this, Source);
                await Navigation.Navigate<StampProgramViewModel, StampDetailPageParameter>(parameter);
            }
            catch (Exception e)
            {
                // Navigation exceptions are caught and printed, so they do not escape the async
                // command.
                e.PrintDebugInfo();
            }
        }
    }
}
