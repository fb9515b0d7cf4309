using System.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Starts the game: the host in a local game, then the local player's starting MCV.
/// </summary>
public class GameStart : MonoBehaviour
{
    public static GameStart instance;

    [Header("Settings")]
    public bool localGame;

    [Header("References")]
    [SerializeField] private Transform spawnPoint;

    private IEnumerator Start()
    {
        instance = this;

        if (localGame)
        {
            NetworkManager.Singleton.StartHost();
        }

        // Wait until the local player has its hwid and colour
        yield return new WaitUntil(() => Player.instance != null && Player.instance.playerHwid.Value != "" && Player.instance.playerColor.Value != Color.clear);

        Rpcs.SpawnUnit("Allies MCV", (string)Player.instance.playerHwid.Value, spawnPoint.position, spawnPoint.rotation, 100, NetworkManager.Singleton.LocalClientId);
    }
}
