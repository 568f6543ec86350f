using System.Threading;

namespace Talrotro.Util.Threading
{
    /// <summary>
    /// A flag that is set once, safely across threads.
    /// </summary>
    public sealed class BinaryAtomicVariable
    {
        private int _value;

        public BinaryAtomicVariable(int initial)
        {
            _value = initial == 0 ? 0 : 1;
        }

        /// <summary>
        /// Sets the flag and tells whether it was already set.
        /// </summary>
        public bool Set()
        {
            return Interlocked.Exchange(ref _value, 1) == 1;
        }

        public bool IsSet()
        {
            return Volatile.Read(ref _value) == 1;
        }
    }
}
