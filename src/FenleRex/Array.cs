/*
 * Provides static and extension helpers for arrays and lists: null or empty tests, index wrapping
 * and clamping, random number generation and shuffling, linear searches and small element
 * accessors. Most helpers come in pairs, one for T[] and one for IList<T>, with the same logic on
 * Length or Count. The shuffles and BubbleSort change the given collection in place and return
 * that same instance. Only IsNullOrEmpty, ConvertToEmptyIfNull and GetRandomItem accept a null
 * collection; the rest dereference it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace FenleRex
{
    public static class Array
    {
        /// <summary>
        /// Is the array null or empty?
        /// </summary>
        /// <returns>returns TRUE if the array is null or empty</returns>
        public static bool IsNullOrEmpty<T>(this T[] array)
        {
            return array == null || array.Length < 1;
        }
        public static bool IsNullOrEmpty<T>(this IList<T> array)
        {
            return array == null || array.Count < 1;
        }

        /// <summary>
        /// Return a valid index even if the index value is negative or out of range.
        /// Examples of array with 3 items:
        /// 1. input index = 4 => output index = 1 (4 - 3 = 1)
        /// 2. input index = -1 => output index = {2} (3 - 1 = 2) 
        /// </summary>
        public static int RingedIndex<T>(this T[] array, int index)
        {
            // Wraps by one length only: with 3 items, -1 gives 2 and 4 gives 1, but -4 gives -1
            // and 7 gives 4, so an index more than one length away stays out of range.
            if (index < 0)
            {
                return array.Length + index;
            }
            else if (index >= array.Length)
            {
                return index - array.Length;
            }
            return index;
        }
        public static int RingedIndex<T>(this IList<T> array, int index)
        {
            if (index < 0)
            {
                return array.Count + index;
            }
            else if (index >= array.Count)
            {
                return index - array.Count;
            }
            return index;
        }
        
      

        /// <summary>
        /// Clamps an array value between min amd max
        /// Examples of array with 3 items:
        /// 1. input index = 4 => output index = 2 
        /// 2. input index = -1 => output index = 0 
        /// </summary>
        public static int ClampIndex<T>(this T[] array, int index)
        {
            // On an empty array the range 0 to -1 holds no valid index, so SafetyGetElement throws
            // there regardless.
            return Mathf.Clamp(index, 0, array.Length - 1);
        }
        public static int ClampIndex<T>(this IList<T> array, int index)
        {
            return Mathf.Clamp(index, 0, array.Count - 1);
        }

        public static int TryInvertIndex<T>(this T[] array, int index)
        {
            // Unlike RingedIndex, any index past the end goes to the first item and any negative
            // index to the last: with 3 items, 5 gives 0 and -4 gives 2.
            if (index >= array.Length)
            {
                return 0;
            }
            else if (index < 0)
            {
                return array.Length - 1;
            }
            return index;
        }
        public static int TryInvertIndex<T>(this IList<T> array, int index)
        {
            if (index >= array.Count)
            {
                return 0;
            }
            else if (index < 0)
            {
                return array.Count - 1;
            }

            return index;
        }

        public static bool IndexInRange<T>(this T[] array, int index)
        {
            return index >= 0 && index < array.Length;

        }
        public static bool IndexInRange<T>(this IList<T> array, int index)
        {
            return index >= 0 && index < array.Count;

        }

        /// <summary>
        /// removes the first element
        /// </summary>
        public static void RemoveFirstElement<T>(this IList<T> array)
        {
            // An empty list has no index 0, so this throws; RemoveLastElement likewise asks for
            // index -1 on an empty list.
            array.RemoveAt(0);
        }

        /// <summary>
        /// removes the last element
        /// </summary>
        public static void RemoveLastElement<T>(this IList<T> array)
        {
            array.RemoveAt(array.Count - 1);
        }

        /// <summary>
        /// Combines array with another arrays
        /// </summary>
        public static T[] Combine<T>(params T[][] arrays)
        {
            // Two passes: the first sums the lengths so the result is allocated once, the second
            // copies in argument order, so {1,2} and {3} give {1,2,3}; a null inner array throws.
            int arrCount = 0;
            foreach (T[] arr in arrays)
            {
                arrCount += arr.Length;
            }
            T[] rv = new T[arrCount];
            int curIndex = 0;
            foreach (T[] arr in arrays)
            {
                foreach (T v in arr)
                {
                    rv[curIndex++] = v;
                }
            }
            return rv;
        }


		public static T[] ConvertToEmptyIfNull<T>(this T[] array)
		{
			// A non-null argument is returned as the same instance; only null is replaced by a new
			// empty array.
			array = array ?? new T[]{};			
			return array;
		}
		
		public static List<T> ConvertToEmptyIfNull<T>(this List<T> array)
		{
			array = array ?? new List<T>();			
			return array;
		}

		public static int[] GetLinearRandomNumbers(int min, int max)
		{
			// Fills min up to max-1 and then shuffles: (2, 5) gives 2, 3 and 4 in random order.
			// Equal bounds give an empty array; max below min makes a negative size and throws.
			int[] a = new int[max - min];

			int i = 0, j = min;
			while(i < a.Length)
			{
				a[i] = j;
				i++;
				j++;
			}

			return SortRandom(a);
		}


		public static int[] GetRandomNumbers(int sizeArray, int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
		{
			var a = new int[sizeArray];
			for (int i = 0; i < a.Length; i++)
			{
				// The integer overload of UnityEngine.Random.Range excludes its upper bound, so
				// maxValue never appears; values may repeat.
				a[i] = UnityEngine.Random.Range(minValue, maxValue);
			}
			return a;
		}

		public static int[] GetSortedRandomNumbers(int sizeArray, int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
		{
			int[] flow = new int[sizeArray];
			for (int i = 0; i < flow.Length; i++)
			{
				flow[i] = UnityEngine.Random.Range(minValue, maxValue);
			}
			// The values are passed through SortRandom, which shuffles them, so the result is in
			// random order, not ascending.
			return SortRandom(flow);
		}

		public static T[] SortRandom<T>(this T[] array)
		{
			var r = new System.Random();
			T tmp;
			// Fisher–Yates shuffle: walking down from the last index, each slot is swapped with a
			// random index from 0 to itself inclusive. Arrays of length 0 or 1 are left unchanged.
			for (int n = array.Length - 1, k = 0; n > 0; n--)
			{
				k = r.Next(0, n + 1);
				tmp = array[n];
				array[n] = array[k];
				array[k] = tmp;
			}
			return array;
		}

		public static IList<T> SortRandom<T>(this IList<T> array)
		{
			var r = new System.Random();
			T tmp;
			for (int n = array.Count - 1, k = 0; n > 0; n--)
			{
				k = r.Next(0, n + 1);
				tmp = array[n];
				array[n] = array[k];
				array[k] = tmp;
			}
			return array;
		}

		public static T GetRandomItem<T>(this T[] array)
		{
			// Null or empty input yields default(T), so for value types a returned 0 can't be told
			// apart from a real item.
			return !IsNullOrEmpty(array) ? array[UnityEngine.Random.Range(0, array.Length)] : default(T);
		}

        public static T GetRandomItem<T>(this IList<T> array)
        {

            return !IsNullOrEmpty(array) ? array[UnityEngine.Random.Range(0, array.Count)] : default(T);
        }

        public static T[] BubbleSort<T>(this T[] array, Func<T, T, bool> compareCondition)
		{
			T temp;
			// Runs Length full passes, swapping neighbours whenever compareCondition(left, right)
			// is true, so (a, b) => a > b sorts ascending: {3,1,2} becomes {1,3,2} and then
			// {1,2,3} in the first pass.
			for (int i = 0; i < array.Length; i++)
			{
				for (int j = 0; j < array.Length - 1; j++)
				{
                    if (compareCondition(array[j], array[j + 1]))
                    {
                        temp = array[j];
                        array[j] = array[j + 1];
                        array[j + 1] = temp;
                    }
                }
			}
			return array;
		}
        
		public static T GetItem<T>(this T[] array, T item, Func<T, T, bool> compareCondition)
		{
            // Starts from item and takes each element that compareCondition(element, current best)
            // approves; with (a, b) => a > b, {4,9,2} and item 5 give 9, and item comes back when
            // nothing passes.
            T result = item;
            for (int i = 0; i < array.Length; i++)
            {
                if (compareCondition(array[i], result))
                {
                    result = array[i];
                }
            }

            return result;
		}

		public static T GetItem<T>(this T[] _array, T _item)
		{
            foreach (var e in _array)
            {
                // Calls Equals on the array element, so a null element in a reference-type array
                // throws before any later match; when nothing matches, a warning is logged and
                // default(T) returned.
                if (e.Equals(_item))
                {
                    return e;
                }
            }

            Debug.LogWarning("Item '" + _item + "' not found!");
			return default(T);
		}

        public static T GetItem<T>(this IList<T> _array, T _item)
        {
            foreach (var e in _array)
            {
                if (e.Equals(_item))
                {
                    return e;
                }
            }

            Debug.LogWarning("Item '" + _item + "' not found!");
            return default(T);
        }

        /// <summary>
        /// Safety index presence check then return the element 
        /// </summary>
        /// <returns>T</returns>
        public static T SafetyGetElement<T>(this T[] array, int index)
		{
			// An out-of-range index is clamped to the nearest end: with 3 items, 7 returns the
			// last item and -2 the first.
			index = ClampIndex(array, index);
			return array[index];
		}

        public static T SafetyGetElement<T>(this IList<T> array, int index)
        {
            index = ClampIndex(array, index);
            return array[index];
        }

        /// <summary>
        /// Get the last element of the array
        /// </summary>
        /// <returns>T</returns>
        public static T GetLastElement<T>(this T[] array)
		{
			// Throws on an empty array, since index -1 is asked for.
			return array[array.Length - 1];
		}

        public static T GetLastElement<T>(this IList<T> array)
        {
            return array[array.Count - 1];
        }

        /// <summary>
        /// Is this item presence in the array
        /// </summary>
        /// <returns>TRUE if presence</returns>
        public static bool HasElement<T>(this T[] _array, T _item)
        {
            // Same Equals-based search as GetItem, so a null element throws here as well.
            foreach (var e in _array)
            {
                if (e.Equals(_item))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasElement<T>(this IList<T> _array, T _item)
        {
            foreach (var e in _array)
            {
                if (e.Equals(_item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Do something for all items of the array
        /// </summary>
        public static void DoAction<T>(this T[] _array, Action<T> action)
        {
            // The action runs once per element in order; changing a List<T> inside the action
            // makes the enumerator throw on its next step.
            foreach (var e in _array)
            {
                action(e);
            }
        }

        public static void DoAction<T>(this IList<T> _array, Action<T> action)
        {
            foreach (var e in _array)
            {
                action(e);
            }
        }



    }
}
