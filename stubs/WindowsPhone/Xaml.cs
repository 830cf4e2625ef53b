// Stand-in for the Windows Phone platform: the runtime half of the XAML build. LoadComponent reads the
// .xaml that stubs/XamlBuild embedded, makes its elements, wires its event attributes to the component's
// methods, sets the simple property values and keeps resources by x:Key. What it cannot make or set
// (unknown elements, bindings, styles) it leaves out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    public partial class Application
    {
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XElement root = Xaml.Read(resourceLocator, component.GetType().Assembly, out _);
            Xaml.Fill(component, root, component as FrameworkElement, component);
        }
    }

    internal static class Xaml
    {
        internal const string X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes", "System.Windows.Input"
        };

        private static readonly Dictionary<XName, Type> Types = new Dictionary<XName, Type>();

        /// <summary>The .xaml of "/Path.xaml" (in the fallback assembly) or "/Assembly;component/Path.xaml", query left off.</summary>
        internal static XElement Read(Uri uri, Assembly fallback, out Assembly assembly)
        {
            string path = uri.OriginalString.Split('?')[0].TrimStart('/');
            assembly = fallback;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                assembly = Assembly.Load(path.Substring(0, component));
                path = path.Substring(component + ";component/".Length);
            }
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new InvalidOperationException("No XAML found at " + uri.OriginalString);
            }
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>Sets the element's attributes on the target and adds its children.</summary>
        internal static void Fill(object target, XElement element, FrameworkElement scope, object component)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == X || name == "Name")
                {
                    if (name == "Name")
                    {
                        SetProperty(target, "Name", attribute.Value);
                        if (scope != null && target != scope)
                        {
                            scope.Names[attribute.Value] = target;
                        }
                    }
                }
                else if (name.Contains("."))
                {
                    Type owner = Resolve(XName.Get(name.Substring(0, name.IndexOf('.')), attribute.Name.NamespaceName == string.Empty ? Presentation : attribute.Name.NamespaceName));
                    MethodInfo setter = owner == null ? null : owner.GetMethod("Set" + name.Substring(name.IndexOf('.') + 1), BindingFlags.Public | BindingFlags.Static);
                    object value = setter == null || !setter.GetParameters()[0].ParameterType.IsInstanceOfType(target) ? null : Convert(attribute.Value, setter.GetParameters()[1].ParameterType);
                    if (value != null)
                    {
                        setter.Invoke(null, new[] { target, value });
                    }
                }
                else if (target.GetType().GetEvent(name) != null)
                {
                    EventInfo eventInfo = target.GetType().GetEvent(name);
                    MethodInfo method = Find(component.GetType(), t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == attribute.Value));
                    // A handler that the component lacks, or whose signature does not fit, is
                    // skipped here without error, while the XAML build rejects it.
                    Delegate handler = method == null ? null : Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method, false);
                    if (handler != null)
                    {
                        eventInfo.AddEventHandler(target, handler);
                    }
                }
                else if (!attribute.Value.StartsWith("{", StringComparison.Ordinal))
                {
                    // Only values that do not start with '{' get here, so markup extensions such
                    // as StaticResource are dropped as well, where XAML would resolve them.
                    SetProperty(target, name, attribute.Value);
                }
            }
            // Inner text is tried on a property named Text and then on Content, whereas the XAML
            // parser uses the content property that the type declares.
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
            {
                if (!SetProperty(target, "Text", element.Value.Trim()))
                {
                    SetProperty(target, "Content", element.Value.Trim());
                }
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                {
                    string property = child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1);
                    PropertyInfo info = Find(target.GetType(), t => t.GetProperty(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                    object value = info == null ? null : info.GetValue(target, null);
                    foreach (XElement item in child.Elements())
                    {
                        object created = Create(item, scope, component);
                        if (created == null || info == null)
                        {
                            continue;
                        }
                        if (value is ResourceDictionary)
                        {
                            ((ResourceDictionary)value)[(string)item.Attribute(XName.Get("Key", X)) ?? (string)item.Attribute(XName.Get("Name", X))] = created;
                        }
                        else if (value is IList)
                        {
                            ((IList)value).Add(created);
                        }
                        else if (info.CanWrite)
                        {
                            info.SetValue(target, created, null);
                        }
                    }
                }
                else
                {
                    object created = Create(child, scope, component);
                    if (created == null)
                    {
                        // An element this stand-in does not know: its children still join the tree.
                        Fill(target, new XElement(child.Name, child.Elements()), scope, component);
                    }
                    else
                    {
                        AddChild(target, created);
                    }
                }
            }
        }

        private static object Create(XElement element, FrameworkElement scope, object component)
        {
            Type type = Resolve(element.Name);
            // Abstract types and types without a public parameterless constructor also give null.
            // They are then treated like unknown elements and only their children are kept, where
            // XAML reports an error.
            if (type == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }
            object created = Activator.CreateInstance(type);
            var dependency = created as DependencyObject;
            if (dependency != null && dependency.Scope == null)
            {
                dependency.Scope = scope;
            }
            if (created is FrameworkTemplate)
            {
                return created;
            }
            Fill(created, element, scope, component);
            return created;
        }

        /// <summary>Adds a child where the parent keeps them: Children, Items, Content or Child.</summary>
        private static void AddChild(object parent, object child)
        {
            foreach (string name in new[] { "Children", "Items", "Content", "Child" })
            {
                PropertyInfo property = Find(parent.GetType(), t => t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                if (property == null)
                {
                    continue;
                }
                var list = property.GetValue(parent, null) as IList;
                if (list != null)
                {
                    try
                    {
                        list.Add(child);
                    }
                    catch (ArgumentException)
                    {
                        // Not an element of this list (a stand-in type that is not an element yet).
                    }
                }
                else if (property.CanWrite && property.PropertyType.IsInstanceOfType(child))
                {
                    property.SetValue(parent, child, null);
                }
                return;
            }
        }

        /// <summary>The type of an element: its clr-namespace (in any loaded assembly), or the presentation namespaces.</summary>
        private static Type Resolve(XName name)
        {
            Type type;
            lock (Types)
            {
                if (Types.TryGetValue(name, out type))
                {
                    return type;
                }
            }
            string ns = name.NamespaceName;
            string[] candidates = ns == Presentation ? PresentationNamespaces : ns.StartsWith("clr-namespace:", StringComparison.Ordinal) ? new[] { ns.Substring(14).Split(';')[0] } : new string[0];
            int assemblyAt = ns.IndexOf(";assembly=", StringComparison.Ordinal);
            if (assemblyAt >= 0)
            {
                try
                {
                    Assembly.Load(ns.Substring(assemblyAt + 10));
                }
                catch (IOException)
                {
                    // The phone's own assemblies are this stand-in, already loaded.
                }
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            type = candidates.SelectMany(c => assemblies.Select(a => a.GetType(c + "." + name.LocalName))).FirstOrDefault(t => t != null);
            lock (Types)
            {
                Types[name] = type;
            }
            return type;
        }

        private static T Find<T>(Type type, Func<Type, T> find) where T : class
        {
            for (; type != null; type = type.BaseType)
            {
                T found = find(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static bool SetProperty(object target, string name, string text)
        {
            PropertyInfo property = Find(target.GetType(), t => t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
            object value = property == null || !property.CanWrite ? null : Convert(text, property.PropertyType);
            if (value != null)
            {
                property.SetValue(target, value, null);
            }
            return value != null;
        }

        /// <summary>A text as a value of the type, or null when this stand-in cannot make one.</summary>
        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (type == typeof(string) || type == typeof(object))
                {
                    return text;
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text, true);
                }
                if (type == typeof(double) && text == "Auto")
                {
                    return double.NaN;
                }
                if (type.IsPrimitive)
                {
                    return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                if (type == typeof(ImageSource))
                {
                    return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
                }
                if (type == typeof(Uri))
                {
                    return new Uri(text, UriKind.RelativeOrAbsolute);
                }
                ConstructorInfo constructor = type.GetConstructor(new[] { typeof(string) });
                // A text that this stub cannot convert gives null, so the property is simply left
                // unset, where a XAML parser raises a parse error for it.
                return constructor == null ? null : constructor.Invoke(new object[] { text });
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is TargetInvocationException)
            {
                return null;
            }
        }
    }
}
