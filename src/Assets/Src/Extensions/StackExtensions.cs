/*
 * Copies a stack so the copy pops the same elements in the same order, leaving the original
 * untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Src.Extensions
{
    public static class StackExtensions
    {
        public static Stack<T> Clone<T>(this Stack<T> original)
        {
            var arr = new T[original.Count];
            // CopyTo writes top first, so pushes 1, 2, 3 give [3, 2, 1]; reversing lets the
            // constructor push 3 last, on top again.
            original.CopyTo(arr, 0);
            Array.Reverse(arr);
            return new Stack<T>(arr);
        }
    }
}
