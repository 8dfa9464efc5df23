/*
 * Keeps two static queues of loaded commands, general CommandNode entries and CameraCommandNode
 * entries. Any code can add to them, and DoCommands runs them. Being static, the lists are shared
 * by every instance and outlive the component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using ExtensionMethods;
using System.Runtime.Serialization.Formatters.Binary;

public class CommandReader : SingletonMonoBehaviour<CommandReader> {

	public static CommandReader cr;
	void Awake(){
		cr = gameObject.GetComponent<CommandReader>();
	}
	
	public static List<CommandNode> ComNodes = new List<CommandNode>();
	public static List<CameraCommandNode> CameraComNodes = new List<CameraCommandNode>();
	
	public static void AddCommand(CommandNode newCommand){
		ComNodes.Add(newCommand);
		
		// FadeTopPlaneOnIn acts at add time: the top plane becomes opaque in the first param's
		// color before DoCommands ever runs.
		if(newCommand.CommandType=="FadeTopPlaneOnIn"){
			TopPlane.Topplane.Alpha = 1f;
			TopPlane.Topplane.SetColor(newCommand.Params[0].ToColor());
		}
	}
	
	public static void AddCommand(CameraCommandNode newCommand){
		CameraComNodes.Add(newCommand);
	}
	
	public static void ClearCommand(){
		ComNodes.Clear();
		CameraComNodes.Clear();
	}
	/// <summary>
	/// Only general commands are logged and cleared; camera commands stay queued until
	/// ClearCommand.
	/// </summary>
	public static void  StopAllCommands(){
		for(int i = 0;i<ComNodes.Count;i++){
			Debug.Log(ComNodes[i].TargetObjectID);
			Debug.Log(ComNodes[i].CommandType);
			Debug.Log(ComNodes[i].Params.Count);
			Debug.Log(ComNodes[i].OuterXml);
		}	
		ComNodes.Clear();
	}
	/// <summary>
	/// General commands run before camera commands, each list in add order. Nothing is removed, so
	/// a second call runs them all again.
	/// </summary>
	public static void DoCommands(){
		for(int i = 0;i<ComNodes.Count;i++){
			
			ComNodes[i].DoCommand();
			
		}	 
		for(int i = 0;i<CameraComNodes.Count;i++){
		
			CameraComNodes[i].DoCommand();
		}	 
	}
	
}
