using Unity.Netcode;
using UnityEngine;

public class GameMultiplayerManager : NetworkBehaviour
{
    public static GameMultiplayerManager instance;

    [Header("Data")]
    public NetworkVariable<float> serverFps = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    private void Start()
    {
        instance = this;
    }

    private void Update()
    {
        if (IsServer)
        {
            serverFps.Value = Mathf.Round(1f / Time.unscaledDeltaTime);
        }
    }
}
