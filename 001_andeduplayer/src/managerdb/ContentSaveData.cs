/*
 * Save-data record keyed by a string id of up to 100 characters. It ties a content_id and a
 * component_id to a data_file, with a one-character is_binary flag, a data_type, a description,
 * and a date_marker of up to 50 characters.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    public class ContentSaveData
    {
        [PrimaryKey,MaxLength(100)]
        public string id { get; set; }
        [MaxLength(100)]
        public string content_id { get; set; }
        [MaxLength(1)]
        public string is_binary { get; set; }
        [MaxLength(100)]
        public string component_id { get; set; }
        [MaxLength(100)]
        public string data_type { get; set; }
        [MaxLength(100)]
        public string data_file { get; set; }
        [MaxLength(100)]
        public string description { get; set; }
        [MaxLength(50)]
        public string date_marker { get; set; }
    }
}
