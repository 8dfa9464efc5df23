/*
 * Lets a corner handle resize ImageToEdit evenly about its centre and copies the result into input
 * fields. OnBeginDrag finds the enclosing Canvas and marks the handle as dragging. Without a
 * Canvas it returns early, m_DraggingIcon stays null and OnDrag does nothing. Each drag step moves
 * the handle to the pointer and derives the image size from the handle's local position. It then
 * clamps that size and writes scaled values either to the size fields (forSize) or to the
 * position, size and Ampti fields.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;

public class DragHanldle : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// When true, only Width and Height are written, divided by the sprite texture size, and the
    /// scale editor is called.
    /// </summary>
    [HideInInspector]
    public bool forSize = false;
    /// <summary>
    /// Chooses the sign used on each axis so that the handle's local offset maps to a positive
    /// size.
    /// </summary>
    public enum HandlePosition
    {
        TopRight = 0,
        TopLeft = 1,
        BotRight = 2,
        BotLeft = 3,
    }
    public Image ImageToEdit;
    public Image BasicImage;
    public HandlePosition m_HandlePos = new HandlePosition();
    [Header("For Nomal Mode")]
    public InputField PosX;
    public InputField PosY;
    public InputField Width;
    public InputField Height;
    public InputField AmptiX;
    public InputField AmptiY;

    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;
    /// <summary>
    /// When true, the drag plane switches to the RectTransform under the pointer, if there is one.
    /// </summary>
    public bool dragOnSurfaces = true;

    public void OnBeginDrag(PointerEventData eventData)
    {
        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
            return;

        // We have clicked something that can be dragged.
        m_DraggingIcon = gameObject;
        m_DraggingPlane = canvas.transform as RectTransform;

        SetDraggedPosition(eventData);
    }

    public void Update()
    {
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    /// <summary>
    /// The handle's world position is set from the pointer, and its localPosition is then read as
    /// an offset from its parent's origin.
    /// </summary>
    private void SetDraggedPosition(PointerEventData data)
    {
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }

        // Size is twice the handle's offset on each axis, with the sign set by the corner. For
        // example, a TopRight handle at (50, 30) gives (100, 60), and a BotLeft handle at (-50,
        // -30) gives the same.
        Vector2 BotLocalPos = ImageToEdit.rectTransform.anchoredPosition;
        if (m_HandlePos == HandlePosition.TopRight) {
            BotLocalPos = ImageToEdit.rectTransform.anchoredPosition;
            ImageToEdit.rectTransform.sizeDelta = new Vector2((rt.localPosition.x) * 2, (rt.localPosition.y) * 2);
        } else if (m_HandlePos == HandlePosition.BotRight) {
            BotLocalPos = ImageToEdit.rectTransform.anchoredPosition;
            ImageToEdit.rectTransform.sizeDelta = new Vector2((rt.localPosition.x) * 2, (rt.localPosition.y) * -2);
        } else if (m_HandlePos == HandlePosition.TopLeft) {
            BotLocalPos = ImageToEdit.rectTransform.anchoredPosition;
            ImageToEdit.rectTransform.sizeDelta = new Vector2((rt.localPosition.x) * -2, (rt.localPosition.y) * 2);
        } else if (m_HandlePos == HandlePosition.BotLeft) {
            BotLocalPos = ImageToEdit.rectTransform.anchoredPosition;
            ImageToEdit.rectTransform.sizeDelta = new Vector2((rt.localPosition.x) * -2, (rt.localPosition.y) * -2);
        }

        // A size below 1 on either axis is raised to 1, and the handle is moved back to its
        // anchored origin on both axes.
        if (ImageToEdit.rectTransform.sizeDelta.x < 1) {
            ImageToEdit.rectTransform.sizeDelta = new Vector2(1, ImageToEdit.rectTransform.sizeDelta.y);
            rt.anchoredPosition = new Vector2(0, 0);
        }

        if (ImageToEdit.rectTransform.sizeDelta.y < 1) {
            ImageToEdit.rectTransform.sizeDelta = new Vector2(ImageToEdit.rectTransform.sizeDelta.x, 1);
            rt.anchoredPosition = new Vector2(0, 0);
        }

        // Shown values are scaled by 8. In size mode they are also divided by the texture size, so
        // a width of 64 on a 64-pixel-wide texture shows 8.
        if (forSize) {
            if (Width) {
                Width.text = (ImageToEdit.rectTransform.sizeDelta.x * 8 / ImageToEdit.sprite.texture.width) + "";
                // With GeometricEnlarge on, the scale editor is asked to process the X field just
                // written.
                if (FX_ScaleEditor.ScaleEdit.GeometricEnlarge.isOn) {
                    FX_ScaleEditor.ScaleEdit.InputXToFloat();
                }
            }
            if (Height) {
                Height.text = (ImageToEdit.rectTransform.sizeDelta.y * 8 / ImageToEdit.sprite.texture.height) + "";
                if (FX_ScaleEditor.ScaleEdit.GeometricEnlarge.isOn) {
                    FX_ScaleEditor.ScaleEdit.InputYToFloat();
                }
            }
        } else {
            // The position fields show the image's anchoredPosition times 8.
            if (PosX)
                PosX.text = (BotLocalPos.x * 8) + "";
            if (PosY)
                PosY.text = (BotLocalPos.y * 8) + "";

            // Without a sprite there is no texture to divide by, so only the factor of 8 is
            // applied.
            if (Width) {
                if (ImageToEdit.sprite)
                    Width.text = (ImageToEdit.rectTransform.sizeDelta.x * 8 / ImageToEdit.sprite.texture.width) + "";
                else
                    Width.text = (ImageToEdit.rectTransform.sizeDelta.x * 8) + "";
            }
            if (Height) {
                if (ImageToEdit.sprite)
                    Height.text = (ImageToEdit.rectTransform.sizeDelta.y * 8 / ImageToEdit.sprite.texture.height) + "";
                else
                    Height.text = (ImageToEdit.rectTransform.sizeDelta.y * 8) + "";
            }
            // Ampti is the growth over BasicImage times 8, so a width of 110 over 100 shows 80. A
            // negative value snaps the width back to BasicImage's width, resets the handle and
            // shows 0.
            if (AmptiX) {
                float Ampti = (ImageToEdit.rectTransform.sizeDelta.x - BasicImage.rectTransform.sizeDelta.x) * 8;
                AmptiX.text = Ampti + "";
                if (Ampti < 0) {
                    ImageToEdit.rectTransform.sizeDelta = new Vector2(BasicImage.rectTransform.sizeDelta.x, ImageToEdit.rectTransform.sizeDelta.y);
                    rt.anchoredPosition = new Vector2(0, 0);
                    AmptiX.text = "0";
                }
            }
            // The same rule applies to height, measured against BasicImage's height.
            if (AmptiY) {
                float Ampti = (ImageToEdit.rectTransform.sizeDelta.y - BasicImage.rectTransform.sizeDelta.y) * 8;
                AmptiY.text = Ampti + "";
                if (Ampti < 0) {
                    ImageToEdit.rectTransform.sizeDelta = new Vector2(ImageToEdit.rectTransform.sizeDelta.x, BasicImage.rectTransform.sizeDelta.y);
                    rt.anchoredPosition = new Vector2(0, 0);
                    AmptiY.text = "0";
                }
            }
        }


    }

    /// <summary>
    /// Nothing runs when the drag ends, so the image keeps the last size set during the drag.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
    }
    /// <summary>
    /// Check the specified go and returns the first T find in the parents.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        // A null go yields null. The go's own T wins over any ancestor's, and the loop stops at
        // the first ancestor that has one or at the root.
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
