/*
 * Any client can ask the server to spawn units, buildings and other structures, show effects and
 * sounds, recolor objects, despawn objects or log a message, and the server then tells clients to
 * finish the work. Each public static wrapper forwards through the shared instance to a ServerRpc
 * that needs no ownership. That ServerRpc does the authoritative work, such as loading a prefab
 * from a Resources subfolder and spawning its NetworkObject. It then calls a ClientRpc carrying
 * only the NetworkObjectId, which each client resolves through SpawnManager.SpawnedObjects before
 * it enables components locally. The wrappers dereference instance, so calling any of them before
 * Start has run throws a NullReferenceException.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using TMPro;


public class Rpcs : NetworkBehaviour
{
    /// <summary>
    /// Set in Start and read by every static wrapper; if several Rpcs components exist, the last
    /// one to run Start wins.
    /// </summary>
    public static Rpcs instance;
    
    [Header("Settings")]
    [SerializeField] private LayerMask crushableLayer;

    public void Start()
    {
        instance = this;
    }
    public static void SendLog(string text)
    {
        instance.SendLogServerRpc(text);
    }
    [ServerRpc(RequireOwnership = false)]
    void SendLogServerRpc(string text)
    {
        // Every handler starts with the same two checks: nothing runs while the NetworkManager is
        // not listening, and the work then runs only on the server or host side.
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            Debug.Log(text);
        }
    }
    public static void SpawnUnit(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, ulong clientid)
    {
        instance.SpawnUnitServerRpc(prefabName, assignedHwid, position, rotation, health, clientid);
    }
    [ServerRpc(RequireOwnership = false)]
    void SpawnUnitServerRpc(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, ulong clientid)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            GameObject spawnobj = Instantiate(Resources.Load("Units/" + prefabName), position, rotation) as GameObject;
            // Warp resets the NavMeshAgent's simulated position to the spawn point, so the agent
            // starts pathing from there.
            spawnobj.GetComponent<NavMeshAgent>().Warp(position);
            NetworkObject networkObject = spawnobj.GetComponent<NetworkObject>();
            // The prefab may already be spawned; the true argument means destroyWithScene.
            if (!networkObject.IsSpawned) networkObject.Spawn(true);

            Animator animator = networkObject.GetComponent<Animator>();
            if (animator) animator.enabled = true;


            Unit spawnUnit = spawnobj.GetComponent<Unit>();
            // These network variables are written after Spawn, so they reach clients as value
            // changes.
            spawnUnit.assignedHwid.Value = assignedHwid;
            spawnUnit.SyncPositonServerRpc(position);
            spawnUnit.health.Value = health;

            // The broadcast RPC runs on every client, the host included. The RPC below reaches
            // only the requesting client.
            SpawnUnitClientRpc(networkObject.NetworkObjectId);

            List<ulong> clientIds = new List<ulong>();
            // A clientid of 0 is left out, so the target list is empty in that case.
            if (clientid != 0) clientIds.Add(clientid);
            var clientRpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = clientIds
                }
            };

            SpawnUnitLClientRpc(networkObject.NetworkObjectId, clientRpcParams);

            // The server's own copy also needs its minimap marker shown, since the server may not
            // run the ClientRpcs.
            spawnUnit.miniMapObject.SetActive(true);

            AudioSource source = networkObject.GetComponent<AudioSource>();
            // This plays the creation sound locally when the requester is this process. For
            // example, when a host with LocalClientId 0 passes clientid 0, the target list above
            // is empty, so the sound plays here instead.
            if (source && clientid == NetworkManager.LocalClientId)
            {
                source.clip = spawnUnit.created;
                source.Play();
            }
        }
    }


    [ClientRpc]
    void SpawnUnitClientRpc(ulong networkid)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            // The dictionary indexer throws if the id has not yet been spawned on this client.
            NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid];
            Unit unit = networkObject.GetComponent<Unit>();
            Animator animator = networkObject.GetComponent<Animator>();
            VisionComponent vision = networkObject.GetComponent<VisionComponent>();

            unit.miniMapObject.SetActive(true);

            if (animator) animator.enabled = true;

            if (vision)
            {
                // The casts compare the owner id strings. On this client, any unit owned by
                // someone other than the local player gets a vision range of 0, so only the local
                // player's own units provide vision here.
                if ((string)unit.assignedHwid.Value != (string)Player.instance.playerHwid.Value)
                {
                    vision.visionRange = 0;
                }
            }
        }
    }

    [ClientRpc]
    void SpawnUnitLClientRpc(ulong networkid, ClientRpcParams clientRpcParams = default)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid];
            Unit unit = networkObject.GetComponent<Unit>();
            AudioSource source = networkObject.GetComponent<AudioSource>();

            unit.miniMapObject.SetActive(true);

            source.clip = unit.created;
            source.Play();
        }
    }

    public static void SpawnBuilding(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, bool enableAnimator)
    {
        instance.SpawnBuildingServerRpc(prefabName, assignedHwid, position, rotation, health, enableAnimator);
    }
    [ServerRpc(RequireOwnership = false)]
    void SpawnBuildingServerRpc(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, float health, bool enableAnimator)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            // Unlike units, buildings get no NavMeshAgent warp.
            GameObject spawnobj = Instantiate(Resources.Load("Buildings/" + prefabName), position, rotation) as GameObject;
            NetworkObject networkObject = spawnobj.GetComponent<NetworkObject>();
            if(!networkObject.IsSpawned) networkObject.Spawn(true);

            PlacementCheck check = spawnobj.GetComponent<PlacementCheck>();

            Building building = spawnobj.GetComponent<Building>();
            building.assignedHwid.Value = assignedHwid;
            building.health.Value = health;

            // The placement helper is removed on the server after spawning; clients remove their
            // copy through DestroyThis in SpawnBuildingClientRpc.
            if (check) Destroy(check);

            SpawnBuildingClientRpc(networkObject.NetworkObjectId, enableAnimator);
        }
    }

    /// <summary>
    /// Reruns the client-side building setup for an object that is already spawned, without
    /// instantiating anything.
    /// </summary>
    public static void SpawnBuildingJIP(ulong networkid, bool enableAnimator)
    {
        instance.SpawnBuildingJIPServerRpc(networkid, enableAnimator);
    }
    [ServerRpc(RequireOwnership = false)]
    void SpawnBuildingJIPServerRpc(ulong networkid, bool enableAnimator)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            SpawnBuildingClientRpc(networkid, enableAnimator);
        }
    }

    [ClientRpc]
    void SpawnBuildingClientRpc(ulong networkid, bool enableAnimator)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid];
            PlacementCheck check = networkObject.GetComponent<PlacementCheck>();
            Animator animator = networkObject.GetComponent<Animator>();
            VisionComponent vision = networkObject.GetComponent<VisionComponent>();

            Building building = networkObject.GetComponent<Building>();

            building.miniMapObject.SetActive(true);

            // The animator goes through Unity's implicit bool conversion, and & evaluates both
            // sides, so the animator is enabled only when it exists and enableAnimator is true.
            if (animator & enableAnimator) animator.enabled = true;
            if (check) check.DestroyThis();

            if (vision)
            {
                if ((string)building.assignedHwid.Value != (string)Player.instance.playerHwid.Value)
                {
                    vision.visionRange = 0;
                }
            }
        }
    }

    public static void SpawnOther(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, Color32 color, bool playBackwardsAnimation, float health)
    {
        instance.SpawnOtherServerRpc(prefabName, assignedHwid, position, rotation, color, playBackwardsAnimation, health);
    }
    [ServerRpc(RequireOwnership = false)]
    void SpawnOtherServerRpc(string prefabName, string assignedHwid, Vector3 position, Quaternion rotation, Color32 color, bool playBackwardsAnimation, float health)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            // This prefab is instantiated at the origin and gets its transform set after spawning.
            GameObject spawnobj = Instantiate(Resources.Load("Other/" + prefabName)) as GameObject;
            NetworkObject networkObject = spawnobj.GetComponent<NetworkObject>();
            if(!networkObject.IsSpawned) networkObject.Spawn(true);

            OtherBuilding buildingScript = spawnobj.GetComponent<OtherBuilding>();
            buildingScript.assignedHwid.Value = assignedHwid;
            buildingScript.health.Value = health;
            // playDefault chooses which animation PlayAnimation runs, so it has to be set before
            // that call on both branches.
            if (playBackwardsAnimation)
            {
                buildingScript.playDefault = false;
                buildingScript.PlayAnimation();
            }
            else
            {
                buildingScript.playDefault = true;
                buildingScript.PlayAnimation();
            }

            Animator animator = networkObject.GetComponent<Animator>();
            if (animator) animator.enabled = true;

            PlacementCheck check = spawnobj.GetComponent<PlacementCheck>();
            if (check) Destroy(check);
            
            AudioSource audioSource = spawnobj.GetComponent<AudioSource>();
            if (audioSource) audioSource.enabled = true;


            spawnobj.transform.position = position;
            spawnobj.transform.rotation = rotation;
            
            // This goes back through the ServerRpc even though it is already on the server, so the
            // color reaches every client through SetColorClientRpc.
            SetColor(networkObject.NetworkObjectId, color);

            SpawnOtherClientRpc(networkObject.NetworkObjectId);

            // Each object on crushableLayer within crushDistance gets physics, a random velocity
            // push of up to 1.5, loses its NavMeshObstacle, plays a crush sound and is destroyed
            // after 5 seconds. Resetting its layer to 0 keeps later crush queries from finding it
            // again. Each such object is assumed to have a Rigidbody.
            foreach (GameObject obj in Utilities.GetGameObjectsInRadius(position, buildingScript.crushDistance, crushableLayer))
            {
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.AddForce(Random.insideUnitSphere * 1.5f, ForceMode.VelocityChange);

                Destroy(obj.GetComponent<NavMeshObstacle>());
                Destroy(obj, 5);
                SpawnSound("Tree Crush", obj.transform.position, Quaternion.identity);
                obj.layer = 0;
            }
        }
    }

    [ClientRpc]
    void SpawnOtherClientRpc(ulong networkid)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid];
            OtherBuilding building = networkObject.GetComponent<OtherBuilding>();
            Animator animator = networkObject.GetComponent<Animator>();
            AudioSource audioSource = networkObject.GetComponent<AudioSource>();

            building.miniMapObject.SetActive(true);

            PlacementCheck check = networkObject.GetComponent<PlacementCheck>();
            // Clients drop their copy of the placement helper, just as the server does.
            if (check) Destroy(check);

            if (animator) animator.enabled = true;
            if (audioSource) audioSource.enabled = true;
        }
    }

    public static void SpawnEffect(string prefabName, Vector3 position, Quaternion rotation)
    {
        instance.SpawnEffectServerRpc(prefabName, position, rotation);
    }
    [ServerRpc(RequireOwnership = false)]
    void SpawnEffectServerRpc(string prefabName, Vector3 position, Quaternion rotation)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            SpawnEffectClientRpc(prefabName, position, rotation);
        }
    }

    [ClientRpc]
    void SpawnEffectClientRpc(string prefabName, Vector3 position, Quaternion rotation)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            // Effects are plain local instances on each client, not network objects, and nothing
            // here destroys them.
            Instantiate(Resources.Load("Effects/" + prefabName), position, rotation);

        }
    }

    public static void SpawnSound(string prefabName, Vector3 position, Quaternion rotation)
    {
        instance.SpawnSoundServerRpc(prefabName, position, rotation);
    }
    [ServerRpc(RequireOwnership = false)]
    void SpawnSoundServerRpc(string prefabName, Vector3 position, Quaternion rotation)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            SpawnSoundClientRpc(prefabName, position, rotation);
        }
    }

    [ClientRpc]
    void SpawnSoundClientRpc(string prefabName, Vector3 position, Quaternion rotation)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            // Sounds work like effects: each client creates its own local copy, loaded from the
            // Sounds folder.
            Instantiate(Resources.Load("Sounds/" + prefabName), position, rotation);
        }
    }

    public static void SetColor(ulong networkid, Color32 color)
    {
        instance.SetColorServerRpc(networkid, color);
    }
    [ServerRpc(RequireOwnership = false)]
    void SetColorServerRpc(ulong networkid, Color32 color)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            SetColorClientRpc(networkid, color);
        }
    }

    [ClientRpc]
    void SetColorClientRpc(ulong networkid, Color32 color)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsClient || NetworkManager.IsHost)
        {
            NetworkObject networkObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid];
            Unit unit = networkObject.GetComponent<Unit>();
            Building building = networkObject.GetComponent<Building>();
            OtherBuilding other = networkObject.GetComponent<OtherBuilding>();

            // GetComponentsInChildren also returns the root's own renderers.
            SkinnedMeshRenderer[] objectSM = networkObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            MeshRenderer[] objectMesh = networkObject.GetComponentsInChildren<MeshRenderer>();

            foreach (var mesh in objectSM)
            {
                // Reading .material gives each renderer its own material instance, so the tint
                // applies only to this object.
                mesh.material.SetColor("_Color", color);
            }

            foreach (MeshRenderer mesh in objectMesh)
            {
                mesh.material.SetColor("_Color", color);
            }

            if (unit)
            {
                // Minimap markers are tinted through _BaseColor, while the model renderers above
                // use _Color.
                unit.miniMapObject.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", color);
            }


            if (building)
            {

                building.miniMapObject.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", color);

                // For buildings that have this component, recoloring also deactivates every object
                // listed in meshObjects.
                DamageModelTest model = building.GetComponent<DamageModelTest>();

                if (model)
                {
                    foreach (GameObject obj in model.meshObjects)
                    {
                        obj.SetActive(false);
                    }
                }
            }

            if (other)
            {
                other.miniMapObject.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", color);
            }
        }
    }

    public static void DespawnObject(ulong networkid)
    {
        instance.DespawnObjectServerRpc(networkid);
    }
    [ServerRpc(RequireOwnership = false)]
    void DespawnObjectServerRpc(ulong networkid)
    {
        if(!NetworkManager.IsListening) return;

        if (NetworkManager.IsServer || NetworkManager.IsHost)
        {
            // Despawn(true) also destroys the GameObject. The indexer throws if the id is unknown
            // on the server.
            NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid].Despawn(true);
        }
    }
}
