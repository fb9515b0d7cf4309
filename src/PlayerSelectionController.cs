/*
 * Holds the local player's unit and building lists and turns box drags and clicks into selection
 * and orders. PlayerInputController calls SelectionBox every frame the left button is held. It
 * sizes a screen rectangle from the drag start to the cursor and shows the health bars of units
 * inside. SelectionBoxUp then replaces the selection with the living units inside those same
 * bounds and resets for the next drag. UnitMove, UnitAttack and FormationMove raycast the cursor
 * onto terrain and hand orders to FormationsController or to each unit.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Unity.Netcode;
using UnityEngine.UI;

public class PlayerSelectionController : NetworkBehaviour{
    public static PlayerSelectionController instance;

    [Header("References")]
    [SerializeField]
    FormationsController formations;
    [SerializeField]
    RectTransform selectionBox;
    [SerializeField]
    PlayerInputController inputController;

    [Header("Unit Data")]
    public List<Unit> avaliableUnits = new List<Unit>();
    public List<Unit> selectedUnits = new List<Unit>();

    [Header("Building Data")]
    public List<Building> avaliableBuildings = new List<Building>();
    public List<Building> selectedBuildings = new List<Building>();
    public List<Building> productionBuildings = new List<Building>();

    /// <summary>
    /// The single building picked by a click, kept apart from selectedBuildings.
    /// </summary>
    public Building selectedBuilding;
    public List<Building> infantryBuildings = new List<Building>();
    public List<Building> vehicleBuildings = new List<Building>();
    public List<Building> airBuildings = new List<Building>();
    public List<Building> navalBuildings = new List<Building>();

    [Header("Other Data")]
    [SerializeField]
    LayerMask terrainMask;

    /// <summary>
    /// True between drags; the first SelectionBox call of a drag clears the box and takes the
    /// cursor as the start point.
    /// </summary>
    bool resetSelection = true;

    Vector2 mouseStartPosition;
    Vector3 hitPoint;

    Bounds bounds;
    float width;
    float height;

    IEnumerator Start()
    {
        bool loop = true;
        float current = 0;
        int maxTime = 15;
        while (loop)
        {
            if(IsLocalPlayer){
                instance = this;
                loop = false;
            }
            yield return new WaitForSeconds(0.1f);
            current += 0.1f;
            if(current >= maxTime) { loop = false; }
        }
    }

    public void SelectionBox(bool overUI) {
        // Over UI or in build mode the box is not shown. Unless the cursor is over the box itself,
        // the start point follows the cursor, keeping the box empty.
        if(!overUI && !PlayerBuildingController.instance.buildMode) {
            selectionBox.gameObject.SetActive(true);
        } else if(!Utilities.RaycastMouse().Contains(selectionBox.gameObject)){
            mouseStartPosition = Input.mousePosition;
        }

        // Reset by clearing out all this data.
        if (resetSelection){ 
            bounds = new Bounds(); 
            mouseStartPosition = Input.mousePosition;
            selectionBox.sizeDelta = Vector2.zero;
            selectionBox.gameObject.SetActive(false);
            resetSelection = false;
        } 

        // Width and height may be negative. The center is the midpoint and the size is absolute.
        width = Input.mousePosition.x - mouseStartPosition.x;
        height = Input.mousePosition.y - mouseStartPosition.y;
        selectionBox.anchoredPosition = mouseStartPosition + new Vector2(width / 2, height / 2);
        selectionBox.sizeDelta = new Vector2(Mathf.Abs(width), Mathf.Abs(height));
        bounds = new Bounds(selectionBox.anchoredPosition, selectionBox.sizeDelta);

        foreach (Unit unit in avaliableUnits)
        {
            if(!unit.unitIsDead.Value) {
                if (UnitIsInSelectionBox(PlayerCamera.instance.playerCamera.WorldToScreenPoint(unit.transform.position), bounds))
                {
                    if(unit.healthUIObject != null) { unit.healthUIObject.SetActive(true); }
                }   
                else {
                    if(unit.healthUIObject != null) { unit.healthUIObject.SetActive(false); }
                }
            }
        }
    }

    public void SelectionBoxUp() {
        // Deselecting first makes a box replace the selection. A zero-size box selects nothing,
        // since UnitIsInSelectionBox uses strict comparisons.
        DeselectEverything();

        foreach (Unit unit in avaliableUnits)
        {
            if(!unit.unitIsDead.Value) {
                if (UnitIsInSelectionBox(PlayerCamera.instance.playerCamera.WorldToScreenPoint(unit.transform.position), bounds) && !selectedUnits.Contains(unit))
                {
                    unit.SelectUnit(instance);
                }
            }
        }

        bounds = new Bounds(); 
        mouseStartPosition = Input.mousePosition;
        selectionBox.sizeDelta = Vector2.zero;
        selectionBox.gameObject.SetActive(false);
        // Setting resetSelection makes the next drag start fresh.
        resetSelection = true;
    }

    public void UnitMove() {
        // In formation mode no order is given, but attackMove is still cleared.
        if (!formations.inFormationMode){
            RaycastHit hit;
            // A click off the terrain gives no order
            if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
            {
                hitPoint = hit.point;
                formations.MoveInFormation(hit.point, inputController.attackMove);
            }
        }
        inputController.attackMove = false;
    }

    public void UnitAttack(Building building){
        if (!formations.inFormationMode && building != null){
            RaycastHit hit;
            if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
            {
                hitPoint = hit.point;
            }

            // Every selected unit gets the attack by the building's NetworkObjectId; the terrain
            // hit only updates hitPoint.
            foreach (Unit unit in selectedUnits)
            {
                unit.AttackServerRpc(building.NetworkObjectId);
            }
        }
        inputController.attackMove = false;
    }

    /// <summary>
    /// Called each frame both buttons are held; it previews the formation at the terrain point.
    /// </summary>
    public void FormationMove() {
        RaycastHit hit;
        if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
        {
            hitPoint = hit.point;
            formations.GhostFormation(hit.point);
        }
    }

    public void DeselectEverything() {
        if (!formations.inFormationMode){
            // The selections are copied first because the deselect calls can change selectedUnits
            // and selectedBuildings during the loops.
            List<Unit> deselectList = new List<Unit>();
            foreach (Unit selectedUnit in selectedUnits)
            {
                deselectList.Add(selectedUnit);
            }
            foreach (Unit selectedUnit in deselectList)
            {
                selectedUnit.DeselectUnit(instance);
            }

            List<Building> deselectListBuilding = new List<Building>();
            foreach (Building selectedBuilding in selectedBuildings)
            {
                deselectListBuilding.Add(selectedBuilding);
            }
            foreach (Building selectedBuilding in deselectListBuilding)
            {
                selectedBuilding.DeselectBuilding();
            }

            // The clicked building is cleared separately, along with the attack tooltip and
            // unitAttack.
            if(selectedBuilding != null) {
                selectedBuilding.DeselectBuilding();
                selectedBuilding = null;
            }

            inputController.unitAttack = false;
            UI_PlayerHUD.instance.attackTooltip.SetActive(false);
        }
    }

    bool UnitIsInSelectionBox(Vector2 position, Bounds bounds)
    {
        // Points on the box edge count as outside.
        return position.x > bounds.min.x && position.x < bounds.max.x && position.y > bounds.min.y && position.y < bounds.max.y;
    }
}
