/*
 * Marker attribute with no data, applicable only to properties.
 */
using System;

namespace Alvevo.SharedLibrary.Models.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LocalAnnotationAttribute : Attribute
    {
        public LocalAnnotationAttribute()
        {
        }
    }
}
