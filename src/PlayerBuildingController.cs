/*
 * Runs the local player's placement mode for buildings and unit abilities. InitGhost or
 * InitGhostFromUnit loads a prefab from Resources as a tinted ghost and sets buildMode. Update
 * then moves the ghost to PlayerCamera's terrain point and turns it while the left button is held.
 * On release it either calls the stored unit's DoAbility or spawns the prefab through
 * Rpcs.SpawnOther. Placing and right-click cancelling both end in CancelPlacement, which destroys
 * the ghost and clears the state for the next one.
 */
using System.Collections;
using System.Collections.Generic;

using Unity.Netcode;

using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerBuildingController : NetworkBehaviour{

    public static PlayerBuildingController instance;

    /// <summary>
    /// True from a successful init call until CancelPlacement. Both init methods do nothing while
    /// it is set, so only one ghost exists at a time.
    /// </summary>
    public bool buildMode;
    /// <summary>
    /// While set, the ghost stops following the cursor, so dragging turns it in place instead of
    /// moving it.
    /// </summary>
    bool rotate;

    public GameObject buildingGhost;

    /// <summary>
    /// Non-null only for InitGhostFromUnit ghosts; it makes placement call DoAbility instead of
    /// spawning the prefab.
    /// </summary>
    Unit unit = null;

    public bool canPlace = true;

    Vector3 placedPosition;
    Quaternion placedRotation;

    string prefabName;

    // Keymapped
    // Rotate Ghost: Left mouse held
    // Place Building: Left mouse released
    // Cancel Building: Right mouse

    IEnumerator Start()
    {
        bool loop = true;
        float current = 0;
        int maxTime = 15;
        // Polls every 0.1 seconds until this is the local player's object, giving up after about
        // 15 seconds.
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

    void Update() {
        if (IsLocalPlayer) {
            if (buildingGhost != null) {
                // Over UI, all placement input is skipped, so menu clicks neither place nor
                // cancel.
                if (!EventSystem.current.IsPointerOverGameObject()) {
                    // Shows each available building's radius every frame a ghost exists;
                    // CancelPlacement hides them again.
                    foreach (Building building in PlayerSelectionController.instance.avaliableBuildings)
                    {
                        if (building != null)
                        {
                            BuildRadius buildRadiusScript = building.GetComponent<BuildRadius>();
                            if (buildRadiusScript)
                            {
                                buildRadiusScript.displayCircle = true;
                            }
                        }
                    }

                    if (!rotate)
                    {
                        // terrainHitPoint keeps the last terrain point when the cursor leaves it,
                        // so the ghost stays at the edge then.
                        buildingGhost.transform.position = PlayerCamera.instance.terrainHitPoint;
                    }

                    // Rotate
                    if (Input.GetKey(KeyCode.Mouse0))
                    {
                        rotate = true;

                        // The vector runs from the cursor to the ghost. RotateTowards with a huge
                        // step and no length change returns its unit direction at once rather than
                        // easing toward it.
                        Vector3 relativePos = buildingGhost.transform.position - PlayerCamera.instance.terrainHitPoint;
                        Quaternion rotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, relativePos, Time.deltaTime * 10000, 0.0f));
 
                        // The half turn makes the ghost face the cursor instead of away from it.
                        rotation *= Quaternion.Euler(0, -180, 0);
                        // Keeping only y and w leaves a turn about the vertical axis, so the ghost
                        // never tilts toward the terrain point.
                        buildingGhost.transform.rotation = new Quaternion(0, rotation.y, 0, rotation.w);
                    }
                    // Place building or deploy unit

                    else if (Input.GetKeyUp(KeyCode.Mouse0) && canPlace)
                    {
                        placedPosition = buildingGhost.transform.position;
                        placedRotation = buildingGhost.transform.rotation;
                        
                        if(unit != null){
                            unit.DoAbility(placedPosition, placedRotation);
                        } else {
                            // Spawns the prefab named at InitGhost with the player's hwid, the
                            // ghost's pose and the player's color.
                            Rpcs.SpawnOther(prefabName, (string)Player.instance.playerHwid.Value, placedPosition, placedRotation, Player.instance.playerColor.Value, false, 100);
                            Player.instance.productionTab.BuildingPlaced(0);
                        }

                        CancelPlacement();
                    }

                    else if (!canPlace){
                        rotate = false;
                    }

                    // Cancel placement
                    if (Input.GetKeyDown(KeyCode.Mouse1))
                    {
                        CancelPlacement();
                    }
                }
            }
        }
    }

    public void InitGhost(string prefabName){
        if (!buildMode) {
            // This path loads from the Resources Other folder and keeps prefabName for the spawn
            // call.
            buildingGhost = Instantiate(Resources.Load("Other/" + prefabName)) as GameObject;

            this.prefabName = prefabName;

            // Renderer.material gives each renderer its own material instance, so the tint changes
            // only the ghost.
            SkinnedMeshRenderer[] renders = buildingGhost.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach(SkinnedMeshRenderer renderer in renders) {
                renderer.material.SetColor("_Color", Player.instance.playerColor.Value);
            }

            // On the host, colliders are disabled and NavMeshObstacle components destroyed, so the
            // ghost neither collides nor acts as a navigation obstacle.
            if(IsHost){
                Collider[] cols = buildingGhost.GetComponents<Collider>();
                foreach (Collider col in cols) {
                    col.enabled = false;
                }

                Collider[] cols2 = buildingGhost.GetComponentsInChildren<Collider>();
                foreach (Collider col in cols2) {
                    col.enabled = false;
                }

                UnityEngine.AI.NavMeshObstacle[] navs = buildingGhost.GetComponents<UnityEngine.AI.NavMeshObstacle>();        
                foreach(UnityEngine.AI.NavMeshObstacle nav in navs){
                    Destroy(nav);
                }

                UnityEngine.AI.NavMeshObstacle[] navs2 = buildingGhost.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>();        
                foreach(UnityEngine.AI.NavMeshObstacle nav in navs2){
                    Destroy(nav);
                }
            }

            buildMode = true;
        }
    }

    public void InitGhostFromUnit(string prefabName, Unit unit, bool isMCV){ 
        if (!buildMode) {
            // Unit ghosts load from the Buildings folder and leave prefabName unset, since the
            // unit handles placement.
            buildingGhost = Instantiate(Resources.Load("Buildings/" + prefabName)) as GameObject;

            SkinnedMeshRenderer[] renders = buildingGhost.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach(SkinnedMeshRenderer renderer in renders) {
                renderer.material.SetColor("_Color", Player.instance.playerColor.Value);
            }

            if(IsHost){
                Collider[] cols = buildingGhost.GetComponents<Collider>();
                foreach (Collider col in cols) {
                    col.enabled = false;
                }

                Collider[] cols2 = buildingGhost.GetComponentsInChildren<Collider>();
                foreach (Collider col in cols2) {
                    col.enabled = false;
                }

                UnityEngine.AI.NavMeshObstacle[] navs = buildingGhost.GetComponents<UnityEngine.AI.NavMeshObstacle>();        
                foreach(UnityEngine.AI.NavMeshObstacle nav in navs){
                    Destroy(nav);
                }

                UnityEngine.AI.NavMeshObstacle[] navs2 = buildingGhost.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>();        
                foreach(UnityEngine.AI.NavMeshObstacle nav in navs2){
                    Destroy(nav);
                }
            }

            AlliesConstructionYard constructionYardScript = buildingGhost.GetComponent<AlliesConstructionYard>();
            if(constructionYardScript){ constructionYardScript.piecesParent.SetActive(false); }

            if(isMCV){
                // An MCV ghost must carry BuildRadius and VisionComponent, or these calls throw.
                // It shows its own radius and gets vision range 0.
                buildingGhost.GetComponent<BuildRadius>().displayCircle = true;
                buildingGhost.GetComponent<VisionComponent>().visionRange = 0;
            }

            this.unit = unit;

            buildMode = true;
        }
    }

    /// <summary>
    /// Hides the radii Update showed, destroys the ghost and resets every placement field so the
    /// next init call is accepted.
    /// </summary>
    public void CancelPlacement(){
        foreach (Building building in PlayerSelectionController.instance.avaliableBuildings)
        {
            if (building != null)
            {
                BuildRadius buildRadiusScript = building.GetComponent<BuildRadius>();
                if (buildRadiusScript)
                {
                    buildRadiusScript.displayCircle = false;
                }
            }
        }

        Destroy(buildingGhost);
        buildingGhost = null;
        rotate = false;
        buildMode = false;
        unit = null;
        prefabName = "";
    }
}
