/*
 * Tests the native string layer: reference-counted OUString and OString handles, construction from
 * fixed-size literals, a bridge error that carries an OUString, the concatenation nodes whose
 * reported lengths must match what AddData writes, and writing an OString to an output stream.
 * Strings are made with the Native helpers, which call the module's own constructors. Results are
 * checked by reading each handle's refCount and length fields directly. The counts asserted along
 * the way show which calls share a handle and which calls take a new one.
 */
using System.Text;
using Xunit;

public unsafe class NativeStringTests {
    [Fact]
    public void OUStringIsSharedCountedAndReleased() {
        rtl.OUString first = Native.Make("first");
        Assert.Equal("first", Native.Text(&first));
        Assert.Equal(1, Native.Handle(&first)->refCount);

        rtl.OUString copy;
        GlobalFunctions.ConstructOUString(&copy, &first);
        Assert.True(Native.Handle(&copy) == Native.Handle(&first));
        Assert.Equal(2, Native.Handle(&first)->refCount);

        rtl.OUString second = Native.Make("second");
        GlobalFunctions.AssignOUString(&copy, &second);
        Assert.Equal("second", Native.Text(&copy));
        Assert.Equal(1, Native.Handle(&first)->refCount);
        Assert.Equal(2, Native.Handle(&second)->refCount);

        GlobalFunctions.SwapOUString(&first, &second);
        Assert.Equal("second", Native.Text(&first));
        Assert.Equal("first", Native.Text(&second));
        Assert.Equal(2, Native.Handle(&first)->refCount);

        rtl.OUString adopted;
        // Constructing from a raw handle also takes a reference, so the handle that first now
        // holds goes to 3.
        GlobalFunctions.ConstructOUString(&adopted, Native.Handle(&first));
        Assert.Equal(3, Native.Handle(&first)->refCount);
        GlobalFunctions.DestroyOUString(&adopted);
        GlobalFunctions.DestroyOUString(&copy);
        // With the adopted string and the copy destroyed, the count is back to 1, so the last two
        // destroys each drop a single reference.
        Assert.Equal(1, Native.Handle(&first)->refCount);
        GlobalFunctions.DestroyOUString(&first);
        GlobalFunctions.DestroyOUString(&second);
    }

    [Fact]
    public void LiteralsTakeOneLessThanTheirSize() {
        // Each CharLiteralN type spans N bytes, and the string takes N-1 of them, with the last
        // byte left for the terminator. CharLiteral8 gives 7 characters. The 62-character text is
        // long enough for every N used here.
        string text = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        sbyte* literal = Native.Ascii(text);
        rtl.libreoffice_internal.Dummy dummy = default;
        rtl.OUString str;
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral8*) literal, dummy);
        Assert.Equal(text.Substring(0, 7), Native.Text(&str));
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral15*) literal, dummy);
        Assert.Equal(text.Substring(0, 14), Native.Text(&str));
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral27*) literal, dummy);
        Assert.Equal(text.Substring(0, 26), Native.Text(&str));
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral28*) literal, dummy);
        Assert.Equal(text.Substring(0, 27), Native.Text(&str));
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral33*) literal, dummy);
        Assert.Equal(text.Substring(0, 32), Native.Text(&str));
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral34*) literal, dummy);
        Assert.Equal(text.Substring(0, 33), Native.Text(&str));
        GlobalFunctions.ConstructOUStringLiteral(&str, (ImplementationDetails.CharLiteral49*) literal, dummy);
        Assert.Equal(text.Substring(0, 48), Native.Text(&str));
        // Appending a CharLiteral35 adds 34 characters after the 48, giving 82 in all, and the
        // handle stays unshared at count 1.
        GlobalFunctions.AppendAsciiLiteral(&str, (ImplementationDetails.CharLiteral35*) literal);
        Assert.Equal(text.Substring(0, 48) + text.Substring(0, 34), Native.Text(&str));
        Assert.Equal(1, Native.Handle(&str)->refCount);
        GlobalFunctions.DestroyOUString(&str);
    }

    [Fact]
    public void OStringIsMadeCopiedAndReleased() {
        rtl.OString str;
        *(long*) &str = 0;
        fixed (char* text = "caf\u00e9 \u20ac") {
            // Six UTF-16 characters are converted. In the Latin-1 reading of the result, the
            // e-acute keeps its byte and the euro sign comes out as '?'.
            GlobalFunctions.rtl_uString2String((_rtl_String**) &str, text, 6, 0, 0);
        }
        Assert.Equal("caf\u00e9 ?", Encoding.Latin1.GetString((byte*) GlobalFunctions.OStringData(&str), 6));
        rtl.OString copy;
        // CopyOString shares the handle, so the count goes to 2 and drops back to 1 when the copy
        // is destroyed.
        GlobalFunctions.CopyOString(&copy, &str);
        Assert.Equal(2, (*(_rtl_String**) &str)->refCount);
        GlobalFunctions.DestroyOString(&copy);
        Assert.Equal(1, (*(_rtl_String**) &str)->refCount);
        GlobalFunctions.DestroyOString(&str);
    }

    [Fact]
    public void BridgeRuntimeErrorSharesItsMessage() {
        rtl.OUString message = Native.Make("bridge failed");
        cli_uno.BridgeRuntimeError error, copy;
        // Both the error and its copy hold a reference to the message, so the count reaches 3 with
        // message's own. Reading the copy as an OUString works because the message sits at the
        // start of the error.
        GlobalFunctions.ConstructBridgeRuntimeError(&error, &message);
        GlobalFunctions.ConstructBridgeRuntimeError(&copy, &error);
        Assert.Equal(3, Native.Handle(&message)->refCount);
        Assert.Equal("bridge failed", Native.Text((rtl.OUString*) &copy));
        GlobalFunctions.DestroyBridgeRuntimeError(&copy);
        GlobalFunctions.DestroyBridgeRuntimeError(&error);
        Assert.Equal(1, Native.Handle(&message)->refCount);
        GlobalFunctions.DestroyOUString(&message);
    }
}

public unsafe class ConcatenationTests {
    /// <summary>
    /// This text has 104 characters, which covers the longest literal helper, 91.
    /// </summary>
    private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOP";

    /// <summary>
    /// What AddData wrote from buffer up to end is the expected text, and each reported length is
    /// its length.
    /// </summary>
    private static void Check(string expected, char* buffer, char* end, params ulong[] lengths) {
        // The written length is end minus buffer, so the pointer that AddData returns must point
        // one past its last character.
        Assert.Equal(expected, new string(buffer, 0, (int) (end - buffer)));
        foreach (ulong length in lengths) {
            Assert.Equal((ulong) expected.Length, length);
        }
    }

    [Fact]
    public void LengthsMatchWhatAddDataWrites() {
        // The nodes keep their operands' addresses as longs. l points at "ab", literal at the
        // ASCII Letters, and node at joined, so other nodes can nest it as their left operand.
        rtl.OUString left = Native.Make("ab"), right = Native.Make("cde");
        long l = (long) &left, literal = (long) Native.Ascii(Letters);
        rtl.StringConcatInner joined = new rtl.StringConcatInner { left = l, right = (long) &right };
        long node = (long) &joined;
        char* b = stackalloc char[128];

        // The joined node, read through five helper types, writes "abcde" each time, and both the
        // inner and the prefix lengths report 5.
        Check("abcde", b, GlobalFunctions.AddData((rtl.StringConcatInnerHelper*) null, b, &joined), GlobalFunctions.HelperLength(&joined), GlobalFunctions.HelperLength((rtl.StringConcatPrefix*) &joined));
        Check("abcde", b, GlobalFunctions.AddData((rtl.StringConcatMessageHelper*) null, b, (rtl.StringConcatMessage*) &joined));
        Check("abcde", b, GlobalFunctions.AddData((rtl.StringConcatDetailHelper*) null, b, (rtl.StringConcatDetail*) &joined));
        Check("abcde", b, GlobalFunctions.AddData((rtl.StringConcatTypeNameHelper*) null, b, (rtl.StringConcatTypeName*) &joined));
        Check("abcde", b, GlobalFunctions.AddData((rtl.StringConcatPairHelper*) null, b, (rtl.StringConcatPair*) &joined));

        // With a literal on the right, a node's number is how many characters it takes from
        // Letters: 28 gives "ab" plus 28 letters, 30 in all.
        rtl.StringConcat28 c28 = new rtl.StringConcat28 { left = l, right = literal };
        Check("ab" + Letters.Substring(0, 28), b, GlobalFunctions.AddData((rtl.StringConcat28Helper*) null, b, &c28), GlobalFunctions.HelperLength(&c28), GlobalFunctions.ConcatLength(&c28));
        rtl.StringConcat43 c43 = new rtl.StringConcat43 { left = l, right = literal };
        Check("ab" + Letters.Substring(0, 43), b, GlobalFunctions.AddData((rtl.StringConcat43Helper*) null, b, &c43), GlobalFunctions.HelperLength(&c43), GlobalFunctions.ConcatLength(&c43));
        rtl.StringConcat21 c21 = new rtl.StringConcat21 { left = l, right = literal };
        Check("ab" + Letters.Substring(0, 21), b, GlobalFunctions.AddData((rtl.StringConcat21Helper*) null, b, &c21), GlobalFunctions.HelperLength(&c21), GlobalFunctions.ConcatLength(&c21));
        rtl.StringConcat37 c37 = new rtl.StringConcat37 { left = l, right = literal };
        Check("ab" + Letters.Substring(0, 37), b, GlobalFunctions.AddData((rtl.StringConcat37Helper*) null, b, &c37), GlobalFunctions.HelperLength(&c37), GlobalFunctions.ConcatLength(&c37));
        // Here the left operand is the nested joined node, so 14 gives "abcde" plus 14 letters, 19
        // in all.
        rtl.StringConcat14 c14 = new rtl.StringConcat14 { left = node, right = literal };
        Check("abcde" + Letters.Substring(0, 14), b, GlobalFunctions.AddData((rtl.StringConcat14Helper*) null, b, &c14), GlobalFunctions.HelperLength(&c14), GlobalFunctions.ConcatLength(&c14));
        // The "ab" at the end comes from the first two characters of Letters.
        rtl.StringConcat2 c2 = new rtl.StringConcat2 { left = node, right = literal };
        Check("abcdeab", b, GlobalFunctions.AddData((rtl.StringConcat2Helper*) null, b, &c2), GlobalFunctions.HelperLength(&c2), GlobalFunctions.ConcatLength(&c2));

        // The nodes that only report a length.
        rtl.StringConcat25 c25 = new rtl.StringConcat25 { left = l };
        // The number is added to the left operand's length: 2 + 25 = 27 here, 5 + 40 = 45 for the
        // nested node, and the char node adds one, 5 + 1 = 6.
        Assert.Equal(27UL, GlobalFunctions.ConcatLength(&c25));
        rtl.StringConcat19 c19 = new rtl.StringConcat19 { left = l };
        Assert.Equal(21UL, GlobalFunctions.ConcatLength(&c19));
        rtl.StringConcat32 c32 = new rtl.StringConcat32 { left = l };
        Assert.Equal(34UL, GlobalFunctions.ConcatLength(&c32));
        rtl.StringConcat40 c40 = new rtl.StringConcat40 { left = node };
        Assert.Equal(45UL, GlobalFunctions.ConcatLength(&c40));
        rtl.StringConcat9 c9 = new rtl.StringConcat9 { left = node };
        Assert.Equal(14UL, GlobalFunctions.ConcatLength(&c9));
        rtl.StringConcatChar c1 = new rtl.StringConcatChar { left = node };
        Assert.Equal(6UL, GlobalFunctions.ConcatLength(&c1));

        // Only left and right are native handles; the nodes themselves are stack values.
        GlobalFunctions.DestroyOUString(&left);
        GlobalFunctions.DestroyOUString(&right);
    }

    [Fact]
    public void LiteralHelpersWriteTheirReportedLength() {
        // Each LiteralHelperN writes the first N characters of Letters, and LiteralLengthN reports
        // N. The 100-character buffer covers the largest, 91.
        sbyte* s = Native.Ascii(Letters);
        char* b = stackalloc char[100];
        Check(Letters.Substring(0, 91), b, GlobalFunctions.AddData((rtl.LiteralHelper91*) null, b, s), GlobalFunctions.LiteralLength91(s));
        Check(Letters.Substring(0, 76), b, GlobalFunctions.AddData((rtl.LiteralHelper76*) null, b, s), GlobalFunctions.LiteralLength76(s));
        Check(Letters.Substring(0, 63), b, GlobalFunctions.AddData((rtl.LiteralHelper63*) null, b, s), GlobalFunctions.LiteralLength63(s));
        Check(Letters.Substring(0, 57), b, GlobalFunctions.AddData((rtl.LiteralHelper57*) null, b, s), GlobalFunctions.LiteralLength57(s));
        Check(Letters.Substring(0, 52), b, GlobalFunctions.AddData((rtl.LiteralHelper52*) null, b, s), GlobalFunctions.LiteralLength52(s));
        Check(Letters.Substring(0, 50), b, GlobalFunctions.AddData((rtl.LiteralHelper50*) null, b, s), GlobalFunctions.LiteralLength50(s));
        Check(Letters.Substring(0, 46), b, GlobalFunctions.AddData((rtl.LiteralHelper46*) null, b, s), GlobalFunctions.LiteralLength46(s));
        Check(Letters.Substring(0, 43), b, GlobalFunctions.AddData((rtl.LiteralHelper43*) null, b, s), GlobalFunctions.LiteralLength43(s));
        Check(Letters.Substring(0, 40), b, GlobalFunctions.AddData((rtl.LiteralHelper40*) null, b, s), GlobalFunctions.LiteralLength40(s));
        Check(Letters.Substring(0, 37), b, GlobalFunctions.AddData((rtl.LiteralHelper37*) null, b, s), GlobalFunctions.LiteralLength37(s));
        Check(Letters.Substring(0, 32), b, GlobalFunctions.AddData((rtl.LiteralHelper32*) null, b, s), GlobalFunctions.LiteralLength32(s));
        Check(Letters.Substring(0, 28), b, GlobalFunctions.AddData((rtl.LiteralHelper28*) null, b, s), GlobalFunctions.LiteralLength28(s));
        Check(Letters.Substring(0, 27), b, GlobalFunctions.AddData((rtl.LiteralHelper27*) null, b, s), GlobalFunctions.LiteralLength27(s));
        Check(Letters.Substring(0, 25), b, GlobalFunctions.AddData((rtl.LiteralHelper25*) null, b, s), GlobalFunctions.LiteralLength25(s));
        Check(Letters.Substring(0, 23), b, GlobalFunctions.AddData((rtl.LiteralHelper23*) null, b, s), GlobalFunctions.LiteralLength23(s));
        Check(Letters.Substring(0, 21), b, GlobalFunctions.AddData((rtl.LiteralHelper21*) null, b, s), GlobalFunctions.LiteralLength21(s));
        Check(Letters.Substring(0, 19), b, GlobalFunctions.AddData((rtl.LiteralHelper19*) null, b, s), GlobalFunctions.LiteralLength19(s));
        Check(Letters.Substring(0, 17), b, GlobalFunctions.AddData((rtl.LiteralHelper17*) null, b, s), GlobalFunctions.LiteralLength17(s));
        Check(Letters.Substring(0, 14), b, GlobalFunctions.AddData((rtl.LiteralHelper14*) null, b, s), GlobalFunctions.LiteralLength14(s));
        Check(Letters.Substring(0, 9), b, GlobalFunctions.AddData((rtl.LiteralHelper9*) null, b, s), GlobalFunctions.LiteralLength9(s));
        Check(Letters.Substring(0, 2), b, GlobalFunctions.AddData((rtl.LiteralHelper2*) null, b, s), GlobalFunctions.LiteralLength2(s));
        Check(Letters.Substring(0, 1), b, GlobalFunctions.AddData((rtl.LiteralHelper1*) null, b, s), GlobalFunctions.LiteralLength1(s));
    }
}

public unsafe class StreamOutputTests {
    [Fact]
    public void WriteOStringWritesTheTextIntoTheBuffer() {
        // The stream buffer and the stream are constructed in place in raw stack blocks of 32 and
        // 16 bytes.
        long* bufferObject = stackalloc long[4];
        long* streamObject = stackalloc long[2];
        sbyte* area = stackalloc sbyte[32];
        std.StreamBuffer* buffer = GlobalFunctions.ConstructStreamBuffer((std.StreamBuffer*) bufferObject);
        // A 32-byte put area gives the buffer room for the 7 characters.
        GlobalFunctions.SetPutArea(buffer, area, area + 32);
        std.OutputStream* stream = GlobalFunctions.ConstructOutputStream((std.OutputStream*) streamObject, buffer, false, 0);
        rtl.OString text;
        *(long*) &text = 0;
        fixed (char* characters = "written") {
            GlobalFunctions.rtl_uString2String((_rtl_String**) &text, characters, 7, 0, 0);
        }
        // WriteOString returns the stream it was given. The put pointer moves 7 past its base, and
        // the text sits at the start of the area.
        Assert.True(GlobalFunctions.WriteOString(stream, &text) == stream);
        Assert.Equal(7L, GlobalFunctions.GetPutPointer(buffer) - GlobalFunctions.GetPutBase(buffer));
        Assert.Equal("written", new string(area, 0, 7));
        GlobalFunctions.DestroyOString(&text);
    }
}
