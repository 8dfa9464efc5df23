/*
 * Holds one command parameter as strings and converts Value on demand into Unity, DOTween and tk2d
 * types. Each call parses Value afresh and keeps no cached result. Bad input throws from the .NET
 * parse methods except where a default is coded.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
[System.Serializable]
public class ParamStruct  {

	public string Name;
	public string Class;
	public string Value;
	public string ParamString;
	public ParamStruct(string CLASS,string name,string Val){
		Class = CLASS;
		Name=name;
		Value=Val;
	}
	/// <summary>
	/// This constructor leaves Class, Name and ParamString null.
	/// </summary>
	public ParamStruct(string Val){
		Value=Val;
	}

	/// <summary>
	/// Drops the first character, then the character at Value.Length-2 of the shortened string,
	/// which is its last. "(1,2)" becomes "1,2", then Vector2(1, 2).
	/// </summary>
	public Vector2 ToVector2(){
		string temp = Value;
		string temp2 = string.Empty;
		
		temp2 = temp.Remove(0,1);
		temp2 = temp2.Remove(Value.Length-2,1);
		
		var temp3 = temp2.Split(',');
		
		Vector2 returnValue = new Vector2(float.Parse(temp3[0]),float.Parse(temp3[1]));
		
		return returnValue;
	}
	/// <summary>
	/// Expects four comma-separated numbers in one pair of brackets, read as r, g, b, a;
	/// "(1,0.5,0,1)" gives exactly that color.
	/// </summary>
	public Color ToColor(){
		
		string temp = Value;
		
		temp = temp.Remove(0,1);
		temp = temp.Remove(Value.Length-2,1);
		var temp3 = temp.Split(',');
		Color returnValue = new Color(float.Parse(temp3[0]),float.Parse(temp3[1]),float.Parse(temp3[2]),float.Parse(temp3[3]));
		
		return returnValue;
		
	}
	/// <summary>
	/// Reads only the first two components; z is always 0.
	/// </summary>
	public Vector3 ToVector3(){
		string temp = Value;
		
		temp = temp.Remove(0,1);
		temp = temp.Remove(Value.Length-2,1);
		var temp3 = temp.Split(',');
		Vector3 returnValue = new Vector3(float.Parse(temp3[0]),float.Parse(temp3[1]),0);
		
		return returnValue;
		
	}
	/// <summary>
	/// Null or empty gives 0 instead of throwing.
	/// </summary>
	public float ToFloat(){
		if(string.IsNullOrEmpty(Value)){
			return 0f;
		}
			return float.Parse(Value);

	}
	public int ToInt(){
		
		return int.Parse(Value);
		
	}
	public bool ToBool(){
		
		return Boolean.Parse(Value);
		
	}
	/// <summary>
	/// Enum.Parse is case-sensitive here and throws on a name that Ease does not define.
	/// </summary>
	public DG.Tweening.Ease ToEase(){
		
		return ((DG.Tweening.Ease)Enum.Parse(typeof(DG.Tweening.Ease),Value));
		
	}
	public DG.Tweening.LoopType ToLoopType(){
		
		return ((DG.Tweening.LoopType)Enum.Parse(typeof(DG.Tweening.LoopType),Value));
		
	}
	
	
	/// <summary>
	/// Any other value, including null, falls back to Related.
	/// </summary>
	public RainMoveOption ToRainMoveOption(){
		if(Value=="RainMoveOptionRelated")
			return RainMoveOption.Related;
		else if(Value =="RainMoveOptionPararrel")
			return RainMoveOption.Pararrel;
		else
			return RainMoveOption.Related;
	}
	public tk2dBaseSprite.Anchor ToAnchor(){

		
		// A mismatched Class is only logged; the conversion still goes ahead on Value.
		if(Class!="Anchor"){
			Debug.Log(Name+" Class not Anchor ::"+Value);
		}
		
		
		if(Value =="LowerLeft")
			return tk2dBaseSprite.Anchor.LowerLeft;
		if(Value =="LowerCenter")
			return tk2dBaseSprite.Anchor.LowerCenter;	
		if(Value =="LowerRight")
			return tk2dBaseSprite.Anchor.LowerRight;
		if(Value =="MiddleLeft")
			return tk2dBaseSprite.Anchor.MiddleLeft;
		if(Value =="MiddleCenter")
			return tk2dBaseSprite.Anchor.MiddleCenter;
		if(Value =="MiddleRight")
			return tk2dBaseSprite.Anchor.MiddleRight;
		if(Value =="UpperLeft")
			return tk2dBaseSprite.Anchor.UpperLeft;
		if(Value =="UpperCenter")
			return tk2dBaseSprite.Anchor.UpperCenter;
		// Any name not listed falls back to MiddleCenter.
		if(Value =="UpperRight")
			return tk2dBaseSprite.Anchor.UpperRight;
		else
			return tk2dBaseSprite.Anchor.MiddleCenter;
	}
}
