/*
 * Tests for the GlobalFunctions bridge helpers, which are driven through raw pointers and checked
 * by reading reference counts and handle words after each construct, copy and destroy. Type, type
 * description, exception and proxy tests check that each copy takes its own reference and each
 * destroy gives it back. Null handles must stay zero through a copy and a destroy. Static type
 * accessors must hand back one shared pointer, and deletes and last releases must free the managed
 * target. TypeAndExceptionTests borrows BridgeObjectTests.NewProxy to get a counted context
 * object.
 */
using System;
using System.Runtime.CompilerServices;
using Xunit;
using uno = com.sun.star.uno;

public unsafe class TypeAndExceptionTests {
    /// <summary>
    /// Ends each block at the count it started with, so every construct must be matched by its
    /// destroy in this order.
    /// </summary>
    [Fact]
    public void TypeAndDescriptionShareCountedReferences() {
        rtl.OUString name = Native.Make("test.Struct");
        uno.Type type, copy;
        GlobalFunctions.ConstructType(&type, uno.TypeClass.EXCEPTION, &name);
        _typelib_TypeDescriptionReference* reference = GlobalFunctions.GetTypeLibType(&type);
        GlobalFunctions.ConstructType(&copy, &type);
        // One reference is held by type and one by copy.
        Assert.Equal(2, Native.Count(reference));

        uno.TypeDescription description, described, empty;
        GlobalFunctions.ConstructTypeDescription(&description, reference);
        _typelib_TypeDescription* handle = GlobalFunctions.GetTypeDescriptionHandle(&description);
        Assert.True(handle != null);
        GlobalFunctions.ConstructTypeDescription(&described, handle);
        // described adds its own reference to the same handle, and destroying it below brings the
        // count back to 2.
        Assert.Equal(3, Native.Count(handle));
        GlobalFunctions.DestroyTypeDescription(&described);

        // A null reference stays empty, and its copy and destruction touch nothing.
        GlobalFunctions.ConstructTypeDescription(&empty, (_typelib_TypeDescriptionReference*) null);
        // Reads the first eight bytes as the handle word; zero means no description is held.
        Assert.Equal(0L, *(long*) &empty);
        GlobalFunctions.ConstructTypeDescription(&described, &empty);
        Assert.Equal(0L, *(long*) &described);
        GlobalFunctions.DestroyTypeDescription(&described);
        GlobalFunctions.ConstructTypeDescription(&described, (_typelib_TypeDescription*) null);
        Assert.Equal(0L, *(long*) &described);

        cli_uno.TypeDescr descr;
        // Casting descr to TypeDescription lets the copy constructor fill it, so it holds one more
        // reference, which DestroyTypeDescr then gives back.
        GlobalFunctions.ConstructTypeDescription((uno.TypeDescription*) &descr, &description);
        Assert.Equal(3, Native.Count(handle));
        GlobalFunctions.DestroyTypeDescr(&descr);
        Assert.Equal(2, Native.Count(handle));
        GlobalFunctions.DestroyTypeDescription(&description);

        GlobalFunctions.DestroyType(&copy);
        // Only the reference held by type is left.
        Assert.Equal(1, Native.Count(reference));
        GlobalFunctions.DestroyType(&type);
        GlobalFunctions.DestroyOUString(&name);
    }

    [Fact]
    public void StaticTypesAreMadeOnce() {
        // Pointer equality, not value equality, shows that every accessor returns the one cached
        // static object.
        uno.Type* voidType = GlobalFunctions.TypeFromTypeClass(_typelib_TypeClass.typelib_TypeClass_VOID);
        Assert.True(voidType == GlobalFunctions.GetVoidType());
        Assert.True(voidType == GlobalFunctions.GetCppuType((cppu.UnoVoidType*) null));
        uno.Type* exceptionType = GlobalFunctions.GetExceptionType();
        Assert.True(exceptionType == GlobalFunctions.GetCppuType((uno.Exception*) null));
        Assert.True(exceptionType != voidType);
        Assert.True(GlobalFunctions.GetTypeLibType(exceptionType) != GlobalFunctions.GetTypeLibType(voidType));

        // Passing null still yields the same cached pointer that the value accessor returns.
        uno.Type* runtimeException = GlobalFunctions.GetRuntimeExceptionType(null);
        Assert.True(runtimeException == GlobalFunctions.GetRuntimeExceptionTypeValue());
        Assert.True(GlobalFunctions.GetTypeLibType(runtimeException) != null);
        Assert.True(GlobalFunctions.GetTypeLibType(runtimeException) != GlobalFunctions.GetTypeLibType(exceptionType));
    }

    [Fact]
    public void OnlyInterfaceMembersAreReallyWeak() {
        // Of the classes checked, only interface methods and attributes count as really weak.
        Assert.True(GlobalFunctions.TYPELIB_TYPEDESCRIPTIONREFERENCE_ISREALLYWEAK(_typelib_TypeClass.typelib_TypeClass_INTERFACE_METHOD));
        Assert.True(GlobalFunctions.TYPELIB_TYPEDESCRIPTIONREFERENCE_ISREALLYWEAK(_typelib_TypeClass.typelib_TypeClass_INTERFACE_ATTRIBUTE));
        Assert.False(GlobalFunctions.TYPELIB_TYPEDESCRIPTIONREFERENCE_ISREALLYWEAK(_typelib_TypeClass.typelib_TypeClass_VOID));
        Assert.False(GlobalFunctions.TYPELIB_TYPEDESCRIPTIONREFERENCE_ISREALLYWEAK(_typelib_TypeClass.typelib_TypeClass_EXCEPTION));
    }

    [Fact]
    public void RuntimeExceptionCopiesShareMessageAndContext() {
        cli_uno.CliProxy* proxy = BridgeObjectTests.NewProxy(new object());
        // The message string is written into the exception's first field through a cast, and the
        // context is set to a proxy whose count starts at 1.
        uno.RuntimeException exception, copy, withoutContext;
        *(rtl.OUString*) &exception = Native.Make("failed");
        *(cli_uno.CliProxy**) &exception.Context = proxy;
        // A copy acquires both the message and the context, raising each count from 1 to 2, and
        // destroying the copy brings both back to 1.
        GlobalFunctions.CopyRuntimeException(&copy, &exception);
        Assert.Equal(2, Native.Handle(&exception.Message)->refCount);
        Assert.Equal(2, proxy->refCount);
        GlobalFunctions.DestroyRuntimeException(&copy);
        Assert.Equal(1, Native.Handle(&exception.Message)->refCount);
        Assert.Equal(1, proxy->refCount);

        *(long*) &exception.Context = 0;
        // With the context word zeroed, the copy leaves its context zero and acquires nothing.
        GlobalFunctions.CopyRuntimeException(&withoutContext, &exception);
        Assert.Equal(0L, *(long*) &withoutContext.Context);
        GlobalFunctions.DestroyRuntimeException(&withoutContext);
        GlobalFunctions.DestroyRuntimeException(&exception);
        // The exception lost its context before it was destroyed, so the proxy's first reference
        // from NewProxy is released here.
        GlobalFunctions.cli_proxy_release(&proxy->unoInterface);
    }
}

public unsafe class BridgeObjectTests {
    internal static cli_uno.CliProxy* NewProxy(object target) {
        // The 120 raw bytes get their acquire and release slots wired, a count of 1 for the caller
        // and a handle that keeps target reachable.
        cli_uno.CliProxy* proxy = (cli_uno.CliProxy*) GlobalFunctions.@new(120);
        proxy->unoInterface.acquire = &GlobalFunctions.cli_proxy_acquire;
        proxy->unoInterface.release = &GlobalFunctions.cli_proxy_release;
        proxy->refCount = 1;
        GlobalFunctions.AllocateHandle(&proxy->cliObject, target);
        return proxy;
    }

    /// <summary>
    /// Kept out of line so no caller local holds target, and the weak reference can see it being
    /// collected.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference ProxyFor(out cli_uno.CliProxy* proxy) {
        object target = new object();
        proxy = NewProxy(target);
        return new WeakReference(target);
    }

    [Fact]
    public void LastReleaseFreesTheProxy() {
        WeakReference target = ProxyFor(out cli_uno.CliProxy* proxy);
        GlobalFunctions.cli_proxy_acquire(&proxy->unoInterface);
        Assert.Equal(2, proxy->refCount);
        GlobalFunctions.cli_proxy_release(&proxy->unoInterface);
        Assert.Equal(1, proxy->refCount);
        // One reference is still left, so the handle keeps target alive through a collection.
        GC.Collect();
        Assert.True(target.IsAlive);
        // The last release drops the handle, so the next collection frees target.
        GlobalFunctions.cli_proxy_release(&proxy->unoInterface);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.False(target.IsAlive);
        GlobalFunctions.cli_proxy_free(null, null);
    }

    [Fact]
    public void DeleteFreesStorageOnlyWithBitZero() {
        cli_uno.CliProxy* proxy = NewProxy(new object());
        // Flag 2 clears the handle and returns the pointer but keeps the storage, which is reused
        // below.
        Assert.True(GlobalFunctions.DeleteCliProxy(proxy, 2) == proxy);
        Assert.Equal(0L, *(long*) &proxy->cliObject);
        GlobalFunctions.AllocateHandle(&proxy->cliObject, new object());
        // Flag 1 frees the storage, so proxy is not touched again.
        GlobalFunctions.DeleteCliProxy(proxy, 1);

        cli_uno.Bridge* bridge = (cli_uno.Bridge*) GlobalFunctions.@new(96);
        GlobalFunctions.AllocateHandle(&bridge->cliObject, new object());
        // Flag 0 acts like flag 2 here: the handle is cleared and the bridge is reused below.
        Assert.True(GlobalFunctions.DeleteBridge(bridge, 0) == bridge);
        Assert.Equal(0L, *(long*) &bridge->cliObject);
        GlobalFunctions.AllocateHandle(&bridge->cliObject, new object());
        GlobalFunctions.DeleteBridge(bridge, 1);
    }
}

public unsafe class TypeNameTests {
    private static Type Load(string unoName) {
        rtl.OUString name = Native.Make(unoName);
        Type type = GlobalFunctions.LoadCliType(Native.Handle(&name));
        GlobalFunctions.DestroyOUString(&name);
        return type;
    }

    [Fact]
    public void LoadCliTypeFindsMappedNames() {
        // Each leading "[]" adds one array rank, XInterface maps to object, other names resolve
        // under the unoidl prefix, and a name with no type gives null.
        Assert.Same(typeof(int), Load("long"));
        Assert.Same(typeof(ulong), Load("unsigned hyper"));
        Assert.Same(typeof(string[][]), Load("[][]string"));
        Assert.Same(typeof(object), Load("com.sun.star.uno.XInterface"));
        Assert.Same(typeof(unoidl.test.Sample), Load("test.Sample"));
        Assert.Same(typeof(unoidl.test.Sample[]), Load("[]test.Sample"));
        Assert.Null(Load("test.Missing"));
    }

    [Fact]
    public void PolymorphicNamesMapTheirArgumentsBothWays() {
        // Type arguments are mapped one by one, nested generics included, and a name without angle
        // brackets comes back unchanged.
        Assert.Equal("a.B<System.Int32,System.String[]>", GlobalFunctions.MapUnoPolymorphicName("a.B<long,[]string>"));
        Assert.Equal("a.B<unoidl.c.D<System.Int16,uno.Any>,System.Object>", GlobalFunctions.MapUnoPolymorphicName("a.B<c.D<short,any>,com.sun.star.uno.XInterface>"));
        // In the reverse direction, System.Object[] becomes []com.sun.star.uno.XInterface, so
        // array ranks move to a "[]" prefix.
        Assert.Equal("a.B<c.D<short,any>,[]com.sun.star.uno.XInterface>", GlobalFunctions.MapCliPolymorphicName("a.B<unoidl.c.D<System.Int16,uno.Any>,System.Object[]>"));
        Assert.Equal("a.B", GlobalFunctions.MapUnoPolymorphicName("a.B"));
    }
}
