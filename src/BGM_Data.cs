/*
 * Holds the editable settings of one background-music entry and turns them into command markup.
 * GetStartCommand and GetEndCommand take the entry's position in the list as BGM_Index and write
 * it into the markup, so the index must match the entry's current position when the text is built.
 * Both methods only read the fields, so the fields must be filled in, for instance by a list
 * cell's RefreshData, before either is called.
 */
using UnityEngine;
using System.IO;
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

[System.Serializable]
public class BGM_Data {
    public string FileName;
    public string Description;
    public FileInfo FI;
    public string Path;
    public int StartFrame;
    public float StartDelay;
    public bool FadeIn;
    public float FadeInActionTime;
    public float FadeIn_ToVolume = 1f;
    public float FadeIn_FromVolume;
    public float EndDelay;

    /// <summary>
    /// The command methods write both frame fields one lower than stored, so this default of 2 with
    /// StartFrame 1 is written as EndFrame 1 and StartFrame 0.
    /// </summary>
    public int EndFrame = 2;
    public bool FadeOut;
    public float FadeOutActionTime;
    public float FadeOut_FromVolume = 1f;
    public int LoopTimes;
    public AudioClip Audio;
    public bool _FirstPlaying = true;
    /// <summary>
    /// Every set writes a log line before storing, even when the value does not change; assigning
    /// _FirstPlaying directly skips the log.
    /// </summary>
    public bool FirstPlaying {
        get {
            return _FirstPlaying;
        } set {
            Debug.Log("FirstPlaying Changed to " + value);
            _FirstPlaying = value;
        }
    }
    public bool _Ended;
    public bool Ended {
        get {
            return _Ended;
        } set {
            _Ended = value;
        }
    }
    /// <summary>
    /// Writes the FileName and BGM_MaterialPath tags, then one StartBGM command whose params are
    /// TargetBGM, Delay, FromVolume, ToVolume, Time, Loop, StartFrame and EndFrame, in that order.
    /// </summary>
    public string GetStartCommand(int BGM_Index) {
        string Result = string.Empty;
        Result += "<FileName>" + FileName + ".ogg</FileName>";
        Result += "<BGM_MaterialPath>" + Path + ":" + BGM_Index + "</BGM_MaterialPath>";
        Result += "<Command>" +
                    "<TargetObjID>-1</TargetObjID>" +
                    "<CommandType>" + "StartBGM" + "</CommandType>" +
                    "<Description>" + WWW.EscapeURL(Description) + "</Description>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "TargetBGM" + "</Name>" +
                    "<Val>" + BGM_Index + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "Delay" + "</Name>" +
                    "<Val>" + StartDelay + "</Val>" +
                    "</Param>" +
                     "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "FromVolume" + "</Name>" +
                    "<Val>" + 0 + "</Val>" +
                    "</Param>" +
                     "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "ToVolume" + "</Name>" +
                    "<Val>" + 1 + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "Time" + "</Name>" +
                    "<Val>" + FadeInActionTime + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "Loop" + "</Name>" +
                    "<Val>" + LoopTimes + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "StartFrame" + "</Name>" +
                    "<Val>" + (StartFrame - 1) + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "EndFrame" + "</Name>" +
                    "<Val>" + (EndFrame - 1) + "</Val>" +
                    "</Param>" +
                    "</Command>";


        return Result;
    }


    /// <summary>
    /// Builds a single EndBGM command with no file or path tags. It uses the same target index and
    /// frame conversion as GetStartCommand, but takes its delay and duration from EndDelay and
    /// FadeOutActionTime, fixes ToVolume at 1, and has no FromVolume or Loop param.
    /// </summary>
    public string GetEndCommand(int BGM_Index) {
        string Result = string.Empty;
        Result += "<Command>" +
                    "<TargetObjID>-1</TargetObjID>" +
                    "<CommandType>" + "EndBGM" + "</CommandType>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "TargetBGM" + "</Name>" +
                    "<Val>" + BGM_Index + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "Delay" + "</Name>" +
                    "<Val>" + EndDelay + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "ToVolume" + "</Name>" +
                    "<Val>" + 1 + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "float" + "</Class>" + "<Name>" + "Time" + "</Name>" +
                    "<Val>" + FadeOutActionTime + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "StartFrame" + "</Name>" +
                    "<Val>" + (StartFrame - 1) + "</Val>" +
                    "</Param>" +
                    "<Param>" +
                    "<Class>" + "int" + "</Class>" + "<Name>" + "EndFrame" + "</Name>" +
                    "<Val>" + (EndFrame - 1)  + "</Val>" +
                    "</Param>" +
                    "</Command>";
        return Result;
    }
}
