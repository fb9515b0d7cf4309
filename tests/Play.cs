using System;
using System.IO;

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
    public static string Run(string commands)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            foreach (string line in commands.Split('\n')) Commands.Run(line);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
