using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;

internal partial class GlobalFunctions {

    [FixedAddressValueType] internal static int activeInitializations;
    [FixedAddressValueType] internal static bool processInitialized;
    [FixedAddressValueType] internal static bool domainInitialized;
    [FixedAddressValueType] internal static bool nativeStartupDone;
    [FixedAddressValueType] internal static __scrt_native_startup_state __scrt_current_native_startup_state;
    [FixedAddressValueType] internal static unsafe delegate *<void>* __onexitbegin_m;
    [FixedAddressValueType] internal static unsafe delegate *<void>* __onexitend_m;
    [FixedAddressValueType] internal static ulong __exit_list_size;
    [FixedAddressValueType] internal static unsafe com.sun.star.uno.Type** runtimeExceptionTypeStorage;

    /// <summary>
    /// This runtime has one application domain, and it is the default one.
    /// </summary>
    [FixedAddressValueType] internal static bool isDefaultDomain = true;

    /// <summary>
    /// No loader call is running while managed code runs here, so the reason is neither 0 nor 1.
    /// </summary>
    [FixedAddressValueType] internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    /// <summary>
    /// The module's load step. The LanguageSupport lives only for the call; DomainUnload runs at
    /// process exit through ModuleUninitializer.
    /// </summary>
    [ModuleInitializer, SecurityCritical] internal static unsafe void LoadModule()
    {
        CrtImplementationDetails.LanguageSupport languageSupport;
        ConstructLanguageSupport(&languageSupport);
        try {
            Initialize(&languageSupport);
        } finally {
            DestroyLanguageSupport(&languageSupport);
        }
    }

    /// <summary>
    /// The load phases: the process step while the process is not initialized, the domain's exit
    /// table, then the registration for the unload events. Each phase stores its failure message
    /// before it runs.
    /// </summary>
    [SecurityCritical] internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* self)
    {
        if (!processInitialized) {
            perProcessProgress = CrtImplementationDetails.Progress.Started;
            InitializeDefaultAppDomain(self);
            perProcessProgress = CrtImplementationDetails.Progress.Finished;
        }
        SetTarget((GcRootString*) self, "The C++ module failed to load during appdomain initialization.\n");
        perAppDomainProgress = CrtImplementationDetails.Progress.Started;
        _initatexit_app_domain();
        domainInitialized = true;
        perAppDomainProgress = CrtImplementationDetails.Progress.Finished;
        InitializeUninitializer(self);
        managedInitialized = true;
        domainUnloadEnabled = 1;
    }

    [SecurityCritical] internal static void RunDefaultDomainInitialization()
    {
        nativeProgress = CrtImplementationDetails.Progress.Started;
        _initatexit_m();
        __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
        nativeStartupDone = true;
        nativeProgress = CrtImplementationDetails.Progress.Finished;
        processInitialized = true;
    }

    [SecurityCritical] internal static unsafe void _app_exit_callback()
    {
        RunExitTable(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    [SecurityCritical] internal static unsafe void _exit_callback()
    {
        RunExitTable(ref __onexitbegin_m, ref __onexitend_m);
    }

    /// <summary>
    /// Runs the entries of an exit table, last added first, frees the table and leaves the identity
    /// that its _initatexit_* entered. A table that was never made, or was already run, is null.
    /// </summary>
    [SecurityCritical] internal static unsafe void RunExitTable(ref delegate *<void>* encodedBegin, ref delegate *<void>* encodedEnd)
    {
        if (encodedBegin == null) {
            return;
        }
        delegate *<void>* begin = (delegate *<void>*) DecodePointer(encodedBegin);
        delegate *<void>* end = (delegate *<void>*) DecodePointer(encodedEnd);
        encodedBegin = null;
        encodedEnd = null;
        while (end > begin) {
            end--;
            (*end)();
        }
        Marshal.FreeHGlobal((IntPtr) begin);
        UnregisterIdentity();
    }

    [SecurityCritical] internal static unsafe void RunFinalUninitialization()
    {
        if (IsDefaultDomain()) {
            UninitializeDefaultDomain(null);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessShuttingDown() {
        return Environment.HasShutdownStarted;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDomainUnloading() {
        return AppDomain.CurrentDomain.IsFinalizingForUnload();
    }

    [SecurityCritical] internal static unsafe object GetIdentity()
    {
        if (identityHandle == null) {
            return null;
        }
        return GCHandle.FromIntPtr(new IntPtr(identityHandle)).Target;
    }

    [SecurityCritical] internal static unsafe void StoreIdentity(object value)
    {
        identityHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    [SecurityCritical] internal static unsafe void ClearIdentity()
    {
        GCHandle.FromIntPtr(new IntPtr(identityHandle)).Free();
        identityHandle = null;
    }

    /// <summary>
    /// The block from operator new is 39 bytes longer than asked for. The result is the first
    /// 32-byte boundary at least 8 bytes into the block, and those 8 bytes below it keep the
    /// address that new returned, which Deallocate reads back. A request too large to add the 39
    /// bytes to throws.
    /// </summary>
    internal static unsafe void* AllocateAligned(ulong _Bytes) {
        if (_Bytes > ulong.MaxValue - 39) {
            ThrowBadArrayLength();
        }
        long block = (long) @new(_Bytes + 39);
        long aligned = (block + 39) & ~31L;
        ((long*) aligned)[-1] = block;
        return (void*) aligned;
    }

    /// <summary>
    /// Frees what AllocateStorage gave for the same byte count; from 4096 bytes up that undoes the
    /// alignment of AllocateAligned.
    /// </summary>
    internal static unsafe void Deallocate(void* _Ptr, ulong _Bytes) {
        if (_Bytes >= 4096) {
            _Ptr = ((void**) _Ptr)[-1];
            _Bytes += 39;
        }
        delete(_Ptr, _Bytes);
    }

    internal static void ThrowBadArrayLength() {
        throw new OverflowException("bad array new length");
    }

    /// <summary>
    /// Up to a capacity of 15 the characters live in the inline buffer, above it behind the pointer.
    /// </summary>
    internal static unsafe sbyte* GetStringPointer(std.NarrowStringValue* self) {
        if (self->_Myres <= 15) {
            return self->_Bx._Buf;
        }
        return self->_Bx._Ptr;
    }

    internal static unsafe std.OutputStream* WriteCString(std.OutputStream* stream, sbyte* text) {
        long length = 0;
        while (text[length] != 0) {
            length++;
        }
        PutCharacters(GetStreamBuffer((std.StreamIos*) stream), text, length);
        return stream;
    }

    internal static unsafe rtl.OUString* AssignStringHandle(rtl.OUString* self, _rtl_uString* str) {
        rtl_uString_assign((_rtl_uString**) self, str);
        return self;
    }

    /// <summary>
    /// Widens count ASCII characters into buffer and returns the end of what was written.
    /// </summary>
    internal static unsafe char* AppendLiteral(sbyte* str, int count, char* buffer) {
        for (int index = 0; index < count; index++) {
            buffer[index] = (char) (byte) str[index];
        }
        return buffer + count;
    }

    /// <summary>
    /// The length of the OUString at address.
    /// </summary>
    internal static unsafe ulong GetLeftLength(long address) {
        return (ulong) (*(_rtl_uString**) address)->length;
    }

    /// <summary>
    /// The length of the node at address that joins two OUStrings; the named nodes all do.
    /// </summary>
    internal static unsafe ulong GetJoinedLength(long address) {
        rtl.StringConcatInner* node = (rtl.StringConcatInner*) address;
        return GetLeftLength(node->left) + GetLeftLength(node->right);
    }

    internal static ulong GetInnerLength(long address) {
        return GetJoinedLength(address);
    }

    internal static ulong GetPrefixLength(long address) {
        return GetJoinedLength(address);
    }

    internal static ulong GetDetailLength(long address) {
        return GetJoinedLength(address);
    }

    internal static ulong GetTypeNameLength(long address) {
        return GetJoinedLength(address);
    }

    internal static ulong GetPairLength(long address) {
        return GetJoinedLength(address);
    }

    /// <summary>
    /// Writes the characters of the OUString at address and returns the end of what was written.
    /// </summary>
    internal static unsafe char* AppendString(long address, char* buffer) {
        long length = (long) GetLeftLength(address);
        Buffer.MemoryCopy(OUStringData((rtl.OUString*) address), buffer, length * 2, length * 2);
        return buffer + length;
    }

    internal static unsafe char* AppendJoined(long address, char* buffer) {
        rtl.StringConcatInner* node = (rtl.StringConcatInner*) address;
        return AppendString(node->right, AppendString(node->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcat28* self, char* buffer) {
        return AppendLiteral((sbyte*) self->right, 28, AppendString(self->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcat43* self, char* buffer) {
        return AppendLiteral((sbyte*) self->right, 43, AppendString(self->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcat21* self, char* buffer) {
        return AppendLiteral((sbyte*) self->right, 21, AppendString(self->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcat37* self, char* buffer) {
        return AppendLiteral((sbyte*) self->right, 37, AppendString(self->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcat14* self, char* buffer) {
        return AppendLiteral((sbyte*) self->right, 14, AppendJoined(self->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcat2* self, char* buffer) {
        return AppendLiteral((sbyte*) self->right, 2, AppendJoined(self->left, buffer));
    }

    internal static unsafe char* AppendConcat(rtl.StringConcatInner* self, char* buffer) {
        return AppendJoined((long) self, buffer);
    }

    internal static unsafe char* AppendConcat(rtl.StringConcatMessage* self, char* buffer) {
        return AppendJoined((long) self, buffer);
    }

    internal static unsafe char* AppendConcat(rtl.StringConcatDetail* self, char* buffer) {
        return AppendJoined((long) self, buffer);
    }

    internal static unsafe char* AppendConcat(rtl.StringConcatTypeName* self, char* buffer) {
        return AppendJoined((long) self, buffer);
    }

    internal static unsafe char* AppendConcat(rtl.StringConcatPair* self, char* buffer) {
        return AppendJoined((long) self, buffer);
    }

    internal static unsafe void TYPELIB_DANGER_RELEASE(_typelib_TypeDescription* pDescr) {
        typelib_typedescription_release(pDescr);
    }

    /// <summary>
    /// Made on first use: a slot of unmanaged memory whose Type* points at the Type just behind it.
    /// </summary>
    internal static unsafe com.sun.star.uno.Type** GetRuntimeExceptionTypeStorage() {
        if (runtimeExceptionTypeStorage == null) {
            com.sun.star.uno.Type** slot = (com.sun.star.uno.Type**) Marshal.AllocHGlobal(16);
            *slot = (com.sun.star.uno.Type*) (slot + 1);
            string typeName = "com.sun.star.uno.RuntimeException";
            rtl.OUString name;
            fixed (char* text = typeName) {
                ConstructOUString(&name, text, typeName.Length);
            }
            ConstructType(*slot, com.sun.star.uno.TypeClass.EXCEPTION, &name);
            DestroyOUString(&name);
            runtimeExceptionTypeStorage = slot;
        }
        return runtimeExceptionTypeStorage;
    }

    /// <summary>
    /// Shares the message with an acquire; a context, when there is one, is acquired through its
    /// interface.
    /// </summary>
    internal static unsafe com.sun.star.uno.Exception* CopyException(com.sun.star.uno.Exception* self, com.sun.star.uno.Exception* other) {
        ConstructOUString(&self->Message, &other->Message);
        _uno_Interface* context = *(_uno_Interface**) &other->Context;
        *(_uno_Interface**) &self->Context = context;
        if (context != null) {
            context->acquire(context);
        }
        return self;
    }

    internal static unsafe void DestroyException(com.sun.star.uno.Exception* self) {
        DestroyOUString(&self->Message);
        _uno_Interface* context = *(_uno_Interface**) &self->Context;
        if (context != null) {
            context->release(context);
        }
    }

    internal static unsafe void AcquireCliProxy(cli_uno.CliProxy* self) {
        Interlocked.Increment(ref self->refCount);
    }

    /// <summary>
    /// The release that takes the count to 0 frees the proxy.
    /// </summary>
    internal static unsafe void ReleaseCliProxy(cli_uno.CliProxy* self) {
        if (Interlocked.Decrement(ref self->refCount) == 0) {
            cli_proxy_free(null, self);
        }
    }

    internal static unsafe void DestroyCliProxy(cli_uno.CliProxy* self) {
        FreeHandle(&self->cliObject);
    }

    internal static unsafe void DestroyBridge(cli_uno.Bridge* self) {
        FreeHandle(&self->cliObject);
    }

    private static readonly string[] unoTypeNames = {
        "boolean", "byte", "char", "short", "unsigned short", "long", "unsigned long", "hyper", "unsigned hyper",
        "float", "double", "string", "type", "void", "any", "com.sun.star.uno.XInterface"
    };

    private static readonly string[] cliTypeNames = {
        "System.Boolean", "System.Byte", "System.Char", "System.Int16", "System.UInt16", "System.Int32", "System.UInt32", "System.Int64", "System.UInt64",
        "System.Single", "System.Double", "System.String", "System.Type", "System.Void", "uno.Any", "System.Object"
    };

    internal static unsafe string MapUnoTypeName(_rtl_uString* unoName) {
        return MapTypeName(new string(&unoName->buffer, 0, unoName->length), false);
    }

    /// <summary>
    /// Maps one whole type name. A native sequence "[]x" is the CLI array "x[]"; the basic types map
    /// through the table; every other native name gets the prefix "unoidl.", which CLI names lose,
    /// and its type arguments are mapped the same way.
    /// </summary>
    internal static string MapTypeName(string name, bool cliToUno) {
        int dimensions = 0;
        while (cliToUno ? name.EndsWith("[]") : name.StartsWith("[]")) {
            name = cliToUno ? name.Substring(0, name.Length - 2) : name.Substring(2);
            dimensions++;
        }
        int index = Array.IndexOf(cliToUno ? cliTypeNames : unoTypeNames, name);
        string mapped;
        if (index >= 0) {
            mapped = (cliToUno ? unoTypeNames : cliTypeNames)[index];
        } else if (cliToUno) {
            mapped = MapPolymorphicName(name.StartsWith("unoidl.") ? name.Substring(7) : name, true);
        } else {
            mapped = "unoidl." + MapPolymorphicName(name, false);
        }
        string brackets = string.Concat(Enumerable.Repeat("[]", dimensions));
        return cliToUno ? brackets + mapped : mapped + brackets;
    }

    /// <summary>
    /// Keeps the part before '<' and maps each type argument, nested ones too, with MapTypeName.
    /// Example: "a.B<long,[]string>" gives "a.B<System.Int32,System.String[]>".
    /// </summary>
    internal static string MapPolymorphicName(string name, bool cliToUno) {
        int start = name.IndexOf('<') + 1;
        if (start == 0) {
            return name;
        }
        StringBuilder result = new StringBuilder(name, 0, start, name.Length);
        int depth = 0;
        for (int index = start; index < name.Length; index++) {
            char c = name[index];
            if (c == '<') {
                depth++;
            } else if ((c == ',' && depth == 0) || (c == '>' && depth-- == 0)) {
                result.Append(MapTypeName(name.Substring(start, index - start), cliToUno)).Append(c);
                start = index + 1;
            }
        }
        return result.ToString();
    }

    /// <summary>
    /// Looks the name up in every assembly loaded in the process; null when none holds it.
    /// </summary>
    internal static System.Type LoadCliType(string cliName) {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
            System.Type type = assembly.GetType(cliName);
            if (type != null) {
                return type;
            }
        }
        return null;
    }
}
