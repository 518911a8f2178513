using System;

namespace RFServerWrapper {
    public partial class RFWinClientConnection {

        /// <summary>
        /// Reads the client's id (its hardware id or MAC address) from the server.
        /// </summary>
        public unsafe void UpdateClientId() {
            _SQString* str = Module1.RFServerGetDeviceId(this.server, this.index);
            this.id = Module1.StringFromSQString(str);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads what a remote changed on the client from the server.
        /// </summary>
        internal unsafe void UpdateFromRemote(_RFRemoteUpdate update) {
            switch (update) {
                case _RFRemoteUpdate.RFRemoteUpdateVisibility:
                    this.isVisible = (Module1.RFServerIsClientVisible(this.server, this.index) == 1);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateEmphasize:
                    this.isEmphasized = (Module1.RFServerIsClientEmphasized(this.server, this.index) == 1);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateFrame:
                    this.deviceFrameString = Module1.StringFromSQString(Module1.RFServerGetClientDeviceFrame(this.server, this.index));
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateOrientation:
                    this.forcedOrientation = Module1.RFServerGetClientForcedOrientation(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateScale:
                    this.scaleMode = Module1.RFServerGetClientScaleMode(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateRecording:
                    this.wantsToBeRecording = Module1.RFServerGetClientWantsToBeRecording(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateStartupVisibility:
                    this.clientDeviceStartupVisibility = (int)Module1.RFServerGetClientStartupVisibility(this.server, this.index);
                    break;
                case _RFRemoteUpdate.RFRemoteUpdateClientName:
                    this.UpdateClientName();
                    break;
            }
            GC.KeepAlive(this);
        }
    }
}
