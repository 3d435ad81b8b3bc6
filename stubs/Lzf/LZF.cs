// Stand-in for the LZF plug-in: liblzf's stream format, decompression only.
namespace Lzf
{
	public static class LZF
	{
		// A control byte c below 32 is followed by c + 1 literal bytes. Otherwise its top 3 bits
		// are the length (7: add the next byte), the low 5 bits and the next byte the offset - 1,
		// and length + 2 bytes are copied from that far back in the output. Null for a damaged stream.
		public static byte[] Decompress(byte[] input)
		{
			if (input == null)
				return null;
			var output = new System.Collections.Generic.List<byte>(input.Length * 2);
			int i = 0;
			while (i < input.Length)
			{
				int c = input[i++];
				if (c < 32)
				{
					if (i + c + 1 > input.Length)
						return null;
					for (int k = 0; k <= c; k++)
						output.Add(input[i++]);
					continue;
				}
				int length = c >> 5;
				if (length == 7)
				{
					if (i >= input.Length)
						return null;
					length += input[i++];
				}
				if (i >= input.Length)
					return null;
				int from = output.Count - ((c & 31) << 8) - input[i++] - 1;
				if (from < 0)
					return null;
				for (int k = 0; k < length + 2; k++)
					output.Add(output[from + k]);
			}
			return output.ToArray();
		}
	}
}
