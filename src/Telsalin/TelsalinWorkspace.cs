/*
 * Holds the interpreter interface pointer and gives it to Localp's provider constructor through
 * get_sdyalog; the IntPtr constructor reinterprets a raw address as that pointer.
 */
using System;
using Telsalin.Interop;

namespace Telsalin
{
  public class TelsalinWorkspace : ISTelsalinProvider
  {
    private unsafe sTelsalinInterfaces* sdyalog;

    internal unsafe TelsalinWorkspace(IntPtr _idyalog)
    {
      sdyalog = (sTelsalinInterfaces *)_idyalog;
      GC.KeepAlive(this);
    }
    internal unsafe TelsalinWorkspace(sTelsalinInterfaces* _sdyalog)
    {
      sdyalog = _sdyalog;
    }

    public unsafe virtual sTelsalinInterfaces* get_sdyalog()
    {
      return sdyalog;
    }
  }
}
