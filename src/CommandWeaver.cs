/*
 * Builds command documents for storage and playback and supplies their localized display names.
 * Each weave method creates a root (<Command> or <CameraCommand>) and sets the target id and
 * command type both as public fields and as child elements. It then appends one <Param> per
 * parameter with Class, Name and Val children, and calls CreateParamStruct so the node's Params
 * list matches the XML. Static LanInfo tables filled in Start feed GetOuterCommandType, which
 * CreateParamStruct calls on the non-client side, so display names depend on a CommandWeaver
 * having started.
 */
using System;
using System.Xml;

using UnityEngine;



/// <summary>
/// 命令編織類別：
/// 負責編織指令為XML格式的字串，以便於儲存；
/// 以及，在編輯時將指令注入指定物件中(保存成CommandNode)；
/// </summary>
public class CommandWeaver:MonoBehaviour{
    public CommandNode ComNode;                 //命令節點，便於調用

    #region 產生指令時，產生器的語言翻譯內容
    /// <summary>
    /// Each LanInfo holds one display name per language. They are static and shared by every
    /// CommandWeaver and by CommandNode, and stay as freshly constructed instances until Start
    /// writes their strings.
    /// </summary>
    public static LanInfo SetPosLI = new LanInfo();
    public static LanInfo MoveToLI = new LanInfo();
    public static LanInfo ScaleToLI = new LanInfo();
    public static LanInfo FadeToLI = new LanInfo();
    public static LanInfo RotateToLI = new LanInfo();
    public static LanInfo ShakeLI = new LanInfo();
    public static LanInfo SplashLI = new LanInfo();
    public static LanInfo RainLI = new LanInfo();
    public static LanInfo PlayAudioLI = new LanInfo();
    public static LanInfo L2DApplyDataLI = new LanInfo();
    #endregion
    /// <summary>
    /// Unity runs Start once per enabled instance before its first frame update; every instance
    /// writes the same values, so extra components rewrite identical text.
    /// </summary>
    void Start()
    {
        #region 初始化產生指令時，產生器的語言翻譯內容

        SetPosLI.ENG = "SetPosition";
        SetPosLI.CHT = "初始位置";
        SetPosLI.CHS = "初始位置";
        SetPosLI.JPN = "初期位置設定";
        SetPosLI.FRA = string.Empty;
        SetPosLI.KOR = string.Empty;

        MoveToLI.ENG = "Move";
        MoveToLI.CHT = "移動";
        MoveToLI.CHS = "移动";
        MoveToLI.JPN = "移動";
        MoveToLI.FRA = string.Empty;
        MoveToLI.KOR = string.Empty;

        ScaleToLI.ENG = "Scale";
        ScaleToLI.CHT = "縮放";
        ScaleToLI.CHS = "缩放";
        ScaleToLI.JPN = "拡大／縮小";
        ScaleToLI.FRA = string.Empty;
        ScaleToLI.KOR = string.Empty;

        FadeToLI.ENG = "Fade";
        FadeToLI.CHT = "透明度";
        FadeToLI.CHS = "透明度";
        FadeToLI.JPN = "フェード";
        FadeToLI.FRA = string.Empty;
        FadeToLI.KOR = string.Empty;

        RotateToLI.ENG = "Rotation";
        RotateToLI.CHT = "旋轉";
        RotateToLI.CHS = "旋转";
        RotateToLI.JPN = "回転";
        RotateToLI.FRA = string.Empty;
        RotateToLI.KOR = string.Empty;

        ShakeLI.ENG = "Shake";
        ShakeLI.CHT = "震動";
        ShakeLI.CHS = "震动";
        ShakeLI.JPN = "シェイク";
        ShakeLI.FRA = string.Empty;
        ShakeLI.KOR = string.Empty;

        SplashLI.ENG = "Splash";
        SplashLI.CHT = "潑灑";
        SplashLI.CHS = "泼洒";
        SplashLI.JPN = "はねかけ";
        SplashLI.FRA = string.Empty;
        SplashLI.KOR = string.Empty;

        RainLI.ENG = "Rain";
        RainLI.CHT = "雨";
        RainLI.CHS = "雨";
        RainLI.JPN = "粒子誘導";
        RainLI.FRA = string.Empty;
        RainLI.KOR = string.Empty;

        PlayAudioLI.ENG = "PlayAudio";
        PlayAudioLI.CHT = "播放聲音";
        PlayAudioLI.CHS = "播放声音";
        PlayAudioLI.JPN = "音声再生";
        PlayAudioLI.FRA = string.Empty;
        PlayAudioLI.KOR = string.Empty;

        L2DApplyDataLI.ENG = "L2D_ApplyData";
        L2DApplyDataLI.CHT = "L2D_設定";
        L2DApplyDataLI.CHS = "L2D_设定";
        L2DApplyDataLI.JPN = "L2D_設定";
        L2DApplyDataLI.FRA = string.Empty;
        L2DApplyDataLI.KOR = string.Empty;

        #endregion
    }

    #region 產生命令

    /// <summary>
    /// 產生影片鏡頭用的指令
    /// </summary>
    /// <param name="TargetCameraIndex">目標鏡頭編號</param>
    /// <param name="commandType">指令類型(移動、拉近拉遠...)</param>
    /// <param name="Parameters">指令參數(Ex:位置、持續時間)</param>
    /// <returns></returns>
    public static CameraCommandNode WeaveCameraCommandToXML(int TargetCameraIndex,string commandType, params string[] Parameters)
    {
        
        // Mirrors WeaveCommandToXML for cameras: the root is <CameraCommand> and the target is a
        // camera index element instead of TargetObjID.
        CameraCommandNode commandNode = new CameraCommandNode(); //產生命令的實例(純XML)
        commandNode.LoadXml("<CameraCommand></CameraCommand>");  //建立指令的節點(XML)
        commandNode.TargetCameraIndex = TargetCameraIndex;       //指定目標物件的ID
        commandNode.CommandType = commandType;                   //指定指令內容類型

        //將資料注入公開成員中
        XmlElement ele = commandNode.CreateElement("TargetCameraIndex");
        XmlText txt = commandNode.CreateTextNode(TargetCameraIndex.ToString());
        commandNode.DocumentElement.AppendChild(ele);
        // LastChild is the element appended on the previous line, so each text node lands inside
        // its own element.
        commandNode.DocumentElement.LastChild.AppendChild(txt);


        ele = commandNode.CreateElement("CommandType");
        txt = commandNode.CreateTextNode(commandType);
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);

        for (int i = 0; i < Parameters.Length; i++)
        {
            // Each string must be "Class:Name:Value", e.g. "float:Delay:0.5". Fewer than three
            // parts throws IndexOutOfRangeException, and anything after a third colon is dropped.
            string[] pair = Parameters[i].Split(':');

            XmlElement paramNode = commandNode.CreateElement("Param");

            //Class
            XmlElement paramChildNode = commandNode.CreateElement("Class");
            XmlText par = commandNode.CreateTextNode(pair[0]);
            paramNode.AppendChild(paramChildNode);
            paramNode.LastChild.AppendChild(par);

            //Name
            paramChildNode = commandNode.CreateElement("Name");
            par = commandNode.CreateTextNode(pair[1]);
            paramNode.AppendChild(paramChildNode);
            paramNode.LastChild.AppendChild(par);

            //Value
            paramChildNode = commandNode.CreateElement("Val");
            par = commandNode.CreateTextNode(pair[2]);
            paramNode.AppendChild(paramChildNode);
            paramNode.LastChild.AppendChild(par);


            // Params follow TargetCameraIndex and CommandType in argument order, which the
            // positional reads later depend on.
            commandNode.DocumentElement.AppendChild(paramNode);
            
        }

        commandNode.CreateParamStruct();                          //產生參數結構；
        return commandNode;
    }

    /// <summary>
    /// 產生影片鏡頭用的指令
    /// </summary>
    /// <param name="TargetCameraIndex">目標鏡頭編號</param>
    /// <param name="commandType">指令類型(移動、拉近拉遠...)</param>
    /// <param name="Parameters">指令參數(Ex:位置、持續時間)</param>
    /// <returns></returns>
    public static CameraCommandNode WeaveCameraCommandToXML(int TargetCameraIndex, string commandType, XmlNodeList Parameters)
    {

        CameraCommandNode commandNode = new CameraCommandNode(); //產生命令的實例(純XML)
        commandNode.LoadXml("<CameraCommand></CameraCommand>");  //建立指令的節點(XML)
        commandNode.TargetCameraIndex = TargetCameraIndex;       //指定目標物件的ID
        commandNode.CommandType = commandType;                   //指定指令內容類型

        //將資料注入公開成員中
        XmlElement ele = commandNode.CreateElement("TargetCameraIndex");
        XmlText txt = commandNode.CreateTextNode(TargetCameraIndex.ToString());
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);


        ele = commandNode.CreateElement("CommandType");
        txt = commandNode.CreateTextNode(commandType);
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);

        for (int i = 0; i < Parameters.Count; i++)
        {
            // Each node is imported (copied) into this document, so nodes from another document
            // can be added and the live list keeps its nodes while this loop runs.
            commandNode.DocumentElement.AppendChild(commandNode.ImportNode(Parameters[i], true));
        }

        commandNode.CreateParamStruct();                          //產生參數結構；
        return commandNode;
    }
    /// <summary>
    /// 產生指令(以字串陣列的方式產生)
    /// </summary>
    /// <param name="targetObjId">目標物件ID</param>
    /// <param name="commandType">指令類型(移動、拉近拉遠...)</param>
    /// <param name="Parameters">指令參數(Ex:位置、持續時間)</param>
    /// <returns></returns>
    public static CommandNode WeaveCommandToXML(int targetObjId, string commandType, params string[] Parameters)
    {

        CommandNode commandNode = new CommandNode(); //產生命令的實例(純XML)
        commandNode.LoadXml("<Command></Command>");  //建立指令的節點(XML)
        commandNode.TargetObjectID = targetObjId;    //指定目標物件的ID
        // CommandType has to be set before the closing CreateParamStruct call, because that call
        // derives CommandType_Outer from it.
        commandNode.CommandType = commandType;       //指定指令內容類型

        //將資料注入公開成員中
        XmlElement ele = commandNode.CreateElement("TargetObjID");
        XmlText txt = commandNode.CreateTextNode(targetObjId.ToString());
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);


        ele = commandNode.CreateElement("CommandType");
        txt = commandNode.CreateTextNode(commandType);
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);

        for (int i = 0; i < Parameters.Length; i++)
        {
            // Same colon format as the camera overload: "float:Delay:0.5" yields Class float, Name
            // Delay, Val 0.5.
            string[] pair = Parameters[i].Split(':');

            XmlElement paramNode = commandNode.CreateElement("Param");

            //Class
            XmlElement paramChildNode = commandNode.CreateElement("Class");
            XmlText par = commandNode.CreateTextNode(pair[0]);
            paramNode.AppendChild(paramChildNode);
            paramNode.LastChild.AppendChild(par);

            //Name
            paramChildNode = commandNode.CreateElement("Name");
            par = commandNode.CreateTextNode(pair[1]);
            paramNode.AppendChild(paramChildNode);
            paramNode.LastChild.AppendChild(par);

            //Value
            paramChildNode = commandNode.CreateElement("Val");
            par = commandNode.CreateTextNode(pair[2]);
            paramNode.AppendChild(paramChildNode);
            paramNode.LastChild.AppendChild(par);


            // Param elements come after TargetObjID and CommandType; CreateParamStruct selects
            // only /Command/Param, so those first two children never become params.
            commandNode.DocumentElement.AppendChild(paramNode);


        }

        commandNode.CreateParamStruct();                          //產生參數結構；
        return commandNode;
    }

    /// <summary>
    /// 產生指令(直接以XmlNodeList產生)，影片編輯器中進行剪輯時使用，產生可直接進行播放的指令
    /// </summary>
    /// <param name="targetObjId">目標物件ID</param>
    /// <param name="commandType">指令類型(移動、拉近拉遠...)</param>
    /// <param name="Parameters">指令參數(Ex:位置、持續時間)</param>
    /// <returns>產生完成之指令(XML格式)</returns>
    public static CommandNode WeaveCommandToXML(int targetObjId, string commandType, XmlNodeList Parameters)
    {

        // The supplied nodes should be <Param> elements with Class, Name and Val children in that
        // order, because CreateParamStruct reads the children by index.
        CommandNode commandNode = new CommandNode(); //產生命令的實例(純XML)
        commandNode.LoadXml("<Command></Command>");  //建立指令的節點(XML)
        commandNode.TargetObjectID = targetObjId;    //指定目標物件的ID
        commandNode.CommandType = commandType;       //指定指令內容類型

        //將資料注入公開成員中
        XmlElement ele = commandNode.CreateElement("TargetObjID");
        XmlText txt = commandNode.CreateTextNode(targetObjId.ToString());
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);


        ele = commandNode.CreateElement("CommandType");
        txt = commandNode.CreateTextNode(commandType);
        commandNode.DocumentElement.AppendChild(ele);
        commandNode.DocumentElement.LastChild.AppendChild(txt);

        for (int i = 0; i < Parameters.Count; i++)
        {
            // As in the camera overload, each node is imported (copied) into this document.
            commandNode.DocumentElement.AppendChild(commandNode.ImportNode(Parameters[i], true));
        }

        // Imported nodes that are not named Param stay in the XML but are not turned into params,
        // since only /Command/Param is selected.
        commandNode.CreateParamStruct();                          //產生參數結構；

        return commandNode;
    }

    /// <summary>
    /// 解析參數
    /// </summary>
    /// <param name="param">一般形式的參數字串</param>
    /// <returns>XML  子節點形式的參數</returns>
    private string[] CreateParameterForXML(string param)
    {
        // Every part of the split is returned, so a value containing ':' yields more than three
        // entries.
        string[] parameters = param.Split(':');

        return parameters;
    }

    /// <summary>
    /// 取得指令的外層類型顯示文字
    /// </summary>
    /// <param name="CommandType">內層執行用指令類型字串</param>
    /// <returns>外層會看到的指令類型字串</returns>
    public static string GetOuterCommandType(string CommandType)
    {
        // An unmatched type leaves tmp as a fresh LanInfo, so the result is whatever that instance
        // holds. "SetPos" and "SetPosition" share one table.
        LanInfo tmp = new LanInfo();
        string result = string.Empty;

        if (CommandType == "SetPos" || CommandType == "SetPosition")
        {
            tmp = SetPosLI;
        }
        else if (CommandType == "MoveTo")
        {
            tmp = MoveToLI;
        }
        else if (CommandType == "ScaleTo")
        {
            tmp = ScaleToLI;
        }
        else if (CommandType == "FadeTo")
        {
            tmp = FadeToLI;
        }
        else if (CommandType == "RotateTo")
        {
            tmp = RotateToLI;
        }
        else if (CommandType == "Shake")
        {
            tmp = ShakeLI;
        }
        else if (CommandType == "Splash")
        {
            tmp = SplashLI;
        }
        else if (CommandType == "Rain")
        {
            tmp = RainLI;
        }
        else if (CommandType == "PlayAudio")
        {
            tmp = PlayAudioLI;
        }
        else if (CommandType == "L2D_ApplyData")
        {
            tmp = L2DApplyDataLI;
        }


        // Both the short code and the culture name are accepted, e.g. "ja-jp" with "Shake" gives
        // "シェイク"; any other value, "FRA" and "KOR" included, falls back to ENG.
        if (EditorCore.Language == "CHT" || EditorCore.Language == "zh-tw")
        {
            result = tmp.CHT;
        }
        else if (EditorCore.Language == "CHS" || EditorCore.Language == "zh-cn")
        {
            result = tmp.CHS;
        }
        else if (EditorCore.Language == "JPN" || EditorCore.Language == "ja-jp")
        {
            result = tmp.JPN;
        }
        else
        {
            result = tmp.ENG;
        }

        return result;
    }

    #endregion
}



/// <summary>
/// 枚舉字串標記用屬性。目前使用於定義指令枚舉以產生列表用資料來源。
/// </summary>
public class StringValueAttribute : Attribute
{
    /// <summary>
    /// StringValue can be set publicly only through this constructor; its setter is protected, so
    /// subclasses may also change it.
    /// </summary>
    public StringValueAttribute(string value) { this.StringValue = value; }
    public string StringValue { get; protected set; }
}
