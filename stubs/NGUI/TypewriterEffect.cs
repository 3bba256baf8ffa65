// Stand-in for NGUI: TypewriterEffect, reveals its label's text a few characters per second, then removes itself.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 40;
    public string mText;

    UILabel mLabel;
    float mShown;

    void Update()
    {
        if (mLabel == null)
        {
            mLabel = GetComponent<UILabel>();
            if (mLabel == null) { Destroy(this); return; }
            mText = mLabel.text;
            mLabel.text = "";
        }
        mShown += Mathf.Max(1, charsPerSecond) * Time.deltaTime;
        int count = Mathf.Min(mText.Length, Mathf.FloorToInt(mShown));
        mLabel.text = mText.Substring(0, count);
        if (count >= mText.Length) Destroy(this);
    }
}
