/*
 * Main registers the scenes, loads `startup` and steps it once, then passes each console line to
 * Run until input ends or Run returns false. Run takes the first word as the command and the
 * trimmed text after it as one argument, so clip, button and object names may hold spaces.
 * Commands that change input (press, release, tap, mouse, click, gui) are followed by one frame so
 * their effect is seen. The frames, show and find commands and unknown words return without that
 * frame.
 */
using System;
using System.Linq;
using UnityEngine;
using pumpkin.display;

// The start: does the engine's part and no more. It registers the placeholder scenes, loads `startup`
// and runs frames, reading one input line between frames (see README.md).
public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        EngineHost.LoadLevel("startup");
        EngineHost.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Run(line))
                break;
        }
    }

    // Carries out one input line; false on `quit`.
    public static bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;
        // This is cut from the trimmed line rather than rebuilt from the words, so inner spaces
        // stay: "click  Menu Play" gives words[0] "click" and rest "Menu Play".
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "quit":
                return false;
            case "frames":
                EngineHost.Frames(int.Parse(words[1]));
                return true;
            case "press":
            case "release":
            case "tap":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                Input.SetKey(key, words[0] != "release");
                // A tap holds the key down for one frame here, then the frame after the switch
                // runs with the key up again.
                if (words[0] == "tap")
                {
                    EngineHost.Frame();
                    Input.SetKey(key, false);
                }
                break;
            case "mouse":
                Input.SetMousePosition(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0));
                break;
            case "click":
                if (!Stage().Click(rest))
                    Console.WriteLine("no visible clip " + rest);
                break;
            case "gui":
                EngineHost.PressedGuiButton = rest;
                break;
            case "show":
                Console.Write(Stage().Print());
                return true;
            case "find":
                Find(rest);
                return true;
            default:
                Console.WriteLine("unknown input: " + line);
                return true;
        }
        EngineHost.Frame();
        return true;
    }

    static Stage Stage()
    {
        return MovieClipOverlayCameraBehaviour.instance.stage;
    }

    static void Find(string name)
    {
        // Since false sorts before true, an active object of that name wins over an inactive one,
        // and ties keep the order AllGameObjects gives.
        GameObject go = EngineHost.AllGameObjects().Where(o => o.name == name).OrderBy(o => !o.activeInHierarchy).FirstOrDefault();
        if (go == null)
        {
            Console.WriteLine("no object " + name);
            return;
        }
        Console.WriteLine(go.name + " at " + go.transform.position + " rotation " + go.transform.rotation.eulerAngles + (go.activeInHierarchy ? " active" : " inactive"));
        foreach (Component c in go.GetComponents(typeof(Component)))
        {
            Behaviour b = c as Behaviour;
            Console.WriteLine("  " + c.GetType().Name + (b == null ? "" : b.enabled ? " enabled" : " disabled"));
        }
    }
}
