/*
 * Runs a Fleck WebSocket server on the given port on all interfaces, keeps a list of open client
 * connections, broadcasts text to them and raises OnIncomingMessage for each message received. The
 * constructor only builds the server and startServer begins listening. stopServer disposes the
 * server and builds a fresh, unstarted one, so the same object can be started again. The isStarted
 * flag gates the connection-list callbacks and sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fleck;
using static and_eduplayer.HelperAndroid;
using HelperZone;

namespace and_eduplayer.websocket
{
    public class WSController
    {
        private bool isStarted = false;
        private int listeningPort;
        private WebSocketServer server;
        /// <summary>
        /// Created in startServer and set to null when the server is rebuilt.
        /// </summary>
        private List<IWebSocketConnection> allConnections;
        public event MessageEvent OnIncomingMessage;
        public WSController(int port)
        {
            listeningPort = port;
            isStarted = false;
            createServerSocket();
        }
        private void createServerSocket()
        {
            // Clearing the flag first makes OnClose handlers fired by the closes below skip
            // removal from the list being discarded.
            isStarted = false;
            // The old server is disposed (its port released) and its clients closed before the
            // reference is dropped.
            if (server != null)
            {
                server.Dispose();
                server = null;
            }
            if (allConnections != null)
            {
                // ToList copies the list, so closing sockets cannot change the collection being
                // enumerated.
                foreach (IWebSocketConnection socket in allConnections.ToList())
                {
                    socket.Close();
                }
                allConnections = null;
            }
            server = new WebSocketServer("ws://0.0.0.0:" + listeningPort.ToString(), true);
            // Fleck does not restart listening after a listen error.
            server.RestartAfterListenError = false;
        }
        public void startServer()
        {
            if (!isStarted)
            {
                try
                {
                    allConnections = new List<IWebSocketConnection>();
                    server.Start(socket =>
                    {
                        socket.OnOpen = () => {
                            // Connections that open after a stop are not added.
                            if (isStarted)
                                allConnections.Add(socket);
                        };
                        socket.OnClose = () =>
                        {
                            if (isStarted)
                            {
                                try
                                {
									allConnections.Remove(socket);

								}
								catch (Exception)
                                {

                                }
                            }
                        };
                        socket.OnMessage = msg =>
                        {
                            if (OnIncomingMessage != null)
                                OnIncomingMessage(msg);
                        };
                    });
                    isStarted = true;
                }
                catch (Exception e)
                {
                    // On failure a new, unstarted server replaces the one that failed, so a later
                    // startServer can try again. The caller gets only a generic exception; the
                    // cause is in the log.
                    createServerSocket();
                    HelperGeneral.log("start ws server failed : " + e.Message);
                    throw new Exception("Start server ws failed");
                }
            }
        }

        public void stopServer()
        {
            if (isStarted)
            {
                try
                {
                    // Stopping works by rebuilding: the running server and its clients are closed,
                    // and a new, unstarted server is left ready.
                    createServerSocket();
                }
                catch (Exception e)
                {
                    HelperGeneral.log("stop ws server failed : " + e.Message);
                }
            }
        }
        public void sendMessage(string msg)
        {
            if (isStarted)
            {
                // Sends to a snapshot of the list, so clients that open or close during the loop
                // cannot disturb the enumeration. Nothing is sent while the server is not started.
                foreach (IWebSocketConnection socket in allConnections.ToList())
                {
                    socket.Send(msg);
                }
            }
        }
        public bool wsStarted
        {
            get
            {
                return this.isStarted;
            }
        }
    }
}
