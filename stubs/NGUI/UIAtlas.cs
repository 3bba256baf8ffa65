// Stand-in for NGUI: UIAtlas (a sprite atlas asset) and BMSymbol (a text symbol drawn by a sprite): blank placeholders that keep their fields.
using UnityEngine;

/// <summary>
/// This stub's atlas is empty, unlike NGUI's, which holds a material and a list of sprites.
/// </summary>
public class UIAtlas : MonoBehaviour
{
}

public class BMSymbol
{
    public string sequence;
    public string spriteName;
}
