/*
 * Declares an attribute named Preserve in the app's own namespace. The Xamarin linker recognises
 * attributes by that name and keeps the code they mark.
 */
using System;

namespace Alvevo.Arclight.Inventory.Droid.RefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : System.Attribute
    {
        /// <summary>
        /// The fields are only read by the linker; setting them has no effect at run time.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
