/*
 * Null-tolerant event invocation, so raising an event with no subscribers does nothing, plus an
 * empty check that treats a null collection as empty.
 */
using System;
using System.Collections.Generic;

namespace JellyTools.Extensions {
    public static class Extensions {
        public static void SafeInvoke(this Action action) {
            if (action != null)
                action();
        }

        public static void SafeInvoke<T>(this Action<T> action, T argument) {
            if (action != null)
                action(argument);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
    }
}
