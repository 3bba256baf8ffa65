/*
 * Clicking the object loads the current session level or its comic.
 */
using UnityEngine;
using quateMex;

public class PlayGameButton : MonoBehaviour
{
    void OnMouseDown()
    {
        Session.LoadCurrentGameLevelOrComix();
    }
}
