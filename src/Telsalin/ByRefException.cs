/*
 * Serializable exception whose parameterless form carries a fixed message about changing a value's
 * type or shape.
 */
using System;

namespace Telsalin
{
    [Serializable]
    public class ByRefException : Exception
    {
        public ByRefException()
            : base("Attempt to change type or shape of value")
        {
        }

        public ByRefException(string msg)
            : base(msg)
        {
        }
    }
}
