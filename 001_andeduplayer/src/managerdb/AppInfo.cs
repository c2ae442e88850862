/*
 * Key-value row; the configurator keeps the schema version and system id here.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    class AppInfo
    {
        [PrimaryKey]
        public string key { get; set; }
        public string value_data { get; set; }
    }
}
