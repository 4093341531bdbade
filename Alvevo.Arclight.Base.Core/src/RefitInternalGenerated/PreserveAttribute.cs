/*
 * Marker attribute with AllMembers and Conditional flags that can be placed on most type and
 * member kinds. It holds no logic; Xamarin's linker recognizes attributes named Preserve when
 * deciding what to keep.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace Alvevo.Arclight.Base.Core.RefitInternalGenerated {
[ExcludeFromCodeCoverage]
[AttributeUsage (
    AttributeTargets.Event |
    AttributeTargets.Constructor |
    AttributeTargets.Property |
    AttributeTargets.Method |
    AttributeTargets.Enum |
    AttributeTargets.Class |
    AttributeTargets.Interface |
    AttributeTargets.Delegate |
    AttributeTargets.Struct |
    AttributeTargets.Field
)]
sealed class PreserveAttribute : Attribute {
    public bool AllMembers;
    public bool Conditional;
}}
