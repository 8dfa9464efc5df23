/*
 * Represents one effect command of an editor material as a button in a timeline list. Typing a
 * delay writes it into the command's "Delay" parameter, reruns the matching FX editor (ReEdit,
 * then WeaveCommand) and asks the material to rearrange its effects. OpenFXEditor records this
 * button as the command being edited, points EditorCore.TargetMaterial at its material and opens
 * the editor for the command type that the material type allows. Every frame, Update moves the
 * button off to the left once it scrolls above a threshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommandNodeBtn : MonoBehaviour {

	public Button btn;
	public CommandNode commandNode;
	public InputField InputDelay;
	/// <summary>
	/// Last delay parsed successfully from InputDelay.
	/// </summary>
	public float curDelay;
	/// <summary>
	/// Owning material; its FrameID and MatID locate it in EditorCore.EC.Frames.
	/// </summary>
	public EditorMaterial MaterialBelongs;
	public RectTransform ThisRect;
	public RectTransform ParentRect;
	// Use this for initialization
	void Start () {
		// Cached here because Update reads both rects every frame.
		ThisRect = this.gameObject.GetComponent<RectTransform>();
		ParentRect = this.gameObject.transform.parent.GetComponent<RectTransform>();
	}

	public void SetDelay () {
		float newDelay = 0;
		// Non-numeric text leaves curDelay and the command untouched.
		if(float.TryParse(InputDelay.text , out newDelay)){
			curDelay = newDelay;
			// Each parameter named "Delay" triggers its own rewrite, editor rerun and rearrange.
			for(int j = 0 ; j < commandNode.Params.Count ; j++){
				if(commandNode.Params[j].Name == "Delay"){
					commandNode.Params[j].Value = curDelay.ToString();
					EditDelay(curDelay);
					MaterialBelongs.ArrangeFXContent();
				}
			}
		}
	}
	/// <summary>
	/// Points EditorCore.TargetMaterial at this button's material before rerunning the editor that
	/// matches CommandType; unknown types do nothing.
	/// </summary>
	void EditDelay(float newDelay){
		EditorCore.TargetMaterial = EditorCore.EC.Frames[MaterialBelongs.FrameID].Mats[MaterialBelongs.MatID];
		// SetPosition is the one case that does not copy the delay into the editor's InputDelay
		// and that calls WeaveCommand(false).
		if(commandNode.CommandType == "SetPosition"){			
			FX_SetPosEditor.SetPosEdit.ReEdit(commandNode);
			FX_SetPosEditor.SetPosEdit.WeaveCommand(false);
		}else if(commandNode.CommandType == "MoveTo"){
			FX_MoveEditor.MoveEdit.ReEdit(commandNode);
			FX_MoveEditor.MoveEdit.InputDelay.text = curDelay.ToString();
			FX_MoveEditor.MoveEdit.WeaveCommand();
		}else if(commandNode.CommandType == "ScaleTo"){
			FX_ScaleEditor.ScaleEdit.ReEdit(commandNode);
			FX_ScaleEditor.ScaleEdit.InputDelay.text = curDelay.ToString();
			FX_ScaleEditor.ScaleEdit.WeaveCommand();
		}else if(commandNode.CommandType == "FadeTo"){
			FX_FadeEditor.FadeEdit.ReEdit(commandNode);
			FX_FadeEditor.FadeEdit.InputDelay.text = curDelay.ToString();
			FX_FadeEditor.FadeEdit.WeaveCommand();
		}else if(commandNode.CommandType == "RotateTo"){
			FX_RotateEditor.RotateEdit.ReEdit(commandNode);
			FX_RotateEditor.RotateEdit.InputDelay.text = curDelay.ToString();
			FX_RotateEditor.RotateEdit.WeaveCommand();
		}else if(commandNode.CommandType == "Shake"){
			FX_ShakeEditor.ShakeEdit.ReEdit(commandNode);
			FX_ShakeEditor.ShakeEdit.InputDelay.text = curDelay.ToString();
			FX_ShakeEditor.ShakeEdit.WeaveCommand();
		}else if(commandNode.CommandType == "Splash"){
			FX_SplashEditor.SplashEdit.ReEdit(commandNode);
			FX_SplashEditor.SplashEdit.InputDelay.text = curDelay.ToString();
			FX_SplashEditor.SplashEdit.WeaveCommand();
		}else if(commandNode.CommandType == "Rain"){
			FX_RainEditor.RainEdit.ReEdit(commandNode);
			FX_RainEditor.RainEdit.InputDelay.text = curDelay.ToString();
			FX_RainEditor.RainEdit.WeaveCommand();
		}else if(commandNode.CommandType == "PlayAudio"){
			FX_PlayAudioEditor.PlayAudioEdit.ReEdit(commandNode);
			FX_PlayAudioEditor.PlayAudioEdit.InputDelay.text = curDelay.ToString();
			FX_PlayAudioEditor.PlayAudioEdit.WeaveCommand();
		}else if(commandNode.CommandType == "L2D_ApplyData"){
			FX_L2D_ApplyData.L2D_ApplyData.ReEdit(commandNode);
			FX_L2D_ApplyData.L2D_ApplyData.InputDelay.text = curDelay.ToString();
			FX_L2D_ApplyData.L2D_ApplyData.WeaveCommand();
		}
	}

	public void OpenFXEditor(bool Edit = false){
		EditorCore.EC.EdittingCmdBtn = this.GetComponent<CommandNodeBtn>();
		EditorCore.TargetMaterial = EditorCore.EC.Frames[MaterialBelongs.FrameID].Mats[MaterialBelongs.MatID];

		// The key is "FrameID_MatID"; frame 2, material 5 gives "2_5". A match with the previously
		// opened key sets isSameTexture, and Edit=true forces it true either way.
		if (FXEditor.LastTargetMaterialInstanceID == MaterialBelongs.FrameID.ToString() + "_" + MaterialBelongs.MatID.ToString()) {
			Debug.Log("same");
			FXEditor.Instance.isSameTexture = true;
		} else {
			Debug.Log("not same");
			FXEditor.Instance.isSameTexture = false;
		}
		if (Edit) {
			Debug.Log("Edit");
			FXEditor.Instance.isSameTexture = true;
		}


		EditorCore.TargetMaterial = EditorCore.EC.Frames[MaterialBelongs.FrameID].Mats[MaterialBelongs.MatID];
		FXEditor.LastTargetMaterialInstanceID  =  MaterialBelongs.FrameID.ToString() + "_" + MaterialBelongs.MatID.ToString();


		EditorCore.EC.FXeditor.EdittingMatType =  EditorCore.EC.Frames[MaterialBelongs.FrameID].Mats[MaterialBelongs.MatID].MaterialType;
		Debug.Log(EditorCore.TargetMaterial);
		// Audio materials always open the PlayAudio editor, whatever the command type.
		if(EditorCore.EC.FXeditor.EdittingMatType == MatType.Audio){
			FX_PlayAudioEditor.PlayAudioEdit.ReEdit(commandNode);
			EditorCore.EC.FXeditor.SetOptions_PlayAudio();
			EditorCore.TargetMaterial.EditorMat.CallFXEditor();
			
		}else if(EditorCore.EC.FXeditor.EdittingMatType == MatType.Image){
			if(commandNode.CommandType == "SetPosition"){			
				FX_SetPosEditor.SetPosEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_SetPos();
			}else if(commandNode.CommandType == "MoveTo"){
				FX_MoveEditor.MoveEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Move();
			}else if(commandNode.CommandType == "ScaleTo"){
				FX_ScaleEditor.ScaleEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Scale();
			}else if(commandNode.CommandType == "FadeTo"){
				FX_FadeEditor.FadeEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Fade();
			}else if(commandNode.CommandType == "RotateTo"){
				FX_RotateEditor.RotateEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Rotation();
			}else if(commandNode.CommandType == "Shake"){
				FX_ShakeEditor.ShakeEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Shake();
			}else if(commandNode.CommandType == "Splash"){
				// Splash and Rain editors are taken from FXeditor.CanvasList entries 6 and 7
				// instead of static instances.
				EditorCore.EC.FXeditor.CanvasList[6].rectTrans.GetComponent<FX_SplashEditor>().ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Splash();
			}else if(commandNode.CommandType == "Rain"){
				EditorCore.EC.FXeditor.CanvasList[7].rectTrans.GetComponent<FX_RainEditor>().ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Rain();
			}			
			EditorCore.TargetMaterial.EditorMat.CallFXEditor();
			// After opening for any image command except FadeTo, the FX editor's third button is
			// made non-interactable.
			if(commandNode.CommandType != "FadeTo"){
				EditorCore.EC.FXeditor.Btns[2].interactable = false;
			}
		}else if(EditorCore.EC.FXeditor.EdittingMatType == MatType.L2D_Character){
			if(commandNode.CommandType == "SetPosition"){			
				FX_SetPosEditor.SetPosEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_SetPos();
			}else if(commandNode.CommandType == "MoveTo"){
				FX_MoveEditor.MoveEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Move();
			}else if(commandNode.CommandType == "ScaleTo"){
				FX_ScaleEditor.ScaleEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Scale();
			}else if(commandNode.CommandType == "RotateTo"){
				FX_RotateEditor.RotateEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Rotation();
			}else if(commandNode.CommandType == "Shake"){
				FX_ShakeEditor.ShakeEdit.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_Shake();
			}else if(commandNode.CommandType == "L2D_ApplyData"){
				FX_L2D_ApplyData.L2D_ApplyData.ReEdit(commandNode);
				EditorCore.EC.FXeditor.SetOptions_L2D_ApplyMotion();
			}
			EditorCore.TargetMaterial.EditorMat.CallFXEditor();
		}
	}
	public void DeleteCommand(){
		// Removal is delegated to the owning material, which receives this button.
		MaterialBelongs.DeleteFX(this.GetComponent<CommandNodeBtn>());
	}
	// Update is called once per frame
	void Update () {
		// Own y plus parent y decides the x position: own -40 and parent 60 give 20 > 15, so x =
		// -500; otherwise x = 10. y always follows the button image's y.
		if(ThisRect.anchoredPosition.y + ParentRect.anchoredPosition.y > 15){
			ThisRect.anchoredPosition = new Vector2(-500 , btn.image.rectTransform.anchoredPosition.y);
		}else{
			ThisRect.anchoredPosition = new Vector2(10 , btn.image.rectTransform.anchoredPosition.y);
		}
	}
}
