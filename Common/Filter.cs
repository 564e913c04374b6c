/*
 * The user types field names and values into an editable grid. The apply button commits any open
 * edit and drops rows with no name. It turns the remaining rows into FilterValue objects and
 * raises Applied with them, so a list can query the server.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cardio.Common
{
    public class FilterEventArgs : EventArgs
    {
        public FilterValue[] Values { get; set; }
    }

    /// <summary>
    /// Rows of a field name and a value; Apply raises Applied with the rows whose name is filled in.
    /// </summary>
    public class Filter : UserControl
    {
        private readonly ObservableCollection<Row> rows = new ObservableCollection<Row>();

        public Filter()
        {
            DataGrid grid = new DataGrid { ItemsSource = rows, AutoGenerateColumns = false };
            grid.Columns.Add(new DataGridTextColumn { Header = "Поле", Binding = new Binding("Name") });
            grid.Columns.Add(new DataGridTextColumn { Header = "Значение", Binding = new Binding("Value") });
            Button apply = new Button { Content = "Применить" };
            apply.Click += (sender, e) =>
            {
                // Commits a cell that is still being edited, so the last typed value is part of
                // the filter.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                // A missing value becomes "", because Service.GetRange escapes each value with
                // Uri.EscapeDataString, which throws on null; a row "gender" with no value becomes
                // gender=.
                FilterValue[] values = rows.Where(row => !string.IsNullOrEmpty(row.Name)).Select(row => new FilterValue { Field = new FilterField { Name = row.Name }, Value = row.Value ?? "" }).ToArray();
                Applied?.Invoke(this, new FilterEventArgs { Values = values });
            };
            DockPanel panel = new DockPanel();
            // The button is docked at the bottom and added first, so the grid, added last, fills
            // the rest of the DockPanel.
            DockPanel.SetDock(apply, Dock.Bottom);
            panel.Children.Add(apply);
            panel.Children.Add(grid);
            Content = panel;
        }

        public event EventHandler<FilterEventArgs> Applied;

        public class Row
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
