// Stand-in for the Windows Phone platform: Silverlight's element tree (dependency properties, elements,
// the plain controls). Nothing is laid out or drawn; the host's finger raises taps through RaiseTap.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        internal PropertyMetadata Metadata;

        /// <summary>
        /// Register ignores the name, the property type and the owner, so two registrations never
        /// clash and no value type is ever checked. Silverlight keeps all three with the property.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Metadata = typeMetadata ?? new PropertyMetadata(null) };
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// These args carry only NewValue. Silverlight's version also gives OldValue and Property.
        /// </summary>
        public DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        /// <summary>The element of the XAML this object came from, whose names it sees.</summary>
        internal FrameworkElement Scope;

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
        }

        /// <summary>
        /// SetValue checks nothing about the type of the value. Silverlight throws when a value
        /// does not fit the property's registered type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value) && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(value));
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        /// <summary>
        /// oldValue is ignored here. Silverlight's args expose it as OldValue.
        /// </summary>
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>A missing key gives null, as in Silverlight.</summary>
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    public class UIElement : DependencyObject
    {
        private double _opacity = 1;

        public Visibility Visibility { get; set; }

        public double Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> DoubleTap;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        /// <summary>The host's finger: a tap here, passed up to the parents until one handles it.</summary>
        public void RaiseTap()
        {
            var args = new GestureEventArgs();
            for (UIElement element = this; element != null && !args.Handled; element = element.ParentElement)
            {
                if (element.Tap != null)
                {
                    element.Tap(element, args);
                }
            }
            var button = this as Controls.Button;
            if (button != null)
            {
                button.OnClick();
            }
        }

        public void RaiseDoubleTap()
        {
            var args = new GestureEventArgs();
            for (UIElement element = this; element != null && !args.Handled; element = element.ParentElement)
            {
                if (element.DoubleTap != null)
                {
                    element.DoubleTap(element, args);
                }
            }
        }

        /// <summary>The host's finger coming onto the element (true) or leaving it (false).</summary>
        public void RaiseMouse(bool enter)
        {
            MouseEventHandler handler = enter ? MouseEnter : MouseLeave;
            if (handler != null)
            {
                handler(this, new MouseEventArgs());
            }
        }

        internal UIElement ParentElement;
    }

    public class FrameworkElement : UIElement
    {
        private readonly ResourceDictionary _resources = new ResourceDictionary();

        private double _width = double.NaN;

        private double _height = double.NaN;

        /// <summary>The names of the XAML this element loaded (LoadComponent).</summary>
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }

        public object DataContext { get; set; }

        public Thickness Margin { get; set; }

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources; }
        }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found;
            if (Names.TryGetValue(name, out found))
            {
                return found;
            }
            return Scope != null && Scope != this ? Scope.FindName(name) : null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
    }

    public class DataTemplate : FrameworkTemplate
    {
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        /// <summary>
        /// Focus always returns true in this stub. In Silverlight it returns false when the control
        /// cannot take focus, for example when it is collapsed or not in the visual tree.
        /// </summary>
        public bool Focus()
        {
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                object old = _content;
                _content = value;
                var element = value as UIElement;
                if (element != null)
                {
                    element.ParentElement = this;
                }
                OnContentChanged(old, value);
            }
        }

        public DataTemplate ContentTemplate { get; set; }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set
            {
                _content = value;
                if (value != null)
                {
                    value.ParentElement = this;
                }
            }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class HyperlinkButton : Button
    {
    }

    /// <summary>The children of a panel, each told its parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Silverlight throws when an element that already has a parent is added to another panel.
        /// Here the element is silently given the new parent, and removing it never clears
        /// ParentElement.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            item.ParentElement = _owner;
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        public Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Slider : Control
    {
        private double _value;

        private double _maximum = 10;

        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        public double Step { get; set; }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return _value; }
            // Silverlight's Slider keeps Value between Minimum and Maximum. This setter stores any
            // value, and no Minimum exists here.
            set
            {
                double old = _value;
                _value = value;
                if (old != value && ValueChanged != null)
                {
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, value));
                }
            }
        }
    }

    public class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }

        public IList AddedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
