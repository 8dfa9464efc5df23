/*
 * Makes this Image draggable and reports its position to an editor while it is being dragged.
 * OnBeginDrag needs an enclosing Canvas to start the drag. Each drag step moves the object to the
 * pointer. Depending on m_DragOption, it then passes the object's anchoredPosition to
 * SetPosToString on the move, set-position or rain editor, together with the X and Y fields to
 * fill.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
[RequireComponent(typeof(Image))]
public class DragMe : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum DragOption
    {
        None,
        SetPos,
        Move,
        SetPosRainStart,
        SetPosRainTarget
    }
    /// <summary>
    /// Picks which editor and which field pair receive the position; None only moves the object.
    /// </summary>
    public DragOption m_DragOption = DragOption.SetPos;
    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;
    public bool dragOnSurfaces = true;
    public void OnBeginDrag(PointerEventData eventData)
    {
        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
            return;

        // We have clicked something that can be dragged.
        m_DraggingIcon = gameObject;
        // The canvas is the default plane, and it is kept whenever no RectTransform lies under the
        // pointer.
        m_DraggingPlane = canvas.transform as RectTransform;

        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        // With dragOnSurfaces, the pointer is projected onto the RectTransform under it instead of
        // onto the canvas.
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // If the pointer cannot be projected onto the plane, the object stays where it is, but the
        // editor still receives its current position.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
        if (m_DragOption == DragOption.Move) {
            FX_MoveEditor.MoveEdit.SetPosToString(rt.anchoredPosition, FX_MoveEditor.MoveEdit.destinationX, FX_MoveEditor.MoveEdit.destinationY);
        }
        else if (m_DragOption == DragOption.SetPos) {
            FX_SetPosEditor.SetPosEdit.SetPosToString(rt.anchoredPosition, FX_SetPosEditor.SetPosEdit.destinationX, FX_SetPosEditor.SetPosEdit.destinationY);
        }
        else if (m_DragOption == DragOption.SetPosRainStart) {
            // Both rain options go to the same editor; they differ only in whether the start
            // fields or the target fields are filled.
            FX_RainEditor.RainEdit.SetPosToString(rt.anchoredPosition, FX_RainEditor.RainEdit.InputGeneX, FX_RainEditor.RainEdit.InputGeneY);
        }
        else if (m_DragOption == DragOption.SetPosRainTarget) {
            FX_RainEditor.RainEdit.SetPosToString(rt.anchoredPosition, FX_RainEditor.RainEdit.InputTargetX, FX_RainEditor.RainEdit.InputTargetY);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
    /// <summary>
    /// Check the specified go and returns the first T find in the parents.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        // The search looks at go itself first, then each parent up to the root, and returns null
        // if none of them has a T.
        if (go == null)
            return null;
        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }

}
