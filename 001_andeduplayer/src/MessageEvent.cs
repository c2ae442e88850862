using System;

namespace and_eduplayer
{
    /// <summary>
    /// A text message that came in over the websocket bridge.
    /// </summary>
    public delegate void MessageEvent(string msg);
}
