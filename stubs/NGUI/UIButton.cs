// Stand-in for NGUI: UIButton (tints its target on hover/press/disable), UIImageButton (swaps sprites) and UIButtonScale (scales on hover/press).
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color hover = new Color(0.9f, 0.8f, 0.6f, 1f);
    public Color pressed = new Color(0.7f, 0.65f, 0.5f, 1f);
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;

    Color mDefault;
    bool mInitDone, mHovered;

    public Color defaultColor { get { Init(); return mDefault; } set { Init(); mDefault = value; } }

    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            if (isEnabled == value) return;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value; else enabled = value;
            UpdateColor(value, false);
        }
    }

    void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        mDefault = w != null ? w.color : Color.white;
    }

    void Awake() { Init(); }

    void TintTo(Color c, bool immediate)
    {
        Init();
        if (tweenTarget == null || tweenTarget.GetComponent<UIWidget>() == null) return;
        TweenColor tc = TweenColor.Begin(tweenTarget, immediate ? 0f : duration, c);
        if (immediate) { tc.value = c; tc.enabled = false; }
    }

    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        TintTo(shouldBeEnabled ? defaultColor : disabledColor, immediate);
    }

    public void OnHover(bool isOver)
    {
        if (!isEnabled) return;
        mHovered = isOver;
        TintTo(isOver ? hover : defaultColor, false);
    }

    void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        TintTo(isPressed ? pressed : (mHovered ? hover : defaultColor), false);
    }
}

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    bool mHovered;

    public bool isEnabled
    {
        get { Collider col = GetComponent<Collider>(); return enabled && (col == null || col.enabled); }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value; else enabled = value;
            UpdateImage();
        }
    }

    void Awake() { if (target == null) target = GetComponentInChildren<UISprite>(); }
    void OnEnable() { UpdateImage(); }

    void SetSprite(string name)
    {
        if (target != null && !string.IsNullOrEmpty(name)) target.spriteName = name;
    }

    void UpdateImage()
    {
        if (isEnabled) SetSprite(mHovered ? hoverSprite : normalSprite);
        else SetSprite(disabledSprite);
    }

    void OnHover(bool isOver)
    {
        if (!isEnabled) return;
        mHovered = isOver;
        SetSprite(isOver ? hoverSprite : normalSprite);
    }

    void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        SetSprite(isPressed ? pressedSprite : (mHovered ? hoverSprite : normalSprite));
    }
}

public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;

    Vector3 mScale;
    bool mStarted, mHovered;

    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        if (tweenTarget == null) tweenTarget = transform;
        mScale = tweenTarget.localScale;
    }

    void OnDisable()
    {
        if (mStarted && tweenTarget != null)
        {
            TweenScale tc = tweenTarget.GetComponent<TweenScale>();
            if (tc != null) { tc.value = mScale; tc.enabled = false; }
        }
    }

    Vector3 Times(Vector3 f) { return new Vector3(mScale.x * f.x, mScale.y * f.y, mScale.z * f.z); }

    public void OnHover(bool isOver)
    {
        if (!enabled) return;
        Start();
        mHovered = isOver;
        TweenScale.Begin(tweenTarget.gameObject, duration, isOver ? Times(hover) : mScale).method = UITweener.Method.EaseInOut;
    }

    void OnPress(bool isPressed)
    {
        if (!enabled) return;
        Start();
        TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Times(pressed) : (mHovered ? Times(hover) : mScale)).method = UITweener.Method.EaseInOut;
    }
}

// A prefab's button that, when clicked, sends its function name to a target (itself by default) with the button as argument.
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    /// <summary>
    /// Unlike NGUI's UIButtonMessage, which can be set to fire on hover, press, release or
    /// double-click and to reach the target's children as well, this stub reacts to clicks only.
    /// </summary>
    void OnClick()
    {
        if (enabled && !string.IsNullOrEmpty(functionName))
            (target ?? gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
