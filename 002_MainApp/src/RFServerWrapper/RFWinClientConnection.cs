/*
 * Holds the state of one client connection on a native RF server, identified by a server pointer
 * and a client index that every native query in the class passes along. The pointer constructor
 * reads the client's starting state through the Update methods and direct native calls. Most other
 * members are plain properties that outside code reads and writes. UpdateClientDeviceType,
 * UpdateClientName and UpdateConnectionType can be called again later to refresh from the server
 * at the current Index. Each refresh works only when the instance has a server pointer, which the
 * parameterless constructor leaves null.
 */
using System;
using System.Runtime.InteropServices;

namespace RFServerWrapper {
    public partial class RFWinClientConnection {
        /// <summary>
        /// Starts null and stays null if the server gives no name or the buffer allocation fails;
        /// ToString then prints "[null]".
        /// </summary>
        private string name = null;

        /// <summary>
        /// Native server handle passed to every NativeMethods query below, together with index;
        /// this class never frees it.
        /// </summary>
        private unsafe _RFServer* server = null;

        private RFWinClientConnectionType clientConnectionType;

        private int clientDeviceStartupVisibility;

        private int currentlyStreaming;

        private string deviceFrameString;

        private RFWinClientDeviceType deviceType;

        private int forcedOrientation;

        private int forcedRotation;

        private int height;

        private string id;

        private int index;

        private int initialHeight;

        private int initialOrientation;

        private int initialWidth;

        private bool isAudioSetup;

        private bool isMirroringSetup;

        private bool isVideoSetup;

        private bool isVisible;

        private bool isEmphasized;

        private unsafe HWND__* mirroringHwnd = null;

        private bool mirroringHasPixelBuffer;

        /// <summary>
        /// Holds the last device type that differed from the current one, and is written only by
        /// UpdateClientDeviceType when the type changes.
        /// </summary>
        private RFWinClientDeviceType oldDeviceType;

        private int orientation;

        private int rotation;

        private int scaleMode;

        /// <summary>
        /// Taken once from RFServerGetValidDeviceTypes in the pointer constructor; no method here
        /// refreshes it afterwards.
        /// </summary>
        private ulong validFrames;

        private unsafe HWND__* videoHwnd = null;

        private bool videoHasPixelBuffer;

        private bool wantsToBeRecording;

        private int width;

        private int xInset;

        private int yInset;

        /// <summary>
        /// Reads and writes the same name field as the public Name property.
        /// </summary>
        private String _Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }

        private unsafe _RFServer* Server {
            get {
                return this.server;
            }
            set {
                this.server = value;
            }
        }

        /// <summary>
        /// The order matters: connection type, name and id are fetched before visibility and device
        /// type, then orientation, rotation and insets are reset to zero. The state the Update
        /// methods leave is then complete before the last native reads. Width, height, scale mode
        /// and the window handles are not set here and keep their default values.
        /// </summary>
        public unsafe RFWinClientConnection(_RFServer* server, int idx) {
            this.server = server;
            this.index = idx;
            this.currentlyStreaming = 0;
            this.isAudioSetup = (false);
            this.isMirroringSetup = (false);
            this.isVideoSetup = (false);
            this.UpdateConnectionType();
            this.UpdateClientName();
            this.UpdateClientId();
            // Only a native result of exactly 1 counts as visible; 0 or any other value gives
            // false.
            this.isVisible = (NativeMethods.RFServerIsClientVisible(server, idx) == 1);
            this.UpdateClientDeviceType();
            this.orientation = 0;
            this.initialOrientation = 0;
            this.forcedOrientation = 0;
            this.rotation = 0;
            this.forcedRotation = 0;
            this.validFrames = NativeMethods.RFServerGetValidDeviceTypes(server, idx);
            this.xInset = 0;
            this.yInset = 0;
            // The native result is cast to int without checking its range.
            this.clientDeviceStartupVisibility = (int)NativeMethods.RFServerGetClientStartupVisibility(server, idx);
            // Keeps this instance reachable until every native call above has returned.
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Leaves server null and index 0, so every field must be filled through the setters. The
        /// Update methods would pass the null server to native code.
        /// </summary>
        public RFWinClientConnection() {
            this.clientConnectionType = RFWinClientConnectionType.Unknown;
            this.currentlyStreaming = 0;
        }

        public RFWinClientConnectionType connectionType {
            get {
                return this.clientConnectionType;
            }
            set {
                this.clientConnectionType = value;
            }
        }

        public int ClientDeviceStartupVisibility {
            get {
                return this.clientDeviceStartupVisibility;
            }
            set {
                this.clientDeviceStartupVisibility = value;
            }
        }

        public int CurrentlyStreaming {
            get {
                return this.currentlyStreaming;
            }
            set {
                this.currentlyStreaming = value;
            }
        }

        public String DeviceFrameString {
            get {
                return this.deviceFrameString;
            }
            set {
                this.deviceFrameString = value;
            }
        }

        public RFWinClientDeviceType DeviceType {
            get {
                return this.deviceType;
            }
            set {
                this.deviceType = value;
            }
        }

        public int ForcedOrientation {
            get {
                return this.forcedOrientation;
            }
            set {
                this.forcedOrientation = value;
            }
        }

        public int ForcedRotation {
            get {
                return this.forcedRotation;
            }
            set {
                this.forcedRotation = value;
            }
        }

        public int Height {
            get {
                return this.height;
            }
            set {
                this.height = value;
            }
        }

        public String Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }

        public int Index {
            get {
                return this.index;
            }
            set {
                this.index = value;
            }
        }

        public int InitialHeight {
            get {
                return this.initialHeight;
            }
            set {
                this.initialHeight = value;
            }
        }

        public int InitialOrientation {
            get {
                return this.initialOrientation;
            }
            set {
                this.initialOrientation = value;
            }
        }

        public int InitialWidth {
            get {
                return this.initialWidth;
            }
            set {
                this.initialWidth = value;
            }
        }

        /// <summary>
        /// The U1 attributes on this and the other bool accessors mark the value as a one-byte bool
        /// when it is marshaled.
        /// </summary>
        public bool IsAudioSetup {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.isAudioSetup;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.isAudioSetup = value;
            }
        }

        public bool IsMirroringSetup {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.isMirroringSetup;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.isMirroringSetup = value;
            }
        }

        public bool IsVideoSetup {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.isVideoSetup;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.isVideoSetup = value;
            }
        }

        public bool IsVisible {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.isVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.isVisible = value;
            }
        }

        public bool IsEmphasized {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.isEmphasized;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.isEmphasized = value;
            }
        }

        /// <summary>
        /// Raw native window handle for mirroring; this class only stores it and never creates or
        /// destroys the window.
        /// </summary>
        public unsafe HWND__* MirroringHwnd {
            get {
                return this.mirroringHwnd;
            }
            set {
                this.mirroringHwnd = value;
            }
        }

        public bool MirroringHasPixelBuffer {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.mirroringHasPixelBuffer;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.mirroringHasPixelBuffer = value;
            }
        }

        public RFWinClientDeviceType OldDeviceType {
            get {
                return this.oldDeviceType;
            }
            set {
                this.oldDeviceType = value;
            }
        }

        public int Orientation {
            get {
                return this.orientation;
            }
            set {
                this.orientation = value;
            }
        }

        public int Rotation {
            get {
                return this.rotation;
            }
            set {
                this.rotation = value;
            }
        }

        public int ScaleMode {
            get {
                return this.scaleMode;
            }
            set {
                this.scaleMode = value;
            }
        }

        public ulong ValidFrames {
            get {
                return this.validFrames;
            }
            set {
                this.validFrames = value;
            }
        }

        /// <summary>
        /// Raw native window handle for video output, stored but not managed here, like
        /// MirroringHwnd.
        /// </summary>
        public unsafe HWND__* VideoHwnd {
            get {
                return this.videoHwnd;
            }
            set {
                this.videoHwnd = value;
            }
        }

        public bool VideoHasPixelBuffer {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.videoHasPixelBuffer;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.videoHasPixelBuffer = value;
            }
        }

        public bool WantsToBeRecording {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return this.wantsToBeRecording;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                this.wantsToBeRecording = value;
            }
        }

        public int Width {
            get {
                return this.width;
            }
            set {
                this.width = value;
            }
        }

        public int XInset {
            get {
                return this.xInset;
            }
            set {
                this.xInset = value;
            }
        }

        public int YInset {
            get {
                return this.yInset;
            }
            set {
                this.yInset = value;
            }
        }

        public String Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }

        /// <summary>
        /// Builds a single-line summary; for example a client with no name yet at index 2 and no id
        /// gives "Name: [null] Index: 2 Id: [null] DeviceType: ...". Enum values print by their
        /// names.
        /// </summary>
        public override String ToString() {
            String text = "Name: " + (this.name ?? "[null]");
            text += " Index: " + this.index.ToString();
            text += " Id: " + (this.id ?? "[null]");
            text += " DeviceType: " + this.deviceType.ToString();
            text += " OldDeviceType: " + this.oldDeviceType.ToString();
            text += " Orientation: " + this.orientation.ToString();
            return text + " IsVisible: " + this.isVisible.ToString();
        }

        /// <summary>
        /// Re-queries the server and shifts the current type into oldDeviceType only when the value
        /// differs. For example, going from A to B gives old=A and current=B, and a second call
        /// that still reports B leaves old at A. On the first call from the constructor the current
        /// type is still the enum's zero value, which can end up in oldDeviceType.
        /// </summary>
        public unsafe void UpdateClientDeviceType() {
            RFWinClientDeviceType serverDeviceType = (RFWinClientDeviceType)NativeMethods.RFServerGetDeviceType(this.server, this.index);
            if (this.deviceType != serverDeviceType) {
                this.oldDeviceType = this.deviceType;
                this.deviceType = serverDeviceType;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies the server's name into a managed string through a temporary native buffer of
        /// 0x800 wide chars, which is 2048 × 2 = 4096 bytes. If the server returns no string or
        /// malloc fails, the existing name is kept.
        /// </summary>
        public unsafe void UpdateClientName() {
            _SQString* str;
            str = NativeMethods.RFServerGetDeviceName(this.server, this.index);
            if (str != null) {
                const int maxNameChars = 0x800;
                char* ptr;
                ptr = (char*)NativeMethods.malloc((uint)(maxNameChars * sizeof(char)));
                if (ptr != null) {
                    // Pre-terminating the buffer leaves an empty string if the conversion writes
                    // nothing.
                    ptr[0] = '\0';
                    NativeMethods.SQStringToWChar(str, ptr, maxNameChars);
                    // Forcing a terminator in the last slot stops the string constructor at 2047
                    // chars even if the conversion filled the buffer without one.
                    ptr[maxNameChars - 1] = '\0';
                    // The string constructor copies the characters, so the buffer can be freed
                    // right after.
                    this.name = new string(ptr);
                    NativeMethods.free(ptr);
                }
            }
            GC.KeepAlive(this);
        }

        public unsafe void UpdateConnectionType() {
            // Overwrites the connection type on every call with the raw native value cast to the
            // enum; an unlisted value is stored as is.
            this.clientConnectionType = (RFWinClientConnectionType)NativeMethods.RFServerGetDeviceConnectionTypes(this.server, this.index);
            // Keeps this instance reachable until the native call has returned, as in the other
            // Update methods.
            GC.KeepAlive(this);
        }
    }

}
