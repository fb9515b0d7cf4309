using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's hands and eyes: runs one typed command (mouse, down, up, scroll, wait, look).
/// </summary>
public static class Commands
{
    public static void Run(string line)
    {
        // `#` begins a comment, except `#ID` after mouse.
        string[] words = Regex.Replace(line, @"#(?!\d).*", "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string argument = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "mouse":
                Input.mousePosition = Point(argument);
                break;
            case "down":
            case "up":
                Input.SetKey(Enum.Parse<KeyCode>(argument, true), words[0] == "down");
                Wait(1);
                break;
            case "scroll":
                Input.SetScroll(Number(argument));
                Wait(1);
                break;
            case "wait":
                Wait(int.Parse(argument));
                break;
            case "look":
                Look();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    public static void Wait(int frames)
    {
        for (int i = 0; i < frames && !Application.isQuitting; i++) EngineHost.Frame();
    }

    // `X Y`, `#ID` (a spawned object's screen point) or the name of an active UI element.
    static Vector3 Point(string where)
    {
        if (where.StartsWith("#")) return Screen(Spawned().First(n => n.NetworkObjectId == ulong.Parse(where.Substring(1))).transform.position);
        string[] xy = where.Split(' ');
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) return new Vector3(x, Number(xy[1]), 0);
        return UI().First(g => g.name == where).GetComponent<RectTransform>().anchoredPosition;
    }

    static void Look()
    {
        Camera camera = PlayerCamera.instance?.playerCamera;
        if (camera) Console.WriteLine($"camera: position {camera.transform.position} looking {camera.transform.forward}");
        foreach (NetworkObject n in Spawned())
        {
            Unit unit = n.GetComponent<Unit>();
            Building building = n.GetComponent<Building>();
            OtherBuilding other = n.GetComponent<OtherBuilding>();
            string owner = unit ? (string)unit.assignedHwid.Value : building ? building.assignedHwid.Value : other ? (string)other.assignedHwid.Value : null;
            string text = $"#{n.NetworkObjectId} {n.name} {(owner == null ? (n.IsOwner ? "yours" : "other") : owner == (string)Player.instance?.playerHwid.Value ? "yours" : "other")}";
            if (camera && camera.WorldToScreenPoint(n.transform.position).z > 0) text += $" screen {(Vector2)Screen(n.transform.position)}";
            text += $" position {n.transform.position}";
            PlayerSelectionController selection = PlayerSelectionController.instance;
            if (unit) text += $" health {unit.health.Value:0.#} selected {Yes(selection && selection.selectedUnits.Contains(unit))} dead {Yes(unit.unitIsDead.Value)}";
            if (other) text += $" health {other.health.Value:0.#} building up";
            if (building)
            {
                text += $" health {building.health.Value:0.#} selected {Yes(selection && selection.selectedBuilding == building)} dead {Yes(building.buildingIsDead.Value)}";
                text += $" producing '{building.producingPrefab.Value}' left {building.timeLeftToBuild.Value:0.00} ready {Yes(building.isReady.Value)} on hold {Yes(building.onHold.Value)} queue [{string.Join(", ", building.productionQueuePrefab)}]";
            }
            GameObject bar = unit ? unit.healthUIObject : building ? building.healthUIObject : null;
            if (bar && bar.activeInHierarchy) text += $" bar {bar.GetComponentInChildren<Image>().fillAmount:0.00} {bar.GetComponentInChildren<Image>().color}";
            Console.WriteLine(text);
        }
        GameObject ghost = PlayerBuildingController.instance ? PlayerBuildingController.instance.buildingGhost : null;
        if (ghost) Console.WriteLine($"ghost: {ghost.name} screen {(Vector2)Screen(ghost.transform.position)} position {ghost.transform.position} turned {ghost.transform.eulerAngles.y:0} can place {Yes(PlayerBuildingController.instance.canPlace)}");
        // Formation ghosts and spawned effects
        foreach (Renderer r in UnityEngine.Object.FindObjectsOfType<Renderer>().Where(r => r.name.Contains("Ghost")))
            Console.WriteLine($"ghost: {r.name} position {r.transform.position} color {r.material.GetColor("_Color")}");
        foreach (var e in UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Where(p => !p.transform.parent).GroupBy(p => p.name))
            Console.WriteLine($"effect: {e.Key} x{e.Count()} last at {e.Last().transform.position}");
        foreach (GameObject g in UI())
        {
            RectTransform rect = (RectTransform)g.transform;
            Graphic graphic = g.GetComponent<Graphic>();
            string content = graphic is TextMeshProUGUI label ? $"text '{label.text}'" : $"fill {((Image)graphic).fillAmount:0.00}";
            if (graphic is Image image && image.sprite) content += $" sprite '{image.sprite.name}'";
            Console.WriteLine($"ui: {g.name} at {rect.anchoredPosition} size {rect.sizeDelta} {content} color {graphic.color}");
        }
    }

    static NetworkObject[] Spawned() => NetworkManager.Singleton && NetworkManager.Singleton.IsListening
        ? NetworkManager.Singleton.SpawnManager.SpawnedObjects.Values.OrderBy(n => n.NetworkObjectId).ToArray()
        : new NetworkObject[0];

    // Active UI on the screen: graphics that aren't on a world-space canvas.
    static GameObject[] UI() => UnityEngine.Object.FindObjectsOfType<Graphic>().Select(g => g.gameObject)
        .Where(g => !(g.GetComponentInParent<Canvas>() is Canvas c && c.renderMode == RenderMode.WorldSpace)).ToArray();

    static Vector3 Screen(Vector3 world)
    {
        Vector3 point = PlayerCamera.instance.playerCamera.WorldToScreenPoint(world);
        return new Vector3(MathF.Round(point.x), MathF.Round(point.y), 0);
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    static string Yes(bool value) => value ? "yes" : "no";
}
