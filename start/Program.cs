using System;
using UnityEngine;

// The start: does the engine's part and no more. It registers the placeholder scenes, loads `startup`
// and runs frames, reading one input line between frames.
public static class Program
{
    public static void Main(string[] args)
    {
        EngineHost.RegisterScene("startup", () => { });
        EngineHost.LoadLevel("startup");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "quit")
                break;
            if (words[0] == "frames")
                EngineHost.Frames(int.Parse(words[1]));
        }
    }
}
