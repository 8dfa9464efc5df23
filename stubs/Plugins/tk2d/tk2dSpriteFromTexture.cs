// Stand-in for 2D Toolkit's tk2dSpriteFromTexture, with this project's additions (texturedt,
// ForceBuildWithTextureData): a build makes (or reuses) the root object "Atlas - <name>" holding a one-sprite
// tk2dSpriteCollectionData, and points the sprite on this object at it. Nothing is drawn.
using UnityEngine;

public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter = 100f;
}

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture2D texture;
	/// <summary>The project's texture record (its TextureData, whose "name" names the atlas). Held as object
	/// because this library cannot see the project's types.</summary>
	public object texturedt;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();
	public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;

	public void ForceBuild()
	{
		string name = TextureDataName();
		if (string.IsNullOrEmpty(name)) name = texture != null ? texture.name : gameObject.name;
		GameObject atlas = GameObject.Find("Atlas - " + name);
		if (atlas == null) atlas = new GameObject("Atlas - " + name);
		tk2dSpriteCollectionData data = atlas.GetComponent<tk2dSpriteCollectionData>();
		if (data == null) data = atlas.AddComponent<tk2dSpriteCollectionData>();
		data.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = name, texture = texture } };
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null) sprite.SetSprite(data, name);
	}

	/// <summary>Builds from texturedt; the stand-in keeps one atlas per name whatever the page.</summary>
	public void ForceBuildWithTextureData(int page)
	{
		ForceBuild();
	}

	private string TextureDataName()
	{
		if (texturedt == null) return null;
		System.Type type = texturedt.GetType();
		System.Reflection.FieldInfo field = type.GetField("name");
		if (field != null) return field.GetValue(texturedt) as string;
		System.Reflection.PropertyInfo property = type.GetProperty("name");
		return property != null ? property.GetValue(texturedt) as string : null;
	}
}
