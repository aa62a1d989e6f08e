/*
 * Runs the GcRoot helpers for each root kind: a handle from AllocateHandle holds what SetTarget or
 * AllocateHandle gave it until FreeHandle, which leaves the root's 8 bytes zero. The second test
 * shows that reading a root as the wrong kind throws InvalidCastException, and freeing it twice
 * throws InvalidOperationException.
 */
using System;
using System.Reflection;
using Xunit;

public unsafe class GcRootTests {
    [Fact]
    public void EachRootHoldsItsTargetUntilFreed() {
        GcRootValueTypeArray values;
        GlobalFunctions.AllocateHandle(&values);
        ValueType[] valueArray = { 1 };
        GlobalFunctions.SetTarget(&values, valueArray);
        Assert.Same(valueArray, GlobalFunctions.GetTarget(&values));
        GlobalFunctions.FreeHandle(&values);
        // A zero here shows that FreeHandle cleared the stored handle value as well as releasing
        // it.
        Assert.Equal(0L, *(long*) &values);

        GcRootIntArray ints;
        GlobalFunctions.AllocateHandle(&ints);
        // A handle allocated without a target reads back null.
        Assert.Null(GlobalFunctions.GetTarget(&ints));
        int[] intArray = { 2 };
        GlobalFunctions.SetTarget(&ints, intArray);
        Assert.Same(intArray, GlobalFunctions.GetTarget(&ints));
        GlobalFunctions.FreeHandle(&ints);
        Assert.Equal(0L, *(long*) &ints);

        GcRootMethodInfoArray methods;
        GlobalFunctions.AllocateHandle(&methods);
        MethodInfo[] methodArray = typeof(GcRootTests).GetMethods();
        GlobalFunctions.SetTarget(&methods, methodArray);
        Assert.Same(methodArray, GlobalFunctions.GetTarget(&methods));
        Assert.Same(methodArray, GlobalFunctions.GetTargetConst(&methods));
        GlobalFunctions.FreeHandle(&methods);
        Assert.Equal(0L, *(long*) &methods);

        GcRootString text;
        GlobalFunctions.AllocateHandle(&text, "first");
        Assert.Equal("first", GlobalFunctions.GetTarget(&text));
        GlobalFunctions.SetTarget(&text, "second");
        Assert.Equal("second", GlobalFunctions.GetTarget(&text));
        GlobalFunctions.FreeHandle(&text);
        Assert.Equal(0L, *(long*) &text);

        GcRootType type;
        GlobalFunctions.AllocateHandle(&type);
        GlobalFunctions.SetTarget(&type, typeof(string));
        Assert.Same(typeof(string), GlobalFunctions.GetTarget(&type));
        Assert.Same(typeof(string), GlobalFunctions.GetTargetConst(&type));
        GlobalFunctions.FreeHandle(&type);
        Assert.Equal(0L, *(long*) &type);

        GcRootObject root;
        object target = new object();
        GlobalFunctions.AllocateHandle(&root, target);
        Assert.Same(target, GlobalFunctions.GetTarget(&root));
        Assert.Same(target, GlobalFunctions.GetTargetConst(&root));
        GlobalFunctions.FreeHandle(&root);
        Assert.Equal(0L, *(long*) &root);
    }

    [Fact]
    public void MisusedRootsThrow() {
        // A pointer from stackalloc can be captured by the lambdas below; the address of a local
        // that a lambda captures could not be taken.
        GcRootObject* root = stackalloc GcRootObject[1];
        GlobalFunctions.AllocateHandle(root, "not an array");
        Assert.Throws<InvalidCastException>(() => GlobalFunctions.GetTarget((GcRootValueTypeArray*) root));
        GlobalFunctions.FreeHandle(root);
        // The first free zeroed the root, so the second has no handle left to free and throws.
        Assert.Throws<InvalidOperationException>(() => GlobalFunctions.FreeHandle(root));
    }
}
