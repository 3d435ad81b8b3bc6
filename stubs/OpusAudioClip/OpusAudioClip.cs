// Stand-in for the Opus audio plug-in: reads an Ogg Opus file (from disk, or from a server on this machine) into an AudioClip of its length, which AudioData reads from the stream's headers; nothing is decoded, for nothing is played.
using System;
using System.IO;
using System.Net.Http;
using UnityEngine;

public class OpusAudioClip
{
	static readonly HttpClient client = new HttpClient();

	// Null when the file could not be read or is not Ogg Opus.
	public AudioClip audioClip { get; private set; }

	public OpusAudioClip(string path)
	{
		try
		{
			var bytes = Read(path);
			if (!AudioData.IsOggOpus(bytes)) throw new InvalidDataException("not an Ogg Opus stream");
			audioClip = AudioData.Clip(Path.GetFileNameWithoutExtension(path), bytes);
		}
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
}
