/*
 * Maps one row of the AppContent table through sqlite-net attributes: id is the primary key,
 * MaxLength sets the varchar sizes, and every public property with a getter and setter becomes a
 * column. DBConfigurator creates the table from this class with CreateTable, seeds a "-"
 * placeholder row, and inserts one row per starter manifest entry with the one-character flags set
 * to "F".
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    public class AppContent
    {
        /// <summary>
        /// These backing defaults make a new object write is_sample "F" and zero rental values
        /// unless they are set. They match the DEFAULT clauses the configurator uses when it adds
        /// these columns by ALTER TABLE.
        /// </summary>
        private string _is_sample = "F";
        private long _rental_start = 0;
        private long _rental_current = 0;
        private long _rental_end = 0;
        [PrimaryKey, MaxLength(100)]
        public string id { get; set; }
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
        [MaxLength(40)]
        public string id_bound { get; set; }
        [MaxLength(200)]
        public string account_bound { get; set; }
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

        /// <summary>
        /// The column is named rental_acc_now after the property, while the value lives in
        /// _rental_current. SQL text must use the property name.
        /// </summary>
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
