using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// This is a static wrapper class. Do NOT instantiate this class
    /// </summary>
    public struct ForEach
    {
        /// <summary>
        /// Loop through given collection in parallel
        /// </summary>
        /// <param name="source">Source collection</param>
        /// <param name="callback">The loop callback</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Parallel<T>( IEnumerable<T> source, Action<T> callback)
        {
            // The Partitioner lets chunks be handed to workers on demand from a single enumeration
            // of source.
            System.Threading.Tasks.Parallel.ForEach( Partitioner.Create(source), callback );
        }

        /// <summary>
        /// Loop through given collection in parallel.
        /// </summary>
        /// <param name="source">Source array</param>
        /// <param name="callback">The loop callback</param>
        /// <remarks>
        /// The source array is used by its internal index so that it doesn't not have to be copied out to an IEnumerable collection
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Parallel<T>(T[] source, Action<T> callback)
        {
            // With true the array is load-balanced in small chunks read by index, which suits
            // items whose callbacks take uneven time.
            System.Threading.Tasks.Parallel.ForEach(Partitioner.Create(source, true), callback);
        }

        /// <summary>
        /// Runs the callback on the calling thread, in enumeration order; an exception stops the
        /// loop.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Sequential<T>(IEnumerable<T> source, Action<T> callback)
        {
            foreach (var item in source) callback(item);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Sequential<T>(T[] source, Action<T> callback)
        {
            // Length is read once; callbacks cannot resize the array.
            int length = source.Length;
            for (int i = 0; i < length; i++) callback(source[i]);
        }

    }
}
