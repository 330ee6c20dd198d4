// Stand-in for the Unity engine: an Animator controller asset in its plainest text form, a TextAsset under
// Resources/ (Animators/NAME.txt), one entry a line, '#' starting a comment line:
//   state NAME LENGTH [default] [exit STATE]
//   transition TO bool|trigger PARAM [from STATE ...]
//   transition TO int PARAM VALUE [from STATE ...]
//   transition TO float PARAM >|< VALUE [from STATE ...]
//   event STATE TIME FUNCTION [STRING [INT [FLOAT]]]      ('-' for an empty STRING)
// Parsed once per loaded asset and shared by every Animator naming it: nothing here changes after parsing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class AnimatorController
    {
        internal enum Condition
        {
            Bool,
            Trigger,
            IntEquals,
            FloatGreater,
            FloatLess
        }

        internal sealed class State
        {
            internal int mFullPathHash;
            internal int mShortNameHash;
            internal float mLength;
            // Where the state goes once played out and no longer held; itself for a state that loops for ever.
            internal State mExit;
        }

        internal sealed class Transition
        {
            internal State mTo;
            internal Condition mCondition;
            internal int mParameter;
            internal float mValue;
            // The states it is taken from; null for any state but mTo.
            internal List<State> mFrom;
        }

        internal sealed class ClipEvent
        {
            internal State mState;
            internal float mTime;
            internal string mFunction;
            internal string mString = string.Empty;
            internal int mInt;
            internal float mFloat;
        }

        private static readonly ConditionalWeakTable<TextAsset, AnimatorController> sParsed =
            new ConditionalWeakTable<TextAsset, AnimatorController>();

        internal State mDefault;
        internal List<Transition> mTransitions = new List<Transition>();
        internal List<ClipEvent> mEvents = new List<ClipEvent>();
        private Dictionary<string, State> mStates = new Dictionary<string, State>();
        private string mPath;

        // The controller at a resource path; Resources caches the asset by path, and the asset is parsed once.
        internal static AnimatorController Load(string path)
        {
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null)
            {
                throw new FileNotFoundException("No animator controller at Resources/" + path);
            }
            return sParsed.GetValue(asset, a => new AnimatorController(path, a.text));
        }

        // The state with this full path or short name hash, or null.
        internal State Find(int hash)
        {
            foreach (State s in mStates.Values)
            {
                if (s.mFullPathHash == hash || s.mShortNameHash == hash)
                {
                    return s;
                }
            }
            return null;
        }

        private AnimatorController(string path, string text)
        {
            mPath = path;
            List<string[]> lines = new List<string[]>();
            foreach (string line in text.Split('\n'))
            {
                string[] words = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && !words[0].StartsWith("#"))
                {
                    lines.Add(words);
                }
            }
            // States first, so that any entry may name a state written further down.
            foreach (string[] w in lines)
            {
                if (w[0] == "state")
                {
                    State s = new State();
                    s.mFullPathHash = Animator.StringToHash("Base Layer." + w[1]);
                    s.mShortNameHash = Animator.StringToHash(w[1]);
                    s.mLength = Number(w[2]);
                    mStates[w[1]] = s;
                    if (Array.IndexOf(w, "default") > 0)
                    {
                        mDefault = s;
                    }
                }
            }
            if (mDefault == null)
            {
                throw new FormatException(mPath + ": no default state");
            }
            foreach (string[] w in lines)
            {
                if (w[0] == "state")
                {
                    int exit = Array.IndexOf(w, "exit");
                    mStates[w[1]].mExit = exit > 0 ? Named(w[exit + 1]) : mDefault;
                }
                else if (w[0] == "transition")
                {
                    mTransitions.Add(ParseTransition(w));
                }
                else if (w[0] == "event")
                {
                    ClipEvent e = new ClipEvent();
                    e.mState = Named(w[1]);
                    e.mTime = Number(w[2]);
                    e.mFunction = w[3];
                    e.mString = (w.Length > 4 && w[4] != "-") ? w[4] : string.Empty;
                    e.mInt = w.Length > 5 ? int.Parse(w[5], CultureInfo.InvariantCulture) : 0;
                    e.mFloat = w.Length > 6 ? Number(w[6]) : 0.0f;
                    mEvents.Add(e);
                }
                else
                {
                    throw new FormatException(mPath + ": unknown entry " + w[0]);
                }
            }
        }

        private Transition ParseTransition(string[] w)
        {
            Transition t = new Transition();
            t.mTo = Named(w[1]);
            t.mParameter = Animator.StringToHash(w[3]);
            int next = 4;
            switch (w[2])
            {
                case "bool":
                    t.mCondition = Condition.Bool;
                    break;
                case "trigger":
                    t.mCondition = Condition.Trigger;
                    break;
                case "int":
                    t.mCondition = Condition.IntEquals;
                    t.mValue = Number(w[next++]);
                    break;
                case "float":
                    t.mCondition = w[next++] == ">" ? Condition.FloatGreater : Condition.FloatLess;
                    t.mValue = Number(w[next++]);
                    break;
                default:
                    throw new FormatException(mPath + ": unknown condition " + w[2]);
            }
            if (next < w.Length && w[next] == "from")
            {
                t.mFrom = new List<State>();
                for (int i = next + 1; i < w.Length; i++)
                {
                    t.mFrom.Add(Named(w[i]));
                }
            }
            return t;
        }

        private State Named(string name)
        {
            State s;
            if (!mStates.TryGetValue(name, out s))
            {
                throw new FormatException(mPath + ": no state " + name);
            }
            return s;
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
