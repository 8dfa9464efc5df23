// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI. Nothing is drawn; calls hand back what they were
// given. OnGUI runs once a frame; the player clicks a button with the stand-in call GUI.Click(caption).
namespace UnityEngine
{
	public enum FontStyle { Normal, Bold }
	public enum TextAnchor { UpperLeft }

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; normal.textColor = other.normal.textColor; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle textArea { get; set; } = new GUIStyle();
	}

	public class GUIText : Behaviour { }

	public class GUI
	{
		public delegate void WindowFunction(int id);
		static GUISkin s;
		public static GUISkin skin { get => s ??= new GUISkin(); set => s = value; }
		public static Color color { get; set; } = Color.white;
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		static string s_Click;
		/// <summary>Stand-in: the button with this caption reports a click in the next frame's OnGUI.</summary>
		public static void Click(string caption) { s_Click = caption; }
		internal static void EndFrame() { s_Click = null; }
		public static bool Button(Rect position, string text) => text != null && text == s_Click;
		public static bool Button(Rect position, Texture image) => false;
		public static bool Button(Rect position, string text, GUIStyle style) => Button(position, text);
		public static string TextField(Rect position, string text) => text;
		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => text;
		public static void SetNextControlName(string name) { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
		public static void DragWindow() { }
		public static void BringWindowToFront(int windowID) { }
	}
}
