namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// The cart service of the Inventory app; InventoryCartService builds its orders for stock operations.
    /// </summary>
    public interface IInventoryCartService : ICartService
    {
    }
}
