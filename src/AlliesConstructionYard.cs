using UnityEngine;

public class AlliesConstructionYard : Building
{
    [Header("Allies Construction Yard")]
    public GameObject piecesParent;
}
