/*
 * Turns the local player's keyboard and mouse into selection, camera and order calls each frame.
 * Update handles the escape menu first, then a both-buttons formation drag. Next comes a raycast
 * hover pass that highlights the building or unit under the cursor and handles click selection.
 * That pass sets allowClick and unitAttack, which later steps read to decide whether a left drag
 * draws a box and whether a right click moves or attacks. Camera input goes to PlayerCamera, and
 * selection and orders go to PlayerSelectionController.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Unity.Netcode;

public class PlayerInputController : NetworkBehaviour {
    [Header("References")]
    [SerializeField]
    PlayerSelectionController selectionController;
    [SerializeField]
    FormationsController formationsController;
    [SerializeField]
    UI_ProductionTab productionTab;
    [SerializeField]
    PlayerCamera playerCamera;
    [SerializeField]
    GameObject escapeMenu;
    [Header("Settings")]
    [SerializeField]
    LayerMask unitMask;
    bool overUI;
    /// <summary>
    /// Set by the A key and cleared by PlayerSelectionController's UnitMove or UnitAttack on the
    /// next right click.
    /// </summary>
    public bool attackMove = false;
    /// <summary>
    /// True while hovering a living building that the selected units may attack; it makes a right
    /// click attack rather than move.
    /// </summary>
    public bool unitAttack = false;
    bool selectionDragging;

    bool formationMode;

    public GameObject gameObjectHover;
    public Building buildingHover;
    public Unit unitHover;
    /// <summary>
    /// Last unit picked by a single click. Clicking it again, at any later time, selects every unit
    /// found on the objects Utilities.FindObjects returns for the camera.
    /// </summary>
    public Unit recentUnitSelect;
    /// <summary>
    /// False after a click picked a building or unit, so that press does not start a selection box.
    /// Only hovering an object that is neither resets it.
    /// </summary>
    bool allowClick = true;

    void Update() {
        if (IsLocalPlayer) {
            // Waits until PlayerCamera has an instance, since every raycast below uses its camera.
            if(PlayerCamera.instance == null) { return; }
            overUI = EventSystem.current.IsPointerOverGameObject();

            if (Input.GetKeyDown(KeyCode.Escape)) {
                if(escapeMenu.activeSelf) {
                    escapeMenu.SetActive(false);
                } else {
                    escapeMenu.SetActive(true);
                }
            }

            // Escape is handled first so it can close the menu; while the menu is open, all other
            // input is ignored.
            if(escapeMenu.activeSelf) { return; }

            // Both buttons with more than one unit selected preview a formation each frame, and
            // formationMode keeps the selection box off meanwhile.
            if (Input.GetKey(KeyCode.Mouse0) && Input.GetKey(KeyCode.Mouse1) && selectionController.selectedUnits.Count > 1) {
                selectionController.FormationMove();
                formationMode = true;
            } else {
                formationMode = false;
            }

            /* Mouse hovering stuff */
            RaycastHit mouseRay;
            // No layer mask here, so any collider counts; when nothing is hit, the hover fields
            // keep last frame's values.
            if (Physics.Raycast(PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition), out mouseRay)) {
                GameObject hitObject = mouseRay.collider.gameObject;

                if(buildingHover == null) { UI_PlayerHUD.instance.attackTooltip.SetActive(false); unitAttack = false; }
                // When the cursor moves to another object, the old building loses its highlight
                // unless it is the selected building.
                if (hitObject != gameObjectHover && buildingHover != null) {
                    UI_PlayerHUD.instance.attackTooltip.SetActive(false);
                    unitAttack = false;

                    if(selectionController.selectedBuilding != buildingHover){
                        buildingHover.OffHover();
                    }

                    buildingHover = null;
                }

                if (hitObject != gameObjectHover && unitHover != null) {
                    if(!selectionController.selectedUnits.Contains(unitHover)) { unitHover.OffHover(); }
                    unitHover = null;
                }

                gameObjectHover = hitObject;
                // A building must be on the hit collider itself, while a unit is also found
                // through a parent, so a unit's child colliders count.
                buildingHover = gameObjectHover.GetComponent<Building>();
                unitHover = gameObjectHover.GetComponentInParent<Unit>();

                if (buildingHover)
                {
                    buildingHover.OnHover();

                    if (selectionController.selectedUnits.Count > 0 && !PlayerBuildingController.instance.buildMode)
                    {
                        // In a local game any living building, including the player's own, can be
                        // attacked. Online, only buildings whose assignedHwid differs from the
                        // player's can be attacked.
                        if (GameStart.instance.localGame) {
                            if(buildingHover.health.Value > 0){
                                UI_PlayerHUD.instance.attackTooltip.SetActive(true);
                                unitAttack = true;
                            }
                        } else {
                            if(buildingHover.health.Value > 0){
                                if((string)buildingHover.assignedHwid.Value != (string)Player.instance.playerHwid.Value){
                                    UI_PlayerHUD.instance.attackTooltip.SetActive(true);
                                    unitAttack = true;
                                } else {
                                    UI_PlayerHUD.instance.attackTooltip.SetActive(false);
                                    unitAttack = false;
                                }
                            }
                        }
                    }

                    // A click on a building replaces the whole selection: all units and the
                    // previous building are deselected first.
                    if (Input.GetKeyDown(KeyCode.Mouse0) && !selectionDragging) {
                        // A copy, since DeselectUnit removes from the list
                        foreach (Unit unit in selectionController.selectedUnits.ToArray()) {
                            unit.DeselectUnit(selectionController);
                        }

                        if (selectionController.selectedBuilding != null) { 
                            selectionController.selectedBuilding.DeselectBuilding();
                        }

                        buildingHover.SelectBuilding();

                        allowClick = false;
                    }
                } else if (unitHover) {
                    unitHover.OnHover();

                    if (Input.GetKeyDown(KeyCode.Mouse0) && recentUnitSelect == unitHover && !selectionDragging)
                    {
                        foreach(GameObject thing in Utilities.FindObjects(PlayerCamera.instance.playerCamera)) {
                            Unit otherUnit = thing.GetComponentInParent<Unit>();
                            if(otherUnit && !selectionController.selectedUnits.Contains(otherUnit)) { otherUnit.SelectUnit(selectionController); }
                        }
                        recentUnitSelect = null;
                        allowClick = false;
                    } else if(Input.GetKeyDown(KeyCode.Mouse0) && !selectionDragging) {
                        // A single click deselects only the previously clicked unit, not the rest
                        // of the selection, before adding this one.
                        if(recentUnitSelect != null) { recentUnitSelect.DeselectUnit(selectionController); }
                        if(!selectionController.selectedUnits.Contains(unitHover)) { unitHover.SelectUnit(selectionController); }
                        recentUnitSelect = unitHover;
                        allowClick = false;
                    }
                } else if (!selectionDragging) { allowClick = true; }
            }

            if (Input.GetKeyDown(KeyCode.F1)) {
                PlayerCamera.instance.ToggleMouseMovement();
            } 
            else if (Input.GetKeyDown(KeyCode.F2)) { 
                foreach (Unit unit in selectionController.selectedUnits) {
                    unit.ToggleFriendFire();
                }
            }

            // Camera move controls 
            if (Input.GetKey(KeyCode.UpArrow)) {
                PlayerCamera.instance.MoveCamera(new Vector2(0f, 1f), Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.DownArrow)) {
                PlayerCamera.instance.MoveCamera(new Vector2(0f, -1f), Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.LeftArrow)) {
                PlayerCamera.instance.MoveCamera(new Vector2(-1f, 0f), Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.RightArrow)) {
                PlayerCamera.instance.MoveCamera(new Vector2(1f, 0f), Time.deltaTime);   
            }
            float cameraScrollWheel = Input.GetAxis("Mouse ScrollWheel");
            // Runs every frame, so a zero scroll still clamps the height.
            PlayerCamera.instance.CameraHeight(cameraScrollWheel, Time.deltaTime);

            if (!formationMode && allowClick) {
                if (Input.GetKey(KeyCode.Mouse0)) {
                    selectionController.SelectionBox(overUI);
                    selectionDragging = true;
                }
                // The first frame without the left button ends a drag and selects the units inside
                // the box.
                if (!Input.GetKey(KeyCode.Mouse0) && selectionDragging) {
                    selectionController.SelectionBoxUp();
                    selectionDragging = false;
                }
            }

            // Clicks over UI go to the production tab, 0 for left and 1 for right, unless
            // formationsController.ghostsDone is set.
            if (Input.GetKeyDown(KeyCode.Mouse0) && !formationsController.ghostsDone && overUI) { productionTab.MouseClick(0); }
            if (Input.GetKeyDown(KeyCode.Mouse1) && !formationsController.ghostsDone && overUI) { productionTab.MouseClick(1); }

            /* Keybindings */
            // Move units
            if (Input.GetKeyDown(KeyCode.Mouse1)) { 
                // unitAttack from the hover pass decides between attacking buildingHover and
                // moving to the clicked terrain point.
                if(!unitAttack){
                    selectionController.UnitMove();
                } else {
                    selectionController.UnitAttack(buildingHover);
                }
            }
            // Use Ability
            if (Input.GetKeyDown(KeyCode.F)) {
                // F uses the ability of every selected unit and of the selected building.
                foreach(Unit unit in selectionController.selectedUnits) {
                    unit.UseAbility();
                }

                if(selectionController.selectedBuilding != null) { selectionController.selectedBuilding.UseAbility(); }
            }
            // Attack Move
            if (Input.GetKeyDown(KeyCode.A) && selectionController.selectedUnits.Count > 0) {
                // Selected unit(s) attack move
                attackMove = true;
            }
        }
    }
}
