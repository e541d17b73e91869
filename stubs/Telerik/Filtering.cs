// Stand-in for Telerik UI for WPF: the column filters of the tree list view.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Windows.Data;

namespace Telerik.Windows.Data
{
    public interface IFilterDescriptor
    {
        bool SatisfiesFilter(object dataItem);
    }

    public interface IDistinctValuesFilterDescriptor
    {
        void AddDistinctValue(object value);
    }

    public class CompositeFilterDescriptorCollection : ObservableCollection<IFilterDescriptor>
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// The filter of one column. Clear drops its distinct values.
    /// </summary>
    public interface IColumnFilterDescriptor : IFilterDescriptor
    {
        IDistinctValuesFilterDescriptor DistinctFilter { get; }

        void Clear();
    }

    /// <summary>
    /// Accepts an item whose value in the column is one of the distinct values added, or any item
    /// while none are added.
    /// </summary>
    internal class ColumnFilterDescriptor : IColumnFilterDescriptor, IDistinctValuesFilterDescriptor
    {
        private readonly GridViewColumn _column;
        private readonly List<object> _distinctValues = new List<object>();

        public ColumnFilterDescriptor(GridViewColumn column)
        {
            _column = column;
        }

        public IDistinctValuesFilterDescriptor DistinctFilter
        {
            get { return this; }
        }

        public void AddDistinctValue(object value)
        {
            _distinctValues.Add(value);
        }

        public void Clear()
        {
            _distinctValues.Clear();
        }

        public bool SatisfiesFilter(object dataItem)
        {
            return _distinctValues.Count == 0 || _distinctValues.Contains(_column.GetCellValue(dataItem));
        }
    }
}
