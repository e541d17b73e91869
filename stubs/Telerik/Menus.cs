// Stand-in for Telerik UI for WPF: menu items and the context menu, with Telerik's routed click.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    /// <summary>
    /// Arguments of a routed event raised by a Telerik control, such as a menu item's click.
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A menu item whose Click carries RadRoutedEventArgs and bubbles up to the menu's ItemClick.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public static new readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public new event RadRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Runs the WPF click (command and MenuItem.Click), then raises the Telerik Click.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    /// <summary>
    /// A context menu that remembers what was under the mouse when it opened.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        private DependencyObject _clickedElement;

        /// <summary>
        /// Raised when a RadMenuItem in this menu is clicked; OriginalSource is that item.
        /// </summary>
        public event RadRoutedEventHandler ItemClick
        {
            add { AddHandler(RadMenuItem.ClickEvent, value); }
            remove { RemoveHandler(RadMenuItem.ClickEvent, value); }
        }

        /// <summary>
        /// The element under the mouse when the menu opened, or its nearest ancestor, that is a T;
        /// null when there is none.
        /// </summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            DependencyObject element = _clickedElement;
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element as T;
        }

        /// <summary>
        /// On opening, hit-tests the mouse position on the element the menu opens for.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == IsOpenProperty && (bool)e.NewValue)
            {
                var target = PlacementTarget as UIElement;
                _clickedElement = (target != null ? target.InputHitTest(Mouse.GetPosition(target)) : Mouse.DirectlyOver) as DependencyObject;
            }
        }
    }
}
