/*
 * Element-wise array comparison built on SequenceEqual, with an overload that accepts any object
 * and treats it as an array.
 */
using System;
using System.Linq;

namespace Valvofen.Client.Base.Extensions
{
    public static class ArrayExtension
    {
        public static bool Equals<T>(this T[] left, object right)
        {
            // The "as" cast gives null for a non-array or an array of another element type, so
            // such input returns false.
            return Equals<T>(left, right as T[]);
        }

        /// <summary>
        /// Matrix equals
        /// </summary>
        public static bool Equals<T>(this T[] left, T[] right)
        {
            // A null right returns false; a null left makes SequenceEqual throw
            // ArgumentNullException.
            return right != null && left.SequenceEqual(right);
        }
    }
}
