/*
 * Tests of saved-object handles: turning an object into text with _doToString, comparing handles
 * by reference, dropping a handle from the list of live objects, and checking whether a thread is
 * running. Text saves the object, converts it into a fresh slot, deletes the handle, and then
 * renders the slot. Listed dumps every live handle into a pocket and scans it for one pointer.
 * Only the first two tests call Host.Start.
 */
using System;
using System.Text;
using System.Threading;
using Xunit;

public unsafe class ObjectTests
{
    class BadText
    {
        public override string ToString() { throw new InvalidOperationException("no text"); }
    }

    static string Text(object o)
    {
        LOCALP* lp = Host.Slot(null);
        tagGCHANDLE* h = Module1.SaveObject(o);
        // The slot is rendered with its type, length and value; a StringBuilder holding "abc"
        // gives WCHAR16 [3] 'abc'.
        Module1._doToString(Host.sd, h, null, lp);
        Module1.DeleteSavedObject(h);
        return Host.Show(lp->p);
    }

    static bool Listed(tagGCHANDLE* h)
    {
        LOCALP* lp = Host.Slot(null);
        Module1._DumpObjectsToPocket(Host.sd, lp);
        // The pocket's data is read as count handle pointers and compared by address, not by
        // target object.
        for (long i = 0; i < lp->p->count; i++)
            if (((tagGCHANDLE**)Pocket.Data(lp->p))[i] == h)
                return true;
        return false;
    }

    [Fact]
    public void TextIdentityDeletionAndLiveObjects()
    {
        Host.Start();
        var sb = new StringBuilder("abc");
        Assert.Equal("WCHAR16 [3] 'abc'", Text(sb));
        Assert.Equal("WCHAR16 [5] '1.2.3'", Text(new Version(1, 2, 3)));
        char* buf = stackalloc char[8];
        Module1.StringToBuf("1.2.3", buf);
        Assert.Equal("1.2.3", new string(buf));
        // Two handles saved from the same instance compare as 1. Two equal but separately built
        // strings compare as 0, so the test checks identity, not value.
        Assert.Equal(1, Module1._SameReference(Module1.SaveObject(sb), Module1.SaveObject(sb)));
        Assert.Equal(0, Module1._SameReference(Module1.SaveObject(new string('x', 2)), Module1.SaveObject(new string('x', 2))));
        tagGCHANDLE* v = Module1.SaveObject(new Version(1, 2));
        Assert.True(Listed(v));
        Module1.DeleteSavedObject(v);
        // Once the handle is deleted, it reads as unallocated and no longer appears in the live
        // dump.
        Assert.Equal(0u, Module1.IsAllocated(v));
        Assert.False(Listed(v));
    }

    [Fact]
    public void ToStringFallsBackToTheExceptionMessage()
    {
        Host.Start();
        // BadText's ToString throws, and the result is its seven-character exception message.
        Assert.Equal("WCHAR16 [7] 'no text'", Text(new BadText()));
    }

    [Fact]
    public void FreedAndNullHandles()
    {
        tagGCHANDLE* h = Module1.SaveObject("y");
        Module1.DestroyHandle(h);
        // Destroying the same handle twice is expected not to throw.
        Module1.DestroyHandle(h);
        Assert.Equal(0u, Module1.IsAllocated(h));
        // A null handle reports 1 here while a freed one reports 0. A freed handle also does not
        // match itself under _SameReference.
        Assert.Equal(1u, Module1.IsAllocated(null));
        Assert.Equal(0, Module1._SameReference(h, h));
    }

    [Fact]
    public void RunningForStoppedAndRunningThreads()
    {
        var t = new Thread(() => { });
        var sync = new ThreadSync();
        // Per these assertions, a thread not yet started reports 1, the same thread after Join
        // reports 0, and the calling thread reports 1.
        Assert.Equal(1, sync.Running(t));
        t.Start();
        t.Join();
        Assert.Equal(0, sync.Running(t));
        Assert.Equal(1, sync.Running(Thread.CurrentThread));
    }
}
