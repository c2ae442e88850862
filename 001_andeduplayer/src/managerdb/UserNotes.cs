/*
 * SQLite-net row for a user note placed at a page and position within a content item, bound to an
 * account.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    /// <summary>
    /// user notes detail
    /// </summary>
    public class UserNotes
    {
        /// <summary>
        /// Primary key, up to 100 characters.
        /// </summary>
        [PrimaryKey]
        [MaxLength(100)]
        public string id { get; set; }

        [MaxLength(100)]
        public string content_id { get; set; }

        [MaxLength(200)]
        public string account_bound { get; set; }

        /// <summary>
        /// Page index and x/y coordinates are stored as integers.
        /// </summary>
        public int page_index { get; set; }

        public int coord_x { get; set; }

        public int coord_y { get; set; }

        [MaxLength(100)]
        public string title { get; set; }

        [MaxLength(100)]
        public string notes_type { get; set; }

        public string notes_data { get; set; }
    }
}
