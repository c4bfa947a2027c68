// Stand-in for Unity's player (the host program): it loads the first scene (one GameObject with the game's
// GameManager), runs the engine's player loop at a fixed frame rate, and acts as the player's eyes and hand
// through commands typed on standard input, executed between frames. The engine's log goes to standard error.
//
//   windows                      the open windows (children of the UI root), with the panels on them
//   state                        the state machine's current state
//   show PATH [DEPTH]            a window's or widget's tree: texts, input texts, toggles, sliders, sprites, inactive ones,
//                                moved, turned and scaled ones
//   click PATH                   press and release the pointer on a widget
//   type PATH TEXT...            type TEXT into an input field and end the edit
//   toggle PATH [on|off]         click a toggle (only when it is not already in the asked state)
//   drag PATH DX DY [SECONDS]    press on a widget (a joystick), move by DX,DY pixels, hold SECONDS, release
//   key KEYCODE [SECONDS]        press a key (UnityEngine.KeyCode name) for SECONDS (one frame by default)
//   wait SECONDS                 let the game run
//   quit                         end the program (so does the end of the input)
// A PATH is a window name followed by widget names: LoginPanel/StartBtn.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    const float FrameTime = 1f / 30f;

    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double nextFrameAt;
    static bool quit;

    static int Main()
    {
        // The first scene: the boot object with the game manager.
        new GameObject("GameManager").AddComponent<GameManager>();

        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        while (!quit && !EngineHost.quitRequested)
        {
            string line;
            if (commands.TryTake(out line)) Execute(line.Trim());
            else Frame();
        }
        return 0;
    }

    // One frame of the player loop, paced to the frame rate.
    static void Frame()
    {
        double wait = nextFrameAt - clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        nextFrameAt = Math.Max(nextFrameAt, clock.Elapsed.TotalSeconds - FrameTime) + FrameTime;
        EngineHost.Step(FrameTime);
    }

    static void RunFor(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime));
        for (int i = 0; i < frames; i++) Frame();
    }

    static void Execute(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        Console.WriteLine("> " + line);
        string[] args = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (args[0])
            {
                case "windows": Windows(); break;
                case "state": Console.WriteLine(GameManager.instance.stateMachine.currentState?.GetType().Name ?? "(none)"); break;
                case "show": Show(Find(args[1]), args.Length > 2 ? int.Parse(args[2]) : int.MaxValue); break;
                case "click": Console.WriteLine(PointerInput.Click(Find(args[1])) ? "clicked" : "pressed (nothing took the click)"); Frame(); break;
                case "type": TypeText(Find(args[1]), TextArgument(line)); Frame(); break;
                case "toggle": Toggle(Find(args[1]), args.Length > 2 ? args[2] : null); Frame(); break;
                case "drag": Drag(Find(args[1]), Number(args[2]), Number(args[3]), args.Length > 4 ? Number(args[4]) : 0f); break;
                case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), args[1], true), args.Length > 2 ? Number(args[2]) : 0f); break;
                case "wait": RunFor(Number(args[1])); break;
                case "quit": quit = true; break;
                default: Console.WriteLine("unknown command: " + args[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.WriteLine("bad command: " + e.Message);
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
        }
    }

    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // What follows the command and its path, spaces kept.
    static string TextArgument(string line)
    {
        string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length > 2 ? parts[2] : "";
    }

    // The UI root's children: the windows, top one last.
    static Transform UIRoot { get { return UIWindowManager.instance.m_uiRoot.transform; } }

    static void Windows()
    {
        Transform root = UIRoot;
        for (int i = 0; i < root.childCount; i++)
        {
            GameObject go = root.GetChild(i).gameObject;
            if (go.GetComponent<UIWindow>() == null) continue;
            var panels = new StringBuilder();
            foreach (UIComponent c in go.GetComponents<UIComponent>()) panels.Append(' ').Append(c.GetType().Name);
            Console.WriteLine(go.name + (go.activeSelf ? "" : " (hidden)") + " :" + panels);
        }
    }

    // A window (the top one of that name) or a root object, then widgets by name.
    static GameObject Find(string path)
    {
        int slash = path.IndexOf('/');
        string first = slash < 0 ? path : path.Substring(0, slash);
        Transform start = null;
        Transform root = UIRoot;
        for (int i = root.childCount - 1; i >= 0 && start == null; i--)
        {
            if (root.GetChild(i).name == first) start = root.GetChild(i);
        }
        if (start == null)
        {
            // "Name#2": the second root object of that name
            int hash = first.LastIndexOf('#');
            int nth = hash > 0 ? int.Parse(first.Substring(hash + 1)) : 1;
            if (hash > 0) first = first.Substring(0, hash);
            foreach (GameObject go in EngineHost.GetRootGameObjects())
            {
                if (go.name == first && --nth == 0) { start = go.transform; break; }
            }
        }
        Transform t = start == null ? null : slash < 0 ? start : start.Find(path.Substring(slash + 1));
        if (t == null) throw new ArgumentException("no such widget: " + path);
        return t.gameObject;
    }

    static void Show(GameObject go, int depth)
    {
        Show(go.transform, 0, depth);
    }

    static void Show(Transform t, int level, int depth)
    {
        GameObject go = t.gameObject;
        var sb = new StringBuilder(new string(' ', level * 2)).Append(go.name);
        if (!go.activeSelf) sb.Append(" (inactive)");
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb is GameObjectInventory) continue;
            if (mb is Text) sb.Append(" Text=\"").Append(((Text)mb).text).Append('"');
            else if (mb is InputField) sb.Append(" InputField=\"").Append(((InputField)mb).text).Append('"');
            else if (mb is UnityEngine.UI.Toggle) sb.Append(" Toggle=").Append(((UnityEngine.UI.Toggle)mb).isOn ? "on" : "off");
            else if (mb is Slider) sb.Append(" Slider=").Append(((Slider)mb).value.ToString(CultureInfo.InvariantCulture));
            else if (mb is Image && ((Image)mb).fillAmount < 1f) sb.Append(" Fill=").Append(((Image)mb).fillAmount.ToString(CultureInfo.InvariantCulture));
            else if (mb is Image && ((Image)mb).sprite != null) sb.Append(" Sprite=").Append(((Image)mb).sprite.name);
            else if (mb is Selectable && !((Selectable)mb).interactable) sb.Append(' ').Append(mb.GetType().Name).Append("(disabled)");
            else if (!(mb is Graphic)) sb.Append(' ').Append(mb.GetType().Name);
        }
        if (t.root != UIRoot.root) sb.Append(" at ").Append(t.position.ToString());
        else if (t.localPosition != Vector3.zero) sb.Append(" at ").Append(t.localPosition.ToString());
        if (t.rotation != Quaternion.identity) sb.Append(" turned ").Append(t.eulerAngles.ToString());
        if (t.localScale != Vector3.one) sb.Append(" scaled ").Append(t.localScale.ToString());
        Collider collider = go.GetComponent<Collider>();
        if (collider != null && t.root != UIRoot.root) sb.Append(collider.isTrigger ? " (passable)" : " (solid)");
        Console.WriteLine(sb.ToString());
        if (level >= depth) return;
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), level + 1, depth);
    }

    static void TypeText(GameObject go, string text)
    {
        InputField field = go.GetComponent<InputField>();
        if (field == null) throw new ArgumentException(go.name + " is not an input field");
        field.text = text;
        field.onEndEdit.Invoke(field.text);
        Console.WriteLine(go.name + " = \"" + field.text + "\"");
    }

    static void Toggle(GameObject go, string wanted)
    {
        UnityEngine.UI.Toggle toggle = go.GetComponent<UnityEngine.UI.Toggle>();
        if (toggle != null && wanted != null && toggle.isOn == (wanted == "on"))
        {
            Console.WriteLine(go.name + " is already " + wanted);
            return;
        }
        PointerInput.Click(go);
        Console.WriteLine(go.name + (toggle != null ? (toggle.isOn ? " on" : " off") : " clicked"));
    }

    // Press, move over a few frames, hold, release: how a thumb works a joystick.
    static void Drag(GameObject go, float dx, float dy, float hold)
    {
        const int steps = 5;
        PointerInput.Down(go);
        Frame();
        for (int i = 0; i < steps; i++)
        {
            PointerInput.Drag(go, new Vector2(dx / steps, dy / steps));
            Frame();
        }
        if (hold > 0) RunFor(hold);
        PointerInput.Up();
        Frame();
        Console.WriteLine("dragged " + go.name);
    }

    static void Key(KeyCode key, float hold)
    {
        EngineHost.SetKey(key, true);
        RunFor(Math.Max(hold, FrameTime));
        EngineHost.SetKey(key, false);
        Frame();
        Console.WriteLine("pressed " + key);
    }
}
