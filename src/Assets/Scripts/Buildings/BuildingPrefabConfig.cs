/*
 * Per-prefab building data set in the inspector: kind, icons, hit sound and death explosion.
 */
using UnityEngine;

public class BuildingPrefabConfig : MonoBehaviour
{
    public BuildingKind BuildingKind;
    public Texture Icon;
    public Texture Icon16;
    public SoundPool HitSound;
    public Transform Explosion;
}
