using System;
using System.Runtime.InteropServices;

namespace Squirrels
{
    /// <summary>
    /// One request to the licence server (register a key, or check it against the blacklist); the answer
    /// comes back through the License* thunks to the given callback.
    /// </summary>
    public class SQLicenseValidation
    {
        private readonly ISQLicenseValidationCallback callback;

        private bool useQAEndpoints;

        public SQLicenseValidation(ISQLicenseValidationCallback callback)
        {
            this.callback = callback;
        }

        public ISQLicenseValidationCallback GetNativeCallback()
        {
            return this.callback;
        }

        /// <summary>
        /// Read when a request is sent, so it must be set before PhoneHome or ValidateBL.
        /// </summary>
        public void SetUseQAEndpoints(bool useQAEndpoints)
        {
            this.useQAEndpoints = useQAEndpoints;
        }

        public unsafe void PhoneHome(string key, string version)
        {
            // Each call allocates a new handle and this class never frees it. The handle keeps
            // this object reachable until the receiver of the context frees it.
            void* context = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(this));
            NativeMethods.SQLicenseServerPhoneHome(NativeMethods.SQStringFromString(key), NativeMethods.SQStringFromString(version), this.useQAEndpoints, context);
        }

        public unsafe void ValidateBL(string key, string version)
        {
            void* context = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(this));
            NativeMethods.SQLicenseServerValidate(NativeMethods.SQStringFromString(key), NativeMethods.SQStringFromString(version), this.useQAEndpoints, context);
        }
    }
}
