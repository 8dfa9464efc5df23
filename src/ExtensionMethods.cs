using UnityEngine;
using UnityEngine.UI;

namespace ExtensionMethods
{
    public static class UIExtensions
    {
        /// <summary>
        /// The RectTransform of the button's object, for tweening the button itself.
        /// </summary>
        public static RectTransform GetRectTransform(this Button button)
        {
            return button.GetComponent<RectTransform>();
        }
    }
}
