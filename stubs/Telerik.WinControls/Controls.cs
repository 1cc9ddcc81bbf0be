// Stand-in for Telerik UI for WinForms, which is not served: RadListControl, RadGridView, RadCheckBox
// and the CSV export, with only the members the admin app uses, built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position)
        {
            Position = position;
        }

        public int Position { get; private set; }
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI
{
    public class RadListDataItem
    {
        public RadListDataItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>A list box of RadListDataItem.</summary>
    public class RadListControl : ListBox
    {
        public new RadListDataItem SelectedItem
        {
            get { return base.SelectedItem as RadListDataItem; }
            set { base.SelectedItem = value; }
        }

        public new event PositionChangedEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new PositionChangedEventArgs(SelectedIndex));
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(CheckState toggleState)
        {
            ToggleState = toggleState;
        }

        public CheckState ToggleState { get; private set; }
    }

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);

    public class RadCheckBox : CheckBox
    {
        public event StateChangedEventHandler ToggleStateChanged;

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (ToggleStateChanged != null)
                ToggleStateChanged(this, new StateChangedEventArgs(CheckState));
        }
    }

    /// <summary>A grid row: a data row, or one of the grid's own rows.</summary>
    public class GridViewRowInfo
    {
        private readonly DataGridViewRow _row;

        public GridViewRowInfo(DataGridViewRow row)
        {
            _row = row;
        }

        public DataGridViewCellCollection Cells { get { return _row.Cells; } }
    }

    public class GridViewNewRowInfo : GridViewRowInfo
    {
        public GridViewNewRowInfo(DataGridViewRow row) : base(row)
        {
        }
    }

    public class GridViewTableHeaderRowInfo : GridViewRowInfo
    {
        public GridViewTableHeaderRowInfo() : base(null)
        {
        }
    }

    public class GridViewGroupRowInfo : GridViewRowInfo
    {
        public GridViewGroupRowInfo() : base(null)
        {
        }
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row)
        {
            Row = row;
        }

        public GridViewRowInfo Row { get; private set; }
    }

    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);

    /// <summary>A read-only grid that binds any sequence (a LINQ query too), with a column per property.</summary>
    public class RadGridView : DataGridView
    {
        public RadGridView()
        {
            ReadOnly = true;
            AllowUserToAddRows = false;
        }

        public new object DataSource
        {
            get { return base.DataSource; }
            set
            {
                var query = value as IQueryable;
                if (query == null)
                {
                    base.DataSource = value;
                    return;
                }
                var rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(query.ElementType));
                foreach (var row in query)
                    rows.Add(row);
                base.DataSource = rows;
            }
        }

        public new GridViewRowInfo CurrentRow
        {
            get { return RowInfo(base.CurrentRow); }
        }

        public new event GridViewCellEventHandler CellClick;

        protected override void OnCellClick(DataGridViewCellEventArgs e)
        {
            base.OnCellClick(e);
            if (CellClick != null)
                CellClick(this, new GridViewCellEventArgs(e.RowIndex < 0 ? new GridViewTableHeaderRowInfo() : RowInfo(Rows[e.RowIndex])));
        }

        private static GridViewRowInfo RowInfo(DataGridViewRow row)
        {
            if (row == null)
                return null;
            return row.IsNewRow ? new GridViewNewRowInfo(row) : new GridViewRowInfo(row);
        }
    }
}

namespace Telerik.WinControls.UI.Export
{
    public enum HiddenOption
    {
        DoNotExport,
        ExportAlways
    }

    public enum SummariesOption
    {
        ExportAll,
        DoNotExport
    }

    /// <summary>Writes a grid's columns and rows to a CSV file.</summary>
    public class ExportToCSV
    {
        private readonly RadGridView _grid;

        public ExportToCSV(RadGridView grid)
        {
            _grid = grid;
            FileExtension = "csv";
        }

        public HiddenOption HiddenColumnOption { get; set; }
        public HiddenOption HiddenRowOption { get; set; }
        public SummariesOption SummariesExportOption { get; set; }
        public string FileExtension { get; set; }

        /// <summary>Writes to fileName with FileExtension added.</summary>
        public void RunExport(string fileName)
        {
            var columns = _grid.Columns.Cast<DataGridViewColumn>()
                .Where(c => c.Visible || HiddenColumnOption == HiddenOption.ExportAlways).OrderBy(c => c.DisplayIndex).ToList();
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns.Select(c => Field(c.HeaderText))));
            foreach (DataGridViewRow row in _grid.Rows)
            {
                if (row.IsNewRow || (!row.Visible && HiddenRowOption == HiddenOption.DoNotExport))
                    continue;
                csv.AppendLine(string.Join(",", columns.Select(c => Field(Convert.ToString(row.Cells[c.Index].Value)))));
            }
            File.WriteAllText(fileName + "." + FileExtension, csv.ToString());
        }

        private static string Field(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
