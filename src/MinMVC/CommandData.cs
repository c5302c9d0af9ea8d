/*
 * Wraps one value of any type, set once by the constructor and read-only afterwards.
 */
using UnityEngine;

namespace MinMVC
{
    public class CommandData<T>
    {
        public CommandData (T v) {
            value = v;
        }

        public T value {
            get;
            private set;
        }
    }
}
