/*
 * Shapes a content row with extra grouping fields. It repeats AppContent's columns except
 * account_bound and adds category_name, count_group_category and custom_root_category_name.
 * DBConfigurator creates no table for it, and the class is internal to the assembly.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    class AppContentProcessList
    {
        /// <summary>
        /// Same "F" and 0 defaults as AppContent. sqlite-net leaves a property unset when a result
        /// row has no matching column, so these defaults then remain.
        /// </summary>
        private string _is_sample = "F";
        private long _rental_start = 0;
        private long _rental_current = 0;
        private long _rental_end = 0;
        /// <summary>
        /// This primary key has no MaxLength, unlike AppContent's id, so a table built from this
        /// class would give it no 100-character limit.
        /// </summary>
        [PrimaryKey]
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
        /// <summary>
        /// sqlite-net fills properties by column name, so a query feeding these three fields must
        /// name its columns category_name, count_group_category and custom_root_category_name.
        /// </summary>
        [MaxLength(100)]
        public string category_name{ get; set; }
        public int count_group_category { get; set; }
        [MaxLength(100)]
        public string custom_root_category_id { get; set; }
        public string custom_root_category_name { get; set; }
       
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
