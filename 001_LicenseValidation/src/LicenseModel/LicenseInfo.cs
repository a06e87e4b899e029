/*
 * Holds the fields that describe one license, such as its dates, limits, counters, flags and
 * states, and reads or writes one stored value through HardwareLicenseProvider. Most members are
 * plain get/set pairs over a private field. ComputeState chooses between the internal state field
 * and _currentState, depending on isReady. ReadProtectedValue and WriteProtectedValue each lock
 * HardwareLicenseProvider.SyncRoot, then load a record from the registry, drives and files in that
 * order. The write path then saves the record back.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using LicenseEnums;
using LicenseStatus;
using LicenseValidation;
using Rules;

namespace LicenseModel
{
    /// <summary>
    /// Nearly every accessor has the same shape, so a maintainer changing a field only needs to
    /// update its pair. The exceptions are ComputeState, FloatingLicense and the two
    /// protected-value methods.
    /// </summary>
    internal class LicenseInfo
    {
        private DateTime _expirationDate;
        private bool _isActive;
        private bool _isTrial;
        private int _expirationDays;
        private int _executionLimit;
        private int _executions;
        private int _lockCount;
        private int _runtimeLimit;
        private bool _isOffline;
        private bool _isDemo;
        private int _runtime;
        private bool _isNetwork;
        private int _globalTime;
        private int _sessionTime;
        private int _instances;
        private bool _isRegistered;
        private bool _isValid;
        private bool _isOnline;
        /// <summary>
        /// Stored as object and cast to string by HardwareID's getter. Only the typed setter writes
        /// it in this class, so the cast holds and a null stays null.
        /// </summary>
        private object _hardwareId;
        /// <summary>
        /// Cast to SortedList by GetProperties. SetProperties is the only writer here, so the
        /// stored value is always a SortedList or null.
        /// </summary>
        private object _properties;
        private LicenseState _currentState;
        private LicenseState _previousState;
        private LicenseState _defaultState;
        private LicenseStatusInfo _statusInfo;
        private bool _isPending;
        private object _licenseServer;
        private bool _floatingLicense;
        private object _serverEndpoint;
        private bool _isLoaded;
        private bool _isBlocked;
        private bool _isExpired;
        private bool _isShared;
        private bool _isLogged;
        private bool _isSynced;
        private bool _isCached;
        /// <summary>
        /// A bare internal field with no accessor. ComputeState reads it to decide whether state
        /// may override _currentState.
        /// </summary>
        internal bool isReady;
        /// <summary>
        /// Read by ComputeState only while isReady is true. Written directly by other code rather
        /// than through a setter.
        /// </summary>
        internal LicenseState state;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetFloatingLicense() => FloatingLicense;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFloatingLicense(bool value) => FloatingLicense = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetServerEndpoint() => (string)_serverEndpoint;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetServerEndpoint(string value) => _serverEndpoint = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseState ComputeState()
        {
            // Before isReady is set, state is ignored completely, even when it holds one of the
            // four values checked below.
            if (!isReady)
                return _currentState;

            // Any state outside these four falls through to _currentState, so state can only
            // override toward Expired, Blocked, Revoked or Invalid.
            if (state == LicenseState.Expired
                || state == LicenseState.Blocked
                || state == LicenseState.Revoked
                || state == LicenseState.Invalid)
                return state;

            return _currentState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCurrentState(LicenseState value) => _currentState = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseState GetPreviousState() => _previousState;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPreviousState(LicenseState value) => _previousState = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseState GetDefaultState() => _defaultState;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDefaultState(LicenseState value) => _defaultState = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseStatusInfo GetStatusInfo() => _statusInfo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetStatusInfo(LicenseStatusInfo value) => _statusInfo = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsPending() => _isPending;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsPending(bool value) => _isPending = value;

        /// <summary>
        /// GetFloatingLicense and SetFloatingLicense go through this property, so all three touch
        /// the same _floatingLicense field.
        /// </summary>
        public bool FloatingLicense
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _floatingLicense;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _floatingLicense = value;
        }

        public string LicenseServer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (string)_licenseServer;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _licenseServer = value;
        }

        public DateTime ExpirationDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _expirationDate;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _expirationDate = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsActive() => _isActive;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsActive(bool value) => _isActive = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsTrial() => _isTrial;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsTrial(bool value) => _isTrial = value;

        public int ExpirationDays
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _expirationDays;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _expirationDays = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetExecutionLimit() => _executionLimit;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetExecutionLimit(int value) => _executionLimit = value;

        public int Executions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _executions;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _executions = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetRuntimeLimit() => _runtimeLimit;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRuntimeLimit(int value) => _runtimeLimit = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsOffline() => _isOffline;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsOffline(bool value) => _isOffline = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsDemo() => _isDemo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsDemo(bool value) => _isDemo = value;

        public int Runtime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _runtime;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _runtime = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsNetwork() => _isNetwork;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsNetwork(bool value) => _isNetwork = value;

        public int GlobalTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _globalTime;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _globalTime = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSessionTime() => _sessionTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSessionTime(int value) => _sessionTime = value;

        public int Instances
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _instances;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _instances = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsRegistered() => _isRegistered;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsRegistered(bool value) => _isRegistered = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsValid() => _isValid;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsValid(bool value) => _isValid = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadProtectedValue()
        {
            try
            {
                // Uses the same lock as WriteProtectedValue, so a read cannot run between another
                // thread's load and save.
                lock (HardwareLicenseProvider.SyncRoot)
                {
                    // GetMachineId runs before each load, on both the read and the write path.
                    HardwareLicenseProvider.GetMachineId();

                    HardwareLicenseProvider.LicenseRecord record = null;
                    // The record is passed by reference to each loader in turn. A later source can
                    // fill or replace what an earlier one produced.
                    HardwareLicenseProvider.LoadLicenseFromRegistry(ref record, null, true);
                    HardwareLicenseProvider.LoadLicenseFromDrives(ref record, GetType(), null);
                    HardwareLicenseProvider.LoadLicenseFromFiles(ref record, null, true);

                    // When no source yields a record, a new one is used, so the code below always
                    // has an object to read from.
                    if (record == null)
                        record = new HardwareLicenseProvider.LicenseRecord();

                    // Replaces the string for key 65322 with the one for 60334.
                    // WriteProtectedValue applies the same pair in the opposite direction before
                    // saving.
                    return ((string)record.ProtectedValue).Replace(StringLookup.GetString(65322), StringLookup.GetString(60334));
                }
            }
            catch
            {
            }

            // Reached only after an exception, because the locked block returns on success.
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteProtectedValue(string value)
        {
            // When IsEnabled(100) is false, the write returns without loading or saving anything.
            // ReadProtectedValue has no such check.
            if (!StringLookup.IsEnabled(100))
                return;

            try
            {
                // Holding SyncRoot across the load, the change and SaveLicense keeps the
                // load-modify-save sequence from interleaving with a concurrent read or write.
                lock (HardwareLicenseProvider.SyncRoot)
                {
                    HardwareLicenseProvider.GetMachineId();

                    // The current record is loaded first, so the save starts from its existing
                    // contents and only ProtectedValue is replaced.
                    HardwareLicenseProvider.LicenseRecord record = null;
                    HardwareLicenseProvider.LoadLicenseFromRegistry(ref record, null, true);
                    HardwareLicenseProvider.LoadLicenseFromDrives(ref record, GetType(), null);
                    HardwareLicenseProvider.LoadLicenseFromFiles(ref record, null, true);

                    // If no source had a record, a fresh one is created and saved with just
                    // ProtectedValue set.
                    if (record == null)
                        record = new HardwareLicenseProvider.LicenseRecord();

                    // A null value throws here, and the catch below swallows it, so nothing is
                    // saved.
                    record.ProtectedValue = value.Replace(StringLookup.GetString(60334), StringLookup.GetString(65322));
                    // Saves under the same lock and with the same GetType() argument that was
                    // passed to LoadLicenseFromDrives.
                    HardwareLicenseProvider.SaveLicense(ref record, GetType(), true, null);
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsOnline() => _isOnline;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsOnline(bool value) => _isOnline = value;

        public string HardwareID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (string)_hardwareId;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _hardwareId = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SortedList GetProperties() => (SortedList)_properties;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetProperties(SortedList value) => _properties = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsLoaded() => _isLoaded;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsLoaded(bool value) => _isLoaded = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsBlocked() => _isBlocked;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsBlocked(bool value) => _isBlocked = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsExpired() => _isExpired;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsExpired(bool value) => _isExpired = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsShared() => _isShared;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsShared(bool value) => _isShared = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsLogged() => _isLogged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsLogged(bool value) => _isLogged = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsSynced() => _isSynced;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsSynced(bool value) => _isSynced = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsCached() => _isCached;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsCached(bool value) => _isCached = value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetLockCount() => _lockCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLockCount(int value) => _lockCount = value;
    }
}
