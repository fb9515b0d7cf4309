/*
 * Turns the selected units into formation slots and orders each unit to its slot. Calling
 * MoveInFormation directly computes slots around the hit point and moves the units at once.
 * GhostFormation instead places one coloured ghost per selected unit under a pivot object that
 * turns toward the cursor each frame. While the left mouse button is held, F and G change spacing,
 * V and B change rectangle columns, and each flags the layout for rebuilding. On release, the
 * units go to their ghosts' positions and the ghosts are cleared. Ghosts and selected units are
 * matched by list index, so both lists must keep the same order and length.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FormationsController : MonoBehaviour {
    /// <summary>
    /// Kept between 5 and 10 by the F and G keys.
    /// </summary>
    public int unitSpacing = 5;
    /// <summary>
    /// Kept between 1 and 5 by the V and B keys.
    /// </summary>
    public int rectangleColumnCount = 2;
    [SerializeField] private bool pivotInMiddle = true;
    [SerializeField] private PlayerSelectionController controller;
    [SerializeField] private bool noiseEnabled;
    [SerializeField, ReadOnly] private IFormation formation;
    [SerializeField] private GameObject ghostPrefab;
    /// <summary>
    /// Key of the last chosen formation; empty means rectangle.
    /// </summary>
    private string formationS = "";

    private List<GameObject> ghostUnits = new();
    private List<Vector3> positions = new();

    public bool ghostsDone;
    private GameObject parent;
    private bool redoFormation;
    private Vector3 originalPosition;

    public bool inFormationMode;

    private void Update() {
        if (ghostsDone) {
            if (parent != null) {
                var pos = PlayerCamera.instance.terrainHitPoint;
                parent.transform.LookAt(new Vector3(pos.x, pos.y, pos.z));
            }

            if (ghostsDone) {
                // Releasing the mouse commits the ghost layout, so the adjustment keys below only
                // register while the button is held.
                if (!Input.GetKey(KeyCode.Mouse0)) {
                    MoveInFormation(Vector3.zero, false);
                }
                else if (Input.GetKeyDown(KeyCode.F)) {
                    unitSpacing++;
                    if (unitSpacing > 10) {
                        unitSpacing = 10;
                    }

                    redoFormation = true;
                }
                else if (Input.GetKeyDown(KeyCode.G)) {
                    unitSpacing--;
                    // Decrementing from 5 gives 4, which is pushed back to 5, so spacing never
                    // drops below 5.
                    if (unitSpacing <= 4) {
                        unitSpacing = 5;
                    }

                    redoFormation = true;
                }
                else if (Input.GetKeyDown(KeyCode.V)) {
                    rectangleColumnCount++;
                    if (rectangleColumnCount > 5) {
                        rectangleColumnCount = 5;
                    }

                    redoFormation = true;
                }
                else if (Input.GetKeyDown(KeyCode.B)) {
                    rectangleColumnCount--;
                    if (rectangleColumnCount <= 0) {
                        rectangleColumnCount = 1;
                    }

                    redoFormation = true;
                }
            }
        }
    }


    public void MoveInFormation(Vector3 hitPoint, bool attackMove) {
        // With ghosts present, unit i goes to where ghost i sits now, including any rotation from
        // the pivot.
        if (ghostUnits.Count > 0 || ghostsDone) {
            for (var i = 0; i < controller.selectedUnits.Count; i++) {
                var ghostUnit = ghostUnits[i];
                controller.selectedUnits[i].MoveUnitServerRpc(ghostUnit.transform.position, attackMove, true);
            }

            ClearGhosts();
        }
        else {
            // Without ghosts, slots are computed fresh around hitPoint.
            var positions = GetPositions(hitPoint);

            for (var i = 0; i < controller.selectedUnits.Count; i++)
                controller.selectedUnits[i].MoveUnitServerRpc(positions[i], attackMove, true);
        }
    }

    public void GhostFormation(Vector3 hitPoint) {
        if (ghostsDone && redoFormation) {
            // The pivot is recreated unrotated at the first hit point, and Update turns it toward
            // the cursor again.
            Destroy(parent);
            parent = new GameObject("Ghost Formation");
            parent.transform.position = originalPosition;
            var positions = GetPositions(originalPosition);
            for (var i = 0; i < ghostUnits.Count; i++) {
                var g = ghostUnits[i];
                var pos = positions[i];
                // Ghosts are unparented first because Destroy runs at the end of the frame and
                // would take any children still under the old pivot.
                g.transform.SetParent(null);
                g.transform.position = pos;
                g.transform.SetParent(parent.transform);
            }

            redoFormation = false;
        }
        else if (!ghostsDone) {
            var positions = GetPositions(hitPoint);
            parent = new GameObject("Ghost Formation");
            parent.transform.position = PlayerCamera.instance.terrainHitPoint;
            originalPosition = PlayerCamera.instance.terrainHitPoint;
            // One ghost per slot, using the ghost prefab of the unit at the same index.
            for (var i = 0; i < positions.Count; i++) {
                var pos = positions[i];
                var ghost = Instantiate(controller.selectedUnits[i].ghostPrefab);
                Utilities.SetColorLocal(ghost, Player.instance.playerColor.Value);
                ghost.transform.position = pos;
                ghost.transform.SetParent(parent.transform);
                ghostUnits.Add(ghost);
            }

            UI_PlayerHUD.instance.formationInformation.SetActive(true);
            ghostsDone = true;
        }

        inFormationMode = true;
    }

    private List<Vector3> GetPositions(Vector3 hitPoint) {
        // The formation is rebuilt on every call so the current spacing and column count take
        // effect.
        if (formationS == "") this.RectangleFormation();
        else if (formationS == "Li") this.LineFormation();
        else if (formationS == "Ci") this.CircleFormation();
        else if (formationS == "Tr") this.TriangleFormation();
        else if (formationS == "Co") this.ConeFormation();
        else if (formationS == "Re") this.RectangleFormation();
        var currentPositions = new List<Vector3>();
        var finalPositions = new List<Vector3>();

        foreach (var unit in controller.selectedUnits)
            currentPositions.Add(unit.transform.position);

        var unitFormationPositions =
            FormationPositioner.GetPositions(currentPositions, formation, hitPoint, 4f);

        // Slot i is read for selected unit i; with noise on, each slot is shifted by
        // FormationHelper.GetNoise(0.2f).
        for (var i = 0; i < controller.selectedUnits.Count; i++) {
            var pos = unitFormationPositions.UnitPositions[i];
            if (noiseEnabled)
                pos += FormationHelper.GetNoise(0.2f);

            finalPositions.Add(pos);
        }

        return finalPositions;
    }

    public void ClearGhosts() {
        foreach (var ghostUnit in ghostUnits)
            Destroy(ghostUnit.gameObject);
        if (parent != null) {
            Destroy(parent);
            parent = null;
        }

        ghostUnits.Clear();
        // Resetting these flags lets the next GhostFormation call build a fresh set of ghosts.
        ghostsDone = false;
        UI_PlayerHUD.instance.formationInformation.SetActive(false);
        inFormationMode = false;
    }

    public void LineFormation() {
        // Each setter rebuilds the formation from the current spacing and records its key for
        // GetPositions.
        formation = new LineFormation(unitSpacing);
        formationS = "Li";
    }

    public void CircleFormation() {
        formation = new CircleFormation(unitSpacing, 360f);
        formationS = "Ci";
    }

    public void TriangleFormation() {
        formation = new TriangleFormation(unitSpacing, true, false);
        formationS = "Tr";
    }

    public void ConeFormation() {
        formation = new ConeFormation(unitSpacing, pivotInMiddle);
        formationS = "Co";
    }

    public void RectangleFormation() {
        formation = new RectangleFormation(rectangleColumnCount, unitSpacing, true, pivotInMiddle);
        formationS = "Re";
    }
}
