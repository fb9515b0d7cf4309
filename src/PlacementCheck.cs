using System.Linq;
using UnityEngine;

/// <summary>
/// Tells the building controller whether this footprint is free of anything on the blocking
/// layers.
/// </summary>
public class PlacementCheck : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private LayerMask blockingMask;
    [SerializeField] private float radius;

    private void Update()
    {
        // Its own colliders aside
        Collider[] ownColliders = GetComponentsInChildren<Collider>();

        bool canPlace = true;
        foreach (Collider collider in Physics.OverlapSphere(transform.position, radius, blockingMask))
        {
            if (!ownColliders.Contains(collider))
            {
                canPlace = false;
                break;
            }
        }

        PlayerBuildingController.instance.canPlace = canPlace;
    }

    public void DestroyThis()
    {
        Destroy(this);
    }
}
