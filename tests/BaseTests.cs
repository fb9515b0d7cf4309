using System.Linq;
using UnityEngine;
using Xunit;

// Base building: MCV deploy, building selection, structure production, infantry, ability, death.
public class BaseTests
{
    static string Hwid => (string)Player.instance.playerHwid.Value;
    static Building Selected => PlayerSelectionController.instance.selectedBuilding;

    // Setup: a building of the player's, as a finished build-up leaves it.
    static T Stand<T>(string name, Vector3 position) where T : Building
    {
        Rpcs.SpawnBuilding(name, Hwid, position, Quaternion.identity, 100, true);
        Play.Run("wait 2");
        return Object.FindObjectsOfType<T>().Last();
    }

    static string Click(string where, string button = "Mouse0") => Play.Run($"mouse {where}\ndown {button}\nup {button}");

    [Fact]
    public void McvDeploysIntoAnOwnedColouredYard()
    {
        Play.Start();
        AlliesMCV mcv = Object.FindObjectOfType<AlliesMCV>();
        AlliesBarracks blocker = Stand<AlliesBarracks>("Allies Barracks", new Vector3(-20, 0, 25));
        PlayerBuildingController builder = PlayerBuildingController.instance;

        Play.Run("mouse #4\ndown Mouse0\nup Mouse0\ndown F\nup F\nmouse 960 760\nwait 2");
        GameObject ghost = builder.buildingGhost;
        Assert.False(ghost.GetComponent<AlliesConstructionYard>().piecesParent.activeSelf);
        Assert.True(ghost.GetComponent<BuildRadius>().displayCircle);
        Assert.Equal(0, ghost.GetComponent<VisionComponent>().visionRange);
        Assert.InRange(Vector3.Distance(ghost.transform.position, new Vector3(0, 0, 19.79f)), 0, 0.01f);

        Click("#4", "Mouse1");
        Assert.Null(builder.buildingGhost);
        Assert.False(builder.buildMode);

        // A blocked spot refuses: the ghost stays out and the MCV stays put
        Play.Run($"down F\nup F\nmouse #{blocker.NetworkObjectId}\nwait 2\ndown Mouse0\nup Mouse0");
        Assert.NotNull(builder.buildingGhost);
        Assert.Null(mcv.abilityTick);

        // Holding left turns it toward the cursor, releasing places it
        Play.Run("mouse 960 760\nwait 2\ndown Mouse0\nmouse 1100 760\nwait 2");
        Assert.Equal(90, builder.buildingGhost.transform.eulerAngles.y, 1);
        string said = Play.Run("up Mouse0\nwait 300");

        AlliesConstructionYard yard = Object.FindObjectsOfType<AlliesConstructionYard>().Single();
        Assert.True(yard.NetworkObject.IsSpawned);
        Assert.InRange(Vector3.Distance(yard.transform.position, new Vector3(0, 0, 19.79f)), 0, 0.01f);
        Assert.Equal(90, yard.transform.eulerAngles.y, 1);
        Assert.Equal(Hwid, (string)yard.assignedHwid.Value);
        Assert.Equal(Player.instance.playerColor.Value, yard.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color"));
        Assert.True(yard.piecesParent.activeSelf);
        Assert.Contains(yard, PlayerSelectionController.instance.avaliableBuildings);
        Assert.True(mcv == null);
        Assert.Contains("sound: Tree Crush", said);
        Assert.Empty(Object.FindObjectsOfType<OtherBuilding>());
    }

    [Fact]
    public void ClickingABuildingSelectsItWhileUnitsAreSelected()
    {
        Play.Start();
        AlliesConstructionYard yard = Stand<AlliesConstructionYard>("Allies Construction Yard", new Vector3(-15, 0, 20));
        AlliesBarracks barracks = Stand<AlliesBarracks>("Allies Barracks", new Vector3(15, 0, 15));
        Click("#4");

        Click($"#{yard.NetworkObjectId}");
        string look = Play.Run("look");
        Assert.Same(yard, Selected);
        Assert.Empty(PlayerSelectionController.instance.selectedUnits);
        Assert.True(yard.healthUIObject.activeSelf);
        Assert.Contains("ui: Selected Name at (880.00, 60.00) size (220.00, 40.00) text 'Allies Construction Yard'", look);
        Assert.Contains("ui: Allies Production ", look);

        Click($"#{barracks.NetworkObjectId}");
        look = Play.Run("look");
        Assert.Same(barracks, Selected);
        Assert.False(yard.healthUIObject.activeSelf);
        Assert.Contains("ui: Allies Infantry ", look);
        Assert.DoesNotContain("ui: Allies Production ", look);
    }
}
