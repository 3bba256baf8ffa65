/*
 * Unity component that only holds the DialogButton assigned to one dialog button object.
 */
using UnityEngine;

public class SimpleDialogButton : MonoBehaviour
{
    public DialogButton CurrentDialogButton;
}
