/*
 * Holds a package ID, a source tag that defaults to "I" and a list of strings. Dispose sets the
 * list to null, so any later use of runtimeResFile throws.
 */
using System;
using System.Collections.Generic;

namespace HelperZone
{
	public sealed class RestorationContentRemoval : IDisposable {
		
		public List<string> runtimeResFile;
		public string packageID = "";
		public string sourceContent = "I";
		
		public RestorationContentRemoval ()
		{
			packageID = "";
			sourceContent = "I";
			runtimeResFile = new List<string> ();
		}
		
		public void Dispose()
		{
			this.runtimeResFile = null;
		}
	}
}
