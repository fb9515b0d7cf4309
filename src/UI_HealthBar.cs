/*
 * Keeps a bar facing the player camera and fills it with a unit's or building's health over 100,
 * tinted by the first colour range that matches.
 */
using UnityEngine;
using UnityEngine.UI;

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
            value = (unit.health.Value / 100f);
        }
        if (building)
        {
            // If both references are set, the building's value overwrites the unit's; health 75
            // gives a fill of 0.75.
            value = (building.health.Value / 100f);
        }

        // Set the value
        progressBar.fillAmount = value;
        progressBar.color = GetColor();
    }

    private Color GetColor()
    {
        foreach (var colorRange in colorRanges)
        {
            // Bounds are inclusive and ranges are checked in array order, so an overlap goes to
            // the earlier entry; no match gives white.
            if (value >= colorRange.min && value <= colorRange.max)
            {
                return colorRange.color;
            }
        }

        return Color.white;
    }
}
