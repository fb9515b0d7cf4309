using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
    }
}
