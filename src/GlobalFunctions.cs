/*
 * Provides the static support layer a mixed native and managed bridge module runs on: P/Invoke
 * entry points into the C runtime, the sal and cppu libraries and KERNEL32, plus many small
 * helpers that treat native structs as raw pointer slots and read or write their first 8 bytes as
 * a string handle, type reference, owned memory block or GCHandle. Reference-counted handles
 * follow a pattern where a construct call acquires and a destroy call releases, while owning
 * memory pointers are moved by zeroing the source so only one holder ever calls free. The GCHandle
 * wrappers let native structs keep managed objects such as strings, types and arrays reachable.
 * Module start-up and shutdown share the static progress fields, the identity fields and an
 * activeInitializations counter: Initialize raises the counter before running module
 * initialization, and Cleanup or DomainUnload lower it, running the final uninitialization only on
 * the drop to zero.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class GlobalFunctions {

    /// <summary>
    /// Every static from here to the end of the field list is marked FixedAddressValueType, so its
    /// address stays fixed for its lifetime and native code can keep a pointer to it. This one is
    /// set to 1 by DomainUnload through Interlocked.Exchange, so the unload work runs at most once
    /// until ResetUnloadStarted clears it again.
    /// </summary>
    [FixedAddressValueType] internal static int domainUnloadStarted;
    /// <summary>
    /// The Progress fields record how far a start-up phase got; the Reset methods near the end of
    /// the class put each back to NotStarted.
    /// </summary>
    [FixedAddressValueType] internal static CrtImplementationDetails.Progress vtableProgress;
    [FixedAddressValueType] internal static CrtImplementationDetails.Progress nativeProgress;
    /// <summary>
    /// Nonzero enables DomainUnload. While it is 0, unload events are ignored and leave
    /// domainUnloadStarted untouched. ResetUnloadEnabled sets it back to 0.
    /// </summary>
    [FixedAddressValueType] internal static int domainUnloadEnabled;
    [FixedAddressValueType] internal static bool managedInitialized;
    [FixedAddressValueType] internal static CrtImplementationDetails.Progress perProcessProgress;
    [FixedAddressValueType] internal static CrtImplementationDetails.Progress perAppDomainProgress;
    /// <summary>
    /// End pointer of the per-app-domain exit table. _initatexit_app_domain sets it equal to the
    /// begin pointer, which marks the table as empty.
    /// </summary>
    [FixedAddressValueType] internal static unsafe delegate *<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value for the current identity object; null means GetCurrentIdentity has
    /// nothing to return. SetCurrentIdentity clears it before storing a new value.
    /// </summary>
    [FixedAddressValueType] internal static unsafe void* identityHandle;
    /// <summary>
    /// Nesting depth of EnterIdentity calls. EnterIdentity resets it to 0 when it creates a fresh
    /// identity, and LeaveIdentity clears the identity when the depth drops back to 0.
    /// </summary>
    [FixedAddressValueType] internal static int identityCount;
    /// <summary>
    /// Capacity of the app-domain exit table in entries. It is 32 after initialization, which fills
    /// the 256-byte block at 8 bytes per function pointer.
    /// </summary>
    [FixedAddressValueType] internal static ulong __exit_list_size_app_domain;
    /// <summary>
    /// Begin pointer of the app-domain exit table. It is stored in encoded form by EncodePointer,
    /// so it has to go through DecodePointer before anyone dereferences it.
    /// </summary>
    [FixedAddressValueType] internal static unsafe delegate *<void>* __onexitbegin_app_domain;

        /// <summary>
        /// Reverses EncodePointer. The exit table pointers are kept encoded and need this call to
        /// become usable addresses again.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity, SecurityCritical] public static extern unsafe void* DecodePointer(void* _Ptr);

        /// <summary>
        /// Scrambles a pointer so that a value read straight from memory is not directly usable.
        /// Both atexit initializers store their table through this call.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
        [SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SecurityCritical] public static extern unsafe void* EncodePointer(void* _Ptr);

        /// <summary>
        /// Most msvcrt imports from here on use Cdecl with SetLastError. The delete, new,
        /// SizedDelete, _getFiberPtrId, security-cookie and _Init_thread entries declare neither,
        /// so they get the default platform calling convention.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "GetCvt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe _Cvtvec* GetCvt(std._Locinfo* p0, _Cvtvec* p1);

        [DllImport("msvcrt", EntryPoint = "GetDays", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe ushort* GetDays(std._Locinfo* p0);

        [DllImport("msvcrt", EntryPoint = "GetMonths", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe ushort* GetMonths(std._Locinfo* p0);

        /// <summary>
        /// The return is marshalled as a single byte (U1) rather than the default four-byte Win32
        /// BOOL, which matches a one-byte native bool.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "IsGood", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern unsafe bool IsGood(std.ios_base* p0);

        [DllImport("msvcrt", EntryPoint = "GetFlags", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int GetFlags(std.ios_base* p0);

        /// <summary>
        /// This one-argument form and the two-argument form on the next import share the native
        /// entry name Width and differ only in the extra long argument.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "Width", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe long Width(std.ios_base* p0);

        [DllImport("msvcrt", EntryPoint = "Width", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe long Width(std.ios_base* p0, long p1);

        [DllImport("msvcrt", EntryPoint = "OstreamSuffix", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void OstreamSuffix(std.OutputStream* p0);

        [DllImport("msvcrt", EntryPoint = "DestroyStreamBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void DestroyStreamBuffer(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "DestroyIos", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void DestroyIos(std.StreamIos* p0);

        /// <summary>
        /// The bool argument is marshalled as one byte, as on IsGood, so the native side receives a
        /// one-byte bool.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "ConstructOutputStream", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe std.OutputStream* ConstructOutputStream(std.OutputStream* p0, std.StreamBuffer* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

        [DllImport("msvcrt", EntryPoint = "GetBufferBegin", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetBufferBegin(std.StreamBuffer* p0);

        /// <summary>
        /// Takes three area pointers. The overload of the same entry name further down takes only
        /// two.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "SetPutArea", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void SetPutArea(std.StreamBuffer* p0, sbyte* p1, sbyte* p2, sbyte* p3);

        [DllImport("msvcrt", EntryPoint = "GetPutBase", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetPutBase(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "SetGetArea", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void SetGetArea(std.StreamBuffer* p0, sbyte* p1, sbyte* p2, sbyte* p3);

        [DllImport("msvcrt", EntryPoint = "BumpPointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void BumpPointer(std.StreamBuffer* p0, int p1);

        [DllImport("msvcrt", EntryPoint = "GetGetPointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetGetPointer(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "GetGetEnd", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetGetEnd(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "GetPutPointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetPutPointer(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "GetPutEnd", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetPutEnd(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "PutCharacters", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe long PutCharacters(std.StreamBuffer* p0, sbyte* p1, long p2);

        [DllImport("msvcrt", EntryPoint = "PutCharacter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int PutCharacter(std.StreamBuffer* p0, sbyte p1);

        [DllImport("msvcrt", EntryPoint = "ConstructIos", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe std.StreamIos* ConstructIos(std.StreamIos* p0);

        [DllImport("msvcrt", EntryPoint = "GetFill", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte GetFill(std.StreamIos* p0);

        [DllImport("msvcrt", EntryPoint = "GetStreamBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe std.StreamBuffer* GetStreamBuffer(std.StreamIos* p0);

        [DllImport("msvcrt", EntryPoint = "SetState", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void SetState(std.StreamIos* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

        [DllImport("msvcrt", EntryPoint = "Flush", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe std.OutputStream* Flush(std.OutputStream* p0);

        [DllImport("msvcrt", EntryPoint = "DestroyOutputStream", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void DestroyOutputStream(std.OutputStream* p0);

        /// <summary>
        /// Two-pointer overload of the SetPutArea entry. The native side tells the two apart only
        /// by argument count, so callers must choose the overload that matches the native signature
        /// they expect.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "SetPutArea", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void SetPutArea(std.StreamBuffer* p0, sbyte* p1, sbyte* p2);

        [DllImport("msvcrt", EntryPoint = "ConstructStreamBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe std.StreamBuffer* ConstructStreamBuffer(std.StreamBuffer* p0);

        [DllImport("msvcrt", EntryPoint = "GetTiedStream", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe std.OutputStream* GetTiedStream(std.StreamIos* p0);

        [DllImport("msvcrt", EntryPoint = "GetCurrentPosition", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* GetCurrentPosition(std.StreamBuffer* p0);

        /// <summary>
        /// The sal and cppu imports below supply the reference-counted strings and type
        /// descriptions that the wrapper methods further down acquire and release in pairs.
        /// </summary>
        [DllImport("cppu", EntryPoint = "uno_revokeMapping", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void uno_revokeMapping(_uno_Mapping* p0);

        /// <summary>
        /// Paired with rtl_uString_acquire: the OUString and BridgeRuntimeError construct methods
        /// acquire, and their destroy methods call this once per construct.
        /// </summary>
        [DllImport("sal", EntryPoint = "rtl_uString_release", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_release(_rtl_uString* p0);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_acquire", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescription_acquire(_typelib_TypeDescription* p0);

        [DllImport("sal", EntryPoint = "rtl_uString_acquire", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_acquire(_rtl_uString* p0);

        [DllImport("msvcrt", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern int __CxxQueryExceptionSize();

        [DllImport("msvcrt", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

        [DllImport("msvcrt", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int __CxxDetectRethrow(void* p0);

        [DllImport("msvcrt", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

        [DllImport("msvcrt", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

        [DllImport("sal", EntryPoint = "rtl_string_acquire", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_string_acquire(_rtl_String* p0);

        [DllImport("msvcrt", EntryPoint = "__ExceptionPtrDestroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

        [DllImport("msvcrt", EntryPoint = "delete"), SuppressUnmanagedCodeSecurity] internal static extern unsafe void delete(void* p0, ulong p1);

        /// <summary>
        /// Writes a newly created narrow string into the slot p0 points to, converted from p2
        /// UTF-16 characters at p1.
        /// </summary>
        [DllImport("sal", EntryPoint = "rtl_uString2String", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString2String(_rtl_String** p0, char* p1, int p2, ushort p3, uint p4);

        [DllImport("msvcrt", EntryPoint = "__std_exception_copy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

        [DllImport("sal", EntryPoint = "rtl_ustr_asciil_reverseEquals_WithLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe byte rtl_ustr_asciil_reverseEquals_WithLength(char* p0, sbyte* p1, int p2);

        [DllImport("msvcrt", EntryPoint = "ThrowLengthError", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void ThrowLengthError(sbyte* p0);

        [DllImport("msvcrt", EntryPoint = "ThrowBadAlloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern void ThrowBadAlloc();

        [DllImport("msvcrt", EntryPoint = "UncaughtExceptions", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern int UncaughtExceptions();

        [DllImport("msvcrt", EntryPoint = "__ExceptionPtrCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

        /// <summary>
        /// Raw native allocation. AllocateBytes calls it directly, and AllocateStorage uses it for
        /// blocks under 4096 bytes.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "new"), SuppressUnmanagedCodeSecurity] internal static extern unsafe void* @new(ulong p0);

        [DllImport("msvcrt", EntryPoint = "_invoke_watson", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void _invoke_watson(char* p0, char* p1, char* p2, uint p3, ulong p4);

        [DllImport("msvcrt", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

        [DllImport("sal", EntryPoint = "sal_detail_log", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void sal_detail_log(sal_detail_LogLevel p0, sbyte* p1, sbyte* p2, sbyte* p3, uint p4);

        /// <summary>
        /// memmove copies correctly when source and destination overlap, which MoveChars depends on
        /// when it shifts characters inside one buffer.
        /// </summary>
        [DllImport("libc", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

        [DllImport("libc", EntryPoint = "calloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void* calloc(ulong p0, ulong p1);

        [DllImport("libc", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern void abort();

        [DllImport("sal", EntryPoint = "rtl_string_release", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_string_release(_rtl_String* p0);

        [DllImport("msvcrt", EntryPoint = "SizedDelete"), SuppressUnmanagedCodeSecurity] internal static extern unsafe void SizedDelete(void* p0, ulong p1);

        [DllImport("msvcrt", EntryPoint = "__std_exception_destroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

        [DllImport("cppu", EntryPoint = "typelib_typedescriptionreference_acquire", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescriptionreference_acquire(_typelib_TypeDescriptionReference* p0);

        /// <summary>
        /// malloc and free from libc. The RtlMemPointer helpers release their blocks with free, so
        /// those blocks must come from this allocator family.
        /// </summary>
        [DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void* malloc(ulong p0);

        [DllImport("sal", EntryPoint = "rtl_uString_newFromSubString", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_newFromSubString(_rtl_uString** p0, _rtl_uString* p1, int p2, int p3);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_release", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescription_release(_typelib_TypeDescription* p0);

        [DllImport("sal", EntryPoint = "rtl_uString_newConcatAsciiL", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_newConcatAsciiL(_rtl_uString** p0, _rtl_uString* p1, sbyte* p2, int p3);

        [DllImport("sal", EntryPoint = "rtl_ustr_reverseCompare_WithLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int rtl_ustr_reverseCompare_WithLength(char* p0, int p1, char* p2, int p3);

        [DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void free(void* p0);

        [DllImport("sal", EntryPoint = "rtl_uString_new", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_new(_rtl_uString** p0);

        [DllImport("sal", EntryPoint = "rtl_uString_newFromStr_WithLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_newFromStr_WithLength(_rtl_uString** p0, char* p1, int p2);

        [DllImport("sal", EntryPoint = "rtl_uString_ensureCapacity", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_ensureCapacity(_rtl_uString** p0, int p1);

        [DllImport("sal", EntryPoint = "rtl_uString_newFromLiteral", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_newFromLiteral(_rtl_uString** p0, sbyte* p1, int p2, int p3);

        [DllImport("sal", EntryPoint = "rtl_uStringbuffer_newFromStringBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int rtl_uStringbuffer_newFromStringBuffer(_rtl_uString** p0, int p1, _rtl_uString* p2);

        [DllImport("cppu", EntryPoint = "typelib_typedescriptionreference_release", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescriptionreference_release(_typelib_TypeDescriptionReference* p0);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_getByName", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescription_getByName(_typelib_TypeDescription** p0, _rtl_uString* p1);

        /// <summary>
        /// Returns a pointer to a reference slot rather than a reference. The GetCppuType and
        /// TypeFrom helpers cast that slot address directly to a Type pointer.
        /// </summary>
        [DllImport("cppu", EntryPoint = "typelib_static_type_getByTypeClass", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe _typelib_TypeDescriptionReference** typelib_static_type_getByTypeClass(_typelib_TypeClass p0);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_complete", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe byte typelib_typedescription_complete(_typelib_TypeDescription** p0);

        [DllImport("cppu", EntryPoint = "typelib_typedescriptionreference_new", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescriptionreference_new(_typelib_TypeDescriptionReference** p0, _typelib_TypeClass p1, _rtl_uString* p2);

        [DllImport("sal", EntryPoint = "rtl_uString_alloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe _rtl_uString* rtl_uString_alloc(int p0);

        [DllImport("sal", EntryPoint = "rtl_uString_newConcat", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_newConcat(_rtl_uString** p0, _rtl_uString* p1, _rtl_uString* p2);

        [DllImport("sal", EntryPoint = "rtl_uString_assign", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_uString_assign(_rtl_uString** p0, _rtl_uString* p1);

        [DllImport("cppu", EntryPoint = "typelib_typedescriptionreference_getDescription", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescriptionreference_getDescription(_typelib_TypeDescription** p0, _typelib_TypeDescriptionReference* p1);

        [DllImport("msvcrt", EntryPoint = "__std_type_info_name", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe sbyte* __std_type_info_name(__std_type_info_data* p0, __type_info_node* p1);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_equals", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe byte typelib_typedescription_equals(_typelib_TypeDescription* p0, _typelib_TypeDescription* p1);

        [DllImport("sal", EntryPoint = "rtl_ustr_shortenedCompare_WithLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int rtl_ustr_shortenedCompare_WithLength(char* p0, int p1, char* p2, int p3, int p4);

        /// <summary>
        /// The UTF-16 character is marshalled as an unsigned 16-bit value (U2) to match the native
        /// character type.
        /// </summary>
        [DllImport("sal", EntryPoint = "rtl_ustr_indexOfChar_WithLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int rtl_ustr_indexOfChar_WithLength(char* p0, int p1, [MarshalAs(UnmanagedType.U2)] char p2);

        [DllImport("sal", EntryPoint = "rtl_ustr_compare_WithLength", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int rtl_ustr_compare_WithLength(char* p0, int p1, char* p2, int p3);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_new", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void typelib_typedescription_new(_typelib_TypeDescription** p0, _typelib_TypeClass p1, _rtl_uString* p2, _typelib_TypeDescriptionReference* p3, int p4, _typelib_CompoundMember_Init* p5);

        /// <summary>
        /// Allocation from the sal library. AllocateRtlMemory and FreeRtlMemory wrap this call and
        /// rtl_freeMemory, and the two must be used together.
        /// </summary>
        [DllImport("sal", EntryPoint = "rtl_allocateMemory", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void* rtl_allocateMemory(ulong p0);

        [DllImport("sal", EntryPoint = "rtl_freeMemory", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void rtl_freeMemory(void* p0);

        [DllImport("cppu", EntryPoint = "typelib_typedescription_register", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe void typelib_typedescription_register(_typelib_TypeDescription** p0);

        [DllImport("msvcrt", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

        [DllImport("msvcrt", EntryPoint = "_getFiberPtrId"), SuppressUnmanagedCodeSecurity] internal static extern unsafe void* _getFiberPtrId();

        /// <summary>
        /// Runs the C runtime's exit processing without ending the process.
        /// UninitializeDefaultDomain calls it only when native start-up had completed.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern void _cexit();

        [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity] internal static extern void Sleep(uint p0);

        [DllImport("msvcrt", EntryPoint = "__security_init_cookie"), SuppressUnmanagedCodeSecurity] internal static extern void __security_init_cookie();

        [DllImport("msvcrt", EntryPoint = "_Init_thread_wait_v2"), SuppressUnmanagedCodeSecurity] internal static extern void _Init_thread_wait_v2();

        [DllImport("msvcrt", EntryPoint = "_Init_thread_notify"), SuppressUnmanagedCodeSecurity] internal static extern void _Init_thread_notify();

        [DllImport("msvcrt", EntryPoint = "_Init_thread_unlock"), SuppressUnmanagedCodeSecurity] internal static extern void _Init_thread_unlock();

        [DllImport("msvcrt", EntryPoint = "_Init_thread_lock"), SuppressUnmanagedCodeSecurity] internal static extern void _Init_thread_lock();

    /// <summary>
    /// Placement form: hands back _Where unchanged and allocates nothing. The size is ignored, and
    /// the tag type only selects this overload. The overloads taking a tag from RtlPlacement,
    /// EnumPlacement, ClassPlacement or ProxyPlacement behave the same way.
    /// </summary>
    internal static unsafe void* @new(ulong size, void* _Where, StdPlacement.__clr_placement_new_t tag) {
        return _Where;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool UsesDebugHeap() {
        // Always reports that the debug heap is not in use.
        return false;
    }

    internal static unsafe void* @new(ulong _Size, void* _Where) {
        return _Where;
    }

    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* self) {
        __ExceptionPtrDestroy(self);
    }

    /// <summary>
    /// Copies nothing and returns self, so assigning one tag to another leaves both unchanged.
    /// </summary>
    [SpecialName] internal static unsafe std.TagType* AssignTag(std.TagType* self, std.TagType* other)
    {
        return self;
    }

    internal static unsafe void* AllocateBytes(ulong _Bytes) {
        // Goes straight to native new, skipping AllocateStorage's zero-size check and its aligned
        // path for large blocks.
        return @new(_Bytes);
    }

    internal static unsafe void DestroyContainerBase(std._Container_base0* self) {
    }

    internal static unsafe void SwapContainerBase(std._Container_base0* self, std._Container_base0* other) {
    }

    internal static unsafe void AllocateProxy(std._Container_base0* self, std._Fake_allocator* allocator) {
    }

    /// <summary>
    /// The iterator base is treated as a single 8-byte field, and assignment copies just that field
    /// from _Right into self.
    /// </summary>
    internal static unsafe std._Iterator_base12* AssignIteratorBase(std._Iterator_base12* self, std._Iterator_base12* _Right) {
        *(long*) self = *(long*) _Right;
        return self;
    }

    /// <summary>
    /// Stores nothing: the fake proxy holds no state, so both the allocator and the container
    /// arguments are ignored.
    /// </summary>
    internal static unsafe std._Fake_proxy_ptr_impl* ConstructFakeProxy(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container) {
        return self;
    }

    internal static unsafe void ReleaseFakeProxy(std._Fake_proxy_ptr_impl* self) {
    }

    internal static unsafe sbyte** ForwardCharPointer(sbyte** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Copy construction shares the source's handle and raises its reference count instead of
    /// duplicating the characters. Each copy made here needs one DestroyOString call to balance it.
    /// </summary>
    [SpecialName] internal static unsafe rtl.OString* CopyOString(rtl.OString* self, rtl.OString* str)
    {
        _rtl_String* data = *(_rtl_String**) str;
        *(_rtl_String**) self = data;
        // The acquire happens after the handle is stored. No null check is made here, unlike the
        // TypeDescription construct paths further down.
        rtl_string_acquire(data);
        return self;
    }

    internal static unsafe void DestroyOString(rtl.OString* self) {
        // Releases the reference taken by CopyOString. The slot itself is not cleared, so self
        // must not be used again afterwards.
        rtl_string_release(*(_rtl_String**) self);
    }

    internal static unsafe sbyte* OStringData(rtl.OString* self) {
        // The character data starts 8 bytes past the start of the block the handle points to.
        // WriteOString uses the same offset.
        return (sbyte*) (*(long*) self + 8);
    }

    /// <summary>
    /// Shares the source's UTF-16 string handle and acquires a reference. DestroyOUString releases
    /// it, so each construct needs exactly one destroy.
    /// </summary>
    [SpecialName] internal static unsafe rtl.OUString* ConstructOUString(rtl.OUString* self, rtl.OUString* str)
    {
        _rtl_uString* data = *(_rtl_uString**) str;
        *(_rtl_uString**) self = data;
        rtl_uString_acquire(data);
        return self;
    }

    internal static unsafe void DestroyOUString(rtl.OUString* self) {
        rtl_uString_release(*(_rtl_uString**) self);
    }

    /// <summary>
    /// OUString's only content is its handle, so the address of a handle slot can be used as an
    /// OUString without copying or acquiring anything.
    /// </summary>
    internal static unsafe rtl.OUString* OUStringFromHandle(_rtl_uString** ppHandle) {
        return (rtl.OUString*) ppHandle;
    }

    internal static unsafe char* OUStringData(rtl.OUString* self) {
        // Same 8-byte offset into the handle's block as OStringData, but the data is read as
        // 16-bit characters.
        return (char*) (*(long*) self + 8);
    }

    /// <summary>
    /// Shares the type-description reference from rType and acquires it. DestroyType releases it
    /// later.
    /// </summary>
    [SpecialName] internal static unsafe com.sun.star.uno.Type* ConstructType(com.sun.star.uno.Type* self, com.sun.star.uno.Type* rType)
    {
        _typelib_TypeDescriptionReference* reference = *(_typelib_TypeDescriptionReference**) rType;
        *(_typelib_TypeDescriptionReference**) self = reference;
        typelib_typedescriptionreference_acquire(reference);
        return self;
    }

    [SpecialName] internal static unsafe com.sun.star.uno.RuntimeException* CopyRuntimeException(com.sun.star.uno.RuntimeException* self, com.sun.star.uno.RuntimeException* other)
    {
        // The cast to Exception works because the RuntimeException data is copied as an Exception,
        // so all copying is delegated to CopyException.
        CopyException((com.sun.star.uno.Exception*) self, (com.sun.star.uno.Exception*) other);
        return self;
    }

    /// <summary>
    /// Copies the description handle and acquires it only when it is non-null, so copying an empty
    /// TypeDescription stays empty and takes no reference.
    /// </summary>
    [SpecialName] internal static unsafe com.sun.star.uno.TypeDescription* ConstructTypeDescription(com.sun.star.uno.TypeDescription* self, com.sun.star.uno.TypeDescription* rDescr)
    {
        _typelib_TypeDescription* description = *(_typelib_TypeDescription**) rDescr;
        *(_typelib_TypeDescription**) self = description;
        if (description != null) {
            typelib_typedescription_acquire(description);
        }
        return self;
    }

    /// <summary>
    /// Stores only the string pointer and does not copy the characters, so the caller's string must
    /// outlive the stream string.
    /// </summary>
    internal static unsafe sal.detail.StreamString* ConstructStreamString(sal.detail.StreamString* self, sbyte* s) {
        *(sbyte**) self = s;
        return self;
    }

    /// <summary>
    /// Same as ConstructStreamString. The start marker is ignored.
    /// </summary>
    internal static unsafe sal.detail.StreamString* ConstructStreamStringFromStart(sal.detail.StreamString* self, sal.detail.StreamStart* start, sbyte* s) {
        *(sbyte**) self = s;
        return self;
    }

    internal static unsafe sbyte* StreamIgnoreData(sal.detail.StreamIgnore* stream) {
        // abort ends the process and does not return, so the null below is never reached.
        abort();
        return null;
    }

    /// <summary>
    /// Copy construction shares the source's message handle and acquires it.
    /// DestroyBridgeRuntimeError releases that reference.
    /// </summary>
    [SpecialName] internal static unsafe cli_uno.BridgeRuntimeError* ConstructBridgeRuntimeError(cli_uno.BridgeRuntimeError* self, cli_uno.BridgeRuntimeError* other)
    {
        _rtl_uString* message = *(_rtl_uString**) other;
        *(_rtl_uString**) self = message;
        rtl_uString_acquire(message);
        return self;
    }

    /// <summary>
    /// Runs the destructor, then frees the memory only when bit 1 of flags is set. For example,
    /// flags 0 only destroys the object, while flags 1 also passes self to delete with a size of
    /// 96. The original pointer is returned in both cases.
    /// </summary>
    internal static unsafe void* DeleteBridge(cli_uno.Bridge* self, uint flags) {
        DestroyBridge(self);
        if ((flags & 1) != 0) {
            delete(self, 96);
        }
        return self;
    }

    /// <summary>
    /// Compares the pointed-to sizes and returns the address of the smaller one; a tie returns
    /// _Left. For example, left 5 and right 2 gives _Right, and left 3 and right 3 gives _Left.
    /// </summary>
    internal static unsafe ulong* MinSize(ulong* _Left, ulong* _Right) {
        ulong* result = default;
        if (*_Right >= *_Left) {
            result = _Left;
        } else {
            result = _Right;
        }
        return result;
    }

    internal static unsafe sal.detail.StreamIgnore ConcatStreamIgnore(sal.detail.StreamString* left, rtl.OUString* right) {
        // abort ends the process, so this returns nothing in practice.
        abort();
        return default;
    }

    internal static unsafe void DestroyWideStringPair(std.WideStringPair* self) {
    }

    internal static unsafe void DestroyWideStringValue(std.WideStringValue* self) {
    }

    /// <summary>
    /// Reinterprets the string as its value part and reads the character pointer through
    /// GetStringPointer.
    /// </summary>
    internal static unsafe sbyte* NarrowStringData(std.NarrowString* self) {
        return GetStringPointer((std.NarrowStringValue*) self);
    }

    internal static unsafe void DestroyNarrowStringPair(std.NarrowStringPair* self) {
    }

    internal static unsafe void DestroyNarrowStringValue(std.NarrowStringValue* self) {
    }

    internal static unsafe char* U16StringViewData(std.U16StringView* self) {
        // The view's first field is its data pointer, and that field is read directly.
        return *(char**) self;
    }

    internal static unsafe std.OutputStream* WriteOString(std.OutputStream* stream, rtl.OString* rString) {
        // Same 8-byte offset as OStringData. The stream receives the data as a C string through
        // WriteCString.
        sbyte* data = (sbyte*) (*(long*) rString + 8);
        return WriteCString(stream, data);
    }

    internal static unsafe sbyte* UnfancyChars(sbyte* _Ptr) {
        return _Ptr;
    }

    internal static unsafe std.WideAllocator* ForwardWideAllocator(std.WideAllocator* _Arg) {
        return _Arg;
    }

    internal static unsafe std.NarrowAllocator* ForwardNarrowAllocator(std.NarrowAllocator* _Arg) {
        return _Arg;
    }

    internal static unsafe std.ForwardedValue* ForwardValue(std.ForwardedValue* _Val) {
        return _Val;
    }

    /// <summary>
    /// Returns the address of whichever slot holds the larger pointer; on a tie it returns _Left,
    /// the same tie rule as MaxSize.
    /// </summary>
    internal static unsafe sbyte** MaxPointer(sbyte** _Left, sbyte** _Right) {
        sbyte** result = default;
        if (*_Left >= *_Right) {
            result = _Left;
        } else {
            result = _Right;
        }
        return result;
    }

    /// <summary>
    /// The count is a character count, but it goes to AllocateStorage as a byte count, which
    /// matches only because a narrow character is one byte.
    /// </summary>
    internal static unsafe sbyte* AllocateChars(std.NarrowAllocator* _Al, ulong* _Count) {
        return (sbyte*) AllocateStorage(*_Count);
    }

    /// <summary>
    /// Returns the literal struct's own address as a character pointer. Each LiteralChars overload
    /// does the same for its own literal type.
    /// </summary>
    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe sbyte* ForwardChars(sbyte* _Val) {
        return _Val;
    }

    internal static unsafe void DestroyWideBuffer(std.WideStringValue._Bxty* self) {
    }

    internal static unsafe void DestroyNarrowBuffer(std.NarrowStringValue._Bxty* self) {
    }

    internal static unsafe std.NarrowAllocator* ConstructNarrowAllocator(std.NarrowAllocator* self, std.NarrowAllocator* _Al) {
        return self;
    }

    internal static unsafe std.WideAllocator* GetWideAllocator(std.WideString* self) {
        return (std.WideAllocator*) self;
    }

    internal static unsafe std.NarrowAllocator* GetNarrowAllocator(std.NarrowString* self) {
        return (std.NarrowAllocator*) self;
    }

    internal static unsafe std.NarrowAllocator* GetNarrowAllocatorConst(std.NarrowString* self) {
        return (std.NarrowAllocator*) self;
    }

    /// <summary>
    /// -1 is the end-of-stream marker that NotEof and EqualIntTypes compare against.
    /// </summary>
    internal static int EofValue() {
        return -1;
    }

    /// <summary>
    /// Maps the end marker to 0 and passes any other value through unchanged. For example, -1
    /// becomes 0, while 65 stays 65.
    /// </summary>
    internal static int NotEof(int _Meta) {
        int result = default;
        if (_Meta == -1) {
            result = 0;
        } else {
            result = _Meta;
        }
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EqualIntTypes(int _Left, int _Right) {
        return _Left == _Right;
    }

    /// <summary>
    /// Widens through byte, so every character maps into 0 to 255. For example, sbyte -1 becomes
    /// 255, which can never equal the end marker -1.
    /// </summary>
    internal static int ToIntType(sbyte _Ch) {
        return (byte)_Ch;
    }

    /// <summary>
    /// Narrowing keeps the low 8 bits, so 255 becomes -1 again, which makes it the inverse of
    /// ToIntType.
    /// </summary>
    internal static sbyte ToCharType(int _Meta) {
        return (sbyte)_Meta;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EqualChars(sbyte _Left, sbyte _Right) {
        return _Left == _Right;
    }

    internal static unsafe void DeallocateChars(std.NarrowAllocator* self, sbyte* _Ptr, ulong _Count) {
        // One byte per narrow character, so the count is passed on unchanged as the size in bytes.
        Deallocate(_Ptr, _Count);
    }

    /// <summary>
    /// Returns the address of the larger size; a tie keeps _Left. For example, left 4 and right 9
    /// gives _Right.
    /// </summary>
    internal static unsafe ulong* MaxSize(ulong* _Left, ulong* _Right) {
        ulong* result = default;
        if (*_Left >= *_Right) {
            result = _Left;
        } else {
            result = _Right;
        }
        return result;
    }

    internal static unsafe std.NarrowAllocator* CopyNarrowAllocator(std.NarrowAllocator* self) {
        return self;
    }

    [SpecialName] internal static unsafe std.WideAllocator* CopyWideAllocator(std.WideAllocator* self, std.WideAllocator* other)
    {
        return self;
    }

    [SpecialName] internal static unsafe std.NarrowAllocator* CopyNarrowAllocator(std.NarrowAllocator* self, std.NarrowAllocator* other)
    {
        return self;
    }

    internal static unsafe std.WideAllocator* MoveWideAllocator(std.WideAllocator* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Allocates one slot more than the requested capacity and restores the capacity afterwards, so
    /// the caller sees its original value. For example, capacity 10 allocates 11 characters, which
    /// is 22 bytes.
    /// </summary>
    internal static unsafe char* AllocateWideForCapacity(std.WideAllocator* _Al, ulong* _Capacity) {
        *_Capacity += 1;
        ulong count = *_Capacity;
        // The check runs before the byte count is doubled. Any count up to long.MaxValue doubles
        // without overflowing a ulong.
        if (count > long.MaxValue) {
            ThrowBadArrayLength();
        }
        // The byte count is twice the character count because wide characters are 16 bits.
        // DeallocateWideForCapacity must repeat the same plus-one, times-two arithmetic.
        void* storage = AllocateStorage(count * 2);
        *_Capacity -= 1;
        return (char*) storage;
    }

    /// <summary>
    /// Copies the 8-byte pointer value from the slot value points to into the slot _Obj points to.
    /// </summary>
    internal static unsafe void ConstructWidePointer(char** _Obj, char** value) {
        *(long*) _Obj = *(long*) value;
    }

    internal static unsafe char* UnfancyWide(char* _Ptr) {
        return _Ptr;
    }

    internal static unsafe std.NarrowAllocator* MoveNarrowAllocator(std.NarrowAllocator* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Narrow version of the capacity allocation: capacity 15 allocates 16 bytes. Unlike the wide
    /// form, there is no length check before the increment.
    /// </summary>
    internal static unsafe sbyte* AllocateCharsForCapacity(std.NarrowAllocator* _Al, ulong* _Capacity) {
        *_Capacity += 1;
        void* storage = AllocateStorage(*_Capacity);
        *_Capacity -= 1;
        return (sbyte*) storage;
    }

    internal static unsafe void ConstructCharPointer(sbyte** _Obj, sbyte** value) {
        *(long*) _Obj = *(long*) value;
    }

    internal static unsafe sbyte* AddressOfChars(sbyte* _Val) {
        return _Val;
    }

    internal static unsafe std.OutputStream* AddressOfOutputStream(std.OutputStream* _Val) {
        return _Val;
    }

    internal static unsafe std.WideStringValue* AddressOfWideValue(std.WideStringValue* _Val) {
        return _Val;
    }

    internal static unsafe void ConstructWidePointerAt(char** _Obj, char** value) {
        *(long*) _Obj = *(long*) value;
    }

    internal static unsafe std.NarrowStringValue* AddressOfNarrowValue(std.NarrowStringValue* _Val) {
        return _Val;
    }

    internal static unsafe void ConstructCharPointerAt(sbyte** _Obj, sbyte** value) {
        *(long*) _Obj = *(long*) value;
    }

    internal static unsafe std.WideAllocator* GetPairWideAllocator(std.WideStringPair* self) {
        return (std.WideAllocator*) self;
    }

    internal static unsafe void DestroyWideBxty(std.WideStringValue._Bxty* self) {
    }

    internal static unsafe void ConstructWideStringValue(std.WideStringValue* self) {
    }

    internal static unsafe std.WideAllocator* ConstructWideAllocator(std.WideAllocator* self, std.WideAllocator* _Al) {
        return self;
    }

    internal static unsafe std.NarrowAllocator* GetPairNarrowAllocator(std.NarrowStringPair* self) {
        return (std.NarrowAllocator*) self;
    }

    internal static unsafe std.NarrowAllocator* GetPairNarrowAllocatorConst(std.NarrowStringPair* self) {
        return (std.NarrowAllocator*) self;
    }

    internal static unsafe void DestroyNarrowBxty(std.NarrowStringValue._Bxty* self) {
    }

    internal static unsafe void ConstructNarrowStringValue(std.NarrowStringValue* self) {
    }

    internal static unsafe std.WideAllocator* GetWideAllocatorConst(std.WideString* self) {
        return (std.WideAllocator*) self;
    }

    internal static unsafe void SwapWideProxy(std.WideString* self, std.WideString* _Right) {
    }

    /// <summary>
    /// Equals long.MaxValue minus 1, one below the limit NarrowMaxSize reports.
    /// </summary>
    internal static unsafe ulong WideMaxSize(std.WideString* self) {
        return 9223372036854775806;
    }

    internal static unsafe void DeallocateWideForCapacity(std.WideAllocator* _Al, char* _Old_ptr, ulong _Capacity) {
        // Frees the same size AllocateWideForCapacity requested. For example, capacity 10 frees 11
        // × 2 = 22 bytes.
        Deallocate(_Old_ptr, (_Capacity + 1) * 2);
    }

    internal static unsafe void SwapNarrowProxy(std.NarrowString* self, std.NarrowString* _Right) {
    }

    internal static unsafe ulong NarrowMaxSize(std.NarrowString* self) {
        return long.MaxValue;
    }

    internal static unsafe void DeallocateCharsForCapacity(std.NarrowAllocator* _Al, sbyte* _Old_ptr, ulong _Capacity) {
        // Mirrors AllocateCharsForCapacity by freeing capacity plus one bytes.
        Deallocate(_Old_ptr, _Capacity + 1);
    }

    internal static unsafe sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count) {
        // Uses memmove so the source and destination ranges may overlap, and returns the
        // destination.
        memmove(_First1, _First2, _Count);
        return _First1;
    }

    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right) {
        *_Left = *_Right;
    }

    internal static unsafe void AssignWideChar(char* _Left, char* _Right) {
        *_Left = *_Right;
    }

    /// <summary>
    /// Builds the result bit by bit. Mode bit 1 clear adds 4, bit 2 clear adds 2, bit 8 set adds 8,
    /// and bit 4 set adds 16. For example, mode 0 gives 6, mode 1 gives 2, mode 3 gives 0, and mode
    /// 12 gives 4|2|8|16 = 30.
    /// </summary>
    internal static int TranslateMode(int _Mode) {
        int result = 0;
        if ((_Mode & 1) == 0) {
            result = 4;
        }
        if ((_Mode & 2) == 0) {
            result |= 2;
        }
        if ((_Mode & 8) != 0) {
            result |= 8;
        }
        if ((_Mode & 4) != 0) {
            result |= 16;
        }
        return result;
    }

    internal static unsafe sbyte* AllocateCharArray(std.NarrowAllocator* self, ulong _Count) {
        // The count goes to AllocateStorage as a byte count, so an empty request returns null.
        return (sbyte*) AllocateStorage(_Count);
    }

    internal static unsafe std.NarrowAllocator* ForwardNarrowAllocatorRef(std.NarrowAllocator* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Checks the count before doubling it into a byte count, as AllocateWideCount does.
    /// </summary>
    internal static unsafe char* AllocateWideArray(std.WideAllocator* _Al, ulong* _Count) {
        ulong count = *_Count;
        if (count > long.MaxValue) {
            ThrowBadArrayLength();
        }
        return (char*) AllocateStorage(count * 2);
    }

    internal static unsafe char** AddressOfWidePointer(char** _Val) {
        return _Val;
    }

    internal static unsafe char** ForwardWidePointer(char** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Copies the pointer value into the slot and returns the slot's address. The other in-place
    /// and move-construct pointer helpers below do the same.
    /// </summary>
    internal static unsafe char** ConstructWidePointerInPlace(char** _Location, char** value) {
        *(long*) _Location = *(long*) value;
        return _Location;
    }

    internal static unsafe sbyte** AddressOfCharPointer(sbyte** _Val) {
        return _Val;
    }

    internal static unsafe sbyte** ForwardCharPointerRef(sbyte** _Arg) {
        return _Arg;
    }

    internal static unsafe sbyte** ConstructCharPointerInPlace(sbyte** _Location, sbyte** value) {
        *(long*) _Location = *(long*) value;
        return _Location;
    }

    internal static unsafe char** MoveWidePointer(char** _Arg) {
        return _Arg;
    }

    internal static unsafe char** MoveConstructWidePointer(char** _Location, char** value) {
        *(long*) _Location = *(long*) value;
        return _Location;
    }

    internal static unsafe sbyte** MoveConstructCharPointer(sbyte** _Location, sbyte** value) {
        *(long*) _Location = *(long*) value;
        return _Location;
    }

    internal static unsafe void DestroyWidePointer(char** _Obj) {
    }

    internal static unsafe void DestroyCharPointer(sbyte** _Obj) {
    }

    /// <summary>
    /// The largest difference allowed between two positions, the same long.MaxValue limit the
    /// narrow size checks use.
    /// </summary>
    internal static long MaxDifference() {
        return long.MaxValue;
    }

    internal static ulong GetSizeOfChars(ulong _Count) {
        return _Count;
    }

    /// <summary>
    /// Picks an allocator by size. A request of 0 returns null without allocating, 4095 bytes goes
    /// to native new, and 4096 or more goes to AllocateAligned. Whatever frees the block must use
    /// the path that matches its size.
    /// </summary>
    internal static unsafe void* AllocateStorage(ulong _Bytes) {
        if (_Bytes == 0) {
            return null;
        }
        if (_Bytes >= 4096) {
            return AllocateAligned(_Bytes);
        }
        return @new(_Bytes);
    }

    internal static unsafe std.WideAllocator* GetPairWideAllocatorConst(std.WideStringPair* self) {
        return (std.WideAllocator*) self;
    }

    /// <summary>
    /// Reports long.MaxValue, while the narrow allocator below reports ulong.MaxValue.
    /// </summary>
    internal static unsafe ulong WideAllocatorMaxSize(std.WideAllocator* allocator) {
        return long.MaxValue;
    }

    internal static unsafe ulong NarrowAllocatorMaxSize(std.NarrowAllocator* allocator) {
        return ulong.MaxValue;
    }

    internal static unsafe void CopyChar(sbyte* _Left, sbyte* _Right) {
        *_Left = *_Right;
    }

    internal static unsafe void CopyWideChar(char* _Left, char* _Right) {
        *_Left = *_Right;
    }

    internal static unsafe void DeallocateWideArray(std.WideAllocator* self, char* _Ptr, ulong _Count) {
        // Converts characters to bytes to match the doubling done when the wide array was
        // allocated.
        Deallocate(_Ptr, _Count * 2);
    }

    /// <summary>
    /// Checks the count, then allocates twice the count in bytes. For example, 5 characters
    /// allocate 10 bytes.
    /// </summary>
    internal static unsafe char* AllocateWideCount(std.WideAllocator* self, ulong _Count) {
        if (_Count > long.MaxValue) {
            ThrowBadArrayLength();
        }
        return (char*) AllocateStorage(_Count * 2);
    }

    /// <summary>
    /// Returns the byte size of a wide character count; 5 gives 10. Counts above long.MaxValue go
    /// to ThrowBadArrayLength first.
    /// </summary>
    internal static ulong WideByteCount(ulong _Count) {
        if (_Count > long.MaxValue) {
            ThrowBadArrayLength();
        }
        return _Count * 2;
    }

    internal static unsafe void* @new(ulong size, void* _Where, RtlPlacement.__clr_placement_new_t tag) {
        return _Where;
    }

    /// <summary>
    /// The offset is ignored, and the iterator's current pointer is returned as is.
    /// </summary>
    internal static unsafe sbyte* RewrapChars(sbyte** _It, ulong _Off) {
        return *_It;
    }

    internal static unsafe char* RewrapWide(char** _It, ulong _Off) {
        return *_It;
    }

    /// <summary>
    /// Copies the unwrapped position back into the iterator slot.
    /// </summary>
    internal static unsafe void SeekWide(char** _It, char** _UIt) {
        *(long*) _It = *(long*) _UIt;
    }

    internal static unsafe char** ForwardWidePointerRef(char** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Stores the raw handle and takes a new reference, so the caller keeps its own reference.
    /// </summary>
    internal static unsafe rtl.OUString* ConstructOUString(rtl.OUString* self, _rtl_uString* str) {
        *(_rtl_uString**) self = str;
        rtl_uString_acquire(str);
        return self;
    }

    /// <summary>
    /// The no-acquire form takes over the caller's reference without changing the count, so the
    /// caller must not release it separately.
    /// </summary>
    internal static unsafe rtl.OUString* ConstructOUString(rtl.OUString* self, _rtl_uString* str, __sal_NoAcquire noAcquire) {
        *(_rtl_uString**) self = str;
        return self;
    }

    internal static unsafe rtl.OUString* ConstructOUString(rtl.OUString* self, char* value, int length) {
        *(long*) self = 0;
        rtl_uString_newFromStr_WithLength((_rtl_uString**) self, value, length);
        return self;
    }

    internal static unsafe rtl.OUString* SwapOUString(rtl.OUString* self, rtl.OUString* str) {
        // Exchanges the two handles without touching either reference count, so each string keeps
        // exactly the references it had.
        _rtl_uString* previous = *(_rtl_uString**) self;
        *(long*) self = *(long*) str;
        *(_rtl_uString**) str = previous;
        return self;
    }

    internal static unsafe rtl.OUString* AssignOUString(rtl.OUString* self, rtl.OUString* str) {
        // Assignment is delegated to AssignStringHandle with the source's raw handle.
        return AssignStringHandle(self, *(_rtl_uString**) str);
    }

    /// <summary>
    /// Returns true only for interface-method and interface-attribute type classes; every other
    /// class gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TYPELIB_TYPEDESCRIPTIONREFERENCE_ISREALLYWEAK(_typelib_TypeClass eTypeClass) {
        switch (eTypeClass) {
            case _typelib_TypeClass.typelib_TypeClass_INTERFACE_METHOD:
            case _typelib_TypeClass.typelib_TypeClass_INTERFACE_ATTRIBUTE: {
                return true;
            }
            default: {
                return false;
            }
        }
    }

    internal static unsafe void DestroyType(com.sun.star.uno.Type* self) {
        // Releases the reference taken when the Type was constructed.
        typelib_typedescriptionreference_release(*(_typelib_TypeDescriptionReference**) self);
    }

    internal static unsafe void GetTypeDescription(com.sun.star.uno.Type* self, _typelib_TypeDescription** ppDescr) {
        // Writes the description into the slot the caller supplies, using this Type's reference.
        typelib_typedescriptionreference_getDescription(ppDescr, *(_typelib_TypeDescriptionReference**) self);
    }

    internal static unsafe _typelib_TypeDescriptionReference* GetTypeLibType(com.sun.star.uno.Type* self) {
        return *(_typelib_TypeDescriptionReference**) self;
    }

    internal static unsafe _typelib_TypeDescription* GetTypeDescriptionHandle(com.sun.star.uno.TypeDescription* self) {
        return *(_typelib_TypeDescription**) self;
    }

    /// <summary>
    /// Zeroes the slot first, so a null reference leaves an empty description, and the release in
    /// DestroyTypeDescription is then skipped.
    /// </summary>
    internal static unsafe com.sun.star.uno.TypeDescription* ConstructTypeDescription(com.sun.star.uno.TypeDescription* self, _typelib_TypeDescriptionReference* pTypeDescrRef) {
        *(long*) self = 0;
        if (pTypeDescrRef != null) {
            typelib_typedescriptionreference_getDescription((_typelib_TypeDescription**) self, pTypeDescrRef);
        }
        return self;
    }

    internal static unsafe void DestroyTypeDescription(com.sun.star.uno.TypeDescription* self) {
        // Releases only a non-null description, so destroying an empty TypeDescription does
        // nothing.
        _typelib_TypeDescription* description = *(_typelib_TypeDescription**) self;
        if (description != null) {
            typelib_typedescription_release(description);
        }
    }

    /// <summary>
    /// Starts from a null reference so the cppu call fills an empty slot; the enum value is cast
    /// straight to the typelib type class.
    /// </summary>
    internal static unsafe com.sun.star.uno.Type* ConstructType(com.sun.star.uno.Type* self, com.sun.star.uno.TypeClass eTypeClass, rtl.OUString* rTypeName) {
        *(long*) self = 0;
        typelib_typedescriptionreference_new((_typelib_TypeDescriptionReference**) self, (_typelib_TypeClass) eTypeClass, *(_rtl_uString**) rTypeName);
        return self;
    }

    /// <summary>
    /// Takes over pType without acquiring, so the caller's reference now belongs to this Type.
    /// </summary>
    internal static unsafe com.sun.star.uno.Type* ConstructType(com.sun.star.uno.Type* self, _typelib_TypeDescriptionReference* pType, __sal_NoAcquire dummy) {
        *(_typelib_TypeDescriptionReference**) self = pType;
        return self;
    }

    /// <summary>
    /// Shares the message handle and acquires a reference, which DestroyBridgeRuntimeError
    /// releases.
    /// </summary>
    internal static unsafe cli_uno.BridgeRuntimeError* ConstructBridgeRuntimeError(cli_uno.BridgeRuntimeError* self, rtl.OUString* message) {
        _rtl_uString* text = *(_rtl_uString**) message;
        *(_rtl_uString**) self = text;
        rtl_uString_acquire(text);
        return self;
    }

    internal static unsafe void FreeMemory(void* mem) {
        free(mem);
    }

    internal static unsafe void DestroyBridgeRuntimeError(cli_uno.BridgeRuntimeError* self) {
        rtl_uString_release(*(_rtl_uString**) self);
    }

    internal static unsafe void DestroyTypeDescr(cli_uno.TypeDescr* self) {
        // Releases the description through TYPELIB_DANGER_RELEASE, which has to match how the
        // description was obtained.
        TYPELIB_DANGER_RELEASE(*(_typelib_TypeDescription**) self);
    }

    internal static unsafe _typelib_TypeDescription* GetTypeDescr(cli_uno.TypeDescr* self) {
        return *(_typelib_TypeDescription**) self;
    }

    internal static unsafe System.Type LoadCliType(_rtl_uString* unoName) {
        // Converts the UNO name with MapUnoTypeName first, then loads the resulting name as a CLI
        // type.
        return LoadCliType(MapUnoTypeName(unoName));
    }

    /// <summary>
    /// The two mappers differ only in the flag passed to MapPolymorphicName: false here for a UNO
    /// name, true for a CLI name.
    /// </summary>
    internal static string MapUnoPolymorphicName(string unoName) {
        return MapPolymorphicName(unoName, false);
    }

    internal static string MapCliPolymorphicName(string cliName) {
        return MapPolymorphicName(cliName, true);
    }

    /// <summary>
    /// Swaps the raw handles with no change to reference counts.
    /// </summary>
    internal static unsafe void SwapStringHandles(_rtl_uString** _Left, _rtl_uString** _Right) {
        _rtl_uString* previous = *_Left;
        *(long*) _Left = *(long*) _Right;
        *_Right = previous;
    }

    /// <summary>
    /// Creates the string from the literal bytes into a zeroed slot. The length is 14; each
    /// ConstructOUStringLiteral overload passes one less than the number in its literal type.
    /// </summary>
    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral15* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 14, 0);
        return self;
    }

    /// <summary>
    /// Takes ownership of _Ptr. DestroyMemPointer or a later reset or assignment will free it.
    /// </summary>
    internal static unsafe std.RtlMemPointer* ConstructMemPointer(std.RtlMemPointer* self, cli_uno.rtl_mem* _Ptr) {
        *(cli_uno.rtl_mem**) self = _Ptr;
        return self;
    }

    /// <summary>
    /// Move construction: the source is zeroed after its pointer is taken, so only self will free
    /// the block.
    /// </summary>
    internal static unsafe std.RtlMemPointer* ConstructMemPointer(std.RtlMemPointer* self, std.RtlMemPointer* _Right) {
        cli_uno.rtl_mem* pointer = *(cli_uno.rtl_mem**) _Right;
        *(long*) _Right = 0;
        *(cli_uno.rtl_mem**) self = pointer;
        return self;
    }

    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral28* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 27, 0);
        return self;
    }

    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral27* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 26, 0);
        return self;
    }

    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral8* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 7, 0);
        return self;
    }

    /// <summary>
    /// Builds a new string from the current one plus 34 ASCII bytes of the literal and writes it
    /// back into self's slot, replacing the old handle.
    /// </summary>
    internal static unsafe rtl.OUString* AppendAsciiLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral35* literal) {
        rtl_uString_newConcatAsciiL((_rtl_uString**) self, *(_rtl_uString**) self, (sbyte*) literal, 34);
        return self;
    }

    /// <summary>
    /// An empty owner holds null, and destroying it frees nothing.
    /// </summary>
    internal static unsafe std.RtlMemPointer* ConstructMemPointer(std.RtlMemPointer* self) {
        *(long*) self = 0;
        return self;
    }

    /// <summary>
    /// Takes _Right's pointer and zeroes _Right before reading self, so self-assignment is
    /// harmless. With self equal to _Right, incoming is read, the slot is zeroed, previous becomes
    /// null, and incoming is written back without anything being freed.
    /// </summary>
    internal static unsafe std.RtlMemPointer* AssignMemPointer(std.RtlMemPointer* self, std.RtlMemPointer* _Right) {
        cli_uno.rtl_mem* incoming = *(cli_uno.rtl_mem**) _Right;
        *(long*) _Right = 0;
        cli_uno.rtl_mem* previous = *(cli_uno.rtl_mem**) self;
        *(cli_uno.rtl_mem**) self = incoming;
        // The old block is freed only after the new pointer is stored, and a null old pointer is
        // skipped.
        if (previous != null) {
            free(previous);
        }
        return self;
    }

    /// <summary>
    /// Gives up ownership: returns the pointer and zeroes the slot, so the caller becomes
    /// responsible for freeing it.
    /// </summary>
    internal static unsafe cli_uno.rtl_mem* ReleaseMemPointer(std.RtlMemPointer* self) {
        cli_uno.rtl_mem* pointer = *(cli_uno.rtl_mem**) self;
        *(long*) self = 0;
        return pointer;
    }

    internal static unsafe cli_uno.rtl_mem* GetMemPointer(std.RtlMemPointer* self) {
        return *(cli_uno.rtl_mem**) self;
    }

    internal static unsafe void DestroyMemPointer(std.RtlMemPointer* self) {
        // A null pointer means nothing is owned, so free is not called.
        cli_uno.rtl_mem* pointer = *(cli_uno.rtl_mem**) self;
        if (pointer != null) {
            free(pointer);
        }
    }

    internal static unsafe _rtl_uString** ForwardStringHandle(_rtl_uString** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// The tag only selects the overload; the pair's single 8-byte slot takes the pointer value.
    /// </summary>
    internal static unsafe std.RtlMemPair* ConstructMemPair(std.RtlMemPair* self, std._Zero_then_variadic_args_t tag, cli_uno.rtl_mem** pointer) {
        *(long*) self = *(long*) pointer;
        return self;
    }

    internal static unsafe std.RtlMemDeleter* ForwardDeleter(std.RtlMemDeleter* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Same as the zero-argument form. The deleter argument is ignored because the deleter keeps no
    /// state.
    /// </summary>
    internal static unsafe std.RtlMemPair* ConstructMemPair(std.RtlMemPair* self, std._One_then_variadic_args_t tag, std.RtlMemDeleter* _Val1, cli_uno.rtl_mem** pointer) {
        *(long*) self = *(long*) pointer;
        return self;
    }

    internal static unsafe std.RtlMemPair* ConstructMemPair(std.RtlMemPair* self, std._Zero_then_variadic_args_t tag) {
        *(long*) self = 0;
        return self;
    }

    /// <summary>
    /// Stores the new pointer and returns the old one without freeing it, so the caller must handle
    /// the returned block.
    /// </summary>
    internal static unsafe cli_uno.rtl_mem* ExchangeMemPointer(cli_uno.rtl_mem** _Val, void** _New_val) {
        cli_uno.rtl_mem* previous = *_Val;
        *(long*) _Val = *(long*) _New_val;
        return previous;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral35* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral8* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral27* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral28* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat25* self) {
        // Adds a fixed 25 to the length of the left part. For example, a left part of length 5
        // gives 30. The other ConcatLength overloads differ only in their constant and in which
        // length helper they call.
        return GetLeftLength(*(long*) self) + 25;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat19* self) {
        return GetLeftLength(*(long*) self) + 19;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcatChar* self) {
        // The single character on the right counts as 1.
        return GetInnerLength(*(long*) self) + 1;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat40* self) {
        return GetPrefixLength(*(long*) self) + 40;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat32* self) {
        return GetLeftLength(*(long*) self) + 32;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral15* literal) {
        return (sbyte*) literal;
    }

    /// <summary>
    /// The deleter keeps no state, so the pair's own address is returned as the deleter. DeleteMem
    /// ignores it.
    /// </summary>
    internal static unsafe std.RtlMemDeleter* GetPairDeleter(std.RtlMemPair* self) {
        return (std.RtlMemDeleter*) self;
    }

    /// <summary>
    /// Stores the new pointer before freeing the old one, and a null old pointer is not freed.
    /// </summary>
    internal static unsafe void ResetMemPointer(std.RtlMemPointer* self, cli_uno.rtl_mem* _Ptr) {
        cli_uno.rtl_mem* previous = *(cli_uno.rtl_mem**) self;
        *(cli_uno.rtl_mem**) self = _Ptr;
        if (previous != null) {
            free(previous);
        }
    }

    internal static unsafe std.RtlMemDeleter* GetDeleter(std.RtlMemPointer* self) {
        return (std.RtlMemDeleter*) self;
    }

    internal static unsafe void DeleteMem(std.RtlMemDeleter* self, cli_uno.rtl_mem* _Ptr) {
        // Always frees with libc free, whichever deleter address is passed.
        free(_Ptr);
    }

    internal static unsafe cli_uno.rtl_mem** ForwardMemPointer(cli_uno.rtl_mem** _Arg) {
        return _Arg;
    }

    internal static unsafe cli_uno.rtl_mem** MoveMemPointer(cli_uno.rtl_mem** _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Same exchange as the void** overload: the old pointer is returned and nothing is freed.
    /// </summary>
    internal static unsafe cli_uno.rtl_mem* ExchangeMemPointer(cli_uno.rtl_mem** _Val, cli_uno.rtl_mem** _New_val) {
        cli_uno.rtl_mem* previous = *_Val;
        *(long*) _Val = *(long*) _New_val;
        return previous;
    }

    internal static unsafe char* AddData(rtl.StringConcat28Helper* helper, char* buffer, rtl.StringConcat28* self) {
        // The helper argument is unused. Writing goes through AppendConcat, and its result is
        // returned as the next write position.
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcat28* self) {
        // Must agree with ConcatLength for the same concatenation type, since the buffer is sized
        // from one and filled through the other.
        return GetLeftLength(*(long*) self) + 28;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper25* self, char* buffer, sbyte* str) {
        // Appends a fixed 25 characters of the literal into buffer through AppendLiteral and
        // returns its result. Each literal AddData overload differs only in that count.
        return AppendLiteral(str, 25, buffer);
    }

    internal static unsafe ulong LiteralLength25(sbyte* str) {
        // The length is fixed by the overload, and the str argument is not read.
        return 25;
    }

    internal static unsafe char* AddData(rtl.StringConcat43Helper* helper, char* buffer, rtl.StringConcat43* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcat43* self) {
        return GetLeftLength(*(long*) self) + 43;
    }

    internal static unsafe char* AddData(rtl.StringConcat21Helper* helper, char* buffer, rtl.StringConcat21* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcat21* self) {
        return GetLeftLength(*(long*) self) + 21;
    }

    internal static unsafe char* AddData(rtl.StringConcat37Helper* helper, char* buffer, rtl.StringConcat37* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcat37* self) {
        return GetLeftLength(*(long*) self) + 37;
    }

    internal static unsafe char* AddData(rtl.StringConcatInnerHelper* helper, char* buffer, rtl.StringConcatInner* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcatInner* self) {
        // Passes the concatenation's own address to GetInnerLength, not the first 8 bytes stored
        // at it the way the numbered overloads do.
        return GetInnerLength((long) self);
    }

    internal static unsafe char* AddData(rtl.LiteralHelper1* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 1, buffer);
    }

    internal static unsafe ulong LiteralLength1(sbyte* str) {
        return 1;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper23* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 23, buffer);
    }

    internal static unsafe ulong LiteralLength23(sbyte* str) {
        return 23;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper40* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 40, buffer);
    }

    internal static unsafe ulong LiteralLength40(sbyte* str) {
        return 40;
    }

    internal static unsafe ulong HelperLength(rtl.StringConcatPrefix* self) {
        // Passes the object's address itself to GetPrefixLength, like the inner-concatenation
        // form.
        return GetPrefixLength((long) self);
    }

    internal static unsafe char* AddData(rtl.LiteralHelper32* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 32, buffer);
    }

    internal static unsafe ulong LiteralLength32(sbyte* str) {
        return 32;
    }

    internal static unsafe char* AddData(rtl.StringConcatMessageHelper* helper, char* buffer, rtl.StringConcatMessage* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe char* AddData(rtl.LiteralHelper19* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 19, buffer);
    }

    internal static unsafe ulong LiteralLength19(sbyte* str) {
        return 19;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper63* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 63, buffer);
    }

    internal static unsafe ulong LiteralLength63(sbyte* str) {
        return 63;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper50* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 50, buffer);
    }

    internal static unsafe ulong LiteralLength50(sbyte* str) {
        return 50;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper46* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 46, buffer);
    }

    internal static unsafe ulong LiteralLength46(sbyte* str) {
        return 46;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat28* self) {
        return GetLeftLength(*(long*) self) + 28;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat43* self) {
        return GetLeftLength(*(long*) self) + 43;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat21* self) {
        return GetLeftLength(*(long*) self) + 21;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat37* self) {
        return GetLeftLength(*(long*) self) + 37;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper28* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 28, buffer);
    }

    internal static unsafe ulong LiteralLength28(sbyte* str) {
        return 28;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper43* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 43, buffer);
    }

    internal static unsafe ulong LiteralLength43(sbyte* str) {
        return 43;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper21* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 21, buffer);
    }

    internal static unsafe ulong LiteralLength21(sbyte* str) {
        return 21;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper37* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 37, buffer);
    }

    internal static unsafe ulong LiteralLength37(sbyte* str) {
        return 37;
    }

    internal static unsafe char* AddData(rtl.StringConcat14Helper* helper, char* buffer, rtl.StringConcat14* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcat14* self) {
        // Adds 14 to the detail part's length, the same sum as the StringConcat14 ConcatLength
        // overload.
        return GetDetailLength(*(long*) self) + 14;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper14* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 14, buffer);
    }

    internal static unsafe ulong LiteralLength14(sbyte* str) {
        return 14;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat14* self) {
        return GetDetailLength(*(long*) self) + 14;
    }

    internal static unsafe char* AddData(rtl.StringConcatDetailHelper* helper, char* buffer, rtl.StringConcatDetail* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe char* AddData(rtl.LiteralHelper17* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 17, buffer);
    }

    internal static unsafe ulong LiteralLength17(sbyte* str) {
        return 17;
    }

    internal static unsafe void* @new(ulong size, void* _Where, EnumPlacement.__clr_placement_new_t tag) {
        return _Where;
    }

    internal static unsafe void* @new(ulong size, void* _Where, ClassPlacement.__clr_placement_new_t tag) {
        return _Where;
    }

    internal static unsafe com.sun.star.uno.Type* TypeFromReference(_typelib_TypeDescriptionReference** tdr) {
        // A Type's only content is its reference handle, so the address of a reference slot can be
        // used as a Type with no copying or acquiring.
        return (com.sun.star.uno.Type*) tdr;
    }

    internal static unsafe com.sun.star.uno.Type* TypeFromTypeClass(_typelib_TypeClass tc) {
        // Returns the static type slot for the class cast to a Type. No reference is acquired, so
        // the caller must not release it.
        return (com.sun.star.uno.Type*) typelib_static_type_getByTypeClass(tc);
    }

    internal static unsafe com.sun.star.uno.Type* GetCppuType(cppu.UnoVoidType* tag) {
        return (com.sun.star.uno.Type*) typelib_static_type_getByTypeClass(_typelib_TypeClass.typelib_TypeClass_VOID);
    }

    internal static unsafe com.sun.star.uno.Type* GetCppuType(com.sun.star.uno.Exception* tag) {
        return (com.sun.star.uno.Type*) typelib_static_type_getByTypeClass(_typelib_TypeClass.typelib_TypeClass_EXCEPTION);
    }

    internal static unsafe com.sun.star.uno.Type* GetVoidType() {
        // Delegates to GetVoidTypeStatic, which reads the static VOID slot.
        return GetVoidTypeStatic();
    }

    internal static unsafe void* AllocateRtlMemory(ulong nSize) {
        return rtl_allocateMemory(nSize);
    }

    internal static unsafe void FreeRtlMemory(void* pMem) {
        rtl_freeMemory(pMem);
    }

    internal static unsafe void DestroyRuntimeException(com.sun.star.uno.RuntimeException* self) {
        // The RuntimeException is destroyed as its Exception part, matching how
        // CopyRuntimeException copied it.
        DestroyException((com.sun.star.uno.Exception*) self);
    }

    internal static unsafe com.sun.star.uno.Type* GetRuntimeExceptionType(com.sun.star.uno.RuntimeException* tag) {
        // Reads the Type pointer that sits at the address GetRuntimeExceptionTypeStorage returns.
        return *(com.sun.star.uno.Type**) GetRuntimeExceptionTypeStorage();
    }

    /// <summary>
    /// Stores the raw description and acquires it only when non-null, so a null input gives an
    /// empty TypeDescription.
    /// </summary>
    internal static unsafe com.sun.star.uno.TypeDescription* ConstructTypeDescription(com.sun.star.uno.TypeDescription* self, _typelib_TypeDescription* pTypeDescr) {
        *(_typelib_TypeDescription**) self = pTypeDescr;
        if (pTypeDescr != null) {
            typelib_typedescription_acquire(pTypeDescr);
        }
        return self;
    }

    internal static unsafe void Dispatch(cli_uno.CliProxy* self, _uno_Interface* pUnoI, _typelib_TypeDescription* pMemberType, void* pReturn, void** pArgs, _uno_Any** ppException) {
    }

    /// <summary>
    /// A null proxy is ignored. Otherwise the proxy is destroyed and then passed to delete with a
    /// size of 120.
    /// </summary>
    internal static unsafe void cli_proxy_free(_uno_ExtEnvironment* environment, void* proxy) {
        if (proxy != null) {
            DestroyCliProxy((cli_uno.CliProxy*) proxy);
            delete(proxy, 120);
        }
    }

    /// <summary>
    /// Same bit-1 rule as DeleteBridge, with a size of 120 passed to delete.
    /// </summary>
    internal static unsafe void* DeleteCliProxy(cli_uno.CliProxy* self, uint flags) {
        DestroyCliProxy(self);
        if ((flags & 1) != 0) {
            delete(self, 120);
        }
        return self;
    }

    internal static unsafe void cli_proxy_acquire(_uno_Interface* pUnoI) {
        // The interface pointer is reinterpreted as the CliProxy that holds it and handed to
        // AcquireCliProxy.
        AcquireCliProxy((cli_uno.CliProxy*) pUnoI);
    }

    internal static unsafe void cli_proxy_release(_uno_Interface* pUnoI) {
        ReleaseCliProxy((cli_uno.CliProxy*) pUnoI);
    }

    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral34* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 33, 0);
        return self;
    }

    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral49* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 48, 0);
        return self;
    }

    internal static unsafe rtl.OUString* ConstructOUStringLiteral(rtl.OUString* self, ImplementationDetails.CharLiteral33* literal, rtl.libreoffice_internal.Dummy dummy) {
        *(long*) self = 0;
        rtl_uString_newFromLiteral((_rtl_uString**) self, (sbyte*) literal, 32, 0);
        return self;
    }

    internal static unsafe sal.detail.StreamIgnore StreamRuntimeException(sal.detail.StreamStart* start, com.sun.star.uno.RuntimeException* exception) {
        // abort ends the process, so no stream value is ever produced.
        abort();
        return default;
    }

    internal static unsafe com.sun.star.uno.InterfaceReference* ConstructReference(com.sun.star.uno.InterfaceReference* self) {
        *(long*) self = 0;
        return self;
    }

    /// <summary>
    /// Every GcRoot wrapper keeps its GCHandle as a 64-bit integer in the struct's first 8 bytes.
    /// This getter rebuilds the handle and casts its target to ValueType[].
    /// </summary>
    [SecuritySafeCritical] internal static unsafe ValueType[] GetTarget(GcRootValueTypeArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (ValueType[]) handle.Target;
    }

    /// <summary>
    /// Replaces the target of the existing handle; no new handle is allocated, so the native slot
    /// keeps its value.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough] internal static unsafe GcRootValueTypeArray* SetTarget(GcRootValueTypeArray* self, ValueType[] t)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = t;
        return self;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. After that, Get and Set on this struct no longer refer
    /// to any handle.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough] internal static unsafe void FreeHandle(GcRootValueTypeArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(long*) self = 0;
    }

    /// <summary>
    /// Allocates a handle whose target is null. A later SetTarget supplies the object, and
    /// FreeHandle must eventually be called on this struct.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough] internal static unsafe GcRootValueTypeArray* AllocateHandle(GcRootValueTypeArray* self)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*) self = (long) pointer;
        return self;
    }

    [SecuritySafeCritical] internal static unsafe int[] GetTarget(GcRootIntArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (int[]) handle.Target;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe GcRootIntArray* SetTarget(GcRootIntArray* self, int[] t)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = t;
        return self;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe void FreeHandle(GcRootIntArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(long*) self = 0;
    }

    [SecuritySafeCritical, DebuggerStepThrough] internal static unsafe GcRootIntArray* AllocateHandle(GcRootIntArray* self)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*) self = (long) pointer;
        return self;
    }

    [SecuritySafeCritical] internal static unsafe MethodInfo[] GetTarget(GcRootMethodInfoArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (MethodInfo[]) handle.Target;
    }

    [SecuritySafeCritical] internal static unsafe MethodInfo[] GetTargetConst(GcRootMethodInfoArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (MethodInfo[]) handle.Target;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe GcRootMethodInfoArray* SetTarget(GcRootMethodInfoArray* self, MethodInfo[] t)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = t;
        return self;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe void FreeHandle(GcRootMethodInfoArray* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(long*) self = 0;
    }

    [SecuritySafeCritical, DebuggerStepThrough] internal static unsafe GcRootMethodInfoArray* AllocateHandle(GcRootMethodInfoArray* self)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*) self = (long) pointer;
        return self;
    }

    [SecuritySafeCritical] internal static unsafe string GetTarget(GcRootString* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (string) handle.Target;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe void FreeHandle(GcRootString* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(long*) self = 0;
    }

    /// <summary>
    /// Unlike the parameterless AllocateHandle forms, this one roots t as soon as the handle is
    /// created.
    /// </summary>
    internal static unsafe GcRootString* AllocateHandle(GcRootString* self, string t)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
        *(long*) self = (long) pointer;
        return self;
    }

    [SecuritySafeCritical] internal static unsafe System.Type GetTarget(GcRootType* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (System.Type) handle.Target;
    }

    [SecuritySafeCritical] internal static unsafe System.Type GetTargetConst(GcRootType* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return (System.Type) handle.Target;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe GcRootType* SetTarget(GcRootType* self, System.Type t)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = t;
        return self;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe void FreeHandle(GcRootType* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(long*) self = 0;
    }

    [SecuritySafeCritical, DebuggerStepThrough] internal static unsafe GcRootType* AllocateHandle(GcRootType* self)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*) self = (long) pointer;
        return self;
    }

    [SecuritySafeCritical] internal static unsafe object GetTarget(GcRootObject* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return handle.Target;
    }

    [SecuritySafeCritical] internal static unsafe object GetTargetConst(GcRootObject* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        return handle.Target;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe void FreeHandle(GcRootObject* self)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Free();
        *(long*) self = 0;
    }

    /// <summary>
    /// Allocates a handle rooting t and stores its raw value in the struct's first 8 bytes.
    /// </summary>
    internal static unsafe GcRootObject* AllocateHandle(GcRootObject* self, object t)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
        *(long*) self = (long) pointer;
        return self;
    }

    internal static unsafe com.sun.star.uno.Type* GetRuntimeExceptionTypeValue() {
        // Same lookup as GetRuntimeExceptionType, without the unused tag argument.
        return *(com.sun.star.uno.Type**) GetRuntimeExceptionTypeStorage();
    }

    internal static unsafe com.sun.star.uno.Type* GetExceptionType() {
        return (com.sun.star.uno.Type*) typelib_static_type_getByTypeClass(_typelib_TypeClass.typelib_TypeClass_EXCEPTION);
    }

    internal static unsafe com.sun.star.uno.Type* GetVoidTypeStatic() {
        return (com.sun.star.uno.Type*) typelib_static_type_getByTypeClass(_typelib_TypeClass.typelib_TypeClass_VOID);
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral33* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral49* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe sbyte* LiteralChars(ImplementationDetails.CharLiteral34* literal) {
        return (sbyte*) literal;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat9* self) {
        // Adds 9 to the length of the type-name part; for example, a name of 12 characters gives
        // 21.
        return GetTypeNameLength(*(long*) self) + 9;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper91* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 91, buffer);
    }

    internal static unsafe ulong LiteralLength91(sbyte* str) {
        return 91;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper9* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 9, buffer);
    }

    internal static unsafe ulong LiteralLength9(sbyte* str) {
        return 9;
    }

    internal static unsafe char* AddData(rtl.StringConcatTypeNameHelper* helper, char* buffer, rtl.StringConcatTypeName* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe char* AddData(rtl.StringConcat2Helper* helper, char* buffer, rtl.StringConcat2* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe ulong HelperLength(rtl.StringConcat2* self) {
        // Adds 2 to the pair's length, the same sum as the StringConcat2 ConcatLength overload.
        return GetPairLength(*(long*) self) + 2;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper27* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 27, buffer);
    }

    internal static unsafe ulong LiteralLength27(sbyte* str) {
        return 27;
    }

    internal static unsafe ulong ConcatLength(rtl.StringConcat2* self) {
        return GetPairLength(*(long*) self) + 2;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper52* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 52, buffer);
    }

    internal static unsafe ulong LiteralLength52(sbyte* str) {
        return 52;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper2* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 2, buffer);
    }

    internal static unsafe ulong LiteralLength2(sbyte* str) {
        return 2;
    }

    internal static unsafe char* AddData(rtl.StringConcatPairHelper* helper, char* buffer, rtl.StringConcatPair* self) {
        return AppendConcat(self, buffer);
    }

    internal static unsafe char* AddData(rtl.LiteralHelper57* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 57, buffer);
    }

    internal static unsafe ulong LiteralLength57(sbyte* str) {
        return 57;
    }

    internal static unsafe void* @new(ulong size, void* _Where, ProxyPlacement.__clr_placement_new_t tag) {
        return _Where;
    }

    internal static unsafe char* AddData(rtl.LiteralHelper76* self, char* buffer, sbyte* str) {
        return AppendLiteral(str, 76, buffer);
    }

    internal static unsafe ulong LiteralLength76(sbyte* str) {
        return 76;
    }

    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException) {
        // Carries both the exception that stopped loading and the one raised while cleaning up, so
        // neither is lost.
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    internal static void AddUninitializerHandler(EventHandler handler) {
        // Registers the handler with the module uninitializer, which InitializeUninitializer uses
        // to hook DomainUnload.
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code() {
        // Reason values 0 and 1 make this report false; any other value reports true.
        switch (__scrt_native_dllmain_reason) {
            case 0:
            case 1: {
                return false;
            }
        }
        return true;
    }

    [SecuritySafeCritical] internal static unsafe int KeepAliveCallback(void* cookie)
    {
        // Keeps a boxed int alive and returns 0.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [SecuritySafeCritical] internal static bool IsUninitializationRequired() {
        // True in two cases: the process is shutting down while not process-initialized, or the
        // domain is unloading while the domain is not initialized and native start-up is in the
        // uninitialized state.
        return (IsProcessShuttingDown() && !processInitialized) || (IsDomainUnloading() && !domainInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDefaultDomain() {
        return isDefaultDomain;
    }

    internal static void ResetUnloadEnabled() {
        // The Reset methods below each put one start-up flag or progress field back to its
        // starting value, so a later initialization begins from a clean state.
        domainUnloadEnabled = 0;
    }

    internal static void ResetUnloadStarted() {
        domainUnloadStarted = 0;
    }

    internal static void ResetManagedInitialized() {
        managedInitialized = false;
    }

    internal static void ResetPerProcessProgress() {
        perProcessProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetVtableProgress() {
        vtableProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetPerAppDomainProgress() {
        perAppDomainProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetNativeProgress() {
        nativeProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    /// <summary>
    /// The message is set before the step runs, so if default-domain initialization throws,
    /// Initialize reports this text when it is given the same LanguageSupport.
    /// </summary>
    [SecuritySafeCritical] internal static unsafe void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* self)
    {
        SetTarget((GcRootString*) self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RunDefaultDomainInitialization();
    }

    /// <summary>
    /// Same pattern: the message names this step before DomainUnload is registered as an unload
    /// handler.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough] internal static unsafe void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* self)
    {
        SetTarget((GcRootString*) self, "The C++ module failed to load during registration for the unload events.\n");
        AddUninitializerHandler(new EventHandler(DomainUnload));
    }

    [SecurityCritical] internal static void UninitializeAppDomain()
    {
        // Runs the app-domain exit callbacks; DomainUnload and Cleanup call this before any final
        // uninitialization.
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the process exit callbacks and clears processInitialized. When native start-up had
    /// completed, it also runs _cexit and marks native start-up uninitialized, so it is not done
    /// twice. Always returns 0.
    /// </summary>
    [SecurityCritical] internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        _exit_callback();
        processInitialized = false;
        if (nativeStartupDone) {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            nativeStartupDone = false;
        }
        domainInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod, SecurityCritical] internal static void DomainUnload(object source, EventArgs arguments)
    {
        // Runs only when unload is enabled and this is the first call. Interlocked.Exchange
        // returns the old value, so only the call that changes 0 to 1 continues, and later unload
        // events do nothing.
        if (domainUnloadEnabled != 0 && Interlocked.Exchange(ref domainUnloadStarted, 1) == 0) {
            // The decrement tells whether this was the last active initialization. With one
            // active, the count reaches 0 and final uninitialization runs after the app-domain
            // step; with two, only the app-domain step runs.
            bool lastTransition = Interlocked.Decrement(ref activeInitializations) == 0;
            UninitializeAppDomain();
            if (lastTransition) {
                RunFinalUninitialization();
            }
        }
    }

    [SecurityCritical, DebuggerStepThrough] [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)] internal static unsafe void Cleanup(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
    {
        try {
            // Undoes Initialize's increment and uninitializes the same way DomainUnload does.
            bool lastTransition = Interlocked.Decrement(ref activeInitializations) == 0;
            UninitializeAppDomain();
            if (lastTransition) {
                RunFinalUninitialization();
            }
        } catch (Exception nestedException) {
            // Failures during cleanup are rethrown together with the exception that started the
            // cleanup. The untyped catch below handles throws that carry no Exception object and
            // passes null.
            ThrowNestedModuleLoadException(innerException, nestedException);
        } catch {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// LanguageSupport is used as a GcRootString whose handle holds the current failure message, so
    /// construction allocates an empty handle.
    /// </summary>
    [SecurityCritical] internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        AllocateHandle((GcRootString*) self);
        return self;
    }

    [SecurityCritical] internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        // Frees the message handle. This has to balance ConstructLanguageSupport exactly once.
        FreeHandle((GcRootString*) self);
    }

    [SecurityCritical, DebuggerStepThrough] [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)] internal static unsafe void Initialize(CrtImplementationDetails.LanguageSupport* self)
    {
        // Records whether the counter was raised, so a failure before the increment does not reach
        // Cleanup and lower a count it never raised.
        bool incremented = false;
        // Marks the try that follows as a constrained execution region, so the finally below runs
        // without interruption from asynchronous exceptions such as thread aborts.
        RuntimeHelpers.PrepareConstrainedRegions();
        try {
            // Sets the default message first. Later steps may overwrite it so that it names the
            // step that failed.
            SetTarget((GcRootString*) self, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
            } finally {
                // The increment runs in the finally of an empty try, so the counter and the
                // incremented flag are updated together and cannot come apart.
                Interlocked.Increment(ref activeInitializations);
                incremented = true;
            }
            // Must come after the increment: Cleanup relies on the counter already being raised.
            InitializeModule(self);
        } catch (Exception exception) {
            if (incremented) {
                Cleanup(self, exception);
            }
            // Reads whatever message was set last, so the ModuleLoadException names the step that
            // was in progress, with the original exception as its inner exception.
            ThrowModuleLoadException(GetTarget((GcRootString*) self), exception);
        } catch {
            if (incremented) {
                Cleanup(self, null);
            }
            ThrowModuleLoadException(GetTarget((GcRootString*) self), null);
        }
    }

    /// <summary>
    /// Replaces the message held by the existing handle without allocating a new one.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough] internal static unsafe GcRootString* SetTarget(GcRootString* self, string t)
    {
        IntPtr pointer = new System.IntPtr(*(long*) self);
        GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        handle.Target = t;
        return self;
    }

    /// <summary>
    /// The handle starts with a null target. Initialize and the step methods fill in the message
    /// later.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough] internal static unsafe GcRootString* AllocateHandle(GcRootString* self)
    {
        IntPtr pointer = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*) self = (long) pointer;
        return self;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe ValueType GetCurrentIdentity()
    {
        // A null identityHandle gives null. Otherwise the raw value is turned back into a GCHandle
        // and returned boxed as a ValueType.
        if (identityHandle != null) {
            IntPtr handle = new System.IntPtr(identityHandle);
            return GCHandle.FromIntPtr(handle);
        }
        return null;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe void SetCurrentIdentity(object value)
    {
        // The old handle value is cleared before the new value goes to StoreIdentity.
        identityHandle = null;
        StoreIdentity(value);
    }

    [SecurityCritical, DebuggerStepThrough] [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasIdentity() {
        return GetIdentity() != null;
    }

    [SecurityCritical, DebuggerStepThrough] internal static void EnterIdentity()
    {
        if (!HasIdentity()) {
            // Only the outermost Enter creates a fresh identity object and restarts the count at
            // 0.
            SetCurrentIdentity(new System.Object());
            identityCount = 0;
        }
        // For example, two Enter calls leave the count at 2, and it takes two LeaveIdentity calls
        // to reach 0 and clear the identity.
        identityCount = identityCount + 1;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void LeaveIdentity() {
        identityCount = identityCount - 1;
        // Only the Leave that brings the count to 0 clears the identity. Unbalanced calls would
        // clear too early or never.
        if (identityCount == 0) {
            ClearIdentity();
        }
    }

    [SecurityCritical, DebuggerStepThrough] internal static void LockIdentity()
    {
        // Monitor lock on the identity object. It must be released by UnlockIdentity on the same
        // thread, as Monitor requires.
        Monitor.Enter(GetIdentity());
    }

    [SecurityCritical, DebuggerStepThrough] internal static void UnlockIdentity()
    {
        Monitor.Exit(GetIdentity());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [SecurityCritical, DebuggerStepThrough] internal static bool TryLockIdentity() {
        bool locked = false;
        if (HasIdentity()) {
            LockIdentity();
            locked = true;
        }
        return locked;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [SecurityCritical, DebuggerStepThrough] internal static bool TryUnlockIdentity() {
        bool unlocked = false;
        if (HasIdentity()) {
            UnlockIdentity();
            unlocked = true;
        }
        return unlocked;
    }

    /// <summary>
    /// Enters, then reports whether an identity exists afterwards. The atexit initializers set up
    /// their tables only when this is true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    [SecurityCritical, DebuggerStepThrough] internal static bool RegisterIdentity() {
        // Counts as one nesting level, so each call needs a matching UnregisterIdentity.
        EnterIdentity();
        return HasIdentity();
    }

    [SecurityCritical, DebuggerStepThrough] internal static void UnregisterIdentity()
    {
        LeaveIdentity();
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_m() {
        int result = 0;
        // Returns 1 only when an identity exists after registering. Otherwise the table is left
        // alone and 0 is returned.
        if (RegisterIdentity()) {
            // 256 bytes hold 32 function-pointer entries of 8 bytes each, which matches the entry
            // count set below.
            IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            // The table address is stored encoded. Begin and end start out equal, which marks the
            // list as empty.
            __onexitbegin_m = (delegate *<void>*)EncodePointer(table.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32;
            result = 1;
        }
        return result;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain() {
        // Unlike _initatexit_m, this always returns 1, even when no identity exists and the table
        // is not set up.
        if (RegisterIdentity()) {
            // Same 256-byte, 32-entry layout as the process-level table, stored in the app-domain
            // fields.
            IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate *<void>*)EncodePointer(table.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    [DebuggerStepThrough] internal static ModuleHandle GetThisModuleHandle()
    {
        // Finds this module through the ThisModule marker type, so token resolution below uses
        // this module's metadata.
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical, DebuggerStepThrough] internal static unsafe delegate *<void*> ResolveFunctionPointer(delegate *<void*> methodToken)
    {
        // The pointer's numeric value is used as a metadata method token, narrowed to int and
        // resolved in this module. The resolved method's native entry point is returned as a
        // callable function pointer.
        RuntimeMethodHandle methodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken);
        return (delegate *<void*>)methodHandle.GetFunctionPointer().ToPointer();
    }
}
