/*
 * Switches between the allies production and infantry panels, paints its panels in the local
 * player's colour once that player is ready, and forwards clicks and build events to the panel
 * that handles them.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class UI_ProductionTab : NetworkBehaviour
{

    [Header("Data")]
    [SerializeField] private List<Image> panelsToPaint = new List<Image>();

    [Header("Allies References")]
    [SerializeField] private GameObject alliesProduction;
    [SerializeField] private GameObject alliesInfantry;

    public UI_AlliesProductionTab alliesProductionTab;
    public UI_AlliesInfantryTab alliesInfantryTab;

    private IEnumerator Start()
    {
        // Painting waits until the player exists and its playerHwid value is non-empty before
        // reading playerColor.
        yield return new WaitUntil(() => Player.instance != null);
        yield return new WaitUntil(() => Player.instance.playerHwid.Value != "");

        foreach (var panel in panelsToPaint)
        {
            // Colours are applied once; later changes to playerColor are not picked up here.
            panel.color = Player.instance.playerColor.Value;
        }
    }

    public void CloseAllUI()
    {
        alliesProduction.SetActive(false);
        alliesInfantry.SetActive(false);
    }

    public void AlliesProductionTab(Building building)
    {
        alliesProduction.SetActive(true);
        alliesProductionTab.InitUI(building);
    }

    public void AlliesInfantryTab(Building building)
    {
        alliesInfantry.SetActive(true);
        alliesInfantryTab.InitUI(building);
    }

    /// <summary>
    /// Only index 0, the allies production tab, is handled; any other index does nothing.
    /// </summary>
    public void BuildingPlaced(int index)
    {
        // Allies Production
        if (index == 0)
        {
            alliesProductionTab.BuildingPlaced();
        }
    }

    public void Completed(int index)
    {
        // Allies Production
        if (index == 0)
        {
            alliesProductionTab.Completed();
        }
    }

    public void MouseClick(int state)
    {
        // Allies Production
        if (alliesProduction.activeSelf)
        {
            alliesProductionTab.MouseClick(state);
        }
        else if (alliesInfantry.activeSelf)
        {
            alliesInfantryTab.MouseClick(state);
        }
    }
}
