/// <summary>
/// Exposes a cart's name and the icon for its add-to-cart control.
/// </summary>
public interface IAddToCartContainer
{
	string CartName { get; }
    string AddToCartIcon { get; }
}
