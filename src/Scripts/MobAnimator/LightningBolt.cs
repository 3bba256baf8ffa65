/*
 * Draws a jagged bolt from this object to a moving target with a LineRenderer, redrawing the path
 * every RefreshInterval seconds. ManualStart must run first: it stores the target and offset,
 * sizes the line to Segments + 1 points and draws at once. Update then redraws on schedule while
 * the target exists.
 */
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
    public int Segments = 12;
    public float Deviation = 0.3f;
    public float RefreshInterval = 0.05f;

    private Transform target;
    private Vector3 offset;
    private LineRenderer line;
    private float nextRefresh;

    public void ManualStart(Transform target, Vector3 offset)
    {
        this.target = target;
        this.offset = offset;
        line = GetComponent<LineRenderer>();
        if (line == null)
        {
            line = gameObject.AddComponent<LineRenderer>();
        }
        line.SetVertexCount(Segments + 1);
        nextRefresh = 0;
        Refresh();
    }

    void Update()
    {
        if (target == null)
        {
            return;
        }
        if (Time.time >= nextRefresh)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        if (target == null || line == null)
        {
            return;
        }
        nextRefresh = Time.time + RefreshInterval;
        Vector3 from = transform.position;
        Vector3 to = target.position + offset;
        for (int i = 0; i <= Segments; i++)
        {
            // With Segments = 12, point 6 sits at k = 0.5, halfway. Only the inner points get
            // random jitter up to Deviation, so both ends stay pinned.
            float k = (float)i / Segments;
            Vector3 point = Vector3.Lerp(from, to, k);
            if (i > 0 && i < Segments)
            {
                point += Random.insideUnitSphere * Deviation;
            }
            line.SetPosition(i, point);
        }
    }
}
