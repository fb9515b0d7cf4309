using UnityEngine;

/// <summary>
/// How far this object sees; the fog of war is drawn by the renderer.
/// </summary>
public class VisionComponent : MonoBehaviour
{
    public float visionRange;
}
