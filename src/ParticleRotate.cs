using UnityEngine;

public class ParticleRotate : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Multiplying by deltaTime gives 100 degrees per second about local Z, whatever the frame
        // rate.
        transform.Rotate(new Vector3(0, 0, 100) * Time.deltaTime);
    }
}
