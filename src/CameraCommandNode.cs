/*
 * Holds one camera command as an XML document. After XML is loaded, CreateParamStruct turns each
 * Param element into a ParamStruct in Params, and DoCommand then drives the camera at
 * TargetCameraIndex in the current viewer. The lookups return a placeholder with "none" in every
 * field when nothing matches.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using DG.Tweening;
using System.Runtime.Serialization.Formatters.Binary;
using ExtensionMethods;
[System.Serializable]
public class CameraCommandNode : XmlDocument {
	public int TargetCameraIndex = 0;
	public string CommandType_Outer =null;
	public string CommandType;
	public float FXEndTime;
	public int CommandID;
	public List<ParamStruct> Params= new List<ParamStruct>();
	public CameraCommandNode(){
		
	}
	
	/// <summary>
	/// Rebuilds Params from scratch, so a repeat call does not duplicate entries. Each Param
	/// element needs at least three child nodes, read by position as class, name and value.
	/// </summary>
	public void CreateParamStruct(){
		
		Params = new List<ParamStruct>();
		XmlNodeList tempNodeList = null;
		
		tempNodeList = SelectNodes("CameraCommand/Param");
		
		for(int i=0;i<tempNodeList.Count;i++){
			
			

				// Off the client, the full triple is kept and joined with colons: children
				// "Color", "Tint", "(1,0,0,1)" give "Color:Tint:(1,0,0,1)". On the client only the
				// value is kept, so Class and Name stay null and CommandType_Outer is not set.
				if(!ComicServer.instance.isClient){
					ParamStruct tempStruct = new ParamStruct(tempNodeList[i].ChildNodes[0].InnerText,tempNodeList[i].ChildNodes[1].InnerText,tempNodeList[i].ChildNodes[2].InnerText);
				
					tempStruct.ParamString = tempStruct.Class+":"+tempStruct.Name+":"+tempStruct.Value;
					Params.Add(tempStruct);
					CommandType_Outer = CommandWeaver.GetOuterCommandType(CommandType);
				}else{
					ParamStruct tempStruct2 = new ParamStruct(tempNodeList[i].ChildNodes[2].InnerText);
					Params.Add(tempStruct2);
					
				}
			
		


		}
		

		
	}
	
	/// <summary>
	/// Same as the parameterless overload, but reads the node list the caller passes instead of
	/// selecting CameraCommand/Param.
	/// </summary>
	public void CreateParamStruct(XmlNodeList NodeLists){
		
		Params = new List<ParamStruct>();
		
		
		for(int i=0;i<NodeLists.Count;i++){
			
			
			
				if(!ComicServer.instance.isClient){
					ParamStruct tempStruct = new ParamStruct(NodeLists[i].ChildNodes[0].InnerText,NodeLists[i].ChildNodes[1].InnerText,NodeLists[i].ChildNodes[2].InnerText);
					tempStruct.ParamString = tempStruct.Class+":"+tempStruct.Name+":"+tempStruct.Value;
					Params.Add(tempStruct);
					CommandType_Outer = CommandWeaver.GetOuterCommandType(CommandType);
				}else{
					ParamStruct tempStruct2 = new ParamStruct(NodeLists[i].ChildNodes[2].InnerText);
					Params.Add(tempStruct2);
					
				}
			
			
			
		}
		
		
		
	}
	
	public void GenarateOuterCommandType(){
		
		
	}
	
	/// <summary>
	/// Every param is scanned, so if several are named Delay the last one wins.
	/// </summary>
	public ParamStruct GetDelayParam(){
		ParamStruct resultParam = new ParamStruct("none","none","none");
		for(int i=0;i<Params.Count;i++){
			if(Params[i].Name == "Delay")
				resultParam = Params[i];
		}
		return resultParam;
	}
	public ParamStruct GetParam(string paramName, float deleyBefore){
		ParamStruct resultParam = new ParamStruct("none","none","none");
		for(int i=0;i<Params.Count;i++){
			// The delay test does not depend on i, so either every param is eligible or none is. A
			// later match replaces an earlier one.
			if(Params[i].Name == paramName && this.GetDelayParam().ToFloat()<deleyBefore )
				resultParam = Params[i];
		}
		return resultParam;
	}
	
	public static int GetCountOf(string block, string key){
		
		// The key is a regex pattern inside angle brackets, so key "Param" counts "<Param>" but
		// not "</Param>". Regex metacharacters in key change what matches.
		key="<"+key+">";
		MatchCollection matches = null;
		Regex matchkey = new Regex(key);
		
		matches = matchkey.Matches(block);
		return matches.Count;
		
	}
	
	
	public void SetTargetCameraIndex (int newIndex){
		XmlNode doc = DocumentElement;
			TargetCameraIndex = newIndex;
		
		// Needs a loaded document with a TargetCameraIndex descendant under its root. Only the
		// first one is updated, keeping it in step with the field.
		doc.SelectSingleNode ("descendant::TargetCameraIndex").InnerText = newIndex.ToString();
		
    }
	
	public void DoCommand(){
		// Only ToColor is acted on. It needs at least three params: a color, then two floats that
		// go to ColorParam with a linear ease.
		if(CommandType=="ToColor"){
			ColorParam tempColor = new ColorParam(Params[0].ToColor(),Params[1].ToFloat(),Params[2].ToFloat(),Ease.Linear);
			Comic.comic.GetCurViewer().CameraOnStage[TargetCameraIndex].ColorTo(tempColor);
		}
	}


}
