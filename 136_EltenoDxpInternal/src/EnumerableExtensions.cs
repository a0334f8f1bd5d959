using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal
{
    /// <summary>
    /// Provides extension methods that adds functionality to <see cref="IEnumerable{T}"/>.
    /// </summary>
    static partial class EnumerableExtensions
    {
        /// <summary>
        /// Filter out all values from an <see cref="IEnumerable{T}"/> that are null. 
        /// </summary>
        /// <typeparam name="T">The type of the items to filter.</typeparam>
        /// <param name="enumerable">The <see cref="IEnumerable{T}"/> to filter.</param>
        /// <returns></returns>
        internal static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> enumerable)
        {
            // Deferred like Where. For a non-nullable value type T the test is always true, so
            // nothing is removed; for Nullable<T> it drops items without a value.
            return enumerable.Where(v => v != null);
        }

        /// <summary>
        /// Returns <c>null</c> if the sequence is null or empty. Otherwise returns an array of the elements in the sequence.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="enumerable">The enumerable containing elements of type <typeparamref name="T"/>.</param>
        /// <returns>An array or <code>null</code> if the sequence is null or empty.</returns>
        internal static T[] ToArrayOrNull<T>(this IEnumerable<T> enumerable)
        {
            // A null sequence returns null rather than throwing, and an empty one is also mapped
            // to null, so callers test only for null.
            var result = enumerable?.ToArray();
            if (result == null || result.Length <= 0)
                return null;

            return result;
        }

        /// <summary>
        /// Performs the specified action on each element of the <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements in <paramref name="enumerable"/>.</typeparam>
        /// <typeparam name="TIgnored"> The return type of the function that is being discarded. </typeparam>
        /// <param name="enumerable">The <see cref="IEnumerable{T}"/> to invoke the the specified action for.</param>
        /// <param name="function">The <see cref="Func{T, TResult}"/> delegate to perform on each element of the <paramref name="enumerable"/>.</param>
        internal static void ForEach<T, TIgnored>(this IEnumerable<T> enumerable, Func<T, TIgnored> function)
        {
            // Runs eagerly and discards each result. A null sequence throws NullReferenceException
            // from foreach, not ArgumentNullException.
            foreach (var value in enumerable)
                function(value);
        }

        /// <summary>
        /// Performs the specified action on each element of the <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the <paramref name="enumerable"/>.</typeparam>
        /// <param name="enumerable">The <see cref="IEnumerable{T}"/> to invoke the the specified action for.</param>
        /// <param name="action">The <see cref="Action{T}"/> delegate to perform on each element of the <paramref name="enumerable"/>.</param>
        internal static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // Eager; a null sequence throws NullReferenceException, and an exception from action
            // stops the loop.
            foreach (var value in enumerable)
                action(value);
        }

        /// <summary>
        /// Determines whether two <see cref="IEnumerable{T}"/> are equal by comparing the values of the two <see cref="IEnumerable{T}"/>
        /// and it's contents using the specified <see cref="Func{T1, T2, TResult}">equality comparer</see> delegate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the <see cref="IEnumerable{T}"/>.</typeparam>
        /// <param name="first">The first <see cref="IEnumerable{T}"/>.</param>
        /// <param name="second">The second <see cref="IEnumerable{T}"/>.</param>
        /// <param name="comparer">The <see cref="Func{T1, T2, TResult}"/> delegate used for considering whether to <see cref="IEnumerable{T}"/> contents are equal.</param>
        /// <returns><code>True</code> if the two <see cref="IEnumerable{T}"/> and it's contents are equal, else <code>false</code>.</returns>
        internal static bool SequenceEquals<T>(
            this IEnumerable<T> first,
            IEnumerable<T> second,
            Func<T, T, bool> comparer)
        {
            // Checked before any enumeration since this method is not an iterator; each sequence
            // is enumerated at most once, so one-shot sources work.
            Robustness.ValidateArgumentNotNull(nameof(comparer), comparer);
            Robustness.ValidateArgumentNotNull(nameof(first), first);
            Robustness.ValidateArgumentNotNull(nameof(second), second);
            // Both enumerators are disposed on every exit, including an early false or an
            // exception from comparer.
            using var firstEnumerator = first.GetEnumerator();
            using var secondEnumerator = second.GetEnumerator();

            while (firstEnumerator.MoveNext())
            {
                // Short-circuit keeps comparer from reading Current once second is exhausted,
                // meaning second is shorter.
                if (!secondEnumerator.MoveNext() || !comparer(firstEnumerator.Current, secondEnumerator.Current))
                    return false;
            }

            // Second may still have items: [1,2] against [1,2,3] matches twice, then this MoveNext
            // succeeds and the result is false.
            return !secondEnumerator.MoveNext();
        }

        /// <summary>
        /// Provides a way to enumerate an <see cref="IEnumerable{T}"/> and handle any thrown exceptions
        /// by a user specified event handling delegate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the <paramref name="enumerable"/>.</typeparam>
        /// <typeparam name="TException">The custom exception type that will be enumerated.</typeparam>
        /// <exception cref="ArgumentNullException">The <paramref name="enumerable"/> is <c>null</c>.</exception>
        /// <param name="enumerable">The enumerator with exception handling.</param>
        /// <param name="onException">The callback to handle any exceptions while enumerating.</param>
        /// <returns></returns>
        internal static IEnumerable<T> EnumerateWithExceptionHandling<T, TException>(
            this IEnumerable<T> enumerable,
            Action<TException> onException) where TException : Exception
        {
            // The handler returns false, so enumeration ends after the first caught TException;
            // argument checks run at the first MoveNext, not at this call.
            foreach (var value in enumerable.EnumerateWithExceptionHandling<T, TException>(
                (e) =>
                {
                    onException(e);
                    return false; // Break enumerator
                }))
                yield return value;
        }

        /// <summary>
        /// Provides a way to enumerate an <see cref="IEnumerable{T}"/> and handle any thrown exceptions
        /// by a user specified event handling delegate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the <paramref name="enumerable"/>.</typeparam>
        /// <typeparam name="TException">The custom exception type that will be enumerated.</typeparam>
        /// <exception cref="ArgumentNullException">The <paramref name="enumerable"/> is <c>null</c>.</exception>
        /// <param name="enumerable">The enumerator with exception handling.</param>
        /// <param name="onException">The callback to handle any exceptions while enumerating.</param>
        /// <param name="continueOnMoveNextException">Continue the enumerator loop if a <see cref="MoveNextException"/> is thrown, <see langword="true"/>. Otherwise <see langword="false"/>.</param>
        /// <returns></returns>
        internal static IEnumerable<T> EnumerateWithExceptionHandling<T, TException>(
            this IEnumerable<T> enumerable,
            Action<TException> onException,
            bool continueOnMoveNextException) where TException : Exception
        {
            foreach (var value in enumerable.EnumerateWithExceptionHandling<T, TException>(
                (e) =>
                {
                    onException(e);
                    return false; // Break enumerator
                }, continueOnMoveNextException))
                yield return value;
        }

        /// <summary>
        /// Provides a way to enumerate an <see cref="IEnumerable{T}"/> and handle any thrown exceptions
        /// by a user specified event handling delegate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the <paramref name="enumerable"/>.</typeparam>
        /// <typeparam name="TException">The custom exception type that will be enumerated.</typeparam>
        /// <exception cref="ArgumentNullException">The <paramref name="enumerable"/> is <c>null</c>.</exception>
        /// <param name="enumerable">The enumerator with exception handling.</param>
        /// <param name="onException">The callback to handle any exceptions while enumerating.</param>
        /// <returns></returns>
        internal static IEnumerable<T> EnumerateWithExceptionHandling<T, TException>(
            this IEnumerable<T> enumerable,
            Func<TException, bool> onException) where TException : Exception
        {
            // Passes false; the result of onException alone decides whether enumeration goes on
            // after a caught exception.
            foreach (var value in enumerable.EnumerateWithExceptionHandling<T, TException>(onException, false))
                yield return value;
        }

        
        /// <summary>
        /// Provides a way to enumerate an <see cref="IEnumerable{T}"/> and handle any thrown exceptions
        /// by a user specified event handling delegate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the <paramref name="enumerable"/>.</typeparam>
        /// <typeparam name="TException">The custom exception type that will be enumerated.</typeparam>
        /// <exception cref="ArgumentNullException">The <paramref name="enumerable"/> is <c>null</c>.</exception>
        /// <param name="enumerable">The enumerator with exception handling.</param>
        /// <param name="onException">The callback to handle any exceptions while enumerating.</param>
        /// <param name="continueOnMoveNextException">Continue the enumerator loop if a <see cref="MoveNextException"/> is thrown, <see langword="true"/>. Otherwise <see langword="false"/>.</param>
        /// <returns></returns>
        private static IEnumerable<T> EnumerateWithExceptionHandling<T, TException>(
            this IEnumerable<T> enumerable,
            Func<TException, bool> onException,
            bool continueOnMoveNextException) where TException : Exception
        {
            // Inside an iterator, so these throw on the first MoveNext of the result, not when the
            // method is called.
            Robustness.ValidateArgumentNotNull(nameof(enumerable), enumerable);
            Robustness.ValidateArgumentNotNull(nameof(onException), onException);

            // Disposed when the loop ends, after yield break, or when the consumer disposes the
            // result early.
            using var jobEnumerator = enumerable.GetEnumerator();
            while (true)
            {
                // C# forbids yield return inside a try with a catch, so the value is taken inside
                // try and yielded after it; exceptions from the consumer's own code are never
                // caught here.
                T value;
                try
                {
                    // False ends the sequence; only exceptions from this call and from Current
                    // reach the catch.
                    if (!MoveNextJobBatchEnumerator(jobEnumerator, continueOnMoveNextException))
                        yield break;
                    value = jobEnumerator.Current;
                }
                catch (TException ex)
                {
                    // Caller has to decide what situation that can lead to this place terminating;
                    if (!onException(ex))
                        yield break;
                    // Retries MoveNext on the same enumerator; whether that progresses depends on
                    // the source, and one that keeps throwing loops until onException returns
                    // false. Other exception types propagate.
                    continue;
                }
                yield return value;
            }
        }

        /// <summary>
        /// Distinct elements by key with a specific comparer.
        /// </summary>
        /// <param name="enumerable">An <see cref="IEnumerable{T}"/>.</param>
        /// <param name="keySelector">Key selector.</param>
        /// <param name="comparer">Comparer.</param>
        internal static IEnumerable<T> DistinctByWithComparer<T, TKey>(
            this IEnumerable<T> enumerable,
            Func<T, TKey> keySelector,
            IEqualityComparer<TKey> comparer
        )
        {
            // A null comparer makes HashSet use the default equality comparer. Memory grows with
            // the number of distinct keys.
            var seen = new HashSet<TKey>(comparer);
            // Deferred and order-preserving: the first item for each key wins, so keys a, b, a
            // yield the first a and b.
            foreach (var item in enumerable)
            {
                var key = keySelector(item);
                if (!seen.Contains(key))
                {
                    yield return item;
                    seen.Add(key);
                }
            }
        }
    }
}
