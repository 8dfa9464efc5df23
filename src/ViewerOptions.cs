/*
 * Drives the reading overlay's control panel: showing it fades in the page and quit buttons, turns
 * on the blur camera and tweens the blur up, and, for an episode already read, fills a 1-based
 * page slider from ComicBrowser. Moving the slider updates the page label and shows a jumper
 * button pointing forward or back. JumpPage then applies the chosen page. Show and
 * PageSliderValueChanged are shared by every path. Each hide path clears both of them and hides
 * the jumper, so a stale slider move never carries into the next opening.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using X.UBlur;
using ExtensionMethods;

public class ViewerOptions : PanelBase {
	public bool Show = false;

	public Image Btn_Next;
	public Button Btn_Next_Info;
	public Button Btn_Close;
	public Image Btn_Prev;
	public Button Btn_Prev_Info;
	public Button Btn_Quit;
	public Button Btn_VR_Mode;

	public static ViewerOptions Instance;

	public Camera BlurCamera;
	public Text Text_Page;
	public Slider PageSlider;
	public Slider PageSlider_Bak;
	public X.UBlur.UBlur BlurManager;

	bool PageSliderValueChanged = false;

	public Button Btn_Jumper;

	// Use this for initialization
	void Start () {
		// Instance stays null until Start has run, so other scripts must not reach it earlier.
		Instance = gameObject.GetComponent<ViewerOptions> ();
	}

	/// <summary>
	/// Points PageSlider back at the PageSlider_Bak reference, restoring a slider that was replaced
	/// or cleared.
	/// </summary>
	public void SetSlider(){
		PageSlider = PageSlider_Bak;
	}

	public void ShowHideControlPanel(bool quick = false)
	{
		var duration = 0.3f;
		// A zero duration makes every tween below finish at once, for an instant toggle.
		if (quick) {
			duration = 0f;
		}

		if (Show == false) {
			DOTween.To (() => Btn_Prev_Info.image.color, x => Btn_Prev_Info.image.color = x, Color.white, duration).SetOptions (true);
			DOTween.To (() => Btn_Next_Info.image.color, x => Btn_Next_Info.image.color = x, Color.white, duration).SetOptions (true);
			DOTween.To (() => Btn_Close.image.color, x => Btn_Close.image.color = x, new Color(0f,0f,0f,0.3f), duration).SetOptions (true);
			BlurCamera.gameObject.SetActive (true);
			BlurManager.EnableBlur (true);
			// Blur is tweened up to 0.2 here, while the hide paths snap it straight back to 0.01.
			DOTween.To (() => BlurManager.blurIterations, x => BlurManager.blurIterations = x, 0.2f, duration);
			Btn_Prev_Info.gameObject.SetActive (true);
			Btn_Next_Info.gameObject.SetActive (true);
			Btn_Close.gameObject.SetActive (true);
			Btn_Quit.gameObject.SetActive (true);
			Btn_Quit.interactable = true;
			if (Btn_VR_Mode != null) {
				Btn_VR_Mode.gameObject.SetActive (true);
			}
			DOTween.To (() => Btn_Quit.image.color, x => Btn_Quit.image.color = x, Color.white, duration).SetOptions (true);

			// The slider is 1-based: with 20 frames and curPage 4, maxValue is 20, value is 5 and
			// the label reads "5/20".
			if(PageSlider && PrefData.isAlreadyReadEID (ComicBrowser.Instance.EpisodePID)){
				PageSlider.maxValue = ComicBrowser.Instance.FrameXmlNodes.Count;
				PageSlider.value = ComicBrowser.Instance.curPage + 1;
				Text_Page.text = PageSlider.value.ToString () + "/" + PageSlider.maxValue.ToString ();
				PageSlider.gameObject.SetActive (true);
			}
			Show = true;
			// Cleared so that pressing the jumper before any drag leaves the page unchanged.
			PageSliderValueChanged = false;
			Btn_Jumper.gameObject.SetActive (false);
		}
		else {
			DOTween.To (() => Btn_Prev_Info.image.color, x => Btn_Prev_Info.image.color = x, Color.clear, duration).SetOptions (true);
			DOTween.To (() => Btn_Next_Info.image.color, x => Btn_Next_Info.image.color = x, Color.clear, duration).SetOptions (true);
			DOTween.To (() => Btn_Close.image.color, x => Btn_Close.image.color = x, Color.clear, duration).SetOptions (true);
			BlurCamera.gameObject.SetActive (false);
			BlurManager.EnableBlur (false);
			BlurManager.blurIterations = 0.01f;
			Btn_Prev_Info.gameObject.SetActive (false);
			Btn_Next_Info.gameObject.SetActive (false);
			if (Btn_VR_Mode != null) {
				Btn_VR_Mode.gameObject.SetActive (false);
			}
			if(PageSlider != null){
				PageSlider.gameObject.SetActive (false);
			}
			Btn_Close.gameObject.SetActive (false);
			Btn_Quit.gameObject.SetActive (false);
			Btn_Quit.interactable = false;
			Show = false;
			PageSliderValueChanged = false;
			Btn_Jumper.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Hides the overlay with zero-length tweens and moves only when the slider was dragged to a
	/// page other than the current one.
	/// </summary>
	public void JumpPage(){
		SingletonMonoBehaviour<LoadingObj_Client>.Instance.StartLoading ();
		var duration = 0f;
		DOTween.To (() => Btn_Prev_Info.image.color, x => Btn_Prev_Info.image.color = x, Color.clear, duration).SetOptions (true);
		DOTween.To (() => Btn_Next_Info.image.color, x => Btn_Next_Info.image.color = x, Color.clear, duration).SetOptions (true);
		DOTween.To (() => Btn_Close.image.color, x => Btn_Close.image.color = x, Color.clear, duration).SetOptions (true);
		BlurCamera.gameObject.SetActive (false);
		BlurManager.EnableBlur (false);
		BlurManager.blurIterations = 0.01f;
		Btn_Prev_Info.gameObject.SetActive (false);
		Btn_Next_Info.gameObject.SetActive (false);
		if (Btn_VR_Mode != null) {
			Btn_VR_Mode.gameObject.SetActive (false);
		}
		if(PageSlider && PrefData.isAlreadyReadEID (ComicBrowser.Instance.EpisodePID) && PageSliderValueChanged && PageSlider.value != ComicBrowser.Instance.curPage + 1){
			// With curPage 4 (shown as 5), a value of 6 calls GotoNextPage and a value of 4 calls
			// GotoPrevPage. Any other value goes through GoToPage after subtracting 1, which
			// returns to the 0-based index.
			if(PageSlider.value == ComicBrowser.Instance.curPage + 2){
				ComicBrowser.Instance.GotoNextPage ();
			}
			else if(PageSlider.value == ComicBrowser.Instance.curPage){
				ComicBrowser.Instance.GotoPrevPage ();
			}
			else{
				UnityEngine.Debug.Log("Jump to page : " + PageSlider.value.ToString());
				ComicBrowser.Instance.GoToPage((int)PageSlider.value - 1);
			}
		}
		if (PageSlider != null) {
			PageSlider.gameObject.SetActive (false);
		}
		Btn_Close.gameObject.SetActive (false);
		Btn_Quit.gameObject.SetActive (false);
		Btn_Quit.interactable = false;
		Show = false;
		PageSliderValueChanged = false;
		Btn_Jumper.gameObject.SetActive (false);
	}

	/// <summary>
	/// Unlike ShowHideControlPanel, quick defaults to true here, and it hides the panel whatever
	/// Show currently holds.
	/// </summary>
	public void HideControlPanel(bool quick = true)
	{
		var duration = 0.3f;
		if (quick) {
			duration = 0f;
		}

		DOTween.To (() => Btn_Prev_Info.image.color, x => Btn_Prev_Info.image.color = x, Color.clear, duration).SetOptions (true);
		DOTween.To (() => Btn_Next_Info.image.color, x => Btn_Next_Info.image.color = x, Color.clear, duration).SetOptions (true);
		DOTween.To (() => Btn_Close.image.color, x => Btn_Close.image.color = x, Color.clear, duration).SetOptions (true);
		BlurCamera.gameObject.SetActive (false);
		BlurManager.EnableBlur (false);
		BlurManager.blurIterations = 0.01f;
		Btn_Prev_Info.gameObject.SetActive (false);
		Btn_Next_Info.gameObject.SetActive (false);
		if (Btn_VR_Mode != null) {
			Btn_VR_Mode.gameObject.SetActive (false);
		}
		Btn_Close.gameObject.SetActive (false);
		Btn_Quit.gameObject.SetActive (false);
		Btn_Quit.interactable = false;
		Show = false;
		PageSliderValueChanged = false;
		if (PageSlider != null) {
			PageSlider.gameObject.SetActive (false);
		}
		Btn_Jumper.gameObject.SetActive (false);
	}

	/// <summary>
	/// Runs on each slider change and keeps the label in step with the value.
	/// </summary>
	public void OnPageSliderValueChanged(){
		Text_Page.text = PageSlider.value.ToString () + "/" + PageSlider.maxValue.ToString ();
		if (PageSlider.value == ComicBrowser.Instance.curPage + 1) {
			
			// When the slider returns to the current page, the jumper is hidden and reset to
			// transparent so its next appearance fades in from clear.
			PageSliderValueChanged = false;
			Btn_Jumper.gameObject.SetActive (false);
			Btn_Jumper.image.color = new Color (1, 1, 1, 0);
		} else {
			PageSliderValueChanged = true;
			Btn_Jumper.gameObject.SetActive (true);
			Btn_Jumper.image.DOColor (new Color (1, 1, 1, 1), 0.1f);
			// The jumper rotates to 0 degrees for a later page and to 180 degrees for an earlier
			// one, over 0.1 seconds.
			if (PageSlider.value > ComicBrowser.Instance.curPage + 1) {
				Btn_Jumper.GetRectTransform ().DOLocalRotate (Vector3.zero, 0.1f);
			} else if (PageSlider.value < ComicBrowser.Instance.curPage + 1) {
				Btn_Jumper.GetRectTransform ().DOLocalRotate (new Vector3 (0, 0, 180), 0.1f);
			}
		}
	}

	// Update is called once per frame
	void Update () {
	}

	void OnEnable(){
		ShowTopPanel ();
		ResizeRect ();
	}

	void ResizeRect(){
	}
}
