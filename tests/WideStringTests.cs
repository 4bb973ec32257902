/*
 * Tests of wide-character C-runtime-style helpers in Module1. They cover integer and double
 * parsing with end pointers, number-to-text, in-place tokenizing, and bounded copy, concatenate,
 * search and compare. They also cover printf qualifier classification, reading Unicode files by
 * byte-order mark, shadow-copy deletion, and Win32-style file error codes and messages. B returns
 * the string's characters followed by room+1 zeros: B("ab", 3) has length 6. Tol pins such a
 * buffer and returns the parsed value along with the end offset.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public unsafe class WideStringTests
{
    static char[] B(string s, int room = 0) => (s + new string('\0', room + 1)).ToCharArray();
    static string S(char* p) => p == null ? null : new string(p);

    static int Tol(string s, int b, out int end, bool unsigned = false)
    {
        fixed (char* p = B(s))
        {
            char* e;
            // gstrtoul's result is cast to int, so an all-ones result reads as -1.
            int v = unsigned ? (int)Module1.gstrtoul(p, &e, b) : Module1.gstrtol(p, &e, b);
            end = (int)(e - p);
            return v;
        }
    }

    [Fact]
    public void IntegerParsing()
    {
        int end;
        // Leading spaces and a sign are skipped, and parsing stops before 'a' at offset 5.
        // Overflow clamps to int.MaxValue but still consumes all 11 digits. Base 0 takes 0x as hex
        // and stops at g; a leading 0 means octal, so "017" gives 15 and parsing stops at 8. A
        // bare " 0x" in base 16 gives 0 and end offset 0.
        foreach (var c in new[] { ("  -12abc", 10, -12, 5), ("99999999999", 10, int.MaxValue, 11), ("-2147483648", 10, int.MinValue, 11),
                                  ("0x1Fg", 0, 31, 4), ("0178", 0, 15, 3), ("178", 8, 15, 2), ("0xff", 16, 255, 4), (" 0x", 16, 0, 0) })
            Assert.Equal((c.Item3, c.Item4), (Tol(c.Item1, c.Item2, out end), end));
        // 4294967296 overflows to all bits set, and "-1" also comes back as all bits set; both
        // read as -1.
        Assert.Equal((-1, -1), (Tol("4294967296", 10, out end, true), Tol("-1", 10, out end, true)));
        fixed (char* p = B("42x")) Assert.Equal(42, Module1.gatoi(p));
    }

    [Fact]
    public void DoubleParsing()
    {
        // An exponent with no digits is left unconsumed, as is a second dot. Infinity may be
        // spelled out or abbreviated. 1e999 overflows to infinity and still consumes all five
        // characters. Text with no number gives 0 with end offset 0. A null end pointer is
        // accepted.
        foreach (var c in new[] { (" -1.5e3x", -1500.0, 7), ("1e+", 1.0, 1), (".5.", 0.5, 2), ("-Infinity!", double.NegativeInfinity, 9),
                                  ("infx", double.PositiveInfinity, 3), ("1e999", double.PositiveInfinity, 5), ("z", 0.0, 0) })
            fixed (char* p = B(c.Item1))
            {
                char* e;
                Assert.Equal(c.Item2, Module1.gstrtod(p, &e));
                Assert.Equal(c.Item3, (int)(e - p));
            }
        fixed (char* p = B("nan")) Assert.True(double.IsNaN(Module1.gstrtod(p, null)));
    }

    [Fact]
    public void NumbersToText()
    {
        fixed (char* p = new char[40])
            Assert.Equal(("ff", "-2147483648", "ffffffff"), (S(Module1.gitoa(255, p, 16)), S(Module1.gitoa(int.MinValue, p, 10)), S(Module1.gltoa(-1, p, 16))));
    }

    [Fact]
    public void TokensInPlace()
    {
        char[] text = B(",,ab,,c;d;");
        var got = new System.Collections.Generic.List<string>();
        fixed (char* p = text)
        fixed (char* d = B(",;"))
        {
            char* ctx;
            // The first call passes the string and later calls pass null with ctx. Runs of
            // delimiters are skipped and no empty tokens come back.
            for (char* t = Module1.gstrtok(p, d, &ctx); t != null; t = Module1.gstrtok(null, d, &ctx))
                got.Add(S(t));
        }
        Assert.Equal(new[] { "ab", "c", "d" }, got);
        // Only the delimiter right after each token is overwritten with a zero. Leading commas and
        // the second comma of ",," stay in place.
        Assert.Equal(B(",,ab\0,c\0d\0"), text);
    }

    [Fact]
    public void CopySearchCompare()
    {
        char[] dst = B("xxxxxx", 3);
        fixed (char* d = dst)
        fixed (char* s = B("abc"))
        {
            // With n=2 the copy adds no terminator. With n=5 it copies "abc" and pads with zeros
            // up to five characters, leaving the sixth x.
            Module1.gstrncpy(d, s, 2);
            Assert.Equal(B("abxxxx", 3), dst);
            Module1.gstrncpy(d, s, 5);
            Assert.Equal(B("abc\0\0x", 3), dst);
            // Each call appends at most n characters after the current terminator: abc+ab, then
            // all of abc, then a terminator.
            Module1.gstrncat(d, s, 2);
            Module1.gstrncat(d, s, 9);
            Assert.Equal(B("abcababc", 1), dst);
        }
        fixed (char* s = B("Key=Value=x"))
        fixed (char* set = B("=ye"))
        {
            Assert.Equal(3, (int)(Module1.gstrchr(s, '=') - s));
            Assert.Equal(9, (int)(Module1.gstrrchr(s, '=') - s));
            // Searching for zero finds the terminator itself at offset 11.
            Assert.Equal(11, (int)(Module1.gstrchr(s, '\0') - s));
            // gstrcspn stops at 'e' (index 1), the first character in "=ye". gstrspn counts K, e,
            // y, all of which are in "Kye".
            Assert.Equal(1UL, Module1.gstrcspn(s, set));
            fixed (char* k = B("Kye")) Assert.Equal(3UL, Module1.gstrspn(s, k));
            Assert.Equal(1, (int)(Module1.gstrpbrk(s, set) - s));
            fixed (char* v = B("Val")) Assert.Equal(4, (int)(Module1.gstrstr(s, v) - s));
            fixed (char* k = B("kEY=vb"))
            {
                // The case-insensitive compare matches over five characters and differs at 'a'
                // versus 'b'. The case-sensitive compare already differs at 'K' versus 'k'.
                Assert.Equal(0, Module1.gstrnicmp(s, k, 5));
                Assert.True(Module1.gstrnicmp(s, k, 6) < 0);
                Assert.True(Module1.gstrncmp(s, k, 1) < 0);
            }
        }
        Assert.Equal(1, Module1.gisalpha('é'));
        // Both results match the low 16 bits of the code: 0x0031 is '1', which is not a letter,
        // and 0x0071 is 'q', which uppercases to 'Q'.
        Assert.Equal(0, Module1.gisalpha(0x10031));
        Assert.Equal('Q', Module1.gtoupper(0x10071));
    }

    [Fact]
    public void FormatQualifier()
    {
        var n = QUALIFIER.QualNone; var l = QUALIFIER.QualLength; var c = QUALIFIER.QualConversion;
        // '%', lowercase 'd' and 'X' count as conversions and 'l' and 'L' as length qualifiers.
        // Width, precision, '*', '-' and uppercase 'D' count as neither.
        Assert.Equal(new[] { c, n, n, l, c, n, l, c, n, n }, Array.ConvertAll("%5.ldDLX*-".ToCharArray(), Module1.GetFormatQualifier));
    }

    [Fact]
    public void UnicodeFilesAndBuffers()
    {
        string f = Path.GetTempFileName();
        File.WriteAllBytes(f, new byte[] { 0xEF, 0xBB, 0xBF, 0x61, 0xE2, 0x82, 0xAC });
        // A UTF-8 byte-order mark is stripped and the euro sign's three bytes decode to one
        // character. A UTF-16LE mark works the same way, and a file with no mark gives null.
        Assert.Equal("a€", new string(Module1.__ReadUnicodeFile(f, -1)));
        File.WriteAllBytes(f, new byte[] { 0xFF, 0xFE, 0x61, 0, 0xAC, 0x20, 0x62, 0 });
        Assert.Equal("a€", new string(Module1.__ReadUnicodeFile(f, 4)));
        File.WriteAllBytes(f, new byte[] { 0x61, 0x62, 0x63 });
        Assert.Null(Module1.__ReadUnicodeFile(f, -1));
        File.Delete(f);
        // Only the first three bytes are decoded, so the trailing 'A' is excluded.
        fixed (byte* b = new byte[] { 0xE2, 0x82, 0xAC, 0x41 }) Assert.Equal("€", Module1.PtrToStringUTF8(b, 3));
        char[] buf = new char[6];
        fixed (char* p = buf)
        {
            Module1.StringToBuf("hello", p);
            Assert.Equal("hello", S(p));
            // With a limit of 4, three characters and a terminator are written and 3 is returned.
            // The tail of "hello" beyond that stays in the buffer.
            Assert.Equal(3, Module1._wcsistrtowcs("abcdef", p, 4));
            Assert.Equal(B("abc\0o"), buf);
        }
    }

    [Fact]
    public void ShadowCopiesAndFileErrors()
    {
        string dir = Path.Combine(Path.GetTempPath(), "shadow" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (string n in new[] { "1_ad_Foo.dll", "x_ad_2Foo.dll", "Foo.dll", "1_ad_Bar.dll" })
            File.WriteAllText(Path.Combine(dir, n), n);
        // Both shadow-style names containing _ad_ and ending in Foo.dll are removed. Foo.dll
        // itself and the Bar copy stay.
        Module1.DeleteShadowCopies(dir, "Foo.dll");
        Assert.Equal(new[] { "1_ad_Bar.dll", "Foo.dll" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(x => x));
        string a = Path.Combine(dir, "Foo.dll"), b = Path.Combine(dir, "1_ad_Bar.dll"), err = null;
        fixed (char* pa = a) fixed (char* pb = b) fixed (char* pm = dir + "/missing")
        {
            // A nonzero third argument refuses to overwrite an existing target (error 80); zero
            // overwrites it.
            Assert.Equal(0, Module1.CopyFile(pa, pb, 1));
            Assert.Equal(80u, Module1.GetLastError());
            Assert.Equal(1, Module1.CopyFile(pa, pb, 0));
            Assert.Equal("Foo.dll", File.ReadAllText(b));
            // A missing source fails with error 2, and the formatted message quotes the path and
            // the code.
            Assert.Equal(0, Module1.CopyFile(pm, pb, 0));
            Module1.FormatLastError("CopyFile", Module1.Q(dir + "/missing"), ref err);
            Assert.Equal("CopyFile(\"" + dir + "/missing\") failed. GetLastError()=2", err);
            fixed (char* px = dir + "/no/x")
                Assert.Equal((0, 2u, 0, 3u), (Module1.DeleteFile(pm), Module1.GetLastError(), Module1.DeleteFile(px), Module1.GetLastError()));
            char[] msg = new char[64];
            fixed (char* m = msg)
                Assert.Equal(18u, Module1.FormatMessage(0x1000 | 0x200, null, 80, 0, m, 64, null));
            Assert.Equal("The file exists.\r\n", new string(msg, 0, 18));
        }
        Directory.Delete(dir, true);
        string here = Module1.BridgeDir();
        Assert.True(File.Exists(Path.Combine(here, "Telsalin.dll")), here);
        // The bridge directory holds Telsalin.dll, and normalizing the assembly's own path yields
        // that same directory.
        Assert.Equal(here, Module1.NormalizeDir(typeof(Module1).Assembly.Location));
    }
}
