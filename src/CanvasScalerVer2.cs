/*
 * Measures how far the screen's width falls short of a 1280x720 layout and exposes the shared
 * instance to other panels. Start sets Instance, stores the shortfall in ObjOnRightOffset and
 * forces the tk2d camera to the current screen size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerVer2 : MonoBehaviour
{

	public static CanvasScalerVer2 Instance;
    public tk2dCamera Camera;
    public float TargetScale =1;
    public Canvas mCanvas;
    public RectTransform mCanvasRect;
    public float newX;
    public CanvasScaler mCanvasScaler ;
    public tk2dCamera tk2dCam;
    public float CanvasScaleX = 1f;



    public Image EditableCanvas;
    public Image EditableCanvasTop;
    public float EditableCanvasPosX;

    public float tempX;
    public float ObjOnRightOffset;
    public float ObjOnBotOffset;

    public List<RectTransform> ObjOnRight;
    public List<RectTransform> ObjToExtendToRight;
    public List<RectTransform> ObjToShrinkFromRight;
	public List<RectTransform> InComicObj;
	public List<RectTransform> MidObj;

	public Text ObjOnRightText;
    public Slider mulX;
    public Text mulXval;
    public float MulX_RightSideBtnPos;
    public RectTransform ScrollCont;


	public RectTransform RightSideTopPanel;
	public RectTransform RightSideTopPanelSwitch;
	public List<RectTransform> RightSideCategoryBtns;
	
	public float OffsetForSmallPanel;

	public Image OpeningPanel;
	public Image ViewerOptionPanel;
    public bool UsingPortrait;

    void Start(){
		Instance = GetComponent<CanvasScalerVer2>();
		CountOffset();
		Camera.forceResolution = new Vector2(Screen.width, Screen.height);
    }
    /// <summary>
    /// Scales the screen to a height of 720 and subtracts the scaled width from 1280: 1920x1080
    /// gives 0, 2340x1080 gives -280, and 1024x768 gives 320.
    /// </summary>
    float CountOffset()
    {
        float SWidth = Screen.width;
        float SHeight = Screen.height;

        ObjOnRightOffset = (1280 - SWidth*(720f / SHeight));
        return ObjOnRightOffset;
    }
}
