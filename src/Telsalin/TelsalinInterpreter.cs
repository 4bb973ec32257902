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

    public bool IsLoaded()
    {
      throw new NotImplementedException();
    }

    public unsafe void ReceiveOutput(int* ch, int count)
    {
      throw new NotImplementedException();
    }

    internal void InternalAddInstance()
    {
      throw new NotImplementedException();
    }
  }
}
