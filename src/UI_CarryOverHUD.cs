/*
 * Overlays diagnostic text that survives scene loads. Start writes the build version once. Each
 * frame it writes the local player's FPS, ping and RPC ping and the server's FPS, each wrapped in
 * a TextMeshPro colour tag picked by fixed thresholds. The shared color field is overwritten
 * before each line is written, so every value's colour depends only on its own thresholds.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class UI_CarryOverHUD : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] private TextMeshProUGUI versionT;
    [SerializeField] private TextMeshProUGUI fpsT;
    [SerializeField] private TextMeshProUGUI serverFPST;
    [SerializeField] private TextMeshProUGUI pingT;
    [SerializeField] private TextMeshProUGUI rpcPingT;

    [SerializeField] private string versionExtra;

    private string color = "";

    private void Start()
    {
        // Don't destroy UI
        DontDestroyOnLoad(this);

        // Update version stuff
        versionT.text = string.Format("{0} [{1} - {2}]", Application.version, Application.unityVersion, versionExtra);
    }

    private void Update()
    {
        // Client stuff
        if (Player.instance != null)
        {
            // FPS
            float fps = Player.instance.fps;
            // Higher is better: 30 or less is red, above 30 but under 60 is yellow, and 60 or more
            // is green, so 45 FPS shows yellow.
            if (fps <= 30)
            {
                color = "#FF0000";
            }
            else if (fps > 30 && fps < 60)
            {
                color = "#FFFF00";
            }
            else if (fps >= 60)
            {
                color = "#00FF00";
            }

            fpsT.text = string.Format("FPS: <color={0}>{1}</color>", color, fps);

            // Ping
            float ping = Player.instance.ping;
            // The thresholds are reversed for latency: 100 ms or less is green, under 300 is
            // yellow, and 300 or more is red.
            if (ping <= 100)
            {
                color = "#00FF00";
            }
            else if (ping > 100 && ping < 300)
            {
                color = "#FFFF00";
            }
            else if (ping >= 300)
            {
                color = "#FF0000";
            }

            pingT.text = string.Format("Ping: <color={0}>{1}</color>ms", color, ping);

            // RPC Ping
            float rpcPing = Mathf.Round(Player.instance.rpcPing);
            if (rpcPing <= 100)
            {
                color = "#00FF00";
            }
            else if (rpcPing > 100 && rpcPing < 300)
            {
                color = "#FFFF00";
            }
            else if (rpcPing >= 300)
            {
                color = "#FF0000";
            }

            rpcPingT.text = string.Format("RPC Ping: <color={0}>{1}</color>ms", color, rpcPing);
        }

        // Server Stuff
        if (GameMultiplayerManager.instance != null)
        {
            float serverFps = GameMultiplayerManager.instance.serverFps.Value;
            // The server scale uses 55 rather than 60 for green, while the text still shows the
            // value out of 60.
            if (serverFps <= 30)
            {
                color = "#FF0000";
            }
            else if (serverFps > 30 && serverFps < 55)
            {
                color = "#FFFF00";
            }
            else if (serverFps >= 55)
            {
                color = "#00FF00";
            }

            serverFPST.text = string.Format("Server FPS: <color={0}>{1}</color>/60", color, serverFps);
        }
        else
        {
            // Shown whenever the manager instance is absent.
            serverFPST.text = "Server FPS: Not currently in a game.";
        }
    }
}
