// Stand-in for the parts of the Live2D Cubism 2 Unity framework (namespace live2d.framework) that the project does
// not carry itself: settings, pose, physics, expression files are parsed for real (System.Text.Json) and applied
// to the stand-in model's parameter table; physics is read but not simulated. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace live2d.framework
{
	public static class LAppDefine
	{
		public static bool DEBUG_LOG = false;
	}

	public interface IPlatformManager
	{
	}

	public interface ModelSetting
	{
	}

	/// <summary>The model's settings file (model.json).</summary>
	public class ModelSettingJson : ModelSetting
	{
		private readonly JsonElement json;

		public ModelSettingJson(string str)
		{
			json = JsonDocument.Parse(str).RootElement.Clone();
		}
	}

	internal static class L2DJson
	{
		internal static JsonElement Parse(byte[] buf) { return Parse(Encoding.UTF8.GetString(buf)); }
		internal static JsonElement Parse(string text) { return JsonDocument.Parse(text.TrimStart('\uFEFF')).RootElement.Clone(); }

		internal static JsonElement[] Array(JsonElement e, string name)
		{
			JsonElement a;
			if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out a) || a.ValueKind != JsonValueKind.Array) return new JsonElement[0];
			List<JsonElement> list = new List<JsonElement>();
			foreach (JsonElement x in a.EnumerateArray()) list.Add(x);
			return list.ToArray();
		}

		internal static string Str(JsonElement e, string name)
		{
			JsonElement v;
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		internal static float Num(JsonElement e, string name, float def)
		{
			JsonElement v;
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : def;
		}
	}

	/// <summary>The pose file: in each group one part is shown (the first whose visibility parameter is set,
	/// else the first), the others and their links are hidden.</summary>
	public class L2DPose
	{
		private readonly List<List<KeyValuePair<string, string[]>>> groups = new List<List<KeyValuePair<string, string[]>>>();

		public static L2DPose load(byte[] buf) { return load(L2DJson.Parse(buf)); }
		public static L2DPose load(string text) { return load(L2DJson.Parse(text)); }

		private static L2DPose load(JsonElement json)
		{
			L2DPose pose = new L2DPose();
			foreach (JsonElement visible in L2DJson.Array(json, "parts_visible"))
			{
				List<KeyValuePair<string, string[]>> group = new List<KeyValuePair<string, string[]>>();
				foreach (JsonElement part in L2DJson.Array(visible, "group"))
					group.Add(new KeyValuePair<string, string[]>(L2DJson.Str(part, "id"),
						System.Array.ConvertAll(L2DJson.Array(part, "link"), l => l.GetString())));
				pose.groups.Add(group);
			}
			return pose;
		}

		public void updateParam(live2d.Live2DModelUnity model)
		{
			foreach (List<KeyValuePair<string, string[]>> group in groups)
			{
				int shown = Math.Max(0, group.FindIndex(p => model.getParamFloat("VISIBLE:" + p.Key) != 0f));
				for (int i = 0; i < group.Count; i++)
				{
					float opacity = i == shown ? 1f : 0f;
					model.setPartsOpacity(group[i].Key, opacity);
					foreach (string link in group[i].Value) model.setPartsOpacity(link, opacity);
				}
			}
		}
	}

	/// <summary>The physics file, kept as read; the stand-in runs no simulation, so the parameters stay as they are.</summary>
	public class L2DPhysics
	{
		private readonly JsonElement json;

		private L2DPhysics(JsonElement json) { this.json = json; }

		public static L2DPhysics load(byte[] buf) { return new L2DPhysics(L2DJson.Parse(buf)); }
		public static L2DPhysics load(string text) { return new L2DPhysics(L2DJson.Parse(text)); }

		public void updateParam(live2d.Live2DModelUnity model)
		{
		}
	}

	/// <summary>An expression file: sets, adds to or multiplies parameters for as long as it plays.</summary>
	public class L2DExpressionMotion : live2d.AMotion
	{
		private readonly List<KeyValuePair<string, float[]>> parameters = new List<KeyValuePair<string, float[]>>();
		private readonly List<string> calcs = new List<string>();

		internal override float Duration { get { return -1f; } }

		public static L2DExpressionMotion loadJson(byte[] buf)
		{
			L2DExpressionMotion motion = new L2DExpressionMotion();
			foreach (JsonElement p in L2DJson.Array(L2DJson.Parse(buf), "params"))
			{
				string calc = L2DJson.Str(p, "calc") ?? "add";
				float def = L2DJson.Num(p, "def", calc == "mult" ? 1f : 0f);
				motion.parameters.Add(new KeyValuePair<string, float[]>(L2DJson.Str(p, "id"), new[] { L2DJson.Num(p, "val", 0f), def }));
				motion.calcs.Add(calc);
			}
			return motion;
		}

		internal override void Apply(live2d.Live2DModelUnity model, float time)
		{
			for (int i = 0; i < parameters.Count; i++)
			{
				string id = parameters[i].Key;
				float val = parameters[i].Value[0], def = parameters[i].Value[1];
				if (calcs[i] == "set") model.setParamFloat(id, val);
				else if (calcs[i] == "mult") model.multParamFloat(id, def != 0f ? val / def : val);
				else model.addToParamFloat(id, val - def);
			}
		}
	}

	public class L2DMotionManager : live2d.MotionQueueManager
	{
	}

	/// <summary>A 4x4 matrix kept column-major in tr (scale in tr[0], tr[5]; translation in tr[12], tr[13]).</summary>
	public class L2DMatrix44
	{
		protected float[] tr = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

		public float getScaleX() { return tr[0]; }
		public float getScaleY() { return tr[5]; }
		public void translateX(float x) { tr[12] = x; }
		public void translateY(float y) { tr[13] = y; }
		public void translate(float x, float y) { tr[12] = x; tr[13] = y; }
		public void scale(float scaleX, float scaleY) { tr[0] = scaleX; tr[5] = scaleY; }
	}
}
