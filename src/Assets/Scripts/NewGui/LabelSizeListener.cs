/*
 * Resizes a background widget to fit the label on the same object plus padding, and can hide that
 * background while the label is empty. SetSize runs once at Start and must be called again after
 * the text changes.
 */
using UnityEngine;

public class LabelSizeListener : MonoBehaviour
{
    public UIWidget background;
    public int paddingX = 16;
    public int paddingY = 8;
    public int minWidth;
    public bool hideWhenEmpty = true;

    private UILabel label;

    void Start()
    {
        SetSize();
    }

    public void SetSize()
    {
        if (label == null)
        {
            label = GetComponent<UILabel>();
        }
        if (label == null)
        {
            return;
        }
        UIWidget target = background;
        if (target == null && transform.parent != null)
        {
            // With no background assigned, the parent's UISprite is used.
            target = transform.parent.GetComponent<UISprite>();
        }
        if (target == null)
        {
            return;
        }
        bool empty = string.IsNullOrEmpty(label.processedText);
        // Hiding applies only to a background that is neither this object nor its parent, since
        // deactivating either of those would also hide the label.
        if (hideWhenEmpty && target.gameObject != gameObject && target.transform != transform.parent)
        {
            NGUITools.SetActive(target.gameObject, !empty);
        }
        // A label 100 wide with padding 16 gives a width of 132, or minWidth if that is larger.
        // Height can only grow, never shrink.
        target.width = Mathf.Max(minWidth, label.width + paddingX * 2);
        target.height = Mathf.Max(target.height, label.height + paddingY * 2);
    }
}
