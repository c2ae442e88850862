/*
 * Marks a shared EduMarketConfig as canceled when a dialog button is clicked; the Java peer
 * members the interface requires are filled with empty methods, fixed values and plain
 * auto-properties.
 */
using System;

namespace and_eduplayer.marketops
{
    public class EduMarketCancelDialog : Android.Content.IDialogInterfaceOnClickListener
    {

        /// <summary>
        /// Must be assigned before OnClick runs, because OnClick writes through it with no null
        /// check.
        /// </summary>
        public HelperZone.EduMarketConfig refConfig;

        public void Dispose()
        {
        }

        public IntPtr Handle { get {
                // Yields a zero handle on every read.
                return new IntPtr();
            } }
        public int JniIdentityHashCode()
        {
            return 0;
        }

        public Java.Interop.JniObjectReference PeerReference { get;set;}

        public Java.Interop.JniPeerMembers JniPeerMembers { get; set; }

        public Java.Interop.JniManagedPeerStates JniManagedPeerState { get;set;}

        int Java.Interop.IJavaPeerable.JniIdentityHashCode { get; }

        /// <summary>
        /// The which argument is ignored, so any button wired to this listener sets the flag.
        /// </summary>
        public void OnClick(Android.Content.IDialogInterface? dialog, int which)
        {
            refConfig.connectionCanceled = true;
        }

        public void SetJniIdentityHashCode(int value)
        {
        }

        public void SetPeerReference(Java.Interop.JniObjectReference reference)
        {
        }

        public void SetJniManagedPeerState(Java.Interop.JniManagedPeerStates value)
        {
        }

        public void UnregisterFromRuntime()
        {
        }

        public void DisposeUnlessReferenced()
        {
        }

        public void Disposed()
        {
        }

        public void Finalized()
        {
        }
    }
}
