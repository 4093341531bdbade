/*
 * Describes one task image by id, with small, medium and large versions held as PhotoBrowser Photo
 * objects.
 */
using Newtonsoft.Json;
using Stormlion.PhotoBrowser;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks
{
    public class JourneyPlanTaskImageModel
    {
        public int Id { get; set; }
        public Photo SmallImageUrl { get; set; }
        public Photo MediumImageUrl { get; set; }
        public Photo LargeImageUrl { get; set; }
    }
}
