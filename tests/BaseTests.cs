/*
 * Plays a hosted match through Play.Start and Play.Run scripts of mouse moves, key downs and ups,
 * waits and looks, then checks the game objects and the sound and UI lines that the script
 * printed. Stand and Click shorten the two commonest steps: placing a finished building with
 * Rpcs.SpawnBuilding, and a move, press and release. A script points at an object with # and its
 * network id, or at a UI element by its name; clicking #4 selects the MCV, as HudTests asserts.
 * Every test begins with its own Play.Start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Base building: MCV deploy, building selection, structure production, infantry, ability, death.
public class BaseTests
{
    /// <summary>
    /// The local player's hwid as text, compared with assignedHwid to show that a spawned building
    /// or unit belongs to the player.
    /// </summary>
    static string Hwid => (string)Player.instance.playerHwid.Value;
    /// <summary>
    /// The one building that the selection controller holds; it is null when none is selected, as
    /// after a death.
    /// </summary>
    static Building Selected => PlayerSelectionController.instance.selectedBuilding;

    // Setup: a building of the player's, as a finished build-up leaves it.
    static T Stand<T>(string name, Vector3 position) where T : Building
    {
        Rpcs.SpawnBuilding(name, Hwid, position, Quaternion.identity, 100, true);
        Play.Run("wait 2");
        // Takes the last object of its type that is found, so a second Stand of the same type
        // relies on the newest object coming last.
        return Object.FindObjectsOfType<T>().Last();
    }

    /// <summary>
    /// Returns what the script printed, so a caller can check the sound that a click set off; pass
    /// Mouse1 for a right click.
    /// </summary>
    static string Click(string where, string button = "Mouse0") => Play.Run($"mouse {where}\ndown {button}\nup {button}");

    [Fact]
    public void McvDeploysIntoAnOwnedColouredYard()
    {
        Play.Start();
        AlliesMCV mcv = Object.FindObjectOfType<AlliesMCV>();
        AlliesBarracks blocker = Stand<AlliesBarracks>("Allies Barracks", new Vector3(-20, 0, 25));
        PlayerBuildingController builder = PlayerBuildingController.instance;

        // Selects the MCV, uses its ability with F and points at 960 760: the ability puts a
        // construction-yard ghost under the cursor, with its pieces hidden, its build radius drawn
        // and no vision of its own.
        Play.Run("mouse #4\ndown Mouse0\nup Mouse0\ndown F\nup F\nmouse 960 760\nwait 2");
        GameObject ghost = builder.buildingGhost;
        Assert.False(ghost.GetComponent<AlliesConstructionYard>().piecesParent.activeSelf);
        Assert.True(ghost.GetComponent<BuildRadius>().displayCircle);
        Assert.Equal(0, ghost.GetComponent<VisionComponent>().visionRange);
        Assert.InRange(Vector3.Distance(ghost.transform.position, new Vector3(0, 0, 19.79f)), 0, 0.01f);

        // A right click, here on the MCV, leaves build mode and removes the ghost.
        Click("#4", "Mouse1");
        Assert.Null(builder.buildingGhost);
        Assert.False(builder.buildMode);

        // A blocked spot refuses: the ghost stays out and the MCV stays put
        Play.Run($"down F\nup F\nmouse #{blocker.NetworkObjectId}\nwait 2\ndown Mouse0\nup Mouse0");
        // F brings the ghost back, and abilityTick still null shows that the click on the barracks
        // didn't start the deploy.
        Assert.NotNull(builder.buildingGhost);
        Assert.Null(mcv.abilityTick);

        // Holding left turns it toward the cursor, releasing places it
        Play.Run("mouse 960 760\nwait 2\ndown Mouse0\nmouse 1100 760\nwait 2");
        // Moving the cursor 140 px right while the button is held turns the ghost to 90 degrees;
        // precision 1 makes xUnit compare the two angles rounded to one decimal.
        Assert.Equal(90, builder.buildingGhost.transform.eulerAngles.y, 1);
        // The 300 waits let the deploy finish, and the printed lines are kept for the sound check.
        string said = Play.Run("up Mouse0\nwait 300");

        // Single also proves that the ghost, which carried a yard component, is gone.
        AlliesConstructionYard yard = Object.FindObjectsOfType<AlliesConstructionYard>().Single();
        Assert.True(yard.NetworkObject.IsSpawned);
        Assert.InRange(Vector3.Distance(yard.transform.position, new Vector3(0, 0, 19.79f)), 0, 0.01f);
        Assert.Equal(90, yard.transform.eulerAngles.y, 1);
        Assert.Equal(Hwid, (string)yard.assignedHwid.Value);
        // The yard's first mesh takes the player's colour in _Color.
        Assert.Equal(Player.instance.playerColor.Value, yard.GetComponentInChildren<MeshRenderer>().material.GetColor("_Color"));
        Assert.True(yard.piecesParent.activeSelf);
        Assert.Contains(yard, PlayerSelectionController.instance.avaliableBuildings);
        // UnityEngine.Object's == counts a destroyed object as null, so this passes once the MCV
        // is destroyed, where Assert.Null on the live reference would not.
        Assert.True(mcv == null);
        Assert.Contains("sound: Tree Crush", said);
        // No build-up object is left over.
        Assert.Empty(Object.FindObjectsOfType<OtherBuilding>());
    }

    [Fact]
    public void ClickingABuildingSelectsItWhileUnitsAreSelected()
    {
        Play.Start();
        AlliesConstructionYard yard = Stand<AlliesConstructionYard>("Allies Construction Yard", new Vector3(-15, 0, 20));
        AlliesBarracks barracks = Stand<AlliesBarracks>("Allies Barracks", new Vector3(15, 0, 15));
        // Selects the MCV first, so that units are selected when the yard is clicked.
        Click("#4");

        Click($"#{yard.NetworkObjectId}");
        string look = Play.Run("look");
        Assert.Same(yard, Selected);
        // The click on the building also clears the unit selection.
        Assert.Empty(PlayerSelectionController.instance.selectedUnits);
        Assert.True(yard.healthUIObject.activeSelf);
        // A look line gives a UI element's name, position, size and text; this one is the name
        // panel of the selected building.
        Assert.Contains("ui: Selected Name at (880.00, 60.00) size (220.00, 40.00) text 'Allies Construction Yard'", look);
        Assert.Contains("ui: Allies Production ", look);

        Click($"#{barracks.NetworkObjectId}");
        look = Play.Run("look");
        Assert.Same(barracks, Selected);
        // Selecting another building hides the first building's health bar, and its production
        // panel goes with it.
        Assert.False(yard.healthUIObject.activeSelf);
        Assert.Contains("ui: Allies Infantry ", look);
        Assert.DoesNotContain("ui: Allies Production ", look);
    }

    [Fact]
    public void YardBuildsTheBarracksFromItsTab()
    {
        Play.Start();
        AlliesConstructionYard yard = Stand<AlliesConstructionYard>("Allies Construction Yard", new Vector3(0, 0, 20));
        Click($"#{yard.NetworkObjectId}");
        // Hovering a production button for one wait shows its tooltip.
        Assert.Contains("ui: Allies Barracks Tooltip", Play.Run("mouse Allies Barracks\nwait 1\nlook"));
        Image timer = Object.FindObjectsOfType<Image>().Single(i => i.name == "Allies Barracks Timer");

        // A left click on the timer starts the build, and the announcer says Building.
        Assert.Contains("sound: Building", Click("Allies Barracks Timer"));
        Play.Run("wait 60");
        Assert.Equal("Allies Barracks Build", (string)yard.producingPrefab.Value);
        Assert.InRange(timer.fillAmount, 0.85f, 0.9f);
        // A right click on a running build puts it on hold: 30 waits later timeLeftToBuild hasn't
        // moved.
        Assert.Contains("sound: On Hold", Click("Allies Barracks Timer", "Mouse1"));
        float left = yard.timeLeftToBuild.Value;
        Play.Run("wait 30");
        Assert.Equal(left, yard.timeLeftToBuild.Value);
        Assert.Contains("sound: Building", Click("Allies Barracks Timer"));
        Assert.False(yard.onHold.Value);
        // This right click holds the resumed build; a second right click on a held build cancels
        // it and clears the timer.
        Click("Allies Barracks Timer", "Mouse1");
        Assert.Contains("sound: Canceled", Click("Allies Barracks Timer", "Mouse1"));
        Assert.False(yard.currentlyBuilding.Value);
        Assert.Equal(0, timer.fillAmount);

        // A full build: the timer flashes and the announcer says so
        string said = Play.Run("mouse Allies Barracks Timer\ndown Mouse0\nup Mouse0\nwait 610");
        Assert.True(yard.isReady.Value);
        Assert.Contains("sound: Construction Complete", said);
        Assert.Equal(Pointers.timerFlash, timer.color);

        // Clicking the timer of a ready build hands the building controller a placement ghost made
        // from the build prefab.
        Click("Allies Barracks Timer");
        Assert.Equal("Allies Barracks Build(Clone)", PlayerBuildingController.instance.buildingGhost.name);
        // Placing at 700 500 spawns the build-up, which becomes the barracks within 70 waits; the
        // yard is then no longer ready.
        Play.Run("mouse 700 500\nwait 2\ndown Mouse0\nup Mouse0\nwait 70");
        AlliesBarracks barracks = Object.FindObjectOfType<AlliesBarracks>();
        Assert.True(barracks.NetworkObject.IsSpawned);
        Assert.Equal(BuildingType.Infantry, barracks.buildingType);
        Assert.Equal(Hwid, (string)barracks.assignedHwid.Value);
        Assert.False(yard.isReady.Value);
        Assert.Equal(0, timer.fillAmount);

        // A ready build (the 10 s cut short): panned past the ground's edge, its ghost stays where
        // the ground last was under the cursor, and a right click on the timer cancels the build
        Click("Allies Barracks Timer");
        // With only 0.05 left, the next 10 waits are enough to finish the build.
        yard.timeLeftToBuild.Value = 0.05f;
        Play.Run("wait 10");
        Assert.True(yard.isReady.Value);
        Click("Allies Barracks Timer");
        // With the cursor at the right edge and RightArrow held, the camera pans for 1500 waits.
        Play.Run("mouse 1919 540\ndown RightArrow\nwait 1500\nup RightArrow");
        Assert.InRange(PlayerBuildingController.instance.buildingGhost.transform.position.x, 900, 1000);
        Assert.Contains("sound: Canceled", Click("Allies Barracks Timer", "Mouse1"));
        Assert.False(yard.isReady.Value);
        Assert.Equal(0, timer.fillAmount);
    }

    [Fact]
    public void BarracksTrainsQueuedPeacekeepersOneAfterAnother()
    {
        Play.Start();
        AlliesBarracks barracks = Stand<AlliesBarracks>("Allies Barracks", new Vector3(-15, 0, 15));
        Click($"#{barracks.NetworkObjectId}");
        // Three left clicks queue three peacekeepers and a right click takes one back, so two stay
        // queued; Split gives one more piece than there are matches, hence the minus one.
        string said = Play.Run("mouse Allies Peacekeeper\ndown Mouse0\nup Mouse0\ndown Mouse0\nup Mouse0\ndown Mouse0\nup Mouse0\ndown Mouse1\nup Mouse1");
        Assert.Equal(3, said.Split("sound: Training").Length - 1);
        Assert.Contains("sound: Canceled", said);
        Assert.Equal(2, barracks.productionQueuePrefab.Count);

        Play.Run("wait 200");
        // The first peacekeeper isn't out after 200 waits but appears within the next 110, with
        // the announcer's Reporting; the second follows within 320 more.
        Assert.Empty(Object.FindObjectsOfType<AlliesPeacekeeper>());
        Assert.InRange(Object.FindObjectsOfType<Image>().Single(i => i.name == "Allies Peacekeeper Timer").fillAmount, 0.3f, 0.4f);
        said = Play.Run("wait 110");
        Assert.Single(Object.FindObjectsOfType<AlliesPeacekeeper>());
        Assert.Contains("sound: Reporting", said);
        Play.Run("wait 320");

        AlliesPeacekeeper[] trained = Object.FindObjectsOfType<AlliesPeacekeeper>();
        Assert.Equal(2, trained.Length);
        foreach (AlliesPeacekeeper unit in trained)
        {
            // Both appear at (-15, 0, 9), 6 short of the barracks' z of 15, and join the player's
            // available units.
            Assert.True(unit.transform.position == new Vector3(-15, 0, 9));
            Assert.Equal(Hwid, (string)unit.assignedHwid.Value);
            Assert.Contains(unit, PlayerSelectionController.instance.avaliableUnits);
        }
        Assert.Empty(barracks.productionQueuePrefab);
        Assert.False(barracks.currentlyBuilding.Value);
    }

    [Fact]
    public void FUsesTheSelectedBuildingsAbilityUnlessDead()
    {
        Play.Start();
        AlliesConstructionYard yard = Stand<AlliesConstructionYard>("Allies Construction Yard", new Vector3(-15, 0, 20));
        AlliesBarracks barracks = Stand<AlliesBarracks>("Allies Barracks", new Vector3(15, 0, 15));
        Click($"#{yard.NetworkObjectId}");
        // F with the yard selected uses the yard's ability.
        Play.Run("down F\nup F");
        Assert.True(yard.usedAbility);

        Click($"#{barracks.NetworkObjectId}");
        // A dead building's ability isn't used: at health 0, F does nothing.
        barracks.health.Value = 0;
        Play.Run("down F\nup F");
        Assert.False(barracks.usedAbility);
    }

    [Fact]
    public void ABuildingAtZeroHealthDiesAndIsDespawned()
    {
        Play.Start();
        AlliesBarracks barracks = Stand<AlliesBarracks>("Allies Barracks", new Vector3(-15, 0, 15));
        Click($"#{barracks.NetworkObjectId}");
        // Starts training so that the death can be seen to clear production.
        Click("Allies Peacekeeper");
        Click($"#{barracks.NetworkObjectId}");
        Play.Run("mouse 100 900\nwait 1");
        Assert.Same(barracks, Selected);
        Assert.True(barracks.healthUIObject.activeSelf);
        Assert.True(barracks.currentlyBuilding.Value);

        barracks.health.Value = 0;
        // One wait after health reaches 0, the building is dead, its production and queue are
        // cleared, and its selection and health bar are dropped.
        Play.Run("wait 1");
        Assert.True(barracks.buildingIsDead.Value);
        Assert.False(barracks.currentlyBuilding.Value);
        Assert.Empty(barracks.productionQueuePrefab);
        Assert.Null(Selected);
        Assert.False(barracks.healthUIObject.activeSelf);

        // The dead building stays spawned for 590 waits and is destroyed within 12 more; no
        // peacekeeper was ever trained.
        Play.Run("wait 590");
        Assert.True(barracks.NetworkObject.IsSpawned);
        Play.Run("wait 12");
        Assert.True(barracks == null);
        Assert.Empty(Object.FindObjectsOfType<AlliesPeacekeeper>());
    }
}
