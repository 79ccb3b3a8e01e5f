// Stand-in for TextMeshPro (TMPro): a text component and font asset that hold what they are given;
// nothing is laid out or drawn.
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions
{
    Center,
}

public enum TextWrappingModes
{
    NoWrap,
}

public enum TextOverflowModes
{
    Overflow,
}

public sealed class TMP_FontAsset : Object
{
    public Material material;
}

public static class TMP_Settings
{
    public static TMP_FontAsset defaultFontAsset { get; set; }
}

[RequireComponent(typeof(MeshRenderer))]
public sealed class TextMeshPro : MonoBehaviour
{
    public TMP_FontAsset font { get; set; }
    public Material fontSharedMaterial { get; set; }
    public string text { get; set; }
    public Color color { get; set; }
    public float fontSize { get; set; }
    public TextAlignmentOptions alignment { get; set; }
    public bool enableAutoSizing { get; set; }
    public TextWrappingModes textWrappingMode { get; set; }
    public TextOverflowModes overflowMode { get; set; }
    public bool richText { get; set; }
    public bool raycastTarget { get; set; }
    public RectTransform rectTransform { get; } = new();
}
