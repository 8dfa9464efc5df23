/*
 * Holds serializable records: EpisodeEndInfo carries the per-episode data that the end panel
 * reads, and JsonSeriesInfo holds a series record whose UnURLString decodes its fields in place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

[Serializable]
public class EpisodeEndInfo
{
	public string AID;
	public string AuthorName;
	public string AuthorNote;
	public bool ShowDonate;
	public bool ShowPromotion;
	public string PromotionLink;
	public string PixoStyleURL;
	public string ExternalLinkURL;
	public string ExternalLinkDescription;
	public string EventID;
	/// <summary>
	/// Filled and cached by the end panel's portrait load, so later loads can reuse it.
	/// </summary>
	public Sprite AuthorCoverSprite;
	public string SIDTitle;
	public string SID;
	public string EID;
	public int Volume;
	public int MaxVolume;
	public Texture2D CoverImg;
	public string CoverURL;
	public string EpisodeTitle;
}

[Serializable]
public class JsonSeriesInfo
{
	public int	ID			;
	public string Language	;
	public string Title	;
	public string Description;
	public string DescriptionShort;
	public string Tags	;
	public int	Price		;
	public int	Hide		;
	public string FileURL		;
	public int	Volumes		;
	public int	AID		;
	
	/// <summary>
	/// Always unescapes Language. A Description that is a JSON object is split into its
	/// "Description" and "ShortDescription" keys, and if either key is missing both fields become
	/// "Error". Otherwise only Description is unescaped and DescriptionShort is left as it was.
	/// </summary>
	public void UnURLString()
	{
		Language = WWW.UnEscapeURL (Language);
		if (ComicServer.instance.IsJsonObject (Description)) {
			JsonData nDescrp = JsonMapper.ToObject(Description);
			try{
				Description = nDescrp ["Description"].ToString ();
				DescriptionShort = nDescrp ["ShortDescription"].ToString ();
			}catch(KeyNotFoundException e)
			{
				Debug.Log (e);
				Description = "Error";
				DescriptionShort = "Error";
			}
		} else {
			Description = WWW.UnEscapeURL (Description);
		}
	}
	
	private string UnicodeToString (string srcText)
	{
		string dst = srcText.Replace ("u", "/u");
		Debug.LogWarning (dst);
		return dst;
	}
}
