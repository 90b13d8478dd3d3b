// Stand-in for Silverlight's XAML reader: builds a view's objects from the XAML embedded in its
// assembly. Attributes that no stand-in member takes are layout or looks only, and are skipped.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Reads the view that "/Assembly;component/Path" names from that assembly's resources.
        /// </summary>
        internal static XElement Read(Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            using (Stream stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
            {
                if (stream == null)
                    throw new InvalidOperationException("No view at " + uri);
                return XElement.Load(stream);
            }
        }

        /// <summary>
        /// Fills component from its view: the root element's attributes and content apply to it, its
        /// handlers are the component's methods and its names are found through its FindName.
        /// </summary>
        internal static void Load(object component, Uri uri)
        {
            Build(Read(uri), component, component, null);
        }

        internal static FrameworkElement Template(DataTemplate template, object item)
        {
            var root = (FrameworkElement)Build(template.Content, null, template.Component, item);
            root.DataContext = item;
            return root;
        }

        static object Build(XElement xaml, object target, object component, object data)
        {
            target = target ?? Activator.CreateInstance(TypeOf(xaml.Name, component));
            foreach (XAttribute attribute in xaml.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class" || attribute.Name == X + "Key")
                    continue;
                string member = attribute.Name.LocalName;
                if (member == "Name" && component is FrameworkElement root)
                    root.Names[attribute.Value] = target;
                EventInfo handler = target.GetType().GetEvent(member);
                if (handler != null)
                {
                    MethodInfo method = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, method));
                }
                else
                {
                    // The value of a markup attribute is taken once, while the view is built.
                    // Silverlight's bindings also follow later changes of their source.
                    Set(target, member, attribute.Value.StartsWith("{") ? Markup(attribute.Value, data) : attribute.Value);
                }
            }
            foreach (XElement child in xaml.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Child(child, component, data));
                    continue;
                }
                // A property element, Owner.Property: the target's own, or an attached one.
                Type owner = TypeOf(XName.Get(child.Name.LocalName.Substring(0, dot), child.Name.NamespaceName), component);
                string name = child.Name.LocalName.Substring(dot + 1);
                List<XElement> elements = child.Elements().ToList();
                List<object> values = elements.Select(e => Child(e, component, data)).ToList();
                if (!owner.IsInstanceOfType(target))
                {
                    owner.GetMethod("Set" + name).Invoke(null, new[] { target, values[0] });
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name);
                object current = property.GetValue(target);
                for (int i = 0; i < values.Count; i++)
                {
                    if (current is IDictionary dictionary)
                        dictionary.Add((string)elements[i].Attribute(X + "Key") ?? (string)elements[i].Attribute(X + "Name"), values[i]);
                    else if (current is IList list)
                        list.Add(values[i]);
                    else
                        property.SetValue(target, values[i]);
                }
            }
            return target;
        }

        static object Child(XElement xaml, object component, object data)
        {
            if (xaml.Name == XName.Get("DataTemplate", Presentation))
                return new DataTemplate { Content = xaml.Elements().Single(), Component = component };
            return Build(xaml, null, component, data);
        }

        static void AddContent(object target, object child)
        {
            foreach (string name in new[] { "Children", "Items", "Content" })
            {
                PropertyInfo property = target.GetType().GetProperty(name);
                if (property == null)
                    continue;
                if (typeof(IList).IsAssignableFrom(property.PropertyType))
                    ((IList)property.GetValue(target)).Add(child);
                else
                    property.SetValue(target, child);
                return;
            }
        }

        static void Set(object target, string member, object value)
        {
            PropertyInfo property = target.GetType().GetProperty(member);
            // An attribute with no writable property of that name is dropped without error.
            // Silverlight's parser raises a XamlParseException for it instead.
            if (property == null || !property.CanWrite)
                return;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
                value = type == typeof(string) ? value.ToString() : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value.ToString());
            property.SetValue(target, value);
        }

        /// <summary>
        /// {StaticResource Key} from the application's resources, or {Binding Path, Source=...}
        /// against Source, else against the item that a template is built for.
        /// </summary>
        static object Markup(string text, object data)
        {
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOf(' ');
            string kind = space < 0 ? body : body.Substring(0, space);
            var arguments = new Dictionary<string, string>();
            for (int i = space + 1, start = i, depth = 0; space >= 0 && i <= body.Length; i++)
            {
                if (i == body.Length || (body[i] == ',' && depth == 0))
                {
                    string part = body.Substring(start, i - start).Trim();
                    int equals = part.IndexOf('=');
                    arguments[equals < 0 ? string.Empty : part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
                    start = i + 1;
                }
                else if (body[i] == '{')
                {
                    depth++;
                }
                else if (body[i] == '}')
                {
                    depth--;
                }
            }
            // StaticResource looks only in the application's resources, not in the Resources of
            // the enclosing elements, which Silverlight searches first.
            if (kind == "StaticResource")
                return Application.Current.Resources[arguments[string.Empty]];

            // Any markup kind other than StaticResource is read here as a Binding.
            string source, path;
            object value = arguments.TryGetValue("Source", out source) ? Markup(source, data) : data;
            if (!arguments.TryGetValue("Path", out path))
                arguments.TryGetValue(string.Empty, out path);
            foreach (string step in (path ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                value = value?.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)?.GetValue(value);
            return value;
        }

        /// <summary>
        /// The default namespace holds Silverlight's types; clr-namespace:N;assembly=A names a type of
        /// A, where the phone's own assemblies are this stand-in.
        /// </summary>
        static Type TypeOf(XName name, object component)
        {
            Assembly standIn = typeof(XamlLoader).Assembly;
            if (name.NamespaceName == Presentation)
                return standIn.GetTypes().Single(t => t.IsPublic && t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            string[] parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(new[] { ";assembly=" }, StringSplitOptions.None);
            string fullName = parts[0] + "." + name.LocalName;
            Type type = parts.Length > 1 ? Type.GetType(fullName + ", " + parts[1]) : component.GetType().Assembly.GetType(fullName);
            return type ?? standIn.GetType(fullName, true);
        }
    }
}
