/*
 * Integer-keyed category name; the configurator seeds id 0 and ids 1001 to 1403.
 */
using SQLite;

namespace and_eduplayer.managerdb
{
    public class AppRootCategory
    {
        [PrimaryKey]
        public int id { get; set; }
        [MaxLength(100)]
        public string nama { get; set; }

    }
}
