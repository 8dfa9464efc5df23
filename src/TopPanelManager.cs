/*
 * Slides a side menu and a cancel overlay in and out with DOTween over 0.2 seconds and exposes
 * itself through a static Instance set in Start. Showing moves the menu to local x 0 and the
 * overlay's anchored x to minus half the screen width. Hiding moves the menu to x 360 and the
 * overlay to plus half. ShowMenuSwich toggles on ShowMenu. It activates the menu before showing it
 * and deactivates it only after the hide tween completes.
 */
using UnityEngine;
using DG.Tweening;
public class TopPanelManager : MonoBehaviour
{

    public bool ShowMenu = false;
    
    public static TopPanelManager Instance;
    public UIBase Menu;
    public RectTransform CancleMenu;
    // Use this for initialization
    void Start()
    {
        Instance = gameObject.GetComponent<TopPanelManager>();
    }
    public void HideSideMenu()
    {
        ShowMenu = false;
        Menu.transform.DOLocalMoveX(360, 0.2f);
        // Example: on a screen 1080 wide the overlay tweens to anchored x 540; integer division
        // truncates odd widths.
        DOTween.To(() => CancleMenu.anchoredPosition, x => CancleMenu.anchoredPosition = x, new Vector2(Screen.width / 2, 0), 0.2f);
    }
    public void ShowSideMenu()
    {
        ShowMenu = true;
        Menu.transform.DOLocalMoveX(0, 0.2f);
        CancleMenu.transform.DOLocalMoveX(0, 0.2f);
        DOTween.To(() => CancleMenu.anchoredPosition, x => CancleMenu.anchoredPosition = x, new Vector2(Screen.width / -2, 0), 0.2f);
        // Hides the sub panel of the most recent PanelRecord entry; the record must be non-empty
        // or indexing Count-1 throws.
        PanelManager.Instance.PanelRecord[PanelManager.Instance.PanelRecord.Count-1].HideSubPanel();
        SidePanelManager.Instance.SetLanguage("s");
    }
    public void ShowMenuSwich() {
        if (ShowMenu)
        {
            ShowMenu = false;
            Menu.transform.DOLocalMoveX(360, 0.2f);
            DOTween.To(() => CancleMenu.anchoredPosition, x => CancleMenu.anchoredPosition = x, new Vector2(Screen.width / 2, 0), 0.2f).OnComplete(() =>
            {
                Menu.transform.gameObject.SetActive(false);
            });
        }
        else
        {
            ShowMenu = true;
            Menu.transform.gameObject.SetActive(true);
            Menu.transform.DOLocalMoveX(0, 0.2f);
            CancleMenu.transform.DOLocalMoveX(0, 0.2f);
            DOTween.To(() => CancleMenu.anchoredPosition, x => CancleMenu.anchoredPosition = x, new Vector2(Screen.width / -2, 0), 0.2f);
            // Unlike ShowSideMenu, this branch does not reset the side menu language.
            PanelManager.Instance.PanelRecord[PanelManager.Instance.PanelRecord.Count-1].HideSubPanel();
        }
    }

}
