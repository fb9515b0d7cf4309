using UnityEngine;

[System.Serializable]
public class ColorRange
{
    public float min;
    public float max;
    public Color color;
}
