/*
 * Declares a marker attribute that can be placed on most kinds of members. It holds two public
 * flags and has no behavior of its own, and it is excluded from code coverage with warnings
 * disabled.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.UI.RefitInternalGenerated
{
    #pragma warning disable
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct)]
    [ExcludeFromCodeCoverage]
    internal sealed class PreserveAttribute : System.Attribute {
        public bool AllMembers; 
        public bool Conditional;
    }
    #pragma warning restore
}
