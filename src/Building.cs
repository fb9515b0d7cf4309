/*
 * Runs a networked building whose health, death flag and production state are held in
 * server-written NetworkVariables. The public wrappers forward requests to server RPCs. On the
 * server, a BuildTick coroutine counts timeLeftToBuild down each frame unless the building is on
 * hold, then sends a completion RPC to the client that asked and marks the building ready. Smoke
 * particles are switched on every client through a server-to-client RPC pair. On start, each
 * instance waits for the local Player to be set up and registers with PlayerSelectionController
 * when assignedHwid matches the local player. When the host sees health at or below zero, it flags
 * the building dead, tells clients, cancels all production and despawns the object after ten
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;


public class Building : NetworkBehaviour
{
    [Header("Details")]
    public string buildingName = "Building";

    /// <summary>
    /// Compared with the local player's hwid in InitBuilding to decide whether this building
    /// belongs to the local player.
    /// </summary>
    public NetworkVariable<NetworkString> assignedHwid = new(writePerm: NetworkVariableWritePermission.Server);

    /// <summary>
    /// Starts at 100; once it reaches 0 or below, Update on the host begins the death sequence.
    /// </summary>
    public NetworkVariable<float> health = new(
        100,
        writePerm: NetworkVariableWritePermission.Server);

    [Header("Data")]
    public NetworkVariable<bool>
    buildingIsDead = new(
        writePerm: NetworkVariableWritePermission.Server);

    [Header("Production")]
    public NetworkVariable<NetworkString> producingPrefab = new(
        writePerm: NetworkVariableWritePermission.Server );

    /// <summary>
    /// Seconds left on the current item; BuildTick subtracts frame time from it and completes when
    /// it is 0 or less.
    /// </summary>
    public NetworkVariable<float> timeLeftToBuild = new(
        0,
        writePerm: NetworkVariableWritePermission.Server);

    public NetworkVariable<bool>
    currentlyBuilding = new(
        false,
        writePerm: NetworkVariableWritePermission.Server);

    public NetworkVariable<bool>
    isReady = new(
        false,
        writePerm: NetworkVariableWritePermission.Server);

    /// <summary>
    /// While true, BuildTick keeps looping but skips the countdown, so production pauses without
    /// losing progress.
    /// </summary>
    public NetworkVariable<bool>
    onHold = new(
        false,
        writePerm: NetworkVariableWritePermission.Server);

    [SerializeField]
    private List<ParticleSystem> smokeEffects = new List<ParticleSystem>();


    /// <summary>
    /// Parallel to productionQueueTime: entry i of each list describes the same queued item, so any
    /// removal must hit the same index in both.
    /// </summary>
    [Header("Production Queue")]
    public List<string> productionQueuePrefab = new List<string>();

    /// <summary>
    /// Plain lists, not NetworkVariables; this class changes them only inside server RPCs, so
    /// client copies are not updated by this code.
    /// </summary>
    public List<float> productionQueueTime = new List<float>();


    public BuildingType buildingType;
    public ProductionType productionType;

    [Header("References")]
    public GameObject miniMapObject;
    public GameObject healthUIObject;

    [Header("Building Ability")]
    public bool showAbility;
    public bool usedAbility = false;
    public Sprite abilityImage;
    /// <summary>
    /// Handle of the running BuildTick; null means no countdown is running, which the start RPCs
    /// check so they don't start a second one.
    /// </summary>
    public Coroutine buildTick;

    // Private
    private Coroutine buildingDeathTick;

    // Network Start
    public virtual void Start()
    {
        StartCoroutine(InitBuilding());
    }

    // Update
    public virtual void Update()
    {
        // If we are the host, and our health is done, and we are not in the death sequence
        if (IsHost && health.Value <= 0 && buildingDeathTick == null)
        {
            // The host runs the server RPC locally, which then broadcasts UnitDeathClientRpc to
            // all clients.
            buildingIsDead.Value = true;
            UnitDeathServerRpc();

            buildingDeathTick = StartCoroutine(BuildingDeath());
        }
    }

    private IEnumerator BuildingDeath()
    {
        // cancelEverything is true, so the tick stops, the queue clears and all production flags
        // reset before the despawn.
        CancelProduction(false, "", 0, true);

        // Keeps the dead building in the scene for ten seconds before Rpcs.DespawnObject removes
        // it.
        yield return new WaitForSeconds(10f);

        Rpcs.DespawnObject(NetworkObjectId);
    }

    //
    // Init
    //
    private IEnumerator InitBuilding()
    {
        //
        // Add to Avaliable Selection
        // If we are the same as the player - add to avalible building
        //
        yield return new WaitUntil(() => { return Player.instance != null; });
        // The ownership check and the colouring below both need a set hwid and a non-clear colour,
        // so the coroutine waits for both.
        yield return new WaitUntil(() => { return Player.instance.playerHwid.Value != ""; });
        yield return new WaitUntil(() => { return Player.instance.playerColor.Value != Color.clear; });

        // Only the owning player's client registers the building for selection and colours it.
        if (assignedHwid.Value == Player.instance.playerHwid.Value)
        {
            // Every owned building joins the general list; it also joins one typed list when its
            // buildingType matches a case below.
            PlayerSelectionController.instance.avaliableBuildings.Add(this);

            // Set Color
            Rpcs.SetColor(NetworkObjectId, Player.instance.playerColor.Value);

            // Type
            if (buildingType == BuildingType.Production)
                PlayerSelectionController.instance.productionBuildings.Add(this);

            if (buildingType == BuildingType.Infantry)
                PlayerSelectionController.instance.infantryBuildings.Add(this);

            if (buildingType == BuildingType.Vehicle)
                PlayerSelectionController.instance.vehicleBuildings.Add(this);

            if (buildingType == BuildingType.Air)
                PlayerSelectionController.instance.airBuildings.Add(this);

            if (buildingType == BuildingType.Naval)
                PlayerSelectionController.instance.navalBuildings.Add(this);
        }
    }

    // Selection Controller
    public virtual void SelectBuilding()
    {
        // Setup HUD
        UI_PlayerHUD.instance.InitSelectedUI(null, this, showAbility);

        if (healthUIObject != null)
            healthUIObject.SetActive(true);

        // Set after the HUD is set up, so the controller points at the building now shown.
        PlayerSelectionController.instance.selectedBuilding = this;
    }

    public virtual void DeselectBuilding()
    {
        UI_PlayerHUD.instance.DeInitSelectedUI(true);

        if (healthUIObject != null)
            healthUIObject.SetActive(false);
    }


    public virtual void OnHover()
    {
        if (healthUIObject != null)
            healthUIObject.SetActive(true);
    }

    public virtual void OffHover()
    {
        if (healthUIObject != null)
            healthUIObject.SetActive(false);
    }

    /// <summary>
    /// Virtual, so subclasses can change how production starts; the base version only forwards to
    /// the server.
    /// </summary>
    public virtual void StartProduction(ulong clientid, string prefabName, float time, int completedIndex)
    {
        StartProductionServerRpc(clientid, prefabName, time, completedIndex);
    }
    public void StartProductionQueue(ulong clientid, string prefabName, float time, int completedIndex)
    {
        StartProductionQueueServerRpc(clientid, prefabName, time, completedIndex);
    }

    [ServerRpc(RequireOwnership = false)] //The client doesn't own this object but it can talk to it.
    private void StartProductionServerRpc(ulong clientid, string prefabName, float time, int completedIndex)
    {
        // Returns without effect when networking is not running.
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Set Data
        producingPrefab.Value = prefabName;
        timeLeftToBuild.Value = time;
        currentlyBuilding.Value = true;

        // An already running tick is not restarted: it counts down the new timeLeftToBuild but
        // still reports to the clientid and completedIndex it started with.
        if (buildTick == null)
            buildTick = StartCoroutine(BuildTick(clientid, completedIndex));
    }

    [ServerRpc(RequireOwnership = false)] //The client doesn't own this object but it can talk to it.
    private void StartProductionQueueServerRpc(ulong clientid, string prefabName, float time, int completedIndex)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Set Data
        productionQueuePrefab.Add(prefabName);
        productionQueueTime.Add(time);


        if (buildTick == null)
        {
            currentlyBuilding.Value = true;
            buildTick = StartCoroutine(BuildTick(clientid, completedIndex));
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetOnHoldStateServerRpc(bool state)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        onHold.Value = state;

        // Holding stops the smoke; resuming starts it again.
        if (state)
            SmokeEffectsServerRpc(false);
        else
            SmokeEffectsServerRpc(true);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetReadyStateServerRpc(bool state)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        isReady.Value = state;
    }

    // Tick
    public virtual IEnumerator BuildTick(ulong clientid, int completedIndex)
    {
        // Targets the completion RPC at the requesting client only.
        ClientRpcParams clientRpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientid }
            }
        };

        SmokeEffectsServerRpc(true);

        // Only do this on the server
        bool loop = true;
        while (loop)
        {
            // Yielding first makes each pass one frame; for example, a 5-second item at 60 fps
            // finishes after about 300 passes.
            yield return null;

            // If we are on hold - don't build
            if (!onHold.Value)
            {
                // Variables
                timeLeftToBuild.Value -= Time.deltaTime;

                // Completed
                if (timeLeftToBuild.Value <= 0)
                {
                    // Passes sound index 1 and the slot index the client gave when it started
                    // production.
                    ConstructionCompletedClientRpc(1, completedIndex, clientRpcParams);

                    SmokeEffectsServerRpc(false);

                    // Marking ready and clearing buildTick lets the next start RPC launch a fresh
                    // tick.
                    isReady.Value = true;
                    currentlyBuilding.Value = false;
                    buildTick = null;
                    loop = false;
                    break;
                }
            }
        }
    }

    [ClientRpc]
    public void ConstructionCompletedClientRpc(int index, int completedIndex, ClientRpcParams clientRpcParams = default)
    {
        // Runs only on the client named in clientRpcParams; it plays the sound and tells its
        // production tab which slot finished.
        if (NetworkManager == null || !NetworkManager.IsListening) { return;  }

        // Init Audio
        PlayerSoundController.instance.PlaySound(index, true);

        // Update
        Player.instance.productionTab.Completed(completedIndex);
    }

    /// <summary>
    /// Three modes: cancelEverything clears all production; otherwise isQueue false stops the
    /// current item, and isQueue true removes one queued entry matched by prefab and time.
    /// </summary>
    public void CancelProduction(bool isQueue, string queuePrefab, float timeToRemove, bool cancelEverything)
    {
        CancelProductionServerRpc(isQueue, queuePrefab, timeToRemove, cancelEverything);
    }

    [ServerRpc(RequireOwnership = false)]
    private void CancelProductionServerRpc(bool isQueue, string queuePrefab, float timeToRemove, bool cancelEverything)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Disable
        SmokeEffectsServerRpc(false);

        // Cancel
        if (cancelEverything)
        {
            // Stop Tick
            if (buildTick != null)
                StopCoroutine(buildTick);

            buildTick = null;


            // Reset Building Status
            producingPrefab.Value = "";
            timeLeftToBuild.Value = 0;
            currentlyBuilding.Value = false;
            isReady.Value = false;
            onHold.Value = false;

            // Production Queue
            productionQueuePrefab.Clear();
            productionQueueTime.Clear();
        }
        else
        {
            // If this an individual queue
            if (isQueue == false)
            {
                // Stop Tick
                if (buildTick != null)
                    StopCoroutine(buildTick);

                buildTick = null;


                // Reset Building Status
                producingPrefab.Value = "";
                timeLeftToBuild.Value = 0;
                currentlyBuilding.Value = false;
                isReady.Value = false;
                onHold.Value = false;
            }
            else
            {
                // Remove the prefab and its time as one entry
                int index = Enumerable.Range(0, productionQueuePrefab.Count).FirstOrDefault(i => productionQueuePrefab[i] == queuePrefab && productionQueueTime[i] == timeToRemove, -1);
                if (index >= 0) { productionQueuePrefab.RemoveAt(index); productionQueueTime.RemoveAt(index); }

                // Cancel current Production
                if (productionQueuePrefab.Count <= 0)
                {
                    // Stop Tick
                    if (buildTick != null)
                        StopCoroutine(buildTick);

                    buildTick = null;


                    // Reset Building Status
                    producingPrefab.Value = "";
                    timeLeftToBuild.Value = 0;
                    currentlyBuilding.Value = false;
                    isReady.Value = false;
                    onHold.Value = false;
                }
            }
        }
    }

    public virtual void UseAbility()
    {
        // A building at zero health cannot use its ability; the base version only sets the flag.
        if (health.Value <= 0)
            return;

        usedAbility = true;
    }

    [ServerRpc(RequireOwnership = false)]
    private void SmokeEffectsServerRpc(bool state)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // The server relays the state so every client toggles its own particle systems.
        SmokeEffectsClientRpc(state);
    }

    [ClientRpc]
    private void SmokeEffectsClientRpc(bool state)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Toggles each configured particle system; with an empty list, nothing happens.
        foreach (ParticleSystem p in smokeEffects)
        {
            if (state)
                p.Play();
            else
                p.Stop();
        }
    }


    // Player Calls to say let all clients know that I died
    [ServerRpc(RequireOwnership = false)]
    public void UnitDeathServerRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Relays the death to every client so each hides the health bar and drops the building
        // from selection.
        UnitDeathClientRpc();
    }

    [ClientRpc]
    public void UnitDeathClientRpc()
    {
        if(NetworkManager == null || !NetworkManager.IsListening) { return; }

        // Hide HealthBar
        if (healthUIObject != null)
            healthUIObject.SetActive(false);

        // Check if there is currently a unit selected
        PlayerSelectionController psc = PlayerSelectionController.instance;

        // Clears both the multi-selection list and the single selection on clients where this
        // building was selected.
        if (psc.selectedBuildings.Contains(this) || psc.selectedBuilding == this)
        {
            psc.selectedBuildings.Remove(this);
            psc.selectedBuilding = null;
        }
    }
}
