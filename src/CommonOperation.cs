/*
 * Helpers for ASP.NET pages that use Telerik RadGrid and RadComboBox, plus DataTable utilities.
 * The Init handlers empty a grid's filter menu and set every column to post back on filter, with
 * Contains as the default. The ItemCreated handlers then resize each filter text box to its
 * column's header width and hide the second control in each filter cell. The combobox fillers
 * serve load-on-demand requests one page of DataTable rows at a time. The DataTable helpers drop
 * or rename columns to match a grid, find rows, and remove rows whose key columns repeat.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Telerik.Web.UI;

using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;
using System.ComponentModel;


namespace CalvaDor.Common
{
    public class CommonOperation
    {
        /// <summary>
        /// Acts only on the filter row. In a cell with two or more controls, the first control is
        /// resized if it is a TextBox and hidden if it is a CheckBox, and the second is always
        /// hidden. The new width is the header width less 20 px, so a 120 px header gives a 100 px
        /// box, and an unset width of 0 gives Math.Abs(-20) = 20 px. Cells with fewer controls get
        /// a non-breaking-space literal. Any exception ends the loop quietly, and cells already
        /// handled keep their changes.
        /// </summary>
        public static void TelerikGridView_ItemCreated(RadGrid gridview, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridFilteringItem)
                {
                    GridFilteringItem filteritem = (GridFilteringItem)e.Item;
                    // columnNo advances for each filter cell, text box or check box, so it indexes
                    // gridview.Columns by counting filter cells.
                    int columnNo = 0;
                    foreach (TableCell cell in filteritem.Cells)
                    { 
                        if (cell.Controls.Count >= 2)
                        {
                            if (cell.Controls[0].GetType() == typeof(TextBox))
                            {
                                ((TextBox)cell.Controls[0]).Width = Unit.Pixel(Math.Abs(Convert.ToInt32(gridview.Columns[columnNo].HeaderStyle.Width.Value) - 20));   /// Set filtervak nieuwe breedte
                            }
                            else if (cell.Controls[0].GetType() == typeof(CheckBox))     {
                                cell.Controls[0].Visible = false;
                            }
                            cell.Controls[1].Visible = false;                           ////  verwijder filter is voorwaarde
                            columnNo++;
                        }                       
                        else      
                        {
                            Literal newCtrl = new Literal { Text = "&nbsp;" };
                            cell.Controls.Add(newCtrl);
                        }
              
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// skipFilterPositions holds 1-based positions, counted over the filter cells that have
        /// controls. IsSkipPosition compares them with the 0-based columnNo. A skipped cell has its
        /// first control hidden and a space literal appended. Any other cell's first control is
        /// cast to TextBox and sized from gridview.Columns[columnNo + 1]; a non-TextBox there
        /// throws, which ends the loop. Cells with exactly one control only advance the count, and
        /// empty cells get the space literal without advancing it.
        /// </summary>
        public static void TelerikGridView_ItemCreated(RadGrid gridview, GridItemEventArgs e, int[] skipFilterPositions)
        {
            try
            {
                GridFilteringItem filteritem = e.Item as GridFilteringItem;
                if (filteritem != null)
                {
                    int columnNo = 0;
                    foreach (TableCell cell in filteritem.Cells)
                    {
                        if (cell.Controls.Count >= 2)
                        {
                            if (!IsSkipPosition(ref columnNo, skipFilterPositions))
                            {
                                ((TextBox)cell.Controls[0]).Width = Unit.Pixel(Math.Abs(Convert.ToInt32(gridview.Columns[columnNo + 1].HeaderStyle.Width.Value) - 20));   /// Set filtervak nieuwe breedte
                            }
                            else
                            {
                                cell.Controls[0].Visible = false;
                                Literal newCtrl = new Literal { Text = "&nbsp;" };
                                cell.Controls.Add(newCtrl);
                            }
                            cell.Controls[1].Visible = false;   ////  verwijder filter is voorwaarde combobox  **** afhankelijk van plaats filtervoorwaarde ***
                            columnNo++;
                        }

                        else if (cell.Controls.Count == 1)
                        {
                            columnNo++;
                        }


                        else
                        {
                            Literal newCtrl = new Literal { Text = "&nbsp;" };
                            cell.Controls.Add(newCtrl);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Shifts the 0-based pos to 1-based before comparing, so with skipPositions {1, 3}, pos 0
        /// and pos 2 match and pos 1 does not. pos is passed by ref but is never changed here. A
        /// null array throws, and the calling handler swallows the exception.
        /// </summary>
        public static bool IsSkipPosition(ref int pos, int[] skipPositions)
        {
            foreach (int position in skipPositions)
            {
                if ((pos + 1) == position)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// RemoveAt(0) repeats until the menu is empty, because each removal shifts the rest down
        /// and i never changes. Every column posts back on filter, and a column with no filter
        /// function gets Contains.
        /// </summary>
        public static void TelerikGridView_Init(RadGrid gridview, EventArgs e)
        {
            try
            {
                GridFilterMenu filter_menu = gridview.FilterMenu;
                int i = 0;
                while (i < filter_menu.Items.Count)
                {
                    filter_menu.Items.RemoveAt(i);
                }
                foreach (GridColumn column in gridview.Columns)
                {
                    column.AutoPostBackOnFilter = true;
                    if (column.CurrentFilterFunction == GridKnownFunction.NoFilter) column.CurrentFilterFunction = GridKnownFunction.Contains;

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Performs the same steps as TelerikGridView_Init: empties the filter menu, turns on
        /// postback on filter for each column, and replaces NoFilter with Contains.
        /// </summary>
        public static void TelerikGridViewInitFilter(RadGrid gridview, EventArgs e)
        {
            try
            {
                GridFilterMenu filter_menu = gridview.FilterMenu;
                int i = 0;
                while (i < filter_menu.Items.Count)
                {
                    filter_menu.Items.RemoveAt(i);
                }
                foreach (GridColumn column in gridview.Columns)
                {
                    column.AutoPostBackOnFilter = true;
                    if (column.CurrentFilterFunction == GridKnownFunction.NoFilter)
                        column.CurrentFilterFunction = GridKnownFunction.Contains;
                }
            }
            catch (Exception)
            {
            }
        }


        public static void RemoveExcessColumns(ref DataTable table, RadGrid grid)
        {
            RemoveExcessColumns(ref table, grid, false);
        }

        /// <summary>
        /// A grid column counts if it is visible, or always when showInvisibleColumns is true. Each
        /// table column whose name is not the UniqueName of a counted grid column is removed. Each
        /// kept column is renamed to that grid column's HeaderText, or to its UniqueName when the
        /// header is empty. The table is changed in place.
        /// </summary>
        public static void RemoveExcessColumns(ref DataTable table, RadGrid grid, bool showInvisibleColumns)
        {
            Dictionary<string, string> RadGridColumnCollector = new Dictionary<string, string>(grid.Columns.Count);
            foreach (GridColumn column in grid.Columns) {
                if (showInvisibleColumns || column.Visible)
                {
                    if (!String.IsNullOrEmpty(column.HeaderText))
                        RadGridColumnCollector.Add(column.UniqueName, column.HeaderText);
                    else
                        RadGridColumnCollector.Add(column.UniqueName, column.UniqueName);
                }
            }

            // Loops over a clone's columns, which is a schema-only copy, so that columns can be
            // removed from table itself while the loop runs.
            foreach (DataColumn column in table.Clone().Columns) {
                if (!RadGridColumnCollector.ContainsKey(column.ColumnName))
                {
                    table.Columns.Remove(column.ColumnName);
                }
                else
                {
                    try	{
                        table.Columns[column.ColumnName].ColumnName = RadGridColumnCollector[column.ColumnName];
                    }
                    catch (System.Data.DuplicateNameException)
                    {
                        // The header is already used by another column, so this tries header + 1
                        // through header + 5 and takes the first free name: Naam becomes Naam1 if
                        // only Naam is taken. If all five are taken, the column keeps its old
                        // name.
                        for (int i = 1; i <= 5; i++)
                        {
                            string columnNameReplace = RadGridColumnCollector[column.ColumnName]  + i.ToString();
                            if (!table.Columns.Contains(columnNameReplace))
                            {                                
                                table.Columns[column.ColumnName].ColumnName = columnNameReplace;
                                break;
                            }
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        table.Columns[column.ColumnName].ColumnName = "NN";
                    }
                }
            }
            // Marks every row Unchanged and drops any row already marked Deleted.
            table.AcceptChanges();
        }


        /// <summary>
        /// With a primary key, Rows.Find looks up value in the key, fieldname is unused, and the
        /// result has zero or one row; the key must be a single column for one value to fit.
        /// Without a key, every row is scanned and row[fieldname].ToString() is compared exactly
        /// with value. So DBNull cells match an empty string, and numbers match their
        /// current-culture text.
        /// </summary>
        public static List<DataRow> RowFind(System.Data.DataTable dt, string fieldname,string value)
        {
            if (dt.PrimaryKey != null && dt.PrimaryKey.Length != 0)
            {
                DataRow row = dt.Rows.Find(value);
                if (row != null)
                {
                    return new List<DataRow> {row};
                }
                else
                {
                    return new List<DataRow>();
                }
            }
            else
            {
                List<DataRow> rowsFound = new List<DataRow>();
                foreach (DataRow row in dt.Rows)
                {
                    if (row[fieldname].ToString() == value)
                        rowsFound.Add(row);
                }
                return rowsFound;
            }
        }

        public static void FillRadCombobox(RadComboBox rcb, RadComboBoxItemsRequestedEventArgs e, DataTable dt, string textColumnName, string valueColumnName)
        {
            FillRadCombobox(rcb,e,dt,textColumnName,valueColumnName, 100);
        }

        /// <summary>
        /// e.NumberOfItems is how many items the combobox already holds, and it is used as the row
        /// offset. With 230 rows, 100 per request and NumberOfItems 200, rows 200 to 229 are added,
        /// EndOfItems becomes true, and the message reads Items 1-230 out of 230. itemsPerRequest 0
        /// becomes 25. Any exception, such as a missing column, sets the message to Geen
        /// resultaten, and items added before the exception stay.
        /// </summary>
        public static void FillRadCombobox(RadComboBox rcb, RadComboBoxItemsRequestedEventArgs e, DataTable dt, string textColumnName, string valueColumnName, int itemsPerRequest)
        {
            if (itemsPerRequest == 0)
                itemsPerRequest = 25;

            try
            {
                // Resets the server-side list, so rcb.Items ends up holding only this page's rows.
                rcb.SelectedIndex = -1;
                rcb.Text = "";
                rcb.Items.Clear();

                int itemOffSet = e.NumberOfItems;
                int endOffSet = itemOffSet + itemsPerRequest;
                if (endOffSet > dt.Rows.Count)
                    endOffSet = dt.Rows.Count;
                e.EndOfItems = endOffSet == dt.Rows.Count;

                for (int i = itemOffSet; i < endOffSet; i++)
                {
                    rcb.Items.Add(new RadComboBoxItem(dt.Rows[i][textColumnName].ToString(), dt.Rows[i][valueColumnName].ToString()));
                }
                e.Message = dt.Rows.Count > 0 ?
                    string.Format("Items <b>1</b>-<b>{0}</b> out of <b>{1}</b>", endOffSet, dt.Rows.Count) : "Geen resultaten";
            }
            catch
            {
                e.Message = "Geen resultaten";
            }
        }


        public static void FillRadComboboxWithEmptyRow(RadComboBox rcb, RadComboBoxItemsRequestedEventArgs e, DataTable dt, string textColumnName, string valueColumnName, int itemsPerRequest)
        {
            if (itemsPerRequest == 0)
                itemsPerRequest = 25;

            try
            {
                rcb.SelectedIndex = -1;
                rcb.Text = "";
                rcb.Items.Clear();

                // The blank item has value "0", so callers can read "0" as no selection. It comes
                // first, on the first request only; the client's count includes it.
                if (e.NumberOfItems == 0)
                    rcb.Items.Add(new RadComboBoxItem("", "0"));

                // The blank item takes one of the client's counted slots, so the row offset is one
                // less than the count. On the first request, NumberOfItems 0 gives offset 0: the
                // blank item plus rows 0-24 at 25 per request, 26 items in all. On the next
                // request, NumberOfItems 26 gives offset 25. The message counts rows only, not the
                // blank item.
                int itemOffSet = Math.Max(e.NumberOfItems - 1, 0);
                int endOffSet = itemOffSet + itemsPerRequest;
                if (endOffSet > dt.Rows.Count)
                    endOffSet = dt.Rows.Count;
                e.EndOfItems = endOffSet == dt.Rows.Count;

                for (int i = itemOffSet; i < endOffSet; i++)
                {
                    rcb.Items.Add(new RadComboBoxItem(dt.Rows[i][textColumnName].ToString(), dt.Rows[i][valueColumnName].ToString()));
                }
                e.Message = dt.Rows.Count > 0 ?
                    string.Format("Items <b>1</b>-<b>{0}</b> out of <b>{1}</b>", endOffSet, dt.Rows.Count) : "Geen resultaten";
            }
            catch
            {
                e.Message = "Geen resultaten";
            }
        }
        

        public static void SetGridHeight(int numberOfRows, RadGrid grid)
        {
            SetGridHeight(numberOfRows, 28, grid);           
        }

        /// <summary>
        /// The scroll height is numberOfRows times rowHeight, so 10 rows at the default 28 px give
        /// 280 px. PageSize is raised to numberOfRows when it is smaller and is never lowered, so a
        /// page holds at least the rows the height allows for. Exceptions are swallowed.
        /// </summary>
        public static void SetGridHeight(int numberOfRows, int rowHeight, RadGrid grid)
        {
            try
            {
                if (grid.PageSize < numberOfRows)
                {
                    grid.PageSize = numberOfRows;
                }

                grid.ClientSettings.Scrolling.ScrollHeight = Unit.Pixel(numberOfRows * rowHeight);
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Returns the text of the first control in columnName's cell, taken from the first filter
        /// row where that control is a TextBox. Filter rows where the lookup or the cast fails are
        /// skipped. If none succeed, including when the grid has no filter row, it throws
        /// ArgumentException.
        /// </summary>
        public static string GetFilterItemValue(string columnName, RadGrid radGrid)
        {
            string filterValue;
            foreach (GridFilteringItem filterItem in radGrid.MasterTableView.GetItems(GridItemType.FilteringItem))
            {
                try
                {
                    filterValue = ((TextBox)filterItem[columnName].Controls[0]).Text;
                }
                catch (Exception)
                {
                    continue;
                }
                return filterValue;
            }
            throw new ArgumentException("Column not found in RadGrid");
        }

        /// <summary>
        /// Removes later rows whose keyColumns text equals an earlier row's, keeping the first, and
        /// returns the ids of the removed rows. Keys A, B, A with ids 1, 2, 3 leave rows 1 and 2
        /// and return [3]. An id that does not parse as int is left out of the list, but its row is
        /// still removed. With no key columns, every key is empty, so only the first row stays.
        /// </summary>
        public static List<int> GetDuplicatesFromDataTable(ref DataTable table, List<string> keyColumns, string idColumn)
        {
            List<int> returnList = new List<int>();

            // Only the keys matter, and they compare case-sensitively, so a and A differ.
            Dictionary<string, string> rowDictionary = new Dictionary<string,string>(table.Rows.Count);
            // i advances only when a row is kept, because Rows.Remove shifts the next row into
            // index i.
            for (int i = 0; i < table.Rows.Count; )
            {
                StringBuilder rowString = new StringBuilder();
                DataRow row = table.Rows[i];
                foreach (string keyColumn in keyColumns)
                {
                    // Each value is prefixed with its length, so "ab" + "c" and "a" + "bc" differ.
                    string keyValue = row[keyColumn].ToString();
                    rowString.Append(keyValue.Length).Append(':').Append(keyValue);
                }

                if (rowDictionary.ContainsKey(rowString.ToString()))
                {
                    int idValue;
                    if (int.TryParse(row[idColumn].ToString(), out idValue))
                        returnList.Add(idValue);

                    table.Rows.Remove(row);
                }
                else
                {
                    rowDictionary.Add(rowString.ToString(), string.Empty);
                    i++;
                }

            }
            return returnList;
        }

        /// <summary>
        /// Performs the same removal as GetDuplicatesFromDataTable, keeping the first row of each
        /// key, without collecting ids.
        /// </summary>
        public static void RemoveDuplicatesFromDataTable(ref DataTable table, List<string> keyColumns)
        {
            Dictionary<string, string> rowDictionary = new Dictionary<string, string>(table.Rows.Count);
            for (int i = 0; i < table.Rows.Count; )
            {
                StringBuilder rowString = new StringBuilder();
                DataRow row = table.Rows[i];
                foreach (string keyColumn in keyColumns)
                {
                    string keyValue = row[keyColumn].ToString();
                    rowString.Append(keyValue.Length).Append(':').Append(keyValue);
                }

                if (rowDictionary.ContainsKey(rowString.ToString()))
                {
                    table.Rows.Remove(row);
                }
                else
                {
                    rowDictionary.Add(rowString.ToString(), string.Empty);
                    i++;
                }

            }
        }

        /// <summary>
        /// Reads a global resource entry for the current UI culture. A missing entry gives the text
        /// No resourcevalue instead of null.
        /// </summary>
        public static string GetGlobalResourceText(string classKey, string resourceKey)
        {
            var localizedTextObject = System.Web.HttpContext.GetGlobalResourceObject(classKey, resourceKey);
            if (localizedTextObject != null)
            {
                return localizedTextObject.ToString();
            }
            else
            {
                return "No resourcevalue";
            }
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of the enum member that value names, or the member
        /// name when it has none. A member marked Description("Open order") gives Open order.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes =
            (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
    }
}
