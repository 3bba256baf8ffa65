/*
 * Closes the nearest enclosing IngamePopup on click, if there is one.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour
{
    private void OnClick()
    {
        IngamePopup popup = NGUITools.FindInParents<IngamePopup>(gameObject);
        if (popup != null)
        {
            popup.Close();
        }
    }
}
