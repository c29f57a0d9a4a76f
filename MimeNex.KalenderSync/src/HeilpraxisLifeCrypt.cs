/*
 * Encodes and decodes strings by shifting each character's Encoding.Default byte by the key byte
 * at the same position, with the key repeating. Decode subtracts what Encode added.
 */
namespace MimeNex.KalenderSync
{
	using System.Collections.Generic;
	using System.Text;

	internal class HeilpraxisLifeCrypt
	{
		private const string Key = "<crypt-key>";

		private List<int> keyValues;

		public HeilpraxisLifeCrypt()
		{
			this.keyValues = new List<int>();
			foreach (char c in HeilpraxisLifeCrypt.Key)
			{
				// The key bytes are computed once. Position n uses keyValues[Overflow(n, count) -
				// 1].
				this.keyValues.Add(this.GetInteger(c));
			}
		}

		public string Encode(string str)
		{
			var stringBuilder = new StringBuilder();
			int num = 1;
			foreach (char c in str)
			{
				// Positions are 1-based. With a three-byte key, position 5 wraps to 2 and uses the
				// second key byte.
				int integer = this.GetInteger(c) + this.keyValues[this.Overflow(num, this.keyValues.Count) - 1];
				// Sums above 255 are reduced by 255; for example, 300 becomes 45.
				stringBuilder.Append(this.GetChar(this.Overflow(integer, 255)));
				num++;
			}
			return stringBuilder.ToString();
		}

		public string Decode(string str)
		{
			var stringBuilder = new StringBuilder();
			int num = 1;
			foreach (char c in str)
			{
				int num2 = this.GetInteger(c) - this.keyValues[this.Overflow(num, this.keyValues.Count) - 1];
				// Negative differences are raised by 255, undoing the reduction in Encode.
				stringBuilder.Append(this.GetChar((num2 >= 0) ? num2 : (num2 + 255)));
				num++;
			}
			return stringBuilder.ToString();
		}

		private int GetInteger(char c)
		{
			return Encoding.Default.GetBytes(new char[] { c })[0];
		}

		private char GetChar(int integer)
		{
			return Encoding.Default.GetChars(new byte[] { (byte)integer })[0];
		}

		/// <summary>
		/// Repeated subtraction brings a positive index into the range 1 to limit.
		/// </summary>
		private int Overflow(int index, int limit)
		{
			while (index > limit)
			{
				index -= limit;
			}
			return index;
		}
	}
}
