// Stands in for macOS nib loading: reads <name>.xib (Interface Builder's XML form) from beside the program, creates its
// objects (a customClass is looked up by its [Register] name, other elements by their AppKit class), sets the File's
// Owner's [Outlet] properties, joins each control's action to its target's [Action]/[Export] selector and sends
// AwakeFromNib to the objects created and then to the owner.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    static class NibLoader
    {
        static readonly Dictionary<string, Type> tags = new Dictionary<string, Type>
        {
            { "window", typeof(NSWindow) }, { "view", typeof(NSView) }, { "customView", typeof(NSView) },
            { "scrollView", typeof(NSView) }, { "clipView", typeof(NSView) }, { "button", typeof(NSButton) },
            { "textField", typeof(NSTextField) }, { "comboBox", typeof(NSComboBox) }, { "stepper", typeof(NSStepper) },
            { "box", typeof(NSBox) }, { "tabView", typeof(NSTabView) }, { "tabViewItem", typeof(NSTabViewItem) },
            { "tableView", typeof(NSTableView) }, { "tableColumn", typeof(NSTableColumn) }, { "imageView", typeof(NSImageView) },
            { "comboBoxCell", typeof(NSComboBoxCell) }, { "textFieldCell", typeof(NSCell) }, { "customObject", typeof(NSObject) },
        };

        static string PathOf(string nibName)
        {
            // The stub reads the uncompiled .xib XML from the program's base directory, whereas
            // AppKit loads a compiled nib from the application bundle's resources.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nibName + ".xib");
        }

        public static bool Exists(string nibName) { return File.Exists(PathOf(nibName)); }

        public static void Load(string nibName, NSObject owner)
        {
            XDocument doc = XDocument.Load(PathOf(nibName));
            Dictionary<string, NSObject> ids = new Dictionary<string, NSObject>();
            List<NSObject> created = new List<NSObject>();

            foreach (XElement e in doc.Root.Element("objects").Elements())
            {
                string id = (string)e.Attribute("id");
                if (id == "-2") ids[id] = owner;
                else if (id == "-3") ids[id] = NSApplication.SharedApplication;
                else if (id != "-1") Build(e, ids, created);
            }

            foreach (XElement c in doc.Descendants("connections"))
            {
                NSObject source = ids[(string)c.Parent.Attribute("id")];
                foreach (XElement outlet in c.Elements("outlet"))
                {
                    NSObject destination = ids[(string)outlet.Attribute("destination")];
                    SetOutlet(source, (string)outlet.Attribute("property"), destination);
                    if (source == owner)
                        destination.OutletName = (string)outlet.Attribute("property");
                }
                foreach (XElement action in c.Elements("action"))
                {
                    NSObject target = ids[(string)action.Attribute("target")];
                    string selector = (string)action.Attribute("selector");
                    // Only NSControl sources can carry an action in this stub; a menu item or
                    // other non-control sender fails the cast, though AppKit connects actions from
                    // menu items too.
                    NSControl control = (NSControl)source;
                    control.Target = target;
                    if ((string)action.Attribute("trigger") == "doubleAction")
                        ((NSTableView)control).DoubleAction = selector;
                    else
                        control.Action = selector;
                }
            }

            foreach (NSObject o in created)
                o.AwakeFromNib();
            owner.AwakeFromNib();
        }

        static Type ClassOf(XElement e)
        {
            string custom = (string)e.Attribute("customClass");
            if (custom == null)
                return tags[e.Name.LocalName];
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    RegisterAttribute r = t.GetCustomAttribute<RegisterAttribute>(false);
                    if (r != null && r.Name == custom)
                        return t;
                }
            }
            throw new InvalidOperationException("nib class " + custom + " is not registered");
        }

        // as the decoder would: initWithCoder: where the class has it, else the handle or plain constructor
        static NSObject Create(Type type, XElement e)
        {
            BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo ctor = type.GetConstructor(all, null, new[] { typeof(NSCoder) }, null);
            if (ctor != null)
                return (NSObject)ctor.Invoke(new object[] { new NSCoder(e) });
            ctor = type.GetConstructor(all, null, new[] { typeof(IntPtr) }, null);
            if (ctor != null)
                return (NSObject)ctor.Invoke(new object[] { IntPtr.Zero });
            return (NSObject)Activator.CreateInstance(type, true);
        }

        static NSObject Build(XElement e, Dictionary<string, NSObject> ids, List<NSObject> created)
        {
            NSObject o = Create(ClassOf(e), e);
            string id = (string)e.Attribute("id");
            if (id != null) ids[id] = o;
            created.Add(o);

            NSView view = o as NSView;
            if (view != null)
            {
                XElement frame = e.Elements("rect").FirstOrDefault(r => (string)r.Attribute("key") == "frame");
                if (frame != null) view.Frame = Rect(frame);
                view.ToolTip = (string)e.Attribute("toolTip");
                view.Hidden = (string)e.Attribute("hidden") == "YES";
                foreach (XElement child in Views(e))
                    view.AddSubview((NSView)Build(child, ids, created));
            }

            XElement cell = e.Elements().FirstOrDefault(c => (string)c.Attribute("key") == "cell");
            if (o is NSWindow)
            {
                NSWindow w = (NSWindow)o;
                w.Title = (string)e.Attribute("title") ?? "";
                XElement content = e.Elements("view").First(v => (string)v.Attribute("key") == "contentView");
                w.ContentView = (NSView)Build(content, ids, created);
                XElement rect = e.Elements("rect").FirstOrDefault(r => (string)r.Attribute("key") == "contentRect");
                if (rect != null) w.ContentView.Frame = Rect(rect);
            }
            else if (o is NSButton)
            {
                NSButton b = (NSButton)o;
                b.Title = (string)cell.Attribute("title") ?? "";
                b.IsCheckBox = (string)cell.Attribute("type") == "check";
                b.State = (string)cell.Attribute("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (o is NSStepper)
            {
                NSStepper s = (NSStepper)o;
                s.MinValue = Number(cell, "minValue", 0);
                s.MaxValue = Number(cell, "maxValue", 59);
                s.Increment = Number(cell, "increment", 1);
                s.DoubleValue = Number(cell, "doubleValue", s.MinValue);
            }
            else if (o is NSTextField)
            {
                NSTextField t = (NSTextField)o;
                if (o is NSComboBox)
                {
                    XElement values = cell.Element("objectValues");
                    if (values != null)
                        foreach (XElement s in values.Elements("string"))
                            ((NSComboBox)o).Add(new NSString(s.Value));
                }
                if (cell.Attribute("editable") != null || !(o is NSComboBox))
                    t.Editable = (string)cell.Attribute("editable") == "YES";
                t.StringValue = (string)cell.Attribute("title") ?? "";
            }
            else if (o is NSBox)
                ((NSBox)o).Title = (string)e.Attribute("title") ?? "";
            else if (o is NSTabView)
            {
                foreach (XElement item in e.Elements("tabViewItems").Elements("tabViewItem"))
                {
                    NSTabViewItem tab = (NSTabViewItem)Build(item, ids, created);
                    tab.Label = (string)item.Attribute("label") ?? "";
                    tab.Identifier = new NSString((string)item.Attribute("identifier") ?? "");
                    tab.View = (NSView)Build(item.Element("view"), ids, created);
                    ((NSTabView)o).Add(tab);
                }
            }
            else if (o is NSTableView)
            {
                foreach (XElement c in e.Elements("tableColumns").Elements("tableColumn"))
                {
                    NSTableColumn column = (NSTableColumn)Build(c, ids, created);
                    column.Identifier = (string)c.Attribute("identifier");
                    column.Editable = (string)c.Attribute("editable") != "NO";
                    XElement header = c.Elements().FirstOrDefault(h => (string)h.Attribute("key") == "headerCell");
                    column.Title = header == null ? "" : (string)header.Attribute("title") ?? "";
                    XElement data = c.Elements().FirstOrDefault(h => (string)h.Attribute("key") == "dataCell");
                    if (data != null) column.DataCell = (NSCell)Build(data, ids, created);
                    ((NSTableView)o).AddColumn(column);
                }
            }
            else if (o is NSComboBoxCell)
            {
                NSComboBoxCell c = (NSComboBoxCell)o;
                if (e.Attribute("usesDataSource") != null) c.UsesDataSource = (string)e.Attribute("usesDataSource") == "YES";
                if (e.Attribute("completes") != null) c.Completes = (string)e.Attribute("completes") == "YES";
            }
            return o;
        }

        // the views nested in a view's element: its subviews and the content of a box or scroll view
        static IEnumerable<XElement> Views(XElement e)
        {
            foreach (XElement child in e.Elements())
            {
                string key = (string)child.Attribute("key");
                if (child.Name.LocalName == "subviews")
                {
                    foreach (XElement v in child.Elements())
                        yield return v;
                }
                else if (key == "contentView" && e.Name.LocalName != "window" || key == "documentView")
                    yield return child;
            }
        }

        static CGRect Rect(XElement r)
        {
            return new CGRect(Number(r, "x", 0), Number(r, "y", 0), Number(r, "width", 0), Number(r, "height", 0));
        }

        static double Number(XElement e, string attribute, double def)
        {
            string s = (string)e.Attribute(attribute);
            return s == null ? def : double.Parse(s, CultureInfo.InvariantCulture);
        }

        // the outlet property of the source's class nearest to it that can be set
        static void SetOutlet(NSObject source, string property, NSObject value)
        {
            for (Type t = source.GetType(); t != null; t = t.BaseType)
            {
                // The stub matches the C# property name ignoring case and ignores any name given
                // in [Outlet], unlike AppKit, which sets the outlet through key-value coding on
                // the exact key.
                PropertyInfo p = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => string.Equals(x.Name, property, StringComparison.OrdinalIgnoreCase) && x.GetSetMethod(true) != null);
                if (p != null)
                {
                    if (!p.PropertyType.IsInstanceOfType(value))
                        throw new InvalidOperationException("outlet " + property + " of " + source.GetType().Name + " is a " + p.PropertyType.Name
                            + ", the nib connects a " + value.GetType().Name);
                    p.GetSetMethod(true).Invoke(source, new object[] { value });
                    return;
                }
            }
            // A missing outlet throws here, whereas macOS AppKit logs a failure to connect the
            // outlet and goes on loading.
            throw new InvalidOperationException(source.GetType().Name + " has no outlet " + property);
        }
    }
}
