/*
 * Loads the campaign's levels from an XML asset. Each Level child becomes an FCampaignLevel with a
 * sequential ID. After parsing, LoadXml(string) runs each level's FinishLoad and indexes the
 * levels by name. Levels can then be looked up by name, by filename, or by ID.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class FCampaignManager
{
    protected List<FCampaignLevel> mLevels;
    protected Dictionary<string, FCampaignLevel> mLevelDictionary;
    protected int mNextID = 0;
    protected int mNextEpisodeID = 0;
    protected string mFilename;


    // === Properties =========================================================

    public List<FCampaignLevel> Levels
    {
        get { return mLevels; }
    }


    public int NumberLevels
    {
        get { return mLevels.Count; }
    }


    // === Methods ============================================================

    public static FCampaignManager CreateFromXmlFile(string filename)
    {
        FCampaignManager c = new FCampaignManager();
        // The load result is not returned, so callers get the manager whether or not loading
        // succeeded.
        c.LoadXml(filename);
        return c;
    }


    public bool LoadXml(string filename)
    {
        mFilename = filename;
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return false;
        }

        if (!LoadXml(root))
        {
            return false;
        }

        // FinishLoad results are ignored. Dictionary.Add throws an ArgumentException if two levels
        // share a Name.
        for (int i = 0; i < mLevels.Count; ++i)
        {
            mLevels[i].FinishLoad(this);
            mLevelDictionary.Add(mLevels[i].Name, mLevels[i]);
        }

        return true;
    }


    public bool LoadXml(XmlElement root)
    {
        mLevels = new List<FCampaignLevel>();
        mLevelDictionary = new Dictionary<string, FCampaignLevel>();
        // IDs restart at 0 on each load.
        mNextID = 0;

        bool succeeded = true;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement child = node as XmlElement;

            if (child.Name == "Level")
            {
                FCampaignLevel level = LoadLevelXml(child);
                if (level == null)
                {
                    succeeded = false;
                }
            }
        }

        return succeeded;
    }


    public FCampaignLevel LoadLevelXml(XmlElement child)
    {
        FCampaignLevel level = new FCampaignLevel();
        if (level == null)
        {
            return null;
        }

        // mNextID advances only when a level is added, so a level's ID always equals its index in
        // mLevels. If the second element fails, the third gets ID 1 at index 1.
        level.ID = mNextID;

        bool success = level.LoadXml(child);
        if (success)
        {
            // A level whose LoadXml fails is still returned, but it is not added to the list and
            // its ID is given to the next level.
            mLevels.Add(level);
            ++mNextID;
            return level;
        }

        return level;
    }


    public FCampaignLevel GetLevel(string name)
    {
        if (name == null)
        {
            return null;
        }

        // Fast lookup if we were passed a level name.
        FCampaignLevel level;
        // The dictionary is filled only by LoadXml(string). After a direct LoadXml(XmlElement)
        // call, lookups fall through to the filename scan.
        if (mLevelDictionary.TryGetValue(name, out level))
        {
            return level;
        }

        // Otherwise try to find the level by filename.
        for (int i = 0; i < mLevels.Count; ++i)
        {
            if (mLevels[i].Filename == name)
            {
                return mLevels[i];
            }
        }

        return null;
    }


    public FCampaignLevel GetLevel(int id)
    {
        // Because IDs equal list indices, the ID is used directly as an index. Out-of-range IDs
        // return null.
        if (id >= 0 && id < mLevels.Count)
        {
            return mLevels[id];
        }

        return null;
    }
};
