// UseExport: a .NET program using Calc.dll, a class exported from calc.tws through the stand-in.
// In this folder (with MONO_IOMAP=all), after building stubs/Host:
//   mono ../../stubs/Host/bin/Debug/net48/TelsalinHost.exe < export.txt     writes Calc.dll
//   dotnet build
//   TELSALIN_ENGINE=$PWD/../../stubs/Host/bin/Debug/net48/TelsalinHost.exe mono bin/Debug/net48/UseExport.exe
// The engine is named by TELSALIN_ENGINE or the appSettings key TelsalinEngine; without either,
// the first use of Calc fails: a TypeInitializationException around the "Could not load" message.
using System;
using Telsalin;

class Program
{
    static void Counts() => Console.WriteLine($"CreateCount {Diagnostics.CreateCount}, DisposeCount {Diagnostics.DisposeCount}");

    static void Main()
    {
        try
        {
            Console.WriteLine($"before any Calc: Calc.Longer(\"a\", \"bc\") = {Calc.Longer("a", "bc")}");
            Counts();
            using (var a = new Calc())
            using (var b = new Calc())
            {
                Counts();
                Console.WriteLine($"a.Add(2, 3) = {a.Add(2, 3)}; b.Add(1.5, 2.25) = {b.Add(1.5, 2.25)}; a.Scale(4, 2.5) = {a.Scale(4, 2.5)}");
                Console.WriteLine($"Calc.Longer(\"abc\", \"de\") = {Calc.Longer("abc", "de")}");
                Console.WriteLine($"a.Total = {a.Total}; a.Size = {a.Size}");
                a.Size = 7;
                Console.WriteLine($"after a.Size = 7: a.Size = {a.Size}, b.Size = {b.Size}");
            }
            Counts();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }
    }
}
