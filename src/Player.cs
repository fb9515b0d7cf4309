/*
 * Publishes the local player's device identifier and a colour through network variables that
 * everyone reads and only the owner writes, and measures frame rate and two pings. All of it runs
 * only on the local player's copy. Start fills the variables, makes that copy the static instance,
 * and starts a loop. Every pingInterval seconds, that loop sends its own clock reading to the
 * server, which echoes it back to the owner alone for the RPC round trip.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The player object: the local player's hwid and colour, its HUD's production tab, and the
/// frame rate and pings the carry-over HUD shows.
/// </summary>
public class Player : NetworkBehaviour
{
    public static Player instance;

    [Header("Data")]
    public NetworkVariable<NetworkString> playerHwid = new NetworkVariable<NetworkString>(default(NetworkString), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<Color> playerColor = new NetworkVariable<Color>(Color.clear, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [Header("References")]
    public UI_ProductionTab productionTab;

    [Header("Stats")]
    public float fps;
    public float ping;
    public float rpcPing;

    [Header("Settings")]
    [SerializeField] private float pingInterval = 1f;

    // Player colours, picked by owner client id
    private static readonly Color[] playerColors =
    {
        new Color(0.2f, 0.4f, 1f, 1f),
        new Color(1f, 0.2f, 0.2f, 1f),
        new Color(0.2f, 0.8f, 0.2f, 1f),
        new Color(1f, 0.85f, 0.2f, 1f),
        new Color(0.7f, 0.3f, 1f, 1f),
        new Color(1f, 0.55f, 0.1f, 1f)
    };

    private void Start()
    {
        if (IsLocalPlayer)
        {
            playerHwid.Value = SystemInfo.deviceUniqueIdentifier;
            // Colours repeat every six clients, so owner id 7 gives 7 % 6 = 1, the second entry.
            playerColor.Value = playerColors[OwnerClientId % (ulong)playerColors.Length];

            instance = this;

            StartCoroutine(PingTick());
        }
    }

    private void Update()
    {
        if (IsLocalPlayer)
        {
            // Taken from one frame's unscaled delta, so a 0.02 s frame reads 50.
            fps = Mathf.Round(1f / Time.unscaledDeltaTime);
            ping = NetworkManager.Singleton.NetworkConfig.NetworkTransport.GetCurrentRtt(NetworkManager.ServerClientId);
        }
    }

    private IEnumerator PingTick()
    {
        while (true)
        {
            PingServerRpc(Time.realtimeSinceStartup);

            yield return new WaitForSeconds(pingInterval);
        }
    }

    [ServerRpc]
    private void PingServerRpc(float sentTime)
    {
        // Only the owner, whose clock gave sentTime, receives the reply.
        ClientRpcParams clientRpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { OwnerClientId }
            }
        };

        PongClientRpc(sentTime, clientRpcParams);
    }

    [ClientRpc]
    private void PongClientRpc(float sentTime, ClientRpcParams clientRpcParams = default)
    {
        // The time is the sender's own, so the round trip is measured on one clock
        rpcPing = (Time.realtimeSinceStartup - sentTime) * 1000f;
    }
}
