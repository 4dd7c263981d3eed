// Stands in for DevExpress XtraGrid (GridControl, GridView, GridColumn, hit info) as a DataGridView showing its data source's rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    // Holds the designer's repository items (editors from the other DevExpress stand-in); the grid only keeps them.
    public class RepositoryItemCollection : List<object> { }
    public class ViewRepositoryCollection : List<BaseView> { }

    public class GridControl : DataGridView
    {
        object dataSource;
        GridView mainView;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            MultiSelect = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            BackgroundColor = SystemColors.Window;
            // the view's events come from the grid's
            CellDoubleClick += (s, e) => mainView?.RaiseDoubleClick(e);
            MouseDown += (s, e) => mainView?.RaiseMouseDown(e);
            CellPainting += (s, e) => { if (e.ColumnIndex >= 0 && Columns[e.ColumnIndex].Tag is GridColumn c) mainView?.RaiseCustomDrawCell(new RowCellCustomDrawEventArgs(c)); };
        }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();

        public GridView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value != null && !ViewCollection.Contains(value)) ViewCollection.Add(value);
                if (value != null && value.GridControl != this) value.GridControl = this;
                Rebind();
            }
        }

        public new object DataSource { get => dataSource; set { dataSource = value; Rebind(); } }

        // Builds the visible columns from the view (or from the data source when the view has none) and binds the rows, sorted by the view's SortInfo.
        internal void Rebind()
        {
            var view = mainView;
            if (view != null)
            {
                ColumnHeadersVisible = view.OptionsView.ShowColumnHeaders;
                RowHeadersVisible = view.OptionsView.ShowIndicator;
            }
            PropertyDescriptorCollection props = dataSource == null ? null : ListBindingHelper.GetListItemProperties(dataSource);
            base.DataSource = null;
            Columns.Clear();
            var cols = view == null ? new List<GridColumn>() : view.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ToList();
            if (cols.Count == 0 && props != null)
                foreach (PropertyDescriptor p in props)
                    Columns.Add(new DataGridViewTextBoxColumn { Name = p.Name, DataPropertyName = p.Name, HeaderText = p.DisplayName, ReadOnly = true });
            foreach (var c in cols)
                Columns.Add(new DataGridViewTextBoxColumn
                {
                    Name = string.IsNullOrEmpty(c.Name) ? c.FieldName : c.Name,
                    DataPropertyName = c.FieldName,
                    HeaderText = c.Caption ?? c.FieldName,
                    ReadOnly = !c.OptionsColumn.AllowEdit || c.OptionsColumn.ReadOnly,
                    Tag = c
                });
            if (dataSource == null) return;
            object bound = dataSource;
            var list = ListBindingHelper.GetList(dataSource) as IList;
            // Only the first sort entry that names a field is applied, and ITypedList lists such
            // as the Excel stub's DataView stay unsorted; DevExpress sorts by every SortInfo
            // entry.
            var sort = view?.SortInfo.FirstOrDefault(s => s.Column?.FieldName != null);
            var pd = sort == null || props == null ? null : props.Find(sort.Column.FieldName, true);
            if (list != null && pd != null && !(list is ITypedList))
            {
                var items = list.Cast<object>().ToList();
                var ordered = (sort.Descending ? items.OrderByDescending(o => pd.GetValue(o), Comparer<object>.Default) : items.OrderBy(o => pd.GetValue(o), Comparer<object>.Default)).ToList();
                var arr = Array.CreateInstance(ListBindingHelper.GetListItemType(dataSource), ordered.Count);
                for (int i = 0; i < ordered.Count; i++) arr.SetValue(ordered[i], i);
                bound = arr;
            }
            base.DataSource = bound;
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
    }

    public class GridColumn : Component
    {
        int visibleIndex = -1;
        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get => visibleIndex; set { visibleIndex = value; Visible = value >= 0; } }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        /// <summary>
        /// Stored but never used, so cells show plain text; DevExpress edits and paints the
        /// column's cells with this repository item.
        /// </summary>
        public object ColumnEdit { get; set; }
    }

    public class GridColumnCollection : List<GridColumn> { }

    public class GridColumnSortInfo
    {
        // The order is DevExpress.Data.ColumnSortOrder, defined in the other DevExpress stand-in; it is taken as an Enum to keep this assembly free of it.
        public GridColumnSortInfo(GridColumn column, Enum sortOrder) { Column = column; SortOrder = sortOrder; }
        public GridColumn Column { get; }
        public Enum SortOrder { get; }
        internal bool Descending => SortOrder?.ToString() == "Descending";
    }

    public class GridColumnSortInfoCollection : List<GridColumnSortInfo> { }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        GridControl grid;
        public string Name { get; set; }
        public GridControl GridControl
        {
            get => grid;
            set { grid = value; if (value != null && value.MainView != this && this is GridView g) value.MainView = g; }
        }
        /// <summary>
        /// BeginInit does nothing here; DevExpress suspends view updates until EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() => grid?.Rebind();
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>
    /// Carries only the column; DevExpress's arguments also give the row handle, cell value,
    /// graphics and a Handled flag.
    /// </summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    public class GridOptionsView
    {
        public bool ShowColumnHeaders { get; set; } = true;
        /// <summary>
        /// Never read, so no group panel is ever shown; in DevExpress this default of true shows
        /// one.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
    }

    public class GridView : BaseView
    {
        const int InvalidRowHandle = int.MinValue;
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public GridColumnSortInfoCollection SortInfo { get; } = new GridColumnSortInfoCollection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        /// <summary>
        /// Raised only from the grid's CellDoubleClick, so a double-click outside a cell raises
        /// nothing; DevExpress raises it for a double-click anywhere in the view.
        /// </summary>
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseDown;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        internal void RaiseDoubleClick(EventArgs e) => DoubleClick?.Invoke(this, e);
        internal void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        internal void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e) => CustomDrawCell?.Invoke(this, e);

        /// <summary>
        /// Read-only here; DevExpress also lets code set FocusedRowHandle to move the focus.
        /// </summary>
        public int FocusedRowHandle => GridControl?.CurrentCell?.RowIndex ?? InvalidRowHandle;

        public object GetRow(int rowHandle)
        {
            var g = GridControl;
            return g != null && rowHandle >= 0 && rowHandle < g.Rows.Count ? g.Rows[rowHandle].DataBoundItem : null;
        }

        public GridHitInfo CalcHitInfo(Point pt)
        {
            var hit = GridControl?.HitTest(pt.X, pt.Y);
            // Carries only the row handle; DevExpress's hit info also names the column and the
            // part of the view that was hit.
            return new GridHitInfo(hit != null && hit.RowIndex >= 0 ? hit.RowIndex : InvalidRowHandle);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public GridHitInfo(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }
}

// Imported by the regions without using a type from them.
namespace DevExpress.XtraGrid.Views.Card { public class CardView : DevExpress.XtraGrid.Views.Base.BaseView { } }
namespace DevExpress.XtraGrid.Views.Layout { public class LayoutView : DevExpress.XtraGrid.Views.Base.BaseView { } }
namespace DevExpress.XtraGrid.Views.Tile { public class TileView : DevExpress.XtraGrid.Views.Base.BaseView { } }
