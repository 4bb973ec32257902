/*
 * Checks how exceptions thrown in .NET code reach the interpreter as error numbers.
 * MapExceptionToError walks an exception and its inner exceptions looking for a number.
 * _EnumeratorGetNext returns that number when the enumerator throws and keeps the thrown exception
 * under the name dmx. GenerateStack is called through ToDyalogDelegates, whose non-inlined methods
 * put a fixed number of frames between the test and the call.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

public unsafe class ErrorTests
{
    /// <summary>
    /// The iterator yields once before throwing, so the first GetNext returns 0 and only the second
    /// one meets the exception.
    /// </summary>
    static IEnumerator Throwing(Exception e)
    {
        yield return 1;
        throw e;
    }

    [Fact]
    public void ThrowingCallGivesMappedNumberAndKeepsException()
    {
        Host.Start();
        var e = new Exception("outer", new DyalogErrorException("inner") { en = 11 });
        tagGCHANDLE* h = Module1.SaveObject(Throwing(e));
        LOCALP* lp = Host.Slot(null);
        Assert.Equal(0, Module1._EnumeratorGetNext(Host.sd, h, lp));
        // The 11 comes from the en field of the inner exception, but the exception kept under dmx
        // is the outer one.
        Assert.Equal(11, Module1._EnumeratorGetNext(Host.sd, h, lp));
        Assert.Same(e, Module1.GetSavedObject(Host.Handle("dmx")));
        h = Module1.SaveObject(Throwing(new FormatException("bad")));
        Module1._EnumeratorGetNext(Host.sd, h, lp);
        // A FormatException has no numbered exception in its chain, and _EnumeratorGetNext reports
        // 90 for it.
        Assert.Equal(90, Module1._EnumeratorGetNext(Host.sd, h, lp));
        Assert.IsType<FormatException>(Module1.GetSavedObject(Host.Handle("dmx")));
    }

    [Fact]
    public void MessageTestsComeBeforeTypeTestOnEachLink()
    {
        // A DEBUG CUTSTACK or DEBUG RESET message gives 32774 or 32775 even when the exception
        // carries an en. A message on the outer link is matched before the inner link's number is
        // used.
        Assert.Equal(32774, Module1.MapExceptionToError(new DyalogErrorException("DEBUG CUTSTACK") { en = 11 }));
        Assert.Equal(32775, Module1.MapExceptionToError(new Exception("a DEBUG RESET", new DyalogErrorException("z") { en = 5 })));
        Assert.Equal(0, Module1.IsCutbackException(new DyalogErrorException("z") { en = 5 }));
    }

    [Fact]
    public void InnerExceptionWalk()
    {
        var deep = new Exception("1", new Exception("2", new Exception("3", new DyalogErrorException("4") { en = 7 })));
        Assert.Equal(7, Module1.MapExceptionToError(deep));
        Assert.Equal(44, Module1.MapExceptionToError(new Exception("1", new DyalogException(44, "VALUE ERROR", "", "f1", null))));
        // When no exception in the chain carries a number, the result is 0.
        Assert.Equal(0, Module1.MapExceptionToError(new Exception("1", new Exception("2"))));
        // From two nested TargetInvocationException layers, GetInnerException returns the inner
        // layer, and an ordinary exception comes back unchanged.
        var tie = new TargetInvocationException(new TargetInvocationException(deep));
        Assert.Same(tie.InnerException, Module1.GetInnerException(tie));
        Assert.Same(deep, Module1.GetInnerException(deep));
    }

    [Fact]
    public void GenerateStackDropsLoadFrameAndTheFourAbove()
    {
        string[] stack = ToDyalogDelegates.Load();
        Assert.StartsWith("ErrorTests.GenerateStackDropsLoadFrameAndTheFourAbove", stack[0]);
        // The stack must begin at the test method itself: no ToDyalogDelegates frame may remain,
        // and no line may start with a space or with "at ".
        Assert.DoesNotContain(stack, s => s.Contains("ToDyalogDelegates") || s.StartsWith(" ") || s.StartsWith("at "));
    }
}

class ToDyalogDelegates
{
    /// <summary>
    /// NoInlining keeps each helper as a real stack frame, so the depth between the test and
    /// GenerateStack stays fixed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string[] Load() { return Inner1(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    static string[] Inner1() { return Inner2(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    static string[] Inner2() { return Module1.GenerateStack(); }
}
