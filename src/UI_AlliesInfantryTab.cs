using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives an infantry building's menu: queues and cancels Peacekeepers and shows the training
/// timer.
/// </summary>
public class UI_AlliesInfantryTab : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float alliesPeacekeeperTime = 5f;

    [Header("GameObject References")]
    [SerializeField] private GameObject alliesPeacekeeperObject;

    [Header("Image References")]
    [SerializeField] private Image alliesPeacekeeperImage;

    [Header("Timer Panel References")]
    [SerializeField] private Image alliesPeacekeeperTimer;

    private Building building;

    private void Start()
    {
        alliesPeacekeeperImage.color = Pointers.enabledUIColor;
        alliesPeacekeeperTimer.color = Pointers.normalTimerColor;
    }

    private void Update()
    {
        // The timer fills from the time left on the one in training
        if (building != null)
        {
            if (building.currentlyBuilding.Value)
            {
                alliesPeacekeeperTimer.fillAmount = building.timeLeftToBuild.Value / alliesPeacekeeperTime;
            }
            else
            {
                alliesPeacekeeperTimer.fillAmount = 0f;
            }
        }
    }

    public void InitUI(Building building)
    {
        this.building = building;
    }

    /// <summary>
    /// state 0 is the left button and 1 the right.
    /// </summary>
    public void MouseClick(int state)
    {
        List<GameObject> raycastedObjects = Utilities.RaycastMouse();

        // Allies Peacekeeper
        if (raycastedObjects[0] == alliesPeacekeeperObject || raycastedObjects[0] == alliesPeacekeeperTimer.gameObject)
        {
            if (state == 0) // Left mouse button, queue one
            {
                building.StartProductionQueue(NetworkManager.Singleton.LocalClientId, "Allies Peacekeeper", alliesPeacekeeperTime, 1);
                PlayerSoundController.instance.PlaySound(4, true);
            }
            else if (state == 1) // Right mouse button, cancel one
            {
                building.CancelProduction(true, "Allies Peacekeeper", alliesPeacekeeperTime, false);
                PlayerSoundController.instance.PlaySound(2, true);
            }
        }
    }
}
