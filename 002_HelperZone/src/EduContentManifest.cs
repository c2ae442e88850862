/*
 * Data shapes for an educational content package's metadata. EduContentManifest holds the
 * descriptive fields and nests an EduContentMFFileMap, which groups string-to-integer maps under
 * image, audio and video, plus a two-level map under html5.
 */
using System;
using System.Collections.Generic;

namespace HelperZone
{
	public sealed class EduContentMFFileMap {
		public IDictionary<String, int>	image		{ get; set; }
		
		public IDictionary<String, int> audio		{ get; set; }
		
		public IDictionary<String, int> video		{ get; set; }
		
		/// <summary>
		/// Two levels deep: an outer string key selects an inner string-to-int map, unlike the flat
		/// maps above.
		/// </summary>
		public IDictionary<String, IDictionary<String, int>> html5		{ get; set; }
	}

	public sealed class EduContentManifest {
		public String packageid		{ get; set; }
		public String author		{ get; set; }
		public String description	{ get; set; }
		public String title			{ get; set; }
		public String screenshot	{ get; set; }

		public int version			{ get; set; }
		public int totalpage		{ get; set; }
		/// <summary>
		/// Kept as a plain string, so nothing here parses or checks it as a date.
		/// </summary>
		public string lastupdate    { get; set; }

		public IDictionary<String, String>	categories	{ get; set; }
		public EduContentMFFileMap			filemap		{ get; set; }
		public List<String>					slider		{ get; set; }
	}
}
