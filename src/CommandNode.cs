/*
 * Holds one playback command as an XML document and runs it. CommandWeaver builds the <Command>
 * document and fills TargetObjectID and CommandType. CreateParamStruct then turns each <Param>
 * element into a ParamStruct, in document order. DoCommand reads those params purely by position
 * and picks a branch by CommandType. It then changes or tweens the object at
 * MatOnStage[TargetObjectID] of the current viewer, and for animated cases reports how long the
 * effect runs through SetLongestFXTime. The public fields and the XML are kept in step by hand, as
 * SetTargetMatID does for the target ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;


/// <summary>
/// 執行命令的節點，包含目標ID、指令Type、指令Params、FX時間等資訊；<para></para>
/// ＊考慮到需要變更節點內容、故使用XML格式做為基礎資料結構
/// </summary>
[Serializable]
public class CommandNode : XmlDocument
{
    public int TargetObjectID;              //需執行指令的目標物體ID
    public string CommandType_Outer;        //外層會看到的指令類型字串
    /// <summary>
    /// DoCommand and GetOuterCommandType compare this string exactly and case-sensitively, so a
    /// type spelled differently matches no branch.
    /// </summary>
    public string CommandType;              //內部的指令類型，目前區分為物件狀態指令與效果指令兩類(物件狀態指令Fx時間為0，而效果指令的FX時間大於0)
    public float FXEndTime;                 //該指令執行動畫的最終時間點
    public int CommandID;                   //該指令節點的ID，通常為該命令於欲編輯的MatGroup.XXX物件中，以InternalCommandPool為根節點時的所有子節點中的排序(child index)。(自.5.11後已更改為replayIndex)
    public List<ParamStruct> Params = new List<ParamStruct>();    //節點參數(命令注入時會填入，若是執行繪圖則沒有必要)

    /// <summary>
    /// Leaves the document empty. WeaveCommandToXML loads the &lt;Command&gt; root and sets the
    /// fields, and that has to happen before CreateParamStruct or SetTargetMatID, which both expect
    /// the root to exist.
    /// </summary>
    public CommandNode()
    {

    }

    /// <summary>
    /// 建立參數物件；
    /// </summary>
    public void CreateParamStruct()
    {
        // Replacing the list makes repeated calls rebuild instead of append, so calling again
        // after editing the XML leaves exactly one entry per <Param>.
        this.Params = new List<ParamStruct>();

        // The absolute path only matches <Param> elements directly under a <Command> root, so the
        // TargetObjID and CommandType children are never read as params.
        XmlNodeList parNodeList = this.SelectNodes("/Command/Param");

        for (int i = 0; i < parNodeList.Count; i++)
        {
            ParamStruct tmp;

            // The non-client side keeps class, name and value, while a client builds each
            // ParamStruct from the value text alone. Children are read by index, so the Class,
            // Name, Val order written by CommandWeaver must hold.
            if (ComicServer.instance.isClient == false)
            {
                // Example: <Param><Class>float</Class><Name>Delay</Name><Val>0.5</Val></Param>
                // gives Class float, Name Delay, Value 0.5 and ParamString "float:Delay:0.5". A
                // Param with fewer than three children throws when the missing index is read.
                tmp = new ParamStruct(parNodeList[i].ChildNodes[0].InnerText, parNodeList[i].ChildNodes[1].InnerText, parNodeList[i].ChildNodes[2].InnerText);
                //為避免傳對參數導致程式出錯、故於此保有自身的參數陣列格式；
                tmp.ParamString = tmp.Class + ":" + tmp.Name + ":" + tmp.Value;

                this.Params.Add(tmp);
                // The display name is derived from CommandType, which must already be set. It is
                // written inside the loop, so it is only filled when at least one Param exists.
                this.CommandType_Outer = CommandWeaver.GetOuterCommandType(CommandType);
                
            }
            else
            {
                tmp = new ParamStruct(parNodeList[i].ChildNodes[2].InnerText);
                this.Params.Add(tmp);
            }
            
        }
    }

    /// <summary>
    /// 建立參數物件；
    /// </summary>
    /// <param name="NodeLists">參數節點列表</param>
    public void CreateParamStruct(XmlNodeList NodeLists)
    {
        // Same rebuild as the parameterless overload, but from a caller-supplied list. Only the
        // child text is read, so the nodes may belong to another document.
        this.Params = new List<ParamStruct>();

        for (int i = 0; i < NodeLists.Count; i++)
        {
            if (ComicServer.instance.isClient == false)
            {
                ParamStruct tmp = new ParamStruct(NodeLists[i].ChildNodes[0].InnerText, NodeLists[i].ChildNodes[1].InnerText, NodeLists[i].ChildNodes[2].InnerText);
                //為避免傳對參數導致程式出錯、故於此保有自身的參數陣列格式；
                tmp.ParamString = tmp.Class + ":" + tmp.Name + ":" + tmp.Value;

                this.Params.Add(tmp);
                this.CommandType_Outer = CommandWeaver.GetOuterCommandType(CommandType);
            }
            else
            {
                ParamStruct tmp = new ParamStruct(NodeLists[i].ChildNodes[2].InnerText);
                this.Params.Add(tmp);
            }
            
        }
    }

    /// <summary>
    /// 依照裝置自身語言設定改變指令的類型字串
    /// </summary>
    public void GenarateOuterCommandType()
    {

    }

    /// <summary>
    /// 取得延遲參數
    /// </summary>
    /// <returns></returns>
    public ParamStruct GetDelayParam()
    {
        // The fallback with every field "none" is returned when no param is named Delay; when
        // several are, the loop keeps the last one.
        ParamStruct result = new ParamStruct("none", "none", "none");
        for (int i = 0; i < this.Params.Count; i++)
        {
            if (this.Params[i].Name == "Delay")
            {
                result = this.Params[i];
            }
        }
        return result;
    }

    /// <summary>
    /// 取得特定參數，前提是延遲參數值要小於deleyBefore參數(用於燒錄需要時)
    /// </summary>
    /// <param name="paramName">參數名稱</param>
    /// <param name="deleyBefore">延遲後參數為什麼值</param>
    /// <returns>該參數，未找到則回傳none</returns>
    public ParamStruct GetParam(string paramName, float deleyBefore)
    {
        ParamStruct result = new ParamStruct("none", "none", "none");
        for (int i = 0; i < this.Params.Count; i++)
        {
            // The delay check does not depend on i, so either every param named paramName is
            // eligible or none is, and among eligible ones the last match wins. Example: with
            // Delay 0.5 and deleyBefore 1 the param is returned; with Delay 2 the "none" struct
            // comes back.
            if (this.Params[i].Name == paramName && this.GetDelayParam().ToFloat() < deleyBefore)
            {
                result = this.Params[i];
            }
        }
        return result;
    }

    /// <summary>
    /// 取得塊狀文字中，特定文字的數量；<para></para>
    /// ＊參數舉例：GetCountOf( aString, "Param" )
    /// </summary>
    /// <param name="block">検索のブロック</param>
    /// <param name="key">検索キー</param>
    /// <returns></returns>
    public static int GetCountOf(string block, string key)
    {
        // Builds a pattern for the opening tag only. GetCountOf(s, "Param") counts "<Param>";
        // "</Param>" does not match because of the slash, and a tag carrying attributes such as
        // "<Param a='1'>" is not counted either.
        key = "<" + key + ">";
        MatchCollection coll = null;
        Regex reg = new Regex(key);
        coll = reg.Matches(block);
        return coll.Count;
    }

    /// <summary>
    /// 設定目標的MatID；
    /// </summary>
    /// <param name="newID">新的ID</param>
    public void SetTargetMatID(int newID)
    {
        // Both copies are updated because DoCommand uses the field while the XML text is what gets
        // saved. "descendant::" is evaluated from the root, so the first TargetObjID element under
        // it changes; if there is none, SelectSingleNode returns null and the assignment throws.
        XmlNode root = this.DocumentElement;
        this.TargetObjectID = newID;
        root.SelectSingleNode("descendant::TargetObjID").InnerText = newID.ToString();
    }

    /// <summary>
    /// 執行該命令
    /// </summary>
    public void DoCommand()
    {
        // An unmatched CommandType does nothing. Every branch indexes Params by position, so
        // params must arrive in the order the branch expects and in a count it handles, or an
        // index past Count throws.
        if (CommandType == "MoveTo")
        {
            


            //當兩參數都是0時，直接更改位置不產生動畫

            if(Params[1].ToFloat()==0 && Params[2].ToFloat()==0)
            {
                // basePos is set at once; no tween starts and no FX time is reported.
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].basePos =Params[0].ToVector2();
            }
            else
            {
                //產生Move指令
                if (Params.Count == 3)
                {
                    // Three params mean a target position and two timings with linear ease. Any
                    // other count reads six: position, the two timings, loop count, loop type and
                    // ease.
                    MoveParam tmpMP = new MoveParam(Params[0].ToVector2(), Params[1].ToFloat(), Params[2].ToFloat(), Ease.Linear);
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].MoveTo(tmpMP);

                }
                else
                {
                    MoveParam tmpMP = new MoveParam(Params[0].ToVector2(), Params[1].ToFloat(), Params[2].ToFloat(), Params[3].ToInt(), Params[4].ToLoopType(), Params[5].ToEase());
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].MoveTo(tmpMP);
                }
                // The reported time is both timings plus a 0.2 margin, e.g. 1.5 and 0.5 give 2.2.
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[1].ToFloat() + Params[2].ToFloat() + 0.2f);
            }


        }
        else if (CommandType == "SetPosition")
        {
            Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].basePos = Params[0].ToVector2();
        }
        else if (CommandType == "ScaleTo")
        {
            //當兩參數都是0時，直接更改縮放不產生動畫

            if(Params[1].ToFloat()==0 && Params[2].ToFloat()==0)
            {
                // The 2D value fills x and y, while z is fixed at 1.
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].setScale(new Vector3(Params[0].ToVector2().x, Params[0].ToVector2().y, 1)) ;
            }
            else
            {

                // Four params give an anchor in Params[3] and linear ease. Otherwise seven are
                // read, adding loop count, loop type and ease.
                if (Params.Count == 4)
                {
                    ScaleParam tmpSCP = new ScaleParam(Params[0].ToVector2(), Params[1].ToFloat(), Params[2].ToFloat(), Params[3].ToAnchor(), Ease.Linear);
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].ScaleTo(tmpSCP);

                }
                else
                {
                    ScaleParam tmpSCP = new ScaleParam(Params[0].ToVector2(), Params[1].ToFloat(), Params[2].ToFloat(), Params[3].ToAnchor(), Params[4].ToInt(), Params[5].ToLoopType(), Params[6].ToEase());
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].ScaleTo(tmpSCP);
                }
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[1].ToFloat() + Params[2].ToFloat() + 0.2f);
            }
        }
        else if (CommandType == "Shake")
        {
            if (Params.Count == 4)
            {
                // Params[0] is read as a Vector3, Params[1] and Params[3] as floats and Params[2]
                // as an int. A fifth param supplies the bool that this four-param form fixes to
                // false.
                PunchParam tmpSKP = new PunchParam(Params[0].ToVector3(), Params[1].ToFloat(), Params[2].ToInt(), Params[3].ToFloat(),false);
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].PunchPos(tmpSKP);

            } else if (Params.Count == 5)
            {
                PunchParam tmpSKP = new PunchParam(Params[0].ToVector3(), Params[1].ToFloat(), Params[2].ToInt(), Params[3].ToFloat(), Params[4].ToBool());
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].PunchPos(tmpSKP);
            }
            // This FX time uses Params[1] and Params[3], not 1 and 2 as in the other branches,
            // e.g. 0.3 and 0.2 give 0.7.
            Comic.comic.GetCurViewer().SetLongestFXTime(Params[1].ToFloat() + Params[3].ToFloat() + 0.2f);
       }
        else if (CommandType == "FadeTo")
        {
            
            //當後兩個參數都是零時，直接設定為指定透明度
            if(Params[1].ToFloat()==0 && Params[2].ToFloat() == 0)
            {
                // The alpha comes straight from Params[0].
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].setAlpha(Params[0].ToFloat());
            }
            else
            {
                if (Params.Count == 5)
                {
                    FadeParam tmpFP = new FadeParam(Params[0].ToFloat(), Params[1].ToFloat(), Params[2].ToFloat(), Params[3].ToEase());
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].FadeTo(tmpFP);

                }
                else
                {
                    // The six-param form adds loop count and loop type before the ease, which
                    // moves the ease to Params[5].
                    FadeParam tmpFP = new FadeParam(Params[0].ToFloat(), Params[1].ToFloat(), Params[2].ToFloat(), Params[3].ToInt(), Params[4].ToLoopType(), Params[5].ToEase());
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].FadeTo(tmpFP);
                }
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[1].ToFloat() + Params[2].ToFloat() + 0.2f);
            }
            
                       
        }
        else if (CommandType == "RotateTo")
        {
            //當Duration=0與Delay=0時，旋轉為指定的參數值
            if(Params[2].ToFloat()==0 && Params[3].ToFloat() == 0)
            {
                // The immediate path sets the negated angle, so 90 becomes -90, while the animated
                // paths pass Params[0] unchanged with Params[1] read as an int.
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].setRotation(Params[0].ToFloat()*-1);
            }
            else
            {
                // Four params give linear ease, otherwise seven are read. Here the timings are
                // Params[2] and Params[3], the same pair the zero check and FX time use.
                if (Params.Count == 4)
                {
                    RotateParam tmpRP = new RotateParam(Params[0].ToFloat(), Params[1].ToInt(), Params[2].ToFloat(), Params[3].ToFloat(), Ease.Linear);
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].RotateTo(tmpRP);

                }
                else
                {
                    RotateParam tmpRP = new RotateParam(Params[0].ToFloat(), Params[1].ToInt(), Params[2].ToFloat(), Params[3].ToFloat(),Params[4].ToInt(), Params[5].ToLoopType(), Params[6].ToEase());
                    Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].RotateTo(tmpRP);
                }
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[2].ToFloat() + Params[3].ToFloat() + 0.2f);
            }
        }
        else if (CommandType == "Rain")
        {
            // Rain layouts by count: 11 params pass Params[8] (the ease) last, after Params[9] and
            // [10]. Twelve add a bool from Params[11]. Any other count reads fourteen, adding loop
            // count Params[12] and loop type Params[13].
            if (Params.Count == 11)
            {
                RainParam tmpRNP1 = new RainParam(Params[0].ToInt(), Params[1].ToVector2(),Params[2].ToVector2(),Params[3].ToFloat(),Params[4].ToVector2(),Params[5].ToVector2(), Params[6].ToFloat(), Params[7].ToFloat(), Params[9].ToRainMoveOption(), Params[10].ToBool(),  Params[8].ToEase());
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].Rain( tmpRNP1);
            }else if(Params.Count == 12)
            {
                RainParam tmpRNP01 = new RainParam(Params[0].ToInt(), Params[1].ToVector2(), Params[2].ToVector2(), Params[3].ToFloat(), Params[4].ToVector2(), Params[5].ToVector2(),
                    Params[6].ToFloat(), Params[7].ToFloat(), Params[8].ToEase(), Params[9].ToRainMoveOption(), Params[10].ToBool(), Params[11].ToBool());
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].Rain(tmpRNP01);
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[6].ToFloat() + Params[7].ToFloat() + 0.2f);
            }
            else
            {
                RainParam tmpRNP2 = new RainParam(Params[0].ToInt(), Params[1].ToVector2(), Params[2].ToVector2(), Params[3].ToFloat(), Params[4].ToVector2(), Params[5].ToVector2(), 
                    Params[6].ToFloat(), Params[7].ToFloat(), Params[8].ToEase(), Params[9].ToRainMoveOption(), Params[10].ToBool(), Params[11].ToBool(), Params[12].ToInt(), Params[13].ToLoopType());
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].Rain(tmpRNP2);
                // The first timing is multiplied by the loop count: Params[6]=2, Params[12]=3 and
                // Params[7]=1 give 2*3+1+0.2 = 7.2.
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[6].ToFloat()* Params[12].ToInt() + Params[7].ToFloat() + 0.2f);
            }
        }
        else if (CommandType == "L2D_ApplyData")
        {
            // Four ints and a float are read; the float is also the only timing in the reported FX
            // time, so 1.0 gives 1.2.
            L2D_Command tmpLC = new L2D_Command(Params[0].ToInt(), Params[1].ToInt(), Params[2].ToInt(), Params[3].ToInt(), Params[4].ToFloat());
            Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].SetL2DCommand(tmpLC);

            Comic.comic.GetCurViewer().SetLongestFXTime(Params[4].ToFloat() + 0.2f);
        }
        else if (CommandType == "SetAnimation")
        {
            Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].SetAnimateMat(Params[0].ToInt());
        }
        else if (CommandType == "Animate")
        {
            // Params[2] gets 0.1 added before reaching AnimateParam, but the FX time uses the raw
            // value: Params[0]=0.1, Params[1]=10 and Params[2]=0.5 give 0.1*10+0.5+0.2 = 1.7.
            AnimateParam tmpAP = new AnimateParam(Params[0].ToFloat(), Params[1].ToInt(), Params[2].ToFloat()+0.1f, Params[3].ToEase());
            Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].Animate(tmpAP);

            Comic.comic.GetCurViewer().SetLongestFXTime(Params[0].ToFloat() * Params[1].ToInt() + Params[2].ToFloat() + 0.2f);
        }
        else if (CommandType == "Splash")
        {
            // Seven params pass 0 as the final int. Otherwise Params[7] supplies it and also
            // multiplies Params[1] in the FX time, e.g. 0.5*4+1+0.2 = 3.2.
            if (Params.Count == 7)
            {
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].Splash(Params[0].ToInt(), Params[1].ToFloat(), Params[2].ToFloat(),
                                                                             Params[3].ToVector2(), Params[4].ToBool(), Params[5].ToFloat(), Params[6].ToFloat(), 0);
                Comic.comic.GetCurViewer().SetLongestFXTime(Params[1].ToFloat() + Params[2].ToFloat() + 0.2f);
            }
            else
            {
                Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].Splash(Params[0].ToInt(), Params[1].ToFloat(), Params[2].ToFloat(),
                                                                             Params[3].ToVector2(), Params[4].ToBool(), Params[5].ToFloat(), Params[6].ToFloat(), Params[7].ToInt());
	            Comic.comic.GetCurViewer().SetLongestFXTime(Params[1].ToFloat() * Params[7].ToInt() + Params[2].ToFloat() + 0.2f);
            }
        }
        else if (CommandType == "FadeTopPlaneOnIn")
        {
            //判斷透明度需從何到何
            TopPlane.Topplane.Alpha = 1;                    //從前一個指令，前畫面顏色蓋滿。
            TopPlane.Topplane.SetColor(Params[0].ToColor());//在剪輯時將快照的顏色坐下選定，播放時就依照指令執行；
            // The first FadeParam slot, which the FadeTo branch fills from its alpha param, is 0
            // here. The plane therefore goes from the full cover set above toward transparent, and
            // the reported FX time is a fixed 1.
            TopPlane.Topplane.FadeTo(new FadeParam(0, 1, 0, Ease.Linear));

            Comic.comic.GetCurViewer().SetLongestFXTime(1);
        }
        else if (CommandType == "FadeTopPlaneOnOut")
        {
            //判斷透明度需從何到何

            Comic.comic.GetCurViewer().planeFadeOutData.color = Params[0].ToColor();
            // Nothing fades in this branch; the colour and the shouldWork flag are only stored on
            // the viewer's planeFadeOutData, and no FX time is reported.
            Comic.comic.GetCurViewer().planeFadeOutData.shouldWork = true;

        }
        else if (CommandType == "StartBGM")
        {
            //playMode
            BGM_Data tmpDATA = new BGM_Data();
            //Name
            String KeyName = Params[0].Value;
            //BGM
            if (SoundSystem.Instance.GetSpecificBGM(KeyName) != null)
            {
                //play
                //all parama
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.StartDelay = Params[1].ToFloat();
                // StartBGM layout: Params[0] is the key (read as raw Value), 1 is the start delay,
                // 2 and 3 the fade-in start and end volume, 4 the fade-in time, 5 the loop times,
                // and 6 and 7 the start and end frame.
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.FadeIn_FromVolume = Params[2].ToFloat();
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.FadeIn_ToVolume = Params[3].ToFloat();
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.FadeInActionTime = Params[4].ToFloat();
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.LoopTimes = Params[5].ToInt();
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.StartFrame = Params[6].ToInt();
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.EndFrame = Params[7].ToInt();
                // FirstPlaying is set only when the BGM comes from SoundSystem; the fallback path
                // below fills the viewer's BGM of the same key without it.
                SoundSystem.Instance.GetSpecificBGM(KeyName).Data.FirstPlaying = true;

                SoundSystem.Instance.PlayBGM(SoundSystem.Instance.GetSpecificBGM(KeyName).Data);
            }
            else
            {
                // When SoundSystem has no BGM under the key, the same fields are written to the
                // viewer's entry of that key and that data is played.
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.StartDelay = Params[1].ToFloat();
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.FadeIn_FromVolume = Params[2].ToFloat();
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.FadeIn_ToVolume = Params[3].ToFloat();
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.FadeInActionTime = Params[4].ToFloat();
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.LoopTimes = Params[5].ToInt();
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.StartFrame = Params[6].ToInt();
                Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data.EndFrame = Params[7].ToInt();

                SoundSystem.Instance.PlayBGM(Comic.comic.GetCurViewer().GetSpecificBGM(KeyName).Data);
            }
        }
        else if (CommandType == "EndBGM")
        {
            for (int i = 0; i < SoundSystem.Instance.BGM_AudioSourceWithVolume.Count; i++)
            {
                // The start/end frame pair in Params[4] and Params[5] acts as the key, and every
                // playing source matching both is ended. Params[1] to [3] give the end delay, the
                // fade-out start volume and the fade-out time.
                if (SoundSystem.Instance.BGM_AudioSourceWithVolume[i].Data.StartFrame == Params[4].ToInt()
                    && SoundSystem.Instance.BGM_AudioSourceWithVolume[i].Data.EndFrame == Params[5].ToInt())
                {
                    SoundSystem.Instance.BGM_AudioSourceWithVolume[i].Data.EndDelay = Params[1].ToFloat();
                    SoundSystem.Instance.BGM_AudioSourceWithVolume[i].Data.FadeOut_FromVolume = Params[2].ToFloat();
                    SoundSystem.Instance.BGM_AudioSourceWithVolume[i].Data.FadeOutActionTime = Params[3].ToFloat();
                    SoundSystem.Instance.EndBGM(SoundSystem.Instance.BGM_AudioSourceWithVolume[i]);
                }

            }
        } else if (CommandType == "PlayAudio")
        {
            // A float, an int and a float are passed in order, and no FX time is reported.
            Comic.comic.GetCurViewer().MatOnStage[TargetObjectID].PlayAudio(Params[0].ToFloat(), Params[1].ToInt(), Params[2].ToFloat());
        }
    }
}
