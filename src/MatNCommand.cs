using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[System.SerializableAttribute]
public class MatNCommand {
    public MatType MaterialType;
    public Image Mat;
    public int MatID;
    public float Width;
    public float Height;

    public EditorMaterial EditorMat;

    public string FilePath=string.Empty;

    public List<CommandNode> Commands = new List<CommandNode>();

	public string PreservedID = string.Empty;
	// 他の素材から呼び出されるとき、どの素材から呼び出されるか記録しておく
	public string UsePreserveMatID = string.Empty;

    public MatNCommand(Image mat,int ID) {
        Mat = mat;
        this.MatID = ID;
    }

    /// <summary>
    /// Keeps the last command whose CommandID matches, so with duplicate IDs only the final one is
    /// removed; the list is changed once, after the loop.
    /// </summary>
    public void RemoveCommand(int CommandID) {
        CommandNode tmpNode = new CommandNode();
        for(int i=0;i< Commands.Count;i++) {
            if(Commands[i].CommandID == CommandID) {
                tmpNode = Commands[i];
            }
        }
        Commands.Remove(tmpNode);
    }

    // 他の素材から呼び出す時、位置合わせ用の座標を探す
    public bool hasSetPos() {
        // Returns true if any command has the type "SetPosition"; the loop does not stop at the
        // first match.
        bool tmpBool = false;
        for (int i = 0; i < Commands.Count; i++) {
            if (Commands[i].CommandType == "SetPosition") {
                tmpBool = true;
            }
        }
        return tmpBool;
    }

    // 他の素材から呼び出す時、位置合わせ用の座標を上書き
    public void ReplaceSetPositionCommand(CommandNode newCmn) {
        for (int i = 0; i < Commands.Count; i++) {
            if (Commands[i].CommandType == "SetPosition") {
                // Each SetPosition match gives the same newCmn its ID and rebuilds its parameter
                // struct, then sends it to the editor material of EditorCore.TargetMaterial, not
                // of this instance.
                newCmn.CommandID = Commands[i].CommandID;
                newCmn.CreateParamStruct();
                EditorCore.TargetMaterial.EditorMat.ReNewCommand(newCmn);
            }
        }
    }

    // 素材内のコマンドの対象素材IDをすべて自身にする
    public void ResetAllCommandTarget() {
        CommandNode tmpNode = new CommandNode();
        for (int i = 0; i < Commands.Count; i++) {
            // Each command is retargeted to this material's MatID, so with MatID 3 every command
            // targets 3.
            Commands[i].SetTargetMatID(MatID);
        }
        Commands.Remove(tmpNode);
    }
}
