/*
 * Checks the HUD, the escape menu, the announcer, the static Rpcs calls and the unit outline in a
 * hosted match. Play.Run plays scripted input and returns the sound, UI and scene lines it
 * printed, while Play.Output returns what a single action printed. Play.Last, read right after a
 * spawn, gives the object just spawned. Results are read back from network variables, renderer
 * materials and the spawn manager, so each call is shown doing its work on the host.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Carry-over HUD, escape menu, announcer, the Rpcs calls and the unit outline.
public class HudTests
{
    /// <summary>
    /// Finds a material by name on the first renderer; per-object material copies carry the
    /// (Instance) suffix, and the names passed in include it.
    /// </summary>
    static Material Mat(GameObject obj, string name) => obj.GetComponentInChildren<Renderer>().materials.First(m => m.name == name);

    /// <summary>
    /// Opens the escape menu and clicks Exit to Lobby; the wait lets the scene load, which
    /// completes at the end of a frame, take effect before look.
    /// </summary>
    const string Exit = "down Escape\nup Escape\nmouse Exit to Lobby\ndown Mouse0\nup Mouse0\nwait 1\nlook";

    [Fact]
    public void CarryOverHudShowsMeasuredValuesAndOutlivesTheGame()
    {
        Play.Start();
        string shown = Play.Run("look");
        Assert.Contains("text '1.0 [2022.3 - local]'", shown);
        // At 60 fps and 0 ms, every reading shows green.
        Assert.Contains("text 'FPS: <color=#00FF00>60</color>'", shown);
        Assert.Contains("text 'Server FPS: <color=#00FF00>60</color>/60'", shown);
        Assert.Contains("text 'Ping: <color=#00FF00>0</color>ms'", shown);
        Assert.Contains("text 'RPC Ping: <color=#00FF00>0</color>ms'", shown);

        // The HUD updates before the player measures again, so it shows these
        Player.instance.fps = 20;
        Player.instance.ping = 150;
        Player.instance.rpcPing = 350;
        shown = Play.Run("wait 1\nlook");
        // These readings pin part of the colour bands: 20 fps and 350 ms show red, and 150 ms
        // shows yellow; the thresholds between them aren't fixed by this test.
        Assert.Contains("text 'FPS: <color=#FF0000>20</color>'", shown);
        Assert.Contains("text 'Ping: <color=#FFFF00>150</color>ms'", shown);
        Assert.Contains("text 'RPC Ping: <color=#FF0000>350</color>ms'", shown);

        shown = Play.Run(Exit);
        Assert.Contains("scene: Main Menu", shown);
        // The HUD survived the scene change and now has no server to measure.
        Assert.Contains("text 'Server FPS: Not currently in a game.'", shown);
        Assert.Contains("text '1.0 [2022.3 - local]'", shown);
    }

    [Fact]
    public void EscapeMenuBlocksInputAndExits()
    {
        Play.Start();
        Unit mcv = UnityEngine.Object.FindObjectOfType<AlliesMCV>();
        // With the MCV selected and the menu open, the click at 300 300 is blocked, so the MCV
        // stays selected.
        string shown = Play.Run("mouse #4\ndown Mouse0\nup Mouse0\ndown Escape\nup Escape\nlook\nmouse 300 300\ndown Mouse0\nup Mouse0");
        Assert.Contains("ui: Escape Menu", shown);
        Assert.Contains(mcv, PlayerSelectionController.instance.selectedUnits);

        // Once the menu is closed, the same click reaches the game and clears the selection.
        shown = Play.Run("down Escape\nup Escape\nlook\ndown Mouse0\nup Mouse0");
        Assert.DoesNotContain("ui: Escape Menu", shown);
        Assert.Empty(PlayerSelectionController.instance.selectedUnits);

        Assert.Contains("scene: Main Menu", Play.Run(Exit));
        // Exiting shut the host down and destroyed the player and the MCV; a destroyed Unity
        // object converts to false, which Assert.False checks.
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.False(Player.instance);
        Assert.False(mcv);

        // A fresh host is started for the desktop exit, which sets the quitting flag.
        Play.Start();
        Play.Run("down Escape\nup Escape\nmouse Exit to Desktop\ndown Mouse0\nup Mouse0");
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void AnnouncerPlaysClipsWithACooldown()
    {
        Play.Start();
        Rpcs.SpawnBuilding("Allies Construction Yard", Player.instance.playerHwid.Value.ToString(), new Vector3(0, 0, 20), Quaternion.identity, 100, true);
        // Play.Last is read before the script runs, so it names the yard just spawned; the script
        // selects the yard, starts the barracks, holds it and then cancels it.
        string heard = Play.Run($"wait 5\nmouse #{Play.Last().NetworkObjectId}\ndown Mouse0\nup Mouse0\nmouse Allies Barracks Timer\ndown Mouse0\nup Mouse0\ndown Mouse1\nup Mouse1\ndown Mouse1\nup Mouse1\nwait 61");
        // Exactly these three lines, in this order: nothing else spoke during the 61 waits.
        Assert.Equal(new[] { "sound: Building", "sound: On Hold", "sound: Canceled" }, heard.Split('\n', StringSplitOptions.RemoveEmptyEntries));

        PlayerSoundController sounds = PlayerSoundController.instance;
        // The 61 waits outlasted the cooldown, so sound 4 plays; it starts a cooldown that
        // silences sound 1, unless the second argument is true, which plays the sound anyway.
        Assert.Equal("sound: Training", Play.Output(() => sounds.PlaySound(4, false)).Trim());
        Assert.Equal("", Play.Output(() => sounds.PlaySound(1, false)));
        Assert.Equal("sound: Construction Complete", Play.Output(() => sounds.PlaySound(1, true)).Trim());
        Play.Run("wait 61");
        // After 61 more waits, sound 1 plays without forcing.
        Assert.Equal("sound: Construction Complete", Play.Output(() => sounds.PlaySound(1, false)).Trim());
    }

    [Fact]
    public void RpcsCallsDoTheirWork()
    {
        Play.Start();
        string hwid = Player.instance.playerHwid.Value.ToString();
        Color color = Player.instance.playerColor.Value;
        Assert.Contains("hello server", Play.Output(() => Rpcs.SendLog("hello server")));

        // Units: owned and coloured, or the enemy's
        Assert.Contains("sound: Reporting", Play.Output(() => Rpcs.SpawnUnit("Allies Peacekeeper", hwid, new Vector3(5, 0, 5), Quaternion.identity, 80, 0)));
        Unit own = Play.Last().GetComponent<Unit>();
        // Another hwid makes this unit the enemy's, so it stays out of the player's available
        // units.
        Rpcs.SpawnUnit("Allies Peacekeeper", "enemy-hwid", new Vector3(-40, 0, 5), Quaternion.identity, 100, 0);
        Unit enemy = Play.Last().GetComponent<Unit>();
        Play.Run("wait 5");
        Assert.Equal((new Vector3(5, 0, 5), 80f, hwid), (own.transform.position, own.health.Value, own.assignedHwid.Value.ToString()));
        // The unit's minimap marker and animator are both on.
        Assert.True(own.miniMapObject.activeSelf && own.GetComponent<Animator>().enabled);
        Assert.Contains(own, PlayerSelectionController.instance.avaliableUnits);
        Assert.DoesNotContain(enemy, PlayerSelectionController.instance.avaliableUnits);
        // The model and the minimap marker take the player's colour, in _Color and _BaseColor.
        Assert.Equal(color, Mat(own.gameObject, "Allies Peacekeeper (Instance)").GetColor("_Color"));
        Assert.Equal(color, own.miniMapObject.GetComponent<MeshRenderer>().material.GetColor("_BaseColor"));
        // SetColor recolours both, found by network id.
        Rpcs.SetColor(enemy.NetworkObjectId, Color.red);
        Assert.Equal(Color.red, Mat(enemy.gameObject, "Allies Peacekeeper (Instance)").GetColor("_Color"));
        Assert.Equal(Color.red, enemy.miniMapObject.GetComponent<MeshRenderer>().material.GetColor("_BaseColor"));

        // A building, its animator left off, then on for a late client
        Rpcs.SpawnBuilding("Allies Barracks", hwid, new Vector3(30, 0, 0), Quaternion.identity, 90, false);
        Building barracks = Play.Last().GetComponent<Building>();
        Play.Run("wait 2");
        Assert.Equal((90f, hwid), (barracks.health.Value, barracks.assignedHwid.Value.ToString()));
        // A placed building carries no PlacementCheck.
        Assert.False(barracks.GetComponent<PlacementCheck>());
        Assert.False(barracks.GetComponent<Animator>().enabled);
        Assert.True(barracks.miniMapObject.activeSelf);
        Rpcs.SpawnBuildingJIP(barracks.NetworkObjectId, true);
        Assert.True(barracks.GetComponent<Animator>().enabled);

        // A build-up on a tree crushes it, then becomes its building
        GameObject tree = EngineHost.SceneObjects().First(g => g.name == "Tree" && g.transform.position == new Vector3(0, 0, 22));
        // The build-up on the tree plays Tree Crush, takes green on its model and minimap, and
        // knocks the tree loose: the tree's rigidbody stops being kinematic and the tree moves to
        // layer 0.
        Assert.Contains("sound: Tree Crush", Play.Output(() => Rpcs.SpawnOther("Allies Construction Yard Build", hwid, new Vector3(0, 0, 22), Quaternion.identity, Color.green, false, 70)));
        OtherBuilding other = Play.Last().GetComponent<OtherBuilding>();
        Assert.Equal(new Vector3(0, 0, 22), other.transform.position);
        Assert.Equal(Color.green, Mat(other.gameObject, "Allies Construction Yard (Instance)").GetColor("_Color"));
        Assert.Equal(Color.green, other.miniMapObject.GetComponent<MeshRenderer>().material.GetColor("_BaseColor"));
        Assert.True(other.miniMapObject.activeSelf);
        Assert.False(tree.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(0, tree.layer);
        // Within 62 waits the build-up is gone and a yard with the passed 70 health stands in its
        // place; the tree has lost its NavMeshObstacle and is destroyed within 240 more waits.
        Play.Run("wait 62");
        Assert.False(other);
        Assert.False(tree.GetComponent<NavMeshObstacle>());
        Building yard = Play.Last().GetComponent<AlliesConstructionYard>();
        Assert.Equal((new Vector3(0, 0, 22), 70f, hwid), (yard.transform.position, yard.health.Value, yard.assignedHwid.Value.ToString()));
        Play.Run("wait 240");
        Assert.False(tree);

        // SpawnEffect places a copy of the named effect at the given position.
        Rpcs.SpawnEffect("Blood Effect", new Vector3(1, 0, 1), Quaternion.identity);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Blood Effect(Clone)" && p.transform.position == new Vector3(1, 0, 1));
        // SpawnSound plays the named sound.
        Assert.Equal("sound: Tree Crush", Play.Output(() => Rpcs.SpawnSound("Tree Crush", Vector3.zero, Quaternion.identity)).Trim());

        Rpcs.DespawnObject(enemy.NetworkObjectId);
        // Despawning removes the object from the spawn manager at once, but the destroy takes
        // effect only after a wait.
        Assert.DoesNotContain(enemy.NetworkObject, NetworkManager.Singleton.SpawnManager.SpawnedObjects.Values);
        Play.Run("wait 1");
        Assert.False(enemy);
    }

    [Fact]
    public void SetOutlineSetsTheOutlineMaterial()
    {
        Play.Start();
        Unit mcv = UnityEngine.Object.FindObjectOfType<AlliesMCV>();
        // SetOutline(1) turns the outline on, 0.1 thick, in the player's colour.
        mcv.SetOutline(1);
        Material outline = Mat(mcv.gameObject, "Outline Material (Instance)");
        Assert.Equal((1f, 0.1f, Player.instance.playerColor.Value), (outline.GetFloat("_SetOutline"), outline.GetFloat("_OutlineThickness"), outline.GetColor("_OutlineColor")));
        mcv.SetOutline(0);
        // SetOutline(0) turns it off on the same material.
        Assert.Equal(0f, outline.GetFloat("_SetOutline"));
    }
}
