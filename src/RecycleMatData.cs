/*
 * A serializable record of three string fields, each null until assigned.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[System.Serializable]
public class RecycleMatData
{
    public string OriginalFileName;
    public string PreservedID;
    public string UsePreservedID;
}
