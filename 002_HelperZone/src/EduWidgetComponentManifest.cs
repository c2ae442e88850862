/*
 * Plain data shape for a widget component: two integer version fields, several string references,
 * integer width and height, and two string-to-string maps, name and categories, with no behaviour.
 */
using System;
using System.Collections.Generic;

namespace HelperZone {
    public sealed class EduWidgetComponentManifest {
		/// <summary>
		/// v and version are two separate integers, and nothing here links them.
		/// </summary>
		public int      v    { get; set; }

		public int      version	{ get; set; }
		public String   package	{ get; set; }

		public String   screenshot  { get; set; }
		public String   property    { get; set; }
		public String   file        { get; set; }
		public String   relation    { get; set; }
		public String   type        { get; set; }      
		public String   icon        { get; set; }  

		public int      width     { get; set; }
		public int      height    { get; set; }                   

		public IDictionary<String, String>  name        { get; set; }
		public IDictionary<String, String>  categories  { get; set; }
    }
}
