/*
 * Tests the module's load and unload life cycle through the static fields of GlobalFunctions: the
 * load phases and their progress flags, the active-initialization count, the process and
 * app-domain exit tables, domain unload, and the identity object with its lock. These fields are
 * shared by all tests and the assembly disables parallel runs, so a test that changes them saves
 * the old values and puts them back, mostly in finally blocks. Exit table pointers are stored
 * encoded, so tests call DecodePointer to reach the real array and EncodePointer to set a new end
 * after writing entries by hand.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CrtImplementationDetails;
using Xunit;

public unsafe class ModuleLoadTests {
    [Fact]
    public void ModuleInitializerRunsTheLoadPhases() {
        // These are the values the module initializer leaves before any test runs; other tests
        // restore them so that this one holds in any order.
        Assert.Equal(1, GlobalFunctions.activeInitializations);
        Assert.True(GlobalFunctions.processInitialized);
        Assert.True(GlobalFunctions.nativeStartupDone);
        Assert.True(GlobalFunctions.domainInitialized);
        Assert.True(GlobalFunctions.managedInitialized);
        Assert.Equal(1, GlobalFunctions.domainUnloadEnabled);
        Assert.Equal(Progress.Finished, GlobalFunctions.perProcessProgress);
        Assert.Equal(Progress.Finished, GlobalFunctions.perAppDomainProgress);
        Assert.Equal(__scrt_native_startup_state.initialized, GlobalFunctions.__scrt_current_native_startup_state);
        Assert.True(GlobalFunctions.__onexitbegin_m != null);
        Assert.True(GlobalFunctions.__onexitbegin_app_domain != null);
    }

    [Fact]
    public void FailingPhaseGivesItsMessageAndRestoresTheCount() {
        // Clearing the uninitializer singleton makes registration for the unload events fail with
        // a NullReferenceException. Initialize wraps that exception in a ModuleLoadException whose
        // message names the failing phase.
        ModuleUninitializer uninitializer = ModuleUninitializer._ModuleUninitializer;
        // The domain exit table pointers are saved and put back in finally, together with the
        // uninitializer and the language support object, whatever Initialize left behind.
        delegate *<void>* savedBegin = GlobalFunctions.__onexitbegin_app_domain, savedEnd = GlobalFunctions.__onexitend_app_domain;
        int before = GlobalFunctions.activeInitializations;
        LanguageSupport support;
        GlobalFunctions.ConstructLanguageSupport(&support);
        ModuleUninitializer._ModuleUninitializer = null;
        try {
            GlobalFunctions.Initialize(&support);
            Assert.Fail("Initialize did not throw");
        } catch (ModuleLoadException exception) {
            Assert.Equal("The C++ module failed to load during registration for the unload events.\n", exception.Message);
            Assert.IsType<NullReferenceException>(exception.InnerException);
        } finally {
            ModuleUninitializer._ModuleUninitializer = uninitializer;
            GlobalFunctions.DestroyLanguageSupport(&support);
            GlobalFunctions.__onexitbegin_app_domain = savedBegin;
            GlobalFunctions.__onexitend_app_domain = savedEnd;
        }
        // The count equals its value from before the call, so a failed load does not leave it
        // raised.
        Assert.Equal(before, GlobalFunctions.activeInitializations);
    }

    private static void Throw() {
        throw new InvalidOperationException("exit entry");
    }

    [Fact]
    public void CleanupThatThrowsKeepsBothExceptions() {
        delegate *<void>* savedBegin = GlobalFunctions.__onexitbegin_app_domain, savedEnd = GlobalFunctions.__onexitend_app_domain;
        // Builds a fresh domain exit table holding one entry, Throw, so that Cleanup has an entry
        // to run.
        GlobalFunctions._initatexit_app_domain();
        delegate *<void>* table = (delegate *<void>*) GlobalFunctions.DecodePointer(GlobalFunctions.__onexitbegin_app_domain);
        table[0] = &Throw;
        // The end pointer is stored encoded and points one slot past the single entry.
        GlobalFunctions.__onexitend_app_domain = (delegate *<void>*) GlobalFunctions.EncodePointer(table + 1);
        // The count is raised by hand to 2, and the final assert expects Cleanup to bring it back
        // to 1.
        Interlocked.Increment(ref GlobalFunctions.activeInitializations);
        LanguageSupport support;
        GlobalFunctions.ConstructLanguageSupport(&support);
        Exception inner = new Exception("load");
        try {
            // Cleanup runs the exit entry, which throws. The load exception passed in comes back
            // as InnerException and the entry's exception as NestedException, both in one
            // ModuleLoadExceptionHandlerException.
            GlobalFunctions.Cleanup(&support, inner);
            Assert.Fail("Cleanup did not throw");
        } catch (ModuleLoadExceptionHandlerException exception) {
            Assert.Same(inner, exception.InnerException);
            Assert.Equal("exit entry", exception.NestedException.Message);
        } finally {
            GlobalFunctions.DestroyLanguageSupport(&support);
            GlobalFunctions.__onexitbegin_app_domain = savedBegin;
            GlobalFunctions.__onexitend_app_domain = savedEnd;
        }
        Assert.Equal(1, GlobalFunctions.activeInitializations);
    }
}

public unsafe class ModuleUnloadTests {
    [Fact]
    public void DomainUnloadActsOnceAndOnlyOnceEnabled() {
        try {
            // With unload disabled, DomainUnload neither lowers the count nor sets the started
            // flag.
            GlobalFunctions.domainUnloadEnabled = 0;
            GlobalFunctions.DomainUnload(null, EventArgs.Empty);
            Assert.Equal(1, GlobalFunctions.activeInitializations);
            Assert.Equal(0, GlobalFunctions.domainUnloadStarted);

            // Enabled with a count of 2, the first call lowers it to 1 and clears the domain exit
            // table. The second call changes nothing because the started flag is already set, and
            // the process stays initialized while the count is above zero.
            GlobalFunctions.domainUnloadEnabled = 1;
            GlobalFunctions.activeInitializations = 2;
            GlobalFunctions.DomainUnload(null, EventArgs.Empty);
            GlobalFunctions.DomainUnload(null, EventArgs.Empty);
            Assert.Equal(1, GlobalFunctions.activeInitializations);
            Assert.True(GlobalFunctions.__onexitbegin_app_domain == null);
            Assert.True(GlobalFunctions.processInitialized);

            // The last transition runs the process teardown.
            GlobalFunctions.ResetUnloadStarted();
            // Clearing the started flag lets a third call run. This call takes the count from 1 to
            // 0 and so triggers the process teardown.
            GlobalFunctions.DomainUnload(null, EventArgs.Empty);
            Assert.Equal(0, GlobalFunctions.activeInitializations);
            Assert.False(GlobalFunctions.processInitialized);
            Assert.False(GlobalFunctions.domainInitialized);
            Assert.False(GlobalFunctions.nativeStartupDone);
            Assert.Equal(__scrt_native_startup_state.uninitialized, GlobalFunctions.__scrt_current_native_startup_state);
            Assert.True(GlobalFunctions.__onexitbegin_m == null);

            // Native startup is no longer done, so a second teardown leaves its state alone.
            GlobalFunctions.__scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
            // UninitializeDefaultDomain returns 0 and, with nativeStartupDone false, leaves the
            // startup state that was set by hand.
            Assert.Equal(0, GlobalFunctions.UninitializeDefaultDomain(null));
            Assert.Equal(__scrt_native_startup_state.initialized, GlobalFunctions.__scrt_current_native_startup_state);
        } finally {
            // Rebuilds the loaded state from a count of 0 and an uninitialized process, then calls
            // LoadModule, so later tests find the values that ModuleInitializerRunsTheLoadPhases
            // asserts.
            GlobalFunctions.ResetUnloadStarted();
            GlobalFunctions.domainUnloadEnabled = 1;
            GlobalFunctions.activeInitializations = 0;
            GlobalFunctions.processInitialized = false;
            GlobalFunctions.LoadModule();
        }
    }

    [Fact]
    public void UninitializationIsNotRequiredWhileTheProcessRuns() {
        bool saved = GlobalFunctions.processInitialized;
        GlobalFunctions.processInitialized = false;
        // With processInitialized false, uninitialization is reported as not required.
        Assert.False(GlobalFunctions.IsUninitializationRequired());
        GlobalFunctions.processInitialized = saved;
    }

    [Fact]
    public void ManagedCodeIsSafeOutsideLoaderCalls() {
        uint saved = GlobalFunctions.__scrt_native_dllmain_reason;
        // Managed code is reported safe for the loader reason present during a test run and for 2,
        // and unsafe while the stored reason is 0 or 1.
        Assert.True(GlobalFunctions.__scrt_is_safe_for_managed_code());
        foreach (uint reason in new uint[] { 0, 1 }) {
            GlobalFunctions.__scrt_native_dllmain_reason = reason;
            Assert.False(GlobalFunctions.__scrt_is_safe_for_managed_code());
        }
        GlobalFunctions.__scrt_native_dllmain_reason = 2;
        Assert.True(GlobalFunctions.__scrt_is_safe_for_managed_code());
        GlobalFunctions.__scrt_native_dllmain_reason = saved;
    }

    [Fact]
    public void ResetsReturnTheFieldsToTheirStart() {
        int enabled = GlobalFunctions.domainUnloadEnabled, started = GlobalFunctions.domainUnloadStarted;
        bool managed = GlobalFunctions.managedInitialized;
        Progress perProcess = GlobalFunctions.perProcessProgress, perAppDomain = GlobalFunctions.perAppDomainProgress;
        Progress vtable = GlobalFunctions.vtableProgress, native = GlobalFunctions.nativeProgress;
        // Two fields are first set away from their start values, so the resets are seen to act
        // rather than find the fields already cleared.
        GlobalFunctions.domainUnloadStarted = 1;
        GlobalFunctions.vtableProgress = Progress.Finished;
        // Each reset returns its field to 0, false or NotStarted. That includes
        // domainUnloadEnabled, which is 1 once the module has loaded.
        GlobalFunctions.ResetUnloadEnabled();
        GlobalFunctions.ResetUnloadStarted();
        GlobalFunctions.ResetManagedInitialized();
        GlobalFunctions.ResetPerProcessProgress();
        GlobalFunctions.ResetVtableProgress();
        GlobalFunctions.ResetPerAppDomainProgress();
        GlobalFunctions.ResetNativeProgress();
        Assert.Equal(0, GlobalFunctions.domainUnloadEnabled);
        Assert.Equal(0, GlobalFunctions.domainUnloadStarted);
        Assert.False(GlobalFunctions.managedInitialized);
        Assert.Equal(Progress.NotStarted, GlobalFunctions.perProcessProgress);
        Assert.Equal(Progress.NotStarted, GlobalFunctions.vtableProgress);
        Assert.Equal(Progress.NotStarted, GlobalFunctions.perAppDomainProgress);
        Assert.Equal(Progress.NotStarted, GlobalFunctions.nativeProgress);
        // All seven values are put back, since other tests assert the loaded values of these
        // fields.
        GlobalFunctions.domainUnloadEnabled = enabled;
        GlobalFunctions.domainUnloadStarted = started;
        GlobalFunctions.managedInitialized = managed;
        GlobalFunctions.perProcessProgress = perProcess;
        GlobalFunctions.perAppDomainProgress = perAppDomain;
        GlobalFunctions.vtableProgress = vtable;
        GlobalFunctions.nativeProgress = native;
    }
}

public unsafe class ExitTableTests {
    /// <summary>
    /// Each exit entry appends its number here, so the order in which a table runs its entries can
    /// be read back.
    /// </summary>
    private static readonly List<int> calls = new List<int>();

    private static void First() {
        calls.Add(1);
    }

    private static void Second() {
        calls.Add(2);
    }

    [Fact]
    public void ProcessTableRunsItsEntriesLastFirstAndIsFreed() {
        delegate *<void>* savedBegin = GlobalFunctions.__onexitbegin_m, savedEnd = GlobalFunctions.__onexitend_m;
        int count = GlobalFunctions.identityCount;
        // _initatexit_m allocates a 32-entry process table, stores it encoded with begin equal to
        // end, and raises identityCount by one.
        Assert.Equal(1, GlobalFunctions._initatexit_m());
        Assert.Equal(32UL, GlobalFunctions.__exit_list_size);
        Assert.True(GlobalFunctions.__onexitbegin_m == GlobalFunctions.__onexitend_m);
        delegate *<void>* table = (delegate *<void>*) GlobalFunctions.DecodePointer(GlobalFunctions.__onexitbegin_m);
        // The decoded table differs from the stored begin, which shows that the stored pointer is
        // encoded.
        Assert.True(table != GlobalFunctions.__onexitbegin_m);
        Assert.Equal(count + 1, GlobalFunctions.identityCount);
        table[0] = &First;
        table[1] = &Second;
        // First and Second fill slots 0 and 1, and the encoded end is moved past both.
        GlobalFunctions.__onexitend_m = (delegate *<void>*) GlobalFunctions.EncodePointer(table + 2);
        calls.Clear();
        // _exit_callback calls the entries last to first, so the record reads 2 then 1. It then
        // clears begin and returns identityCount to its earlier value.
        GlobalFunctions._exit_callback();
        Assert.Equal(new[] { 2, 1 }, calls);
        Assert.True(GlobalFunctions.__onexitbegin_m == null);
        Assert.Equal(count, GlobalFunctions.identityCount);
        GlobalFunctions.__onexitbegin_m = savedBegin;
        GlobalFunctions.__onexitend_m = savedEnd;
    }

    [Fact]
    public void DomainTableIsEmptyUntilAnEntryIsAdded() {
        delegate *<void>* savedBegin = GlobalFunctions.__onexitbegin_app_domain, savedEnd = GlobalFunctions.__onexitend_app_domain;
        // The domain table is set up the same way. With begin equal to end, the callback runs no
        // entry but still clears begin.
        Assert.Equal(1, GlobalFunctions._initatexit_app_domain());
        Assert.Equal(32UL, GlobalFunctions.__exit_list_size_app_domain);
        Assert.True(GlobalFunctions.__onexitbegin_app_domain == GlobalFunctions.__onexitend_app_domain);
        calls.Clear();
        GlobalFunctions._app_exit_callback();
        Assert.Empty(calls);
        Assert.True(GlobalFunctions.__onexitbegin_app_domain == null);
        // A second call, with begin already null, runs without error.
        GlobalFunctions._app_exit_callback();
        GlobalFunctions.__onexitbegin_app_domain = savedBegin;
        GlobalFunctions.__onexitend_app_domain = savedEnd;
    }
}

public unsafe class IdentityTests {
    /// <summary>
    /// Runs a test with the identity handle cleared and the count at zero, then restores both, so
    /// each identity test starts with no identity.
    /// </summary>
    private static void WithoutIdentity(Action test) {
        void* handle = GlobalFunctions.identityHandle;
        int count = GlobalFunctions.identityCount;
        GlobalFunctions.identityHandle = null;
        GlobalFunctions.identityCount = 0;
        try {
            test();
        } finally {
            GlobalFunctions.identityHandle = handle;
            GlobalFunctions.identityCount = count;
        }
    }

    [Fact]
    public void NestedEntriesKeepTheIdentityUntilTheLastLeave() {
        WithoutIdentity(() => {
            // Two nested enters share one identity object. Leaving once keeps the count at 1 and
            // the same object, and only the second leave removes it.
            GlobalFunctions.EnterIdentity();
            object identity = GlobalFunctions.GetIdentity();
            GlobalFunctions.EnterIdentity();
            GlobalFunctions.LeaveIdentity();
            Assert.Equal(1, GlobalFunctions.identityCount);
            Assert.Same(identity, GlobalFunctions.GetIdentity());
            GlobalFunctions.LeaveIdentity();
            Assert.False(GlobalFunctions.HasIdentity());
            // RegisterIdentity then creates a new object, which UnregisterIdentity removes again.
            Assert.True(GlobalFunctions.RegisterIdentity());
            Assert.NotSame(identity, GlobalFunctions.GetIdentity());
            GlobalFunctions.UnregisterIdentity();
            Assert.False(GlobalFunctions.HasIdentity());
        });
    }

    [Fact]
    public void LockNeedsAnIdentity() {
        WithoutIdentity(() => {
            // With no identity, the Try forms return false and LockIdentity throws
            // ArgumentNullException. Once an identity is entered, TryLockIdentity holds the
            // identity object's Monitor and TryUnlockIdentity releases it.
            Assert.False(GlobalFunctions.TryLockIdentity());
            Assert.False(GlobalFunctions.TryUnlockIdentity());
            Assert.Throws<ArgumentNullException>(() => GlobalFunctions.LockIdentity());
            GlobalFunctions.EnterIdentity();
            Assert.True(GlobalFunctions.TryLockIdentity());
            Assert.True(Monitor.IsEntered(GlobalFunctions.GetIdentity()));
            Assert.True(GlobalFunctions.TryUnlockIdentity());
            Assert.False(Monitor.IsEntered(GlobalFunctions.GetIdentity()));
            GlobalFunctions.LeaveIdentity();
        });
    }
}
