/*
 * Shared static UI colours: white and dark grey for enabled and disabled icons, and translucent
 * black or white for timers.
 */
using UnityEngine;

/// <summary>
/// Shared UI colours.
/// </summary>
public static class Pointers
{
    public static Color enabledUIColor = new Color(1f, 1f, 1f, 1f);
    public static Color disabledUIColor = new Color(0.35f, 0.35f, 0.35f, 1f);
    public static Color normalTimerColor = new Color(0f, 0f, 0f, 0.6f);
    public static Color timerFlash = new Color(1f, 1f, 1f, 0.6f);
}
