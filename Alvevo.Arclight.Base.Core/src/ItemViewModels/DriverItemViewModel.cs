/*
 * Holds a driver's Id, Name and IdString as plain settable properties, without change
 * notification.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class DriverItemViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
        
        public string IdString { get; set; }
    }
}
