// Stand-in for Telerik UI for WPF: the tree list view, a tree whose rows show one cell per column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A tree of rows under a line of column headers (Themes/Generic.xaml). The roots come from
    /// ItemsSource and each row's children from the ItemsSource binding of the first child table
    /// definition, evaluated on the row's item. Every row is a TreeListViewRow.
    /// </summary>
    public class RadTreeListView : TreeView
    {
        /// <summary>
        /// The indent of one tree level in the row template of a tree view item.
        /// </summary>
        private const double LevelIndent = 19;

        private readonly HashSet<object> _itemsToExpand = new HashSet<object>();

        static RadTreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeListView), new FrameworkPropertyMetadata(typeof(RadTreeListView)));
        }

        public RadTreeListView()
        {
            Columns = new GridViewColumnCollection();
            ChildTableDefinitions = new List<TreeListViewTableDefinition>();
            FilterDescriptors = new CompositeFilterDescriptorCollection();
            FilterDescriptors.CollectionChanged += (sender, e) => ApplyFilter(this);
        }

        public GridViewColumnCollection Columns { get; }

        public List<TreeListViewTableDefinition> ChildTableDefinitions { get; }

        /// <summary>
        /// A row shows an item while every descriptor accepts it, or while it has a child that is
        /// shown, so the path to a shown item stays visible.
        /// </summary>
        public CompositeFilterDescriptorCollection FilterDescriptors { get; }

        /// <summary>
        /// Bound to each row's IsExpanded, with the row's item as the source.
        /// </summary>
        public Binding IsExpandedBinding { get; set; }

        public Style RowStyle { get; set; }

        public void ExpandHierarchyItem(object item)
        {
            SetExpanded(item, true);
        }

        public void CollapseHierarchyItem(object item)
        {
            SetExpanded(item, false);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewRow;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            PrepareRow((TreeListViewRow)element, item, 0);
        }

        /// <summary>
        /// Sets up the row of item at the given tree level: style, expansion, children, filter
        /// and one cell per column.
        /// </summary>
        internal void PrepareRow(TreeListViewRow row, object item, int level)
        {
            row.Owner = this;
            row.Level = level;
            row.Item = item;

            if (RowStyle != null)
            {
                row.Style = RowStyle;
            }

            if (IsExpandedBinding != null)
            {
                row.SetBinding(TreeViewItem.IsExpandedProperty, IsExpandedBinding);
            }

            // An item asked to expand before its row existed is expanded now.
            if (_itemsToExpand.Remove(item))
            {
                row.SetCurrentValue(TreeViewItem.IsExpandedProperty, true);
            }

            if (ChildTableDefinitions.Count > 0)
            {
                row.SetBinding(ItemsSourceProperty, ChildTableDefinitions[0].ItemsSource);
            }

            row.Items.Filter = FilterDescriptors.Count == 0 ? null : new Predicate<object>(IsShown);
            row.Header = CreateCells(item, level);
        }

        /// <summary>
        /// The value of a property named by path on item, or null.
        /// </summary>
        internal static object GetPropertyValue(object item, string path)
        {
            var property = item == null || path == null ? null : item.GetType().GetProperty(path);
            return property == null ? null : property.GetValue(item, null);
        }

        private StackPanel CreateCells(object item, int level)
        {
            var cells = new StackPanel { Orientation = Orientation.Horizontal };

            foreach (GridViewColumn column in Columns)
            {
                FrameworkElement cell;
                var dataColumn = column as GridViewDataColumn;

                if (column.CellTemplate == null && dataColumn != null && dataColumn.DataMemberBinding != null)
                {
                    var text = new TextBlock();
                    text.SetBinding(TextBlock.TextProperty, dataColumn.DataMemberBinding);
                    cell = text;
                }
                else
                {
                    cell = new ContentPresenter { Content = item, ContentTemplate = column.CellTemplate };
                }

                // The first cell gives up the indent of the row's level so the columns line up.
                cell.Width = Math.Max(0, column.Width - (cells.Children.Count == 0 ? level * LevelIndent : 0));
                cell.SetBinding(VisibilityProperty, new Binding(nameof(GridViewColumn.IsVisible)) { Source = column, Converter = new BooleanToVisibilityConverter() });
                cells.Children.Add(cell);
            }

            return cells;
        }

        private bool IsShown(object item)
        {
            if (FilterDescriptors.All(descriptor => descriptor.SatisfiesFilter(item)))
            {
                return true;
            }

            var binding = ChildTableDefinitions.Count > 0 ? ChildTableDefinitions[0].ItemsSource : null;
            var children = binding == null ? null : GetPropertyValue(item, binding.Path.Path) as IEnumerable;
            return children != null && children.Cast<object>().Any(IsShown);
        }

        private void ApplyFilter(ItemsControl control)
        {
            control.Items.Filter = FilterDescriptors.Count == 0 ? null : new Predicate<object>(IsShown);

            foreach (TreeListViewRow row in Rows(control))
            {
                ApplyFilter(row);
            }
        }

        private void SetExpanded(object item, bool expanded)
        {
            _itemsToExpand.Remove(item);

            var row = FindRow(this, item);
            if (row != null)
            {
                row.SetCurrentValue(TreeViewItem.IsExpandedProperty, expanded);
            }
            else if (expanded)
            {
                _itemsToExpand.Add(item);
            }
        }

        private static TreeListViewRow FindRow(ItemsControl control, object item)
        {
            foreach (TreeListViewRow row in Rows(control))
            {
                var found = Equals(row.Item, item) ? row : FindRow(row, item);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The rows that exist for the items of control.
        /// </summary>
        private static IEnumerable<TreeListViewRow> Rows(ItemsControl control)
        {
            return control.Items.Cast<object>()
                .Select(item => control.ItemContainerGenerator.ContainerFromItem(item) as TreeListViewRow)
                .Where(row => row != null);
        }
    }

    /// <summary>
    /// A row of a tree list view; Item is the data item it shows.
    /// </summary>
    public class RadRowItem : TreeViewItem
    {
        public object Item { get; internal set; }
    }

    /// <summary>
    /// Says where a row's children come from: ItemsSource is a binding on the row's item.
    /// </summary>
    public class TreeListViewTableDefinition
    {
        public Binding ItemsSource { get; set; }
    }

    /// <summary>
    /// A column of a tree list view: a header over one cell in every row.
    /// </summary>
    public class GridViewColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(GridViewColumn));

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            nameof(IsVisible), typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));

        private IColumnFilterDescriptor _columnFilterDescriptor;

        public GridViewColumn()
        {
            Width = 100;
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// The name the column is found by in the Columns collection.
        /// </summary>
        public string UniqueName { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// Shows the cell, with the row's item as its content.
        /// </summary>
        public DataTemplate CellTemplate { get; set; }

        /// <summary>
        /// The filter on this column's values, made on first use.
        /// </summary>
        public IColumnFilterDescriptor ColumnFilterDescriptor
        {
            get
            {
                if (_columnFilterDescriptor == null)
                {
                    _columnFilterDescriptor = new ColumnFilterDescriptor(this);
                }

                return _columnFilterDescriptor;
            }
        }

        /// <summary>
        /// The value this column shows for item; null for a column not bound to a member.
        /// </summary>
        internal virtual object GetCellValue(object item)
        {
            return null;
        }
    }

    /// <summary>
    /// A column showing the member of the row's item that DataMemberBinding names.
    /// </summary>
    public class GridViewDataColumn : GridViewColumn
    {
        public Binding DataMemberBinding { get; set; }

        internal override object GetCellValue(object item)
        {
            return DataMemberBinding == null ? null : RadTreeListView.GetPropertyValue(item, DataMemberBinding.Path.Path);
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>
        /// The column with this UniqueName, or null.
        /// </summary>
        public GridViewColumn this[string uniqueName]
        {
            get { return this.FirstOrDefault(column => column.UniqueName == uniqueName); }
        }
    }
}

namespace Telerik.Windows.Controls.TreeListView
{
    /// <summary>
    /// A row of a RadTreeListView; its child rows are TreeListViewRows one level deeper.
    /// </summary>
    public class TreeListViewRow : RadRowItem
    {
        internal RadTreeListView Owner;

        internal int Level;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewRow;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            Owner.PrepareRow((TreeListViewRow)element, item, Level + 1);
        }

        /// <summary>
        /// A single click selects the row. A double click is left to the tree list view's own
        /// handlers rather than toggling the row.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                base.OnMouseLeftButtonDown(e);
            }
        }
    }
}
