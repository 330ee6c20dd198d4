/*
 * Builds the encyclopedia's static tables from rows already split on commas and answers what a
 * player has unlocked. Each Parse method adds a row's content to the character, enemy, friend,
 * scroll or level-art lists and registers the row's page ID in PageIDToEntitlementTable with the
 * flags owning that page unlocks. GetOwnedCharData merges those flags across a character's owned
 * pages, and the ScrollID lookups map a page ID back to an art path or CharData by scanning the
 * lists. All state is static, so parsing must finish before lookups.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EncyclopediaData
{
    public static List<CharData> CharacterData = new List<CharData>();
    public static List<CharData> EnemyData = new List<CharData>();
    public static List<CharData> FriendData = new List<CharData>();
    public static List<ScrollData> ScrollsData = new List<ScrollData>();
    public static List<LevelArtData> LevelArtDatas = new List<LevelArtData>();
    /// <summary>
    /// Keyed by the name in a row; the first row for a name decides which of the three lists it
    /// joins.
    /// </summary>
    public static Dictionary<string, CharData> NameToDataTable = new Dictionary<string, CharData>();
    /// <summary>
    /// One entry per page ID across character, scroll and level-art rows; Add throws on a repeated
    /// ID, so page IDs must be unique across all three.
    /// </summary>
    public static Dictionary<int, EntitlementEncyclopediaData> PageIDToEntitlementTable = new Dictionary<int, EntitlementEncyclopediaData>();

    private const int kMaxEncyclopediaCharacterArt = 32;
    private const int kMaxScrolls = 24;
    private const int kMaxLevelArt = 80;

    /// <summary>
    /// Flags for what owning one page unlocks; the arrays hold 32 art, 24 scroll and 80 level-art
    /// slots, and indexing past them throws.
    /// </summary>
    public class EntitlementEncyclopediaData
    {
        public bool Lore = false;
        public bool Stats = false;
        public bool[] Art = new bool[kMaxEncyclopediaCharacterArt];
        public bool[] Scrolls = new bool[kMaxScrolls];
        public bool[] LevelArt = new bool[kMaxLevelArt];
    }

    public enum DataType
    {
        Character,
        Enemy,
        Friend
    }

    public class ScrollData
    {
        public string Thumbnail;
        public string Audio;
        public string Image;
        public string Text;
        public int Page;
    }

    public class LevelArtData
    {
        public string Image;
        public int Page;
        public int WidthPadding;
        public int HeightPadding;
    }

    /// <summary>
    /// Pages lists every page ID parsed for this name; Art holds image paths in row order, and the
    /// i-th art row sets Art[i] in its page's flags.
    /// </summary>
    public class CharData
    {
        public string Name;
        public string Portrait;
        public string FullPortrait;
        public string Lore;

        public List<string> Art = new List<string>();

        public List<string> VanityIDs = new List<string>();
        public List<string> VanityIcons = new List<string>();
        public List<string> VanityNames = new List<string>();
        public List<string> VanityDescriptions = new List<string>();

        public float BaseArmor;
        public float BaseHealth;
        public float BaseDamage;
        public float BaseSpeed;

        public List<int> Pages = new List<int>();

        public int FirstPage;
    }

    /// <summary>
    /// Throws for an unknown name. For each owned page, Lore, Stats and each Art flag are OR-ed in,
    /// so a flag is set if any owned page sets it; Scrolls and LevelArt stay false. Example: owning
    /// a portrait page and the second art row's page gives Lore, Stats and Art[1].
    /// </summary>
    public static EntitlementEncyclopediaData GetOwnedCharData(string characterName)
    {
        EntitlementEncyclopediaData ownedData = new EntitlementEncyclopediaData();

        // Iterate through all pages and check which pages we own, then bake them into one EntitlementEncyclopediaData
        List<int> pages = NameToDataTable[characterName].Pages;
        foreach (int page in pages)
        {
            if (PlayerEntitlement.GetPlayerEntitlement().IsEncyclopediaDataOwned(page))
            {
                EntitlementEncyclopediaData d = PageIDToEntitlementTable[page];
                ownedData.Lore |= d.Lore;
                ownedData.Stats |= d.Stats;

                // Merge all the data together
                for (int i = 0; i < ownedData.Art.Length; i++)
                {
                    ownedData.Art[i] |= d.Art[i];
                }
            }
        }
        
        return ownedData;
    }

    /// <summary>
    /// Only enemies and friends are sorted by name; CharacterData keeps the order its rows were
    /// parsed in.
    /// </summary>
    public static void SortEnemiesAndFriends()
    {
        IComparer<CharData> sortByName = new AlphabeticalSortByName();
        EnemyData.Sort(sortByName);
        FriendData.Sort(sortByName);
    }

    private class AlphabeticalSortByName : IComparer<CharData>
    {
        public int Compare(CharData x, CharData y)
        {
            return x.Name.CompareTo(y.Name);
        }
    }

    /// <summary>
    /// Expects at least five fields: page, thumbnail, image, audio, then text; with fewer the
    /// joined text is empty and Substring throws.
    /// </summary>
    public static ScrollData ParseScrollDataString(string[] values)
    {
        // Format for scrolls:
        // Page, Thumbnail, Image, Audio, Text
        ScrollData conversationScrollData = new ScrollData();
        EntitlementEncyclopediaData entitlementData = new EntitlementEncyclopediaData();
        conversationScrollData.Page = int.Parse(values[0].Trim());
        conversationScrollData.Thumbnail = values[1].Trim();
        conversationScrollData.Image = values[2].Trim();
        conversationScrollData.Audio = values[3].Trim();

        // Combine the remainder of the string array
        string tempString = string.Empty;
        // The text can contain commas that the row split broke apart, so the remaining fields are
        // joined back with ", ": fields "Hi" and "there" give "Hi, there". Only the first four
        // fields are trimmed.
        for (int i = 4; i < values.Length; i++)
        {
            tempString += values[i] + ", ";
        }
        tempString = tempString.Substring(0, tempString.Length - 2);
        conversationScrollData.Text = tempString;

        // The flag index is this scroll's position in ScrollsData before it is added, so the first
        // scroll sets Scrolls[0] and a 25th overflows the 24-slot array.
        entitlementData.Scrolls[ScrollsData.Count] = true;
        PageIDToEntitlementTable.Add(int.Parse(values[0]), entitlementData);
        ScrollsData.Add(conversationScrollData);

        return conversationScrollData;
    }

    /// <summary>
    /// Needs at least four fields: page, name, row type, value. They are trimmed in place, so the
    /// caller's array changes.
    /// </summary>
    public static CharData ParseCharacterDataString(DataType type, string[] values)
    {
        // Get rid of any errant whitespace first
        values[0] = values[0].Trim();
        values[1] = values[1].Trim();
        values[2] = values[2].Trim();
        values[3] = values[3].Trim();

        // Format for encyclopedia pages:
        // Page, Name, Type, Image/Text
        CharData d;
        EntitlementEncyclopediaData charEntitlement;
        bool b = NameToDataTable.TryGetValue(values[1], out d);
        // A name seen before reuses its CharData, so the type argument only matters on that name's
        // first row.
        if (!b)
        {
            d = new CharData();
            NameToDataTable.Add(values[1], d);

            switch (type)
            {
                case DataType.Character:
                    CharacterData.Add(d);
                    break;
                case DataType.Enemy:
                    EnemyData.Add(d);
                    break;
                case DataType.Friend:
                    FriendData.Add(d);
                    break;
            }
        }

        b = PageIDToEntitlementTable.TryGetValue(int.Parse(values[0]), out charEntitlement);
        Utils.Assert(!b, "Page ID in encyclopedia already exists! Page: " + values[0]);

        charEntitlement = new EntitlementEncyclopediaData();
        PageIDToEntitlementTable.Add(int.Parse(values[0]), charEntitlement);
        
        d.Name = values[1];
        d.Pages.Add(int.Parse(values[0]));
        // Every row type except fullportrait sets Lore and Stats, so owning any other page of a
        // character unlocks both; a fullportrait page sets no flag.
        switch (values[2])
        {
            case "portrait":
                d.Portrait = values[3];
                charEntitlement.Lore = true;
                charEntitlement.Stats = true;
                d.FirstPage = int.Parse(values[0]);
                break;
            case "fullportrait":
                d.FullPortrait = values[3];
                break;
            case "lore":
                // Combine the remainder of the string array
                string tempString = string.Empty;
                // Lore is rebuilt like scroll text, with backslash-n sequences turned into real
                // line breaks.
                for (int i = 3; i < values.Length; i++)
                {
                    string addition = values[i].Replace("\\n", "\n");
                    tempString += addition + ", ";
                }
                tempString = tempString.Substring(0, tempString.Length - 2);
                d.Lore = tempString;
                charEntitlement.Lore = true;
                charEntitlement.Stats = true; ;
                break;
            case "art":
                d.Art.Add(values[3]);
                // Art.Count - 1 is this art's index in d.Art, so a character's third art row sets
                // Art[2] on its own page.
                charEntitlement.Art[d.Art.Count - 1] = true;
                charEntitlement.Lore = true;
                charEntitlement.Stats = true;
                break;
            case "stats":
                charEntitlement.Stats = true;
                charEntitlement.Lore = true;
                break;
            case "vanity":
                charEntitlement.Lore = true;
                charEntitlement.Stats = true;
                break;
            default:
                Utils.Assert(false, "Not a valid datatype in encyclopedia.data! Type: " + values[2]);
                break;
        }

        return d;
    }

    /// <summary>
    /// Fields are page, width padding, height padding and image path. The page gets an entitlement
    /// entry with no flags set, which lets GetArtPathFromScrollID accept the ID before scanning
    /// LevelArtDatas.
    /// </summary>
    public static LevelArtData ParseLevelArtDataString(string[] values)
    {
        LevelArtData lad = new LevelArtData();
        EntitlementEncyclopediaData ld;

        // Get rid of any errant whitespace first
        values[0] = values[0].Trim();
        values[1] = values[1].Trim();
        values[2] = values[2].Trim();
        values[3] = values[3].Trim();

        lad.Page = int.Parse(values[0]);
        lad.WidthPadding = int.Parse(values[1]);
        lad.HeightPadding = int.Parse(values[2]);
        lad.Image = values[3];

        bool result = PageIDToEntitlementTable.TryGetValue(lad.Page, out ld);
        Utils.Assert(!result, "Page ID in encyclopedia already exists! Page: " + values[0]);

        ld = new EntitlementEncyclopediaData();
        PageIDToEntitlementTable.Add(lad.Page, ld);

        LevelArtDatas.Add(lad);

        return lad;
    }

    /// <summary>
    /// Null for an unknown page ID. Characters, enemies, then friends are scanned; for the page's
    /// owner the first set Art flag picks the path, so Art[1] returns the owner's second art. Pages
    /// with no art flag fall through to the level-art scan, then null.
    /// </summary>
    public static string GetArtPathFromScrollID(int id)
    {
        if (!PageIDToEntitlementTable.ContainsKey(id))
        {
            return null;
        }

        foreach (CharData c in CharacterData)
        {
            foreach (int page in c.Pages)
            {
                if (page == id)
                {
                    bool[] artBool = PageIDToEntitlementTable[id].Art;
                    for (int i = 0; i < artBool.Length; i++)
                    {
                        if (artBool[i])
                        {                            
                            return c.Art[i];
                        }
                    }
                }
            }
        }
        foreach (CharData e in EnemyData)
        {
            foreach (int page in e.Pages)
            {
                if (page == id)
                {
                    bool[] artBool = PageIDToEntitlementTable[id].Art;
                    for (int i = 0; i < artBool.Length; i++)
                    {
                        if (artBool[i])
                        {
                            return e.Art[i];
                        }
                    }
                }
            }
        }
        foreach (CharData f in FriendData)
        {
            foreach (int page in f.Pages)
            {
                if (page == id)
                {
                    bool[] artBool = PageIDToEntitlementTable[id].Art;
                    for (int i = 0; i < artBool.Length; i++)
                    {
                        if (artBool[i])
                        {
                            return f.Art[i];
                        }
                    }
                }
            }
        }

		// Look for level art here
		foreach(LevelArtData ld in LevelArtDatas)
		{
			if(ld.Page == id)
			{
				return ld.Image;
			}
		}
		
        return null;
    }

    /// <summary>
    /// Same search order as GetArtPathFromScrollID, but returns the owner of the page whatever its
    /// row type; scroll and level-art pages give null.
    /// </summary>
    public static CharData GetCharDataFromScrollID(int id)
    {
        if (!PageIDToEntitlementTable.ContainsKey(id))
        {
            return null;
        }

        foreach (CharData c in CharacterData)
        {
            foreach (int page in c.Pages)
            {
                if (page == id)
                {
                    return c;
                }
            }
        }

        foreach (CharData e in EnemyData)
        {
            foreach (int page in e.Pages)
            {
                if (page == id)
                {
                    return e;
                }
            }
        }

        foreach (CharData f in FriendData)
        {
            foreach (int page in f.Pages)
            {
                if (page == id)
                {
                    return f;
                }
            }
        }

        return null;
    }
}
