/*
 * Orders indices into a reference array by calling supplied static less-than and greater-than
 * methods on the referenced objects, for a sort that works on indices.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Telsalin
{
    class RefComparer : IComparer
    {
        private object[] Refs;
        /// <summary>
        /// Reused by every comparison, so one instance must not serve two sorts at once.
        /// </summary>
        private object[] Pair;
        private MethodInfo LessThan;
        private MethodInfo GreaterThan;

        public RefComparer(object[] refs, MethodInfo lt, MethodInfo gt)
        {
            Refs = refs;
            LessThan = lt;
            GreaterThan = gt;
            Pair = new object[2];
        }

        /// <summary>
        /// x and y are converted to ints and used as indices into Refs. LessThan is tried first,
        /// any non-zero result counting as true, then GreaterThan; if neither holds, indices 2 and
        /// 5 give -1.
        /// </summary>
        public virtual int Compare(object x, object y)
        {
            int left = Convert.ToInt32(x);
            int right = Convert.ToInt32(y);

            Pair[0] = Refs[left];
            Pair[1] = Refs[right];

            if (Convert.ToInt32(LessThan.Invoke(null, Pair)) != 0)
            {
                GC.KeepAlive(this);
                return -1;
            }
            if (Convert.ToInt32(GreaterThan.Invoke(null, Pair)) != 0)
            {
                GC.KeepAlive(this);
                return 1;
            }

            // Equal references keep their original order
            if (left < right)
            {
                return -1;
            }
            return left > right ? 1 : 0;
        }
    }
}
