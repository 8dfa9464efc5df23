/*
 * Writes 1 under key myFloat through PlayerPrefsElite and, if that key verifies, reads
 * PlayerPrefs.GetFloat for the same key into newFloat.
 */
using UnityEngine;

public class FloatTest : MonoBehaviour {

    private float myFloat;
    public float newFloat;

    void Start()
    {
        myFloat = 1;
        PlayerPrefsElite.SetFloat("myFloat", myFloat);
        if (PlayerPrefsElite.VerifyFloat("myFloat"))
        {
            newFloat = PlayerPrefs.GetFloat("myFloat");
            Debug.Log("myFloat return true");
        }
    }
}
