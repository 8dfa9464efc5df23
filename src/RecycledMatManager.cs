using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the mat prefab and the list of recycled MatData entries.
/// </summary>
public class RecycledMatManager : MonoBehaviour
{

    public MatBase MatPrefab;
    public List<MatData> MatRecycled = new List<MatData>();
   
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
