/*
 * Each test starts a fresh scene and spawns peacekeepers or an enemy barracks through Rpcs. It
 * drives mouse and keyboard with command scripts through Play.Run, then asserts on network values,
 * selection, agents, animator states and the text printed by "look" or by sounds. A unit is owned
 * by the host when given its hwid, and is an enemy under "enemy-hwid". Several tests turn off
 * unitCanAttack on targets so that only one side fires, which keeps the asserted healths exact.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// J2-J11, J19: camera, hover, selection, moves, formations, attacks, combat, abilities, bars.
public class UnitTests
{
    static string Mine => Player.instance.playerHwid.Value;
    static PlayerSelectionController Selection => PlayerSelectionController.instance;

    /// <summary>
    /// Takes the object with the highest network id as the new peacekeeper, so nothing else may
    /// spawn between the RPC and Play.Last.
    /// </summary>
    static AlliesPeacekeeper Spawn(bool mine, float x, float z, float health = 100)
    {
        Rpcs.SpawnUnit("Allies Peacekeeper", mine ? Mine : "enemy-hwid", new Vector3(x, 0, z), Quaternion.identity, health, 0);
        return Play.Last().GetComponent<AlliesPeacekeeper>();
    }

    /// <summary>
    /// Hovers an object by its network id, then presses and releases the left button, returning
    /// what was printed.
    /// </summary>
    static string Click(Component c) => Play.Run($"mouse #{c.GetComponent<NetworkObject>().NetworkObjectId}\ndown Mouse0\nup Mouse0");
    /// <summary>
    /// Drag-selects the screen rectangle between the two corners, holding the button through a
    /// short wait before release.
    /// </summary>
    static string Box(int x0, int y0, int x1, int y1) => Play.Run($"mouse {x0} {y0}\ndown Mouse0\nmouse {x1} {y1}\nwait 2\nup Mouse0");
    /// <summary>
    /// True when layer 0 of the animator is in the named state.
    /// </summary>
    static bool Playing(Unit u, string state) => u.animator.GetCurrentAnimatorStateInfo(0).IsName(state);
    /// <summary>
    /// Position check with a 0.01 tolerance that prints both vectors on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} isn't {expected}");

    [Fact]
    public void CameraPansZoomsAndEdgePansUntilF1()
    {
        Play.Start();
        Transform player = PlayerCamera.instance.transform;
        // Holding UpArrow for 59 waits and then RightArrow for 29 leaves the camera at (10, 40,
        // -5).
        Play.Run("down UpArrow\nwait 59\nup UpArrow\ndown RightArrow\nwait 29\nup RightArrow");
        Near(new Vector3(10, 40, -5), player.position);
        // Scrolls of ±1000 overshoot, so heights 100 and 20 are the zoom limits.
        Play.Run("scroll 1000");
        Assert.Equal(100, player.position.y);
        Play.Run("scroll -1000");
        Assert.Equal(20, player.position.y);
        // With the cursor on the right screen edge, the camera edge-pans to x = 20. After F1 it
        // stays there.
        Play.Run("mouse 1919 540\nwait 30");
        Assert.Equal(20, player.position.x, 2);
        Play.Run("down F1\nup F1\nwait 30");
        Assert.Equal(20, player.position.x, 2);
        // A second F1 with the cursor centred turns edge panning back on. At corner (0, 0), 30
        // waits move the camera from (20, 20, -5) to (10, 20, -15), 10 units left and back.
        Play.Run("mouse 960 540\ndown F1\nup F1\nmouse 0 0\nwait 30");
        Near(new Vector3(10, 20, -15), player.position);
    }

    [Fact]
    public void HoverShowsHealthBarsUntilLeftUnlessSelected()
    {
        Play.Start();
        AlliesMCV mcv = Object.FindObjectOfType<AlliesMCV>();
        Rpcs.SpawnBuilding("Allies Barracks", "enemy-hwid", new Vector3(20, 0, 12), Quaternion.identity, 100, true);
        Building barracks = Play.Last().GetComponent<Building>();
        // "#4" is the MCV's network id in a fresh scene, as the check after it shows.
        Play.Run("mouse #4\nwait 1");
        Assert.True(mcv.healthUIObject.activeSelf);
        // Moving the hover to the barracks shows only the hovered object's bar.
        Play.Run($"mouse #{barracks.NetworkObjectId}\nwait 1");
        Assert.False(mcv.healthUIObject.activeSelf);
        Assert.True(barracks.healthUIObject.activeSelf);
        // Once the MCV is selected, its bar stays after the cursor leaves, while the barracks bar
        // hides.
        Click(mcv);
        Play.Run("mouse 300 300\nwait 1");
        Assert.False(barracks.healthUIObject.activeSelf);
        Assert.True(mcv.healthUIObject.activeSelf);
    }

    [Fact]
    public void ClickDoubleClickBoxAndGroundSelect()
    {
        Play.Start();
        AlliesMCV mcv = Object.FindObjectOfType<AlliesMCV>();
        AlliesPeacekeeper a = Spawn(true, -20, -4), b = Spawn(true, -20, 2);
        Spawn(false, 20, 20);
        Play.Run("wait 2");
        // One click selects only a, and the panel names it.
        Click(a);
        Assert.Equal(new Unit[] { a }, Selection.selectedUnits);
        Assert.Contains("ui: Selected Name at (880.00, 60.00) size (220.00, 40.00) text 'Allies Peacekeeper'", Play.Run("look"));
        // A second click on a selects every own unit, the MCV included, but not the enemy. The
        // order isn't fixed, so both sides are sorted by id.
        Click(a);
        Assert.Equal(new Unit[] { a, mcv, b }.OrderBy(u => u.NetworkObjectId), Selection.selectedUnits.OrderBy(u => u.NetworkObjectId));
        // Clicking empty ground clears the selection and hides the panel.
        Play.Run("mouse 300 300\ndown Mouse0\nup Mouse0");
        Assert.Empty(Selection.selectedUnits);
        Assert.DoesNotContain("ui: Selection Panel", Play.Run("look"));
        // The box covers both spawned peacekeepers but not the MCV.
        Box(400, 300, 700, 600);
        Assert.Equal(new Unit[] { a, b }, Selection.selectedUnits);
    }

    [Fact]
    public void RightClickMovesSelectionToFormationPlacesAndStops()
    {
        Play.Start();
        Play.Run("mouse 960 800\ndown Mouse1\nup Mouse1");  // nothing selected: nothing happens
        AlliesPeacekeeper a = Spawn(true, -20, -4), b = Spawn(true, -20, 2);
        Play.Run("wait 2");
        Box(400, 300, 700, 600);
        // Both units stop at their own destinations, 2.5 from the clicked point (0, 0, 23.58) and
        // 5 apart, one on each side of it.
        Play.Run("mouse 960 800\ndown Mouse1\nup Mouse1\nwait 400");
        Vector3 target = new Vector3(0, 0, 23.58f);
        foreach (Unit u in new[] { a, b })
        {
            Assert.True(u.agent.isStopped);
            Near(u.destination, u.transform.position);
            Assert.Equal(2.5f, Vector3.Distance(u.transform.position, target), 1);
        }
        Assert.Equal(5, Vector3.Distance(a.transform.position, b.transform.position), 1);

        // Panned past the ground's edge, a right click off the terrain gives no order
        Play.Run("scroll 1000\nmouse 1919 540\ndown RightArrow\nwait 1500\nup RightArrow\ndown Mouse1\nup Mouse1\nwait 2");
        // The destinations' midpoint is still the old target, so the off-terrain click changed
        // nothing.
        Near(new Vector3(0, 0, 23.58f), (a.destination + b.destination) / 2);
    }

    [Fact]
    public void FormationGhostsSpaceTurnAndSendUnitsAndButtonsChangeShape()
    {
        Play.Start();
        FormationsController formations = Object.FindObjectOfType<FormationsController>();
        AlliesPeacekeeper[] units = { Spawn(true, -20, -4), Spawn(true, -20, 2), Spawn(true, -24, -1) };
        Play.Run("wait 2");
        Box(300, 300, 700, 600);
        // Holding both buttons shows one ghost per selected unit in the player's colour, plus the
        // formation panel.
        string look = Play.Run("mouse 960 800\ndown Mouse0\ndown Mouse1\nlook");
        Assert.Equal(3, look.Split('\n').Count(l => l.StartsWith("ghost: Allies Peacekeeper Ghost(Clone)") && l.EndsWith($"color {Player.instance.playerColor.Value}")));
        Assert.Contains("ui: Formation Information", look);
        Renderer[] ghosts() => Object.FindObjectsOfType<Renderer>().Where(r => r.name.Contains("Ghost")).ToArray();
        // The span is the distance between the first and third ghosts, used to detect a spacing
        // change.
        float Span() => Vector3.Distance(ghosts()[0].transform.position, ghosts()[2].transform.position);
        float span = Span();
        // After G then V, spacing is 5 with three columns, and the span changes.
        Play.Run("down G\nup G\ndown V\nup V");
        Assert.Equal((5, 3), (formations.unitSpacing, formations.rectangleColumnCount));
        Assert.NotEqual(span, Span(), 1);
        // Here F raises the spacing to 6.
        Play.Run("down F\nup F");
        Assert.Equal(6, formations.unitSpacing);
        // Moving the cursor right while the buttons are held turns the ghosts to face 90 degrees.
        Play.Run("mouse 1400 800\nwait 2");
        Assert.Equal(90, ghosts()[0].transform.rotation.eulerAngles.y, 1);
        Vector3[] places = ghosts().Select(g => g.transform.position).ToArray();
        // Releasing removes the ghosts, keeps the selection and sends unit i to ghost i's place.
        Play.Run("up Mouse0\nup Mouse1");
        Assert.Empty(ghosts());
        Assert.Equal(units, Selection.selectedUnits);
        for (int i = 0; i < 3; i++) Near(places[i], units[i].destination);
        // Picks the button named Line, reselects, and orders a move.
        Play.Run("mouse Line\ndown Mouse0\nup Mouse0");
        Box(300, 300, 700, 600);
        Play.Run("mouse 960 540\ndown Mouse1\nup Mouse1");
        // Collinear destinations give a zero cross product of the two offsets from unit 0.
        Vector3 ab = units[1].destination - units[0].destination, ac = units[2].destination - units[0].destination;
        Assert.Equal(0, Vector3.Cross(ab, ac).magnitude, 2);
    }

    [Fact]
    public void AttackMoveFightsOnTheWayThenGoesOn()
    {
        Play.Start();
        // The enemy starts with 10 health, so it dies during the attack-move ordered with A and a
        // right click.
        AlliesPeacekeeper unit = Spawn(true, -3, -5), enemy = Spawn(false, 4, 10, 10);
        Play.Run("wait 2");
        Click(unit);
        string output = Play.Run("down A\nup A\nmouse 960 700\ndown Mouse1\nup Mouse1\nwait 360");
        Assert.Contains("sound: Rifle Fire", output);
        Assert.True(enemy.unitIsDead.Value);
        // The unit ends at its destination and is no longer attacking, so it went on with the move
        // after the fight.
        Near(unit.destination, unit.transform.position);
        Assert.False(unit.isAttacking);
    }

    [Fact]
    public void AttackOrderOnBuildingFiresUntilItDies()
    {
        Play.Start();
        AlliesPeacekeeper unit = Spawn(true, 10, 5);
        Rpcs.SpawnBuilding("Allies Barracks", "enemy-hwid", new Vector3(20, 0, 12), Quaternion.identity, 12, true);
        Building barracks = Play.Last().GetComponent<Building>();
        Play.Run("wait 2");
        Click(unit);
        // Hovering an enemy building with a unit selected shows the attack tooltip.
        Assert.Contains("ui: Attack Tooltip", Play.Run($"mouse #{barracks.NetworkObjectId}\nwait 2\nlook"));
        Play.Run("down Mouse1\nup Mouse1\nwait 200");
        Assert.True(barracks.buildingIsDead.Value);
        // Health ends at -3, so the last hit is not clamped at zero.
        Assert.Equal(-3, barracks.health.Value);
        Assert.False(unit.isAttacking);
        // Ordered again on the dead one: the attack ends at once and leaves no handle behind
        Play.Run("down Mouse1\nup Mouse1");
        Assert.Null(unit.attackTick);
    }

    [Fact]
    public void ShotsHurtByDistancePierceBehindAndKill()
    {
        Play.Start();
        // The shooter has 9 health. The target is 6 ahead, behind is 9 ahead on the same line, and
        // own is 2 back on the shooter's side.
        AlliesPeacekeeper shooter = Spawn(true, -20, -4, 9), target = Spawn(false, -20, 2), behind = Spawn(false, -20, 5), own = Spawn(true, -20, -6);
        foreach (Unit u in new[] { target, behind, own }) u.unitCanAttack = false;
        Play.Run("wait 10");
        // 55 divided by 6 m is about 9.17 off the target, matching the 1 m and 5 m checks further
        // down. The unit behind is pierced for 0.5, own is untouched, and there is one blood
        // effect per hit.
        Assert.Equal(100 - 55 / 6f, target.health.Value, 2);
        Assert.Equal(99.5f, behind.health.Value, 2);
        Assert.Equal(100, own.health.Value);
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "Blood Effect(Clone)"));
        // The shooter is selected and the cursor moved off it, so the selection and bar changes on
        // death can be checked.
        Click(shooter);
        Play.Run("mouse 300 300");
        // Letting the target fire back kills the 9-health shooter: it plays Death, leaves the
        // selection and hides its bar.
        target.unitCanAttack = true;
        Play.Run("wait 30");
        Assert.True(shooter.unitIsDead.Value);
        Assert.True(Playing(shooter, "Death"));
        Assert.Empty(Selection.selectedUnits);
        Assert.False(shooter.healthUIObject.activeSelf);
        // After 600 more waits the object is destroyed, which Unity's == null reports.
        Play.Run("wait 600");
        Assert.True(shooter == null);

        // Friendly fire at 1 m: the shot leaves above the shooter's body and hurts only the other
        AlliesPeacekeeper close = Spawn(true, 5, -10), other = Spawn(true, 5, -9);
        // The other unit can't shoot back, so F2 on close alone gives 55 damage at 1 m, taking it
        // from 100 to 45.
        other.unitCanAttack = false;
        Click(close);
        Play.Run("down F2\nup F2\nwait 10");
        Assert.Equal((100f, 45f), (close.health.Value, other.health.Value));
    }

    [Fact]
    public void F2TogglesFriendlyFireForTheSelection()
    {
        Play.Start();
        AlliesPeacekeeper a = Spawn(true, -20, -4), b = Spawn(true, -20, 2);
        Play.Run("wait 2");
        Box(400, 300, 700, 600);
        // With friendly fire off, two own units 6 apart don't shoot each other.
        Play.Run("wait 30");
        Assert.Equal((100f, 100f), (a.health.Value, b.health.Value));
        // F2 turns friendly fire on for both selected units, and they hurt each other within 15
        // waits. A second F2 turns it off.
        Play.Run("down F2\nup F2\nwait 15");
        Assert.True(a.allowFriendlyFire && b.allowFriendlyFire);
        Assert.True(a.health.Value < 100 && b.health.Value < 100);
        Play.Run("down F2\nup F2");
        Assert.False(a.allowFriendlyFire || b.allowFriendlyFire);

        // With friendly fire on, an enemy in range is fought too
        AlliesPeacekeeper c = Spawn(true, 20, -4), enemy = Spawn(false, 24, -4);
        enemy.unitCanAttack = false;
        // Clicking empty ground first drops a and b, so F2 reaches only c. The enemy 4 away can't
        // fire back.
        Play.Run("mouse 300 900\ndown Mouse0\nup Mouse0");
        Click(c);
        Play.Run("down F2\nup F2\nwait 15");
        Assert.True(enemy.health.Value < 100);
    }

    [Fact]
    public void PeacekeeperFSwitchesShieldAndWeaponModes()
    {
        Play.Start();
        AlliesPeacekeeper unit = Spawn(true, -20, -4);
        Play.Run("wait 2");
        Click(unit);
        // F enters shield mode: the button shows 'Weapon Mode', speed drops to 3, damage reduction
        // turns on, attacking stops and the shield replaces the weapon.
        string look = Play.Run("down F\nup F\nlook");
        Assert.Contains("sprite 'Weapon Mode'", look);
        Assert.Equal((3f, true, false), (unit.agent.speed, unit.takeDamageReduction, unit.unitCanAttack));
        Assert.True(unit.transform.Find("Shield").gameObject.activeSelf && !unit.transform.Find("Weapon").gameObject.activeSelf);
        Assert.True(Playing(unit, "Shield Switch"));
        // The switch animation gives way to Shield Idle after 70 waits.
        Play.Run("wait 70");
        Assert.True(Playing(unit, "Shield Idle"));
        // An enemy 5 away fires, and the shielded unit doesn't answer.
        Spawn(false, -15, -4);
        Play.Run("wait 30");
        Assert.False(unit.isAttacking);
        Assert.Equal(100 - 11f / 4, unit.health.Value, 2);  // one shot from 5 away, reduced
        // Moving in shield mode plays Shield Walk.
        Play.Run("mouse 400 800\ndown Mouse1\nup Mouse1\nwait 2");
        Assert.True(Playing(unit, "Shield Walk"));
        // F again restores speed 6, no reduction, attacking and the weapon.
        look = Play.Run("down F\nup F\nlook");
        Assert.Contains("sprite 'Shield Mode'", look);
        Assert.Equal((6f, false, true), (unit.agent.speed, unit.takeDamageReduction, unit.unitCanAttack));
        Assert.True(unit.transform.Find("Weapon").gameObject.activeSelf);
    }

    [Fact]
    public void HealthBarsFillColourAndFaceTheCamera()
    {
        Play.Start();
        AlliesPeacekeeper half = Spawn(true, -20, -4, 50), low = Spawn(true, -20, 2, 20);
        Play.Run("wait 2");
        // The bar fill is health over 100. At 50 it shows Unity's Color.yellow, at 20 red, and the
        // full MCV green.
        Assert.Contains("bar 0.50 RGBA(1.000, 0.922, 0.016, 1.000)", Play.Run($"mouse #{half.NetworkObjectId}\nwait 2\nlook"));
        Assert.Contains("bar 0.20 RGBA(1.000, 0.000, 0.000, 1.000)", Play.Run($"mouse #{low.NetworkObjectId}\nwait 2\nlook"));
        Assert.Contains("bar 1.00 RGBA(0.000, 1.000, 0.000, 1.000)", Play.Run("mouse #4\nwait 2\nlook"));
        // The bar's forward matches the camera's forward, so it faces the camera.
        Near(PlayerCamera.instance.playerCamera.transform.forward, low.healthUIObject.transform.forward);
    }
}
