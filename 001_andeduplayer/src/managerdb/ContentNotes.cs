/*
 * Note row keyed by string id, holding a content id and up to 200 characters of data.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    class ContentNotes
    {
        [PrimaryKey]
        public string id { get; set; }
        public string content_id { get; set; }
        [MaxLength(200)]
        public string data { get; set; }
    }
}
