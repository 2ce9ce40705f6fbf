// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>
    /// Loads &lt;name&gt;.xib from the bundle folder (beside the exe). The stand-in's xib format is plain XML,
    /// not Interface Builder's: one element per object, nested as the views are.
    /// <code>
    /// &lt;xib&gt;                                   root; its children are the nib's top-level objects
    ///   &lt;window class="AcquireLicenseForm" title="Lizenz"&gt;
    ///     &lt;textField outlet="WelcomeLabel" stringValue="Willkommen bei {0}"/&gt;
    ///     &lt;button outlet="BtnNext" title="Weiter" action="BtnNext_Clicked:"/&gt;
    ///   &lt;/window&gt;
    ///   &lt;object class="AppDelegate" outlet="Delegate"/&gt;
    /// &lt;/xib&gt;
    /// </code>
    /// - Element name: the AppKit class without "NS", first letter lower case (window, view, button, textField,
    ///   secureTextField, tabView, tabViewItem, progressIndicator, ...). Attribute class="X" instead names the
    ///   class registered as [Register("X")] in any loaded assembly; it is made with its initWithCoder: constructor
    ///   when it has no parameterless one.
    /// - outlet="P": the File's Owner's property P (any visibility) is set to the object.
    /// - action="sel:": Action/Target of the object become this selector and the File's Owner; clicking calls the
    ///   owner's method marked [Action("sel:")] or [Export("sel:")].
    /// - Every other attribute sets the property of that name, first letter upper case (strings, bools, numbers,
    ///   enum names); a line break in a text is written as &amp;#10;.
    /// - A child view goes into the window's ContentView, a tab view item's View or the parent view; a tab view item
    ///   is added to its tab view.
    /// - The first top-level window becomes the Window of an NSWindowController owner. After all outlets and actions
    ///   are set, every created object and then the owner get AwakeFromNib.
    /// </summary>
    public partial class NSNib : NSObject
    {
        private readonly string path;

        public NSNib(string nibName, NSBundle bundle)
        {
            path = Path.Combine((bundle ?? NSBundle.MainBundle).BundlePath, nibName + ".xib");
        }

        public bool InstantiateNibWithOwner(NSObject owner, out NSObject[] topLevelObjects)
        {
            var created = new List<NSObject>();
            topLevelObjects = XDocument.Load(path).Root.Elements().Select(e => Create(e, owner, created)).ToArray();
            if (owner is NSWindowController controller)
            {
                controller.SetWindowFromNib(topLevelObjects.OfType<NSWindow>().FirstOrDefault());
            }

            created.ForEach(o => o.AwakeFromNib());
            owner.AwakeFromNib();
            return true;
        }

        private static NSObject Create(XElement element, NSObject owner, List<NSObject> created)
        {
            var type = Resolve(element);
            var obj = (NSObject)(Constructor(type, Type.EmptyTypes)?.Invoke(null)
                ?? Constructor(type, typeof(NSCoder)).Invoke(new object[] { new NSCoder() }));
            created.Add(obj);

            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name.LocalName;
                if (name == "outlet")
                {
                    FindProperty(owner.GetType(), attribute.Value).SetValue(owner, obj);
                    if (obj is NSView view)
                    {
                        view.Outlet = attribute.Value;
                    }
                }
                else if (name == "action")
                {
                    FindProperty(type, "Action").SetValue(obj, new Selector(attribute.Value));
                    FindProperty(type, "Target").SetValue(obj, owner);
                }
                else if (name != "class")
                {
                    var property = FindProperty(type, char.ToUpperInvariant(name[0]) + name.Substring(1));
                    property.SetValue(obj, Convert(attribute.Value, property.PropertyType));
                }
            }

            foreach (var child in element.Elements().Select(e => Create(e, owner, created)))
            {
                var parent = obj is NSWindow window && child is NSView ? window.ContentView : obj is NSTabViewItem item && child is NSView ? item.View : obj;
                var add = parent.GetType().GetMethods().FirstOrDefault(m => (m.Name == "AddSubview" || m.Name == "Add")
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(child))
                    ?? throw new InvalidOperationException($"{parent.GetType().Name} nimmt kein {child.GetType().Name} auf ({element.Document.BaseUri}).");
                add.Invoke(parent, new object[] { child });
            }

            return obj;
        }

        private static Type Resolve(XElement element)
        {
            var className = (string)element.Attribute("class");
            if (className == null)
            {
                var name = element.Name.LocalName;
                return typeof(NSNib).Assembly.GetType("AppKit.NS" + char.ToUpperInvariant(name[0]) + name.Substring(1))
                    ?? throw new InvalidOperationException("Unbekannte Klasse im xib: " + name);
            }

            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
                .FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == className)
                ?? throw new InvalidOperationException("Unbekannte Klasse im xib: " + className);
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private static ConstructorInfo Constructor(Type type, params Type[] parameters) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null);

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(p => p.Name == name && p.CanWrite);
                if (property != null)
                {
                    return property;
                }
            }

            throw new InvalidOperationException($"{type.Name} hat keine Eigenschaft {name}.");
        }

        private static object Convert(string value, Type type) => type.IsEnum ? Enum.Parse(type, value, true)
            : type == typeof(string) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
