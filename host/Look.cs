// The start: `look`, what the screen shows, in plain text (the renderer's plain stand-in): the UI's buttons and
// labels and, in a level, the hero, his pet, the enemies, the NPCs, the pickups and the heroes' shots.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Look
    {
        public static void Print()
        {
            Console.Out.WriteLine("level " + Application.loadedLevelName);
            foreach (string text in GUI.drawn)
            {
                Console.Out.WriteLine("gui " + text.TrimEnd().Replace("\n", "\n    "));
            }
            foreach (UIRoot root in UnityEngine.Object.FindObjectsOfType<UIRoot>())
            {
                StringBuilder text = new StringBuilder();
                Describe(root.transform, 0, text);
                Console.Out.Write(text);
            }
            PlayerBase hero = PlayerManager.GetInstance() != null ? PlayerManager.GetInstance().GetLocalPlayerBase() : null;
            OtherPlayers(hero);
            if (hero == null)
            {
                return;
            }
            int max = hero.GetMaxHealth();
            Console.Out.WriteLine("hero " + hero.name + " (" + hero.ToyType + ")" + At(hero) + " health " +
                Mathf.RoundToInt(hero.GetCurrentHealthPercentage() * max / 100f) + "/" + max + OnScreen(hero));
            foreach (EnemyBase enemy in UnityEngine.Object.FindObjectsOfType<EnemyBase>())
            {
                Console.Out.WriteLine((enemy.GetComponent<Pet>() != null ? "pet " : "enemy ") + enemy.name + At(enemy) + " health " + enemy.miHealth + "/" + enemy.miMaxHealth +
                    OnScreen(enemy));
            }
            foreach (NPC npc in UnityEngine.Object.FindObjectsOfType<NPC>())
            {
                Console.Out.WriteLine("npc " + npc.name + At(npc));
            }
            foreach (Pickup pickup in UnityEngine.Object.FindObjectsOfType<Pickup>())
            {
                Console.Out.WriteLine("pickup " + pickup.name + " (" + pickup.meType + ")" + At(pickup));
            }
            Shots();
        }

        // The heroes' shots on the field (projectiles on the PlayerProjectile layer), counted by name.
        static void Shots()
        {
            SortedDictionary<string, int> shots = new SortedDictionary<string, int>();
            foreach (Projectile shot in UnityEngine.Object.FindObjectsOfType<Projectile>())
            {
                if (shot.gameObject.layer == ObjectLayer.kPlayerProjectile)
                {
                    string name = shot.name.Replace("(Clone)", "");
                    int count;
                    shots[name] = shots.TryGetValue(name, out count) ? count + 1 : 1;
                }
            }
            List<string> counted = new List<string>();
            foreach (KeyValuePair<string, int> shot in shots)
            {
                counted.Add(shot.Value + " " + shot.Key);
            }
            if (counted.Count > 0)
            {
                Console.Out.WriteLine("shots " + string.Join(", ", counted));
            }
        }

        // The heroes of the other players in a network game, under their guids.
        static void OtherPlayers(PlayerBase hero)
        {
            if (PlayerManager.GetInstance() == null)
            {
                return;
            }
            foreach (PlayerController pc in PlayerManager.GetInstance().GetPlayerControllers())
            {
                PlayerBase other = pc != null ? pc.getPlayerBase() : null;
                if (other != null && other != hero)
                {
                    Console.Out.WriteLine("player " + pc.GetNetworkGUID() + " " + other.name + " (" + other.ToyType + ")" + At(other));
                }
            }
        }

        // Where the object is on the screen: its collider's centre (a touch there picks it), else its position.
        static string OnScreen(Component c)
        {
            if (Camera.main == null)
            {
                return "";
            }
            Collider collider = c.GetComponent<Collider>();
            Vector3 screen = Camera.main.WorldToScreenPoint(collider != null ? collider.bounds.center : c.transform.position);
            return ", on screen " + Mathf.RoundToInt(screen.x) + " " + Mathf.RoundToInt(screen.y);
        }

        static string At(Component c)
        {
            Vector3 p = c.transform.position;
            return " at " + p.x.ToString("0.#") + " " + p.z.ToString("0.#");
        }

        // Appends an active object's line and its children's, when it or something below it can be tapped or shows a
        // text on the screen; returns whether it appended anything. A tappable object shows in brackets, named as
        // `tap` takes it; one whose place is off the screen (a HUD slid out, another page) is left out.
        static bool Describe(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeSelf)
            {
                return false;
            }
            int start = text.Length;
            string line = new string(' ', 2 * depth);
            GameObject go = t.gameObject;
            bool onScreen = Player.OnScreen(go);
            bool tappable = (go.GetComponent<Collider>() != null || go.GetComponent<ButtonScript>() != null ||
                go.GetComponent<UIButton>() != null) && UICamera.IsHittable(go) && onScreen;
            line += tappable ? "[" + TapName(t) + "]" : t.name;
            UILabel label = go.GetComponent<UILabel>();
            bool shows = label != null && label.enabled && label.text.Length > 0 && onScreen;
            if (shows)
            {
                line += " \"" + label.text.Replace("\n", "\\n") + "\"";
            }
            text.AppendLine(line);
            bool below = false;
            for (int i = 0; i < t.childCount; i++)
            {
                below |= Describe(t.GetChild(i), depth + 1, text);
            }
            if (!tappable && !shows && !below)
            {
                text.Length = start;
                return false;
            }
            return true;
        }

        // The shortest "Parent/.../Name" that `tap` takes to this object (the first of that name on the screen).
        static string TapName(Transform t)
        {
            string name = t.name;
            for (Transform parent = t.parent; Player.Shown(name) != t.gameObject && parent != null; parent = parent.parent)
            {
                name = parent.name + "/" + name;
            }
            return name;
        }
    }
}
