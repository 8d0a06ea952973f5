using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Drawing;
using System.Text;

namespace eldanix
{	
	/// <summary>
	/// Sealed class with static util functions
	/// </summary>
	[ComVisible(false)]
	public sealed class Utils
	{		
		#region Static constructor, constructor and destructor

		/// <summary>
		/// Private constructor so one can't create instances
		/// </summary>
		private Utils() {}		

		#endregion
		#region Binary searching
		/// <summary>
		/// Finds occurence of one byte array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <param name="range_to_find">Range of array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(byte[] find_in, Range range_find_in, byte[] to_find, Range range_to_find) {
			// An empty range on either side yields -1 before any indexing, so an empty pattern
			// never matches.
			if(range_find_in.Count == 0 || range_to_find.Count == 0)
				return -1;
						
			// Each i is a start position in find_in. The last one tried is the last start where
			// the whole pattern still fits before range_find_in.end. For example, with a search
			// range of 0..9 and a 3-item pattern, i runs 0..7, and 7 covers items 7, 8 and 9.
			for(int i = range_find_in.start; i <= range_find_in.end - range_to_find.Count + 1; i++) {
				// Both range ends are inclusive here, so the pattern covers range_to_find.start
				// through range_to_find.end.
				for(int j = range_to_find.start; j <= range_to_find.end; j++) {					
					// The offset j - range_to_find.start lines the first pattern item up with
					// find_in[i].
					if(find_in[i + j - range_to_find.start] != to_find[j])
						goto NotFound;
				}
			
				// The index is absolute within find_in, not relative to range_find_in.start.
				return i;

				// The empty labelled statement lets the inner loop abandon this start position and
				// go on to the next i.
				NotFound: {}
			}								
				
			return -1;
		}

		/// <summary>
		/// Finds occurence of one byte array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(byte[] find_in, Range range_find_in, byte[] to_find) {
			// Convenience overload that searches for the whole of to_find.
			return Find(find_in, range_find_in, to_find, new Range(to_find));
		}

		/// <summary>
		/// Finds occurence of one byte array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <param name="range_to_find">Range of array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(byte[] find_in, byte[] to_find, Range range_to_find) {
			// Convenience overload that searches the whole of find_in.
			return Find(find_in, new Range(find_in), to_find, range_to_find);
		}

		/// <summary>
		/// Finds occurence of one byte array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(byte[] find_in, byte[] to_find) {
			return Find(find_in, new Range(find_in), to_find, new Range(to_find));
		}

		/// <summary>
		/// Finds occurence of one character array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <param name="range_to_find">Range of array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(char[] find_in, Range range_find_in, char[] to_find, Range range_to_find) {
			// Same algorithm as the byte version. An empty range on either side yields -1.
			if(range_find_in.Count == 0 || range_to_find.Count == 0)
				return -1;
						
			// The last start tried is the last one where the pattern fits inside range_find_in,
			// since both range ends are inclusive.
			for(int i = range_find_in.start; i <= range_find_in.end - range_to_find.Count + 1; i++) {
				for(int j = range_to_find.start; j <= range_to_find.end; j++) {					
					// The offset j - range_to_find.start lines the first pattern item up with
					// find_in[i].
					if(find_in[i + j - range_to_find.start] != to_find[j])
						goto NotFound;
				}
			
				// The index is absolute within find_in.
				return i;

				// Target of the goto that moves on to the next start position.
				NotFound: {}
			}								
				
			return -1;
		}

		/// <summary>
		/// Finds occurence of one character array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(char[] find_in, Range range_find_in, char[] to_find) {
			return Find(find_in, range_find_in, to_find, new Range(to_find));
		}

		/// <summary>
		/// Finds occurence of one character array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <param name="range_to_find">Range of array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(char[] find_in, char[] to_find, Range range_to_find) {
			return Find(find_in, new Range(find_in), to_find, range_to_find);
		}

		/// <summary>
		/// Finds occurence of one character array in another within a specified range.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="to_find">Array to search for.</param>
		/// <returns>Index of beginning of the occurence of to_find_in find_in. If to_find_in is not found in find_in, -1 is returned.</returns>
		/// <exception cref="ArgumentNullException">If either find_in or to_find is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If range_find_if or range_find_what is out of either find_if or to_find range.</exception>
		public static int Find(char[] find_in, char[] to_find) {
			return Find(find_in, new Range(find_in), to_find, new Range(to_find));
		}	
		/// <summary>
		/// Finds the first occurence of any of the specified bytes.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search in.</param>
		/// <param name="one_of">Bytes to search for.</param>
		/// <returns>Index of first occurence of any of the one_of bytes, -1 if none are found.</returns>
		public static int FindOneOf(byte[] find_in, Range range_find_in, byte[] one_of) {
			// An empty range yields -1. An empty one_of also yields -1, because the inner loop
			// never matches.
			if(range_find_in.Count == 0)
				return -1;

			// Scanning is in position order, so the result is the earliest position holding any
			// listed byte, whatever order one_of lists them in.
			for(int i = range_find_in.start; i <= range_find_in.end; i++) {
				for(int j = 0; j < one_of.Length; j++) {
					if(find_in[i] == one_of[j])
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Finds the first occurence of any of the specified bytes.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="one_of">Bytes to search for.</param>
		/// <returns>Index of first occurence of any of the one_of bytes, -1 if none are found.</returns>
		public static int FindOneOf(byte[] find_in, byte[] one_of) {
			return FindOneOf(find_in, new Range(find_in), one_of);
		}

		/// <summary>
		/// Finds the first occurence of any of the specified characters.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search in.</param>
		/// <param name="one_of">Characters to search for.</param>
		/// <returns>Index of first occurence of any of the one_of characters, -1 if none are found.</returns>
		public static int FindOneOf(char[] find_in, Range range_find_in, char[] one_of) {
			if(range_find_in.Count == 0)
				return -1;

			// Scanning is in position order, so the result is the earliest position holding any
			// listed character.
			for(int i = range_find_in.start; i <= range_find_in.end; i++) {
				for(int j = 0; j < one_of.Length; j++) {
					if(find_in[i] == one_of[j])
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Finds the first occurence of any of the specified characters.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="one_of">Characters to search for.</param>
		/// <returns>Index of first occurence of any of the one_of characters, -1 if none are found.</returns>
		public static int FindOneOf(char[] find_in, char[] one_of) {
			return FindOneOf(find_in, new Range(find_in), one_of);
		}

		/// <summary>
		/// Finds the first occurence of any of the specified characters.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="range_find_in">Range of array to search in.</param>
		/// <param name="one_of">Characters to search for.</param>
		/// <returns>Index of first occurence of any of the one_of characters, -1 if none are found.</returns>
		public static int FindOneOf(char[] find_in, Range range_find_in, string one_of) {
			if(range_find_in.Count == 0)
				return -1;

			// The string overload behaves the same as the char[] overload, reading one_of by
			// index.
			for(int i = range_find_in.start; i <= range_find_in.end; i++) {
				for(int j = 0; j < one_of.Length; j++) {
					if(find_in[i] == one_of[j])
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Finds the first occurence of any of the specified characters.
		/// </summary>
		/// <param name="find_in">Array to search in.</param>
		/// <param name="one_of">Characters to search for.</param>
		/// <returns>Index of first occurence of any of the one_of characters, -1 if none are found.</returns>
		public static int FindOneOf(char[] find_in, string one_of) {
			return FindOneOf(find_in, new Range(find_in), one_of);
		}

		/// <summary>
		/// Finds upper bound of val in list using binary search.
		/// </summary>
		/// <param name="list">List to search in. The list must be sorted in ascending order.</param>
		/// <param name="val">Value to search for.</param>
		/// <returns>The index of upper bound, the list's count if none was found, -1 if list is empty.</returns>
		/// <exception cref="ArgumentNullException">If list or val is null.</exception>
		public static int upper_bound_index(IList list, IComparable val) {
			if(list == null)
				throw new ArgumentNullException("list");			

			if(val == null)
				throw new ArgumentNullException("val");			
			
			// An empty list gives -1 rather than 0. Callers must treat -1 and list.Count as
			// separate cases.
			if(list.Count == 0)
				return -1;
			
			int count = list.Count, first = 0;
			// This finds the first element strictly greater than val, because equal elements are
			// stepped over by the >= test. For example, in [1, 3, 3, 5] with val 3 the result is
			// 3, and with val 9 it is 4 (list.Count).
			while(count > 0) {
				int step = count / 2, it = first + step;
				if(val.CompareTo(list[it]) >= 0) {					
					first = it + 1;
					// This drops the probed element and everything left of it, which keeps the
					// loop to O(log n) comparisons.
					count -= step + 1;
				}
				else count = step;
			}
				
			return first;
		}

		/// <summary>
		/// Finds upper bound of val in list using binary search.
		/// </summary>
		/// <param name="list">List to search in. The list must be sorted in ascending order.</param>
		/// <param name="val">Value to search for.</param>
		/// <returns>Upper bound value, null if none was found or list is empty</returns>
		/// <exception cref="ArgumentNullException">If list or val is null.</exception>
		public static object upper_bound(IList list, IComparable val) {
			int res = upper_bound_index(list, val);
			// -1 (empty list) and list.Count (no greater element) both map to null.
			if(res == -1 || res >= list.Count)
				return null;
			return list[res];
		}

		/// <summary>
		/// Finds lower bound of val in list using binary search.
		/// </summary>
		/// <param name="list">List to search in. The list must be sorted in ascending order.</param>
		/// <param name="val">Value to search for.</param>
		/// <returns>The index of lower bound, the list's count if none was found, -1 if list is empty.</returns>
		/// <exception cref="ArgumentNullException">If list or val is null.</exception>
		public static int lower_bound_index(IList list, IComparable val) {
			if(list == null)
				throw new ArgumentNullException("list");
			
			if(val == null)
				throw new ArgumentNullException("val");

			if(list.Count == 0)
				return -1;

			int count = list.Count, first = 0;
			// This finds the first element not less than val. For example, in [1, 3, 3, 5] with
			// val 3 the result is 1, and with val 0 it is 0.
			while(count > 0) {
				int step = count / 2, it = first + step;
				// The strict > keeps equal elements in the right half, so the first of several
				// equal values is found.
				if(val.CompareTo(list[it]) > 0) {
					first = it + 1;
					count -= step + 1;
				}
				else count = step;
			}

			return first;
		}

		/// <summary>
		/// Finds lower bound of val in list using binary search.
		/// </summary>
		/// <param name="list">List to search in. The list must be sorted in ascending order.</param>
		/// <param name="val">Value to search for.</param>
		/// <returns>Lower bound value, null if none was found or list is empty</returns>
		/// <exception cref="ArgumentNullException">If list or val is null.</exception>
		public static object lower_bound(IList list, IComparable val) {
			int res = lower_bound_index(list, val);
			// -1 (empty list) and list.Count (every element less than val) both map to null.
			if(res == -1 || res >= list.Count)
				return null;
			return list[res];
		}

		#endregion		
		#region Dealing with even and odd numbers

		/// <summary>
		/// Determines whether the value is even.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is even, false otherwise.</returns>
		public static bool IsEven(uint val) {
			return val % 2 == 0;
		}

		/// <summary>
		/// Determines whether the value is even.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is even, false otherwise.</returns>
		public static bool IsEven(int val) {
			return val % 2 == 0;
		}

		/// <summary>
		/// Determines whether the value is even.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is even, false otherwise.</returns>
		public static bool IsEven(long val) {
			return val % 2 == 0;
		}

		/// <summary>
		/// Determines whether the value is even.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is even, false otherwise.</returns>
		public static bool IsEven(ulong val) {
			return val % 2 == 0;
		}

		/// <summary>
		/// Determines whether the value is odd.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is odd, false otherwise.</returns>
		public static bool IsOdd(uint val) {
			// For unsigned types the remainder is only ever 0 or 1, so == 1 is exact.
			return val % 2 == 1;
		}

		/// <summary>
		/// Determines whether the value is odd.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is odd, false otherwise.</returns>
		public static bool IsOdd(int val) {
			// For int a negative odd value has remainder -1, so the test is != 0 rather than == 1.
			return val % 2 != 0;
		}

		/// <summary>
		/// Determines whether the value is odd.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is odd, false otherwise.</returns>
		public static bool IsOdd(long val) {
			return val % 2 != 0;
		}

		/// <summary>
		/// Determines whether the value is odd.
		/// </summary>
		/// <param name="val">Value to test.</param>
		/// <returns>true if the value is odd, false otherwise.</returns>
		public static bool IsOdd(ulong val) {
			return val % 2 == 1;
		}

		#endregion
		#region Array conversions

		/// <summary>
		/// Converts an array of characters to array of bytes.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <param name="start">Starting index.</param>
		/// <param name="end">Ending index.</param>
		/// <returns>The converted array.</returns>
		public static byte[] CharArrayToByteArray(char[] array, int start, int end) {
			if(array == null)
				throw new ArgumentNullException("array");

			// An empty array returns an empty result before the index checks, whatever start and
			// end are.
			if(array.Length == 0)
				return new byte[0];

			if(start < 0 || start >= array.Length)
				throw new ArgumentException("Start index out of range.", "start");

			// Here end is exclusive, unlike the inclusive Range ends used by Find.
			if(end <= start || end > array.Length)
				throw new ArgumentException("End index out of range.", "end");			

			// Each char takes two bytes, and Buffer.BlockCopy counts offsets and lengths in bytes.
			// For example, start 1 and end 4 copy 6 bytes, beginning at byte 2.
			int bytecount = (end - start) * 2;
			byte[] result = new byte[bytecount];
			Buffer.BlockCopy(array, start * 2, result, 0, bytecount);			 

			return result;
		}

		/// <summary>
		/// Converts an array of characters to array of bytes.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <param name="start">Starting index.</param>
		/// <returns>The converted array.</returns>
		public static byte[] CharArrayToByteArray(char[] array, int start) {
			if(array == null)
				throw new ArgumentNullException("array");
			return CharArrayToByteArray(array, start, array.Length);
		}

		/// <summary>
		/// Converts an array of characters to array of bytes.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <returns>The converted array.</returns>
		public static byte[] CharArrayToByteArray(char[] array) {
			if(array == null)
				throw new ArgumentNullException("array");
			return CharArrayToByteArray(array, 0, array.Length);
		}

		/// <summary>
		/// Converts an array of bytes to array of chars.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <param name="start">Starting index.</param>
		/// <param name="end">Ending index.</param>
		/// <returns>The converted array.</returns>
		public static char[] ByteArrayToCharArray(byte[] array, int start, int end) {
			if(array == null)
				throw new ArgumentNullException("array");

			if(array.Length == 0)
				return new char[0];

			// Here start and end are byte offsets, so BlockCopy can use start directly.
			if(start < 0 || start >= array.Length)
				throw new ArgumentException("Start index out of range.", "start");

			if(end <= start || end > array.Length)
				throw new ArgumentException("End index out of range.", "end");
			
			// Two bytes make one char, so an odd-length slice cannot be converted whole.
			if(Utils.IsOdd(end - start))
				throw new ArgumentException("Array slice's lenght is odd.", "start, end");			

			// For example, bytes 2..8 give 3 chars.
			int length = (end - start)/2;			
			char[] result = new char[length];
			Buffer.BlockCopy(array, start, result, 0, length*2);

			return result;
		}

		/// <summary>
		/// Converts an array of bytes to array of chars.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <param name="start">Starting index.</param>
		/// <returns>The converted array.</returns>
		public static char[] ByteArrayToCharArray(byte[] array, int start) {
			if(array == null)
				throw new ArgumentNullException("array");
			return ByteArrayToCharArray(array, start, array.Length);
		}

		/// <summary>
		/// Converts an array of bytes to array of chars.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <returns>The converted array.</returns>
		public static char[] ByteArrayToCharArray(byte[] array) {
			if(array == null)
				throw new ArgumentNullException("array");
			return ByteArrayToCharArray(array, 0, array.Length);
		}

		#endregion
		#region C strings
		/// <summary>
		/// Determines the length of a zero terminated string.
		/// </summary>
		/// <param name="array">Array to check.</param>
		/// <returns>Lenght of a string.</returns>
		public static int strlen(byte[] array) {
			if(array == null)
				throw new ArgumentNullException("array");
			int length = 0;
			// If no zero byte is present, the result is the full array length.
			for(; length < array.Length; length++) {
				if(array[length] == 0)
					break;
			}

			return length;
		}
		
		/// <summary>
		/// Determines the length of a zero terminated string.
		/// </summary>
		/// <param name="array">Array to check.</param>
		/// <returns>Lenght of a string.</returns>
		public static int strlen(char[] array) {
			if(array == null)
				throw new ArgumentNullException("array");
			int length = 0;
			for(; length < array.Length; length++) {
				if(array[length] == '\0')
					break;
			}

			return length;
		}

		/// <summary>
		/// Determines the length of a zero terminated string.
		/// </summary>
		/// <param name="array">Array to check.</param>
		/// <returns>Lenght of a string.</returns>
		public static unsafe int strlen(byte* array) {
			if(array == null)
				throw new ArgumentNullException("array");
			int length = 0;
			// There is no upper bound, so the memory must contain a zero terminator.
			while(true) {
				if(array[length] == '\0') return length;
				else length++;
			}
		}

		/// <summary>
		/// Determines the length of a zero terminated string.
		/// </summary>
		/// <param name="array">Array to check.</param>
		/// <returns>Lenght of a string.</returns>
		public static unsafe int strlen(char* array) {
			if(array == null)
				throw new ArgumentNullException("array");
			int length = 0;
			// The scan reads 16-bit units until a zero char, so the memory must be terminated.
			while(true) {
				if(array[length] == '\0') return length;
				else length++;
			}
		}

		/// <summary>
		/// Fills a block of memory with a specified value.
		/// </summary>
		/// <param name="buffer">Block of memory to fill.</param>
		/// <param name="value">Value to be set.</param>
		/// <param name="num">Number of bytes to be set to value.</param>
		public static unsafe void memset(void* buffer, byte value, int num) {
			// The fill runs byte by byte, for exactly num bytes. A num of 0 writes nothing.
			byte* ptr = (byte*)buffer;

			while(num-- != 0) *ptr++ = value;
		}
		#endregion
		#region Byte and char arrayes and strings

		/// <summary>
		/// Forms text from a byte array.
		/// </summary>
		/// <param name="array">Array to convert.</param>
		/// <returns>The text.</returns>
		public static string StringFromByteArray(byte[] array) {
			if(array == null)
				throw new ArgumentNullException("array");

			StringBuilder result = new StringBuilder(array.Length);
			for(int i = 0; i < array.Length; i++) {
				// Output stops at the first zero byte, as with a C string.
				if(array[i] == '\0')
					break;
				// Each byte becomes the char with the same code, 0 to 255, with no encoding
				// applied.
				result.Append((char)array[i]);
			}

			return result.ToString();
		}

		/// <summary>
		/// Forms text from a pointer to a zero-terminated array.
		/// </summary>
		/// <param name="array">Pointer to the array to convert.</param>
		/// <returns>The text.</returns>
		public static unsafe string StringFromByteArray(byte* array) {						
			// The length is measured by strlen, so the pointer must reference zero-terminated
			// memory.
			return new string((sbyte*)array, 0, strlen(array), Encoding.ASCII);
		}

		/// <summary>
		/// Forms text from a pointer to an array.
		/// </summary>
		/// <param name="array">Pointer to the array to convert.</param>
		/// <param name="count">Length of the array.</param>
		/// <returns>The text.</returns>
		public static unsafe string StringFromByteArray(byte* array, int count) {						
			return new string((sbyte*)array, 0, count, Encoding.ASCII);
		}

		/// <summary>
		/// Forms text from a pointer to a zero-terminated array.
		/// </summary>
		/// <param name="array">Pointer to the array to convert.</param>
		/// <returns>The text.</returns>
		public static unsafe string StringFromCharArray(char* array) {						
			return new string(array);
		}

		/// <summary>
		/// Forms text from a pointer to an array.
		/// </summary>
		/// <param name="array">Pointer to the array to convert.</param>
		/// <param name="count">Length of the array.</param>
		/// <returns>The text.</returns>
		public static unsafe string StringFromCharArray(char* array, int count) {						
			return new string(array, 0, count);
		}
		
		/// <summary>
		/// Converts string to byte array (for instance a path).
		/// </summary>
		/// <param name="s">String to convert.</param>
		/// <returns>Byte array</returns>
		public static byte[] ByteArrayFromString(string s) {
			if(s == null)
				throw new ArgumentNullException("s");

			byte[] result = new byte[s.Length];

			for(int i = 0; i < s.Length; i++) {
				// The cast keeps only the low 8 bits of each char, so chars above 255 lose
				// information.
				result[i] = (byte)s[i];
			}

			return result;
		}
		#endregion
		#region Methods and delegates	

		/// <summary>
		/// Retrieves function pointer from static delegate.
		/// </summary>
		/// <param name="d">Static delegate.</param>
		/// <returns>Function pointer</returns>
		public static IntPtr GetMethodPtr(Delegate d) {
			if(d == null)
				return IntPtr.Zero;
			// A delegate bound to an instance is rejected, because a raw function pointer carries
			// no target object.
			if(d.Target != null)
				throw new Exception("Delegate has to point on static method!");
		
			return d.Method.MethodHandle.GetFunctionPointer();
		}


		/// <summary>
		/// Gets function pointer from a static method.
		/// </summary>
		/// <param name="mi">Static method</param>
		/// <returns>Function pointer</returns>
		public static IntPtr GetMethodPtr(MethodInfo mi) {
			if(mi == null)
				return IntPtr.Zero;
			if(mi.IsStatic == false)
				throw new Exception("Pointer to non-static method cannot be obtained!");
		
			return mi.MethodHandle.GetFunctionPointer();
		}


		/// <summary>
		/// No args delegate
		/// </summary>
		[ComVisible(false)]
		public delegate void NullaryFunction();
		/// <summary>
		/// One arg delegate
		/// </summary>
		[ComVisible(false)]
		public delegate void UnaryFunction(Object param1);
		/// <summary>
		/// Two args delegate
		/// </summary>
		[ComVisible(false)]
		public delegate void BinaryFunction(Object param1, Object param2);
		/// <summary>
		/// Three args delegate
		/// </summary>
		[ComVisible(false)]
		public delegate void TernaryFunction(Object param1, Object param2, Object param3);


		/// <summary>
		/// No args method
		/// </summary>
		public static void NullaryNop() {}
		/// <summary>
		/// Does nothing.
		/// </summary>		
		public static void UnaryNop(Object param1) {}
		/// <summary>
		/// Does nothing.
		/// </summary>		
		public static void BinaryNop(Object param1, Object param2) {}
		/// <summary>
		/// Does nothing.
		/// </summary>		
		public static void TernaryNop(Object param1, Object param2, Object param3) {}
		

		#endregion
		#region Reflection

		/// <summary>
		/// Gets values of the given attributes applied to the given type
		/// </summary>
		/// <param name="type">Type info</param>
		/// <param name="attributes">Attribute types</param>
		/// <returns>Applied attributes of each given attribute type, null where none is applied</returns>
		public static Attribute[][] QueryForAttributes(Type type, params Type[] attributes) {
			Attribute[][] result = new Attribute[attributes.Length][];			
			// All attributes are fetched once and then filtered per requested type.
			Attribute[] all_attribs = Attribute.GetCustomAttributes(type);
			
			ArrayList rlist = new ArrayList();
			for(int i = 0; i < attributes.Length; i++) {
				// rlist is reused for every requested type, so it is cleared before each pass.
				// ToArray copies it, so earlier results are unaffected.
				rlist.Clear();
				foreach(Attribute attrib in all_attribs) {
					// Matching uses exact type equality, so attributes of derived attribute types
					// are not reported under a base type.
					if(attrib.GetType().Equals(attributes[i]))
						rlist.Add(attrib);
				}
				result[i] = rlist.Count == 0 ? null : (Attribute[])rlist.ToArray(typeof(Attribute));
			}
			return result;
		}

		/// <summary>
		/// Calls Equals() methods of given objects remaining the call order from left to right.
		/// </summary>
		/// <param name="first">Pretends to be called first object.</param>
		/// <param name="second">Pretends to be called second object.</param>
		/// <param name="third">Pretends to be called third object.</param>
		/// <param name="others">Others.</param>
		/// <returns>How would all of these return in case of Equals() method.</returns>
		public static bool Equals(object first, object second, object third, params object[] others) {
			if(!first.Equals(second))
				return false;
			if(!second.Equals(third))
				return false;

			// Every extra object is compared against third, in the order given, and the loop stops
			// at the first mismatch.
			foreach(object o in others) {
				if(!third.Equals(o))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Calls Equals() methods of given objects remaining the call order from left to right.
		/// </summary>
		/// <param name="first">Pretends to be called first object.</param>
		/// <param name="second">Pretends to be called second object.</param>
		/// <param name="third">Pretends to be called third object.</param>
		/// <returns>How would all of these return in case of Equals() method.</returns>
		public static bool Equals(object first, object second, object third) {
			return first.Equals(second) && second.Equals(third);
		}
					

		#endregion
		#region Registry manipulation

		/// <summary>
		/// Gets RegistryKey from RegistryHive type.
		/// </summary>
		/// <param name="hive">RegistryHive</param>
		/// <returns>Proper RegistryKey</returns>
		public static RegistryKey RegistryKeyFromRegistryHive(RegistryHive hive) {
			// Each RegistryHive value maps to the matching static root key in
			// Microsoft.Win32.Registry. Any other value throws.
			switch(hive) {
				case RegistryHive.ClassesRoot: return Registry.ClassesRoot;
					case RegistryHive.CurrentConfig: return Registry.CurrentConfig;
					case RegistryHive.CurrentUser: return Registry.CurrentUser;
					case RegistryHive.DynData: return Registry.DynData;
					case RegistryHive.LocalMachine: return Registry.LocalMachine;
					case RegistryHive.PerformanceData: return Registry.PerformanceData;
					case RegistryHive.Users: return Registry.Users;
					default: throw new ArgumentException("Unsupported hive type.", "hive");
			}
		}

		#endregion
		#region String utilities

		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <param name="list_end">List end string when empty source is provided</param>
		/// <param name="list_begin">List beginning string when empty source is provided</param>
		/// <param name="starting_index">Index to start with.</param>
		/// <param name="count">Strings count.</param>
		/// <returns>Comma separated string.</returns>
		/// <exception cref="ArgumentNullException">If strings or separator is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">If starting index or count is corrupt.</exception>
		public static string FormList(string[] strings, string separator, string list_end, string list_begin, int starting_index, int count) {
			if(strings == null)
				throw new ArgumentNullException("strings");
			if(separator == null)
				throw new ArgumentNullException("separator");
			if(list_end == null)
				throw new ArgumentNullException("list_end");
			if(list_begin == null)
				throw new ArgumentNullException("list_start");
			// An empty source, or a count of zero, gives list_begin followed by list_end.
			if(!Utils.Between(0, starting_index, strings.Length))
				throw new ArgumentException("Out of range.", "starting_index");
			if(!Utils.Between(starting_index, starting_index + count, strings.Length))
				throw new ArgumentException("Out of range.", "count");

			// The capacity is only a size hint and does not limit the output.
			StringBuilder comma_list = new StringBuilder(strings.Length * 16);
			comma_list.Append(list_begin);
			for(int i = starting_index; i < starting_index + count; i++) {
				// The separator goes only between items, never before the first or after the last.
				if(i != starting_index)
					comma_list.Append(separator);

				comma_list.Append(strings[i]);
			}
			comma_list.Append(list_end);

			return comma_list.ToString();
		}

		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <param name="list_end">List end string when empty source is provided</param>
		/// <returns>Comma separated string.</returns>
		/// <exception cref="ArgumentNullException">If strings or separator is null.</exception>
		public static string FormList(string[] strings, string separator, string list_end) {
			if(strings == null)
				throw new ArgumentNullException("strings");

			// The whole array is joined with an empty prefix.
			return FormList(strings, separator, list_end, "", 0, strings.Length);
		}

		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <param name="list_end">List end character when empty source is provided</param>
		/// <returns>Comma separated string.</returns>
		/// <exception cref="ArgumentNullException">If strings is null.</exception>
		public static string FormList(string[] strings, string separator, char list_end) {
			return FormList(strings, separator, list_end.ToString());
		}
		
		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <param name="list_end">List end string when empty source is provided</param>
		/// <returns>Comma separated string.</returns>
		/// <exception cref="ArgumentNullException">If strings or separator is null.</exception>
		public static string FormList(string[] strings, char separator, string list_end) {
			return FormList(strings, separator.ToString(), list_end);
		}

		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <param name="list_end">List end character when empty source is provided</param>
		/// <returns>Comma separated string.</returns>
		public static string FormList(string[] strings, char separator, char list_end) {
			return FormList(strings, separator.ToString(), list_end.ToString());
		}

		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <returns>Comma separated string.</returns>
		public static string FormList(string[] strings, string separator) {
			return FormList(strings, separator, "");
		}

		/// <summary>
		/// Forms comma separated list.
		/// </summary>
		/// <param name="strings">Source.</param>
		/// <param name="separator">Separator.</param>
		/// <returns>Comma separated string.</returns>
		public static string FormList(string[] strings, char separator) {
			return FormList(strings, separator.ToString(), "");
		}

		#endregion
		#region Basic graphics

		/// <summary>
		/// Constructs RGB value from three bytes.
		/// </summary>
		/// <param name="r">Red.</param>		
		/// <param name="g">Green.</param>
		/// <param name="b">Blue.</param>
		/// <returns>RGB.</returns>
		public static int RGB(byte r, byte g, byte b) {
			// Red sits in the low byte and blue in the third byte. For example, r 0x12, g 0x34 and
			// b 0x56 give 0x563412.
			return (b << 8 | g) << 8 | r;
		}

		/// <summary>
		/// Constructs RGB value from three bytes.
		/// </summary>
		/// <param name="r">Red.</param>		
		/// <param name="g">Green.</param>
		/// <param name="b">Blue.</param>
		/// <returns>RGB.</returns>
		public static int RGB(int r, int g, int b) {
			// Only the low 8 bits of each component are kept. For example, 0x1FF becomes 0xFF.
			return RGB((byte)(r & 0xFF), (byte)(g & 0xFF), (byte)(b & 0xFF));
		}

		/// <summary>
		/// Converts Windows.Drawing.Color to Utils.RGB.
		/// </summary>
		/// <param name="color">Windows.Drawing.Color value.</param>
		/// <returns>Utils.RGB.</returns>
		public static int RGB(Color color) {
			return RGB(color.R, color.G, color.B);
		}
		
		/// <summary>
		/// Gets R (red) component of RGB.
		/// </summary>
		/// <param name="rgb">RGB.</param>
		/// <returns>Red.</returns>
		public static byte GetRValue(int rgb) {
			return (byte)(rgb & 0xFF);
		}

		/// <summary>
		/// Gets G (green) component of RGB.
		/// </summary>
		/// <param name="rgb">RGB.</param>
		/// <returns>Green.</returns>
		public static byte GetGValue(int rgb) {
			return (byte)((rgb >> 8) & 0xFF);
		}

		/// <summary>
		/// Gets B (blue) component of RGB.
		/// </summary>
		/// <param name="rgb">RGB.</param>
		/// <returns>Blue.</returns>
		public static byte GetBValue(int rgb) {
			// Blue is read from bits 16 to 23, mirroring how RGB packs it.
			return (byte)((rgb >> 16) & 0xFF);
		}

		/// <summary>
		/// Converts RGB to Windows.Drawing.Color.
		/// </summary>
		/// <param name="rgb">RGB.</param>
		/// <returns>Windows.Drawing.Color.</returns>
		public static Color ColorFromRGB(int rgb) {
			// The result is fully opaque, because the three-argument FromArgb sets alpha to 255.
			return Color.FromArgb(GetRValue(rgb), GetGValue(rgb), GetBValue(rgb));
		}

		#endregion
		#region Comparison

		/// <summary>
		/// Determines whether the value is between [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>True if between, false otherwise.</returns>
		public static bool Between(int left, int value, int right) {
			return left <= value && value <= right;
		}

		/// <summary>
		/// Determines whether the value is between [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>True if between, false otherwise.</returns>
		public static bool Between(uint left, uint value, uint right) {
			return left <= value && value <= right;
		}

		/// <summary>
		/// Determines whether the value is between [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>True if between, false otherwise.</returns>
		public static bool Between(long left, long value, long right) {
			return left <= value && value <= right;
		}

		/// <summary>
		/// Determines whether the value is between [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>True if between, false otherwise.</returns>
		public static bool Between(ulong left, ulong value, ulong right) {
			return left <= value && value <= right;
		}

		/// <summary>
		/// Determines whether the value is between [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>True if between, false otherwise.</returns>
		public static bool Between(float left, float value, float right) {
			return left <= value && value <= right;
		}

		/// <summary>
		/// Determines whether the value is between [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>True if between, false otherwise.</returns>
		public static bool Between(double left, double value, double right) {
			return left <= value && value <= right;
		}		

		#endregion
		#region Saturating

		/// <summary>
		/// Clips the value to [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>Clipped value.</returns>
		public static int Saturate(int left, int value, int right) {
			// A value equal to left returns left, which is the same result as returning the value.
			if(value <= left)
				return left;
			if(value > right)
				return right;
			return value;
		}

		/// <summary>
		/// Clips the value to [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>Clipped value.</returns>
		public static uint Saturate(uint left, uint value, uint right) {
			if(value <= left)
				return left;
			if(value > right)
				return right;
			return value;
		}

		/// <summary>
		/// Clips the value to [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>Clipped value.</returns>
		public static long Saturate(long left, long value, long right) {
			if(value <= left)
				return left;
			if(value > right)
				return right;
			return value;
		}

		/// <summary>
		/// Clips the value to [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>Clipped value.</returns>
		public static ulong Saturate(ulong left, ulong value, ulong right) {
			if(value <= left)
				return left;
			if(value > right)
				return right;
			return value;
		}

		/// <summary>
		/// Clips the value to [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>Clipped value.</returns>
		public static float Saturate(float left, float value, float right) {
			if(value <= left)
				return left;
			if(value > right)
				return right;
			return value;
		}

		/// <summary>
		/// Clips the value to [left, right].
		/// </summary>		
		/// <param name="left">Left-limit value.</param>
		/// <param name="value">Value to test.</param>
		/// <param name="right">Right-limit value.</param>
		/// <returns>Clipped value.</returns>
		public static double Saturate(double left, double value, double right) {
			if(value <= left)
				return left;
			if(value > right)
				return right;
			return value;
		}
		#endregion
		#region StringCollection

		/// <summary>
		/// Creates StringCollection from given strings.
		/// </summary>
		/// <param name="strs">Strings.</param>
		/// <returns>StringCollection.</returns>
		public static StringCollection CreateStringCollection(params string[] strs) {
			StringCollection list = new StringCollection();
			list.AddRange(strs);
			return list;
		}

		/// <summary>
		/// Creates StringCollection from given string representations.
		/// </summary>
		/// <param name="objs">Objects.</param>
		/// <returns>StringCollection.</returns>
		public static StringCollection CreateStringCollection(params object[] objs) {
			StringCollection list = new StringCollection();
			foreach(object o in objs) {
				list.Add(o.ToString());
			}
			return list;
		}
		#endregion
		#region TreeNode and TreeView utils

		/// <summary>
		/// Gets treeview's nodes full path.
		/// </summary>
		/// <param name="node">Node.</param>
		/// <param name="separator">Separator.</param>
		/// <returns>Full path.</returns>
		public static string GetFullPath(TreeNode node, string separator) {
			if(node == null)
				throw new ArgumentNullException("node");
			if(separator == null)
				throw new ArgumentNullException("separator");

			StringBuilder sb = new StringBuilder();
			sb.Append(node.Text);
			while(node.Parent != null) {
				node = node.Parent;
				// Ancestors with empty or null text are skipped, so no empty segment or doubled
				// separator appears.
				if(node.Text != null && node.Text.Length > 0) {
					// Each ancestor is prepended, so the path reads from root to node. For
					// example, the result looks like "Root\Child\Leaf".
					sb.Insert(0, node.Text + separator);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Gets treeview's nodes full path.
		/// </summary>
		/// <param name="node">Node.</param>
		/// <param name="separator">Separator.</param>
		/// <returns>Full path.</returns>
		public static string GetFullPath(TreeNode node, char separator) {			
			return GetFullPath(node, separator.ToString());
		}
		
		/// <summary>
		/// Finds tree node by its path.
		/// </summary>
		/// <param name="tree">TreeView to search in.</param>
		/// <param name="path">Path to the node.</param>
		/// <returns>TreeNode.</returns>
		public static TreeNode FindNode(TreeView tree, string path) {
			if(tree == null)
				throw new ArgumentNullException("tree");
			if(path == null)
				throw new ArgumentNullException("path");		

			TreeNodeCollection current_nodes = tree.Nodes;
			TreeNode last = null;			

			// Only the first character of PathSeparator is used to split the path.
			foreach(string node_str in path.Split(tree.PathSeparator[0])) {
				if(current_nodes == null)
					return null;

				last = null;
				// When siblings share the same text, the first one in collection order is
				// followed.
				foreach(TreeNode node in current_nodes) {
					if(node.Text == node_str) {
						last = node;						
						current_nodes = node.Nodes;
						break;
					}					
				}

				// Any segment with no matching child ends the search with null.
				if(last == null)
					return null;
			}

			return last;
		}

		#endregion
		#region Winapi
		/// <summary>Combines two shorts into an unsigned integer.</summary>
		/// <param name="low">Low bytes.</param>
		/// <param name="high">High bytes.</param>
		/// <returns>Unsigned integer.</returns>
		public static uint MAKELONG(ushort low, ushort high) {
			// For example, low 0x1234 and high 0xABCD give 0xABCD1234.
			return (uint)(low | (high << 16)); 
		}

		/// <summary>Combines two unsigned integers into an unsigned integer.</summary>
		/// <param name="low">Low bytes.</param>
		/// <param name="high">High bytes.</param>
		/// <returns>Unsigned integer.</returns>
		public static uint MAKELONG(uint low, uint high) {
			// Only the low 16 bits of low are kept. The high bits of high shift out beyond bit 31.
			return ((low & 0xFFFF) | (high << 16)); 
		}

		/// <summary>Combines two shorts into an integer.</summary>
		/// <param name="low">Low bytes.</param>
		/// <param name="high">High bytes.</param>
		/// <returns>Integer.</returns>
		public static int MAKELONG(short low, short high) {
			// Masking low stops a negative short from sign-extending into the high word. For
			// example, low -1 gives 0x0000FFFF, not -1.
			return (low & 0xFFFF) | (high << 16); 
		}

		/// <summary>Combines two integers into an integer.</summary>
		/// <param name="low">Low bytes.</param>
		/// <param name="high">High bytes.</param>
		/// <returns>Integer.</returns>
		public static int MAKELONG(int low, int high) {
			return (low & 0xFFFF) | (high << 16); 
		}

		/// <summary>Combines two bytes into an unsigned short.</summary>
		/// <param name="low">Low byte.</param>
		/// <param name="high">High byte.</param>
		/// <returns>Unsigned short.</returns>
		public static ushort MAKEWORD(byte low, byte high) {
			return (ushort)(low | (high << 8)); 
		}

		/// <summary>Combines two unsigned integers into an unsigned integer.</summary>
		/// <param name="low">Low bytes.</param>
		/// <param name="high">High bytes.</param>
		/// <returns>Unsigned integer.</returns>
		public static uint MAKEWORD(uint low, uint high) {
			return ((low & 0xFF) | ((high & 0xFF) << 8)); 
		}

		/// <summary>Combines two bytes into a short.</summary>
		/// <param name="low">Low byte.</param>
		/// <param name="high">High byte.</param>
		/// <returns>Short.</returns>
		public static short MAKEWORD(sbyte low, sbyte high) {
			return (short)((low & 0xFF) | ((high & 0xFF) << 8)); 
		}

		/// <summary>Combines two integers into a word.</summary>
		/// <param name="low">Low byte.</param>
		/// <param name="high">High byte.</param>
		/// <returns>Word as an integer.</returns>
		public static int MAKEWORD(int low, int high) {
			// The final mask keeps the result within 16 bits even for large or negative high.
			return ((low & 0xFF) | (high << 8)) & 0xFFFF; 
		}

		/// <summary>Retrieves low word of dword.</summary>
		public static int LOWORD(int word) {
			return (word & 0xFFFF); 
		}

		/// <summary>Retrieves low word of dword.</summary>
		public static uint LOWORD(uint word) {
			return (uint)(word & 0xFFFF); 
		}

		/// <summary>Retrieves high word of dword.</summary>
		public static int HIWORD(int word) {
			// The shift on int is arithmetic, so the mask strips the copied sign bits. For
			// example, -1 gives 0xFFFF.
			return (word >> 16) & 0xFFFF; 
		}

		/// <summary>Retrieves high word of dword.</summary>
		public static uint HIWORD(uint word) {
			// A logical shift on uint already leaves only the top 16 bits.
			return word >> 16; 
		}

		/// <summary>Retrieves low byte of word.</summary>
		public static int LOBYTE(int word) {
			return word & 0xFF;
		}

		/// <summary>Retrieves low byte of word.</summary>
		public static uint LOBYTE(uint word) {
			return (uint)(word & 0xFF);
		}

		/// <summary>Retrieves high byte of word.</summary>
		public static int HIBYTE(int word) {
			return (word >> 8) & 0xFF;
		}

		/// <summary>Retrieves high byte of word.</summary>
		public static uint HIBYTE(uint word) {
			return (word >> 8) & 0xFF;
		}		

		#endregion
		#region Arrays
		
		/// <summary>
		/// Performs deep copy of arrayes using reflections.
		/// </summary>
		/// <param name="array">Source array with objects.</param>
		/// <returns>Deep copy of array.</returns>
		public static object[] DeepArrayCopy(object[] array) {
			if(array == null)
				return null;

			// MemberwiseClone is protected, so it is reached through reflection to clone objects
			// that do not implement ICloneable.
			MethodInfo method = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			// Array.Clone copies references only. Each element is then replaced below by its own
			// copy.
			object[] copy = (object[])array.Clone();
			for(int i = 0; i < copy.Length; i++) {
				// Null elements stay null.
				if(copy[i] != null) {
					// ICloneable is preferred, so a type controls its own copy. Otherwise
					// MemberwiseClone copies one level of fields.
					ICloneable icloneable = copy[i] as ICloneable;
					if(icloneable != null)
						copy[i] = icloneable.Clone();
					else copy[i] = method.Invoke(copy[i], null);
				}
			}

			return copy;
		}


		/// <summary>
		/// Compares to arrayes via equality of elements.
		/// </summary>
		/// <param name="first">First array.</param>
		/// <param name="second">Second array.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public static bool AreArraysEqual(Array first, Array second) {
			if(first == null && second == null)
				return true;

			if(first == null || second == null)
				return false;

			// When both arguments are the same array, the method returns true without comparing
			// elements.
			if(first == second)
				return true;

			if(first.Length != second.Length)
				return false;
					
			for(int i = 0; i < first.Length; i++) {
				// object.Equals accepts null on either side, so null elements compare equal only
				// to null.
				if(!object.Equals(first.GetValue(i), second.GetValue(i)))
					return false;
			}

			return true;
		}

		#endregion
		#region Stuff

		/// <summary>
		/// Disables a singleton-checked group of checkboxes
		/// </summary>
		/// <param name="checks">Checks.</param>
		public static void DisableCheckedSingleton(params CheckBox[] checks) {
			CheckBox checked_box = null;
			bool singleton = true;

			// The scan stops at the second checked box. After that, no box counts as the only one
			// checked.
			foreach(CheckBox cb in checks) {
				if(cb.Checked) {
					if(checked_box != null) {
						singleton = false;
						break;
					}

					checked_box = cb;
				}									
			}

			foreach(CheckBox cb in checks) {
				// Only the single checked box is disabled, so the last selection cannot be
				// cleared. With none or several checked, every box is enabled.
				cb.Enabled = !(singleton && checked_box == cb);				
			}			
		}

		/// <summary>
		/// Returns ordinal suffix for a value.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Ordinal suffix</returns>
		public static string GetOrdinalSuffix(uint value) {
			// The teens 11, 12 and 13 (and 111 and so on) are not listed, so they fall to "th".
			// For example, 112 gives "th" and 122 gives "nd".
			switch((value) % 100) {
				case 1: case 21: case 31: case 41: case 51: case 61: case 71: case 81: case 91: return "st";
				case 2: case 22: case 32: case 42: case 52: case 62: case 72: case 82: case 92: return "nd";
				case 3: case 23: case 33: case 43: case 53: case 63: case 73: case 83: case 93: return "rd";
				default: return "th";
			}
		}

		/// <summary>
		/// Returns the current time in miliseconds.
		/// </summary>
		public static ulong Ticks {
			get {
				// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. This is
				// local clock time, so it can jump when the clock or time zone changes.
				return (ulong)(DateTime.Now.Ticks / 10000);
			}
		}

		/// <summary>
		/// Surrounds each string with double quotes.
		/// </summary>
		/// <param name="s">String to quote.</param>
		public static string DoubleQuoteString(string s) {
			// An empty char array makes TrimStart and TrimEnd trim whitespace. A string already
			// wrapped in quotes, apart from surrounding whitespace, is returned unchanged.
			if(s.TrimStart(new char[] {}).StartsWith("\"") && s.TrimEnd(new char[] {}).EndsWith("\"")) {
				return s;
			}
			else return "\"" + s + "\"";
		}		
		#endregion
	}

}
