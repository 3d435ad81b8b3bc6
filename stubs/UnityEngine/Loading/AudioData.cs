// Engine stand-in: audio clips made from file bytes. WAV goes to AudioClip; the length of Ogg (Vorbis, Opus) and MP3 data is read from their headers and frames. Nothing is decoded, for nothing is played.
using System;
using System.Text;

namespace UnityEngine
{
	internal static class AudioData
	{
		public static AudioClip Clip(string name, byte[] b) { return AudioClip.FromBytes(name, b, Length(b)); }

		static float Length(byte[] b)
		{
			string magic = b.Length > 64 ? Encoding.ASCII.GetString(b, 0, 4) : "";
			return magic == "RIFF" ? 0 : magic == "OggS" ? OggLength(b) : Mp3Length(b);
		}

		// In an Ogg Opus stream the first page's packet is the "OpusHead".
		internal static bool IsOggOpus(byte[] b)
		{
			int start = b.Length > 27 ? 27 + b[26] : b.Length;
			return start + 8 <= b.Length && Encoding.ASCII.GetString(b, 0, 4) == "OggS" && Encoding.ASCII.GetString(b, start, 8) == "OpusHead";
		}

		// The last page's granule position counts the samples; the first packet gives the rate (Opus: 48 kHz less the pre-skip).
		static float OggLength(byte[] b)
		{
			int start = 27 + b[26];
			if (start + 16 > b.Length) return 0;
			bool opus = IsOggOpus(b);
			long skip = opus ? BitConverter.ToUInt16(b, start + 10) : 0;
			long rate = opus ? 48000 : BitConverter.ToUInt32(b, start + 12);
			for (int i = b.Length - 27; i >= 0; i--)
				if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S')
				{
					long granule = BitConverter.ToInt64(b, i + 6);
					if (granule >= 0 && rate > 0) return Math.Max(0, granule - skip) / (float)rate;
				}
			return 0;
		}

		static readonly int[] mpeg1Rates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
		static readonly int[] mpeg2Rates = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
		static readonly int[] sampleRates = { 44100, 48000, 32000 };

		// Walks the MPEG layer III frames after an ID3v2 tag and adds up their samples.
		static float Mp3Length(byte[] b)
		{
			int i = 0;
			if (b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
				i = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) + ((b[5] & 0x10) != 0 ? 10 : 0);
			double seconds = 0;
			while (i + 4 <= b.Length)
			{
				int version = (b[i + 1] >> 3) & 3, layer = (b[i + 1] >> 1) & 3, rateIndex = b[i + 2] >> 4, srIndex = (b[i + 2] >> 2) & 3;
				if (b[i] != 0xFF || (b[i + 1] & 0xE0) != 0xE0 || version == 1 || layer != 1 || rateIndex == 0 || rateIndex == 15 || srIndex == 3) { i++; continue; }
				bool mpeg1 = version == 3;
				int sampleRate = sampleRates[srIndex] >> (mpeg1 ? 0 : version == 2 ? 1 : 2);
				int bitrate = (mpeg1 ? mpeg1Rates : mpeg2Rates)[rateIndex] * 1000;
				seconds += (mpeg1 ? 1152.0 : 576.0) / sampleRate;
				i += (mpeg1 ? 144 : 72) * bitrate / sampleRate + ((b[i + 2] >> 1) & 1);
			}
			return (float)seconds;
		}
	}
}
