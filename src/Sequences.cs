/*
 * Builds a DOTween sequence on the target: it rises and rotates together for one second, then
 * flattens on Y for one second. An X move inserted at time 0 spans both seconds.
 */
using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour
{
#pragma warning disable 649 // Assigned in the Unity Editor
    public Transform target;
#pragma warning restore 649

    void Start()
    {
        // You can use sequences to chain tweens
        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(target.DOMoveY(2, 1));
        mySequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));

        mySequence.Append(target.DOScaleY(0.2f, 1));

        //Inserts the move on x
        mySequence.Insert(0, target.DOMoveX(4, mySequence.Duration()).SetRelative());

        // Four yoyo loops play forward, back, forward, back.
        mySequence.SetLoops(4, LoopType.Yoyo);
    }
}
