using UnityEngine;

// A floating number (damage text) that adds up the amounts given to it while it is fresh.
public class AccumulatedNumber : MonoBehaviour
{
    // Seconds from the first amount during which further amounts join this number.
    public float accumulateTime = 0.5f;
    public string format = "{0:0}";

    private float total;
    private float startTime;
    private bool started;

    public void Add(float amount)
    {
        if (!started)
        {
            started = true;
            startTime = Time.time;
        }
        total += amount;
        Show();
    }

    public bool IsExpired()
    {
        return started && Time.time - startTime > accumulateTime;
    }

    public void UpdatePosition(Vector3 position)
    {
        transform.position = position;
    }

    private void Show()
    {
        string text = string.Format(format, total);
        UILabel label = GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.text = text;
            return;
        }
        TextMesh mesh = GetComponentInChildren<TextMesh>();
        if (mesh != null)
            mesh.text = text;
    }
}
