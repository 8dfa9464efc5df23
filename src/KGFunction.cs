/*
 * Static helpers for a Unity scene that uses the tk2d toolkit: a compact timestamp, recursive
 * child lookup by name, mapping enum members to and from strings stored in StringValueAttribute,
 * alpha replacement on colors, setting text and sprites, and opening web or mail links. Both
 * lookup helpers search depth-first and return null when nothing matches. getEnumType depends on
 * GetStringValue to read each enum member's string. Two serializable classes hold a numbered list
 * of comment entries.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

#region CommonFunc
public static class CommonFunc
{
	public static string getNowDateString()
	{
		DateTime now = DateTime.Now;
		
		// Subtracting 2000 gives the short year. Month, day, hour and minute are each zero-padded
		// to two digits, so the result reads year, month, day, a hyphen, then hour and minute.
		string year = ( now.Year - 2000 ).ToString();
		
		string month;
		if( now.Month < 10 )
			month = "0" + now.Month.ToString();
		else
			month = now.Month.ToString();
		
		string day;
		if( now.Day < 10 )
			day = "0" + now.Day.ToString();
		else
			day = now.Day.ToString();
		
		string hour;
		if( now.Hour < 10 )
			hour = "0" + now.Hour.ToString();
		else
			hour = now.Hour.ToString();
		
		string minute;
		if( now.Minute < 10 )
			minute = "0" + now.Minute.ToString();
		else
			minute = now.Minute.ToString();
		
		return ( year + month + day + "-" + hour + minute );
	}
	
	public static GameObject getGObjChildByName(GameObject gObj, string name)
	{
		// Pre-order search: each child is compared first, then its whole subtree is searched
		// before the next sibling, so the first match in that order wins. gObj itself is never
		// compared.
		for(int i = 0; i < gObj.transform.childCount;i++)
		{
			GameObject child = gObj.transform.GetChild(i).gameObject;
			if(child.name == name)
				return child;
			else
			{
				GameObject childGameGobj = getGObjChildByName(child, name);
				
				if(childGameGobj != null)
					return childGameGobj;
			}
		}
		
		return null;
	}
	
	public static string GetStringValue(this Enum value)
	{
		Type type = value.GetType();
		// The member's ToString name picks the matching enum field, and the attribute is read from
		// that field. The method returns null when the field has no StringValueAttribute.
		FieldInfo fieldInfo = type.GetField(value.ToString());
		StringValueAttribute[] attribs = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
		return (attribs.Length > 0) ? attribs[0].StringValue : null;
	}
	
	public static bool getEnumType<T>(string stringValue, out T output)
	{
		bool found = false;
		
		//把enum變成array
		Array enumArray = Enum.GetValues(typeof(T));
		
		// Enum value 0 is the fallback output when no member's string matches.
		output = (T)Enum.ToObject(typeof(T), 0);
		
		//所有enum element都搜尋一次，看是否string有找到相對應的enum
		foreach(Enum child in enumArray)
			if(child.GetStringValue() == stringValue)
			{
				output = (T)Enum.ToObject(typeof(T), child);
				found = true;
			}
		
		return found;
	}
	
	//在childenrn內找kid
	public static Transform getTransfromInChildren(Transform parent, string targetName)
	{
		// Direct children are checked first, so a direct child beats a deeper match. After that,
		// each child's subtree is searched in order.
		Transform target = parent.FindChild(targetName);
		
		if(target != null)
			return target;
		else
		{
			for(int i = 0; i < parent.childCount; i++)
			{
				target = getTransfromInChildren(parent.GetChild(i), targetName);
				if(target != null)
					return target;
			}
		}
		
		return null;
	}
	
	public static Color getColorWithAlphaChange(Color oriColor, float a)
	{
		return new Color(oriColor.r, oriColor.g, oriColor.b, a);
	}
	
	//設定 textMesh
	public static void setText(tk2dTextMesh textMesh, string input, bool needChangeFont = true)
	{
		if(textMesh == null)
			return;
		
		textMesh.text = input;
		textMesh.Commit();
	}
	
	//設定 sprite
	public static void setSprite(tk2dBaseSprite sprite, string spriteName)
	{
		if(sprite == null)
			return;
		
		// SetSprite returns false when the name is not in the sprite's current collection. In that
		// case the name and that collection's name go to setSpriteWithCollection.
		if(!sprite.SetSprite(spriteName))
			setSpriteWithCollection(sprite, sprite.Collection.name, spriteName);
	}
	
	public static void setSpriteWithCollection(tk2dBaseSprite sprite, string collectionName, string spriteName)
	{
	}
	
	//要被放到對應callback的obj(例如都會包到Gobject中)callback執行的程式碼
	public static void onLoadedCollection(UnityEngine.Object obj, params object[] args)
	{
        // Callback for a loaded object. obj must carry a tk2dSpriteCollection, args[0] is the
        // target sprite and args[1] the sprite name. If any piece is null, empty or missing, the
        // method returns without changing the sprite.
        if(obj == null)
        {
            return;
        }
        GameObject setSpriteGobj = (GameObject)obj;
        if(args.Length < 2)
        {
            return;
        }
        tk2dBaseSprite setSprite = (tk2dBaseSprite)args[0];
        if(setSprite == null)
        {
            return;
        }
        string spriteName = (string)args[1];
        if(spriteName == string.Empty)
        {
            return;
        }
        
        tk2dSpriteCollection setSpriteCollection = setSpriteGobj.GetComponent<tk2dSpriteCollection>();
        if(setSpriteCollection == null)
        {
            return;
        }
        tk2dSpriteCollectionData setCollectionData = setSpriteCollection.spriteCollection;
        if(setCollectionData == null)
        {
            return;
        }
        
        setSprite.SetSprite(setCollectionData, spriteName);
		
	}
	
	public static void openURL(string url)
	{

        if (url == string.Empty)
            return;
        if (url.Contains("@"))
        {
            Application.OpenURL("mailto:" + url);
            return;
        }
        if (!url.Contains("://"))
            url = "http://" + url;
        Application.OpenURL(url);
	}
}
#endregion

[Serializable]
public class CommentData
{
    public int UID;
    /// <summary>
    /// The list starts empty, so it is never null after construction.
    /// </summary>
    public List<CommentSingle> Comments = new List<CommentSingle>();
}
[Serializable]
public class CommentSingle
{
    public string UID;
    public string Comment;
    public string Fullname;
}
