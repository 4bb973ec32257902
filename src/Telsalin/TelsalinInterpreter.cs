/*
 * An interpreter engine loaded for an exported assembly: its interface block, whether it is
 * still loaded, the output it sends, and the instances made through it.
 */
using System;

namespace Telsalin
{
  public class TelsalinInterpreter
  {
    internal unsafe sTelsalinInterfaces* sdyalog;
    private int instances;

    public unsafe bool IsLoaded()
    {
      return sdyalog != null;
    }

    /// <summary>Writes count characters (as UTF-32 code points) to the console.</summary>
    public unsafe void ReceiveOutput(int* ch, int count)
    {
      for (int i = 0; i < count; i++)
        Console.Write(char.ConvertFromUtf32(ch[i]));
    }

    internal void InternalAddInstance()
    {
      System.Threading.Interlocked.Increment(ref instances);
    }
  }
}
