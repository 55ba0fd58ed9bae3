/*
 * Shuffles any IList in place using Fisher-Yates: working from the end down, each slot swaps with
 * a random index at or before it, drawn from one shared Random.
 */
using System;
using System.Collections.Generic;

namespace BellaRia {
    internal static class MyExtensions {
        private static Random rng = new Random();
        public static void Shuffle<T>(this IList<T> list) {
            int n = list.Count;
            while (n > 1) {
                n--;
                int k = rng.Next(n+1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
