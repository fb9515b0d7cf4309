/*
 * Drives a deployable vehicle on the host. Each frame it scans for crushable trees around itself
 * and tells clients whether it is moving, so they can scroll the tread material. UseAbility opens
 * a building ghost, and DoAbility then drives the unit to the chosen spot. Once the unit is within
 * 2.5 units, the server slides and turns it into the exact pose and sets readyToDeploy. The
 * coroutine then spawns transformPrefab in its place, drops the unit from the selection lists and
 * despawns it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.AI;
using System;

public class AlliesMCV : Unit {
    [Header("References")]
    [SerializeField] private SkinnedMeshRenderer treadsRenderer;
    [SerializeField] private string transformPrefab;
    [SerializeField] private string buildingPrefab;
    [Header("Settings")]
    [SerializeField] private LayerMask crushableLayer;

    /// <summary>
    /// Set by SetDeployServerRpc; while true, the host's Update eases the unit toward
    /// deployPosition and deployRotation.
    /// </summary>
    NetworkVariable<bool> settingDeploy = new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// Raised by the host once both position and rotation match exactly; DoAbilityTick waits on it
    /// before replacing the unit.
    /// </summary>
    NetworkVariable<bool> readyToDeploy = new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    Vector3 deployPosition;
    Quaternion deployRotation;
    /// <summary>
    /// Serves as units per second for the move and degrees per second for the turn, so at 60 fps
    /// each frame covers up to 5 units and 5 degrees.
    /// </summary>
    float deploySpeed = 300f;

    public override void Update() {
        base.Update();
        if (IsHost) {
            SetUnitDataServerRpc();
            if (settingDeploy.Value) {
                // Warp moves the agent directly instead of pathing. MoveTowards and RotateTowards
                // return the target itself once it is within one step, which lets the exact
                // equality check below succeed.
                agent.Warp(Vector3.MoveTowards(gameObject.transform.position, deployPosition, Time.deltaTime * deploySpeed));
                transform.rotation = Quaternion.RotateTowards(gameObject.transform.rotation, deployRotation, Time.deltaTime * deploySpeed);
                if (transform.position == deployPosition && transform.rotation == deployRotation) {
                    readyToDeploy.Value = true;
                }
            }
            var crushedTrees = Utilities.GetGameObjectsInRadius(transform.position, 5f, crushableLayer);
            foreach (var crushedTree in crushedTrees) {
                // Each tree within 5 units becomes physical and gets a random velocity of up to
                // 1.5. Its NavMeshObstacle is removed so paths open, and the tree is destroyed
                // after 5 seconds.
                var crushTreeRb = crushedTree.GetComponent<Rigidbody>();
                crushTreeRb.isKinematic = false;
                crushTreeRb.AddForce(UnityEngine.Random.insideUnitSphere * 1.5f, ForceMode.VelocityChange);
                Destroy(crushedTree.GetComponent<NavMeshObstacle>());
                Destroy(crushedTree, 5f);
                Rpcs.SpawnSound("Tree Crush", crushedTree.transform.position, Quaternion.identity);
                // Moving the tree to layer 0 stops later crushableLayer scans from crushing it
                // again, provided that mask leaves out layer 0.
                crushedTree.layer = 0;
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void SetUnitDataServerRpc() {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        if (IsHost) {
            // Stops the agent once it is within stopping distance; clients get 0 for a stopped
            // unit and -1 otherwise as the tread scroll speed.
            if (agent.remainingDistance <= agent.stoppingDistance) {
                agent.isStopped = true;
            }
            else if (agent.remainingDistance > agent.stoppingDistance) {
                agent.isStopped = false;
            }
            if (agent.isStopped) SetUnitDataClientRpc(0f);
            else SetUnitDataClientRpc(-1f);
        }
    }

    [ClientRpc]
    private void SetUnitDataClientRpc(float speed) {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        // The condition holds for any client, host included, so only server-only instances skip
        // the material update.
        if ((IsClient && !IsHost) || (IsHost && IsClient)) {
            treadsRenderer.material.SetVector("_Speed", new Vector2(speed, 0));
        }
    }

    public override void UseAbility() {
        PlayerBuildingController.instance.InitGhostFromUnit(buildingPrefab, this, true);
    }

    public override void DoAbility(Vector3 position, Quaternion rotation) {
        MoveUnitServerRpc(position, false, false);
        abilityTick = StartCoroutine(DoAbilityTick(position, rotation));
    }

    IEnumerator DoAbilityTick(Vector3 position, Quaternion rotation) {
        while (true) {
            if (Vector3.Distance(transform.position, position) <= 2.5f) {
                SetDeployServerRpc(position, rotation);
                // Blocks until the host's deploy easing finishes; the new object receives this
                // unit's owner id, the player colour and the current health.
                yield return new WaitUntil(() => readyToDeploy.Value);
                Rpcs.SpawnOther(transformPrefab, assignedHwid.Value.ToString(), position, rotation, Player.instance.playerColor.Value, false, health.Value);
                if (PlayerSelectionController.instance.selectedUnits.Contains(this)) {
                    PlayerSelectionController.instance.selectedUnits.Remove(this);
                }
                PlayerSelectionController.instance.avaliableUnits.Remove(this);
                Rpcs.DespawnObject(NetworkObjectId);
                // Ends this coroutine through its stored handle, so no further spawns happen.
                StopCoroutine(abilityTick);
            }
            // Polls every 0.1 seconds until the unit comes within 2.5 units of the target.
            yield return new WaitForSeconds(0.1f);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SetDeployServerRpc(Vector3 position, Quaternion rotation) {
        if (NetworkManager == null || !NetworkManager.IsListening) { return; }

        deployPosition = position;
        deployRotation = rotation;
        settingDeploy.Value = true;
    }
}
