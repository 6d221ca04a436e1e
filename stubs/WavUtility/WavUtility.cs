// Stand-in for WavUtility (AudioClip to and from WAV): real 16-bit PCM WAV encoding and decoding of the clip's samples.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class WavUtility
{
	const int BitsPerSample = 16;

	/// <summary>The clip's samples (interleaved channels) as a 16-bit PCM WAV file.</summary>
	public static byte[] FromAudioClip(AudioClip audioClip)
	{
		var samples = new float[audioClip.samples * audioClip.channels];
		audioClip.GetData(samples, 0);
		int blockAlign = audioClip.channels * BitsPerSample / 8;
		int dataSize = samples.Length * 2;

		using (var stream = new MemoryStream(44 + dataSize))
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));
			writer.Write(36 + dataSize);
			writer.Write(Encoding.ASCII.GetBytes("WAVE"));
			writer.Write(Encoding.ASCII.GetBytes("fmt "));
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)audioClip.channels);
			writer.Write(audioClip.frequency);
			writer.Write(audioClip.frequency * blockAlign);
			writer.Write((short)blockAlign);
			writer.Write((short)BitsPerSample);
			writer.Write(Encoding.ASCII.GetBytes("data"));
			writer.Write(dataSize);
			foreach (var sample in samples)
			{
				writer.Write((short)Math.Round(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
			}
			writer.Flush();
			return stream.ToArray();
		}
	}

	/// <summary>Reads a 16-bit PCM WAV file into a new clip named after the file.</summary>
	public static AudioClip ToAudioClip(string filePath)
	{
		var bytes = File.ReadAllBytes(filePath);
		if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
		{
			throw new FormatException("Not a RIFF/WAVE file: " + filePath);
		}

		int channels = 0, frequency = 0, bits = 0, format = 0;
		for (int pos = 12; pos + 8 <= bytes.Length;)
		{
			string id = Encoding.ASCII.GetString(bytes, pos, 4);
			int size = BitConverter.ToInt32(bytes, pos + 4);
			int body = pos + 8;
			if (id == "fmt ")
			{
				format = BitConverter.ToInt16(bytes, body);
				channels = BitConverter.ToInt16(bytes, body + 2);
				frequency = BitConverter.ToInt32(bytes, body + 4);
				bits = BitConverter.ToInt16(bytes, body + 14);
			}
			else if (id == "data")
			{
				if (format != 1 || bits != BitsPerSample || channels < 1)
				{
					throw new NotSupportedException($"Only 16-bit PCM WAV is read (format {format}, {bits} bits, {channels} channels): {filePath}");
				}
				size = Math.Min(size, bytes.Length - body);
				var samples = new float[size / 2];
				for (int i = 0; i < samples.Length; i++)
				{
					samples[i] = BitConverter.ToInt16(bytes, body + i * 2) / (float)short.MaxValue;
				}
				var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(filePath), samples.Length / channels, channels, frequency, false);
				clip.SetData(samples, 0);
				return clip;
			}
			pos = body + size + (size & 1);
		}
		throw new FormatException("WAV file has no data chunk: " + filePath);
	}
}
