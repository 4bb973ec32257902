/*
 * Tests of the control command, which saves a container as wc and the created object as inner. A
 * WinForms type is placed as the container's first child and has a nonzero window handle.
 * Constructor arguments that match nothing leave both the container and inner empty. A non-control
 * type is still created and saved, but it is not placed in the container and its handle reads 0.
 * Inner returns the container's first child, or null if it has none.
 */
using System.Windows.Forms;
using Xunit;

public unsafe class WinFormsTests
{
    static object Inner(string container)
    {
        return ((Control)Module1.GetSavedObject(Host.Handle(container))).Controls.Count == 0 ? null
            : ((Control)Module1.GetSavedObject(Host.Handle(container))).Controls[0];
    }

    [Fact]
    public void ControlMadeAndHosted()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll,System.Windows.Forms.dll");
        Host.Run("wc = control ac System.Windows.Forms.Button");
        var b = Assert.IsType<Button>(Inner("wc"));
        Assert.Same(b, Module1.GetSavedObject(Host.Handle("inner")));
        Assert.NotEqual(0, Module1.WinFormsGetControlHandle(b));
        // An unknown type name makes the command return null.
        Assert.True(Host.Run("control ac No.Such.Control") == null);
    }

    [Fact]
    public void NoMatchingConstructor()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll,System.Windows.Forms.dll");
        Host.Run("wc = control ac System.Windows.Forms.Button 1 2 3");
        Assert.Null(Inner("wc"));
        Assert.True(Host.Handle("inner") == null);
    }

    [Fact]
    public void NonControlType()
    {
        Host.Start();
        Host.Run("ac = load mscorlib.dll,System.Windows.Forms.dll");
        Host.Run("wc = control ac System.Text.StringBuilder 'abc'");
        Assert.Null(Inner("wc"));
        Assert.Equal("abc", Module1.GetSavedObject(Host.Handle("inner")).ToString());
        Assert.Equal(0, Module1.WinFormsGetControlHandle(Module1.GetSavedObject(Host.Handle("inner"))));
    }
}
