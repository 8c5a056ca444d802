// Stand-in for the imaging library's value types, which can't be had here: written from the
// calls in src/, the example and the tests, not from the library itself. See README.md.
using System;

namespace Matrox.MatroxImagingLibrary
{
    /// <summary>
    /// Id of an application, system, buffer or blob result; the default value is the null id.
    /// </summary>
    public struct MIL_ID
    {
        internal readonly long Value;

        internal MIL_ID(long value)
        {
            this.Value = value;
        }

        public static implicit operator MIL_ID(long value)
        {
            return new MIL_ID(value);
        }

        public static bool operator ==(MIL_ID left, MIL_ID right)
        {
            return left.Value == right.Value;
        }

        public static bool operator !=(MIL_ID left, MIL_ID right)
        {
            return left.Value != right.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is MIL_ID && ((MIL_ID)obj).Value == this.Value;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }
    }

    /// <summary>
    /// Integer as wide as a host address, the answer of the inquire calls.
    /// </summary>
    public struct MIL_INT
    {
        private readonly long value;

        private MIL_INT(long value)
        {
            this.value = value;
        }

        public static implicit operator MIL_INT(long value)
        {
            return new MIL_INT(value);
        }

        public static explicit operator int(MIL_INT value)
        {
            return (int)value.value;
        }

        public static explicit operator IntPtr(MIL_INT value)
        {
            return new IntPtr(value.value);
        }
    }

    /// <summary>
    /// Thrown by every call that is given an id it can't use or a request it can't carry out.
    /// </summary>
    public class MILException : Exception
    {
        public MILException(string message) : base(message)
        {
        }
    }
}
