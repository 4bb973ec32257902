/*
 * Localp's native half: the slot it owns and the paths into nested interpreter arrays.
 */
using System;

namespace Telsalin
{
  public partial class Localp
  {
    private unsafe void Regp() { throw new NotImplementedException(); }
    internal unsafe Pocket** get_pp(UInt64[] path) { throw new NotImplementedException(); }
    internal unsafe IntPtr install(Pocket* p, UInt64[] path) { throw new NotImplementedException(); }
    public int[] shape(int[] path) { throw new NotImplementedException(); }
    public UInt64[] shape(UInt64[] path) { throw new NotImplementedException(); }
    public void squeeze(UInt64[] path) { throw new NotImplementedException(); }
    public IntPtr data(UInt64[] path) { throw new NotImplementedException(); }
    public IntPtr mkarray(ELTYPES eltype, UInt64[] shape, UInt64[] path) { throw new NotImplementedException(); }
    public void resizearray(UInt64[] shape, UInt64[] path) { throw new NotImplementedException(); }
    public double pocktodouble(UInt64[] path) { throw new NotImplementedException(); }
    public int pocktoint32(UInt64[] path) { throw new NotImplementedException(); }
    public IntPtr doubletopock(double d, UInt64[] path) { throw new NotImplementedException(); }
    public IntPtr int32topock(int i, UInt64[] path) { throw new NotImplementedException(); }
    public bool prototype(Localp to, UInt64[] path) { throw new NotImplementedException(); }
  }
}
