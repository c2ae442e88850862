/*
 * Holds a single path pattern, "/server-lists.php", as a static string field.
 */
namespace HelperZone
{
    public sealed class HelperLocalWebEduPattern
    {
        public HelperLocalWebEduPattern() { }

        public static string LOCALZMART_SERVER_PATTERN_PERFORM_SEARCH = "/server-lists.php";
    }
}
