/*
 * Empty class that only brings the UnityEngine, UnityEngine.UI and DG.Tweening usings into scope.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
 




public class ReimportUnityEngineUI
{

}
