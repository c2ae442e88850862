/*
 * Maps an integer primary key to a content id, one row each.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    public class AppRecentView
    {
        [PrimaryKey]
        public int id { get; set; }
        [MaxLength(100)]
        public string content_id { get; set; }
    }
}
