/*
 * Swaps the sprite of a target XmlSprite between its normal, hover, pressed and disabled names in
 * response to NGUI hover and press events, in edit mode as well. Its collider doubles as the
 * enabled flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class XmlSpriteButton : MonoBehaviour
{
    public XmlSprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;

    /// <summary>
    /// Enabled means a collider exists and is switched on; without a collider the setter does
    /// nothing and the button reads as disabled.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            Collider col = collider;
            return col != null && col.enabled;
        }
        set
        {
            Collider col = collider;
            if (col == null)
            {
                return;
            }
            if (col.enabled != value)
            {
                col.enabled = value;
                UpdateImage();
            }
        }
    }

    void OnEnable()
    {
        if (target == null)
        {
            // Falls back to the first XmlSprite found on this object or its children.
            target = GetComponentInChildren<XmlSprite>();
        }
        UpdateImage();
    }

    private void UpdateImage()
    {
        if (target != null)
        {
            if (isEnabled)
            {
                target.spriteName = UICamera.IsHighlighted(gameObject) ? hoverSprite : normalSprite;
            }
            else
            {
                target.spriteName = disabledSprite;
            }
        }
    }

    void OnHover(bool isOver)
    {
        if (isEnabled && target != null)
        {
            target.spriteName = isOver ? hoverSprite : normalSprite;
        }
    }

    /// <summary>
    /// On release, the sprite is worked out again from the enabled and highlight state.
    /// </summary>
    void OnPress(bool pressed)
    {
        if (pressed)
        {
            target.spriteName = pressedSprite;
        }
        else
        {
            UpdateImage();
        }
    }
}
