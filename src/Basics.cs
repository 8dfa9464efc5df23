/*
 * Starts two endless yoyo tweens on editor-assigned cubes when the scene starts, each moving by
 * (-2, 2, 0) and back over one second.
 */
using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour
{
#pragma warning disable 649 // Assigned in the Unity Editor
    public Transform cubeA;
    public Transform cubeB;
#pragma warning restore 649

    void Start()
    {
        //Initialice DOTween
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        //Base usage
        cubeA.DOMove(new Vector3(-2, 2, 0), 1)
             .SetRelative()
             .SetLoops(-1, LoopType.Yoyo);

        // Same motion as cubeA, but built from a getter and setter; SetRelative makes the end
        // value an offset from the start.
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1)
             .SetRelative()
             .SetLoops(-1, LoopType.Yoyo);
    }
}
