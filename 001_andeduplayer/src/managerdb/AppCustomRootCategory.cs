/*
 * Custom root category row keyed by id; the configurator seeds id "-" with an empty label.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    public class AppCustomRootCategory
    {
        [PrimaryKey, MaxLength(100)]
        public string id { get; set; }
        [MaxLength(100)]
        public string label { get; set; }
    }
}
