/*
 * Gives GlobalFunctions the memory shapes it reads and writes through raw pointers, so field order
 * and declared Size are part of its contract with that code. Native strings are reached through an
 * 8-byte OUString that points at an _rtl_uString header. Concatenation nodes hold two addresses
 * that the Append and length helpers walk left then right. The load step keeps its failure message
 * in LanguageSupport and tracks phases with Progress, and ModuleUninitializer runs its handlers
 * from the process-exit event in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// The types that GlobalFunctions names. Most are opaque: the file only passes pointers to them.
// Handles are 8 bytes, the size of the one pointer each of them holds.

[StructLayout(LayoutKind.Sequential)]
internal struct _rtl_uString {
    /// <summary>
    /// The header is two 4-byte ints, so length sits at offset 4 and buffer at offset 8; Program
    /// and GetLeftLength read length through this layout.
    /// </summary>
    internal int refCount;
    internal int length;
    /// <summary>
    /// Only the first character is declared and the rest follow it in memory, which is why
    /// MapUnoTypeName takes &amp;buffer and reads length characters from there; a length of 0 gives
    /// an empty string.
    /// </summary>
    internal char buffer;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _rtl_String {
    internal int refCount;
    internal int length;
    internal sbyte buffer;
}

/// <summary>
/// The function table that an interface presents to the native side.
/// </summary>
internal unsafe struct _uno_Interface {
    /// <summary>
    /// In a 64-bit process the three function pointers sit at offsets 0, 8 and 16; CopyException
    /// and DestroyException call acquire and release with the interface itself as argument, and
    /// only when the context is not null.
    /// </summary>
    internal delegate *<_uno_Interface*, void> acquire;
    internal delegate *<_uno_Interface*, void> release;
    internal delegate *<_uno_Interface*, _typelib_TypeDescription*, void*, void**, _uno_Any**, void> dispatch;
}

/// <summary>
/// No explicit values are given, so the members are 0 to 3 in declaration order; inserting or
/// moving one changes the numbers of all that follow.
/// </summary>
internal enum _typelib_TypeClass {
    typelib_TypeClass_VOID,
    typelib_TypeClass_EXCEPTION,
    typelib_TypeClass_INTERFACE_METHOD,
    typelib_TypeClass_INTERFACE_ATTRIBUTE
}

internal enum sal_detail_LogLevel {
}

/// <summary>
/// A static field of this type starts as uninitialized (0); RunDefaultDomainInitialization moves
/// __scrt_current_native_startup_state straight to initialized without passing through
/// initializing.
/// </summary>
internal enum __scrt_native_startup_state {
    uninitialized,
    initializing,
    initialized
}

internal struct _typelib_TypeDescription { }
internal struct _typelib_TypeDescriptionReference { }
internal struct _typelib_CompoundMember_Init { }
internal struct _uno_Mapping { }
internal struct _uno_ExtEnvironment { }
internal struct _uno_Any { }
internal struct __std_exception_data { }
internal struct __sal_NoAcquire { }
internal struct _Cvtvec { }
internal struct _s__ThrowInfo { }
internal struct __type_info_node { }
internal struct __std_type_info_data { }
internal struct _EXCEPTION_POINTERS { }

/// <summary>
/// Each root is the 8-byte handle value itself: the tests read it back as a long and expect 0 after
/// FreeHandle, and InitializeModule treats the start of LanguageSupport as a GcRootString.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcRootString { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcRootType { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcRootObject { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcRootIntArray { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcRootValueTypeArray { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GcRootMethodInfoArray { }

namespace StdPlacement { internal struct __clr_placement_new_t { } }
namespace RtlPlacement { internal struct __clr_placement_new_t { } }
namespace EnumPlacement { internal struct __clr_placement_new_t { } }
namespace ClassPlacement { internal struct __clr_placement_new_t { } }
namespace ProxyPlacement { internal struct __clr_placement_new_t { } }

namespace std {
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RtlMemPointer { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RtlMemPair { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Iterator_base12 { }

    /// <summary>
    /// Up to 15 characters live in the inline buffer; a longer string lives behind the pointer.
    /// </summary>
    internal unsafe struct NarrowStringValue {
        /// <summary>
        /// _Buf and _Ptr share offset 0, so the 16 bytes hold either inline characters or an 8-byte
        /// pointer, never both; GetStringPointer decides which by _Myres, not _Mysize.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        internal struct _Bxty {
            [FieldOffset(0)] internal fixed sbyte _Buf[16];
            [FieldOffset(0)] internal sbyte* _Ptr;
        }
        internal _Bxty _Bx;
        internal ulong _Mysize;
        internal ulong _Myres;
    }

    internal unsafe struct WideStringValue {
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        internal struct _Bxty {
            /// <summary>
            /// Eight two-byte chars fill the same 16 bytes as _Buf in the narrow form, so _Mysize
            /// and _Myres keep the offsets 16 and 24 they have in NarrowStringValue.
            /// </summary>
            [FieldOffset(0)] internal fixed char _Buf[8];
            [FieldOffset(0)] internal char* _Ptr;
        }
        internal _Bxty _Bx;
        internal ulong _Mysize;
        internal ulong _Myres;
    }

    internal struct ForwardedValue { }
    internal struct NarrowAllocator { }
    internal struct NarrowString { }
    internal struct NarrowStringPair { }
    internal struct OutputStream { }
    internal struct RtlMemDeleter { }
    internal struct StreamBuffer { }
    internal struct StreamIos { }
    internal struct TagType { }
    internal struct U16StringView { }
    internal struct WideAllocator { }
    internal struct WideString { }
    internal struct WideStringPair { }
    internal struct _Container_base0 { }
    internal struct _Fake_allocator { }
    internal struct _Fake_proxy_ptr_impl { }
    internal struct _Locinfo { }
    internal struct _One_then_variadic_args_t { }
    internal struct _Zero_then_variadic_args_t { }
    internal struct exception_ptr { }
    internal struct ios_base { }
}

namespace rtl {
    /// <summary>
    /// The single pointer inside is the _rtl_uString*; Program and GetLeftLength cast an OUString*
    /// to _rtl_uString** to reach it, and AssignStringHandle hands it to rtl_uString_assign the
    /// same way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct OUString { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct OString { }

    // A concatenation node holds the addresses of its left and right part. In a numbered node
    // the right part is an ASCII literal of that many characters, in StringConcatChar one ASCII
    // character; the named nodes join two OUStrings.
    internal struct StringConcat2 { internal long left; internal long right; }
    /// <summary>
    /// left and right are addresses kept as long, and the Append helpers cast them back. A
    /// literal's length is not stored: each AppendConcat overload passes its own count, so the
    /// StringConcat28 overload always widens exactly 28 bytes from right.
    /// </summary>
    internal struct StringConcat9 { internal long left; internal long right; }
    /// <summary>
    /// In StringConcat14, as in StringConcat2, left is itself a node joining two OUStrings and is
    /// written with AppendJoined; in StringConcat21, 28, 37 and 43 it is one OUString.
    /// </summary>
    internal struct StringConcat14 { internal long left; internal long right; }
    internal struct StringConcat19 { internal long left; internal long right; }
    internal struct StringConcat21 { internal long left; internal long right; }
    internal struct StringConcat25 { internal long left; internal long right; }
    internal struct StringConcat28 { internal long left; internal long right; }
    internal struct StringConcat32 { internal long left; internal long right; }
    internal struct StringConcat37 { internal long left; internal long right; }
    internal struct StringConcat40 { internal long left; internal long right; }
    internal struct StringConcat43 { internal long left; internal long right; }
    internal struct StringConcatChar { internal long left; internal long right; }
    /// <summary>
    /// GetJoinedLength adds both sides and AppendJoined writes left before right: left "ab" and
    /// right "cde" give length 5 and the text "abcde", with the returned pointer 5 chars past the
    /// start; the caller's buffer must hold that full sum.
    /// </summary>
    internal struct StringConcatInner { internal long left; internal long right; }
    internal struct StringConcatPrefix { internal long left; internal long right; }
    internal struct StringConcatDetail { internal long left; internal long right; }
    internal struct StringConcatTypeName { internal long left; internal long right; }
    internal struct StringConcatPair { internal long left; internal long right; }
    internal struct StringConcatMessage { internal long left; internal long right; }

    internal struct StringConcat2Helper { }
    internal struct StringConcat14Helper { }
    internal struct StringConcat21Helper { }
    internal struct StringConcat28Helper { }
    internal struct StringConcat37Helper { }
    internal struct StringConcat43Helper { }
    internal struct StringConcatInnerHelper { }
    internal struct StringConcatDetailHelper { }
    internal struct StringConcatTypeNameHelper { }
    internal struct StringConcatPairHelper { }
    internal struct StringConcatMessageHelper { }

    internal struct LiteralHelper1 { }
    internal struct LiteralHelper2 { }
    internal struct LiteralHelper9 { }
    internal struct LiteralHelper14 { }
    internal struct LiteralHelper17 { }
    internal struct LiteralHelper19 { }
    internal struct LiteralHelper21 { }
    internal struct LiteralHelper23 { }
    internal struct LiteralHelper25 { }
    internal struct LiteralHelper27 { }
    internal struct LiteralHelper28 { }
    internal struct LiteralHelper32 { }
    internal struct LiteralHelper37 { }
    internal struct LiteralHelper40 { }
    internal struct LiteralHelper43 { }
    internal struct LiteralHelper46 { }
    internal struct LiteralHelper50 { }
    internal struct LiteralHelper52 { }
    internal struct LiteralHelper57 { }
    internal struct LiteralHelper63 { }
    internal struct LiteralHelper76 { }
    internal struct LiteralHelper91 { }

    namespace libreoffice_internal { internal struct Dummy { } }
}

namespace com.sun.star.uno {
    /// <summary>
    /// GetRuntimeExceptionTypeStorage counts on this size: its 16-byte block holds the Type* slot
    /// in the first 8 bytes and this Type in the next 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Type { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TypeDescription { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct InterfaceReference { }

    internal enum TypeClass {
        VOID,
        EXCEPTION,
        INTERFACE_METHOD,
        INTERFACE_ATTRIBUTE
    }

    internal struct Exception {
        /// <summary>
        /// Message is at offset 0 and Context at 8; CopyException and DestroyException read the 8
        /// bytes of Context as an _uno_Interface*, so Context must stay a single pointer.
        /// </summary>
        internal rtl.OUString Message;
        internal InterfaceReference Context;
    }

    internal struct RuntimeException {
        internal rtl.OUString Message;
        internal InterfaceReference Context;
    }
}

namespace cli_uno {
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct BridgeRuntimeError { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TypeDescr { }
    internal struct rtl_mem { }

    [StructLayout(LayoutKind.Sequential, Size = 96)]
    internal struct Bridge {
        internal GcRootObject cliObject;
    }

    /// <summary>
    /// A proxy begins with the interface it presents, then its reference count and the root of
    /// the CLI object it stands for.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 120)]
    internal struct CliProxy {
        internal _uno_Interface unoInterface;
        /// <summary>
        /// In a 64-bit process the count follows the 24 bytes of three function pointers. It
        /// changes only through Interlocked in AcquireCliProxy and ReleaseCliProxy, so concurrent
        /// acquire and release calls do not lose counts.
        /// </summary>
        internal int refCount;
        internal GcRootObject cliObject;
    }
}

namespace ImplementationDetails {
    internal struct CharLiteral { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CharLiteral8 { }
    [StructLayout(LayoutKind.Sequential, Size = 15)] internal struct CharLiteral15 { }
    [StructLayout(LayoutKind.Sequential, Size = 27)] internal struct CharLiteral27 { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CharLiteral28 { }
    [StructLayout(LayoutKind.Sequential, Size = 33)] internal struct CharLiteral33 { }
    [StructLayout(LayoutKind.Sequential, Size = 34)] internal struct CharLiteral34 { }
    [StructLayout(LayoutKind.Sequential, Size = 35)] internal struct CharLiteral35 { }
    [StructLayout(LayoutKind.Sequential, Size = 49)] internal struct CharLiteral49 { }
}

namespace sal.detail {
    internal struct StreamIgnore { }
    internal struct StreamStart { }
    internal struct StreamString { }
}

namespace cppu {
    internal struct UnoVoidType { }
}

namespace CrtImplementationDetails {
    internal enum Progress {
        /// <summary>
        /// InitializeModule sets a phase to Started before its work and to Finished after, so a
        /// phase that throws leaves its progress at Started.
        /// </summary>
        NotStarted,
        Started,
        Finished
    }

    /// <summary>
    /// Begins with the handle of the message that a failed load reports.
    /// </summary>
    internal struct LanguageSupport {
        /// <summary>
        /// This must stay the first field: InitializeModule casts the LanguageSupport* to
        /// GcRootString* and sets the failure text for the domain phase through it.
        /// </summary>
        internal GcRootString failureMessage;
    }

    internal class ThisModule { }

    internal class ModuleLoadException : Exception {
        internal ModuleLoadException(string message) : base(message) { }
        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Keeps both the exception that made the load fail and the one that its cleanup threw.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException {
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) {
            NestedException = nestedException;
        }

        internal Exception NestedException { get; }
    }

    /// <summary>
    /// Runs the added handlers, last added first, when the process exits.
    /// </summary>
    internal class ModuleUninitializer {
        /// <summary>
        /// The static initializer makes the one instance on first use of the class, and the private
        /// constructor allows no other, so ProcessExit is subscribed once.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        /// <summary>
        /// The list is also the lock object for adding and for running, so an add cannot interleave
        /// with the exit walk.
        /// </summary>
        private readonly List<EventHandler> handlers = new List<EventHandler>();

        private ModuleUninitializer() {
            AppDomain.CurrentDomain.ProcessExit += SingletonDomainUnload;
        }

        internal void AddHandler(EventHandler handler) {
            lock (handlers) {
                handlers.Add(handler);
            }
        }

        private void SingletonDomainUnload(object source, EventArgs arguments) {
            lock (handlers) {
                // Walks from the last index down: handlers added as A, B, C run as C, B, A. An
                // exception from one handler ends the loop, and the handlers added before it do
                // not run.
                for (int index = handlers.Count - 1; index >= 0; index--) {
                    handlers[index](source, arguments);
                }
            }
        }
    }
}
