// Starts Ball Catch: the first argument may name the platform (Android, WindowsPlayer, WindowsEditor, WebGLPlayer).
using System;
using UnityEngine;

if (args.Length > 0) Application.platform = Enum.Parse<RuntimePlatform>(args[0]);
var scene = new Scene();
Console.WriteLine(scene.Screen());
string line;
while (!Application.quitting && (line = Console.ReadLine()) != null)
{
    scene.Run(line);
    Console.WriteLine(scene.Screen());
}
// Sends OnApplicationQuit to every behaviour, so the game saves its prefs here.
Player.Quit();
