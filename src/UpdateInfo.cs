/*
 * Serializable response holder with a status, a message, and a list of entries, each with an ID,
 * time, type, content, URL and hide flag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UpdateInfo
{
	public string Status;
	public string Message;
	public List<DataContent> Data;

	[System.Serializable]
	public class DataContent
	{
		public string ID;
		public string Time;
		public string Type;
		public string Content;
		public string URL;
		public bool Hide;
	}
}
