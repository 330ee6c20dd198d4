/*
 * Keeps a list of typed stat values, such as armor, damage and percentage modifiers, and sums in
 * values from other sets. Add merges by type, so a set built only through Add holds at most one
 * entry per type; Combine and both Add overloads all end in Add(type, value). Static dictionaries
 * map each type to a display name and an icon name, and GetAttribute turns lowercase config
 * strings into types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StatAttribute
{
    public const float kArmorDamageReductionPerPoint					= 1.0f;
    public const float kCriticalMultiplier                              = 1.5f;
    public const float kCooldownReductionPerPoint						= 0.10f;

    public const float kLuckVanityMultiplier							= 1.0f;
    public const float kLuckGoldMultiplier								= 1.0f;
    public const float kLuckExpMultiplier								= 1.0f;
    public const float kLuckHealthMultiplier							= 1.0f;

    public enum eAttributeType
    {
		kMaxHealth,
		kArmor,
		kDamage,
        kDamagePercent,
        kMaxHealthPercent,
		kRegen,
		kSpeed,
        kCriticalPercent,
        kCoolDownPercent,
		kLuck,
        /// <summary>
        /// kMax also serves as kNumStats (10) and as the "unknown" result of GetAttribute.
        /// </summary>
        kMax,
        kNumStats = kMax
    }

    public class Attribute
    {
        public eAttributeType   Type;
        public float            Value;
    }

    public class AggregateData
    {
		public float mfMaxHealth;
		public float mfArmor;
		public float mfDamage;
        public float mfDamagePercent;
        public float mfMaxHealthPercent;
        public float mfRegen;
		public float mfSpeed;
        public float mfCriticalPercent;
        public float mfCoolDownPercent;
        public float mfLuck;
    }

    private List<Attribute> mAttributes = new List<Attribute>();

    public StatAttribute()
    {
                
    }

    private static Dictionary<eAttributeType, string> mAttributeNames = new Dictionary<eAttributeType, string>();
    private static Dictionary<eAttributeType, string> mAttributeIcons= new Dictionary<eAttributeType, string>();
    /// <summary>
    /// Gives the type name followed by type and value pairs, e.g. "StatAttribute : kArmor 5 kDamage
    /// 2 ".
    /// </summary>
    public override string ToString()
    {
        string retValue = string.Empty;

        foreach (Attribute attr in mAttributes)
        {
            retValue += attr.Type + " ";
            retValue += attr.Value + " ";
        }
        return base.ToString() + " : " + retValue;
    }

    /// <summary>
    /// Dictionary.Add throws if the type already has a name, so each type can be named once;
    /// GetName throws for a type never named. The icon pair follows the same rules.
    /// </summary>
    public static void SetName(eAttributeType type, string name)
    {
        mAttributeNames.Add(type, name);
    }

    public static string GetName(eAttributeType type)
    {
        return mAttributeNames[type];
    }

    public static void SetIcon(eAttributeType type, string iconName)
    {
        mAttributeIcons.Add(type, iconName);
    }

    public static string GetIconName(eAttributeType type)
    {
        return mAttributeIcons[type];
    }

    /// <summary>
    /// Returns the live list, so changes the caller makes to it change this set.
    /// </summary>
    public List<Attribute> GetAttributes()
    {
        return mAttributes;
    }

    public int Count
    {
        get
        {
            return mAttributes.Count;
        }
    }

    /// <summary>
    /// Returns null when index is at or past the end, including for an empty set.
    /// </summary>
    public Attribute GetAttributeAtIndex(int index)
    {
        if (mAttributes.Count > 0 && index < mAttributes.Count)
        {
            return mAttributes[index];
        }

        return null;
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so any entry can be picked.
    /// </summary>
    public Attribute GetRandomAttribute()
    {
        if (mAttributes.Count > 0)
        {
            int nIndex = UnityEngine.Random.Range(0, mAttributes.Count);
            return mAttributes[nIndex];
        }
        return null;
    }

    public static bool IsAPercent(eAttributeType type)
    {
        if ( type == eAttributeType.kCriticalPercent
            || type == eAttributeType.kDamagePercent
            || type == eAttributeType.kMaxHealthPercent
            || type == eAttributeType.kCoolDownPercent)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only if every type found in any of the given sets also appears here; values are
    /// ignored. An empty list gives true.
    /// </summary>
    public bool ContainsAllAttributes( List<StatAttribute> statAttrs)
    {
        foreach (StatAttribute statAttr in statAttrs)
        {
            foreach (Attribute attr in statAttr.GetAttributes())
            {
                eAttributeType type = attr.Type;

                bool bFound = false;
                foreach (Attribute attri in mAttributes)
                {
                    if (attri.Type == type)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Sums each of the other set's values into the matching type here, adding types that are
    /// missing. Example: armor 2 combined with armor 3 and luck 1 gives armor 5 and luck 1.
    /// </summary>
    public void Combine( StatAttribute statAttr )
    {
        List<Attribute> attribs = statAttr.GetAttributes();
        foreach (Attribute attr in attribs)
        {
            Add(attr.Type, attr.Value);
        }
    }

    public void Add( StatAttribute statAttr)
    {
        foreach (Attribute attr in statAttr.GetAttributes())
        {
            Add(attr);
        }
    }
    public void Add(Attribute attr)
    {
        Add(attr.Type, attr.Value);
    }

    private Attribute GetAttributeByType(eAttributeType type)
    {
        foreach (Attribute attr in mAttributes)
        {
            if (attr.Type == type)
            {
                return attr;
            }
        }
        return null;
    }

    //Mostly for adding from Toy Attributes to the Level Totals
    public void Add(eAttributeType type, float value)
    {
        Attribute attr = GetAttributeByType(type);
        if (attr != null)
        {
            attr.Value += value;
        }
        else
        {
            attr = new Attribute();
            attr.Type = type;
            attr.Value = value;
            mAttributes.Add(attr);
        }
    }

    /// <summary>
    /// Returns 0 for a type this set does not hold, so absent and zero look the same.
    /// </summary>
    public float GetValue(eAttributeType type)
    {
        Attribute attr = GetAttributeByType(type);
        if (attr != null)
        {
            return attr.Value;
        }

        return 0;
    }

    public void Clear()
    {
        mAttributes.Clear();
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any other string asserts and returns kMax.
    /// </summary>
    public static eAttributeType GetAttribute(string attrStr)
    {
        eAttributeType type = eAttributeType.kMax;

        switch (attrStr)
        {
            case "armor":
                type = eAttributeType.kArmor;
                break;
            case "damage":
                type = eAttributeType.kDamage;
                break;
            case "damagepercent":
                type = eAttributeType.kDamagePercent;
                break;
            case "maxhealth":
                type = eAttributeType.kMaxHealth;
                break;
            case "maxhealthpercent":
                type = eAttributeType.kMaxHealthPercent;
                break;
            case "regen":
                type = eAttributeType.kRegen;
                break;
            case "speed":
                type = eAttributeType.kSpeed;
                break;
            case "criticalpercent":
                type = eAttributeType.kCriticalPercent;
                break;
            case "cooldownpercent":
                type = eAttributeType.kCoolDownPercent;
                break;
            case "luck":
                type = eAttributeType.kLuck;
                break;
        }

        if (type == eAttributeType.kMax)
        {
            Utils.Assert(false, "Invalid Attribute: " + attrStr + "\n");
        }

        return type;
    }
}
