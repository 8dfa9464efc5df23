// Stand-in for the Unity engine (UnityEngine): audio clips and sources. Nothing is heard: a clip knows its
// length (read from the OGG/MP3 data), and a source "plays" for that long in game time.
using System;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14 }

	public class AudioClip : Object
	{
		public float length { get; private set; }

		internal static AudioClip FromData(byte[] d, AudioType type)
		{
			if (type == AudioType.UNKNOWN) type = d.Length > 3 && d[0] == 'O' && d[1] == 'g' && d[2] == 'g' && d[3] == 'S' ? AudioType.OGGVORBIS : AudioType.MPEG;
			return new AudioClip { name = "", length = type == AudioType.MPEG ? Mp3Length(d) : OggLength(d) };
		}

		static int Find(byte[] d, string s, int from, int step)
		{
			for (int i = from; i >= 0 && i + s.Length <= d.Length; i += step)
			{
				int k = 0;
				while (k < s.Length && d[i + k] == s[k]) k++;
				if (k == s.Length) return i;
			}
			return -1;
		}

		// Last page's granule position (samples) over the rate in the Vorbis identification header.
		static float OggLength(byte[] d)
		{
			int id = Find(d, "\u0001vorbis", 0, 1), last = Find(d, "OggS", d.Length - 4, -1);
			if (id < 0 || last < 0 || id + 16 > d.Length || last + 14 > d.Length) return 0f;
			uint rate = BitConverter.ToUInt32(d, id + 12);
			long samples = BitConverter.ToInt64(d, last + 6);
			return rate == 0 || samples <= 0 ? 0f : (float)samples / rate;
		}

		// Data size over the bit rate of the first frame (exact for constant bit rate).
		static float Mp3Length(byte[] d)
		{
			int i = 0;
			if (d.Length > 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3')
				i = 10 + ((d[6] & 0x7F) << 21 | (d[7] & 0x7F) << 14 | (d[8] & 0x7F) << 7 | (d[9] & 0x7F));
			for (; i + 4 <= d.Length; i++)
			{
				if (d[i] != 0xFF || (d[i + 1] & 0xE0) != 0xE0 || (d[i + 1] & 0x06) != 0x02) continue;
				bool mpeg1 = (d[i + 1] & 0x18) == 0x18;
				int index = d[i + 2] >> 4;
				if (index == 0 || index == 15) continue;
				int kbps = mpeg1 ? new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 }[index]
					: new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }[index];
				return (d.Length - i) * 8f / (kbps * 1000f);
			}
			return 0f;
		}
	}

	public class AudioSource : Behaviour
	{
		float startedAt;
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		/// <summary>True from Play until the clip's length of game time has passed (always while looping), or Stop.</summary>
		public bool isPlaying => playing && clip != null && (loop || Time.time - startedAt < clip.length);
		public void Play() { playing = true; startedAt = Time.time; }
		public void Stop() { playing = false; }
	}
}
