namespace PhysCoop
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Wraps an existing comparer and inverts the result, causing the results to be sorted in the opposite order.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the objects to compare.
    /// </typeparam>
    public class InvertedComparer<T> : Comparer<T>
    {
        /// <summary>
        /// Checked non-null in the constructor, so Compare never dereferences null.
        /// </summary>
        private readonly IComparer<T> _comparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="InvertedComparer{T}" /> class.
        /// </summary>
        /// <param name="comparer">The comparer which is inverted by this instance. May not be null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="comparer" /> is null.</exception>
        public InvertedComparer(IComparer<T> comparer)
        {
            // Failing here rather than on the first comparison.
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            _comparer = comparer;
        }

        /// <summary>
        /// Performs a comparison of two objects of the same type and returns a value indicating whether one object is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// A signed integer that indicates the relative values of <paramref name="x" /> and <paramref name="y" />. If less than zero, <paramref name="x" /> is larger than <paramref name="y" />; if zero, the objects are equal; if greater than zero, <paramref name="y" /> is larger than <paramref name="x" />.
        /// </returns>
        public override int Compare(T x, T y)
        {
            // The order of the comparer argument is inverted.
            return _comparer.Compare(y, x);
        }

        /// <summary>
        /// One cached instance per T, since statics are per closed generic type.
        /// </summary>
        private static InvertedComparer<T> _defaultComparer;
        /// <summary>
        /// Gets an inverted comparer for the default comparer.
        /// </summary>
        /// <value>
        /// An inverted comparer for <see cref="Comparer{T}.Default" />.
        /// </value>
        public static new InvertedComparer<T> Default
        {
            get
            {
                if (_defaultComparer == null)
                {
                    // Only the first instance stored wins. Concurrent callers may build extras,
                    // but all of them return the stored one.
                    Interlocked.CompareExchange(ref _defaultComparer, new InvertedComparer<T>(Comparer<T>.Default), null);
                }
                return _defaultComparer;
            }
        }
    }
}
