/*
 * Closes the nearest enclosing IngamePopup on click; while active, it also lets Esc close that
 * popup.
 */
using UnityEngine;

public class CloseCross : MonoBehaviour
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
