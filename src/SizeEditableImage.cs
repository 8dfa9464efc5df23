/*
 * Holds a Vector2 Pos field that can be set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class SizeEditableImage : MonoBehaviour {

    public Vector2 Pos;

    void Start () {
	
	}
	
	void Update () {
	
	}

    void OnDrawGizmos()
    {
    }

}
