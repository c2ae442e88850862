// Stand-in for the Android host (Mono.Android): the Java.* and Java.Interop types the app calls,
// done over .NET (Java.IO.File over System.IO, NumberFormat over .NET number formatting).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Java.Interop
{
	/* only the member the app implements explicitly (EduMarketCancelDialog) */
	public interface IJavaPeerable
	{
		int JniIdentityHashCode { get; }
	}

	public struct JniObjectReference
	{
		public IntPtr Handle;
	}

	public class JniPeerMembers
	{
	}

	[Flags]
	public enum JniManagedPeerStates
	{
		None = 0,
		Activatable = 1,
		Replaceable = 2,
	}

	/* named by a `using static` line only */
	public static class JniEnvironment
	{
	}
}

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Java.Lang
{
	/* base of every Java peer: here a plain .NET object with no JNI handle */
	public class Object : Android.Runtime.IJavaObject, Java.Interop.IJavaPeerable
	{
		/// <summary>
		/// Always zero here because this stub has no JNI peer, unlike Mono.Android, where a live
		/// Java peer has a non-zero handle.
		/// </summary>
		public IntPtr Handle { get { return IntPtr.Zero; } }

		/// <summary>
		/// Taken from the .NET object hash rather than from Java's System.identityHashCode, which
		/// Mono.Android uses; it still stays the same for the life of the object.
		/// </summary>
		public int JniIdentityHashCode { get { return RuntimeHelpers.GetHashCode(this); } }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Does nothing in this stub, whereas Mono.Android's Dispose releases the object's JNI
		/// global reference; subclasses such as FileOutputStream override it to free their own
		/// resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class Exception : System.Exception
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class NumberFormatException : Exception
	{
		public NumberFormatException(string message) : base(message) { }
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}

	public sealed class Long : Object
	{
		/* java.lang.Long.parseLong: optional sign and decimal digits only */
		public static long ParseLong(string s)
		{
			long result;
			if (s == null || !long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
				throw new NumberFormatException("For input string: \"" + s + "\"");
			return result;
		}
	}
}

namespace Java.Lang.Reflect
{
	internal static class NamespaceMarker { }
}

namespace Java.Util.Regex
{
	internal static class NamespaceMarker { }
}

namespace Java.Nio
{
	internal static class NamespaceMarker { }
}

namespace Java.Security
{
	internal static class NamespaceMarker { }
}

namespace Java.Math
{
	internal static class NamespaceMarker { }
}

namespace Javax.Security.Auth
{
	internal static class NamespaceMarker { }
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public string Language { get; private set; }
		public string Country { get; private set; }

		public Locale(string language, string country)
		{
			Language = language.ToLowerInvariant();
			Country = country.ToUpperInvariant();
		}

		internal CultureInfo toCulture()
		{
			return CultureInfo.GetCultureInfo(Country == "" ? Language : Language + "-" + Country);
		}

		public override string ToString()
		{
			return Country == "" ? Language : Language + "_" + Country;
		}
	}

	public sealed class UUID : Java.Lang.Object
	{
		private readonly Guid value;

		public UUID(Guid value)
		{
			this.value = value;
		}

		public static UUID FromString(string name)
		{
			return new UUID(Guid.Parse(name));
		}

		public override string ToString()
		{
			return value.ToString("D");
		}

		public override bool Equals(object obj)
		{
			return obj is UUID && ((UUID)obj).value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
	}
}

namespace Java.Text
{
	public class NumberFormat : Java.Lang.Object
	{
		private readonly CultureInfo culture;

		private NumberFormat(CultureInfo culture)
		{
			this.culture = culture;
		}

		public static NumberFormat GetNumberInstance(Java.Util.Locale locale)
		{
			return new NumberFormat(locale.toCulture());
		}

		public string Format(long number)
		{
			return number.ToString("#,##0", culture);
		}
	}
}

namespace Java.Net
{
	public class InetAddress : Java.Lang.Object
	{
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message) { }
	}

	/* java.io.File over System.IO; paths are joined and normalised the Java way */
	public class File : Java.Lang.Object
	{
		public static readonly string Separator = "/";

		public string Path { get; private set; }

		public File(string pathname)
		{
			Path = normalize(pathname);
		}

		public File(string parent, string child)
		{
			Path = parent == null ? normalize(child) : join(normalize(parent), normalize(child));
		}

		public File(File parent, string child) : this(parent == null ? null : parent.Path, child)
		{
		}

		private static string normalize(string p)
		{
			while (p.Contains("//"))
				p = p.Replace("//", "/");
			if (p.Length > 1 && p.EndsWith("/"))
				p = p.Substring(0, p.Length - 1);
			return p;
		}

		private static string join(string parent, string child)
		{
			if (parent == "")
				return child.StartsWith("/") ? child : "/" + child;
			if (child == "")
				return parent;
			return normalize(parent + "/" + child);
		}

		public string Name { get { return System.IO.Path.GetFileName(Path); } }

		public string AbsolutePath { get { return System.IO.Path.IsPathRooted(Path) ? Path : join(Directory.GetCurrentDirectory(), Path); } }

		public File AbsoluteFile { get { return new File(AbsolutePath); } }

		public string CanonicalPath { get { return System.IO.Path.GetFullPath(AbsolutePath); } }

		public bool IsFile { get { return System.IO.File.Exists(Path); } }

		public bool IsDirectory { get { return Directory.Exists(Path); } }

		public bool Exists()
		{
			return IsFile || IsDirectory;
		}

		public long Length()
		{
			return IsFile ? new FileInfo(Path).Length : 0;
		}

		/* a folder goes only when it is empty, as in Java */
		public bool Delete()
		{
			try
			{
				if (IsFile)
				{
					System.IO.File.Delete(Path);
					return true;
				}
				if (IsDirectory && Directory.GetFileSystemEntries(Path).Length == 0)
				{
					Directory.Delete(Path);
					return true;
				}
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		public bool Mkdir()
		{
			if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
				return false;
			Directory.CreateDirectory(Path);
			return true;
		}

		public bool Mkdirs()
		{
			if (Exists())
				return false;
			try
			{
				Directory.CreateDirectory(Path);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public File[] ListFiles()
		{
			if (!IsDirectory)
				return null;
			string[] entries = Directory.GetFileSystemEntries(Path);
			File[] result = new File[entries.Length];
			for (int i = 0; i < entries.Length; i++)
				result[i] = new File(entries[i]);
			return result;
		}

		public bool RenameTo(File dest)
		{
			try
			{
				// If the destination file already exists, File.Move throws, so RenameTo returns
				// false here, whereas on Android renameTo maps to rename(2) and replaces that
				// file.
				if (IsFile)
					System.IO.File.Move(Path, dest.Path);
				else if (IsDirectory)
					Directory.Move(Path, dest.Path);
				else
					return false;
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public override string ToString()
		{
			return Path;
		}
	}

	public sealed class FileDescriptor : Java.Lang.Object
	{
		internal readonly FileStream stream;

		internal FileDescriptor(FileStream stream)
		{
			this.stream = stream;
		}
	}

	public class FileOutputStream : Java.Lang.Object
	{
		private readonly Stream stream;

		public FileOutputStream(File file) : this(file, false)
		{
		}

		public FileOutputStream(File file, bool append)
		{
			try
			{
				stream = new FileStream(file.Path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			}
			catch (System.Exception ex)
			{
				throw new FileNotFoundException(file.Path + ": " + ex.Message);
			}
		}

		public FileOutputStream(FileDescriptor fd)
		{
			stream = fd.stream;
		}

		public void Write(byte[] buffer)
		{
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public Task WriteAsync(byte[] buffer)
		{
			return stream.WriteAsync(buffer, 0, buffer.Length);
		}

		public void Flush()
		{
			stream.Flush();
		}

		public void Close()
		{
			stream.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			stream.Dispose();
		}
	}
}
