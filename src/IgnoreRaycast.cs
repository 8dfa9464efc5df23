/*
 * Makes its UI element reject every raycast, so pointer events pass through.
 */
using UnityEngine;

public class IgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
{
	#region  ICanvasRaycastFilter implementation
	public bool IsRaycastLocationValid (Vector2 sp, Camera eventCamera)
	{
		return false;
	}
	#endregion
}
