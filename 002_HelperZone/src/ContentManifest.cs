/*
 * Plain holder for a content package's metadata: identity, author, texts, screenshot, integer
 * version and page count, and a string-to-string category map, with no logic.
 */
using System;
using System.Collections.Generic;

namespace HelperZone
{
	public sealed class ContentManifest {
		public String packageid { get; set; }
		public String author { get; set; }
		public String description { get; set; }
		public String title { get; set; }
		public String screenshot { get; set; }
		public int version { get; set; }
		public int totalpage { get; set; }
		public IDictionary<String, String> categories { get; set; }
	}
}
