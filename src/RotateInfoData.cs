/*
 * Serializable entry pairing a Day and an ordering Index with a list of SIDs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RotateInfoData
{
    public int Index;//排序
    public string Day;
    public List<string> SIDs = new List<string>();//SID List
}
