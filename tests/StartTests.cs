/*
 * Starts a fresh scene as host, then checks the host player's hwid and colour, the camera and HUD
 * singletons, and the host's own MCV, which is spawned at (0, 0, 5) and listed as selectable. It
 * then spawns a second player object for client 1 on the host and checks that the host's camera
 * stays in place.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time because they share singletons, and Play.Output swaps the global
/// Console.Out.
/// </summary>
public class StartTests
{
    [Fact]
    public void HostStartsAndSpawnsTheOwnedMcv()
    {
        Play.Start();

        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)Player.instance.playerHwid.Value);
        Assert.NotEqual(Color.clear, Player.instance.playerColor.Value);
        Assert.NotNull(PlayerCamera.instance);
        Assert.NotNull(UI_PlayerHUD.instance);
        AlliesMCV mcv = Object.FindObjectOfType<AlliesMCV>();
        Assert.True(mcv.NetworkObject.IsSpawned);
        Assert.Equal((string)Player.instance.playerHwid.Value, (string)mcv.assignedHwid.Value);
        Assert.Contains(mcv, PlayerSelectionController.instance.avaliableUnits);
        Assert.Equal(new Vector3(0, 0, 5), mcv.transform.position);

        // A second player joins: its object on the host keeps the host's camera in place
        PlayerCamera camera = PlayerCamera.instance;
        NetworkObject joined = Object.Instantiate(NetworkManager.Singleton.PlayerPrefab).GetComponent<NetworkObject>();
        // Client id 1 is a second player. The short wait lets the new object run before the camera
        // checks.
        joined.SpawnAsPlayerObject(1);
        Play.Run("wait 2");
        Assert.Same(camera, PlayerCamera.instance);
        Assert.False(joined.GetComponentInChildren<Camera>().enabled);
    }
}
