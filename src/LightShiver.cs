using UnityEngine;

public class LightShiver : MonoBehaviour
{
    /// <summary>
    /// A public field, so Unity serializes it and shows it in the Inspector.
    /// </summary>
    public float shiverCoef = 1.0f;

    // Update is called once per frame
    void Update()
    {
    }
}
