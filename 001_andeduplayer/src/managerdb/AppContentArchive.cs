/*
 * Mirrors AppContent's fields for the AppContentArchive table. DBConfigurator creates that table
 * with raw SQL rather than from this class, then extends it with the three rental columns. The
 * table's key is the composite (id, id_bound, account_bound) declared in that SQL, not an
 * attribute here.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    public class AppContentArchive
    {
        /// <summary>
        /// The "F" and 0 defaults match the archive table's column DEFAULTs, so an object built
        /// without these values stores the same data as an omitted column.
        /// </summary>
        private string _is_sample = "F";
        private long _rental_start = 0;
        private long _rental_current = 0;
        private long _rental_end = 0;
        /// <summary>
        /// There is no PrimaryKey attribute, so sqlite-net has no key for updating or deleting by
        /// object. Duplicate rows are rejected by the table's composite key instead.
        /// </summary>
        [MaxLength(100)]
        public string id { get; set; }
        [MaxLength(40)]
        public string id_bound { get; set; }
        [MaxLength(200)]
        public string account_bound { get; set; }
        [MaxLength(100)]
        public string nama_id { get; set; }
        [MaxLength(1)]
        public string source_content { get; set; }
        [MaxLength(100)]
        public string producer_id { get; set; }
        [MaxLength(100)]
        public string producer_name { get; set; }
        [MaxLength(100)]
        public string content_data { get; set; }
        public string description { get; set; }
        public string cover_image { get; set; }
        public int pages { get; set; }
        public int root_category { get; set; }
        [MaxLength(100)]
        public string recm_category { get; set; }
        public int verzione { get; set; }
        public int content_model { get; set; }
        [MaxLength(1)]
        public string is_favorite { get; set; }
        [MaxLength(100)]
        public string custom_root_category_id { get; set; }
       
        [MaxLength(1)]
        public string is_sample
        {
            get
            {
                return _is_sample;
            }

            set
            {
                _is_sample = value;
            }
        }

        public long rental_start
        {
            get
            {
                return _rental_start;
            }

            set
            {
                _rental_start = value;
            }
        }

        public long rental_acc_now
        {
            get
            {
                return _rental_current;
            }

            set
            {
                _rental_current = value;
            }
        }

        public long rental_end
        {
            get
            {
                return _rental_end;
            }

            set
            {
                _rental_end = value;
            }
        }
    }
}
