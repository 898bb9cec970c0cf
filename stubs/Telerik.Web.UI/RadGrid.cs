// Stand-in for the grid of the commercial Telerik.Web.UI suite, which no registry here serves.
// It holds only the members that CommonOperation calls and what a page needs to build them,
// on plain collections and System.Web's own controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum GridKnownFunction
    {
        NoFilter,
        Contains,
        EqualTo
    }

    public enum GridItemType
    {
        Item,
        FilteringItem
    }

    public class GridColumn
    {
        public string UniqueName { get; set; }
        public string HeaderText { get; set; }
        public bool Visible { get; set; } = true;
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
        public bool AutoPostBackOnFilter { get; set; }
        public GridKnownFunction CurrentFilterFunction { get; set; }
    }

    /// <summary>
    /// A new menu lists every filter function the grid knows.
    /// </summary>
    public class GridFilterMenu
    {
        public List<string> Items { get; } = Enum.GetNames(typeof(GridKnownFunction)).ToList();
    }

    public class GridScrollingSettings
    {
        public Unit ScrollHeight { get; set; }
    }

    public class GridClientSettings
    {
        public GridScrollingSettings Scrolling { get; } = new GridScrollingSettings();
    }

    public class RadGrid
    {
        public RadGrid()
        {
            MasterTableView = new GridTableView(this);
        }

        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public GridFilterMenu FilterMenu { get; } = new GridFilterMenu();
        public int PageSize { get; set; } = 10;
        public GridClientSettings ClientSettings { get; } = new GridClientSettings();
        public GridTableView MasterTableView { get; }
    }

    /// <summary>
    /// The grid's table: its Rows are the grid's items.
    /// </summary>
    public class GridTableView : Table
    {
        public GridTableView(RadGrid ownerGrid)
        {
            OwnerGrid = ownerGrid;
        }

        public RadGrid OwnerGrid { get; }

        public GridItem[] GetItems(GridItemType itemType)
        {
            return Rows.OfType<GridItem>().Where(item => item.ItemType == itemType).ToArray();
        }
    }

    public class GridItem : TableRow
    {
        public GridItem(GridTableView ownerTableView, GridItemType itemType)
        {
            OwnerTableView = ownerTableView;
            ItemType = itemType;
        }

        public GridTableView OwnerTableView { get; }
        public GridItemType ItemType { get; }
    }

    public class GridFilteringItem : GridItem
    {
        public GridFilteringItem(GridTableView ownerTableView)
            : base(ownerTableView, GridItemType.FilteringItem)
        { }

        /// <summary>
        /// The cell at the position of the column with this UniqueName in the grid's columns.
        /// </summary>
        public TableCell this[string columnUniqueName]
        {
            get { return Cells[OwnerTableView.OwnerGrid.Columns.FindIndex(column => column.UniqueName == columnUniqueName)]; }
        }
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; }
    }
}
