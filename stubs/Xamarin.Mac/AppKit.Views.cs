// Stands in for Xamarin.Mac's AppKit views and controls: NSResponder, NSView, NSControl (target/action), NSButton
// (push button or check box), NSTextField, NSComboBox, NSStepper, NSBox, NSTabView/NSTabViewItem, NSImageView/NSImage,
// NSColor/NSColorSpace, NSPopover/NSViewController. Nothing is drawn; what a user would see is printed by the host's `show`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSCellStateValue { Off = 0, On = 1 }

    public enum NSRectEdge { MaxYEdge = 3 }

    public class NSEvent : NSObject
    {
    }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }

        /// <summary>
        /// The event is dropped here, whereas AppKit's NSResponder passes an unhandled mouse-down
        /// on to the next responder.
        /// </summary>
        public virtual void MouseDown(NSEvent theEvent) { }
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> subviews = new List<NSView>();
        internal NSWindow window;   // set on a window's content view

        public NSView() { }
        public NSView(IntPtr handle) : base(handle) { }
        /// <summary>
        /// The coder is ignored and nothing is decoded from it, whereas AppKit restores the view's
        /// state from the archive.
        /// </summary>
        [Export("initWithCoder:")]
        public NSView(NSCoder coder) { }
        public NSView(CGRect frame) { Frame = frame; }

        public CGRect Frame { get; set; }
        public NSView Superview { get; private set; }
        public NSView[] Subviews { get { return subviews.ToArray(); } }
        public NSWindow Window { get { return window ?? (Superview == null ? null : Superview.Window); } }
        public string ToolTip { get; set; }
        public bool Hidden { get; set; }
        public double AlphaValue { get; set; } = 1;
        public virtual bool IsFlipped { get { return false; } }

        public void AddSubview(NSView view)
        {
            view.RemoveFromSuperview();
            subviews.Add(view);
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            if (Superview != null)
                Superview.subviews.Remove(this);
            Superview = null;
        }

        // on screen: in a shown window, not hidden, and (inside a tab view) on the selected tab
        internal bool IsShown
        {
            get
            {
                if (Hidden) return false;
                if (window != null) return window.IsVisible;
                if (Superview == null) return false;
                NSTabView tabs = Superview as NSTabView;
                if (tabs != null && tabs.Selected != null && tabs.Selected.View != this && tabs.Items.Any(i => i.View == this))
                    return false;
                return Superview.IsShown;
            }
        }
    }

    public class NSControl : NSView
    {
        string stringValue = "";

        public NSControl() { }
        public NSControl(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSControl(NSCoder coder) : base(coder) { }

        public virtual string StringValue { get { return stringValue; } set { stringValue = value ?? ""; } }

        public virtual int IntValue
        {
            get { double d; return double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0; }
            set { StringValue = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual double DoubleValue
        {
            get { double d; return double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; }
            set { StringValue = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool Enabled { get; set; } = true;

        // set from the nib's action connection; an Activated handler takes its place, as in Xamarin.Mac
        internal NSObject Target;
        internal string Action;
        public event EventHandler Activated;

        internal void SendAction()
        {
            if (Activated != null)
                Activated(this, EventArgs.Empty);
            else if (Target != null && Action != null)
                Host.Perform(Target, Action, this);
        }
    }

    public class NSButton : NSControl
    {
        public NSButton() { }
        public NSButton(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSButton(NSCoder coder) : base(coder) { }

        internal bool IsCheckBox;
        public string Title { get; set; } = "";
        public NSCellStateValue State { get; set; }

        public void PerformClick(NSObject sender)
        {
            if (!Enabled) return;
            if (IsCheckBox)
                State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            SendAction();
        }
    }

    public class NSTextField : NSControl
    {
        public NSTextField() { }
        public NSTextField(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSTextField(NSCoder coder) : base(coder) { }

        public bool Editable { get; set; }

        public static NSTextField CreateLabel(string stringValue)
        {
            return new NSTextField { StringValue = stringValue, Editable = false };
        }
    }

    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> items = new List<NSObject>();

        public NSComboBox() { Editable = true; }
        public NSComboBox(IntPtr handle) : base(handle) { Editable = true; }
        [Export("initWithCoder:")]
        public NSComboBox(NSCoder coder) : base(coder) { Editable = true; }

        public nint Count { get { return items.Count; } }
        public nint SelectedIndex { get; private set; } = -1;

        public void Add(NSObject item) { items.Add(item); }
        public NSObject GetItemObject(nint index) { return items[(int)index]; }

        public void SelectItem(nint index)
        {
            SelectedIndex = index;
            if (index >= 0)
                base.StringValue = items[(int)index].ToString();
        }

        // typed text selects the item it names, if any
        public override string StringValue
        {
            get { return base.StringValue; }
            set
            {
                base.StringValue = value;
                SelectedIndex = items.FindIndex(i => i.ToString() == base.StringValue);
            }
        }
    }

    public class NSStepper : NSControl
    {
        double value;

        public NSStepper() { }
        public NSStepper(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSStepper(NSCoder coder) : base(coder) { }

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 59;
        public double Increment { get; set; } = 1;

        public override double DoubleValue { get { return value; } set { this.value = Math.Max(MinValue, Math.Min(MaxValue, value)); } }
        public override int IntValue { get { return (int)value; } set { DoubleValue = value; } }
        public override string StringValue
        {
            get { return value.ToString(CultureInfo.InvariantCulture); }
            set { double d; if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) DoubleValue = d; }
        }
    }

    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSBox(NSCoder coder) : base(coder) { }

        public string Title { get; set; } = "";
    }

    public class NSTabViewItem : NSObject
    {
        public NSTabViewItem() { }
        public NSTabViewItem(IntPtr handle) : base(handle) { }

        public string Label { get; set; } = "";
        public NSObject Identifier { get; set; }
        public NSView View { get; set; }
    }

    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> items = new List<NSTabViewItem>();

        public NSTabView() { }
        public NSTabView(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSTabView(NSCoder coder) : base(coder) { }

        public NSTabViewItem[] Items { get { return items.ToArray(); } }
        public NSTabViewItem Selected { get; private set; }

        public void Add(NSTabViewItem item)
        {
            items.Add(item);
            // Every item's view becomes a subview as soon as the item is added. AppKit's NSTabView
            // keeps only the selected item's view in its hierarchy, so IsShown here has to skip
            // the views of unselected tabs itself.
            if (item.View != null)
                AddSubview(item.View);
            if (Selected == null)
                Selected = item;
        }

        public void Select(NSTabViewItem item)
        {
            if (!items.Contains(item))
                throw new ArgumentException("not an item of this tab view");
            Selected = item;
        }
    }

    // the window background is a catalog colour: it has no components until it is converted to an RGB colour space
    public class NSColor : NSObject
    {
        readonly double red, green, blue;
        readonly bool catalog;

        NSColor(double r, double g, double b, bool catalog) { red = r; green = g; blue = b; this.catalog = catalog; }

        public double RedComponent { get { return Component(red); } }
        public double GreenComponent { get { return Component(green); } }
        public double BlueComponent { get { return Component(blue); } }

        double Component(double value)
        {
            if (catalog) throw new InvalidOperationException("component not valid for a catalog colour: convert its colour space first");
            return value;
        }

        /// <summary>
        /// The space argument is ignored. The same components are copied into a colour that is no
        /// longer a catalog colour, whereas AppKit converts the colour into the given space.
        /// </summary>
        public NSColor UsingColorSpace(NSColorSpace space) { return new NSColor(red, green, blue, false); }

        /// <summary>
        /// The window background is a fixed light grey here, whereas in AppKit it is a system
        /// colour that follows the current appearance.
        /// </summary>
        public static NSColor WindowBackground { get; } = new NSColor(236 / 255.0, 236 / 255.0, 236 / 255.0, true);
    }

    public class NSColorSpace : NSObject
    {
        public static NSColorSpace DeviceRGBColorSpace { get; } = new NSColorSpace();
    }

    public class NSImage : NSObject
    {
        // decodes the image data for its size; data that is no image leaves an invalid image
        public NSImage(NSData data)
        {
            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(data.Bytes)))
                {
                    Size = new CGSize(img.Width, img.Height);
                    IsValid = true;
                }
            }
            catch (ArgumentException)
            {
                IsValid = false;
            }
        }

        public CGSize Size { get; private set; }
        public bool IsValid { get; private set; }
    }

    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(IntPtr handle) : base(handle) { }
        public NSImageView(CGRect frame) { Frame = frame; }

        public NSImage Image { get; set; }
    }

    public class NSViewController : NSResponder
    {
        public NSView View { get; set; }
    }

    public class NSPopover : NSResponder
    {
        public NSViewController ContentViewController { get; set; }
        internal NSView PositioningView;

        public void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            // The rectangle and the preferred edge are ignored, and nothing is shown. The popover
            // is only remembered with its positioning view in Host.Popovers until Close removes
            // it.
            PositioningView = positioningView;
            Host.Popovers.Add(this);
        }

        public void Close()
        {
            Host.Popovers.Remove(this);
        }
    }
}
