using System.Globalization;
using UnityEngine;

namespace Game.Tests
{
    // A test that places level objects in a loaded level, as the level's scene would: Rama in Palace1, as the README's
    // example starts a level.
    public abstract class InLevel : Engine
    {
        protected Host.Player mPlayer;
        protected PlayerBase mHero;

        protected void PlayPalace1()
        {
            mPlayer = PlayLevel("place rama", "Palace1");
            mHero = PlayerManager.GetInstance().GetLocalPlayerBase();
        }

        // The player touches the ground at a point; the hero walks there.
        protected void WalkTo(Vector3 ground, float seconds)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(ground);
            mPlayer.Do(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", screen.x, screen.y));
            Host.Player.Wait(seconds);
        }

        protected static string Label(string name)
        {
            return GameObject.Find(name).GetComponent<UILabel>().text;
        }
    }
}
