/*
 * Part of Localp: the slot it owns and the paths into nested interpreter arrays. A path
 * lists indices into the ravels of nested arrays, outermost first; its last index may instead
 * pick an element of a simple array. An array put at a path replaces the one in that slot; a
 * scalar put at an element is stored in the simple array there, which is widened, or made
 * nested, when its type cannot hold the value.
 */
using System;
using System.Runtime.InteropServices;

namespace Telsalin
{
  public partial class Localp
  {
    /// <summary>The two slots that Regp makes; lp is the first unless argslot gives it another.</summary>
    private unsafe LOCALP* own;

    /// <summary>
    /// Makes the slot this Localp owns, holding no array yet, and after it a slot for a copy of
    /// an element read through get_pp; the finalizer frees both.
    /// </summary>
    private unsafe void Regp()
    {
      own = lp = (LOCALP*)Marshal.AllocHGlobal(2 * sizeof(LOCALP));
      lp[0].p = lp[1].p = null;
    }

    unsafe ~Localp()
    {
      Module1.FreeLocalp(own);
    }

    /// <summary>Makes this Localp work on the slot given, an argument's own, so that an array it installs stays there.</summary>
    internal unsafe LOCALP* argslot { set { lp = value; } }

    /// <summary>
    /// The slot of the array at the path; for an element of a simple array, a slot holding a
    /// scalar copy of it. A path past an end or through no array throws AccessException.
    /// </summary>
    internal unsafe Pocket** get_pp(UInt64[] path)
    {
      Pocket** pp = walk(path, out long el);
      if (el < 0)
        return pp;
      own[1].p = Pocket.Make((*pp)->eltype);
      put(own[1].p, 0, *pp, el);
      return &own[1].p;
    }

    /// <summary>The slot of the array at the path, which must not be an element of a simple array.</summary>
    private unsafe Pocket** slot(UInt64[] path)
    {
      Pocket** pp = walk(path, out long el);
      if (el >= 0 || *pp == null)
        throw new AccessException();
      return pp;
    }

    /// <summary>Follows the path to a slot; el is -1, or the element its last index picks in the simple array there.</summary>
    private unsafe Pocket** walk(UInt64[] path, out long el)
    {
      Pocket** pp = (Pocket**)lp;
      el = -1;
      foreach (UInt64 i in path)
      {
        Pocket* p = *pp;
        if (p == null || el >= 0 || i >= (UInt64)p->count)
          throw new AccessException();
        if (p->eltype == ELTYPES.APLPNTR)
          pp = (Pocket**)Pocket.Data(p) + i;
        else
          el = (long)i;
      }
      return pp;
    }

    /// <summary>Puts the array at the path; returns the address of its data (of the element, when stored into a simple array).</summary>
    internal unsafe IntPtr install(Pocket* p, UInt64[] path)
    {
      Pocket** pp = walk(path, out long el);
      if (el < 0)
      {
        *pp = p;
        return (IntPtr)Pocket.Data(p);
      }
      Pocket* a = *pp;
      bool num = a->eltype <= ELTYPES.APLDOUB && p->eltype <= ELTYPES.APLDOUB;
      bool chr = Module1.IsChar(a->eltype) && Module1.IsChar(p->eltype);
      if (p->rank != 0 || (p->eltype != a->eltype && !num && !chr))
        *pp = a = retype(a, ELTYPES.APLPNTR);
      else if (p->eltype > a->eltype)
        *pp = a = retype(a, p->eltype);
      if (a->eltype == ELTYPES.APLPNTR)
      {
        ((Pocket**)Pocket.Data(a))[el] = p;
        return (IntPtr)Pocket.Data(p);
      }
      put(a, el, p, 0);
      return (IntPtr)(Pocket.Data(a) + el * Pocket.ElementSize(a->eltype));
    }

    /// <summary>A copy of the simple array with elements of type t, or nested when t is APLPNTR.</summary>
    private static unsafe Pocket* retype(Pocket* a, ELTYPES t)
    {
      Pocket* r = Pocket.Make(t, Pocket.Shape(a));
      for (long i = 0; i < a->count; i++)
        put(r, i, a, i);
      return r;
    }

    /// <summary>Stores element j of the simple array b as element i of a, whose type holds it.</summary>
    private static unsafe void put(Pocket* a, long i, Pocket* b, long j)
    {
      int size = Pocket.ElementSize(b->eltype);
      byte* from = Pocket.Data(b) + j * size, to = Pocket.Data(a) + i * Pocket.ElementSize(a->eltype);
      if (a->eltype == ELTYPES.APLPNTR)
      {
        Pocket* s = Pocket.Make(b->eltype);
        Buffer.MemoryCopy(from, Pocket.Data(s), size, size);
        *(Pocket**)to = s;
      }
      else if (a->eltype == b->eltype)
        Buffer.MemoryCopy(from, to, size, size);
      else if (a->eltype == ELTYPES.APLDOUB)
        *(double*)to = (double)Module1.PockToType(null, b, (int)j, typeof(double));
      else if (Module1.IsChar(a->eltype))
        setchar(a, i, size == 1 ? *from : size == 2 ? *(char*)from : *(int*)from);
      else
      {
        int v = (int)Module1.PockToType(null, b, (int)j, typeof(int));
        if (a->eltype == ELTYPES.APLSINT) *(sbyte*)to = (sbyte)v;
        else if (a->eltype == ELTYPES.APLINTG) *(short*)to = (short)v;
        else *(int*)to = v;
      }
    }

    private static unsafe void setchar(Pocket* a, long i, int c)
    {
      if (a->eltype == ELTYPES.APLWCHAR8) Pocket.Data(a)[i] = (byte)c;
      else if (a->eltype == ELTYPES.APLWCHAR16) ((char*)Pocket.Data(a))[i] = (char)c;
      else ((int*)Pocket.Data(a))[i] = c;
    }

    public int[] shape(int[] path)
    {
      return Array.ConvertAll(shape(new_shape(path)), n => (int)n);
    }

    public unsafe UInt64[] shape(UInt64[] path)
    {
      Pocket* p = *get_pp(path);
      if (p == null)
        throw new AccessException();
      return Array.ConvertAll(Pocket.Shape(p), n => (UInt64)n);
    }

    /// <summary>Stores a numeric array at the path in the smallest element type that holds its values.</summary>
    public unsafe void squeeze(UInt64[] path)
    {
      Pocket** pp = slot(path);
      Pocket* a = *pp;
      if (a->eltype > ELTYPES.APLDOUB)
        return;
      var ds = new double[a->count];
      for (int i = 0; i < ds.Length; i++)
        ds[i] = (double)Module1.PockToType(sdyalog, a, i, typeof(double));
      *pp = Pocket.Numbers(ds, Pocket.Shape(a));
    }

    /// <summary>The address of the first element of the array at the path.</summary>
    public unsafe IntPtr data(UInt64[] path)
    {
      return (IntPtr)Pocket.Data(*slot(path));
    }

    /// <summary>Puts a new array of the type and shape at the path, its elements zero; returns the address of its data.</summary>
    public unsafe IntPtr mkarray(ELTYPES eltype, UInt64[] shape, UInt64[] path)
    {
      return install(Pocket.Make(eltype, extents(shape)), path);
    }

    /// <summary>The shape's lengths; one that is negative as a long (a negative int length) throws ShapeException.</summary>
    private static long[] extents(UInt64[] shape)
    {
      return Array.ConvertAll(shape, n => (long)n < 0 ? throw new ShapeException() : (long)n);
    }

    /// <summary>Gives the array at the path a new shape, keeping its elements in order; new elements are zero (blank).</summary>
    public unsafe void resizearray(UInt64[] shape, UInt64[] path)
    {
      Pocket** pp = slot(path);
      Pocket* r = Pocket.Make((*pp)->eltype, extents(shape));
      long bytes = Math.Min((*pp)->count, r->count) * Pocket.ElementSize(r->eltype);
      Buffer.MemoryCopy(Pocket.Data(*pp), Pocket.Data(r), bytes, bytes);
      for (long i = (*pp)->count; i < r->count && Module1.IsChar(r->eltype); i++)
        setchar(r, i, ' ');
      *pp = r;
    }

    /// <summary>The element at the path (or the one-element array there) as type t; a value of another kind throws.</summary>
    private unsafe object element(UInt64[] path, Type t)
    {
      Pocket* p = *get_pp(path);
      if (p == null)
        throw new AccessException();
      return Module1.PockToType(sdyalog, p, -1, t);
    }

    public double pocktodouble(UInt64[] path)
    {
      return (double)element(path, typeof(double));
    }

    public int pocktoint32(UInt64[] path)
    {
      return (int)element(path, typeof(int));
    }

    public unsafe IntPtr doubletopock(double d, UInt64[] path)
    {
      return install(Module1.ObjectToPock(sdyalog, d), path);
    }

    public unsafe IntPtr int32topock(int i, UInt64[] path)
    {
      return install(Module1.ObjectToPock(sdyalog, i), path);
    }

    /// <summary>
    /// Puts into to the prototype of the array at the path: its first item with numbers as 0 and
    /// characters as blanks. False when there is no array, or no first item of a nested one.
    /// </summary>
    public unsafe bool prototype(Localp to, UInt64[] path)
    {
      Pocket* a = *get_pp(path);
      if (a != null && a->eltype != ELTYPES.APLPNTR)
        a = Pocket.Make(a->eltype);
      else if (a != null && a->count > 0)
        a = *(Pocket**)Pocket.Data(a);
      else
        return false;
      Pocket* r = blank(a);
      if (r != null)
        to.install(r, null_index());
      return r != null;
    }

    /// <summary>An array of a's shape with numbers as 0, characters as blanks and nested items alike.</summary>
    private static unsafe Pocket* blank(Pocket* a)
    {
      if (a == null)
        return null;
      Pocket* r = Pocket.Make(a->eltype <= ELTYPES.APLDOUB ? ELTYPES.APLBOOL : a->eltype, Pocket.Shape(a));
      for (long i = 0; i < a->count; i++)
        if (Module1.IsChar(a->eltype))
          setchar(r, i, ' ');
        else if (a->eltype == ELTYPES.APLPNTR)
          ((Pocket**)Pocket.Data(r))[i] = blank(((Pocket**)Pocket.Data(a))[i]);
      return r;
    }
  }
}
