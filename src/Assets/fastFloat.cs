using System;

// Floats kept scrambled in memory against memory scanners: the sign and mantissa bits are xor-ed with a key
// drawn at start (the exponent is left alone, so a scrambled value is never a NaN unless the real one is).
public static class fastFloat
{
	private static readonly int key = (new Random().Next() & 0x007FFFFF) | unchecked((int)0x80000000);

	public static float Encode(float value)
	{
		return BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(value) ^ key);
	}

	public static float Decode(float value)
	{
		return BitConverter.Int32BitsToSingle(BitConverter.SingleToInt32Bits(value) ^ key);
	}
}
