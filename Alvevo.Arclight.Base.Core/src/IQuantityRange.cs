/// <summary>
/// Optional minimum and maximum quantities; either bound may be null.
/// </summary>
public interface IQuantityRange
{
    decimal? MinimumQuantity { get; set; }
    decimal? MaximumQuantity { get; set; }
}
