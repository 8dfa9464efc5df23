/*
 * Drives the editor panel that builds an L2D_ApplyData command for the target material. The
 * command has four integer indices (pose, motion, expression, physics) and a delay, all held as
 * text in InputFields. InitL2D loads the material's L2DData into the preview object. PlusIndex and
 * MinusIndex step the indices with wrap-around, bounded by that data's path lists. WeaveCommand
 * validates the fields and either adds a new command or replaces the one ReEdit loaded, and
 * EdittingCommandNode carries which of those two cases applies.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class FX_L2D_ApplyData : MonoBehaviour
{

	/*    Editor Mode    */

	public L2D_Object L2D_PreviewObject;

	/// <summary>
	/// Supplies the path lists whose counts bound the index fields; InitL2D reloads it from the
	/// target material on every call.
	/// </summary>
	public L2DData CurL2DData;


	public InputField PoseInputIndex;

	public InputField MotionInputIndex;

	public InputField ExpressionInputIndex;

	public InputField PhysicsInputIndex;

	public InputField InputDelay;

	public static FX_L2D_ApplyData L2D_ApplyData;

	/// <summary>
	/// A node with no Params makes WeaveCommand add a new command; a node with Params makes it
	/// replace that command under the same CommandID. It starts null, so WeaveCommand needs ReEdit
	/// or an earlier WeaveCommand to have set it.
	/// </summary>
	public CommandNode EdittingCommandNode = null;

	public LanInfo LI;

	public List<LanInfo> LanTxt = new List<LanInfo>();
	void Awake()
	{
		// Publishes this component through the static field so other code can reach the panel; if
		// several exist, the last one to wake wins.
		L2D_ApplyData = this.gameObject.GetComponent<FX_L2D_ApplyData>();
	}
	void Start ()
	{
	}

	void SetLanguage()
	{
		foreach(LanInfo lt in LanTxt)
		{
			lt.Reset();
		}
	}
	public void InitL2D()
	{
		// When the new target shares the previous texture the typed values are kept; otherwise
		// every field goes back to 0.
		if (FXEditor.Instance.isSameTexture)
		{
		}
		else
		{
			ApplyDefaultParameters();
		}

		CurL2DData = EditorCore.TargetMaterial.EditorMat.L2D_Data;
		// The preview is reinitialized on every call, even when the texture is unchanged and the
		// fields were kept.
		L2D_PreviewObject.Initialize(CurL2DData);
	}

	private void ApplyDefaultParameters()
	{
		PoseInputIndex.text = "0";
		MotionInputIndex.text = "0";
		ExpressionInputIndex.text = "0";
		PhysicsInputIndex.text = "0";
		InputDelay.text = "0";

	}
	
	void Update ()
	{

	}

	/// <summary>
	/// Steps the chosen index up by one, wrapping to 0 when it would reach the list count; with
	/// three pose paths, text 2 becomes 0 and text 1 becomes 2. int.Parse throws on non-numeric
	/// text, and an unmatched mode name does nothing.
	/// </summary>
	public void PlusIndex(string modeName)
	{
		if (modeName == "Pose")
		{
			if (int.Parse(PoseInputIndex.text)+1 >= CurL2DData.PoseFilePath.Count)
			{
				PoseInputIndex.text = "0";
				return;
			}
			PoseInputIndex.text = ( int.Parse(PoseInputIndex.text) + 1).ToString();

			L2D_PreviewObject.poseIndex = int.Parse(PoseInputIndex.text);
		}
		if (modeName == "Motion")
		{
			if (int.Parse(MotionInputIndex.text) + 1 >= CurL2DData.MotionFilePath.Count)
			{
				MotionInputIndex.text = "0";
				return;
			}
			MotionInputIndex.text = ( int.Parse(MotionInputIndex.text) + 1).ToString();

			L2D_PreviewObject.motionIndex = int.Parse(MotionInputIndex.text);
		}
		// Expression is never pushed to the preview object; PlayExpression reads the field each
		// time it is called.
		if (modeName == "Expression")
		{
			if (int.Parse(ExpressionInputIndex.text) + 1 >= CurL2DData.ExpressionFilePath.Count)
			{
				ExpressionInputIndex.text = "0";
				return;
			}
			ExpressionInputIndex.text = ( int.Parse(ExpressionInputIndex.text) + 1).ToString();
		}
		if (modeName == "Physics")
		{
			if (int.Parse(PhysicsInputIndex.text) + 1 >= CurL2DData.PhysicsFilePath.Count)
			{
				PhysicsInputIndex.text = "0";
				return;
			}
			PhysicsInputIndex.text = ( int.Parse(PhysicsInputIndex.text) + 1).ToString();
			L2D_PreviewObject.physicsIndex = int.Parse(PhysicsInputIndex.text);
		}
	}

	public void PlayExpression()
	{
		L2D_PreviewObject.PlayExpression(int.Parse(ExpressionInputIndex.text));

	}

	/// <summary>
	/// Mirror of PlusIndex: stepping below 0 wraps to count minus 1, so text 0 with three motion
	/// paths becomes 2, and an empty list gives -1.
	/// </summary>
	public void MinusIndex(string modeName)
	{
		if (modeName == "Pose")
		{
			if (int.Parse(PoseInputIndex.text) - 1 < 0)
			{
				PoseInputIndex.text = (CurL2DData.PoseFilePath.Count - 1).ToString();
				return;
			}
			PoseInputIndex.text = (int.Parse(PoseInputIndex.text) - 1).ToString();
			L2D_PreviewObject.poseIndex = int.Parse(PoseInputIndex.text);
		}
		if (modeName == "Motion")
		{
			if (int.Parse(MotionInputIndex.text) - 1 < 0)
			{
				MotionInputIndex.text = (CurL2DData.MotionFilePath.Count - 1).ToString();
				return;
			}
			MotionInputIndex.text = (int.Parse(MotionInputIndex.text) - 1).ToString();
			L2D_PreviewObject.motionIndex = int.Parse(MotionInputIndex.text);
		}
		if (modeName == "Expression")
		{
			if (int.Parse(ExpressionInputIndex.text) - 1 < 0)
			{
				ExpressionInputIndex.text = (CurL2DData.ExpressionFilePath.Count - 1).ToString();
				return;
			}
			ExpressionInputIndex.text = (int.Parse(ExpressionInputIndex.text) - 1).ToString();

		}
		if (modeName == "Physics")
		{
			if (int.Parse(PhysicsInputIndex.text) - 1 < 0)
			{
				PhysicsInputIndex.text = (CurL2DData.PhysicsFilePath.Count - 1).ToString();
				return;
			}
			PhysicsInputIndex.text = (int.Parse(PhysicsInputIndex.text) -1).ToString();
			L2D_PreviewObject.physicsIndex = int.Parse(PhysicsInputIndex.text);

		}
	}

	public bool WeaveCommand()
	{
		// Only checks that the four index fields parse; the parsed value is discarded and nothing
		// is compared with the path list counts.
		int temp = 0;
		if (!int.TryParse(PoseInputIndex.text, out temp))
		{
			Debug.Log("Error : Can't Parse PoseIndex");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse PoseIndex", true);
			return false;
		}
		if (!int.TryParse(MotionInputIndex.text, out temp))
		{
			Debug.Log("Error : Can't Parse MotionIndex");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse MotionIndex", true);
			return false;
		}
		if (!int.TryParse(PhysicsInputIndex.text, out temp))
		{
			Debug.Log("Error : Can't Parse PhysicsIndex");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse PhysicsIndex", true);
			return false;
		}
		if (!int.TryParse(ExpressionInputIndex.text, out temp))
		{
			Debug.Log("Error : Can't Parse ExpressionIndex");
			MessageSystem.Instance.ShowMessage("Error : Can't Parse ExpressionIndex", true);
			return false;
		}
		// An empty delay becomes 0; any other delay text is woven as typed.
		if (string.IsNullOrEmpty(InputDelay.text))
		{
			InputDelay.text = "0";
		}
		

		//Weave Command
		if (EdittingCommandNode.Params.Count == 0)
		{
			// Each parameter is encoded as type:name:value, and ReEdit reads them back by position
			// in this order, so reordering them here breaks re-editing.
			CommandNode CN = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "L2D_ApplyData", new string[] { "int:PoseIndex:" + PoseInputIndex.text, "int:MotionIndex:" + MotionInputIndex.text, "int:ExpressionIndex:" + ExpressionInputIndex.text, "int:PhysicsIndex:" + PhysicsInputIndex.text, "float:Delay:" + InputDelay.text });

			CN = GetCommandNodeWithOuterCommandType(CN);
			EditorCore.TargetMaterial.EditorMat.AddCommand(CN);

			FXEditor.Instance.ShowQuickPreviewBtn(false);
		}
		else
		{
			// The rebuilt node gets the edited command's CommandID, so the replacement carries the
			// same ID as the command being edited.
			int ID = EdittingCommandNode.CommandID;
			EdittingCommandNode = CommandWeaver.WeaveCommandToXML(EditorCore.TargetMaterial.MatID, "L2D_ApplyData", new string[] { "int:PoseIndex:" + PoseInputIndex.text, "int:MotionIndex:" + MotionInputIndex.text, "int:ExpressionIndex:" + ExpressionInputIndex.text, "int:PhysicsIndex:" + PhysicsInputIndex.text, "float:Delay:" + InputDelay.text });
			EdittingCommandNode.CommandID = ID;
			EdittingCommandNode.CreateParamStruct();
			EdittingCommandNode = GetCommandNodeWithOuterCommandType(EdittingCommandNode);
			EditorCore.TargetMaterial.EditorMat.ReNewCommand(EdittingCommandNode);
		}

		// Replaces the reference so the node just stored is not reused by the next call.
		EdittingCommandNode = new CommandNode();
		return true;
	}

	/// <summary>
	/// Maps EditorCore.Language, given either as a short code or a locale tag, to the matching LI
	/// label; any other value falls back to English. Returns the same node it was given.
	/// </summary>
	public CommandNode GetCommandNodeWithOuterCommandType(CommandNode CN)
	{
		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			CN.CommandType_Outer = LI.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			CN.CommandType_Outer = LI.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			CN.CommandType_Outer = LI.JPN;
		}
		else
		{
			CN.CommandType_Outer = LI.ENG;
		}

		return CN;
	}

	/// <summary>
	/// Same mapping as GetCommandNodeWithOuterCommandType, but returns the label instead of writing
	/// it.
	/// </summary>
	public string GetOuterCommandType()
	{
		string ReString = string.Empty;

		if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
		{
			ReString = LI.CHT;
		}
		else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
		{
			ReString = LI.CHS;
		}
		else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
		{
			ReString = LI.JPN;
		}
		else
		{
			ReString = LI.ENG;
		}

		return ReString;
	}

	public void ReEdit(CommandNode CN)
	{
		// Must run before the fields are filled, because InitL2D can reset them all to 0. The node
		// needs at least five Params in the woven order.
		InitL2D();
		EdittingCommandNode = CN;

		PoseInputIndex.text = EdittingCommandNode.Params[0].Value;
		MotionInputIndex.text = EdittingCommandNode.Params[1].Value;
		ExpressionInputIndex.text = EdittingCommandNode.Params[2].Value;
		PhysicsInputIndex.text = EdittingCommandNode.Params[3].Value;
		InputDelay.text = EdittingCommandNode.Params[4].Value;

		FXEditor.Instance.ShowQuickPreviewBtn(true);
	}
}
