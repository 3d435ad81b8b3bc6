// Stand-in for the Opus audio plug-in: reads an Ogg Opus file (from disk, or from a server on this machine) and decodes it with Concentus into an AudioClip of its length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Concentus;
using UnityEngine;

public class OpusAudioClip
{
	static readonly HttpClient client = new HttpClient();

	// Null when the file could not be read or decoded.
	public AudioClip audioClip { get; private set; }

	public OpusAudioClip(string path)
	{
		try { audioClip = Decode(Path.GetFileNameWithoutExtension(path), Read(path)); }
		catch (Exception e) { Debug.LogError("OpusAudioClip: cannot read " + path + ": " + e.Message); }
	}

	public void Unload()
	{
		if (audioClip != null) UnityEngine.Object.Destroy(audioClip);
		audioClip = null;
	}

	static byte[] Read(string path)
	{
		if (!Uri.TryCreate(path, UriKind.Absolute, out var uri) || uri.IsFile) return File.ReadAllBytes(path);
		if (!uri.IsLoopback) throw new IOException("Cannot resolve destination host");
		return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
	}

	// Mono or stereo Opus (channel mapping 0) at 48 kHz; the last page's granule position, less the pre-skip, is the length.
	static AudioClip Decode(string name, byte[] data)
	{
		var packets = Packets(data, out long granule);
		if (packets.Count < 2 || Encoding.ASCII.GetString(packets[0], 0, Math.Min(8, packets[0].Length)) != "OpusHead") throw new InvalidDataException("not an Ogg Opus stream");
		var head = packets[0];
		int channels = head[9], preSkip = BitConverter.ToUInt16(head, 10);
		if (head[18] != 0 || channels < 1 || channels > 2) throw new NotSupportedException("channel mapping " + head[18] + ", " + channels + " channels");
		var decoder = OpusCodecFactory.CreateDecoder(48000, channels, null);
		var pcm = new List<float>();
		var frame = new float[5760 * channels];
		for (int i = 2; i < packets.Count; i++)
		{
			int n = decoder.Decode(packets[i], frame, 5760, false);
			pcm.AddRange(new ArraySegment<float>(frame, 0, n * channels));
		}
		long total = pcm.Count / channels;
		if (granule > 0) total = Math.Min(total, granule);
		int length = (int)Math.Max(0, total - preSkip);
		var clip = AudioClip.Create(name, length, channels, 48000, false);
		clip.SetData(pcm.GetRange(Math.Min(preSkip, pcm.Count / channels) * channels, length * channels).ToArray(), 0);
		return clip;
	}

	// The packets of the Ogg stream, joined across pages; granule is the last page's granule position.
	static List<byte[]> Packets(byte[] data, out long granule)
	{
		var packets = new List<byte[]>();
		var packet = new MemoryStream();
		granule = 0;
		int pos = 0;
		while (pos + 27 <= data.Length && Encoding.ASCII.GetString(data, pos, 4) == "OggS")
		{
			long g = BitConverter.ToInt64(data, pos + 6);
			if (g >= 0) granule = g;
			int segments = data[pos + 26], body = pos + 27 + segments;
			for (int s = 0; s < segments; s++)
			{
				int size = data[pos + 27 + s];
				packet.Write(data, body, Math.Min(size, data.Length - body));
				body += size;
				if (size < 255) { packets.Add(packet.ToArray()); packet.SetLength(0); }
			}
			pos = body;
		}
		return packets;
	}
}
