// Stand-in for Telerik UI for WPF: the ribbon, as tabs of group boxes holding buttons.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadRibbonView : TabControl
    {
    }

    public class RadRibbonTab : TabItem
    {
    }

    public class RadRibbonGroup : GroupBox
    {
    }

    public class RadRibbonButton : RadButton
    {
    }

    /// <summary>
    /// A button with a drop-down: Click runs the button's own action, and a context menu given as
    /// DropDownContent opens on a right click, after DropDownOpening is raised.
    /// </summary>
    public class RadRibbonSplitButton : RadButton
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            nameof(DropDownContent), typeof(object), typeof(RadRibbonSplitButton),
            new PropertyMetadata(null, (d, e) => ((RadRibbonSplitButton)d).ContextMenu = e.NewValue as ContextMenu));

        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent(
            nameof(DropDownOpening), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadRibbonSplitButton));

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public event RoutedEventHandler DropDownOpening
        {
            add { AddHandler(DropDownOpeningEvent, value); }
            remove { RemoveHandler(DropDownOpeningEvent, value); }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(DropDownOpeningEvent, this));
            base.OnContextMenuOpening(e);
        }
    }
}
