/*
 * Computes an MD5 digest of the byte buffer held by HashCalculator, recomputing it whenever the
 * data is replaced and raising events before and after. PadMessage appends the marker byte, zero
 * fill and bit length. ComputeHash then walks 64-byte blocks, with LoadBlockWords filling the
 * shared words array that ProcessBlock's four rounds read. Md5State carries the four running words
 * and renders them through BitOps.ReverseBytes.
 */
using System;

/// <summary>
/// MD5 state words
/// </summary>
public sealed class Md5State
{
	public uint StateA;
	public uint StateB;
	public uint StateC;
	public uint StateD;

	/// <summary>
	/// Starts from the standard MD5 initial words; ComputeHash creates a fresh instance for each
	/// hash, so no state carries over between inputs.
	/// </summary>
	public Md5State()
	{
		StateA = 0x67452301u;
		StateB = 0xEFCDAB89u;
		StateC = 0x98BADCFEu;
		StateD = 0x10325476u;
	}

	public override string ToString()
	{
		// Each word is byte-reversed because MD5 emits its state little-endian, e.g. 0x67452301
		// becomes 0x01234567, so the text follows digest byte order A, B, C, D.
		return BitOps.ReverseBytes(StateA).ToString(StringTable.Get(286204430))
			+ BitOps.ReverseBytes(StateB).ToString(StringTable.Get(286204430))
			+ BitOps.ReverseBytes(StateC).ToString(StringTable.Get(286204430))
			+ BitOps.ReverseBytes(StateD).ToString(StringTable.Get(286204430));
	}
}

/// <summary>
/// MD5 digest of a byte buffer
/// </summary>
public sealed class HashCalculator
{
	public delegate void HashCompletedHandler(object sender, HashCompletedEventArgs e);
	public delegate void DataChangedHandler(object sender, DataEventArgs e);

	/// <summary>
	/// The 64 per-step additive constants; the step methods index them by a 1-based step number,
	/// hence i - 1.
	/// </summary>
	private static readonly uint[] SineConstants = new uint[]
	{
		0xD76AA478u, 0xE8C7B756u, 0x242070DBu, 0xC1BDCEEEu, 0xF57C0FAFu, 0x4787C62Au, 0xA8304613u, 0xFD469501u,
		0x698098D8u, 0x8B44F7AFu, 0xFFFF5BB1u, 0x895CD7BEu, 0x6B901122u, 0xFD987193u, 0xA679438Eu, 0x49B40821u,
		0xF61E2562u, 0xC040B340u, 0x265E5A51u, 0xE9B6C7AAu, 0xD62F105Du, 0x02441453u, 0xD8A1E681u, 0xE7D3FBC8u,
		0x21E1CDE6u, 0xC33707D6u, 0xF4D50D87u, 0x455A14EDu, 0xA9E3E905u, 0xFCEFA3F8u, 0x676F02D9u, 0x8D2A4C8Au,
		0xFFFA3942u, 0x8771F681u, 0x6D9D6122u, 0xFDE5380Cu, 0xA4BEEA44u, 0x4BDECFA9u, 0xF6BB4B60u, 0xBEBFBC70u,
		0x289B7EC6u, 0xEAA127FAu, 0xD4EF3085u, 0x04881D05u, 0xD9D4D039u, 0xE6DB99E5u, 0x1FA27CF8u, 0xC4AC5665u,
		0xF4292244u, 0x432AFF97u, 0xAB9423A7u, 0xFC93A039u, 0x655B59C3u, 0x8F0CCC92u, 0xFFEFF47Du, 0x85845DD1u,
		0x6FA87E4Fu, 0xFE2CE6E0u, 0xA3014314u, 0x4E0811A1u, 0xF7537E82u, 0xBD3AF235u, 0x2AD7D2BBu, 0xEB86D391u
	};

	/// <summary>
	/// The current block as sixteen words, written by LoadBlockWords and read by the step methods,
	/// so a block must be loaded before each ProcessBlock call.
	/// </summary>
	private uint[] words = new uint[16];
	private Md5State digestState;
	private byte[] data;

	private event DataChangedHandler dataChanged;
	private event HashCompletedHandler hashComputed;

	public HashCalculator()
	{
		// Hashing the empty string here means digestState is set before any GetHashString call.
		SetDataFromString(string.Empty);
	}

	public void AddDataChangedHandler(DataChangedHandler handler)
	{
		dataChanged += handler;
	}

	public void RemoveDataChangedHandler(DataChangedHandler handler)
	{
		dataChanged -= handler;
	}

	public void AddHashComputedHandler(HashCompletedHandler handler)
	{
		hashComputed += handler;
	}

	public void RemoveHashComputedHandler(HashCompletedHandler handler)
	{
		hashComputed -= handler;
	}

	public string GetDataAsString()
	{
		char[] chars = new char[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			chars[i] = (char)data[i];
		}
		return new string(chars);
	}

	public void SetDataFromString(string text)
	{
		// Subscribers to dataChanged see the new text before the data and hash are replaced;
		// hashComputed fires only after both.
		if (dataChanged != null)
		{
			dataChanged(this, new DataEventArgs(text));
		}
		data = new byte[text.Length];
		for (int i = 0; i < text.Length; i++)
		{
			// Only the low 8 bits of each char are kept.
			data[i] = (byte)text[i];
		}
		digestState = ComputeHash();
		if (hashComputed != null)
		{
			hashComputed(this, new HashCompletedEventArgs(text, digestState.ToString()));
		}
	}

	public byte[] GetDataBytes()
	{
		// Returns a copy so callers cannot change the hashed bytes without going through SetData.
		byte[] copy = new byte[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			copy[i] = data[i];
		}
		return copy;
	}

	public void SetData(byte[] bytes)
	{
		if (dataChanged != null)
		{
			dataChanged(this, new DataEventArgs(bytes));
		}
		data = new byte[bytes.Length];
		for (int i = 0; i < bytes.Length; i++)
		{
			data[i] = bytes[i];
		}
		digestState = ComputeHash();
		if (hashComputed != null)
		{
			hashComputed(this, new HashCompletedEventArgs(bytes, digestState.ToString()));
		}
	}

	public string GetHashString()
	{
		return digestState.ToString();
	}

	private Md5State ComputeHash()
	{
		Md5State state = new Md5State();
		byte[] padded = PadMessage();
		// The padded length is a multiple of 64 bytes, so the block count is Length / 64; a 3-byte
		// input pads to 64 bytes and runs one block.
		uint wordCount = (uint)(padded.Length * 8) / 32u;
		for (uint block = 0; block < wordCount / 16u; block++)
		{
			LoadBlockWords(padded, block);
			ProcessBlock(ref state.StateA, ref state.StateB, ref state.StateC, ref state.StateD);
		}
		return state;
	}

	private void StepF(ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i)
	{
		a = b + BitOps.RotateLeft(a + ((b & c) | (~b & d)) + words[k] + SineConstants[i - 1], s);
	}

	private void StepG(ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i)
	{
		a = b + BitOps.RotateLeft(a + ((b & d) | (c & ~d)) + words[k] + SineConstants[i - 1], s);
	}

	private void StepH(ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i)
	{
		a = b + BitOps.RotateLeft(a + (b ^ c ^ d) + words[k] + SineConstants[i - 1], s);
	}

	private void StepI(ref uint a, uint b, uint c, uint d, uint k, ushort s, uint i)
	{
		a = b + BitOps.RotateLeft(a + (c ^ (b | ~d)) + words[k] + SineConstants[i - 1], s);
	}

	/// <summary>
	/// Runs four 16-step rounds on one block, rotating which of a, b, c, d each step updates; k
	/// picks the message word and the last argument is the 1-based step number.
	/// </summary>
	private void ProcessBlock(ref uint a, ref uint b, ref uint c, ref uint d)
	{
		uint originalA = a;
		uint originalB = b;
		uint originalC = c;
		uint originalD = d;

		for (uint j = 0; j < 16; j += 4)
		{
			StepF(ref a, b, c, d, j, 7, j + 1);
			StepF(ref d, a, b, c, j + 1, 12, j + 2);
			StepF(ref c, d, a, b, j + 2, 17, j + 3);
			StepF(ref b, c, d, a, j + 3, 22, j + 4);
		}
		for (uint j = 0; j < 16; j += 4)
		{
			// Round two takes message word (5n + 1) mod 16 for step n; with j = 4, the first call
			// uses word 5 and constant 21.
			StepG(ref a, b, c, d, (1 + 5 * j) % 16, 5, j + 17);
			StepG(ref d, a, b, c, (6 + 5 * j) % 16, 9, j + 18);
			StepG(ref c, d, a, b, (11 + 5 * j) % 16, 14, j + 19);
			StepG(ref b, c, d, a, (16 + 5 * j) % 16, 20, j + 20);
		}
		for (uint j = 0; j < 16; j += 4)
		{
			// Round three uses (3n + 5) mod 16, and round four uses 7n mod 16.
			StepH(ref a, b, c, d, (5 + 3 * j) % 16, 4, j + 33);
			StepH(ref d, a, b, c, (8 + 3 * j) % 16, 11, j + 34);
			StepH(ref c, d, a, b, (11 + 3 * j) % 16, 16, j + 35);
			StepH(ref b, c, d, a, (14 + 3 * j) % 16, 23, j + 36);
		}
		for (uint j = 0; j < 16; j += 4)
		{
			StepI(ref a, b, c, d, (7 * j) % 16, 6, j + 49);
			StepI(ref d, a, b, c, (7 * j + 7) % 16, 10, j + 50);
			StepI(ref c, d, a, b, (7 * j + 14) % 16, 15, j + 51);
			StepI(ref b, c, d, a, (7 * j + 21) % 16, 21, j + 52);
		}

		// Adding the block's starting values back lets each block's result chain into the next.
		a += originalA;
		b += originalB;
		c += originalC;
		d += originalD;
	}

	private byte[] PadMessage()
	{
		// Bits needed to reach 448 mod 512; this is negative when the tail is already past 448,
		// which the next line wraps: 60 bytes give 480 bits, so -32 wraps to 480.
		int padBits = 448 - data.Length * 8 % 512;
		uint padLength = (uint)((padBits + 512) % 512);
		// The 0x80 marker needs room, so a tail of exactly 448 bits gets a full 512; 56 bytes pad
		// to 128.
		if (padLength == 0u)
		{
			padLength = 512u;
		}
		uint totalLength = (uint)(data.Length + (long)(padLength / 8u) + 8L);
		ulong bitLength = (ulong)data.Length * 8ul;
		byte[] padded = new byte[totalLength];
		for (int i = 0; i < data.Length; i++)
		{
			padded[i] = data[i];
		}
		// The array is already zeroed, so the marker byte lands straight after the data.
		padded[data.Length] |= 0x80;
		for (int i = 8; i > 0; i--)
		{
			// Writes the bit length little-endian into the last eight bytes; i = 8 stores the
			// lowest byte at totalLength - 8.
			padded[totalLength - i] = (byte)((bitLength >> ((8 - i) * 8)) & 0xFFul);
		}
		return padded;
	}

	private void LoadBlockWords(byte[] buffer, uint block)
	{
		uint offset = block << 6;
		for (uint i = 0u; i < 64u; i += 4u)
		{
			// Assembles each word little-endian, the byte at the lowest offset becoming the low 8
			// bits.
			words[i >> 2] = (uint)buffer[offset + i + 3u] << 24
				| (uint)buffer[offset + i + 2u] << 16
				| (uint)buffer[offset + i + 1u] << 8
				| buffer[offset + i];
		}
	}
}

public sealed class HashCompletedEventArgs : EventArgs
{
	public readonly byte[] Bytes;
	public readonly string HashText;

	public HashCompletedEventArgs(byte[] bytes, string hashText)
	{
		byte[] copy = new byte[bytes.Length];
		for (int i = 0; i < bytes.Length; i++)
		{
			copy[i] = bytes[i];
		}
		Bytes = copy;
		HashText = hashText;
	}

	public HashCompletedEventArgs(string text, string hashText)
	{
		byte[] copy = new byte[text.Length];
		for (int i = 0; i < text.Length; i++)
		{
			copy[i] = (byte)text[i];
		}
		Bytes = copy;
		HashText = hashText;
	}
}

public sealed class BitOps
{
	private BitOps()
	{
	}

	public static uint RotateLeft(uint value, ushort shift)
	{
		// Holds for shifts 1 to 31; the step methods pass 4 to 23.
		return value >> (32 - shift) | value << shift;
	}

	public static uint ReverseBytes(uint value)
	{
		// Swaps byte order: 0x12345678 becomes 0x78563412.
		return (value & 0xFFu) << 24 | value >> 24 | (value & 0xFF0000u) >> 8 | (value & 0xFF00u) << 8;
	}
}

public sealed class DataEventArgs : EventArgs
{
	public readonly byte[] Data;

	public DataEventArgs(byte[] bytes)
	{
		byte[] copy = new byte[bytes.Length];
		for (int i = 0; i < bytes.Length; i++)
		{
			copy[i] = bytes[i];
		}
		Data = copy;
	}

	public DataEventArgs(string text)
	{
		byte[] copy = new byte[text.Length];
		for (int i = 0; i < text.Length; i++)
		{
			copy[i] = (byte)text[i];
		}
		Data = copy;
	}
}
