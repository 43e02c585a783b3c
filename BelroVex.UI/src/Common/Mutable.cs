/*
 * Holds one object behind a lock and raises ValueChanged on every assignment, even when the value
 * is unchanged.
 */
using System;

namespace BelroVex.UI.Common
{
    public class Mutable
    {
        private object _lock = new object();
        private object _value;

        public event Action<object> ValueChanged;

        public object Value
        {
            get
            {
                lock (_lock)
                {
                    return _value;
                }
            }
            set
            {
                lock (_lock)
                {
                    _value = value;
                    // Handlers run inside the lock, so reads and writes from other threads wait
                    // until the handlers return.
                    ValueChanged?.Invoke(_value);
                }
            }
        }
    }
}
