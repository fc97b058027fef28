// The start: does the engine's part (Unity is not here) and no more. It lays out the main scene's
// root objects that are in the build so far, leaves the command line to the code
// (Environment.GetCommandLineArgs), and runs frames until the code quits, or for the frames or
// seconds given with --frames N / --seconds S.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = int.MaxValue;
        double seconds = double.PositiveInfinity;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--frames") frames = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
            if (args[i] == "--seconds") seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
        }

        EngineLoop.Init();
        var scripts = typeof(CameraMove).Assembly;
        EngineLoop.RunInitializeOnLoadMethods(scripts, beforeSceneLoad: true);
        MainScene.Build();
        EngineLoop.RunInitializeOnLoadMethods(scripts, beforeSceneLoad: false);

        var clock = System.Diagnostics.Stopwatch.StartNew();
        int frame = 0;
        for (; frame < frames && clock.Elapsed.TotalSeconds < seconds && !EngineLoop.QuitRequested; frame++)
            EngineLoop.RunFrame();
        Console.WriteLine($"[Host] {frame} frames run, game time {Time.time:0.00} s, quit requested: {EngineLoop.QuitRequested}");
        return 0;
    }
}
