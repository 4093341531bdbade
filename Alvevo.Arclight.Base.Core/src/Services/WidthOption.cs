/*
 * Enumerates two width choices.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public enum WidthOption
    {
        /// <summary>
        /// Each member's underlying value equals the number in its name, so casting Width64 to int
        /// yields 64.
        /// </summary>
        Width48 = 48, Width64 = 64
    }
}
