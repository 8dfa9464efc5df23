// Stand-in for the Live2D Cubism 2 core (namespace live2d): a model keeps its moc bytes, textures, matrix and a
// table of parameter values and part opacities; motions (.mtn text) really play their curves into the parameters
// over Time.time through MotionQueueManager. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace live2d
{
	public static class Live2D
	{
		public const int L2D_RENDER_DRAW_MESH_NOW = 0;

		public static void init()
		{
		}
	}

	public class Live2DModelUnity
	{
		/// <summary>The canvas size lives in the moc, which the stand-in does not read; models get this default.</summary>
		private const float DefaultCanvasSize = 1280f;
		private readonly byte[] moc;
		private readonly Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D>();
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		private readonly Dictionary<string, float> partsOpacity = new Dictionary<string, float>();
		private Matrix4x4 matrix = Matrix4x4.identity;
		private int renderMode;
		private int layer;

		private Live2DModelUnity(byte[] moc)
		{
			this.moc = moc;
		}

		public static Live2DModelUnity loadModel(byte[] buf)
		{
			if (buf == null || buf.Length == 0) throw new ArgumentException("Live2D: empty moc data");
			return new Live2DModelUnity(buf);
		}

		public void setRenderMode(int mode) { renderMode = mode; }
		public void setTexture(int no, Texture2D texture) { textures[no] = texture; }
		public void setLayer(int layer) { this.layer = layer; }
		public void setMatrix(Matrix4x4 m) { matrix = m; }
		public float getCanvasWidth() { return DefaultCanvasSize; }

		public float getParamFloat(string id)
		{
			float v;
			return parameters.TryGetValue(id, out v) ? v : 0f;
		}

		public void setParamFloat(string id, float value) { parameters[id] = value; }
		public void addToParamFloat(string id, float value) { parameters[id] = getParamFloat(id) + value; }
		public void multParamFloat(string id, float value) { parameters[id] = getParamFloat(id) * value; }

		public void setPartsOpacity(string id, float opacity) { partsOpacity[id] = opacity; }

		public void update()
		{
		}

		public void draw()
		{
		}
	}

	/// <summary>A motion: applies its values for a time since its start; a negative duration never ends.</summary>
	public abstract class AMotion
	{
		internal abstract float Duration { get; }
		internal abstract void Apply(Live2DModelUnity model, float time);
	}

	public class Live2DMotion : AMotion
	{
		private readonly Dictionary<string, float[]> curves = new Dictionary<string, float[]>();
		private float fps = 30f;
		private int frames;

		internal override float Duration { get { return frames / fps; } }

		public static Live2DMotion loadMotion(byte[] buf)
		{
			return loadMotion(Encoding.UTF8.GetString(buf ?? new byte[0]));
		}

		/// <summary>Reads the .mtn text: "$fps=30" and "PARAM_ID=v0,v1,..." lines (one value a frame).</summary>
		public static Live2DMotion loadMotion(string text)
		{
			Live2DMotion motion = new Live2DMotion();
			foreach (string raw in (text ?? "").Split('\n'))
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.Length == 0 || line[0] == '#' || eq < 0) continue;
				string key = line.Substring(0, eq).Trim();
				string value = line.Substring(eq + 1);
				if (key == "$fps")
				{
					float f;
					if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && f > 0) motion.fps = f;
				}
				else if (key[0] != '$' && key.IndexOf(':') < 0)
				{
					string[] parts = value.Split(',');
					float[] curve = new float[parts.Length];
					for (int i = 0; i < parts.Length; i++)
						float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out curve[i]);
					motion.curves[key] = curve;
					motion.frames = Math.Max(motion.frames, curve.Length);
				}
			}
			return motion;
		}

		internal override void Apply(Live2DModelUnity model, float time)
		{
			foreach (KeyValuePair<string, float[]> curve in curves)
			{
				float[] v = curve.Value;
				if (v.Length == 0) continue;
				float f = Mathf.Clamp(time * fps, 0f, v.Length - 1);
				int i = (int)f;
				model.setParamFloat(curve.Key, i + 1 < v.Length ? Mathf.Lerp(v[i], v[i + 1], f - i) : v[i]);
			}
		}
	}

	/// <summary>Plays motions from their start time; a motion that never ends (an expression) is applied once,
	/// so its additions do not pile up frame after frame.</summary>
	public class MotionQueueManager
	{
		private class Entry
		{
			public AMotion motion;
			public float start;
			public bool applied;
		}

		private readonly List<Entry> entries = new List<Entry>();

		public void startMotion(AMotion motion, bool isDelete)
		{
			if (motion != null) entries.Add(new Entry { motion = motion, start = Time.time });
		}

		public bool isFinished()
		{
			entries.RemoveAll(Ended);
			return entries.Count == 0;
		}

		public void updateParam(Live2DModelUnity model)
		{
			foreach (Entry e in entries)
			{
				if (e.motion.Duration < 0f && e.applied) continue;
				e.motion.Apply(model, Time.time - e.start);
				e.applied = true;
			}
			entries.RemoveAll(Ended);
		}

		public void stopAllMotions()
		{
			entries.Clear();
		}

		private static bool Ended(Entry e)
		{
			return e.motion.Duration >= 0f && Time.time - e.start >= e.motion.Duration;
		}
	}
}
