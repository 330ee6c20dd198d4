// The start: runs the frame loop and feeds the player's actions, read as typed lines between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    public class Player
    {
        public const float kFrameSeconds = 1.0f / 30.0f;
        const int kDragSteps = 5;
        // A finger's touch on the play field stays down this many frames (a tenth of a second), as a tap does.
        const int kTouchFrames = 3;

        SceneBuilder mSceneBuilder = new SceneBuilder();
        // While Run drives the game, frames keep to wall-clock time (another game process may be playing with this
        // one); called directly, as the tests do, they run as fast as they can.
        static Stopwatch sClock;
        static TimeSpan sNextFrame;

        public Player(string resourcesPath, string persistentDataPath)
        {
            EngineLoop.Configure(resourcesPath, persistentDataPath);
        }

        public void Start()
        {
            mSceneBuilder.Start();
            Frames(1);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (sClock != null)
                {
                    Pace();
                }
                EngineLoop.Step(kFrameSeconds);
            }
        }

        // Waits for the next frame's time; after a long frame (a level load) the clock is not caught up.
        static void Pace()
        {
            sNextFrame += TimeSpan.FromSeconds(kFrameSeconds);
            TimeSpan ahead = sNextFrame - sClock.Elapsed;
            if (ahead > TimeSpan.Zero)
            {
                Thread.Sleep(ahead);
            }
            else if (ahead < TimeSpan.FromSeconds(-1))
            {
                sNextFrame = sClock.Elapsed;
            }
        }

        public static void Wait(float seconds)
        {
            Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / kFrameSeconds)));
        }

        // Reads commands until "quit" or the end of the input, running frames at 30 a second while it waits for a
        // line; returns the exit code.
        public int Run(TextReader input)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                for (string read = input.ReadLine(); read != null; read = input.ReadLine())
                {
                    lines.Add(read);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();
            sClock = Stopwatch.StartNew();
            sNextFrame = TimeSpan.Zero;
            while (!lines.IsCompleted)
            {
                string line;
                if (!lines.TryTake(out line))
                {
                    Frames(1);
                    continue;
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.Out.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Do(line);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    Console.Out.WriteLine("host: " + e.Message);
                }
            }
            EngineLoop.SendToAll("OnApplicationQuit", null);
            sClock = null;
            return 0;
        }

        public void Do(string line)
        {
            string[] words = line.Split(new char[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "wait":
                    Wait(Number(rest));
                    break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
                    Input.PressKey(key);
                    Frames(1);
                    Input.ReleaseKey(key);
                    Frames(1);
                    break;
                case "tap":
                    TapAcross(rest);
                    Frames(1);
                    break;
                case "touch":
                    Touch(Numbers(rest, 2));
                    break;
                case "drag":
                    DragWords(rest);
                    break;
                case "place":
                    Place(rest);
                    Frames(1);
                    break;
                case "station":
                    DalnoviaControllerAPI.SwitchOn(rest == "on");
                    Frames(1);
                    break;
                case "lift":
                    DalnoviaControllerAPI.LiftToy();
                    Frames(1);
                    break;
                case "look":
                    Look.Print();
                    break;
                case "gui":
                    PressGui(rest);
                    break;
                case "spawn":
                    Spawn(rest);
                    Frames(1);
                    break;
                default:
                    throw new FormatException("unknown command " + words[0] +
                        " (wait S, key K, tap NAME [X], touch X Y, drag X1 Y1 X2 Y2, drag NAME DX, look, gui TEXT, place TOY [SERIAL], lift, station on|off, spawn NAME X Z, quit)");
            }
        }

        // A tap on a UI object, named as GameObject.Find takes it: "Name" or "Parent/Child".
        public static void Tap(string name)
        {
            GameObject target = Named(name);
            if (!UICamera.Tap(target))
            {
                Console.Out.WriteLine("host: " + name + " takes no touch");
            }
        }

        // "NAME" taps the object's centre; "NAME X" taps a fraction X (0..1) across it, left to right.
        static void TapAcross(string text)
        {
            int space = text.LastIndexOf(' ');
            if (GameObject.Find(text) != null || space < 0)
            {
                Tap(text);
                return;
            }
            string name = text.Substring(0, space);
            GameObject target = Named(name);
            if (!UICamera.Tap(target, UICamera.ScreenPointOf(target, Number(text.Substring(space + 1)))))
            {
                Console.Out.WriteLine("host: " + name + " takes no touch");
            }
        }

        // Presses, in the next OnGUI pass, the first GUI button whose text is or begins with text.
        static void PressGui(string text)
        {
            if (text.Length == 0)
            {
                throw new FormatException("expected a GUI button's text");
            }
            GUI.Press(text);
            Frames(1);
            if (!GUI.pressed)
            {
                Console.Out.WriteLine("host: no GUI button " + text + "; the GUI shows " + string.Join(" ", GUI.drawn));
            }
        }

        static GameObject Named(string name)
        {
            GameObject target = Shown(name);
            if (target == null)
            {
                throw new ArgumentException(GameObject.Find(name) != null ? name + " is off the screen" : "no active object named " + name);
            }
            return target;
        }

        // The first of the active objects that GameObject.Find matches with name ("Name", "Parent/Child" or
        // "/Root/Child") whose place is on the screen, as a touch can reach it; null when there is none.
        public static GameObject Shown(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                Transform above = t;
                int i = parts.Length - 1;
                for (; i >= 0 && above != null && above.name == parts[i]; i--)
                {
                    above = above.parent;
                }
                if (i < 0 && (!name.StartsWith("/") || above == null) && OnScreen(t.gameObject))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // Whether the object's place (where a touch on it lands) is on the screen; one outside the UI is.
        public static bool OnScreen(GameObject go)
        {
            Vector2 at = UICamera.ScreenPointOf(go);
            return at.x >= 0f && at.x <= Screen.width && at.y >= 0f && at.y <= Screen.height;
        }

        // The play field: the game's full-screen touch catcher.
        static GameObject PlayField()
        {
            GameInput input = GameManager.GetInstance() != null ? GameManager.GetInstance().GetGameInput() : null;
            if (input == null || !input.gameObject.activeInHierarchy)
            {
                throw new ArgumentException("the play field takes no touch now");
            }
            return input.gameObject;
        }

        static void Touch(float[] at)
        {
            UICamera.Press(PlayField(), new Vector2(at[0], at[1]));
            Frames(kTouchFrames);
            UICamera.Release();
            Frames(1);
        }

        // "X1 Y1 X2 Y2" drags across the play field; "NAME DX" drags a UI object's centre DX pixels right.
        static void DragWords(string text)
        {
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 4)
            {
                float[] at = Numbers(text, 4);
                Drag(PlayField(), new Vector2(at[0], at[1]), new Vector2(at[2], at[3]));
                return;
            }
            int space = text.LastIndexOf(' ');
            if (space < 0)
            {
                throw new FormatException("expected X1 Y1 X2 Y2 or NAME DX");
            }
            GameObject target = Named(text.Substring(0, space));
            Vector2 start = UICamera.ScreenPointOf(target);
            Drag(target, start, start + new Vector2(Number(text.Substring(space + 1)), 0f));
        }

        static void Drag(GameObject target, Vector2 start, Vector2 end)
        {
            if (!UICamera.Press(target, start))
            {
                Console.Out.WriteLine("host: " + target.name + " takes no touch");
            }
            Frames(1);
            for (int i = 1; i <= kDragSteps; i++)
            {
                UICamera.Move(Vector2.Lerp(start, end, (float)i / kDragSteps));
                Frames(1);
            }
            UICamera.Release();
            Frames(1);
        }

        // A toy on the base station's pad: one of the six toys the game ships and, optionally, its serial number.
        static void Place(string text)
        {
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            ToyManager.eToy toy;
            if (words.Length == 0 || !Enum.TryParse(words[0], true, out toy) || toy < ToyManager.eToy.Rama || toy > ToyManager.eToy.Jatayu)
            {
                throw new ArgumentException("no such toy (rama, hanuman, jatayu, mahiravana, sugriva, sita)");
            }
            ulong serial = words.Length > 1 ? ulong.Parse(words[1], NumberStyles.HexNumber) : (ulong)(0x1000 + (int)toy);
            DalnoviaControllerAPI.PlaceToy(serial, (int)toy);
        }

        // "NAME X Z": the game's own SpawnerPullDown for the enemy of that name in its pull-down list, placed at that
        // point of the current level and spawning at once, as a level scene places one.
        static void Spawn(string text)
        {
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 3)
            {
                throw new FormatException("expected NAME X Z");
            }
            string name = string.Join(" ", words, 0, words.Length - 2);
            int index = Array.FindIndex(SpawnerPullDown.sPullDownNames, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new ArgumentException("no enemy named " + name + " (" + string.Join(", ", SpawnerPullDown.sPullDownNames) + ")");
            }
            GameObject go = new GameObject(SpawnerPullDown.sPullDownNames[index]);
            go.transform.position = new Vector3(Number(words[words.Length - 2]), 0.0f, Number(words[words.Length - 1]));
            SpawnerPullDown spawner = go.AddComponent<SpawnerPullDown>();
            spawner.SpawnObjectNameIndex = index;
            spawner.spawnAutomatically = true;
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        static float[] Numbers(string text, int count)
        {
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != count)
            {
                throw new FormatException("expected " + count + " numbers");
            }
            float[] numbers = new float[count];
            for (int i = 0; i < count; i++)
            {
                numbers[i] = Number(words[i]);
            }
            return numbers;
        }
    }
}
