using System;

namespace HelperZone
{
	/// <summary>
	/// Names and version markers of the local library DB.
	/// </summary>
	public sealed class HelperDB
	{
		/* schema steps 1 to 4 exist in DBConfigurator */
		public static int 		DB_CURRENT_VERSION 							= 4;

		public static string 	DB_FLAG_NAME_PREFIX 						= "edudb";
		public static string 	DB_FLAG_NAME_JOINER 						= "_";

		/* AppInfo keys */
		public static string 	DB_MARKER_VERSION 							= "db_version";
		public static string 	DB_MARKER_SYSTEM_ID_MAPPER 					= "db_system_id";
		/* shared preferences key */
		public static string 	DB_MARKER_MIGRATED_TO_VERSION_3 			= "db_migrated_to_version_3";
	}
}
