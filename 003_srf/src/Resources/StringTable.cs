/*
 * Keeps a fixed table of masked bytes, unmasks it in place once in the static constructor, and
 * hands out UTF-8 strings cut from it at fixed offsets and lengths. Each GetStringN accessor reads
 * its own slot in a 15-entry cache and calls initstr only while that slot is still null. The
 * commands in the srf namespace take their names and console messages from these accessors.
 */
using System.Runtime.InteropServices;

namespace Resources
{
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class StringTable
	{
		/// <summary>
		/// Holds masked bytes only inside the static constructor. Afterwards it holds the unmasked
		/// UTF-8 bytes that initstr slices, and the runtime runs that constructor before any
		/// accessor can read them.
		/// </summary>
		internal static readonly byte[] encodedBytes = null;

		/// <summary>
		/// One slot per accessor, indexed by the accessor's number. A null slot means that string
		/// has not been built yet.
		/// </summary>
		internal static readonly string[] cachedStrings = null;

		static StringTable()
		{
			cachedStrings = new string[15];
			encodedBytes = new byte[]
			{
				208, 195, 199, 199, 201, 214, 197, 195, 197, 208, 200, 212, 212, 210, 194, 196,
				82, 60, 18, 92, 52, 23, 89, 53, 53, 85, 61, 19, 83, 0, 6, 80, 22, 35, 96, 54, 30, 103, 45, 1, 102, 59, 45, 98, 6, 5,
				109, 17, 3, 115, 55, 54, 113, 35, 6, 123, 5, 51, 118, 34, 3, 114, 58, 28, 2, 72, 109, 0, 82, 79, 10, 77, 101, 10, 114, 72, 3, 74, 116, 10, 70, 119,
				16, 86, 73, 27, 71, 88, 21, 93, 81, 22, 102, 113, 17, 100, 82, 35, 114, 98, 42, 116, 113, 37, 125, 83, 40, 96, 74, 231, 150, 173, 179, 181, 183, 58, 94, 93,
				52, 90, 120, 54, 90, 121, 51, 95, 83, 51, 167, 137, 205, 158, 156, 202, 188, 130, 199, 169, 136, 194, 166, 165,
				118, 77, 83, 85, 87, 111, 87, 90, 75,
				111, 90, 90, 94, 94, 96, 94, 81, 66, 122, 100, 122, 125,
				88, 102, 105, 122, 114, 108, 114, 117,
				75, 67, 77, 70, 118, 114, 125, 119, 106,
				77, 85, 94, 90, 86, 84, 88, 66,
				86, 114, 109, 41, 4, 6, 29, 28, 0, 0, 47, 3, 17,
				130, 231, 244, 71, 129, 237, 253, 157, 245, 219, 154, 199, 198, 93,
				150, 203, 221,
				153, 253, 198,
				156, 242, 224, 174, 194, 225, 171, 199, 203, 171, 207, 225, 165, 246, 244, 162, 197, 217, 188, 246, 250, 186, 222, 221,
				38, 36, 33, 33, 54, 62, 48, 49
			};
			// Each byte is XORed with its own position and with 170, so a byte decodes correctly
			// only at its original index. Inserting or reordering bytes without masking them again
			// would corrupt every string after the change.
			for (int index = 0; index < encodedBytes.Length; index++)
			{
				encodedBytes[index] = (byte)(encodedBytes[index] ^ index ^ 170);
			}
		}

		/// <summary>
		/// Builds a string from len bytes starting at off, stores it in slot idx, and returns it.
		/// The accessors' slices follow one another with no gap, from 0 through 254, so changing
		/// one length shifts every later offset.
		/// </summary>
		private static string initstr(int idx, int off, int len)
		{
			string text = global::System.Text.Encoding.UTF8.GetString(encodedBytes, off, len);
			cachedStrings[idx] = text;
			return text;
		}

		public static string GetString0()
		{
			// The ?? operator returns the cached string once it exists, so a slice is decoded only
			// on the first call that finds its slot empty.
			return cachedStrings[0] ?? initstr(0, 0, 16);
		}

		public static string GetString1()
		{
			return cachedStrings[1] ?? initstr(1, 16, 30);
		}

		public static string GetString2()
		{
			return cachedStrings[2] ?? initstr(2, 46, 72);
		}

		public static string GetString3()
		{
			return cachedStrings[3] ?? initstr(3, 118, 24);
		}

		public static string GetString4()
		{
			return cachedStrings[4] ?? initstr(4, 142, 9);
		}

		public static string GetString5()
		{
			return cachedStrings[5] ?? initstr(5, 151, 13);
		}

		public static string GetString6()
		{
			return cachedStrings[6] ?? initstr(6, 164, 8);
		}

		public static string GetString7()
		{
			return cachedStrings[7] ?? initstr(7, 172, 9);
		}

		public static string GetString8()
		{
			return cachedStrings[8] ?? initstr(8, 181, 8);
		}

		public static string GetString9()
		{
			return cachedStrings[9] ?? initstr(9, 189, 13);
		}

		public static string GetString10()
		{
			return cachedStrings[10] ?? initstr(10, 202, 14);
		}

		public static string GetString11()
		{
			return cachedStrings[11] ?? initstr(11, 216, 3);
		}

		public static string GetString12()
		{
			return cachedStrings[12] ?? initstr(12, 219, 3);
		}

		public static string GetString13()
		{
			return cachedStrings[13] ?? initstr(13, 222, 24);
		}

		public static string GetString14()
		{
			// This is the last slice, covering bytes 246 to 253.
			return cachedStrings[14] ?? initstr(14, 246, 8);
		}

	}
}
