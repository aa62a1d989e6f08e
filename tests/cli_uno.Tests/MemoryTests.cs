/*
 * Exercises the module's low-level helpers through raw pointers: a single-owner memory pointer and
 * its pair storage, pointer exchange, sized allocation, the capacity-based string allocators and
 * their size limits, character traits, mode translation, min and max selection, narrow string data
 * lookup, metadata-token resolution and exception_ptr destruction. Each test calls GlobalFunctions
 * directly. Results are checked by pointer identity or by reading raw memory, so the assertions
 * depend on native layouts, such as a pair keeping its stored pointer in its first eight bytes.
 * Blocks taken from malloc, calloc or AllocateStorage are handed to an owner or to the matching
 * deallocator within the same test.
 */
using System;
using System.Reflection;
using Xunit;

public unsafe class MemoryBlockTests {
    /// <summary>
    /// Walks one malloc block through construct, move-construct, self-assign, move-assign, release
    /// and reset, and checks after each step which owner holds it. A moved-from owner reads back
    /// null.
    /// </summary>
    [Fact]
    public void MemPointerOwnsOneBlock() {
        cli_uno.rtl_mem* block = (cli_uno.rtl_mem*) GlobalFunctions.malloc(16);
        std.RtlMemPointer owner, moved;
        GlobalFunctions.ConstructMemPointer(&owner, block);
        // Constructing from another owner's address moves the block rather than sharing it, so
        // owner is left empty.
        GlobalFunctions.ConstructMemPointer(&moved, &owner);
        Assert.True(GlobalFunctions.GetMemPointer(&owner) == null);
        Assert.True(GlobalFunctions.GetMemPointer(&moved) == block);

        // A self move-assign keeps the block; freeing it would make the destroy below a double free.
        GlobalFunctions.AssignMemPointer(&moved, &moved);
        Assert.True(GlobalFunctions.GetMemPointer(&moved) == block);
        // Moving back into the empty owner leaves moved null, so moved can be constructed afresh
        // below without losing a block.
        GlobalFunctions.AssignMemPointer(&owner, &moved);
        Assert.True(GlobalFunctions.GetMemPointer(&owner) == block);
        Assert.True(GlobalFunctions.GetMemPointer(&moved) == null);
        GlobalFunctions.ConstructMemPointer(&moved, (cli_uno.rtl_mem*) GlobalFunctions.calloc(1, 8));
        // A second move-assign, this time into an owner that already holds a block.
        GlobalFunctions.AssignMemPointer(&owner, &moved);

        // Release hands the block out and empties owner, so the reset below gives the block
        // straight back to owner.
        cli_uno.rtl_mem* released = GlobalFunctions.ReleaseMemPointer(&owner);
        Assert.True(GlobalFunctions.GetMemPointer(&owner) == null);
        GlobalFunctions.ResetMemPointer(&owner, released);
        // A second reset, this time on an owner that is not empty, with a fresh 8-byte block.
        GlobalFunctions.ResetMemPointer(&owner, (cli_uno.rtl_mem*) GlobalFunctions.malloc(8));
        GlobalFunctions.DestroyMemPointer(&owner);
        // The argument-less constructor gives an empty owner, so destroying it covers the null
        // case.
        GlobalFunctions.ConstructMemPointer(&owner);
        GlobalFunctions.DestroyMemPointer(&owner);
    }

    [Fact]
    public void MemPairAndExchange() {
        // These addresses are only stored and compared, never dereferenced, so this test allocates
        // nothing.
        cli_uno.rtl_mem* block = (cli_uno.rtl_mem*) 0x1000, other = (cli_uno.rtl_mem*) 0x2000;
        std.RtlMemPair pair;
        // The zero-argument tag form stores the pointer with no deleter argument. Reading the pair
        // as a long shows that the pointer sits in its first eight bytes.
        GlobalFunctions.ConstructMemPair(&pair, default(std._Zero_then_variadic_args_t), &block);
        Assert.Equal(0x1000L, *(long*) &pair);
        // The one-argument tag form also takes a deleter, here the pair's own. The stored pointer
        // still comes first.
        GlobalFunctions.ConstructMemPair(&pair, default(std._One_then_variadic_args_t), GlobalFunctions.GetPairDeleter(&pair), &other);
        Assert.Equal(0x2000L, *(long*) &pair);
        // With no pointer argument the pair starts out null.
        GlobalFunctions.ConstructMemPair(&pair, default(std._Zero_then_variadic_args_t));
        Assert.Equal(0L, *(long*) &pair);

        // Exchange writes the second value into the first and returns the old first value: 0x1000
        // comes back and block becomes 0x2000.
        Assert.True(GlobalFunctions.ExchangeMemPointer(&block, &other) == (cli_uno.rtl_mem*) 0x1000);
        Assert.True(block == other);
        void* none = null;
        // Exchanging with null returns 0x2000 and empties block.
        Assert.True(GlobalFunctions.ExchangeMemPointer(&block, &none) == other);
        Assert.True(block == null);
    }
}

public unsafe class AllocationTests {
    [Fact]
    public void AllocateStorageAndDeallocateMatch() {
        // A request for zero bytes gives null, so the loop only covers sizes that allocate.
        Assert.True(GlobalFunctions.AllocateStorage(0) == null);
        // The sizes straddle 4096. From 4096 up, the address is asserted to be a multiple of 32;
        // below that, no alignment is checked.
        foreach (ulong bytes in new ulong[] { 10, 4095, 4096, 100000 }) {
            byte* block = (byte*) GlobalFunctions.AllocateStorage(bytes);
            Assert.True(block != null);
            if (bytes >= 4096) {
                Assert.Equal(0L, (long) block % 32);
            }
            // Writing the first and the last byte touches both ends of the requested size before
            // the sized deallocate.
            block[0] = 1;
            block[bytes - 1] = 1;
            GlobalFunctions.Deallocate(block, bytes);
        }
    }

    [Fact]
    public void CapacityAllocatorsTakeRoomForTheTerminator() {
        // Capacity 7 comes back unchanged, yet index 7 is written, so each of these allocations
        // holds capacity plus one element for the terminator.
        ulong capacity = 7;
        char* wide = GlobalFunctions.AllocateWideForCapacity(null, &capacity);
        Assert.Equal(7UL, capacity);
        wide[7] = 'x';
        GlobalFunctions.DeallocateWideForCapacity(null, wide, capacity);
        sbyte* narrow = GlobalFunctions.AllocateCharsForCapacity(null, &capacity);
        Assert.Equal(7UL, capacity);
        narrow[7] = 0;
        GlobalFunctions.DeallocateCharsForCapacity(null, narrow, capacity);

        // 4095 wide characters take 8190 bytes, which go through the aligned path both ways.
        ulong count = 4095;
        char* array = GlobalFunctions.AllocateWideArray(null, &count);
        GlobalFunctions.DeallocateWideArray(null, array, count);
        // The count forms take the count by value, while the capacity and array forms take it by
        // pointer.
        GlobalFunctions.DeallocateWideArray(null, GlobalFunctions.AllocateWideCount(null, 3), 3);
        GlobalFunctions.DeallocateChars(null, GlobalFunctions.AllocateChars(null, &count), count);
        GlobalFunctions.DeallocateChars(null, GlobalFunctions.AllocateCharArray(null, 3), 3);
        // WideByteCount doubles the count, so 3 wide characters take 6 bytes.
        Assert.Equal(6UL, GlobalFunctions.WideByteCount(3));
    }

    [Fact]
    public void WideCountsPastTheLimitThrow() {
        // The values live in stackalloc memory so that their addresses can be passed from inside
        // the lambdas, which cannot take the address of a captured local.
        ulong* capacity = stackalloc ulong[1] { long.MaxValue };
        ulong* count = stackalloc ulong[1] { 1UL << 63 };
        // A capacity of long.MaxValue is above the wide limit of long.MaxValue minus 1, and 2^63
        // is above any signed count, so every form throws OverflowException.
        Assert.Throws<OverflowException>(() => GlobalFunctions.AllocateWideForCapacity(null, capacity));
        Assert.Throws<OverflowException>(() => GlobalFunctions.AllocateWideArray(null, count));
        Assert.Throws<OverflowException>(() => GlobalFunctions.AllocateWideCount(null, *count));
        Assert.Throws<OverflowException>(() => GlobalFunctions.WideByteCount(*count));
        // The largest accepted count takes 2^64-2 bytes, which the aligned block cannot hold.
        Assert.Throws<OverflowException>(() => GlobalFunctions.AllocateWideCount(null, long.MaxValue));
        // The wide string limit is one below the wide allocator's limit of long.MaxValue. The
        // narrow string limit is long.MaxValue and the narrow allocator's limit is ulong.MaxValue.
        Assert.Equal(long.MaxValue - 1, (long) GlobalFunctions.WideMaxSize(null));
        Assert.Equal(long.MaxValue, (long) GlobalFunctions.NarrowMaxSize(null));
        Assert.Equal(long.MaxValue, (long) GlobalFunctions.WideAllocatorMaxSize(null));
        Assert.Equal(ulong.MaxValue, GlobalFunctions.NarrowAllocatorMaxSize(null));
    }

    [Fact]
    public void CharacterTraits() {
        // EOF is -1. NotEof maps EOF to 0 and leaves other values alone. ToIntType widens the char
        // -1 to 255, so a 0xFF char never equals EOF, and ToCharType narrows 255 back to -1.
        Assert.Equal(-1, GlobalFunctions.EofValue());
        Assert.Equal(0, GlobalFunctions.NotEof(-1));
        Assert.Equal(65, GlobalFunctions.NotEof(65));
        Assert.Equal(255, GlobalFunctions.ToIntType(-1));
        Assert.False(GlobalFunctions.EqualIntTypes(GlobalFunctions.ToIntType(-1), GlobalFunctions.EofValue()));
        Assert.Equal((sbyte) -1, GlobalFunctions.ToCharType(255));
        Assert.True(GlobalFunctions.EqualChars(65, 65));
        Assert.False(GlobalFunctions.EqualChars(65, 66));
    }

    [Fact]
    public void TranslateModeMapsTheBits() {
        // Only these four input and output pairs are pinned down; an input of 3 yields 0.
        Assert.Equal(18, GlobalFunctions.TranslateMode(5));
        Assert.Equal(4, GlobalFunctions.TranslateMode(2));
        Assert.Equal(14, GlobalFunctions.TranslateMode(8));
        Assert.Equal(0, GlobalFunctions.TranslateMode(3));
    }

    [Fact]
    public void MinMaxKeepTheLeftOnATie() {
        // The size helpers return one of the argument addresses rather than a value, so the result
        // of a tie is told apart by address; both helpers keep the left argument.
        ulong one = 1, otherOne = 1, two = 2;
        Assert.True(GlobalFunctions.MinSize(&one, &otherOne) == &one);
        Assert.True(GlobalFunctions.MinSize(&two, &one) == &one);
        Assert.True(GlobalFunctions.MaxSize(&one, &otherOne) == &one);
        Assert.True(GlobalFunctions.MaxSize(&one, &two) == &two);
        // high has its top bit set, so picking it as the maximum shows that pointers are compared
        // unsigned. A signed compare would rank it below 0x10.
        sbyte* low = (sbyte*) 0x10, high = (sbyte*) unchecked((long) 0x8000000000000000UL), same = (sbyte*) 0x10;
        Assert.True(GlobalFunctions.MaxPointer(&low, &high) == &high);
        Assert.True(GlobalFunctions.MaxPointer(&low, &same) == &low);
    }

    [Fact]
    public void NarrowStringDataFollowsTheCapacity() {
        std.NarrowStringValue value = default;
        sbyte* heap = stackalloc sbyte[32];
        // A capacity of 15 keeps the characters inside the value itself, so the data pointer is
        // the value's own address.
        value._Myres = 15;
        Assert.True(GlobalFunctions.NarrowStringData((std.NarrowString*) &value) == (sbyte*) &value);
        // The heap pointer is stored before the capacity goes to 16, which switches the lookup to
        // _Bx._Ptr.
        value._Bx._Ptr = heap;
        value._Myres = 16;
        Assert.True(GlobalFunctions.NarrowStringData((std.NarrowString*) &value) == heap);
    }
}

public unsafe class FunctionPointerTests {
    [Fact]
    public void MethodTokenResolvesToItsEntryPoint() {
        // Reflection is used only to get TranslateMode's metadata token. Cast to a function
        // pointer, the token is what ResolveFunctionPointer turns into a callable entry, and
        // calling that entry with 5 gives 18.
        int token = typeof(GlobalFunctions).GetMethod("TranslateMode", BindingFlags.Static | BindingFlags.NonPublic).MetadataToken;
        delegate *<void*> entry = GlobalFunctions.ResolveFunctionPointer((delegate *<void*>) (nint) token);
        Assert.Equal(18, ((delegate *<int, int>) entry)(5));
    }
}

public unsafe class ExceptionPtrTests {
    [Fact]
    public void DestroyingAnEmptyExceptionPtrLeavesItEmpty() {
        // An exception_ptr of two zero words is empty, and destroying it leaves the first word
        // zero.
        long* exception = stackalloc long[2] { 0, 0 };
        GlobalFunctions.DestroyExceptionPtr((std.exception_ptr*) exception);
        Assert.Equal(0L, exception[0]);
    }
}
