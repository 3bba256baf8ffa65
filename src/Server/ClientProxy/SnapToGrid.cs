/*
 * Marked [ExecuteInEditMode] so Unity also runs it in the editor. The class defines no methods,
 * only public serialized settings: grid and child snap steps, a scale step, depth and Z conversion
 * or regeneration flags, and an atlas for children.
 */
using UnityEngine;


[ExecuteInEditMode]
public class SnapToGrid : MonoBehaviour
{
    public int step = 1;
    public bool ConvertZToDepth = false;
    public bool WidgetDepthToPanelDepth = false;
    public bool FlushZ = false;
    public bool ReplaceComponents = false;
    public bool roundColliders = false;
    public bool snapChildren = false;
    public int childrenStep = 1;
    public bool roundScale = true;
    public bool FlushDepth = false;
    public bool ConvertDepthToZ = false;
    public bool AlwaysConvertDepthToZ = false;
    public bool GenerateDepth = false;
    public bool ReGenerateDepth = false;
    public int ReGenerateDepthStart;
    public bool OnlyLabels = false;
    public bool DepthPlus = false;
    public bool DepthMinus = false;
    public float scaleStep = 0.5f;
    public UIAtlas atlasForChildren = null;
}
