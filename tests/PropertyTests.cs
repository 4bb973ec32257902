/*
 * Tests of finding an object's default indexed property. They index a two-dimensional array
 * through interpreter commands and check the per-rank ArrayIndexer wrappers that
 * _FindNetDefaultProp returns for arrays. They also cover types without a default member and
 * choosing between two indexer overloads. _FindNetDefaultProp writes the indexer handle and syn
 * through pointers and returns the saved PropertyInfo array. A NET_FROM_APL with members and obj
 * set is then passed to Host.Invoke with argument text.
 */
using System;
using System.Reflection;
using Xunit;

public unsafe class PropertyTests
{
    public class TwoIndexers
    {
        public string this[int i] { get { return "int " + i; } }
        public string this[string s] { get { return "string " + s; } }
    }

    [Fact]
    public void ArrayElementThroughIndexer()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll");
        Host.Run("arrt = istype ac System.Array");
        Host.Run("intt = istype ac System.Int32");
        Host.Run("m23 = call arrt CreateInstance intt 2 3");
        // With a trailing value, index stores 42 at [1,2] of the 2-by-3 array; without one, it
        // reads the element back as a scalar.
        Host.Run("index m23 1 2 42");
        Assert.Equal("SINT [] 42", Host.Show(Host.Run("index m23 1 2")));
        Assert.Equal(42, ((int[,])Module1.GetSavedObject(Host.Handle("m23")))[1, 2]);
    }

    [Fact]
    public void EachRankGetsItsIndexer()
    {
        Host.Start();
        // Every dimension has length 2 and every index is 1. For rank 3 the wrapper is
        // ArrayIndexer3`1, and the call text "1 1 1 7" stores 7 at a[1,1,1].
        for (int rank = 1; rank <= 15; rank++)
        {
            var lengths = new int[rank];
            var ones = new int[rank];
            for (int i = 0; i < rank; i++)
            {
                lengths[i] = 2;
                ones[i] = 1;
            }
            Array a = Array.CreateInstance(typeof(int), lengths);
            tagGCHANDLE* indexer = null;
            uint syn;
            NET_FROM_APL call = default(NET_FROM_APL);
            call.members = Module1._FindNetDefaultProp(Host.sd, a, a.GetType(), &indexer, &syn);
            Assert.Equal("ArrayIndexer" + rank + "`1", Module1.GetSavedObject(indexer).GetType().Name);
            Assert.Equal(rank, ((PropertyInfo[])Module1.GetSavedObject(call.members))[0].GetIndexParameters().Length);
            // The call targets the indexer wrapper, not the array. The write still shows up in a,
            // so the wrapper acts on that array.
            call.obj = indexer;
            Host.Invoke(&call, string.Join(" ", ones) + " 7");
            Assert.Equal(7, a.GetValue(ones));
        }
    }

    [Fact]
    public void TypeWithNoDefaultMember()
    {
        // Random has no default member, so the lookup returns null, even with a null sd. For
        // string, the default member is Chars.
        Assert.Null(TelsalinNet.Utils.FindDefaultProperty(typeof(Random)));
        Assert.Equal("Chars", TelsalinNet.Utils.FindDefaultProperty(typeof(string)));
        tagGCHANDLE* indexer = null;
        uint syn;
        Assert.True(Module1._FindNetDefaultProp(null, new Random(), typeof(Random), &indexer, &syn) == null);
    }

    [Fact]
    public void OverloadsOfAnIndexedProperty()
    {
        Host.Start();
        tagGCHANDLE* indexer = null;
        uint syn;
        NET_FROM_APL call = default(NET_FROM_APL);
        call.obj = Module1.SaveObject(new TwoIndexers());
        call.members = Module1._FindNetDefaultProp(Host.sd, new TwoIndexers(), typeof(TwoIndexers), &indexer, &syn);
        // Only the value is pinned: a type with two indexers yields syn 4.
        Assert.Equal(4u, syn);
        // A bare number selects the int indexer and quoted text selects the string one; each
        // result keeps its prefix.
        Assert.Equal("WCHAR16 [5] 'int 3'", Host.Show(Host.Invoke(&call, "3")));
        Assert.Equal("WCHAR16 [9] 'string ab'", Host.Show(Host.Invoke(&call, "'ab'")));
    }
}
