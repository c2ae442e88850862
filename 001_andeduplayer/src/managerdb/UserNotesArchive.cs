/*
 * SQLite-net row for an archived user note, with the same columns as UserNotes plus id_bound.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    /// <summary>
    /// user notes archive detail
    /// </summary>
    public class UserNotesArchive
    {
        /// <summary>
        /// Primary key of the archive row itself, up to 100 characters.
        /// </summary>
        [PrimaryKey]
        [MaxLength(100)]
        public string id { get; set; }

        [MaxLength(100)]
        public string id_bound { get; set; }

        [MaxLength(100)]
        public string content_id { get; set; }

        [MaxLength(200)]
        public string account_bound { get; set; }

        /// <summary>
        /// Page index and x/y coordinates are stored as integers, as in UserNotes.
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
