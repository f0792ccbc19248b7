// Stand-in for Telerik.Web.UI's RadComboBox, a commercial control that can't be had here:
// only the members that the helpers call. DataBind fills Items from DataSource, reading each
// row's DataTextField and DataValueField properties.
using System.Collections;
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

        public string Text { get; private set; }
        public string Value { get; private set; }
    }

    public class RadComboBox
    {
        private readonly List<RadComboBoxItem> items = new List<RadComboBoxItem>();

        public object DataSource { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public List<RadComboBoxItem> Items { get { return items; } }

        public void DataBind()
        {
            items.Clear();
            if (DataSource == null) return;
            foreach (object row in (IEnumerable)DataSource)
                items.Add(new RadComboBoxItem(Read(row, DataTextField), Read(row, DataValueField)));
        }

        private static string Read(object row, string field)
        {
            object value = row.GetType().GetProperty(field).GetValue(row, null);
            return value == null ? null : value.ToString();
        }
    }
}
