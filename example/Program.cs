using System;

// The start: builds the scene, then runs a player's typed commands, one a line.
Scene.Build();
string line;
while (!UnityEngine.Application.isQuitting && (line = Console.ReadLine()) != null)
{
    Commands.Run(line);
}
