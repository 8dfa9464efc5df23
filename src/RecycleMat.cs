/*
 * PlaneFadeOutData pairs a colour with a flag that starts false. MatInQueue carries a URL, an ID
 * and an isAniMat flag, all set together by its constructor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class PlaneFadeOutData
{
    // ------  Field  ------
    public Color    color;
    public bool     shouldWork = false;
};

// 拿來推進 Queue 使用的。
public class MatInQueue
{
    public int      ID;
    public string   URL = string.Empty;
    public bool     isAniMat;

    // 建構函式
    public MatInQueue( string url, int id, bool isanimat ) { URL = url; ID = id; isAniMat = isanimat; }
}
