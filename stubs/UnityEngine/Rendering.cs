// Stand-in for the Unity engine (UnityEngine): camera, canvas and raycasts. Nothing is rendered: these hold their values.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay }

	public class Camera : Behaviour
	{
		/// <summary>The first camera in the scene; one named "Main Camera" is made when there is none.</summary>
		public static Camera main => FindObjectOfType<Camera>() ?? new GameObject("Main Camera").AddComponent<Camera>();
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask { get; set; } = -1;
		public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0), Vector3.forward);
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
	}

	public class CanvasRenderer : Component
	{
		public bool cull { get; set; }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public class Collider : Component { }

	public struct RaycastHit
	{
		public Collider collider => null;
	}

	public static class Physics
	{
		/// <summary>There are no colliders: nothing is hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
	}
}
