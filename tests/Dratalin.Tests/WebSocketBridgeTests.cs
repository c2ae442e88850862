/*
 * Exercises the app's WebSocket server over loopback with a real ClientWebSocket. WebSocketClient
 * wraps connect, send and receive, each bounded at 10 seconds. The bridge test wires a
 * WSController into the activity, sends one text frame, and checks both the reply and a stored
 * key. Its finally block clears the flag, server and field for later tests in the "app"
 * collection. The stop test checks that stopServer closes clients and frees the port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using and_eduplayer;
using and_eduplayer.websocket;
using HelperZone;
using Xunit;

namespace Dratalin.Tests
{
	internal static class WebSocketClient
	{
		public static ClientWebSocket connect(int port)
		{
			ClientWebSocket client = new ClientWebSocket();
			// Wait(10000) returns false on timeout instead of throwing, so a failed connect shows
			// up in the callers' State wait.
			client.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None).Wait(10000);
			return client;
		}

		public static void send(ClientWebSocket client, string text)
		{
			client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(10000);
		}

		/* the next text frame, or null when the server closes */
		public static string receive(ClientWebSocket client)
		{
			// Only one receive is made, so a message comes back whole only if it fits in 8192
			// bytes and arrives in one chunk.
			byte[] buffer = new byte[8192];
			using (CancellationTokenSource timeout = new CancellationTokenSource(10000)) {
				// Once the token fires, .Result throws an AggregateException, failing the test
				// rather than hanging.
				WebSocketReceiveResult result = client.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token).Result;
				return result.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(buffer, 0, result.Count);
			}
		}
	}

	[Collection("app")]
	public class WebSocketBridgeTests
	{
		private readonly AppFixture app;

		public WebSocketBridgeTests(AppFixture app) { this.app = app; }

		/// <summary>
		/// The app started with the bridge off (one start per test process), so this turns it on the way stage C
		/// of MainActivity.startSystem does (WSController on WEBSOCK_SERVER_PORT, OnIncomingMessage to
		/// webSocketMessageEvent, startServer, kept in the activity's wsock), and off again after.
		/// </summary>
		[Fact]
		public void pageFramesReachTheMessageProcessorAndItsRepliesComeBackOverTheBridge()
		{
			FieldInfo wsockField = typeof(MainActivity).GetField("wsock", BindingFlags.NonPublic | BindingFlags.Instance);
			MainActivity main = (MainActivity)app.MAIN;
			HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER = true;
			WSController wsock = new WSController(HelperWebSocket.WEBSOCK_SERVER_PORT);
			wsock.OnIncomingMessage += main.webSocketMessageEvent;
			wsock.startServer();
			// The private field is set so the activity holds the server as after startup; finally
			// resets it to null.
			wsockField.SetValue(main, wsock);
			try {
				using (ClientWebSocket client = WebSocketClient.connect(HelperWebSocket.WEBSOCK_SERVER_PORT)) {
					AppFixture.waitFor(() => client.State == WebSocketState.Open, "the connection");
					WebSocketClient.send(client, "edu_private_html_engine||wspagekey");

					string reply = WebSocketClient.receive(client);
					Assert.Equal(HelperCommProtocol.JS_SCRIPT_SECURE_PRIVATE_KEY_APPS + "=>" + HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_APPS, reply);
					// The text after the "||" separator is expected to be kept as the HTML key.
					Assert.Equal("wspagekey", HelperAndroid.HTTPSecuritySystem.JALRATRA_SECURITY_ENGINE_PRIVATE_KEY_HTML);
				}
			} finally {
				HelperWebSocket.ACTIVATE_WEB_SOCKET_SERVER = false;
				wsock.stopServer();
				wsockField.SetValue(main, null);
			}
		}
	}

	public class WebSocketStopTests
	{
		[Fact]
		public void stopServerClosesTheClientsAndReleasesThePort()
		{
			// Port 0 makes the OS pick a free port; stopping the probe frees it for WSController.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			WSController ws = new WSController(port);
			ws.startServer();
			using (ClientWebSocket client = WebSocketClient.connect(port)) {
				AppFixture.waitFor(() => client.State == WebSocketState.Open, "the connection");
				// A second bind must fail while the server holds the port, which proves the server
				// bound it.
				Assert.Throws<SocketException>(() => new TcpListener(IPAddress.Any, port).Start());

				ws.stopServer();

				Assert.False(ws.wsStarted);
				// Null means the client got a Close frame; a timeout would throw instead.
				Assert.Null(WebSocketClient.receive(client));
				// This bind succeeds only if stopServer released the port.
				TcpListener again = new TcpListener(IPAddress.Any, port);
				again.Start();
				again.Stop();
			}
		}
	}
}
