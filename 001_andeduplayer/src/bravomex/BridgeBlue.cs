using System;

namespace and_eduplayer.bravomex
{
    /// <summary>
    /// What ControllerBlue reports about the lab device.
    /// </summary>
    public interface BridgeBlue
    {
        /* one parsed frame {code, value, mode}; mode "1" normal, "2" oscilloscope */
        void newUpdatedValue(String[] values);

        /* disconnected by request */
        void bluetoothConnectionTerminated();

        /* scan, connect or pairing failed or timed out */
        void bluetoothConnectionFailed();

        /* paired and ready */
        void bluetoothUpAndRunning();

        /* result of startLabActivity */
        void bluetoothLabStartedEvent(bool started);

        /* result of stopLabActivity */
        void bluetoothLabStoppedEvent();
    }
}
