/*
 * A popup type with no members of its own; everything comes from IngamePopup.
 */
using UnityEngine;

public class WaitingForSharePopup : IngamePopup {

}
