/*
 * Logs the owning object's name each time this component is enabled or disabled.
 */
using UnityEngine;

public class DisableChecker : MonoBehaviour {
    void Start()
    {
               
    }

    void Update()
    {
    }

    void OnDisable()
    {
        Debug.Log(this.name + " : OnDisabled");
    }

    void OnEnable()
    {
        Debug.Log(this.name + " : OnEnabled");
    }
}
