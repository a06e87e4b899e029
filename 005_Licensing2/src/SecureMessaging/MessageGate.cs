/*
 * Shows resource-backed warning or error notices and gets text or a yes/no answer from
 * LicenseHelper.CheckLicense under the shared SyncLock. The two text readers clear the static
 * cachedText field and call CheckLicense with flags that request text. They then run the
 * EngineState TextRequest section and return whatever string cachedText holds. HasResult passes
 * its key in the slot the text readers leave empty and reports only whether CheckLicense returned
 * an object.
 */
namespace SecureMessaging {
    /// <summary>
    /// Static gate that routes text requests through LicenseHelper.CheckLicense under the
    /// shared SyncLock and shows warning or error notices; every public member returns or reports
    /// a result rather than throwing.
    /// </summary>
    internal class MessageGate {
        /// <summary>
        /// Written during CheckLicense and read by the text readers; it starts as an empty string
        /// from the static constructor.
        /// </summary>
        internal static object cachedText;
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool ShowWarningAndFail() {
            global::Licensing2.LicenseHelper.ShowMessage(global::App.Hashing.CryptoHelper.LoadResourceString(56644));
            // Returns false after showing the message, so the call can stand as a failing result.
            return false;
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool ShowErrorAndFail() {
            // Same shape as ShowWarningAndFail; only the resource id of the message differs.
            global::Licensing2.LicenseHelper.ShowMessage(global::App.Hashing.CryptoHelper.LoadResourceString(56776));
            return false;
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ReadCachedText() {
            unchecked {
                lock (global::Licensing2.LicenseHelper.SyncLock) {
                    // Reset before CheckLicense so a call that sets nothing returns an empty
                    // string rather than the previous caller's text.
                    cachedText = "";
                    // Differs from HasResult's call in three arguments: the sixth is true, the
                    // seventh false, and the eighth is empty instead of a key.
                    new global::Licensing2.LicenseHelper().CheckLicense(null, global::System.Type.GetTypeFromHandle(global::Runtime.Handles.HandleResolver.GetTypeHandle(33554490)), null, true, false, true, false, "", "", null, false, false, false);
                    // Begin, Check and End run in that order for TextRequest, after CheckLicense
                    // and before cachedText is read, all inside the lock.
                    global::LicenseRuntime.EngineState.GetInstance().BeginSection(global::LicenseModels.LicenseStatus.TextRequest);
                    global::LicenseRuntime.EngineState.GetInstance().CheckSection(global::LicenseModels.LicenseStatus.TextRequest);
                    global::LicenseRuntime.EngineState.GetInstance().EndSection(global::LicenseModels.LicenseStatus.TextRequest);
                    // A stored non-string throws InvalidCastException here, while a stored null is
                    // returned as null.
                    return ((string)(cachedText));
                }
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ReadFormattedText(bool option1, bool option2, bool option3, bool option4, bool option5, bool option6) {
            unchecked {
                lock (global::Licensing2.LicenseHelper.SyncLock) {
                    cachedText = "";
                    // The six booleans pass through FormatFlags into the eighth argument, which
                    // ReadCachedText leaves empty. The call is otherwise the same as in
                    // ReadCachedText.
                    new global::Licensing2.LicenseHelper().CheckLicense(null, global::System.Type.GetTypeFromHandle(global::Runtime.Handles.HandleResolver.GetTypeHandle(33554490)), null, true, false, true, false, global::Licensing2.LicenseHelper.FormatFlags(option1, option2, option3, option4, option5, option6), "", null, false, false, false);
                    global::LicenseRuntime.EngineState.GetInstance().BeginSection(global::LicenseModels.LicenseStatus.TextRequest);
                    global::LicenseRuntime.EngineState.GetInstance().CheckSection(global::LicenseModels.LicenseStatus.TextRequest);
                    global::LicenseRuntime.EngineState.GetInstance().EndSection(global::LicenseModels.LicenseStatus.TextRequest);
                    return ((string)(cachedText));
                }
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool HasResult(object key) {
            unchecked {
                lock (global::Licensing2.LicenseHelper.SyncLock) {
                    bool result = default;
                    // The key must be a string or null; any other type throws InvalidCastException
                    // before CheckLicense runs.
                    object obj = new global::Licensing2.LicenseHelper().CheckLicense(null, global::System.Type.GetTypeFromHandle(global::Runtime.Handles.HandleResolver.GetTypeHandle(33554490)), null, true, false, false, true, ((string)(key)), "", null, false, false, false);
                    // The diagnostic section runs only when CheckLicense returns a non-null
                    // object; a null result skips it and returns false.
                    if (!(obj == null)) {
                        global::LicenseRuntime.EngineState.GetInstance().BeginSection(global::LicenseModels.LicenseStatus.ResultCheck);
                        global::LicenseRuntime.EngineState.GetInstance().CheckSection(global::LicenseModels.LicenseStatus.ResultCheck);
                        global::LicenseRuntime.EngineState.GetInstance().EndSection(global::LicenseModels.LicenseStatus.ResultCheck);
                        // Only the null check decides the answer; the returned object's contents
                        // are never inspected.
                        result = true;
                    } else {
                        result = false;
                    }
                    return result;
                }
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MessageGate() {
            // Runs the same bootstrap as the static constructor; every member is static, so an
            // instance holds no state.
            global::Runtime.Bootstrap.Bootstrapper.Initialize();
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static MessageGate() {
            global::Runtime.Bootstrap.Bootstrapper.Initialize();
            // Set after Bootstrapper.Initialize so the readers' first access finds a string rather
            // than null.
            cachedText = "";
        }
        internal static bool IsEnabled() {
            return true;
        }
        internal static bool IsDisabled() {
            return false;
        }
    }
}
