using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local player's HUD: the selection panel, the attack tooltip and the formation information,
/// and the production tab of a selected building.
/// </summary>
public class UI_PlayerHUD : MonoBehaviour
{
    public static UI_PlayerHUD instance;

    [Header("References")]
    public GameObject attackTooltip;
    public GameObject formationInformation;

    [Header("Selection")]
    [SerializeField] private GameObject selectionPanel;
    [SerializeField] private TextMeshProUGUI selectedNameText;
    [SerializeField] private Image abilityImage;

    [Header("Production")]
    [SerializeField] private UI_ProductionTab productionTab;

    private void Start()
    {
        // The HUD is a child of the player object; only the local player's HUD is the instance
        if (GetComponentInParent<Player>().IsLocalPlayer)
        {
            instance = this;
        }
    }

    public void InitSelectedUI(Unit unit, Building building, bool showAbility)
    {
        selectionPanel.SetActive(true);

        if (unit != null)
        {
            selectedNameText.text = unit.unitName;
            abilityImage.sprite = unit.abilityImage;
        }

        if (building != null)
        {
            selectedNameText.text = building.buildingName;
            abilityImage.sprite = building.abilityImage;

            // Open the building's production tab
            productionTab.CloseAllUI();

            if (building.buildingType == BuildingType.Production)
                productionTab.AlliesProductionTab(building);

            if (building.buildingType == BuildingType.Infantry)
                productionTab.AlliesInfantryTab(building);
        }

        abilityImage.gameObject.SetActive(showAbility);
    }

    public void DeInitSelectedUI(bool state)
    {
        // Tabs stay open, since a click on a tab ends in a deselect
        selectionPanel.SetActive(false);
    }
}
