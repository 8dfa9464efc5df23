// Stand-in for the 2D Toolkit renderer (tk2d): sprites, sprite collections, text meshes and the tk2d camera keep
// the values the code sets and draw nothing.
using System;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	public tk2dSpriteCollectionData Collection;
	public string spriteName;
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;

	/// <summary>Shows the named sprite of the current collection; false when the collection has no such sprite.</summary>
	public bool SetSprite(string name)
	{
		if (Collection == null || Collection.spriteDefinitions == null
			|| Array.Find(Collection.spriteDefinitions, d => d != null && d.name == name) == null) return false;
		spriteName = name;
		return true;
	}

	public bool SetSprite(tk2dSpriteCollectionData collection, string name)
	{
		Collection = collection;
		return SetSprite(name);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSpriteDefinition
{
	public string name;
	public Texture2D texture;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
}

/// <summary>The editor-side collection asset; holds the built data.</summary>
public class tk2dSpriteCollection : MonoBehaviour
{
	public tk2dSpriteCollectionData spriteCollection;
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Color color2 = Color.white;

	public void Commit()
	{
	}
}

public class tk2dCamera : MonoBehaviour
{
	public Vector2 forceResolution;

	/// <summary>The Unity camera that renders this tk2d camera (added to the object when missing).</summary>
	public Camera ScreenCamera
	{
		get
		{
			Camera cam = GetComponent<Camera>();
			return cam != null ? cam : gameObject.AddComponent<Camera>();
		}
	}
}
