// The start: does the engine's part. It registers the two scenes, loads the main menu and runs
// frames from the commands typed on standard input. An optional first argument seeds Random.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

if (args.Length > 0)
    UnityEngine.Random.InitState(int.Parse(args[0]));

Scenes.Register();
SceneManager.LoadScene("MainMenu");
Commands.Frames(0f);

string line;

while (!Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
    Commands.Execute(line);
