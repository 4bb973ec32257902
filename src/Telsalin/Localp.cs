/*
 * Gives .NET callers typed access to the elements of an interpreter array held behind a LOCALP
 * pointer. Almost every public overload turns its index or shape argument into a UInt64[] path,
 * whether that argument is an int, a UInt64, an int[] or left out. It then forwards to the
 * UInt64[] overload of the same name, so the negative check in new_shape(int[]) covers every int[]
 * entry point. Reads fetch the Pocket** slot for the path through get_pp and pass the pocket to
 * Module1 conversion routines. Writes build a new pocket through Module1 and hand it to install at
 * the same path. Both constructors set the interface pointer sdyalog first and then call Regp.
 */
using System;
using System.Runtime.InteropServices;
using Telsalin.Interop;

namespace Telsalin
{
  public partial class Localp
  {
    /// <summary>
    /// Raw pointer to the LOCALP this wrapper works on; its first eight bytes are the slot that the
    /// p property and get_pp() both expose.
    /// </summary>
    private unsafe LOCALP* lp;
    /// <summary>
    /// Passed to Module1.PockToType, ObjectToPock and StringToPock; the copy constructor shares
    /// this pointer with the source object, and the provider constructor takes it from get_sdyalog.
    /// </summary>
    private unsafe sTelsalinInterfaces* sdyalog;                             // Interface pointer
    // some global variables that we can reuse
    private static int[] _null_i_index;
    /// <summary>
    /// Empty path lists, created on first use by null_i_index and null_index. Every overload
    /// without an index passes the empty path, so one shared instance serves all of them.
    /// </summary>
    private static UInt64[] _null_index;

    /// <summary>
    /// Thrown by new_shape(int[]) when an entry is negative, before any unmanaged call for that
    /// request is made.
    /// </summary>
    [Serializable]
    private class ShapeException : Exception
      {
        public ShapeException() : base("Invalid shape for APL array") { }
      }
    /// <summary>
    /// Private nested type with a fixed message; code outside Localp can only catch it as
    /// Exception.
    /// </summary>
    [Serializable]
    private class AccessException : Exception
    {
      public AccessException() : base("Invalid access to nested array") { }
    }

    /// <summary>
    /// Creates the empty array on the first call and returns the same instance afterwards.
    /// Concurrent first calls may each allocate one, but every result is an empty array, so callers
    /// see the same behaviour.
    /// </summary>
    private static int[] null_i_index()
    {
      if (null == _null_i_index) { _null_i_index = new int[0]; }
      return _null_i_index;
    }
    /// <summary>
    /// UInt64 counterpart of null_i_index, used as the default path by the overloads that take no
    /// index.
    /// </summary>
    private static UInt64[] null_index()
    {
      if (null == _null_index) { _null_index = new UInt64[0]; }
      return _null_index;
    }

    /// <summary>
    /// Index paths and shapes use the same UInt64[] form, so the int forms of new_index simply
    /// reuse new_shape.
    /// </summary>
    private static UInt64[] new_index(int[] i)
    {
      return (new_shape(i));
    }
    private static UInt64[] new_index(UInt64 i)
    {
      UInt64[] val = new UInt64[1];
      val[0] = i;
      return (val);
    }
    private static UInt64[] new_index(int i)
    {
      return (new_shape(i));
    }

    /// <summary>
    /// Copies each entry into a UInt64 list of the same length and throws ShapeException at the
    /// first negative entry. For example {2, -1} throws when j is 1, {3, 4} gives {3, 4}, and {}
    /// gives an empty list. A null array fails at i.Length with NullReferenceException.
    /// </summary>
    private static UInt64[] new_shape(int[] i)
    {
      int j;
      int li = i.Length;
      UInt64[] val = new UInt64[li];

      for (j=0; j < li; j++)
      {
        int inter;
        inter = i[j];
        if (inter < 0)
        {
          throw new ShapeException();
        }
        else
        {
          val[j] = (UInt64) inter;
        }

      }
      return (val);
    }

    private static UInt64[] new_shape(UInt64 i)
    {
      UInt64[] val = new UInt64[1];
      val[0] = i;
      return (val);
    }
    /// <summary>
    /// Wraps one int as a one-element list; used both for single indices and for vector lengths and
    /// bounds.
    /// </summary>
    private static UInt64[] new_shape(int i)
    {
      UInt64[] val = new UInt64[1];
      val[0] = (UInt64) i;
      return (val);
    }

    /// <summary>
    /// Reads and writes the first 64 bits at lp as a pointer-sized value. This is the same slot
    /// that get_pp() with no arguments returns as a Pocket**, so setting p replaces the pocket
    /// pointer seen through that slot.
    /// </summary>
    internal unsafe IntPtr p
    {
      get
      {
        IntPtr val = (IntPtr)(*(long*)lp);
        // KeepAlive keeps this wrapper from becoming eligible for collection until the read
        // through lp has completed; the same call follows most unmanaged accesses in this class.
        GC.KeepAlive(this);
        return (val);
      }
      set
      {
        *(long*)lp = (long) value;
        GC.KeepAlive(this);
      }
    }
    /// <summary>
    /// Reinterprets lp itself as the address of the top-level pocket slot; this is the same memory
    /// that p reads and writes.
    /// </summary>
    internal unsafe Pocket** get_pp()
    {
      return (Pocket**) lp;
    }

    /// <summary>
    /// Wraps the single index into a one-element path for the array overload of get_pp.
    /// </summary>
    internal unsafe Pocket** get_pp(UInt64 index)
    {
      Pocket** val = get_pp(new_index(index));
      GC.KeepAlive(this);
      return val;
    }


    /// <summary>
    /// Installs p at the empty path and returns whatever the path-based install returns.
    /// </summary>
    internal unsafe IntPtr install(Pocket* p)
    {
      IntPtr val = install(p, null_index());
      GC.KeepAlive(this);
      return val;
    }

    internal unsafe IntPtr install(Pocket* p, UInt64 index)
    {
      IntPtr val = install(p,new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Takes only the interface pointer from t and does not copy lp. Regp then runs, just as it
    /// does in the provider constructor.
    /// </summary>
    public unsafe Localp(Localp t)
    {
      sdyalog = t.sdyalog;
      // now do the initialization
      Regp();
    }

    /// <summary>
    /// Obtains the interface pointer from the provider, for example a TelsalinWorkspace, and then
    /// runs Regp.
    /// </summary>
    internal unsafe Localp(ISTelsalinProvider ws)
    {
      sdyalog = ws.get_sdyalog();
      Regp();
    }

    /// <summary>
    /// int form of the shape at the empty path; the result comes from shape(int[]).
    /// </summary>
    public int[] shape()
    {
      int[] val = shape(null_i_index());
      GC.KeepAlive(this);
      return val;
    }
    /// <summary>
    /// Builds the one-element int path directly and forwards it to shape(int[]), so the result
    /// stays an int[] rather than a UInt64[].
    /// </summary>
    public int[] shape(int index)
    {
      int[] rshape = new int[1];
      rshape[0] = index;
      return shape(rshape);
    }
    public UInt64[] shape(UInt64 index)
    {
      UInt64[] val = shape(new_index(index));
      GC.KeepAlive(this);
      return val;
    }
    /// <summary>
    /// Same as shape() but returns the UInt64 shape, whose extents are not narrowed to int.
    /// </summary>
    public UInt64[] bshape()
    {
      UInt64[] val = shape(null_index());
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Reads the top-level slot. When get_pp returns a null slot pointer, 0 is passed to
    /// Module1.IsNullPocket in place of a pocket address, so a missing slot is tested as a zero
    /// pocket. U1 marshals the bool result as a single byte for unmanaged callers.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public unsafe bool isnull()
    {
      Pocket** pp;
      bool ret;

      UInt64[] shape = null_index();
      pp = get_pp(shape);

      if (pp != null)
      {
        ret = Module1.IsNullPocket((Int64)(*pp));
      }
      else
      {
        ret = Module1.IsNullPocket(0);
      }
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return ret ;
    }

    /// <summary>
    /// Same test as isnull(), done at the one-element path built from index.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public unsafe bool isnull(int index)
    {
      Pocket** pp;
      bool ret;

      UInt64[] shape = new_shape(index);
      pp = get_pp(shape);

      if (pp != null)
      {
        ret = Module1.IsNullPocket((Int64)(*pp));
      }
      else
      {
        ret = Module1.IsNullPocket(0);
      }
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return ret;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public unsafe bool isnull(UInt64 index)
    {
      Pocket** pp;
      bool ret;

      UInt64[] shape = new_index(index);
      pp = get_pp(shape);

      if (pp != null)
      {
        ret = Module1.IsNullPocket((Int64)(*pp));
      }
      else
      {
        ret = Module1.IsNullPocket(0);
      }
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// new_shape throws ShapeException for a negative entry before the slot is fetched.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public unsafe bool isnull(int[] index)
    {
      Pocket** pp;
      bool ret;

      UInt64[] shape = new_shape(index);
      pp = get_pp(shape);

      if (pp != null)
      {
        ret = Module1.IsNullPocket((Int64)(*pp));
      }
      else
      {
        ret = Module1.IsNullPocket(0);
      }
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// Base form: the path reaches get_pp unchanged, so an empty array tests the top-level slot
    /// exactly as isnull() does.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public unsafe bool isnull(UInt64[] index)
    {
      Pocket** pp;
      bool ret;

      pp = get_pp(index);

      if (pp != null)
      {
        ret = Module1.IsNullPocket((Int64)(*pp));
      }
      else
      {
        ret = Module1.IsNullPocket(0);
      }
      GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// Squeezes the top-level element; every squeeze overload ends in squeeze(UInt64[]).
    /// </summary>
    public void squeeze()
    {
      squeeze(null_index());
      GC.KeepAlive(this);
    }

    public void squeeze(int index)
    {
      UInt64[] i = new_shape(index);
      squeeze(i);
      GC.KeepAlive(this);
    }

    public void squeeze(UInt64 index)
    {
      squeeze(new_index(index));
      GC.KeepAlive(this);
    }

    public void squeeze(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      squeeze(localindex);
    }

    /// <summary>
    /// Returns the IntPtr that data(UInt64[]) produces for the empty path.
    /// </summary>
    public IntPtr data()
    {
      IntPtr val = data(null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr data(int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = data(localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr data(UInt64 index)
    {
      IntPtr val = data(new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr data(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val=data(localindex);
      GC.KeepAlive(this);
      return val;
    }
    /// <summary>
    /// Dereferences the slot from get_pp without a null test, so that slot must exist. The count
    /// from Module1.fast_bndcalc is cast to int, so only counts up to int.MaxValue come back
    /// unchanged.
    /// </summary>
    public unsafe int bound()
    {
      UInt64[] i = null_index();
      UInt64 val = Module1.fast_bndcalc((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return (int)val;
    }

    public unsafe int bound(int index)
    {
      UInt64[] i = new_shape(index);
      UInt64 val = Module1.fast_bndcalc((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return (int)val;
    }

    /// <summary>
    /// UInt64 overloads return the count from fast_bndcalc without narrowing it.
    /// </summary>
    public unsafe UInt64 bound(UInt64 index)
    {
      UInt64[] i = new_index(index);
      UInt64 val = Module1.fast_bndcalc((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return (val);
    }

    /// <summary>
    /// A negative entry in index throws ShapeException before any pointer is read.
    /// </summary>
    public unsafe int bound(int[] index)
    {
      UInt64[] i = new_shape(index);
      int val = (int) Module1.fast_bndcalc((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      return (val);
    }

    public unsafe UInt64 bound(UInt64[] index)
    {
      UInt64 val = Module1.fast_bndcalc((Int64)(*get_pp(index)));
      GC.KeepAlive(this);
      return (val);
    }

    /// <summary>
    /// Full-width UInt64 version of bound() for the top-level element.
    /// </summary>
    public unsafe UInt64 bbound()
    {
      UInt64[] i = null_index();
      UInt64 val = Module1.fast_bndcalc((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return (val);
    }

    /// <summary>
    /// A scalar bound becomes a one-element shape, so this makes a vector of that length at the
    /// empty path; for example, bound 5 gives shape {5}.
    /// </summary>
    public IntPtr mkarray(ELTYPES eltype, int bound)
    {
      IntPtr val = mkarray(eltype, new_shape(bound), null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, UInt64 bound)
    {
      UInt64[] i = new UInt64[1];
      i[0] = bound;

      IntPtr val = mkarray(eltype, i, null_index());
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Both the length and the single index go through new_shape; the index list is built first.
    /// </summary>
    public IntPtr mkarray(ELTYPES eltype, int bound, int index)
    {
      UInt64[] j = new_shape(index);

      IntPtr val = mkarray(eltype, new_shape(bound), j);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, UInt64 bound, UInt64 index)
    {
      UInt64[] i = new UInt64[1];
      i[0] = bound;
      IntPtr val = mkarray(eltype, i, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, int bound, int[] index)
    {
      UInt64[] i = new_shape(index);
      IntPtr val = mkarray(eltype, new_shape(bound), i);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, UInt64 bound, UInt64[] index)
    {
      UInt64[] i = new UInt64[1];
      i[0] = bound;
      IntPtr val = mkarray(eltype, i, index);
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// The int[] shape goes through the negative check in new_shape, so {3, -2} throws
    /// ShapeException before any array is made.
    /// </summary>
    public IntPtr mkarray(ELTYPES eltype, int[] shape)
    {
      UInt64[] localshape = new_shape(shape);
      IntPtr val = mkarray(eltype, localshape, null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, UInt64[] shape)
    {
      IntPtr val = mkarray(eltype, shape, null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, int[] shape, int index)
    {
      UInt64[] target = new_shape(shape);
      UInt64[] e = new_shape(index);
      IntPtr val =  mkarray(eltype, target, e);
      GC.KeepAlive(this);
      return val;
    }
    public IntPtr mkarray(ELTYPES eltype, UInt64[] shape, UInt64 index)
    {
      IntPtr val = mkarray(eltype, shape, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr mkarray(ELTYPES eltype, int[] shape, int[] index)
    {
      UInt64[] target = new_shape(shape);
      UInt64[] e = new_shape(index);
      IntPtr val = mkarray(eltype, target, e);
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Converts index before els; a negative entry in either one throws ShapeException, and
    /// resizearray is never reached.
    /// </summary>
    public void resizearray(int[] els, int[] index)
    {
      UInt64[] e = new_shape(index);
      UInt64[] target = new_shape(els);
      resizearray(target, e);
    }

    /// <summary>
    /// A vector length becomes a one-element target shape; resizevector(4) resizes the top-level
    /// element to shape {4}.
    /// </summary>
    public void resizevector(int els)
    {
      UInt64[] target = new_shape(els);
      resizearray(target, null_index());
      GC.KeepAlive(this);
    }

    public void resizevector(UInt64 els)
    {
      resizearray(new_index(els), null_index());
      GC.KeepAlive(this);
    }

    public void resizevector(int els, int index)
    {
      UInt64[] e = new_shape(index);
      UInt64[] target = new_shape(els);
      resizearray(target, e);
      GC.KeepAlive(this);
    }

    public void resizevector(UInt64 els, UInt64 index)
    {
      resizearray(new_index(els),new_index(index));
      GC.KeepAlive(this);
    }

    public void resizevector(int els, int[] index)
    {
      UInt64[] e = new_shape(index);
      UInt64[] target = new_shape(els);
      resizearray(target, e);
      GC.KeepAlive(this);
    }

    public void resizevector(UInt64 els, UInt64[] index)
    {
      resizearray(new_index(els), index);
      GC.KeepAlive(this);
    }
    /// <summary>
    /// Rows and cols are cast to UInt64 and end up as the two-element shape {rows, cols}.
    /// </summary>
    public void resizematrix(int rows, int cols)
    {
      resizematrix((UInt64) rows, (UInt64) cols, null_index());
      GC.KeepAlive(this);
    }

    public void resizematrix(UInt64 rows, UInt64 cols)
    {
      resizematrix(rows, cols, null_index());
      GC.KeepAlive(this);
    }

    public void resizematrix(int rows, int cols, int index)
    {
      UInt64[] e = new_shape(index);
      resizematrix((UInt64) rows, (UInt64) cols, e);
      GC.KeepAlive(this);
    }

    public void resizematrix(UInt64 rows, UInt64 cols, UInt64 index)
    {
      resizematrix(rows, cols, new_index(index));
      GC.KeepAlive(this);
    }

    public void resizematrix(int rows, int cols, int[] index)
    {
      UInt64[] e = new_shape(index);
      resizematrix((UInt64) rows, (UInt64) cols, e);
    }

    /// <summary>
    /// Every resizematrix overload ends here. The shape list is {rows, cols}, so 3 and 4 give {3,
    /// 4}, and resizearray applies it at index.
    /// </summary>
    public void resizematrix(UInt64 rows, UInt64 cols, UInt64[] index)
    {
      UInt64[] localshape = new UInt64[2];
      localshape[0]= rows;
      localshape[1]= cols;
      resizearray (localshape, index);
    }

    /// <summary>
    /// Passes the top-level pocket address to Module1.PockToString and returns its string; the slot
    /// is dereferenced without a null test.
    /// </summary>
    public unsafe String pocktostring()
    {
      UInt64[] i = null_index();
      String val = Module1.PockToString((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return(val);
    }

    public unsafe String pocktostring(int index)
    {
      UInt64[] i = new_shape(index);
      String val = Module1.PockToString((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return(val);
    }

    public unsafe String pocktostring(UInt64 index)
    {
      UInt64[] i = new_index(index);
      String val = Module1.PockToString((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return(val);
    }

    public unsafe String pocktostring(int[] index)
    {
      UInt64[] i = new_shape(index);
      String val = Module1.PockToString((Int64)(*get_pp(i)));
      GC.KeepAlive(this);
      GC.KeepAlive(this);
      return(val);
    }

    /// <summary>
    /// Base form: the path goes to get_pp unchanged.
    /// </summary>
    public unsafe String pocktostring(UInt64[] index)
    {
      String val = Module1.PockToString((Int64)(*get_pp(index)));
      GC.KeepAlive(this);
      return(val);
    }

    // C has internal type "loosening" this does not But we need to insert the Type testing
    // here. We can't rely on the users being careful enough.

    public double pocktodouble()
    {
      // Forwards with the empty path to pocktodouble(UInt64[]), which every other pocktodouble
      // overload also reaches.
      double val = pocktodouble(null_index());
      GC.KeepAlive(this);
      return(val);
    }

    public double pocktodouble(int index)
    {
      UInt64[] i = new_shape(index);
      double val = pocktodouble(i);
      GC.KeepAlive(this);
      return(val);
    }

    public double pocktodouble(UInt64 index)
    {
      double val = pocktodouble(new_index(index));
      GC.KeepAlive(this);
      return(val);
    }

    public double pocktodouble(int[] index)
    {
      UInt64[] i = new_shape(index);
      double val = pocktodouble(i);
      GC.KeepAlive(this);
      return(val);
    }

    /// <summary>
    /// Bounds are inclusive: range_check(3, 0, 3) returns 3 and range_check(4, 0, 3) throws
    /// OverflowException. If min exceeds max, every value throws.
    /// </summary>
    public static int range_check(int val, int min, int max)
    {
      if ((val >= min) && (val <= max))
      {
        return (val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    /// <summary>
    /// The int16, int8, byte and bool readers all call pocktoint32(UInt64[]) before they narrow the
    /// value.
    /// </summary>
    public int pocktoint32()
    {
      int val = pocktoint32(null_index());
      GC.KeepAlive(this);
      return val;
    }

    public int pocktoint32(int index)
    {
      UInt64[] localindex = new_shape(index);
      int val = pocktoint32(localindex);
      GC.KeepAlive(this);
      return val;
    }

    public int pocktoint32(UInt64 index)
    {
      int val = pocktoint32(new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public int pocktoint32(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      int val = pocktoint32(localindex);
      GC.KeepAlive(this);
      return val;
    }

    public short pocktoint16()
    {
      short val = pocktoint16(null_index());
      GC.KeepAlive(this);
      return val;
    }

    public short pocktoint16(int index)
    {
      UInt64[] localindex = new_shape(index);
      short val = pocktoint16(localindex);
      GC.KeepAlive(this);
      return val;
    }

    public short pocktoint16(UInt64 index)
    {
      short val = pocktoint16(new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Reads the value as int32 and narrows it only after a range check. The other pocktoint16
    /// overloads reach the same check through pocktoint16(UInt64[]).
    /// </summary>
    public short pocktoint16(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      int val;
      val = pocktoint32(localindex);
      // Adding 0x8000 maps -32768..32767 onto 0..65535, so one unsigned compare tests both ends.
      // For example, 32767 gives 65535 and passes, 32768 gives 65536 and fails, and -32769 gives
      // -1, which is 4294967295 as a uint and fails.
      if (0x0000ffff >= (uint) (val + 0x00008000))
      {
        GC.KeepAlive(this);
        return ((short) val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    public short pocktoint16(UInt64[] index)
    {
      int val = pocktoint32(index);
      if (0x0000ffff >= (uint) (val + 0x00008000))
      {
        GC.KeepAlive(this);
        return ((short) val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    public sbyte pocktoint8()
    {
      sbyte val = pocktoint8(null_index());
      GC.KeepAlive(this);
      return val;
    }

    public sbyte pocktoint8(int index)
    {
      UInt64[] localindex = new_shape(index);
      sbyte val = pocktoint8(localindex);
      GC.KeepAlive(this);
      return val;
    }

    public sbyte pocktoint8(UInt64 index)
    {
      sbyte val = pocktoint8(new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Same pattern as pocktoint16(int[]), narrowing to sbyte instead.
    /// </summary>
    public sbyte pocktoint8(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      int val;
      val = pocktoint32(localindex);
      GC.KeepAlive(this);
      // Adding 0x80 maps -128..127 onto 0..255. So 127 gives 255 and passes, 128 gives 256 and
      // fails, and -129 gives 4294967295 as a uint and fails with OverflowException.
      if (0x000000ff >= (uint) (val + 0x00000080))
      {
        GC.KeepAlive(this);
        return ((sbyte) val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    public sbyte pocktoint8(UInt64[] index)
    {
      int val = pocktoint32(index);
      if (0x000000ff >= (uint) (val + 0x00000080))
      {
        GC.KeepAlive(this);
        return ((sbyte) val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    public byte pocktobyte()
    {
      byte val = pocktobyte(null_index());
      GC.KeepAlive(this);
      return val;
    }

    public byte pocktobyte(int index)
    {
      UInt64[] localindex = new_shape(index);
      byte val = pocktobyte(localindex);
      GC.KeepAlive(this);
      return val;
    }

    public byte pocktobyte(UInt64 index)
    {
      byte val = pocktobyte(new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public byte pocktobyte(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      int val;
      val = pocktoint32(localindex);
      // The uint cast turns any negative into a large value (-1 becomes 4294967295), so negatives
      // fail the same compare as 256 and above; only 0..255 pass.
      if ((uint) val <= 0x000000ff)
      {
        GC.KeepAlive(this);
        return ((byte) val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    public byte pocktobyte(UInt64[] index)
    {
      int val = pocktoint32(index);
      if ((uint) val <=0x000000ff)
      {
        GC.KeepAlive(this);
        return ((byte) val);
      }
      else
      {
        throw new OverflowException();
      }
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool pocktobool()
    {
      bool val = pocktobool(null_index());
      GC.KeepAlive(this);
      return val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool pocktobool(int index)
    {
      UInt64[] localindex = new_shape(index);
      bool val = pocktobool(localindex);
      GC.KeepAlive(this);
      return val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool pocktobool(UInt64 index)
    {
      bool val = pocktobool(new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool pocktobool(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      int val;
      val = pocktoint32(localindex);
      // Values other than 0 and 1 throw OverflowException; 1 yields true and 0 yields false.
      if ((uint) val <= 1)
      {
        bool retval = (val != 0);
        GC.KeepAlive(this);
        return (retval);
      }
      else
      {
        throw new OverflowException();
      }
    }
    [return:MarshalAs(UnmanagedType.U1)]
    public bool pocktobool(UInt64[] index)
    {
      int val = pocktoint32(index);
      if ((uint) val <= 1)
      {
        bool retval = (val != 0);
        GC.KeepAlive(this);
        return (retval);
      }
      else
      {
        throw new OverflowException();
      }
    }

    /// <summary>
    /// A null Type reaches Module1.PockToType when the caller names none.
    /// </summary>
    public object pocktoobj()
    {
      object val = pocktoobj(null_index(), null);
      GC.KeepAlive(this);
      return val;
    }

    public object pocktoobj(int index)
    {
      return pocktoobj(new_index((UInt64) index), null);
    }

    public object pocktoobj(UInt64 index)
    {
      object val = pocktoobj(new_index(index), null);
      GC.KeepAlive(this);
      return val;
    }

    public object pocktoobj(int[] index)
    {
      UInt64[] localindex = new_shape(index);
      object val = pocktoobj(localindex, null);
      GC.KeepAlive(this);
      return val;
    }

    public object pocktoobj(UInt64[] index)
    {
      return pocktoobj(index,null);
    }

    public object pocktoobj(System.Type t)
    {
      object val = pocktoobj(null_index(), t);
      GC.KeepAlive(this);
      return val;
    }

    public object pocktoobj(int index, System.Type t)
    {
      UInt64[] localindex = new_shape(index);
      object val = pocktoobj(localindex, t);
      GC.KeepAlive(this);
      return val;
    }

    public object pocktoobj(UInt64 index, Type t)
    {
      object val = pocktoobj(new_index(index), t);
      GC.KeepAlive(this);
      return val;
    }

    public object pocktoobj(int[] index, Type t)
    {
      UInt64[] localindex = new_shape(index);
      object val = pocktoobj(localindex, t);
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Dereferences the slot at index without a null test. It passes the pocket to
    /// Module1.PockToType together with the interface pointer, the constant -1 and t, and returns
    /// that object unchanged.
    /// </summary>
    public unsafe object pocktoobj(UInt64[] index, Type t)
    {
      Pocket* pocket = *(get_pp(index));

      object val = Module1.PockToType(sdyalog, pocket ,-1, t);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr objtopock(object obj)
    {
      IntPtr val = objtopock(obj, null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr objtopock(object obj, int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val=objtopock(obj, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr objtopock(object obj, UInt64 index)
    {
      IntPtr val = objtopock(obj, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr objtopock(object obj, int[] index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = objtopock(obj, localindex);
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Converts obj into a new pocket through Module1.ObjectToPock, then install places it at
    /// index; install's IntPtr is the return value.
    /// </summary>
    public unsafe IntPtr objtopock(object obj, UInt64[] index)
    {
      Pocket** pp = get_pp(index);
      Pocket* pocket = Module1.ObjectToPock(sdyalog, obj);
      GC.KeepAlive(this);
      return install(pocket, index);
    }

    public IntPtr stringtopock(String s)
    {
      IntPtr val = stringtopock(s, null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr stringtopock(String s,int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = stringtopock(s, localindex);
      GC.KeepAlive(this);
      return val;
    }
    public IntPtr stringtopock(String s, UInt64 index)
    {
      IntPtr val = stringtopock(s, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr stringtopock(String s, int[] index)
    {
      IntPtr val = stringtopock(s, new_shape(index));
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Same route as objtopock, but the pocket comes from Module1.StringToPock.
    /// </summary>
    public unsafe IntPtr stringtopock(String s, UInt64[] index)
    {
      Pocket** pp = get_pp(index);
      Pocket* pocket = Module1.StringToPock(sdyalog, s);
      GC.KeepAlive(this);
      return install(pocket,index);
    }

    /// <summary>
    /// Every doubletopock overload ends in doubletopock(Double, UInt64[]).
    /// </summary>
    public IntPtr doubletopock(Double i)
    {
      IntPtr val = doubletopock(i, null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr doubletopock(Double i, int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = doubletopock(i, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr doubletopock(Double i, UInt64 index)
    {
      IntPtr val = doubletopock(i, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr doubletopock(Double i, int [] index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = doubletopock(i, localindex);
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Every int32topock overload ends in int32topock(int, UInt64[]); the int16, int8 and bool
    /// writers also store their values through it.
    /// </summary>
    public IntPtr int32topock(int i)
    {
      IntPtr val = int32topock(i, null_index());
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int32topock(int i, int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = int32topock(i, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int32topock(int i, UInt64 index)
    {
      IntPtr val = int32topock(i, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int32topock(int i, int[] index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = int32topock(i, localindex);
      GC.KeepAlive(this);
      return val;
    }

    /// <summary>
    /// Widens the short to int and stores it through int32topock, so the value later reads back
    /// through pocktoint16's range check.
    /// </summary>
    public IntPtr int16topock(short i)
    {
      UInt64[] localindex = null_index();
      IntPtr val = int32topock((int) i,localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int16topock(short i, int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = int32topock((int) i,localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int16topock(short i, UInt64 index)
    {
      UInt64[] localindex = new_index(index);
      IntPtr val = int32topock((int) i, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int16topock(short i, int[] index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = int32topock((int) i, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int16topock(short i, UInt64[] index)
    {
      return int32topock((int) i, index);
    }

    public IntPtr int8topock(sbyte i)
    {
      UInt64[] localindex = null_index();
      IntPtr val = int32topock((int) i,localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int8topock(sbyte i, int index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = int32topock((int) i,localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int8topock(sbyte i, UInt64 index)
    {
      UInt64[] localindex = new_index(index);
      IntPtr val = int32topock((int) i,localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int8topock(sbyte i, int[] index)
    {
      UInt64[] localindex = new_shape(index);
      IntPtr val = int32topock((int) i,localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr int8topock(sbyte i, UInt64[] index)
    {
      return int32topock((int) i, index);
    }

    /// <summary>
    /// Stores true as 1 and false as 0 through int32topock; these are the two values that
    /// pocktobool maps back to true and false.
    /// </summary>
    public IntPtr booltopock([MarshalAs(UnmanagedType.U1)] bool i)
    {
      UInt64[] localindex = null_index();

      IntPtr val=int32topock(i ? 1 : 0, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr booltopock([MarshalAs(UnmanagedType.U1)] bool i, int index)
    {
      UInt64[] localindex = new_shape(index);

      IntPtr val=int32topock(i ? 1 : 0, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr booltopock([MarshalAs(UnmanagedType.U1)] bool i, UInt64 index)
    {
      UInt64[] localindex = new_index(index);

      IntPtr val =int32topock(i ? 1 : 0, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr booltopock([MarshalAs(UnmanagedType.U1)] bool i, int[] index)
    {
      UInt64[] localindex = new_shape(index);

      IntPtr val = int32topock(i ? 1 : 0, localindex);
      GC.KeepAlive(this);
      return val;
    }

    public IntPtr booltopock([MarshalAs(UnmanagedType.U1)] bool i, UInt64[] index)
    {
      return int32topock(i ? 1 : 0, index);
    }

    /// <summary>
    /// Converts index with new_shape and forwards it; the result comes from prototype(Localp,
    /// UInt64[]), with to as the other wrapper.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public bool prototype(Localp to, int[] index)
    {
      UInt64[] localindex = new_shape(index);
      bool val = prototype(to, localindex);
      GC.KeepAlive(this);
      return val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool prototype(Localp to, UInt64 index)
    {
      bool val = prototype(to, new_index(index));
      GC.KeepAlive(this);
      return val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool prototype(Localp to, int index)
    {
      UInt64[] localindex = new_shape(index);
      bool val = prototype(to, localindex);
      GC.KeepAlive(this);
      return val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public bool prototype(Localp to)
    {
      bool val = prototype(to, null_index());
      GC.KeepAlive(this);
      return val;
    }
  }
}
