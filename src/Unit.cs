/*
 * Drives a networked RTS unit: the host runs its movement, target detection, attacking and death
 * in Update and coroutines, while clients get sound, position and death notices through
 * ClientRpcs. Commands arrive as ServerRpcs (move, attack, friendly-fire toggle), each accepted
 * only from the player whose hwid matches assignedHwid, or from the server. Each host frame
 * rebuilds unitsInRange from a radius query; ScanForUnitsToAttack picks a target from that list
 * and starts AttackTick, which subclasses override. Coroutine handles double as state flags: a
 * null handle means the task is idle, so code that stops a coroutine must also null its handle for
 * the ??= starts in Update to fire again.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;

public class Unit : NetworkBehaviour
{
    [Header("Data")]
    public bool isUnitSelected = false;
    /// <summary>
    /// Set by MoveUnitServerRpc for an attack-move; while true, Update keeps scanning for targets
    /// during the move and re-issues the move if the agent stops with no target.
    /// </summary>
    public bool aMoveInProgress = false;
    /// <summary>
    /// ToggleFFServerRpc flips it on the server, and this plain field is not synchronised to
    /// clients. When true, ScanForUnitsToAttack targets any living unit, including units of the
    /// same player.
    /// </summary>
    public bool allowFriendlyFire = false;
    public LayerMask radiusMask;
    /// <summary>
    /// Last commanded point, kept so Update can re-issue MoveUnitServerRpc when the agent stops
    /// short of it.
    /// </summary>
    public Vector3 destination;
    public bool takeDamageReduction = false;
    public float damageReduction = 0f;
    [Header("References")]
    public NavMeshAgent agent;
    public Animator animator;
    public AudioSource localSource;
    public AudioSource globalSource;
    public GameObject miniMapObject;
    public GameObject ghostPrefab;
    public GameObject healthUIObject;
    [Header("Animations")]
    public string currentAnimation;
    public string idleAnimation;
    public string moveAnimation;
    public string attackAnimation;
    public string deathAnimation;
    [Header("Sounds")]
    public AudioClip created;
    [SerializeField] AudioClip selected;
    [SerializeField] AudioClip weaponFire;
    [SerializeField] AudioClip weaponReload;
    [Header("Unit Ability")]
    public bool showAbility = true;
    public Sprite abilityImage;
    [Header("Attacking")]
    public bool unitCanAttack = false;
    public bool isAttacking = false;
    public float baseDamage;
    public float attackRadius;
    public float timeBetweenAttack;    
    public Unit attackingUnit;
    public Building attackingBuilding;
    [Header("Coroutine Debug")]
    [SerializeField, ReadOnly] bool abilityTickActive;
    [SerializeField, ReadOnly] bool attackTickActive;
    [SerializeField, ReadOnly] bool deathTickActive;
    [SerializeField, ReadOnly] bool unitScanTickActive;
    /// <summary>
    /// A null handle means that task is not running; Update and the RPCs start coroutines only
    /// through null checks on these, so whoever ends a task must also clear its handle.
    /// </summary>
    public Coroutine abilityTick;
    public Coroutine attackTick;
    public Coroutine deathTick;
    public Coroutine unitScanTick;
    [Header("Details")]
    public string unitName = "Unit";

    /// <summary>
    /// Owning player's hwid, compared as strings against Player.playerHwid to decide ownership for
    /// selection, colouring and command checks.
    /// </summary>
    public NetworkVariable<NetworkString> assignedHwid = new NetworkVariable<NetworkString>(default(NetworkString));
    public NetworkVariable<float> health = new NetworkVariable<float>(100f, NetworkVariableReadPermission.Everyone);
    public NetworkVariable<bool> unitIsDead = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone);

    public bool useAnimations = true;
    [SerializeField] float outlineThickness = 0.1f;
    /// <summary>
    /// Rebuilt from scratch each host frame while unitCanAttack is true; on other clients they stay
    /// empty.
    /// </summary>
    public List<Unit> unitsInRange = new List<Unit>();
    public List<Building> buildingsInRange = new List<Building>();

    /// <summary>
    /// Distance from the unit to the agent's destination, recomputed each frame the unit is alive
    /// on the host.
    /// </summary>
    float distance;

    IEnumerator Start()
    {
        yield return new WaitUntil(() => Player.instance != null); // Wait until player logs in
        yield return new WaitUntil(() => Player.instance.playerHwid.Value != ""); // Wait until player hwid is set
        yield return new WaitUntil(() => Player.instance.playerColor.Value != Color.clear); // Wait until player color is set

        // Only the owning player's client registers the unit as selectable and applies its player
        // colour; every client, owner or not, then asks the server to sync position.
        if ((string)assignedHwid.Value == (string)Player.instance.playerHwid.Value)
        {
            PlayerSelectionController.instance.avaliableUnits.Add(this);

            Rpcs.SetColor(NetworkObjectId, Player.instance.playerColor.Value);
        }

        // The server warps its agent to the position this client reports and broadcasts the same
        // warp to all clients.
        SyncPositonServerRpc(transform.position);
    }

    public virtual void Update()
    {
        if (abilityTick != null)
        {
            abilityTickActive = true;
        }
        else
        {
            abilityTickActive = false;
        }
        if (attackTick != null)
        {
            attackTickActive = true;
        }
        else
        {
            attackTickActive = false;
        }
        if (deathTick != null)
        {
            deathTickActive = true;
        }
        else
        {
            deathTickActive = false;
        }
        if (unitScanTick != null)
        {
            unitScanTickActive = true;
        }
        else
        {
            unitScanTickActive = false;
        }

        // Only the host simulates the unit; on other clients Update just refreshes the debug
        // flags.
        if (IsHost)
        {
            // Runs once: deathTick becomes non-null in this branch, so later frames with health
            // still at or below zero match neither branch, which also keeps them from touching the
            // destroyed agent.
            if (health.Value <= 0 && deathTick == null)
            {
                //Because of the deSpawn delay, we need to change the dead bool here
                UnitDeathServerRpc();
                // Every other task is stopped so no attack or scan keeps running on a dying unit.
                if (attackTick != null) StopCoroutine(attackTick);
                if (abilityTick != null) StopCoroutine(abilityTick);
                if (unitScanTick != null) StopCoroutine(unitScanTick);
                agent.isStopped = true;
                agent.enabled = false;
                animator.Play(deathAnimation);
                Destroy(agent);
                deathTick ??= StartCoroutine(UnitDeath());
                // Set now rather than at despawn, since UnitDeath keeps the object alive for ten
                // more seconds and scans skip targets whose flag is set.
                unitIsDead.Value = true;
                return;
            }
            else if (health.Value > 0)
            {
                //When the unit reaches its destination 
               distance = Vector3.Distance(transform.position, agent.destination);

                // While an ability runs, none of these movement branches apply. The branches are
                // checked in order; for example a stopped unit 3 units from destination, with no
                // attack-move and no attack, matches the first one and gets
                // MoveUnitServerRpc(destination) again before any scan starts.
                if (abilityTick == null)
                {
                    //Agent is stopped, but still have a valid destination because it doesnt have a path
                    if (agent.isStopped && distance > 0.001f && !aMoveInProgress && !isAttacking)
                    {
                        MoveUnitServerRpc(destination, false, true);
                    }
                    else if (!agent.isStopped && aMoveInProgress && attackingUnit == null)
                    {
                        // The ??= keeps a single scan running; the scan clears its own handle when
                        // it finds a target, so a later frame can start another.
                        unitScanTick ??= StartCoroutine(ScanForUnitsToAttack());
                    }
                    else if (agent.isStopped && aMoveInProgress && attackingUnit == null)
                    {
                        MoveUnitServerRpc(destination, false, true);
                        unitScanTick ??= StartCoroutine(ScanForUnitsToAttack());
                    }
                    else if ((agent.destination != Vector3.zero || agent.hasPath) && !aMoveInProgress && !isAttacking)
                    {
                        // A plain move counts as finished within 0.001 units; the unit then stops
                        // and starts scanning from its spot.
                        if (distance <= 0.001f)
                        {
                            agent.isStopped = true;
                            unitScanTick ??= StartCoroutine(ScanForUnitsToAttack());
                        }
                    }
                }

                //Set the animation
                if (useAnimations && !isAttacking && agent.isStopped)
                {
                    // Otherwise currentAnimation keeps what MoveUnitServerRpc or attack code set;
                    // animator.Play below replays it every frame.
                    currentAnimation = idleAnimation;
                }

                if (unitCanAttack)
                {
                    // Both lists are rebuilt every frame, so a target that leaves the radius or
                    // dies drops out on the next frame.
                    unitsInRange.Clear();
                    buildingsInRange.Clear();
                    //Get all the elements within this unit's radius
                    foreach (GameObject gmObj in Utilities.GetGameObjectsInRadius(transform.position, attackRadius, radiusMask))
                    {
                        // GetComponentInParent lets a hit on a child collider resolve to its Unit;
                        // several colliders of one unit can resolve to the same Unit, hence the
                        // Contains check, and target != this excludes the unit's own colliders.
                        Unit target = gmObj.GetComponentInParent<Unit>();
                        // A building is found only when the hit object itself carries the Building
                        // component.
                        Building building = gmObj.GetComponent<Building>();
                        //Add all the units in the circle the list
                        if (target != null && !target.unitIsDead.Value && unitsInRange.Contains(target) == false && target != this)
                        {
                            unitsInRange.Add(target);
                        }

                        //Add any buildings in circle to the list
                        if (building != null && !building.buildingIsDead.Value && buildingsInRange.Contains(building) == false)
                        {
                            buildingsInRange.Add(building);
                        }
                    }
                }

                if (useAnimations)
                {
                    animator.Play(currentAnimation);
                }
            }
        }
    }

    /// <summary>
    /// Polls every 0.1 seconds over unitsInRange, which Update keeps current. The first living unit
    /// that qualifies becomes attackingUnit; the scan then stops the agent, starts AttackTick,
    /// clears its own handle and ends. With friendly fire off, a unit qualifies only if its hwid
    /// differs from this unit's.
    /// </summary>
    public IEnumerator ScanForUnitsToAttack()
    {
        bool loop = true;
        while (loop)
        {
            foreach (Unit unit in unitsInRange)
            {
                // attackTick == null keeps a second attack from starting while one is already
                // running.
                if (attackTick == null && !unit.unitIsDead.Value)
                {
                    //If we allow friendly fire attack any unit within range
                    if (allowFriendlyFire)
                    {
                        agent.isStopped = true;
                        attackingUnit = unit;
                        attackTick = StartCoroutine(AttackTick());
                        isAttacking = true;
                        unitScanTick = null;
                        loop = false;
                        break;
                    }
                    //Otherwise attack only enemy units
                    else if (!allowFriendlyFire && (string)unit.assignedHwid.Value != (string)assignedHwid.Value)
                    {
                        agent.isStopped = true;
                        attackingUnit = unit;
                        attackTick = StartCoroutine(AttackTick());
                        isAttacking = true;
                        unitScanTick = null;
                        loop = false;
                        break;
                    }
                }
            }
            yield return new WaitForSeconds(0.1f); //i'ts important to add this otherwise the coroutine breaks, unless buildingRange always > 0
        }
    }

    /// <summary>
    /// Yields one frame and ends; subclasses override it with the attack logic that
    /// ScanForUnitsToAttack and AttackServerRpc start.
    /// </summary>
    public virtual IEnumerator AttackTick()
    {
        yield return null;
    }

    /// <summary>
    /// Keeps the dead unit in the scene for ten seconds after the death animation starts, then
    /// despawns it across the network.
    /// </summary>
    IEnumerator UnitDeath()
    {
        yield return new WaitForSeconds(10);
        Rpcs.DespawnObject(NetworkObjectId);
    }

    /// <summary>
    /// Only units whose hwid matches the local player are added; calls for other players' units do
    /// nothing. The HUD is set up for this unit with no building.
    /// </summary>
    public virtual void SelectUnit(PlayerSelectionController instance)
    {
        if ((string)assignedHwid.Value == (string)Player.instance.playerHwid.Value)
        {
            instance.selectedUnits.Add(this);
            isUnitSelected = true;

            UI_PlayerHUD.instance.InitSelectedUI(this, null, showAbility);

            if (healthUIObject != null)
            {
                healthUIObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Uses the same ownership gate as SelectUnit, then removes the unit from the selection, clears
    /// the HUD and hides the health bar.
    /// </summary>
    public virtual void DeselectUnit(PlayerSelectionController instance)
    {
        if ((string)assignedHwid.Value == (string)Player.instance.playerHwid.Value)
        {
            instance.selectedUnits.Remove(this);
            isUnitSelected = false;

            UI_PlayerHUD.instance.DeInitSelectedUI(true);

            if (healthUIObject != null)
            {
                healthUIObject.SetActive(false);
            }
        }
    }

    //This is called by the controller when the unit is hovered
    public virtual void OnHover()
    {
            // Unlike selection, hovering shows the health bar for any unit, owned or not.
            if(healthUIObject != null)
            {
                healthUIObject.SetActive(true); 
            }
    }

    public virtual void OffHover()
    {
            if(healthUIObject != null)
            {
                healthUIObject.SetActive(false); 
            }
    }

    //This will external functions call to start the ability process (enables the cursor)
    public virtual void UseAbility()
    {
        return;
    }

    //This function contains the actual ability script (can be overwritten by inheriting class)
    public virtual void DoAbility(Vector3 position, Quaternion rotation)
    {
        return;
    }

    /// <summary>
    /// state is passed straight to the shader's _SetOutline float. Reading renderer.materials
    /// yields per-renderer instances whose names end in " (Instance)", which is why the match uses
    /// that suffix; only the first matching material per renderer is updated, and the colour is the
    /// local player's.
    /// </summary>
    public void SetOutline(int state)
    {
        SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (SkinnedMeshRenderer renderer in skinnedMeshRenderers)
        {
            foreach (Material mat in renderer.materials)
            {
                if (mat.name == "Outline Material (Instance)")
                {
                    mat.SetFloat("_SetOutline", state);
                    mat.SetFloat("_OutlineThickness", outlineThickness);
                    mat.SetColor("_OutlineColor", Player.instance.playerColor.Value);

                    break;
                }
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlaySoundServerRpc(int index)
    {
        PlaySoundClientRpc(index);
    }

    /// <summary>
    /// Clears all attack state and points the agent at position; attackMove decides whether Update
    /// scans for targets along the way. stopAbility decides whether a running ability is cancelled,
    /// and Update passes true when it re-issues a move.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void MoveUnitServerRpc(Vector3 position, bool attackMove, bool stopAbility, ServerRpcParams serverRpcParams = default)
    {
        if (!SentByOwner(serverRpcParams)) return;

        currentAnimation = moveAnimation;

        destination = position; //for testing issues
        agent.SetDestination(position);
        agent.isStopped = false;
        attackingUnit = null;
        attackingBuilding = null;
        isAttacking = false;
        aMoveInProgress = attackMove;

        if (abilityTick != null && stopAbility)
        {
            StopCoroutine(abilityTick);
            abilityTick = null;
        }

        if (unitScanTick != null)
        {
            //This stops units from going to their destination 
            //if they're told to move and there is an enemy unit
            //within range to their last destination
            StopCoroutine(unitScanTick);
            unitScanTick = null;
        }
    }

    /// <summary>
    /// The target changes only when it differs from the current one; re-sending the current target
    /// leaves attack state as it is.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void AttackServerRpc(ulong networkid, ServerRpcParams serverRpcParams = default)
    {
        if (!SentByOwner(serverRpcParams)) return;

        if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(networkid, out NetworkObject target)) return;
        Building building = target.GetComponent<Building>();
        Unit unit = target.GetComponent<Unit>();

        if (building != null && building != attackingBuilding)
        {
            attackingUnit = null;
            attackingBuilding = building;
            isAttacking = true;
        }
        else if (unit != null && unit != attackingUnit)
        {
            attackingBuilding = null;
            attackingUnit = unit;
            isAttacking = true;
        }

        // Start the attack; a dead target ends it at once, leaving no handle behind
        if (unitCanAttack && attackTick == null)
        {
            // StartCoroutine runs AttackTick up to its first yield before returning, so an
            // override that clears isAttacking right away has already finished by the next line.
            attackTick = StartCoroutine(AttackTick());
            if (!isAttacking) attackTick = null;
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SyncPositonServerRpc(Vector3 position)
    {
        // Warp moves the agent without pathing; the server's agent moves first, then each
        // client's.
        agent.Warp(position);

        SyncPositionClientRpc(position);
    }

    [ClientRpc]
    void SyncPositionClientRpc(Vector3 position)
    {
        agent.Warp(position);
    }

    [ClientRpc]
    void PlaySoundClientRpc(int index)
    {
        // Indices 0 and 1 pick the fire and reload clips; any other index replays whatever clip
        // globalSource already holds.
        switch (index)
        {
            case 0:
                globalSource.clip = weaponFire;
                break;
            case 1:
                globalSource.clip = weaponReload;
                break;
        }

        globalSource.Play();
    }

    [ServerRpc(RequireOwnership = false)]
    public void UnitDeathServerRpc()
    {
        // Relays the death to every client so each hides the health bar and drops the unit from
        // its own selection.
        UnitDeathClientRpc();
    }

    [ClientRpc]
    public void UnitDeathClientRpc()
    {
        if(healthUIObject != null)
        {
            healthUIObject.SetActive(false);
        }

        PlayerSelectionController controller = PlayerSelectionController.instance;

        if (controller.selectedUnits.Contains(this))
        {
            controller.selectedUnits.Remove(this);
        }
    }

    //Only the unit's own player, or the server itself, may command it
    protected bool SentByOwner(ServerRpcParams serverRpcParams)
    {
        // Calls made by the server itself pass without a check. For any other sender the player
        // object is looked up, and a sender with no player object is refused.
        ulong sender = serverRpcParams.Receive.SenderClientId;
        if (sender == NetworkManager.ServerClientId) return true;
        NetworkObject player = NetworkManager.SpawnManager.GetPlayerNetworkObject(sender);
        return player != null && (string)player.GetComponent<Player>().playerHwid.Value == (string)assignedHwid.Value;
    }

    public void ToggleFriendFire()
    {
        ToggleFFServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    void ToggleFFServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (!SentByOwner(serverRpcParams)) return;

        // Flips the server's copy; ScanForUnitsToAttack, which runs on the host, is the code that
        // reads it.
        if (allowFriendlyFire)
        {
            allowFriendlyFire = false;
        }
        else
        {
            allowFriendlyFire = true;
        }
    }
}
