// Stand-in for the combo box of the commercial Telerik.Web.UI suite, which no registry here
// serves. It holds only the members that CommonOperation calls and what a page needs to read them.
using System;
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public class RadComboBoxItem
    {
        public RadComboBoxItem(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; }
        public string Value { get; }
    }

    public class RadComboBox
    {
        public int SelectedIndex { get; set; } = -1;
        public string Text { get; set; } = "";
        public List<RadComboBoxItem> Items { get; } = new List<RadComboBoxItem>();
    }

    /// <summary>
    /// NumberOfItems is the count the client already holds.
    /// </summary>
    public class RadComboBoxItemsRequestedEventArgs : EventArgs
    {
        public int NumberOfItems { get; set; }
        public bool EndOfItems { get; set; }
        public string Message { get; set; }
    }
}
