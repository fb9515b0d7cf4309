using System;
using System.IO;
using System.Linq;
using Unity.Netcode;

// Drives the example's scene as a player would.
public static class Play
{
    // A new scene, run until the host is up and the starting MCV has spawned.
    public static void Start()
    {
        Scene.Build();
        Commands.Run("wait 120");
    }

    // Runs the commands, one a line, and returns what they printed.
    public static string Run(string commands) => Output(() =>
    {
        foreach (string line in commands.Split('\n')) Commands.Run(line);
    });

    // What a call prints.
    public static string Output(Action call)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            call();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    // The object spawned last.
    public static NetworkObject Last() => NetworkManager.Singleton.SpawnManager.SpawnedObjects.Values.OrderBy(n => n.NetworkObjectId).Last();
}
