using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World-space bar that turns to face the camera and shows health from 0 to 1.
/// </summary>
public class UI_HealthBar : MonoBehaviour
{
    [SerializeField] private Unit unit;
    [SerializeField] private Building building;
    [SerializeField] private Image progressBar;
    [SerializeField] private ColorRange[] colorRanges;

    private float value;

    private void Update()
    {
        // Keep UI towards player
        transform.LookAt(transform.position + PlayerCamera.instance.playerCamera.transform.rotation * Vector3.forward, PlayerCamera.instance.playerCamera.transform.rotation * Vector3.up);

        // Find value based on unit or building
        if (unit)
        {
            // Health is taken as out of 100, so 75 health gives a fill of 0.75.
            value = (unit.health.Value / 100f);
        }
        // When both are set, the building's health wins because it is read last.
        if (building)
        {
            value = (building.health.Value / 100f);
        }

        // Set the value
        progressBar.fillAmount = value;
        progressBar.color = GetColor();
    }

    private Color GetColor()
    {
        // The first range containing the value wins, so overlapping ranges depend on their order.
        foreach (var colorRange in colorRanges)
        {
            if (value >= colorRange.min && value <= colorRange.max)
            {
                return colorRange.color;
            }
        }

        // White is used when no range contains the value.
        return Color.white;
    }
}
