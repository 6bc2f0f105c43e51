// Stands in for the outside library's grid measuring: the sizes of a shown data grid, stored with
// the report settings so that a report can lay the grid out again.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace dmslib
{
    public static class ConvertDataGrid
    {
        public struct DataGridProperties
        {
            public double[] ColumnWidths;
            public double Width;
            public double Height;
            public double RowHeight;
            public int RowCount;
        }

        /// <summary>
        /// Measures the visible columns from firstColumn on and the rows from firstRow on; false when
        /// there is no such column.
        /// </summary>
        public static bool GetProperties(DataGrid dataGrid, int firstColumn, int firstRow, ref DataGridProperties properties)
        {
            var widths = new List<double>();
            for (int i = firstColumn; i < dataGrid.Columns.Count; i++)
            {
                if (dataGrid.Columns[i].Visibility == Visibility.Visible) widths.Add(dataGrid.Columns[i].ActualWidth);
            }
            if (widths.Count == 0) return false;
            var row = dataGrid.ItemContainerGenerator.ContainerFromIndex(firstRow) as DataGridRow;
            properties.ColumnWidths = widths.ToArray();
            properties.Width = dataGrid.ActualWidth;
            properties.Height = dataGrid.ActualHeight;
            properties.RowHeight = row != null ? row.ActualHeight : dataGrid.MinRowHeight;
            properties.RowCount = System.Math.Max(0, dataGrid.Items.Count - firstRow);
            return true;
        }
    }
}
