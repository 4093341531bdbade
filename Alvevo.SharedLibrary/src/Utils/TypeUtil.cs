/*
 * Finds types in one assembly by reflection, defaulting to the assembly that declares T;
 * ConstructSubclasses instantiates what GetSubclassTypes returns. Types in other assemblies are
 * found only when that assembly is passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Alvevo.SharedLibrary.Utils
{
    public static class TypeUtil
    {
        /// <summary>
        /// Abstract types are skipped. Every other found type needs a public parameterless
        /// constructor, or Activator.CreateInstance throws.
        /// </summary>
        public static IList<T> ConstructSubclasses<T>(Assembly assembly = null)
        {
            return GetSubclassTypes<T>(assembly)
                .Where(t => !t.IsAbstract)
                .Select(t => (T)Activator.CreateInstance(t))
                .ToList();
        }

        public static IList<Type> GetSubclassTypes<T>(Assembly assembly = null)
        {
            Type type = typeof(T);

            if (assembly == null)
            {
                assembly = type.Assembly;
            }

            return assembly
                .GetTypes()
                .Where(t => t.IsSubclassOf(type))
                .ToList();
        }

        public static IList<Type> GetImplementationTypes<TInterface>(Assembly assembly = null)
        {
            Type type = typeof(TInterface);

            if (assembly == null)
            {
                assembly = type.Assembly;
            }

            return assembly
                .GetTypes()
                .Where(t => type.IsAssignableFrom(t) && !t.IsAbstract)
                .ToList();
        }
    }
}
