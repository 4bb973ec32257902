/*
 * The attributes an exported assembly carries: its workspace, its settings, and the initial
 * values of its fields. The exporter writes them and ToDyalog reads them back.
 */
global using DyalogIsolationAttribute = TelsalinIsolationAttribute;
global using DyalogCommandLineAttribute = TelsalinCommandLineAttribute;
global using DyalogSourceFileAttribute = TelsalinSourceFileAttribute;
using System;

/// <summary>The workspace image, saved in the assembly.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public class BinaryAttribute : Attribute
{
    public byte[] _ws;
    public BinaryAttribute(byte[] ws) { _ws = ws; }
}

/// <summary>The serialized initial value of an exported field.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class InitialFieldValue : Attribute
{
    public byte[] _bytes;
    public InitialFieldValue(byte[] bytes) { _bytes = bytes; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class TelsalinIsolationAttribute : Attribute
{
    public ISOLATION isolation;
    public TelsalinIsolationAttribute(int isolation) { this.isolation = (ISOLATION)isolation; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class TelsalinCommandLineAttribute : Attribute
{
    public string cmdLine;
    public TelsalinCommandLineAttribute(string cmdLine) { this.cmdLine = cmdLine; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class TelsalinDebugAttribute : Attribute
{
    public int debug;
    public TelsalinDebugAttribute(int debug) { this.debug = debug; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class TelsalinSourceFileAttribute : Attribute
{
    public string file;
    public TelsalinSourceFileAttribute(string file) { this.file = file; }
}
