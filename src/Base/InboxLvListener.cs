/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

internal class InboxLvListener : MonoBehaviour
{
}
