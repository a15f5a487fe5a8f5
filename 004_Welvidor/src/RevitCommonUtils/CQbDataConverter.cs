using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Welvidor.RevitCommonUtils
{
	/// <summary>
	///  Provides hex string to byte data conversion.
	///  Also vice versa byte data to hex string conversion
	/// </summary>
	public class CQbDataConverter
	{
		private ReadOnlyCollection<Byte> m_bytes;

		/// <summary>
		/// Constructor, wraps given byte array.
		/// </summary>
		/// <param name="bytes">Input byte array</param>
		public CQbDataConverter(IList<Byte> bytes)
		{
			m_bytes = new ReadOnlyCollection<Byte>(bytes);
		}

		/// <summary>
		/// Constructor, converts given hex string into byte array.
		/// </summary>
		/// <param name="hex">Hex string for conversion</param>
		/// <exception cref="System.ArgumentException">Thrown when given valus was null or given string has odd number of characters.</exception>
		/// <see cref="stringToByteArrayFastest"/>
		public CQbDataConverter(string hex)
		{
			if (hex == null)
			{
				throw new ArgumentException("Given hex was null", "hex");
			}
			m_bytes = new ReadOnlyCollection<Byte>(stringToByteArrayFastest(hex));
		}

		/// <summary>
		/// Accessor for converted byte array
		/// </summary>
		public IList<Byte> bytes
		{
			get
			{
				return m_bytes;
			}
		}

		/// <summary>
		/// Returns hex representation of iinternally held byte array.
		/// </summary>
		/// <returns>Byte array as hex string</returns>
		public override string ToString()
		{
			StringBuilder hex = new StringBuilder(m_bytes.Count << 1);

			for (int i = 0; i < m_bytes.Count; i++)
			{
				hex.Append(m_bytes[i].ToString("X2"));
			}

			return hex.ToString();
		}

		/// <summary>
		/// Converts given hex string to byte array.
		/// </summary>
		private static List<byte> stringToByteArrayFastest(string hex)
		{
			List<byte> binary = null;

			if ((hex.Length % 2) == 1)
			{
				throw new System.ArgumentException("The binary key cannot have an odd number of digits", "hex");
			}

			binary = new List<byte>(hex.Length >> 1);

			for (int i = 0; i < (hex.Length >> 1); ++i)
			{
				binary.Add((byte)((getHexVal(hex[i << 1]) << 4) + (getHexVal(hex[(i << 1) + 1]))));
			}

			return binary;
		}

		private static int getHexVal([MarshalAs(UnmanagedType.U2)] char hex)
		{
			int val = (int)hex;
			return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
		}
	}
}
