// Replacement for Fleck (the WebSocket server library, not served by any package registry), written from the
// app's calls in websocket/WSController.cs: new WebSocketServer(location, supportDualStack),
// RestartAfterListenError, Start(Action<IWebSocketConnection>), Dispose() (stops listening: the port is free),
// and on each connection OnOpen, OnClose, OnMessage(string), Send(string), Close().
// An RFC 6455 server: a TcpListener, the HTTP upgrade handshake done here (Sec-WebSocket-Accept), then
// framing (masked client frames in, unmasked frames out, ping/pong, close) by System.Net.WebSockets.WebSocket.
// Text messages only reach OnMessage; binary messages are read and dropped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
	/// <summary>
	/// This interface has only five members, unlike Fleck's IWebSocketConnection, which also offers
	/// OnBinary, OnError, OnPing, OnPong, ConnectionInfo, IsAvailable and Send(byte[]).
	/// </summary>
	public interface IWebSocketConnection
	{
		Action OnOpen { get; set; }
		Action OnClose { get; set; }
		Action<string> OnMessage { get; set; }
		Task Send(string message);
		void Close();
	}

	public class WebSocketServer : IDisposable
	{
		private readonly IPAddress address;
		private readonly int port;
		private readonly bool supportDualStack;
		private TcpListener listener;
		private Action<IWebSocketConnection> config;
		private bool disposed = false;

		public bool RestartAfterListenError { get; set; }

		public WebSocketServer(string location, bool supportDualStack = true)
		{
			// Only the host and port of the location are read, so a wss location gets plain
			// unencrypted sockets here, unlike Fleck, which serves wss over TLS with the server's
			// Certificate.
			Uri uri = new Uri(location);
			this.port = uri.Port;
			this.address = uri.Host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(uri.Host.Trim('[', ']'));
			this.supportDualStack = supportDualStack;
		}

		public void Start(Action<IWebSocketConnection> config)
		{
			this.config = config;
			listen();
		}

		private void listen()
		{
			listener = new TcpListener(address, port);
			if (supportDualStack && address.AddressFamily == AddressFamily.InterNetworkV6)
				listener.Server.DualMode = true;
			listener.Start();
			TcpListener current = listener;
			Task.Run(() => acceptLoop(current));
		}

		private async Task acceptLoop(TcpListener current)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await current.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					if (disposed || current != listener)
						return;
					if (RestartAfterListenError)
					{
						try { current.Stop(); } catch (Exception) { }
						listen();
					}
					return;
				}
				WebSocketConnection conn = new WebSocketConnection(client);
				config(conn);
				Task.Run(() => conn.run());
			}
		}

		public void Dispose()
		{
			disposed = true;
			if (listener != null)
				listener.Stop();
		}
	}

	internal class WebSocketConnection : IWebSocketConnection
	{
		private const string ACCEPT_GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

		private readonly TcpClient client;
		private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
		private WebSocket socket;

		public Action OnOpen { get; set; } = () => { };
		public Action OnClose { get; set; } = () => { };
		public Action<string> OnMessage { get; set; } = x => { };

		public WebSocketConnection(TcpClient client)
		{
			this.client = client;
		}

		internal async Task run()
		{
			bool opened = false;
			// Every failure here is swallowed and the connection is closed, with OnClose only
			// after a finished handshake. That covers a broken handshake, a read error and an
			// exception from a handler. Fleck instead reports such errors through OnError.
			try
			{
				Stream stream = client.GetStream();
				string key = readHandshake(stream);
				if (key == null)
				{
					byte[] bad = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nConnection: close\r\nContent-Length: 0\r\n\r\n");
					stream.Write(bad, 0, bad.Length);
					return;
				}
				string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + ACCEPT_GUID)));
				byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
				stream.Write(reply, 0, reply.Length);
				socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
				opened = true;
				OnOpen();

				byte[] buf = new byte[8192];
				MemoryStream message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult res = await socket.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
					if (res.MessageType == WebSocketMessageType.Close)
					{
						await sendLock.WaitAsync();
						try { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
						finally { sendLock.Release(); }
						break;
					}
					message.Write(buf, 0, res.Count);
					if (!res.EndOfMessage)
						continue;
					if (res.MessageType == WebSocketMessageType.Text)
						OnMessage(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					message.SetLength(0);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				client.Close();
				if (opened)
					OnClose();
			}
		}

		// Reads the upgrade request up to its blank line; gives the Sec-WebSocket-Key, or null when it is not
		// a WebSocket upgrade.
		private static string readHandshake(Stream stream)
		{
			List<byte> head = new List<byte>();
			while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
			{
				int b = stream.ReadByte();
				if (b < 0)
					return null;
				head.Add((byte)b);
			}
			string key = null;
			bool upgrade = false;
			foreach (string line in Encoding.ASCII.GetString(head.ToArray()).Split("\r\n"))
			{
				int pos = line.IndexOf(':');
				if (pos < 0)
					continue;
				string name = line.Substring(0, pos).Trim();
				string value = line.Substring(pos + 1).Trim();
				if (name.Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
					key = value;
				else if (name.Equals("Upgrade", StringComparison.OrdinalIgnoreCase) && value.Equals("websocket", StringComparison.OrdinalIgnoreCase))
					upgrade = true;
			}
			return upgrade ? key : null;
		}

		/* sends the close frame, then ends the connection (OnClose follows) */
		public void Close()
		{
			if (socket != null && socket.State == WebSocketState.Open)
			{
				sendLock.Wait();
				try { socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000); }
				catch (Exception) { }
				finally { sendLock.Release(); }
			}
			client.Close();
		}

		public async Task Send(string message)
		{
			if (socket == null || socket.State != WebSocketState.Open)
				return;
			await sendLock.WaitAsync();
			try
			{
				await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None);
			}
			catch (Exception)
			{
			}
			finally
			{
				sendLock.Release();
			}
		}
	}
}
