// Replacement for HTTPFormParserAdvance.MultipartFormDataParser (a multipart/form-data parser that no package
// registry serves), written from the app's calls: new MultipartFormDataParser(Stream), .Files, file part .Data,
// .Parameters (field .Name, .Data). It reads the whole body, takes the boundary from its first line, splits the
// parts and keeps those whose Content-Disposition names a filename as Files, each with its body as a MemoryStream,
// and the others as Parameters, each with its body as UTF-8 text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace HTTPFormParserAdvance
{
	public class FilePart
	{
		public string Name { get; set; }
		public string FileName { get; set; }
		public Stream Data { get; set; }
	}

	public class ParameterPart
	{
		public string Name { get; set; }
		public string Data { get; set; }
	}

	public class MultipartFormDataParser
	{
		public List<FilePart> Files { get; } = new List<FilePart>();
		public List<ParameterPart> Parameters { get; } = new List<ParameterPart>();

		public MultipartFormDataParser(Stream stream)
		{
			MemoryStream all = new MemoryStream();
			stream.CopyTo(all);
			byte[] body = all.ToArray();
			int lineEnd = indexOf(body, Encoding.ASCII.GetBytes("\r\n"), 0);
			if (lineEnd <= 0)
				return;
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n" + Encoding.ASCII.GetString(body, 0, lineEnd));
			int start = lineEnd + 2;
			while (start < body.Length) {
				int end = indexOf(body, delimiter, start);
				if (end < 0)
					break;
				int headEnd = indexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				if (headEnd >= 0 && headEnd < end) {
					string head = Encoding.UTF8.GetString(body, start, headEnd - start);
					Match file = Regex.Match(head, "filename=\"?([^\";\r\n]*)", RegexOptions.IgnoreCase);
					string name = Regex.Match(head, "\\bname=\"?([^\";\r\n]*)", RegexOptions.IgnoreCase).Groups[1].Value;
					if (file.Success) {
						Files.Add(new FilePart {
							Name = name,
							FileName = file.Groups[1].Value,
							Data = new MemoryStream(body, headEnd + 4, end - headEnd - 4, false)
						});
					} else {
						Parameters.Add(new ParameterPart { Name = name, Data = Encoding.UTF8.GetString(body, headEnd + 4, end - headEnd - 4) });
					}
				}
				start = end + delimiter.Length + 2;
			}
		}

		private static int indexOf(byte[] data, byte[] part, int from)
		{
			for (int i = from; i <= data.Length - part.Length; i++) {
				int j = 0;
				while (j < part.Length && data[i + j] == part[j])
					j++;
				if (j == part.Length)
					return i;
			}
			return -1;
		}
	}
}
