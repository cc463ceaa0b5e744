/*
 * Pairs a progress bar percentage with the color used at that point.
 */
using UnityEngine;

public class FUIProgressBarPoint
{
    public float Percentage;
    public Color Color;

    public FUIProgressBarPoint(float percentage, Color color)
    {
        Percentage = percentage;
        Color = color;
    }
}
