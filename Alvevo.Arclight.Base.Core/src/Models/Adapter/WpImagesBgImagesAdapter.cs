/*
 * Copies image lists between the WordPress and Bagisto models in both directions. Each element
 * becomes one new object in the same order, carrying the id and all four URLs. A null list gives
 * null, while an empty list gives a new empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Bagisto;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
    public class
        WpImagesBgImagesAdapter : IAdapter<IList<WpImage>, IList<BgImage> >
    {
        public IList<BgImage> ConvertTo(IList<WpImage> wpImages)
        {
            if (wpImages == null)
            {
                return null;
            }

            var bgImages = new List<BgImage>();
            if (wpImages != null && wpImages.Any()) {
                // Each element must be non-null, because its fields are read directly.
                foreach (var wpImage in wpImages) {
                    var bgImage = new BgImage
                    {
                        Id = wpImage.Id,
                        Url = wpImage.Url,
                        SmallImageUrl = wpImage.SmallImageUrl,
                        MediumImageUrl = wpImage.MediumImageUrl,
                        LargeImageUrl = wpImage.LargeImageUrl,
                    };
                    bgImages.Add(bgImage);
                }
            }
            return bgImages;
        }

        public IList<WpImage> ConvertTo(IList<BgImage> bgImages)
        {
            if (bgImages == null)
            {
                return null;
            }

            var wpImages = new List<WpImage>();
            if (bgImages != null && bgImages.Any()) {
                foreach (var bgImage in bgImages) {
                    // A Bagisto image with no id gets 0 on the WordPress side, because
                    // GetValueOrDefault turns a null int? into its default.
                    var wpImage = new WpImage
                    {
                        Id = bgImage.Id.GetValueOrDefault(),
                        Url = bgImage.Url,
                        SmallImageUrl = bgImage.SmallImageUrl,
                        MediumImageUrl = bgImage.MediumImageUrl,
                        LargeImageUrl = bgImage.LargeImageUrl,
                    };
                    wpImages.Add(wpImage);
                }
            }
            return wpImages;
        }
    }
}
