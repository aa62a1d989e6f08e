using System.Runtime.InteropServices;
using Xunit;

// The module's state is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace unoidl.test {
    // A user type of a loaded assembly, for LoadCliType.
    public class Sample { }
}

/// <summary>
/// Native strings for the tests, made through the module's own functions.
/// </summary>
internal static unsafe class Native {
    internal static rtl.OUString Make(string text) {
        rtl.OUString result;
        fixed (char* characters = text) {
            GlobalFunctions.ConstructOUString(&result, characters, text.Length);
        }
        return result;
    }

    internal static _rtl_uString* Handle(rtl.OUString* str) {
        return *(_rtl_uString**) str;
    }

    internal static string Text(rtl.OUString* str) {
        return new string(GlobalFunctions.OUStringData(str), 0, Handle(str)->length);
    }

    /// <summary>
    /// A NUL-terminated ASCII copy that lives until the process ends.
    /// </summary>
    internal static sbyte* Ascii(string text) {
        return (sbyte*) Marshal.StringToHGlobalAnsi(text);
    }

    /// <summary>
    /// Native references and descriptions begin with their reference count.
    /// </summary>
    internal static int Count(void* counted) {
        return *(int*) counted;
    }
}
