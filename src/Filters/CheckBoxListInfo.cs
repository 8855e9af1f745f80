/*
 * Holds one checkbox-list entry: its value, the text shown for it, and whether it is checked.
 */
using System.Web;

namespace MVCMongo.Filters
{
    public class CheckBoxListInfo
    {
        public string Value { get; set; }
        public string DisplayText { get; set; }
        public bool IsChecked { get; set; }
    }
}
