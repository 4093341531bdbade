namespace Alvevo.Arclight.Base.Core.Constants
{
    /// <summary>
    /// Named counts for comparisons such as "exactly one" or "more than one" item.
    /// </summary>
    public static class Quantity
    {
        public const int One = 1;
    }
}
