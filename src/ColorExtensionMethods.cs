using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Changes of the alpha alone of a coloured element.
/// </summary>
public static class ColorExtensionMethods
{
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetAlpha(this SpriteRenderer spriteRenderer, float alpha)
    {
        Color color = spriteRenderer.color;
        color.a = alpha;
        spriteRenderer.color = color;
    }
}
