// Stand-in for MvvmCross.Forms (not served here): the XAML attached property Bi.nd, a one-line
// binding description - "Target Source" or "Target Converter(Source1, Source2, ...)", several joined
// with ';' - turned into Xamarin.Forms bindings on the element. A converter named X is the class
// XValueConverter (or XConverter) of a loaded assembly: an IValueConverter for one source, an
// IMultiValueConverter (values in the order written) for several.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using FormsBinding = Xamarin.Forms.Binding;

namespace MvvmCross.Forms.Bindings
{
    /// <summary>
    /// Turns each description into plain Xamarin.Forms bindings, and finds converters by
    /// reflection: a Xamarin.Forms IValueConverter or IMultiValueConverter class whose name is the
    /// given name plus "ValueConverter" or "Converter". MvvmCross's Bi.nd works differently,
    /// binding through its own binding engine and taking IMvxValueConverter instances from its
    /// converter registry.
    /// </summary>
    public static class Bi
    {
        public static readonly BindableProperty ndProperty =
            BindableProperty.CreateAttached("nd", typeof(string), typeof(Bi), null, propertyChanged: OnBindChanged);

        private static readonly ConcurrentDictionary<string, object> Converters = new ConcurrentDictionary<string, object>();

        public static string Getnd(BindableObject bindable) => (string)bindable.GetValue(ndProperty);

        public static void Setnd(BindableObject bindable, string value) => bindable.SetValue(ndProperty, value);

        private static void OnBindChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var description = newValue as string;
            if (string.IsNullOrWhiteSpace(description))
                return;
            foreach (var part in description.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
                Apply(bindable, part);
        }

        private static void Apply(BindableObject bindable, string description)
        {
            var space = description.IndexOf(' ');
            if (space < 0)
            {
                Trace("expected \"Target Source\", got \"" + description + "\"");
                return;
            }
            var targetName = description.Substring(0, space);
            var source = description.Substring(space + 1).Trim();
            var target = FindProperty(bindable.GetType(), targetName);
            if (target == null)
            {
                Trace(bindable.GetType().Name + " has no bindable property " + targetName);
                return;
            }

            var open = source.IndexOf('(');
            if (open < 0 || !source.EndsWith(")", StringComparison.Ordinal))
            {
                bindable.SetBinding(target, new FormsBinding(source));
                return;
            }

            var converterName = source.Substring(0, open).Trim();
            var paths = source.Substring(open + 1, source.Length - open - 2)
                .Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            var converter = FindConverter(converterName);
            if (paths.Count == 1 && converter is IValueConverter single)
            {
                bindable.SetBinding(target, new FormsBinding(paths[0], converter: single));
                return;
            }
            if (!(converter is IMultiValueConverter multi))
            {
                Trace("no converter " + converterName + " (a class " + converterName + "ValueConverter) for " + paths.Count + " value(s); " + targetName + " left unbound");
                return;
            }
            var binding = new MultiBinding { Converter = multi };
            foreach (var path in paths)
                binding.Bindings.Add(new FormsBinding(path));
            bindable.SetBinding(target, binding);
        }

        private static BindableProperty FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field?.GetValue(null) is BindableProperty property)
                    return property;
            }
            return null;
        }

        private static object FindConverter(string name)
        {
            if (Converters.TryGetValue(name, out var known))
                return known;
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(SafeTypes)
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && (t.Name == name + "ValueConverter" || t.Name == name + "Converter")
                                     && (typeof(IValueConverter).IsAssignableFrom(t) || typeof(IMultiValueConverter).IsAssignableFrom(t))
                                     && t.GetConstructor(Type.EmptyTypes) != null);
            // Not found is not remembered: the assembly holding it may load later.
            return type == null ? null : Converters.GetOrAdd(name, _ => Activator.CreateInstance(type));
        }

        private static void Trace(string message) => Console.Error.WriteLine("[mvx] Bi.nd: " + message);

        private static Type[] SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
