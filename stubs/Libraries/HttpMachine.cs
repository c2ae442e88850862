// Replacement for HttpMachine (not served by any package registry), written from the app's calls in HTTPClient.cs:
// new HttpParser(IHttpRequestParserDelegate), Execute(ArraySegment<byte>) and the delegate callbacks it implements.
// An incremental HTTP/1.x request parser: request line, header lines, a body of Content-Length bytes.
// Data may arrive in any pieces; Execute keeps its state between calls. Several requests in a row on one
// connection are parsed one after another. Chunked bodies are not parsed (the app sends none).
// Execute returns how many bytes it took; on a request line that is not "METHOD URI VERSION" it stops there
// and takes no more data.
using System;
using System.Collections.Generic;
using System.Text;

namespace HttpMachine
{
	public interface IHttpRequestParserDelegate
	{
		void OnMessageBegin(HttpParser parser);
		void OnMethod(HttpParser parser, string method);
		void OnRequestUri(HttpParser parser, string requestUri);
		void OnPath(HttpParser parser, string path);
		void OnQueryString(HttpParser parser, string queryString);
		void OnFragment(HttpParser parser, string fragment);
		void OnHeaderName(HttpParser parser, string name);
		void OnHeaderValue(HttpParser parser, string value);
		void OnHeadersEnd(HttpParser parser);
		void OnBody(HttpParser parser, ArraySegment<byte> data);
		void OnMessageEnd(HttpParser parser);
	}

	public class HttpParser
	{
		private const int STATE_REQUEST_LINE = 0;
		private const int STATE_HEADERS = 1;
		private const int STATE_BODY = 2;
		private const int STATE_DEAD = 3;

		private readonly IHttpRequestParserDelegate del;
		private readonly List<byte> line = new List<byte>();
		private int state = STATE_REQUEST_LINE;
		private bool begun = false;
		private long bodyLeft = 0;

		public HttpParser(IHttpRequestParserDelegate del)
		{
			this.del = del;
		}

		public int Execute(ArraySegment<byte> data)
		{
			int i = 0;
			while (i < data.Count)
			{
				if (state == STATE_DEAD)
					return i;
				if (state == STATE_BODY)
				{
					int n = (int)Math.Min(bodyLeft, data.Count - i);
					del.OnBody(this, new ArraySegment<byte>(data.Array, data.Offset + i, n));
					i += n;
					bodyLeft -= n;
					if (bodyLeft == 0)
						endMessage();
					continue;
				}
				byte b = data.Array[data.Offset + i];
				if (state == STATE_REQUEST_LINE && !begun)
				{
					// empty lines before a request are skipped (RFC 7230 3.5)
					if (b == (byte)'\r' || b == (byte)'\n')
					{
						i++;
						continue;
					}
					begun = true;
					del.OnMessageBegin(this);
				}
				if (b != (byte)'\n')
				{
					line.Add(b);
					i++;
					continue;
				}
				if (line.Count > 0 && line[line.Count - 1] == (byte)'\r')
					line.RemoveAt(line.Count - 1);
				string text = Encoding.UTF8.GetString(line.ToArray());
				line.Clear();
				if (state == STATE_REQUEST_LINE)
				{
					if (!parseRequestLine(text))
					{
						state = STATE_DEAD;
						return i;
					}
					state = STATE_HEADERS;
				}
				else if (text.Length > 0)
				{
					parseHeader(text);
				}
				else
				{
					del.OnHeadersEnd(this);
					if (bodyLeft > 0)
						state = STATE_BODY;
					else
						endMessage();
				}
				i++;
			}
			return i;
		}

		private bool parseRequestLine(string text)
		{
			string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 3 || !parts[2].StartsWith("HTTP/"))
				return false;
			del.OnMethod(this, parts[0]);
			string uri = parts[1];
			string rest = uri;
			string fragment = null;
			string query = null;
			int pos = rest.IndexOf('#');
			if (pos >= 0)
			{
				fragment = rest.Substring(pos + 1);
				rest = rest.Substring(0, pos);
			}
			pos = rest.IndexOf('?');
			if (pos >= 0)
			{
				query = rest.Substring(pos + 1);
				rest = rest.Substring(0, pos);
			}
			del.OnPath(this, rest);
			if (query != null)
				del.OnQueryString(this, query);
			if (fragment != null)
				del.OnFragment(this, fragment);
			del.OnRequestUri(this, uri);
			return true;
		}

		private void parseHeader(string text)
		{
			int pos = text.IndexOf(':');
			string name = pos >= 0 ? text.Substring(0, pos).Trim() : text.Trim();
			string value = pos >= 0 ? text.Substring(pos + 1).Trim() : "";
			del.OnHeaderName(this, name);
			del.OnHeaderValue(this, value);
			if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
				long.TryParse(value, out bodyLeft);
		}

		private void endMessage()
		{
			del.OnMessageEnd(this);
			state = STATE_REQUEST_LINE;
			begun = false;
			bodyLeft = 0;
		}
	}
}
