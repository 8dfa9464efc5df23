/*
 * Bundles one L2D character's assets: raw moc bytes plus lists of texture and text file entries,
 * one list per kind. Entries are added to the lists first. The Add* methods then attach loaded
 * content by exact FileName match, and isLoaded reports ready only when every entry in every list
 * says it is loaded.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class L2DData {
	[HideInInspector]
	public string L2D_MocString = string.Empty;
	[HideInInspector]
	public byte[] L2D_MocBytes = new byte[0];
	public List<L2DTextureFile> PictureFilePath = new List<L2DTextureFile>();
	public List<L2DTextFile> ModelFilePath = new List<L2DTextFile>();
	public List<L2DTextFile> PoseFilePath = new List<L2DTextFile>();
	public List<L2DTextFile> MotionFilePath = new List<L2DTextFile>();
	public List<L2DTextFile> ExpressionFilePath = new List<L2DTextFile>();
	public List<L2DTextFile> PhysicsFilePath = new List<L2DTextFile>();
	/// <summary>
	/// True when there is at least one picture entry or the moc bytes are non-empty, so a freshly
	/// constructed instance returns false.
	/// </summary>
	public bool isAvailable(){
		if(PictureFilePath.Count > 0){return true;}
		if(L2D_MocBytes.Length > 0){return true;}
		return false;
	}
	/// <summary>
	/// Updates every entry whose FileName equals the given name, not just the first; an unknown
	/// name changes nothing. Setting the isLoaded flag here is what isLoaded() later reads for
	/// textures.
	/// </summary>
	public void AddPictureFile(string L2DTextureFileName, Texture2D Texture){
		for(int i = 0; i < PictureFilePath.Count; i++){
			if(PictureFilePath[i].FileName == L2DTextureFileName){
				PictureFilePath[i].Texture = Texture;
				PictureFilePath[i].isLoaded = true;
			}
		}
	}
	/// <summary>
	/// Same name matching as AddPictureFile, but only Text is set; readiness is then judged by each
	/// entry's own isLoaded() method.
	/// </summary>
	public void AddModelFile(string L2DTextFileName,string text){
		for(int i = 0; i < ModelFilePath.Count; i++){
			if(ModelFilePath[i].FileName == L2DTextFileName){
				ModelFilePath[i].Text = text;
			}
		}
	}
	/// <summary>
	/// Pose, motion, expression and physics entries take raw bytes rather than text, with the same
	/// match-by-name rule.
	/// </summary>
	public void AddPoseFile(string L2DTextFileName,byte [] bytes){
		for(int i = 0; i < PoseFilePath.Count; i++){
			if(PoseFilePath[i].FileName == L2DTextFileName){
				PoseFilePath[i].Bytes = bytes;
			}
		}
	}
	public void AddMotionFile(string L2DTextFileName,byte [] bytes){
		for(int i = 0; i < MotionFilePath.Count; i++){
			if(MotionFilePath[i].FileName == L2DTextFileName){
				MotionFilePath[i].Bytes = bytes;
			}
		}
	}
	public void AddExpressionFile(string L2DTextFileName,byte [] bytes){
		for(int i = 0; i < ExpressionFilePath.Count; i++){
			if(ExpressionFilePath[i].FileName == L2DTextFileName){
				ExpressionFilePath[i].Bytes = bytes;
			}
		}
	}
	public void AddPhysicsFile(string L2DTextFileName,byte [] bytes){
		for(int i = 0; i < PhysicsFilePath.Count; i++){
			if(PhysicsFilePath[i].FileName == L2DTextFileName){
				PhysicsFilePath[i].Bytes = bytes;
			}
		}
	}
	/// <summary>
	/// Returns false at the first entry that is not loaded; empty lists pass, so an instance with
	/// no entries at all counts as loaded.
	/// </summary>
	public bool isLoaded(){
		for(int i = 0; i < PictureFilePath.Count; i++){
			if(PictureFilePath[i].isLoaded == false){return false;}
		}
		for(int i = 0; i < ModelFilePath.Count; i++){
			if(ModelFilePath[i].isLoaded() == false){return false;}
		}
		for(int i = 0; i < PoseFilePath.Count; i++){
			if(PoseFilePath[i].isLoaded() == false){return false;}
		}
		for(int i = 0; i < PoseFilePath.Count; i++){
			if(PoseFilePath[i].isLoaded() == false){return false;}
		}
		for(int i = 0; i < MotionFilePath.Count; i++){
			if(MotionFilePath[i].isLoaded() == false){return false;}
		}
		for(int i = 0; i < ExpressionFilePath.Count; i++){
			if(ExpressionFilePath[i].isLoaded() == false){return false;}
		}
		for(int i = 0; i < PhysicsFilePath.Count; i++){
			if(PhysicsFilePath[i].isLoaded() == false){return false;}
		}return true;
	}
}
