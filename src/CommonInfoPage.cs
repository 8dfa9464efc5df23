using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Panel holding inspector-set InfoContainer and InfoContent lists; it has no behaviour of its own.
/// </summary>
public class CommonInfoPage : PanelBase {
    public List<InfoContainer> Containers;
    public List<InfoContent> Contents;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
