<%@ Page Language="C#" EnableViewState="false" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="CalvaDor.Common" %>
<%@ Import Namespace="Npgsql" %>
<%@ Import Namespace="Telerik.Web.UI" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Heading.Text = CommonOperation.GetGlobalResourceText("Strings", "Title");

        NpgsqlCommand command = new NpgsqlCommand("SELECT n AS id, @prefix || n AS name FROM generate_series(1, @count) AS n");
        command.Parameters.AddWithValue("prefix", CommonOperation.GetGlobalResourceText("Strings", "Product"));
        command.Parameters.AddWithValue("count", 30);
        DataTable rows = new Database().GetDataTable(command);

        // The first page of a load-on-demand combo box.
        RadComboBox combo = new RadComboBox();
        RadComboBoxItemsRequestedEventArgs request = new RadComboBoxItemsRequestedEventArgs();
        CommonOperation.FillRadCombobox(combo, request, rows, "name", "id", 10);
        Message.Text = request.Message;
        Items.DataSource = combo.Items;
        Items.DataBind();

        // A grid's filter row: a text box and its filter-function button under a 150 px header.
        RadGrid grid = new RadGrid();
        GridColumn column = new GridColumn { UniqueName = "name" };
        column.HeaderStyle.Width = Unit.Pixel(150);
        grid.Columns.Add(column);
        GridFilteringItem filterRow = new GridFilteringItem(grid.MasterTableView);
        filterRow.Cells.Add(new TableCell());
        filterRow.Cells[0].Controls.Add(new TextBox { ID = "NameFilter" });
        filterRow.Cells[0].Controls.Add(new Button { Text = "Filter" });
        grid.MasterTableView.Rows.Add(filterRow);
        CommonOperation.TelerikGridView_ItemCreated(grid, new GridItemEventArgs(filterRow));
        Filter.Controls.Add(grid.MasterTableView);
    }
</script>
<html>
<body>
    <h1><asp:Literal ID="Heading" runat="server" /></h1>
    <form runat="server">
        <asp:PlaceHolder ID="Filter" runat="server" />
        <ul>
            <asp:Repeater ID="Items" runat="server">
                <ItemTemplate><li value="<%# Eval("Value") %>"><%# Eval("Text") %></li></ItemTemplate>
            </asp:Repeater>
        </ul>
        <p><asp:Literal ID="Message" runat="server" /></p>
    </form>
</body>
</html>
