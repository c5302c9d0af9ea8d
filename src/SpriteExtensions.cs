/*
 * Copies the renderer's color, changes only its alpha, and assigns it back.
 */
using UnityEngine;

public static class SpriteExtensions
{
    public static void SetAlpha(this SpriteRenderer renderer, float alpha) {
        Color color = renderer.color;
        color.a = alpha;
        renderer.color = color;
    }
}
