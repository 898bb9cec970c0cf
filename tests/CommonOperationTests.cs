using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using CalvaDor.Common;
using Telerik.Web.UI;
using Xunit;

namespace CalvaDor.Common.Tests
{
    public class CommonOperationTests
    {
        /// <summary>
        /// A grid with one column per header width, named c0, c1, ...
        /// </summary>
        private static RadGrid Grid(params int[] headerWidths)
        {
            // Columns are named c0, c1, ... in argument order, the names that GetFilterItemValue
            // and the filter row's indexer look up.
            RadGrid grid = new RadGrid();
            for (int i = 0; i < headerWidths.Length; i++)
            {
                GridColumn column = new GridColumn { UniqueName = "c" + i };
                // The header width is what the filter-box widths in the ItemCreated tests are
                // compared against.
                column.HeaderStyle.Width = Unit.Pixel(headerWidths[i]);
                grid.Columns.Add(column);
            }
            return grid;
        }

        /// <summary>
        /// A cell as the grid builds it: the given controls, each filter control followed by the
        /// filter-function button.
        /// </summary>
        private static TableCell Cell(params Control[] controls)
        {
            TableCell cell = new TableCell();
            foreach (Control control in controls)
            {
                cell.Controls.Add(control);
            }
            return cell;
        }

        private static GridFilteringItem FilterRow(RadGrid grid, params TableCell[] cells)
        {
            // The row is built on the grid's own MasterTableView and added to its Rows, so
            // GetItems(FilteringItem) finds it and its indexer reaches the grid's columns through
            // OwnerTableView.OwnerGrid.
            GridFilteringItem item = new GridFilteringItem(grid.MasterTableView);
            item.Cells.AddRange(cells);
            grid.MasterTableView.Rows.Add(item);
            return item;
        }

        private static bool IsSpace(TableCell cell)
        {
            // True when the cell holds a Literal whose text is &nbsp;, the placeholder the tests
            // expect where filter controls were hidden or there were none.
            return cell.Controls.OfType<Literal>().Any(literal => literal.Text == "&nbsp;");
        }

        [Fact]
        public void ItemCreatedShapesTheFilterRowAndLeavesOtherItems()
        {
            // Three headers: 150 for an ordinary box, 999 for the checkbox, whose width is never
            // checked, and 10, which is narrower than the 20 pixels the first box loses.
            RadGrid grid = Grid(150, 999, 10);
            TextBox wide = new TextBox(), narrow = new TextBox();
            CheckBox check = new CheckBox();
            // The fourth cell has no controls and no matching grid column, yet it is still
            // expected to receive the space literal.
            GridFilteringItem row = FilterRow(grid, Cell(wide, new Button()), Cell(check, new Button()), Cell(narrow, new Button()), Cell());

            CommonOperation.TelerikGridView_ItemCreated(grid, new GridItemEventArgs(row));

            // The box ends up 20 pixels narrower than the 150-pixel header, but a 10-pixel header
            // gives 10 rather than -10.
            Assert.Equal(Unit.Pixel(130), wide.Width);
            Assert.Equal(Unit.Pixel(10), narrow.Width);
            Assert.False(check.Visible);
            // The second control in each filled cell, the filter-function button, is expected to
            // be hidden in all three.
            Assert.All(row.Cells.Cast<TableCell>().Take(3), cell => Assert.False(cell.Controls[1].Visible));
            Assert.True(IsSpace(row.Cells[3]));

            // A data item goes through the same handler, and its empty cell must stay empty, so
            // only the filtering item is reshaped.
            GridItem dataItem = new GridItem(grid.MasterTableView, GridItemType.Item);
            dataItem.Cells.Add(Cell());
            CommonOperation.TelerikGridView_ItemCreated(grid, new GridItemEventArgs(dataItem));
            Assert.Empty(dataItem.Cells[0].Controls);
        }

        [Fact]
        public void ItemCreatedWithSkipPositionsHidesThoseAndSizesTheOthersFromTheNextColumn()
        {
            // Each expected width below is 20 under one of the 150, 60 and 30 headers. No expected
            // value comes from a 999 header.
            RadGrid grid = Grid(999, 150, 999, 60, 999, 30);
            TextBox first = new TextBox(), skipped = new TextBox(), afterEmpty = new TextBox(), afterSingle = new TextBox();
            // Cell 2 is empty, and cell 4 holds a single Label with no button.
            GridFilteringItem row = FilterRow(grid,
                Cell(first, new Button()), Cell(skipped, new Button()), Cell(),
                Cell(afterEmpty, new Button()), Cell(new Label()), Cell(afterSingle, new Button()));

            // With position 2 passed as a skip position, the assertions expect cell 1's box to be
            // hidden and both cells 1 and 2 to get the space literal.
            CommonOperation.TelerikGridView_ItemCreated(grid, new GridItemEventArgs(row), new[] { 2 });

            Assert.Equal(Unit.Pixel(130), first.Width);
            Assert.False(skipped.Visible);
            Assert.True(IsSpace(row.Cells[1]));
            Assert.True(IsSpace(row.Cells[2]));
            // 40 is 60 − 20, and the next box is 30 − 20 = 10.
            Assert.Equal(Unit.Pixel(40), afterEmpty.Width);
            Assert.Equal(Unit.Pixel(10), afterSingle.Width);
            Assert.False(row.Cells[5].Controls[1].Visible);
        }

        [Fact]
        public void InitEmptiesTheFilterMenuAndDefaultsToContains()
        {
            // Both init handlers go through the same checks, each on a fresh grid.
            foreach (Action<RadGrid, EventArgs> init in new Action<RadGrid, EventArgs>[] { CommonOperation.TelerikGridView_Init, CommonOperation.TelerikGridViewInitFilter })
            {
                RadGrid grid = Grid(100, 100);
                // Column 1 already has a filter function, so the test can show it is kept while
                // column 0, at the default NoFilter, becomes Contains.
                grid.Columns[1].CurrentFilterFunction = GridKnownFunction.EqualTo;
                // A new stub menu lists every GridKnownFunction, so the later Empty check shows
                // the handler cleared it.
                Assert.NotEmpty(grid.FilterMenu.Items);

                init(grid, EventArgs.Empty);

                Assert.Empty(grid.FilterMenu.Items);
                Assert.All(grid.Columns, column => Assert.True(column.AutoPostBackOnFilter));
                Assert.Equal(GridKnownFunction.Contains, grid.Columns[0].CurrentFilterFunction);
                Assert.Equal(GridKnownFunction.EqualTo, grid.Columns[1].CurrentFilterFunction);
            }
        }

        [Fact]
        public void RemoveExcessColumnsKeepsTheGridsColumnsUnderTheirHeaders()
        {
            // Runs once with the two-argument overload and once with the flag set to true, which
            // also keeps the invisible column.
            foreach (bool showInvisible in new[] { false, true })
            {
                RadGrid grid = new RadGrid();
                // id and name share the header Naam, code has no header, hidden is invisible, and
                // the table also has an extra column that no grid column names.
                grid.Columns.Add(new GridColumn { UniqueName = "id", HeaderText = "Naam" });
                grid.Columns.Add(new GridColumn { UniqueName = "name", HeaderText = "Naam" });
                grid.Columns.Add(new GridColumn { UniqueName = "code" });
                grid.Columns.Add(new GridColumn { UniqueName = "hidden", HeaderText = "Verborgen", Visible = false });
                DataTable table = new DataTable();
                foreach (string name in new[] { "id", "name", "code", "hidden", "extra" })
                {
                    table.Columns.Add(name);
                }
                table.Rows.Add("1", "a", "b", "c", "d");

                if (showInvisible)
                    CommonOperation.RemoveExcessColumns(ref table, grid, true);
                else
                    CommonOperation.RemoveExcessColumns(ref table, grid);

                // Columns take their header text, the second Naam gets the suffix 1, and code
                // keeps its own name. extra is dropped, and Verborgen appears only when invisible
                // columns are shown, in grid order.
                List<string> expected = new List<string> { "Naam", "Naam1", "code" };
                if (showInvisible)
                    expected.Add("Verborgen");
                Assert.Equal(expected, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
                // The name column's value stays in the row under its new name.
                Assert.Equal("a", table.Rows[0]["Naam1"]);
                // Rows.Add leaves a row Added, so after the call it is expected to be Unchanged.
                Assert.Equal(DataRowState.Unchanged, table.Rows[0].RowState);
            }
        }

        [Fact]
        public void RowFindUsesThePrimaryKeyElseMatchesTheField()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name");
            table.Rows.Add(1, "a");
            table.Rows.Add(2, "b");
            table.Rows.Add(3, "a");

            // With no primary key, rows are matched on the name field, and ids 1 and 3 both hold
            // a.
            Assert.Equal(new[] { 1, 3 }, CommonOperation.RowFind(table, "name", "a").Select(row => (int)row["id"]));

            // Once id is the primary key, the value is looked up as a key. 2 finds the row with id
            // 2 even though its name is b, and 9 finds nothing.
            table.PrimaryKey = new[] { table.Columns["id"] };
            Assert.Equal(new[] { table.Rows[1] }, CommonOperation.RowFind(table, "name", "2"));
            Assert.Empty(CommonOperation.RowFind(table, "name", "9"));
        }

        /// <summary>
        /// Rows carry ids 0 to count−1 and names name0 onward, so a row's index, id and name number
        /// agree.
        /// </summary>
        private static DataTable Rows(int count)
        {
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name");
            for (int i = 0; i < count; i++)
            {
                table.Rows.Add(i, "name" + i);
            }
            return table;
        }

        [Fact]
        public void FillRadComboboxFillsOnePage()
        {
            // The combo starts with a selection, text and an item, all of which the fill is
            // expected to clear.
            RadComboBox combo = new RadComboBox { SelectedIndex = 3, Text = "old" };
            combo.Items.Add(new RadComboBoxItem("old", "x"));
            RadComboBoxItemsRequestedEventArgs e = new RadComboBoxItemsRequestedEventArgs { NumberOfItems = 100 };

            CommonOperation.FillRadCombobox(combo, e, Rows(250), "name", "id");

            // The client holds 100 items and no page size is passed, so 100 rows are added,
            // name100 to name199, each with its id as value.
            Assert.Equal(Enumerable.Range(100, 100).Select(i => "name" + i), combo.Items.Select(item => item.Text));
            Assert.Equal("199", combo.Items.Last().Value);
            Assert.Equal(-1, combo.SelectedIndex);
            Assert.Equal("", combo.Text);
            Assert.False(e.EndOfItems);
            // The message counts from 1 to the start plus the items added: 100 + 100 = 200 of 250.
            // EndOfItems stays false because 50 rows remain.
            Assert.Equal("Items <b>1</b>-<b>200</b> out of <b>250</b>", e.Message);

            e = new RadComboBoxItemsRequestedEventArgs { NumberOfItems = 200 };
            // With 0 as the last argument, 25 rows are added, so the message reads 200 + 25 = 225.
            CommonOperation.FillRadCombobox(combo, e, Rows(250), "name", "id", 0);
            Assert.Equal(25, combo.Items.Count);
            Assert.Equal("Items <b>1</b>-<b>225</b> out of <b>250</b>", e.Message);

            e = new RadComboBoxItemsRequestedEventArgs { NumberOfItems = 200 };
            // With 100, only rows 200 to 249 remain, giving 50 items and EndOfItems.
            CommonOperation.FillRadCombobox(combo, e, Rows(250), "name", "id", 100);
            Assert.Equal(50, combo.Items.Count);
            Assert.True(e.EndOfItems);
        }

        [Fact]
        public void FillRadComboboxSaysGeenResultatenForNoRowsOrAnUnknownColumn()
        {
            RadComboBoxItemsRequestedEventArgs e = new RadComboBoxItemsRequestedEventArgs();
            // An empty table and a text column missing from the table both end in the same
            // message, not in items or an exception.
            CommonOperation.FillRadCombobox(new RadComboBox(), e, Rows(0), "name", "id");
            Assert.Equal("Geen resultaten", e.Message);

            e = new RadComboBoxItemsRequestedEventArgs();
            CommonOperation.FillRadCombobox(new RadComboBox(), e, Rows(5), "unknown", "id");
            Assert.Equal("Geen resultaten", e.Message);
        }

        [Fact]
        public void FillRadComboboxWithEmptyRowPutsABlankItemFirst()
        {
            RadComboBox combo = new RadComboBox();
            RadComboBoxItemsRequestedEventArgs e = new RadComboBoxItemsRequestedEventArgs();

            // From NumberOfItems 0 with 0 as the last argument, a blank item with value 0 comes
            // first, then 25 rows. The message counts those 25 of 30 without the blank.
            CommonOperation.FillRadComboboxWithEmptyRow(combo, e, Rows(30), "name", "id", 0);

            Assert.Equal(26, combo.Items.Count);
            Assert.Equal(new[] { "", "0" }, new[] { combo.Items[0].Text, combo.Items[0].Value });
            Assert.Equal("name0", combo.Items[1].Text);
            Assert.Equal("Items <b>1</b>-<b>25</b> out of <b>30</b>", e.Message);

            // The next page starts at the row after the first page's last, with no second blank item.
            e = new RadComboBoxItemsRequestedEventArgs { NumberOfItems = 26 };
            CommonOperation.FillRadComboboxWithEmptyRow(combo, e, Rows(30), "name", "id", 0);
            // The 26 held items minus the blank one put the start at row 25, and the 5 rows left
            // end the list.
            Assert.Equal(Enumerable.Range(25, 5).Select(i => "name" + i), combo.Items.Select(item => item.Text));
            Assert.True(e.EndOfItems);
        }

        [Fact]
        public void SetGridHeightSizesTheScrollAreaAndNeverLowersPageSize()
        {
            // PageSize starts at 10, so both a raise and a kept value can be seen.
            RadGrid grid = new RadGrid { PageSize = 10 };

            CommonOperation.SetGridHeight(20, grid);
            // 560 is 20 × 28, and PageSize rises from 10 to 20.
            Assert.Equal(Unit.Pixel(560), grid.ClientSettings.Scrolling.ScrollHeight);
            Assert.Equal(20, grid.PageSize);

            CommonOperation.SetGridHeight(5, 30, grid);
            // With 30 as the middle argument, 5 rows give 5 × 30 = 150, and PageSize stays 20
            // rather than dropping to 5.
            Assert.Equal(Unit.Pixel(150), grid.ClientSettings.Scrolling.ScrollHeight);
            Assert.Equal(20, grid.PageSize);
        }

        [Fact]
        public void GetFilterItemValueReadsTheColumnsFilterBox()
        {
            RadGrid grid = Grid(100, 100);
            // A data item placed ahead of the filter row checks that the value comes from the
            // filtering item, not from the first row.
            grid.MasterTableView.Rows.Add(new GridItem(grid.MasterTableView, GridItemType.Item));
            FilterRow(grid, Cell(new TextBox { Text = "x" }, new Button()), Cell(new TextBox { Text = "abc" }, new Button()));

            // c1 is the second column, so its cell's TextBox gives abc.
            Assert.Equal("abc", CommonOperation.GetFilterItemValue("c1", grid));
            // Assert.Throws needs exactly ArgumentException here, not a subtype.
            Assert.Throws<ArgumentException>(() => CommonOperation.GetFilterItemValue("unknown", grid));
        }

        [Fact]
        public void DuplicatesAreRemovedAfterTheFirstRowOfEachKey()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id");
            table.Columns.Add("a");
            table.Columns.Add("b");
            table.Rows.Add("1", "x", "y");
            table.Rows.Add("2", "x", "y");
            table.Rows.Add("3", "x", "z");
            table.Rows.Add("4", "x", "y");
            // Row 5's xy and empty string would join into the same text as x and y, yet it is
            // kept, so keys are compared field by field.
            table.Rows.Add("5", "xy", "");
            // The copy is taken before either call, so both methods start from the same five rows.
            DataTable copy = table.Copy();
            List<string> key = new List<string> { "a", "b" };

            // Rows 2 and 4 repeat row 1's key, so their ids are returned, and the table passed by
            // ref loses them too, as the loop checks.
            Assert.Equal(new[] { 2, 4 }, CommonOperation.GetDuplicatesFromDataTable(ref table, key, "id"));
            CommonOperation.RemoveDuplicatesFromDataTable(ref copy, key);

            foreach (DataTable result in new[] { table, copy })
            {
                Assert.Equal(new[] { "1", "3", "5" }, result.Rows.Cast<DataRow>().Select(row => (string)row["id"]));
            }
        }

        private enum Status
        {
            [Description("In behandeling")]
            Pending,
            Done
        }

        [Fact]
        public void GetEnumDescriptionGivesTheDescriptionElseTheName()
        {
            Assert.Equal("In behandeling", CommonOperation.GetEnumDescription(Status.Pending));
            Assert.Equal("Done", CommonOperation.GetEnumDescription(Status.Done));
        }

        private static void LookUpTitle()
        {
            // DoCallBack runs a delegate with no result, so the text comes back through the
            // domain's data slot. The method is static, so the delegate carries no instance across
            // domains.
            AppDomain.CurrentDomain.SetData("text", CommonOperation.GetGlobalResourceText("Strings", "Title"));
        }

        /// <summary>
        /// Once it has looked for a resource, System.Web reads the configuration as a web
        /// application's, which has no App.config; so the look-up runs in an AppDomain of its own.
        /// </summary>
        [Fact]
        public void GetGlobalResourceTextOutsideARequestGivesThePlaceholder()
        {
            // The new domain copies this one's setup information, so it starts from the same base
            // folder and configuration file.
            AppDomain domain = AppDomain.CreateDomain("outside a request", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(LookUpTitle);
                // Outside a request, the look-up is expected to return this placeholder rather
                // than throw.
                Assert.Equal("No resourcevalue", domain.GetData("text"));
            }
            finally
            {
                // Unloading in finally discards the domain whose configuration System.Web has
                // switched, even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }
    }
}
