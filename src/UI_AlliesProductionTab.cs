/*
 * Drives a production panel with three building slots. Start tints each slot's icon by its enable
 * flag. Update refreshes the active timer's fill and shows a tooltip that follows the cursor.
 * MouseClick turns left and right clicks into start, place, resume, hold or cancel actions on the
 * bound Building. InitUI must run first, since it clears all timers and stores the Building that
 * the click and update logic reads. currentTimer and buildTime are set when barracks production
 * starts, and the FlashPanel coroutine kept in flashTimer repeats on currentTimer until
 * BuildingPlaced or a cancel stops it.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class UI_AlliesProductionTab : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool enableAlliesPowerplant = true;
    [SerializeField] private bool enableAlliesBarracks = true;
    [SerializeField] private bool enableAlliesRefinery = true;

    [Header("GameObject References")]
    [SerializeField] private GameObject alliesPowerplantObject;
    [SerializeField] private GameObject alliesBarracksObject;
    [SerializeField] private GameObject alliesRefineryObject;

    [Header("Image References")]
    [SerializeField] private Image alliesPowerplantImage;
    [SerializeField] private Image alliesBarracksImage;
    [SerializeField] private Image alliesRefineryImage;

    [Header("Timer Panel References")]
    [SerializeField] private Image alliesPowerPlantTimer;
    [SerializeField] private Image alliesBarracksTimer;
    [SerializeField] private Image alliesRefineryTimer;

    [Header("Tooltips")]
    [SerializeField] private float tooltipXOffset;
    [SerializeField] private float tooltipYOffset;
    [SerializeField] private GameObject alliesBarracksTooltip;

    /// <summary>
    /// Handle of the running FlashPanel coroutine, kept so BuildingPlaced and a right-click cancel
    /// can stop it.
    /// </summary>
    private Coroutine flashTimer;
    private Building building;
    /// <summary>
    /// Timer image of the slot currently producing; AlliesBarracks sets it and a cancel clears it.
    /// Update, the click checks and FlashPanel all use it.
    /// </summary>
    private Image currentTimer;
    /// <summary>
    /// Full duration passed to StartProduction, reused as the divisor for the timer fill.
    /// </summary>
    private float buildTime;

    private GameObject currentTooltip;

    private void Start()
    {
        if (enableAlliesPowerplant) { alliesPowerplantImage.color = Pointers.enabledUIColor; }
        else { alliesPowerplantImage.color = Pointers.disabledUIColor; }

        if (enableAlliesBarracks) { alliesBarracksImage.color = Pointers.enabledUIColor; }
        else { alliesBarracksImage.color = Pointers.disabledUIColor; }

        if (enableAlliesRefinery) { alliesRefineryImage.color = Pointers.enabledUIColor; }
        else { alliesRefineryImage.color = Pointers.disabledUIColor; }
    }

    private void Update()
    {
        // Update the timer's progress from the remaining build time
        if (building != null && currentTimer != null && building.isReady.Value == false)
        {
            // Fill is the value of timeLeftToBuild over the full build time, so with buildTime 10
            // and a value of 4 the fill is 0.4.
            currentTimer.fillAmount = building.timeLeftToBuild.Value / buildTime;
        }

        // Tooltip
        List<GameObject> raycastedObjects = Utilities.RaycastMouse();
        // Only the topmost hit, index 0, decides which slot is being hovered.
        if (raycastedObjects.Count > 0)
        {
            // Allies Powerplant
            if (raycastedObjects[0] == alliesPowerplantObject && enableAlliesPowerplant)
            {
                // The powerplant has no tooltip, so hovering it only hides whatever tooltip was
                // showing.
                if (currentTooltip != null) { currentTooltip.SetActive(false); currentTooltip = null; }
            }
            // Allies Barracks
            else if (raycastedObjects[0] == alliesBarracksObject && enableAlliesBarracks)
            {
                // The barracks tooltip is the only one ever shown; it stays active until a later
                // hit on another object hides it.
                alliesBarracksTooltip.SetActive(true);
                currentTooltip = alliesBarracksTooltip;
            }
            // Allies Refinery
            else if (raycastedObjects[0] == alliesRefineryObject && enableAlliesRefinery)
            {
                // The refinery also has no tooltip, so hovering it only hides the current one.
                if (currentTooltip != null) { currentTooltip.SetActive(false); currentTooltip = null; }
            }
            else
            {
                if (currentTooltip != null)
                {
                    currentTooltip.SetActive(false);
                    currentTooltip = null;
                }
            }
        }

        // Move to cursor if currentTooltip is not null
        if (currentTooltip != null)
        {
            // The offsets are subtracted from the mouse position, so positive values place the
            // tooltip left of and below the cursor.
            currentTooltip.transform.position = new Vector3(Input.mousePosition.x - tooltipXOffset, Input.mousePosition.y - tooltipYOffset, Input.mousePosition.z);
        }
    }

    public void InitUI(Building building)
    {
        // Clears all three timer fills and colours before the new building is bound.
        ResetTimers();
        this.building = building;

        // If building is ready, start the flash panel
        if (building.isReady.Value == true)
        {
            // A building that is already ready starts flashing at once, the same as when Completed
            // is called.
            flashTimer = StartCoroutine(FlashPanel());
        }
    }

    /// <summary>
    /// state 0 is the left button and 1 the right.
    /// </summary>
    public void MouseClick(int state)
    {
        // Every branch below compares only the topmost hit against a timer image.
        List<GameObject> raycastedObjects = Utilities.RaycastMouse();

        if (state == 0) // Left mouse button
        {
            // If building is ready and it's the level 1 timer
            if (building.isReady.Value == true && raycastedObjects[0] == currentTimer.gameObject)
            {
                // Left-clicking a ready timer hands the building's produced prefab to the
                // placement ghost.
                PlayerBuildingController.instance.InitGhost(building.producingPrefab.Value);
            }

            // If building is onHold and it's the level 1 timer, resume production
            else if (building.onHold.Value == true && raycastedObjects[0] == currentTimer.gameObject)
            {
                // Resuming goes through a server RPC, so onHold changes only once the server
                // applies it.
                building.SetOnHoldStateServerRpc(false);
                PlayerSoundController.instance.PlaySound(0, true);
            }

            // If building is not in production and it's the barracks timer, start production
            else if (raycastedObjects[0] == alliesBarracksTimer.gameObject && building.currentlyBuilding.Value == false)
            {
                // Barracks production starts only when the building has nothing in production.
                AlliesBarracks();
            }
        }
        else if (state == 1) // Right mouse button
        {
            // If the building's production is in progress and it's the level 1 timer, hold production
            if (building.currentlyBuilding.Value == true && building.onHold.Value == false && building.isReady.Value == false && raycastedObjects[0] == currentTimer.gameObject)
            {
                // Holding needs a running, unfinished production that is not already held, so a
                // right click on an idle timer falls through.
                building.SetOnHoldStateServerRpc(true);
                PlayerSoundController.instance.PlaySound(3, true);
            }
            // If the building is on hold or complete and it's the level 1 timer, cancel production
            else if (building.onHold.Value == true || building.isReady.Value == true)
            {
                if (raycastedObjects[0] == currentTimer.gameObject)
                {
                    // Cancels a held or ready production, then stops the flash and unbinds the
                    // timer so Update and the click checks no longer act on it.
                    building.CancelProduction(false, "", 0f, false);
                    PlayerSoundController.instance.PlaySound(2, true);

                    if (flashTimer != null)
                    {
                        StopCoroutine(flashTimer);
                        flashTimer = null;
                    }

                    if (currentTimer != null)
                    {
                        currentTimer.fillAmount = 0f;
                        currentTimer = null;
                    }

                    // Returning here keeps the check below from also cancelling an in-progress
                    // placement.
                    return;
                }
            }


            // If the cursor is currently placing a building down, cancel the placement
            if (building.isReady.Value == true && PlayerBuildingController.instance.buildMode == true)
            {
                // Reached when a right click on a ready building lands outside its timer while the
                // ghost is being placed.
                PlayerBuildingController.instance.CancelPlacement();
            }
        }
    }

    private void AlliesBarracks()
    {
        // Binding the barracks timer here is what lets Update, FlashPanel and the timer-click
        // checks act on it later.
        currentTimer = alliesBarracksTimer;
        alliesBarracksTimer.color = Pointers.normalTimerColor;
        buildTime = 10;
        if (Application.isEditor)
        {
            // In the editor the build takes 0.1 seconds instead of 10, so production finishes
            // almost at once.
            buildTime = 0.1f;
        }
        building.StartProduction(NetworkManager.Singleton.LocalClientId, "Allies Barracks Build", buildTime, 0);
        PlayerSoundController.instance.PlaySound(0, true);
    }

    public void BuildingPlaced()
    {
        if (currentTimer != null) { currentTimer.fillAmount = 0f; }
        // Clears the fill and stops the flash, then tells the server through an RPC that the
        // building is no longer ready.
        if (flashTimer != null) { StopCoroutine(flashTimer); flashTimer = null; }
        building.SetReadyStateServerRpc(false);
    }

    public void Completed()
    {
        // Starts the endless flash on currentTimer; only BuildingPlaced or a right-click cancel
        // stops it.
        flashTimer = StartCoroutine(FlashPanel());
        PlayerSoundController.instance.PlaySound(1, true);
    }

    IEnumerator FlashPanel()
    {
        // Each loop is one two-second cycle: a full fill in the flash colour for a second, then
        // the normal colour for a second.
        while (true)
        {
            // Set the fill amount to 1 and change the color
            currentTimer.fillAmount = 1;
            currentTimer.color = Pointers.timerFlash;

            // Wait a bit and change the color back
            yield return new WaitForSeconds(1);
            currentTimer.color = Pointers.normalTimerColor;

            // Wait a bit to repeat
            yield return new WaitForSeconds(1);
        }
    }

    public void ResetTimers()
    {
        // Resets every slot to empty and the normal colour, not just the current one; flashTimer
        // is not touched here.
        alliesPowerPlantTimer.fillAmount = 0f;
        alliesBarracksTimer.fillAmount = 0f;
        alliesRefineryTimer.fillAmount = 0f;

        alliesPowerPlantTimer.color = Pointers.normalTimerColor;
        alliesBarracksTimer.color = Pointers.normalTimerColor;
        alliesRefineryTimer.color = Pointers.normalTimerColor;
    }
}
