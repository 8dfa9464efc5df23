/*
 * Wraps a UI panel with helpers that animate its image through DOTween (scale, move, alpha fade)
 * and switch the panel and its related objects on or off. The helpers that end by hiding call
 * Disactive from the tween's completion callback, so the GameObject stays active until the
 * animation has finished. PanelImg must be assigned before any scale, move, alpha or fade call.
 * TopPanel may be left empty, but SubPanels must be a non-null list.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PanelBase : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }
    public Image PanelImg;
    public GameObject TopPanel;
    public List<RectTransform> SubPanels;

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// Tweens to a uniform scale, e.g. Scale 2 and time 0.5 reach (2,2,2) in half a second,
    /// starting after delayTime seconds.
    /// </summary>
    public void Scale(float Scale, float time, float delayTime = 0.0f)
    {
        PanelImg.transform.DOScale(Vector3.one * Scale, time).SetDelay(delayTime);
    }
    public void Scale(Vector3 Scale, float time, float delayTime = 0.0f)
    {
        PanelImg.transform.DOScale(Scale, time).SetDelay(delayTime);
    }
    public void SetAlpha(float Alpha)
    {
        // Resets RGB to white, so any tint on PanelImg is lost and only the alpha comes from the
        // argument.
        PanelImg.color = new Color(1, 1, 1, Alpha);
    }
    public void SetScale(float Scale)
    {
        // Changes the panel's own transform at once, unlike Scale, which tweens PanelImg's
        // transform.
        transform.localScale = Vector3.one * Scale;
    }
    public void HideAndDisactive(float time)
    {
        // SetOptions(true) limits the colour tween to the alpha channel, so only transparency
        // changes before the panel is deactivated.
        DOTween.To
            (() => PanelImg.color,
            x => PanelImg.color = x,
            new Color(1, 1, 1, 0),
            time).SetOptions(true).OnComplete(() => Disactive());
       
    }
    public void PositionToAndActive(Vector3 Pos, float time, float delayTime = 0)
    {
        // Activates first so that the move can be seen from its start.
        Active();
        PanelImg.transform.DOMove(Pos, time);
    }
    public void PositionOutAndDisactive(Vector3 Pos, float time, float delayTime = 0)
    {
        // An inactive panel gets no tween and no completion callback.
        if (gameObject.activeSelf)
            PanelImg.transform.DOMove(Pos, time).OnComplete(() => Disactive());
    }
    public void Active()
    {
        gameObject.SetActive(true);
    }
    public void Disactive()
    {
        gameObject.SetActive(false);
    }
    public void SetActive(bool Bool)
    {
        gameObject.SetActive(Bool);
    }
    public int PanelLevel = 1;
    public void ShowTopPanel()
    {
        // Unity's implicit bool check treats an unassigned or destroyed TopPanel as false.
        if (TopPanel)
        {
            TopPanel.SetActive(true);
        }
    }
    public void HideTopPanel()
    {
        if (TopPanel)
        {
            TopPanel.SetActive(false);
        }
    }
    public void HideSubPanel()
    {
        for(int i = 0; i < SubPanels.Count; i++)
        {
            SubPanels[i].gameObject.SetActive(false);
        }
    }
    public virtual void UsePortraitLayout() { }
    public virtual void UseLandscapeLeftLayout() { }
}
