/*
 * Static settings: a switch for the web socket server, and its port.
 */
using System;
using System.Net.Http;

namespace HelperZone
{
    public sealed class HelperWebSocket
    {
		public static Boolean ACTIVATE_WEB_SOCKET_SERVER = false;
		public static int WEBSOCK_SERVER_PORT = 13133;
	}
}
