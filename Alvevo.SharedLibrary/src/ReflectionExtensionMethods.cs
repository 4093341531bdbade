/*
 * Copies public property values from a source object onto a destination object by reflection,
 * matching properties by name against the destination's runtime type. In both methods the loop
 * variable named destinationPropertyInfo holds the source's property. A value is copied only when
 * the source property is readable and the destination property exists, has a public non-static
 * setter and a type that accepts the source value. The two methods differ only in their generic
 * signature.
 */
using System;
using System.Reflection;

namespace Alvevo.SharedLibrary
{
    public static class ReflectionExtensionMethods
    {
        public static void CopyProperties<T>(this T source, T destination)
        {
            // A null on either side throws a plain Exception, not ArgumentNullException.
            if (source == null || destination == null)
            {
                throw new Exception("Source or/and Destination Objects are null");
            }
            // Iterate the Properties of the destination instance and  
            // populate them from their source counterparts  
            var destinationType = destination.GetType();
            // Runtime types are used, so properties declared on a derived type are matched even
            // when T is a base type.
            foreach (var destinationPropertyInfo in source.GetType().GetProperties())
            {
                if (!destinationPropertyInfo.CanRead)
                {
                    continue;
                }

                // If the destination type has more than one public property with this name, such
                // as one hidden with new, GetProperty throws AmbiguousMatchException.
                var destinationProperty = destinationType.GetProperty(destinationPropertyInfo.Name);
                if (destinationProperty == null)
                {
                    continue;
                }

                if (!destinationProperty.CanWrite)
                {
                    continue;
                }

                // GetSetMethod(true) also returns non-public setters, so this skips a private
                // setter that CanWrite still reports as writable.
                if (destinationProperty.GetSetMethod(true) != null && destinationProperty.GetSetMethod(true).IsPrivate)
                {
                    continue;
                }

                // GetSetMethod() without arguments returns null for a non-public setter, so a
                // protected or internal setter is skipped here.
                if (destinationProperty.GetSetMethod() == null || (destinationProperty.GetSetMethod().Attributes & MethodAttributes.Static) != 0)
                {
                    continue;
                }

                // Assignability runs from the source type to the destination type: a string fills
                // an object property, but an int cannot fill a long.
                if (!destinationProperty.PropertyType.IsAssignableFrom(destinationPropertyInfo.PropertyType))
                {
                    continue;
                }

                // The copy is shallow, so a reference-type value ends up as the same instance on
                // both objects.
                destinationProperty.SetValue(destination, destinationPropertyInfo.GetValue(source, null), null);

            }
        }

        /// <summary>
        /// Not an extension method, so it is called on the class. The constraint requires
        /// TDestination to derive from TSource, and the filters match those of CopyProperties.
        /// </summary>
        public static void CopyObjectProperties<TSource,TDestination>(TSource source, TDestination destination) where TDestination : TSource
        {
            if (source == null || destination == null)
            {
                throw new Exception("Source or/and Destination Objects are null");
            }
            // Iterate the Properties of the destination instance and  
            // populate them from their source counterparts  
            var destinationType = destination.GetType();
            foreach (var destinationPropertyInfo in source.GetType().GetProperties())
            {
                if (!destinationPropertyInfo.CanRead)
                {
                    continue;
                }

                var destinationProperty = destinationType.GetProperty(destinationPropertyInfo.Name);
                if (destinationProperty == null)
                {
                    continue;
                }

                if (!destinationProperty.CanWrite)
                {
                    continue;
                }

                if (destinationProperty.GetSetMethod(true) != null && destinationProperty.GetSetMethod(true).IsPrivate)
                {
                    continue;
                }

                if (destinationProperty.GetSetMethod() == null || (destinationProperty.GetSetMethod().Attributes & MethodAttributes.Static) != 0)
                {
                    continue;
                }

                if (!destinationProperty.PropertyType.IsAssignableFrom(destinationPropertyInfo.PropertyType))
                {
                    continue;
                }

                destinationProperty.SetValue(destination, destinationPropertyInfo.GetValue(source, null), null);

            }
        }
    }
}
