using System.Collections;
using UnityEngine;

/// <summary>
/// The infantry building: trains its production queue one by one at its spawn point.
/// </summary>
public class AlliesBarracks : Building
{
    [Header("Allies Barracks")]
    [SerializeField] private Transform spawnPoint;

    public override IEnumerator BuildTick(ulong clientid, int completedIndex)
    {
        // A cancel removes an entry between steps, and stops this tick when the queue empties
        while (productionQueuePrefab.Count > 0)
        {
            string prefabName = productionQueuePrefab[0];
            producingPrefab.Value = prefabName;
            timeLeftToBuild.Value = productionQueueTime[0];

            while (timeLeftToBuild.Value > 0)
            {
                yield return null;

                // If we are on hold - don't build
                if (!onHold.Value)
                {
                    timeLeftToBuild.Value -= Time.deltaTime;
                }
            }

            Rpcs.SpawnUnit(prefabName, (string)assignedHwid.Value, spawnPoint.position, spawnPoint.rotation, 100, clientid);

            if (productionQueuePrefab.Count > 0)
            {
                productionQueuePrefab.RemoveAt(0);
                productionQueueTime.RemoveAt(0);
            }
        }

        // Queue done
        producingPrefab.Value = "";
        timeLeftToBuild.Value = 0;
        currentlyBuilding.Value = false;
        buildTick = null;
    }
}
