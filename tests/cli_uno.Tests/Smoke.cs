using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class SmokeTests {
    [Fact]
    public void Loads() {
        Assert.Equal(1, GlobalFunctions.activeInitializations);
        rtl.OUString s;
        fixed (char* t = "hello") GlobalFunctions.ConstructOUString(&s, t, 5);
        Assert.Equal("hello", new string(GlobalFunctions.OUStringData(&s), 0, 5));
        GlobalFunctions.DestroyOUString(&s);
        void* p = GlobalFunctions.malloc(10); GlobalFunctions.free(p);
    }
}
