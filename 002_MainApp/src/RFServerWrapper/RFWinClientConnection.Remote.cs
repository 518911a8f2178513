/*
 * Refreshes this client connection's cached fields from the native server, addressing the client
 * by the server handle and its index. UpdateFromRemote re-reads only the one property that a
 * remote update reports as changed and leaves the others as they were. Each method ends with
 * GC.KeepAlive(this), so the connection stays reachable until the native calls that use its handle
 * have returned.
 */
using System;

namespace RFServerWrapper {
    public partial class RFWinClientConnection {

        /// <summary>
        /// Reads the client's id (its hardware id or MAC address) from the server.
        /// </summary>
        public unsafe void UpdateClientId() {
            _SQString* str = NativeMethods.RFServerGetDeviceId(this.server, this.index);
            // The native call returns a pointer to a native string, which is converted to a
            // managed string before it is stored.
            this.id = NativeMethods.StringFromSQString(str);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads what a remote changed on the client from the server.
        /// </summary>
        internal unsafe void UpdateFromRemote(_RFRemoteUpdate update) {
            // An update kind with no case below changes nothing.
            switch (update) {
                case _RFRemoteUpdate.RFRemoteUpdateVisibility:
                    // The native flags are integers; only 1 counts as true, so any other value
                    // clears the field.
                    this.isVisible = (NativeMethods.RFServerIsClientVisible(this.server, this.index) == 1);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateEmphasize:
                    this.isEmphasized = (NativeMethods.RFServerIsClientEmphasized(this.server, this.index) == 1);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateFrame:
                    this.deviceFrameString = NativeMethods.StringFromSQString(NativeMethods.RFServerGetClientDeviceFrame(this.server, this.index));
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateOrientation:
                    this.forcedOrientation = NativeMethods.RFServerGetClientForcedOrientation(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateScale:
                    this.scaleMode = NativeMethods.RFServerGetClientScaleMode(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateRecording:
                    this.wantsToBeRecording = NativeMethods.RFServerGetClientWantsToBeRecording(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateStartupVisibility:
                    this.clientDeviceStartupVisibility = (int)NativeMethods.RFServerGetClientStartupVisibility(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateClientName:
                    // The client name is refreshed by its own method rather than by a single field
                    // read.
                    this.UpdateClientName();
                    break;
            }
            GC.KeepAlive(this);
        }
    }
}
