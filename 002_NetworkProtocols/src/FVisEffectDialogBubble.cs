/*
 * Defines the data for one dialog bubble and the visual effect that queues a list of bubbles on
 * the world page. FDialogBubbleData can be filled from XML, copied, written to and read from
 * versioned savegames, and sent over the network. The network path uses a separate unversioned
 * format with the same field order. FVisEffectDialogBubble builds one FDialogBubbleData per Bubble
 * child element and saves them as a reference list. When invoked, it first dismisses any bubble
 * currently shown. It then resolves each bubble's recipient tags to sim IDs and queues the bubbles
 * in list order. If the list is empty, the Clear flag alone can request that the bubbles be
 * dismissed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using TangoSim;
using BXPCoreUtil;


[SaveVersion(10)]
public class FDialogBubbleData : ISaveRef
{
    /// <summary>
    /// Recipient tags are stored split on '.' and rejoined with '.' by TagsToStrings.
    /// </summary>
    public List<string> RecipientTags { get; set; } = null;
    // the avatar to show in the bubble
    // for vis popups, this is a two part file name play_0.png will show their head but the player could have a custom image
    public string RecipientAvatar { get; set; } = null;
    public string RecipientVisibleName { get; set; } = null;
    public string Text { get; set; } = null;
    public string MobileText { get; set; } = null;
    public float Duration { get; set; } = 0;
    public bool Modal { get; set; } = false;
    public bool Taunt { get; set; } = false;
    public InnerDock Position { get; set; } = default;
    public float OffsetX { get; set; } = 0;
    public float OffsetY { get; set; } = 0;
    public bool ShouldLocalize { get; set; } = false;
    public bool ShouldPause { get; set; } = false;
    // the simids associated with the recipienttags (used for certain types like "EnemySpawned")
    public List<FSimID> SimIDs { get; set; } = null;
    public string ClientActionName { get; set; } = null;
    public bool IsDynamicHint { get; set; } = false;
    public string DynamicHintName { get; set; } = null;

    public FDialogBubbleData()
    {
    }

    public override string ToString()
    {
        return string.Format("BubbleData: RecipientTags={0}, RecipAvatar={1}, RecipVisName={2}, Text={3}, MobileText={4}, Duration={5}, Modal={6}, Taunt={7}, ShouldLocalize={8}, ShouldPause={9}, ClientActionName={10}, Position={11}, OffsetX={12}, OffsetY={13}, IsDynamicHint={14}, DynamicHintName={15}",
            TagsToStrings(),
            RecipientAvatar,
            RecipientVisibleName,
            Text,
            MobileText,
            Duration.ToString(),
            Modal,
            Taunt,
            ShouldLocalize,
            ShouldPause,
            ClientActionName,
            Position.ToString(),
            OffsetX,
            OffsetY,
            IsDynamicHint,
            DynamicHintName);
    }

    /// <summary>
    /// Reuses existing lists instead of replacing them, so callers holding a list reference see it
    /// emptied. Duration defaults to 3, Position to Top and ShouldLocalize to true. These defaults
    /// are the fallbacks that LoadXml uses for Text, MobileText, Duration and Modal.
    /// </summary>
    public void Init()
    {
        if (RecipientTags == null)
        {
            RecipientTags = new List<string>();
        }
        else
        {
            RecipientTags.Clear();
        }
        RecipientAvatar = string.Empty;
        RecipientVisibleName = string.Empty;
        Text = string.Empty;
        MobileText = string.Empty;
        Duration = 3;
        Modal = false;
        Taunt = false;
        Position = InnerDock.Top;
        OffsetX = 0;
        OffsetY = 0;
        ShouldLocalize = true;
        ShouldPause = false;
        if (SimIDs == null)
        {
            SimIDs = new List<FSimID>();
        }
        else
        {
            SimIDs.Clear();
        }
        ClientActionName = string.Empty;
        IsDynamicHint = false;
        DynamicHintName = string.Empty;
    }

    protected string TagsToStrings()
    {
        // Returns "None" for a null or empty tag list. Otherwise the tags are joined with dots, so
        // ["Hero","Boss"] becomes "Hero.Boss".
        if (RecipientTags == null || RecipientTags.Count <= 0)
        {
            return "None";
        }

        string s = string.Empty;
        for (int i = 0; i < RecipientTags.Count; i++)
        {
            if (i != 0)
            {
                s += ".";
            }
            s += RecipientTags[i];
        }
        return s;
    }

    public bool LoadXml(XmlElement root)
    {
        string tags = root.GetAttrib("Recipient", string.Empty);

        RecipientAvatar = root.GetAttrib("RecipientAvatar", RecipientAvatar);

        // Adds the extension when it is missing, so "play_0" becomes "play_0.png". A value that
        // already contains ".png" anywhere is left as is.
        if (!string.IsNullOrEmpty(RecipientAvatar)
            && !RecipientAvatar.Contains(".png"))
        {
            RecipientAvatar = RecipientAvatar + ".png";
        }

        // The visible name is passed through localization only when present. An absent attribute
        // leaves the current RecipientVisibleName untouched.
        string recipVisName = root.GetAttrib("RecipientVisibleName", string.Empty);
        if (!string.IsNullOrEmpty(recipVisName))
        {
            RecipientVisibleName = FLoc.GetString(recipVisName);
        }
        Text = root.GetAttrib("Text", Text);
        MobileText = root.GetAttrib("MobileText", MobileText);
        Duration = root.GetAttrib("Duration", Duration);
        Modal = root.GetAttrib("Modal", Modal);
        // Unlike Text, MobileText, Duration and Modal, these attributes fall back to fixed
        // defaults, not to the current values.
        Taunt = root.GetAttrib("Taunt", false);
        switch (root.GetAttrib("Position", string.Empty))
        {
                case "TopLeft": 
                    Position = InnerDock.TopLeft;
                    break;
                case "Top":
                    Position = InnerDock.Top;
                    break;
                case "TopRight":
                    Position = InnerDock.TopRight;
                    break;
                case "Left":
                    Position = InnerDock.Left;
                    break;
                case "Center":
                    Position = InnerDock.Center;
                    break;
                case "Right":
                    Position = InnerDock.Right;
                    break;
                case "BottomLeft":
                    Position = InnerDock.BottomLeft;
                    break;
                case "Bottom":
                    Position = InnerDock.Bottom;
                    break;
                case "BottomRight":
                    Position = InnerDock.BottomRight;
                    break;
                // Any missing or unrecognised Position string falls back to Top.
                default:
                    Position = InnerDock.Top;
                    break;
        }
        OffsetX = root.GetAttrib("OffsetX", 0.0f);
        OffsetY = root.GetAttrib("OffsetY", 0.0f);
        ShouldLocalize = root.GetAttrib("ShouldLocalize", true);
        ShouldPause = root.GetAttrib("ShouldPause", false);
        ClientActionName = root.GetAttrib("ClientActionName", string.Empty);

        // Tags are appended, not replacing what is there. This is why
        // FVisEffectDialogBubble.LoadXml calls Init first to empty the list. For example,
        // "Hero.Enemy" adds "Hero" and "Enemy". IsDynamicHint and DynamicHintName are not read
        // from XML.
        if(FCoreUtil.Valid(tags))
        {
            if (RecipientTags == null)
            {
                RecipientTags = new List<string>();
            }

            string[] t = tags.Split('.');
            for (int i = 0; i < t.Length; i++)
            {
                RecipientTags.Add(t[i]);
            }
        }

        return true;
    }

    /// <summary>
    /// Builds a new instance with its own copies of both lists. Both RecipientTags and SimIDs must
    /// be non-null here, which Init guarantees.
    /// </summary>
    public FDialogBubbleData DeepCopyData()
    {
        FDialogBubbleData a = new FDialogBubbleData();

        a.RecipientTags = new List<string>();
        for(int i = 0; i < RecipientTags.Count; i++)
        {
            a.RecipientTags.Add(RecipientTags[i]);
        }

        a.RecipientAvatar = RecipientAvatar;
        a.RecipientVisibleName = RecipientVisibleName;
        a.Text = Text;
        a.MobileText = MobileText;

        a.Duration = Duration;
        a.Modal = Modal;
        a.Taunt = Taunt;
        a.Position = Position;
        a.OffsetX = OffsetX;
        a.OffsetY = OffsetY;
        a.ShouldLocalize = ShouldLocalize;
        a.ShouldPause = ShouldPause;
        a.SimIDs = new List<FSimID>();
        for (int i = 0; i < SimIDs.Count; i++)
        {
            a.SimIDs.Add(SimIDs[i]);
        }
        a.ClientActionName = ClientActionName;
        a.IsDynamicHint = IsDynamicHint;
        a.DynamicHintName = DynamicHintName;

        return a;
    }

    /// <summary>
    /// The write order must match the newest branch of LoadInternal exactly. Any new field goes at
    /// the end, together with a higher SaveVersion and a version check in LoadInternal.
    /// </summary>
    public void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(RecipientTags);
        writer.Write(RecipientAvatar);
        writer.Write(RecipientVisibleName);
        writer.Write(Text);
        writer.Write(MobileText);
        writer.Write(Duration);
        writer.Write(Modal);
        writer.WriteList(SimIDs);
        writer.Write(Taunt);
        writer.Write(ShouldLocalize);
        writer.Write(ShouldPause);
        writer.Write(ClientActionName);
        writer.WriteEnum(Position);
        writer.Write(OffsetX);
        writer.Write(OffsetY);
        writer.Write(IsDynamicHint);
        writer.Write(DynamicHintName);
    }

    public void LoadInternal(FSavegameReader reader)
    {
        // Each version check restores a field added in that version, and older records receive
        // fixed defaults. For example, a version-5 record reads the fields through Modal, discards
        // one bool, then reads SimIDs, Taunt and ShouldLocalize. ShouldPause, ClientActionName,
        // Position, the offsets and the hint fields then get their defaults.
        int version = reader.GetVersion(typeof(FDialogBubbleData));

        RecipientTags = reader.ReadStringList(false);
        if (version >= 1)
        {
            RecipientAvatar = reader.ReadString();
            RecipientVisibleName = reader.ReadString();
        }
        else
        {
            RecipientAvatar = string.Empty;
            RecipientVisibleName = string.Empty;
        }
        Text = reader.ReadString();
        if (version >= 4)
        {
            MobileText = reader.ReadString();
        }
        else
        {
            MobileText = string.Empty;
        }
        Duration = reader.ReadFloat();
        if (version >= 2)
        {
            Modal = reader.ReadBool();
        }
        else
        {
            Modal = false;
        }
        // Versions 3 to 7 stored an extra bool that is no longer kept. It is read and discarded so
        // the following fields stay aligned.
        if (version >= 3 && version < 8)
        {
            reader.ReadBool();
        }
        SimIDs = reader.ReadList<FSimID>();
        if (version >= 5)
        {
            Taunt = reader.ReadBool();
            ShouldLocalize = reader.ReadBool();
        }
        else
        {
            Taunt = false;
            ShouldLocalize = true;
        }
        if (version >= 6)
        {
            ShouldPause = reader.ReadBool();
        }
        else
        {
            ShouldPause = false;
        }
        if (version >= 7)
        {
            ClientActionName = reader.ReadString();
        }
        else
        {
            ClientActionName = string.Empty;
        }
        if (version >= 8)
        {
            Position = reader.ReadEnum<InnerDock>(InnerDock.Center);
            OffsetX = reader.ReadFloat();
            OffsetY = reader.ReadFloat();
        }
        else
        {
            // Old records default to Center, whereas Init and LoadXml default to Top.
            Position = InnerDock.Center;
            OffsetX = 0;
            OffsetY = 0;
        }

        if (version >= 9)
        {
            IsDynamicHint = reader.ReadBool();
        }
        else
        {
            IsDynamicHint = false;
        }

        if (version >= 10)
        {
            DynamicHintName = reader.ReadString();
        }
        else
        {
            DynamicHintName = string.Empty;
        }
    }

    /// <summary>
    /// Write our state to the specified write, only those members which need to cross the network.
    /// </summary>
    public void NetWrite(FBinWriter writer)
    {
        // This format has no version number, so NetRead must read the same fields in the same
        // order and with the same types. Position is sent as its integer value.
        writer.Write(RecipientTags);
        writer.Write(RecipientAvatar);
        writer.Write(RecipientVisibleName);
        writer.Write(Text);
        writer.Write(MobileText);
        writer.Write(Duration);
        writer.Write(Modal);
        writer.WriteBinaryObjectList<FSimID>(SimIDs, false);
        writer.Write(Taunt);
        writer.Write(ShouldLocalize);
        writer.Write(ShouldPause);
        writer.Write(ClientActionName);
        writer.Write((int)Position);
        writer.Write(OffsetX);
        writer.Write(OffsetY);
        writer.Write(IsDynamicHint);
        writer.Write(DynamicHintName);
    }


    /// <summary>
    /// Read the state from the reader.
    /// </summary>
    public void NetRead(FBinReader reader)
    {
        // Mirrors NetWrite field for field. A mismatch in order or type would shift every later
        // read.
        RecipientTags = reader.ReadStringList(false);
        RecipientAvatar = reader.ReadString();
        RecipientVisibleName = reader.ReadString();
        Text = reader.ReadString();
        MobileText = reader.ReadString();
        Duration = reader.ReadFloat();
        Modal = reader.ReadBool();
        SimIDs = reader.ReadBinaryObjectList<FSimID>(false);
        Taunt = reader.ReadBool();
        ShouldLocalize = reader.ReadBool();
        ShouldPause = reader.ReadBool();
        ClientActionName = reader.ReadString();
        Position = (InnerDock)reader.ReadInt();
        OffsetX = reader.ReadFloat();
        OffsetY = reader.ReadFloat();
        IsDynamicHint = reader.ReadBool();
        DynamicHintName = reader.ReadString();
    }
}

/// <summary>
/// Shows a dialog bubble to the player
/// </summary>
[SaveVersion(2)]
public class FVisEffectDialogBubble : FVisEffect
{
    /// <summary>
    /// Records older than this version hold a leftover string before the bubble list. LoadInternal
    /// reads that string and discards it.
    /// </summary>
    private const int cRemovedFinishVariableVersion = 1;

    public List<FDialogBubbleData> BubbleData = new List<FDialogBubbleData>();
    /// <summary>
    /// When the bubble list is empty, this flag alone makes Invoke dismiss the current and cached
    /// bubbles.
    /// </summary>
    public bool Clear = false;

    public FVisEffectDialogBubble()
    {
        
    }

    public override string ToString()
    {
        string str = "VisPopupDialog: ";
        for (int i = 0; i < BubbleData.Count; i++)
        {
            str += BubbleData[i].ToString();
        }

        return str + ", " + base.ToString();
    }

    public override void Init()
    {
        base.Init();

        BubbleData.Clear();
        Clear = false;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Clear = root.GetAttrib("Clear", Clear);

        // Non-element nodes such as comments are skipped. Each Bubble element becomes one entry,
        // in document order. Init runs before LoadXml so that the appended tags start from an
        // empty list.
        foreach (XmlNode n in root.ChildNodes)
        {
            if (n.NodeType != XmlNodeType.Element)
                continue;

            XmlElement e = n as XmlElement;
            if (e.Name == "Bubble")
            {
                FDialogBubbleData bubbleData = new FDialogBubbleData();
                bubbleData.Init();

                bubbleData.LoadXml(e);

                BubbleData.Add(bubbleData);
            }
        }

        return true;
    }

    protected override void DeepCopyData(FVisEffect effect)
    {
        base.DeepCopyData(effect);

        var e = (FVisEffectDialogBubble)effect;

        e.Clear = Clear;
        // The copies are appended to the target's existing list.
        for (int i = 0; i < BubbleData.Count; i++)
        {
            e.BubbleData.Add(BubbleData[i].DeepCopyData());
        }
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteRefList(BubbleData);
        writer.Write(Clear);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        int version = reader.GetVersion(typeof(FVisEffectDialogBubble));
        // Only version-0 records contain the discarded string. The Clear flag exists from version
        // 2, and older records default it to false.
        if (version < cRemovedFinishVariableVersion)
        {
            reader.ReadString();
        }

        BubbleData = reader.ReadRefList<FDialogBubbleData>();
        if (version >= 2)
        {
            Clear = reader.ReadBool();
        }
        else
        {
            Clear = false;
        }
    }

    public override bool Invoke(FVisWorld visWorld)
    {
        
        bool success = false;
        FPageVisWorld p = FApp.PageVisWorld;
        if (p != null && BubbleData != null && BubbleData.Count > 0)
        {
            // Any bubble on screen and any cached bubbles are dropped before the new ones are
            // queued, so this effect replaces earlier bubbles instead of adding to them.
            p.ClearCachedBubbles();
            p.DismissDialogBubble();
            for (int i = 0; i < BubbleData.Count; i++)
            {
                List<FSimID> logicalSimIDs = new List<FSimID>();
                // SimIDs is replaced on the same instance that is then queued. The resolved
                // recipients therefore travel with the bubble data.
                BubbleData[i].SimIDs = new List<FSimID>();
                visWorld.SimWorld.GetLogicalSimIDs(FRandom.Generic, FSimID.Invalid, FSimID.Invalid, null, BubbleData[i].RecipientTags, logicalSimIDs, null, BubbleData[i].SimIDs);

                p.QueueDialogBubbleData(BubbleData[i]);
            }
            success = true;
        }
        else if (p != null && Clear == true)
        {
            p.ClearCachedBubbles();
            p.DismissDialogBubble();
            success = true;
        }
        return success;
    }
}
