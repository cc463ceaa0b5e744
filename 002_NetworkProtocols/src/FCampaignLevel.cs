/*
 * Holds one campaign level read from a Level XML element: its name, map filename, flags and
 * optional win effects. Display strings are looked up by localization keys built from the name.
 * FinishLoad confirms that the map asset under "Maps/" loads, and ApplyWinEffects runs the stored
 * effects if there are any.
 */
using System;
using System.Xml;
using UnityEngine;


[Serializable]
public class FCampaignLevel
{
    protected string mName = string.Empty;
    protected FEffectList mWinEffects;


    // === Properties =========================================================

    // ID, never serialized, must be set by FCampaignManager on load.
    public int ID
    {
        get;
        set;
    }
    public string Name
    {
        get { return mName; }
    }
    public string VisibleName
    {
        // Keys are the level name plus a suffix, so a level named "A" uses "A.VisibleName".
        get { return FLoc.GetString(Name + ".VisibleName"); }
    }
    public string VisibleNameLong
    {
        get { return FLoc.GetString(Name + ".VisibleNameLong"); }
    }
    public string IntroText
    {
        get { return FLoc.GetString(Name + ".Intro"); }
    }
    public string DangerLevelText
    {
        get { return "Danger Level: Loc ME!!!"; }
    }
    public string BloomText
    {
        get { return "Bloom Deposits: Loc Me!!!"; }
    }


    // === Attributes =========================================================

    public string Filename
    {
        get;
        set;
    }
    public bool StartsUnlocked
    {
        get;
        set;
    }
    public bool SkipWinLoot
    {
        get;
        set;
    }
    public bool Tutorial
    {
        get;
        set;
    }


    // === Methods ============================================================

    public bool LoadXml(XmlElement root)
    {
        // Loading fails on an invalid name or a missing Filename. The three flags default to false
        // when absent.
        mName = root.GetAttrib("Name", string.Empty);
        if (!FCoreUtil.Valid(mName))
        {
            return false;
        }

        Filename = root.GetAttribute("Filename");
        if (string.IsNullOrEmpty(Filename))
        {
            return false;
        }

        StartsUnlocked = root.GetAttrib("StartsUnlocked", false);
        SkipWinLoot = root.GetAttrib("SkipWinLoot", false);
        Tutorial = root.GetAttrib("Tutorial", false);

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement child = node as XmlElement;

            // WinEffects is the only child element read. If it appears more than once, the last
            // one wins.
            if (child.Name == "WinEffects")
            {
                mWinEffects = FEffectList.CreateFromXml(child);
            }
        }

        return true;
    }


    public bool FinishLoad(FCampaignManager m)
    {
        if (!LoadLevel(Filename))
        {
            return false;
        }

        return true;
    }


    protected bool LoadLevel(string filename = "")
    {
        if (string.IsNullOrEmpty(filename))
        {
            return false;
        }

        string fqFilename = "Maps/" + filename;
        // The map XML is loaded only to confirm it exists and is then discarded.
        XmlElement root = FUtil.LoadXmlAsset(fqFilename);
        if (root == null)
        {
            return false;
        }

        return true;
    }


    public void ApplyWinEffects()
    {
        if (mWinEffects != null)
        {
            mWinEffects.Apply();
        }
    }


    public void Unlock()
    {
    }
};
