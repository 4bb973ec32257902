/*
 * Checks name completion by running commands and reading each result back as a string array. Names
 * calls Host.Start and loads three framework assemblies into cAc before every line, so each test
 * begins the same way.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

public unsafe class CompletionTests
{
    static string[] Names(string line)
    {
        Host.Start();
        Host.Run("cAc = load mscorlib.dll,System.dll,System.Xml.dll");
        return (string[])Module1.PockToType(null, Host.Run(line), -1, typeof(string[]));
    }

    [Fact]
    public void CompleteDottedNames()
    {
        Assert.Equal(new[] { "Write", "WriteLine" }, Names("sense cAc System.Console.Wr"));
        // A namespace list after the prefix lets the short Console.Wr resolve through System.
        Assert.Equal(new[] { "Write", "WriteLine" }, Names("sense cAc Console.Wr System.Text,System"));
        Assert.Equal(new[] { "Length" }, Names("sense cAc System.String.Empty.Len"));
        Assert.Equal(new[] { "XmlDocument", "XmlDocumentFragment", "XmlDocumentType" }, Names("sense cAc System.Xml.XmlDoc"));
        // Types outside the core library, and unknown members, after a type
        Assert.Equal(new[] { "Escape" }, Names("sense cAc System.Text.RegularExpressions.Regex.Esc"));
        Assert.Empty(Names("sense cAc System.String.Nope.Le"));
        Assert.Empty(Names("sense cAc Zzz"));
        // No namespace list: the text is searched on its own
        LOCALP* lp = Host.Slot(null);
        // The expected 2 matches the two names the first assertion finds for the same text.
        fixed (char* cp = "System.Console.Wr")
            Assert.Equal(2, Module1._SenseSearch(Host.sd, Host.Handle("cAc"), lp, null, cp));
    }

    [Fact]
    public void FallbackMergesAndSortsTheCaches()
    {
        string[] r = Names("sense cAc System.Co");
        // Comparing the result with its own culture-ordered distinct copy proves it is sorted and
        // free of duplicates; namespaces and a type appear together.
        Assert.Equal(r.OrderBy(s => s, StringComparer.CurrentCulture).Distinct(), r);
        Assert.Contains("CodeDom", r);
        Assert.Contains("Collections", r);
        Assert.Contains("Console", r);
    }

    [Fact]
    public void SuppressedNames()
    {
        Assert.Empty(Names("sense cAc System.Collections.Generic.List"));
        Assert.Empty(Names("sense cAc System.Environment+"));
        Host.names["cSb"] = (IntPtr)Host.Ref(Module1.SaveObject(new StringBuilder()));
        // Accessor and operator names are not offered, while Len still finds the Length property.
        Assert.Empty(Names("members cSb null 12 get_"));
        Assert.Empty(Names("members cSb null 12 op_"));
        Assert.Equal(new[] { "Length" }, Names("members cSb null 12 Len"));
    }

    [Fact]
    public void MembersByKind()
    {
        Host.Start();
        Host.names["cSbT"] = (IntPtr)Host.Ref(Module1.SaveObject(typeof(StringBuilder)));
        Assert.Empty(Names("members null cSbT 8 App"));
        // Only the kind argument differs: 8 lists nothing for App, this kind lists AppendLine, and
        // the next lists nothing for App yet follows Length. to ToString.
        Assert.Contains("AppendLine", Names("members null cSbT -2147483640 App"));
        Assert.Empty(Names("members null cSbT -2147483644 App"));
        Assert.Equal(new[] { "ToString" }, Names("members null cSbT -2147483644 Length.ToStr"));
    }
}
