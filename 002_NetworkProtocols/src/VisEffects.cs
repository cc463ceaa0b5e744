/*
 * Defines scripted visual effects that can be built from XML by a "Type" attribute, deep-copied,
 * written to and read back from a savegame, and run against an FVisWorld. A static table maps each
 * type string to a subclass's public parameterless constructor. CreateFromXmlNode uses it to
 * construct the subclass, then calls that subclass's LoadXml, which resets defaults through Init
 * and reads attributes. In the subclasses shown, every override of Init, LoadXml, DeepCopyData,
 * SaveInternal and LoadInternal calls the base version first, so the base Name always precedes
 * subclass fields in the save stream. Invoke performs the effect and reports success.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffect : ISaveRef
{
    /// <summary>
    /// Resets fields to their defaults. LoadXml calls it before reading attributes, and each
    /// attribute read passes the value set here as its fallback. Overrides call base.Init first.
    /// </summary>
    public virtual void Init()
    {
        this.Name = string.Empty;
    }

    /// <summary>
    /// This dictionary is the result of parts of the code calling AddConstructorInfo to
    /// associate a unique string with the parameterless constructor of a class derived from
    /// FVisEffect.  The constructor is called when deserializing from XML to create an
    /// instance of an effect.
    /// </summary>
    static protected Dictionary<string, ConstructorInfo> mEffectConstructors;

    /// <summary>
    /// Runs once before FVisEffect is first used, so every built-in type string is registered
    /// before AllocateForXmlNode can look one up. Each name must be unique, because Dictionary.Add
    /// throws on a repeated key.
    /// </summary>
    static FVisEffect()
    {
        mEffectConstructors = new Dictionary<string, ConstructorInfo>();

        AddConstructorInfo("PlaySound", typeof(FVisEffectPlaySound));
        AddConstructorInfo("DialogBubble", typeof(FVisEffectDialogBubble));
        AddConstructorInfo("DynamicHint", typeof(FVisEffectDynamicHint));
        AddConstructorInfo("Objective", typeof(FVisEffectObjective));
        AddConstructorInfo("ActivateVisTrigger", typeof(FVisEffectActivateVisTrigger));
        AddConstructorInfo("CreateGameObject", typeof(FVisEffectCreateGameObject));
        AddConstructorInfo("DestroyGameObject", typeof(FVisEffectDestroyGameObject));
        AddConstructorInfo("EndTurnButton", typeof(FVisEffectEndTurnButton));
        AddConstructorInfo("AutoHint", typeof(FVisEffectAutoHint));
        AddConstructorInfo("GlobalBuffFX", typeof(FVisEffectGlobalBuffFX));
        AddConstructorInfo("SetPregameMode", typeof(FVisEffectSetPregameMode));
        AddConstructorInfo("SetStoreFocusItem", typeof(FVisEffectSetStoreFocusItem));
        AddConstructorInfo("SetBladeDialogText", typeof(FVisEffectSetBladeDialogText));
        AddConstructorInfo("Wind", typeof(FVisEffectWind));
        AddConstructorInfo("HideAP", typeof(FVisEffectHideAP));
        AddConstructorInfo("ClientFTUEStep", typeof(FVisEffectClientFTUEStep));
        AddConstructorInfo("MusicIntensity", typeof(FVisEffectMusicIntensity));
        AddConstructorInfo("AnimationOverride", typeof(FVisEffectAnimationOverride));
    }

    /// <summary>
    /// This function is used to associate a unique string with a class derived from
    /// <see cref="FVisEffect"/>.  Types without a parameterless constructor are ignored.
    /// </summary>
    /// <param name="name">the unique string to give to the class</param>
    /// <param name="type">the class type to associate with the unique string</param>
    public static void AddConstructorInfo(string name, Type type)
    {
        // GetConstructor with Type.EmptyTypes finds only a public constructor that takes no
        // arguments. Null means the type can't be built from XML, so it is skipped without an
        // error.
        ConstructorInfo constructorInfo = type.GetConstructor(Type.EmptyTypes);
        if (constructorInfo == null)
            return;

        // Add throws ArgumentException if the name was already registered, whether by the static
        // constructor or by an earlier call.
        mEffectConstructors.Add(name, constructorInfo);
    }

    /// <summary>
    /// This function reads the identifier string from the "Type" attribute.  If a constructor
    /// is registered for that string, it calls that constructor and returns the result as a
    /// derived object instance.  If it doesn't find a mapping, it returns a null object reference.
    /// </summary>
    /// <param name="root">the loaded XmlElement from the XmlDocument object</param>
    /// <returns>
    /// an object of the derived class associated with the identifier string, or null if there is
    /// no string->constructor mapping
    /// </returns>
    public static FVisEffect AllocateForXmlNode(XmlElement root)
    {
        // The "Type" attribute selects the subclass; for example, Type="Wind" maps to
        // FVisEffectWind.
        string identifier = root.GetAttrib("Type");
        if (identifier == null)
        {
            return null;
        }

        ConstructorInfo constructorInfo;
        if (!mEffectConstructors.TryGetValue(identifier, out constructorInfo) )
        {
            return null;
        }

        // Invoke(null) runs the parameterless constructor. The as-cast yields null if the
        // registered type does not derive from FVisEffect, and callers treat that like an unknown
        // type.
        return constructorInfo.Invoke(null) as FVisEffect;
    }

    /// <summary>
    /// Construction happens in two steps: allocate the subclass from the Type attribute, then let
    /// its LoadXml override fill the fields. It returns null when the type is missing or
    /// unregistered or when LoadXml reports failure, so callers get either a loaded effect or
    /// nothing.
    /// </summary>
    public static FVisEffect CreateFromXmlNode(XmlElement root)
    {
        FVisEffect fVisEffect = AllocateForXmlNode(root);

        if (fVisEffect == null)
        {
            return null;
        }

        bool retVal = fVisEffect.LoadXml(root);

        if (!retVal)
        {
            return null;
        }

        return fVisEffect;
    }

    /// <summary>
    /// This is the base step of the LoadXml chain. It resets through the virtual Init, so the
    /// subclass's own defaults are restored too, and only then reads Name. Subclasses call this
    /// first and stop if it returns false.
    /// </summary>
    public virtual bool LoadXml(XmlElement root)
    {
        Init();

        bool retValue = true;

        this.Name = root.GetAttrib("Name", Name);
        return retValue;
    }

    //The primary key for the effect.
    public string Name { get; protected set; }

    public override string ToString()
    {
        return string.Format( "Name={0}", Name);
    }

    /// <summary>
    /// Creates a fresh instance of the runtime subclass, which needs a public parameterless
    /// constructor. The DeepCopyData chain then copies each level's fields into it.
    /// </summary>
    public FVisEffect DeepCopy()
    {
        FVisEffect copy = (FVisEffect)Activator.CreateInstance(GetType());
        DeepCopyData(copy);
        return copy;
    }

    /// <summary>
    /// SaveInternal and LoadInternal must write and read the same fields in the same order.
    /// Subclasses append their own fields after Name.
    /// </summary>
    public virtual void SaveInternal(FSavegameWriter writer)
    {
        writer.Write(Name);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        Name = reader.ReadString();
    }

    /// <summary>
    /// Each override calls base first, then casts the target to its own type. The cast holds
    /// because DeepCopy created the target from GetType().
    /// </summary>
    protected virtual void DeepCopyData(FVisEffect e)
    {
        e.Name = Name;
    }

    /// <summary>
    /// The base effect does nothing and reports failure. Subclasses return their own success
    /// result.
    /// </summary>
    public virtual bool Invoke(FVisWorld visWorld) { return false; }
}

[SaveVersion(0)]
public class FVisEffectActivateVisTrigger : FVisEffect
{
    public FVisEffectActivateVisTrigger()
    {
    }

    public string VisTriggerName { get; protected set; }

    public bool Activate { get; protected set; }

    public override string ToString()
    {
        return string.Format("FVisEffectActivateVisTrigger: Name={0}, Activate={1}", VisTriggerName, Activate );
    }

    public override void Init()
    {
        base.Init();

        VisTriggerName = string.Empty;
        Activate = true;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // VisTriggerName is read from the same "Name" attribute as the base Name, so after an XML
        // load both hold the same string.
        VisTriggerName = root.GetAttrib("Name", VisTriggerName);
        // Activate defaults to true in Init, so an effect without this attribute activates the
        // trigger.
        Activate = root.GetAttrib("Activate", Activate);
        return true;
    }

    protected override void DeepCopyData(FVisEffect effect)
    {
        base.DeepCopyData(effect);

        FVisEffectActivateVisTrigger e = (FVisEffectActivateVisTrigger)effect;

        e.VisTriggerName = VisTriggerName;
        e.Activate = Activate;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.Write(VisTriggerName);
        writer.Write(Activate);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        VisTriggerName = reader.ReadString();
        Activate = reader.ReadBool();
    }

    /// <summary>
    /// Fails without changing anything if the world, its trigger manager, or a trigger with that
    /// name is missing. Otherwise it returns the manager's result for activating or deactivating
    /// that trigger.
    /// </summary>
    public override bool Invoke(FVisWorld visWorld)
    {
        if (visWorld == null)
        {
            return false;
        }

        FVisTriggerManager triggerManager = visWorld.Triggers;
        if (triggerManager == null)
        {
            return false;
        }

        FVisTrigger trigger = triggerManager.GetTrigger(VisTriggerName);
        if (trigger == null)
        {
            return false;
        }

        bool retVal = false;

        if (Activate)
        {
            retVal = triggerManager.ActivateTrigger(VisTriggerName);
        }
        else
        {
            retVal = triggerManager.DeactivateTrigger(VisTriggerName);
        }

        return retVal;
    }
}

/// <summary>
/// Overrides the animation of the unit found by TriggerName, or returns that unit's animation to
/// normal.
/// </summary>
[SaveVersion(0)]
public class FVisEffectAnimationOverride : FVisEffect
{
    public FVisEffectAnimationOverride()
    {
    }

    public string AnimName { get; protected set; }

    public string TriggerName { get; protected set; }

    public bool Loop { get; protected set; }

    public bool ReturnToNormal { get; protected set; }

    public override string ToString()
    {
        return string.Empty;
    }

    public override void Init()
    {
        base.Init();

        AnimName = string.Empty;
        TriggerName = string.Empty;
        Loop = true;
        ReturnToNormal = false;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        AnimName = root.GetAttrib("AnimName", AnimName);
        TriggerName = root.GetAttrib("TriggerName", TriggerName);
        Loop = root.GetAttrib("Loop", Loop);
        ReturnToNormal = root.GetAttrib("ReturnToNormal", ReturnToNormal);
        return true;
    }

    protected override void DeepCopyData(FVisEffect effect)
    {
        base.DeepCopyData(effect);

        FVisEffectAnimationOverride e = (FVisEffectAnimationOverride)effect;

        e.AnimName = AnimName;
        e.TriggerName = TriggerName;
        e.Loop = Loop;
        e.ReturnToNormal = ReturnToNormal;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.Write(AnimName);
        writer.Write(TriggerName);
        writer.Write(Loop);
        writer.Write(ReturnToNormal);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        AnimName = reader.ReadString();
        TriggerName = reader.ReadString();
        Loop = reader.ReadBool();
        ReturnToNormal = reader.ReadBool();
    }

    public override bool Invoke(FVisWorld visWorld)
    {
        if (visWorld == null)
        {
            return false;
        }

        FVisUnit unit = visWorld.GetUnitByTriggerName(TriggerName);
        if (unit == null)
        {
            return false;
        }

        // Only an idle unit that has an idle action can be overridden; a busy unit makes the
        // effect fail.
        if (!unit.GetIsIdle() || unit.GetIdleAction() == null)
        {
            return false;
        }

        // "Wave" has its own play and stop calls and ignores Loop. Any other AnimName is played as
        // a special animation keyed by the unit ID. ReturnToNormal selects stopping instead of
        // playing.
        if (AnimName == "Wave")
        {
            if (!ReturnToNormal)
            {
                return unit.GetIdleAction().PlayWaveAnimation();
            }
            else
            {
                return unit.GetIdleAction().StopWaveAnimation();
            }
        }
        else
        {
            if (!ReturnToNormal)
            {
                return unit.GetIdleAction().PlaySpecialAnimation(AnimName, unit.ID, Loop);
            }
            else
            {
                return unit.GetIdleAction().StopSpecialAnimation(unit.ID);
            }
        }
    }
}

/// <summary>
/// Creates or removes an auto hint through the trigger manager. Its save layout has six versions,
/// numbered 0 to 5, which LoadInternal reads back.
/// </summary>
[SaveVersion(5)]
public class FVisEffectAutoHint : FVisEffect
{
    /// <summary>
    /// Delay used when the XML gives none: 4.0, converted to Fix64.
    /// </summary>
    private static readonly Fix64 cDefaultHintDelay = (Fix64)4.0f;

    public FVisEffectAutoHint()
    {
    }

    public string HintName { get; protected set; }

    public string HintType { get; protected set; }

    public string Unit { get; protected set; }

    public string Tags { get; protected set; }

    public string Tags2 { get; protected set; }

    public string Player { get; protected set; }

    public string TargetUnit { get; protected set; }

    public FPoint2 TargetTile { get; protected set; }

    public bool Destroy { get; protected set; }

    public Fix64 Delay { get; protected set; }

    public string Prefab { get; protected set; }

    public string Node { get; protected set; }

    public string CardName { get; protected set; }

    public override string ToString()
    {
        return string.Empty;
    }

    public override void Init()
    {
        base.Init();

        HintName = string.Empty;
        HintType = string.Empty;
        Unit = string.Empty;
        Tags = string.Empty;
        Tags2 = string.Empty;
        Player = string.Empty;
        TargetUnit = string.Empty;
        TargetTile = FPoint2.invalid;
        Destroy = false;
        Delay = cDefaultHintDelay;
        Prefab = string.Empty;
        Node = string.Empty;
        CardName = string.Empty;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        HintName = root.GetAttrib("HintName", HintName);
        HintType = root.GetAttrib("HintType", HintType);
        Unit = root.GetAttrib("Unit", Unit);
        Tags = root.GetAttrib("Tags", Tags);
        Tags2 = root.GetAttrib("Tags2", Tags2);
        Player = root.GetAttrib("Player", Player);
        TargetUnit = root.GetAttrib("TargetUnit", TargetUnit);
        TargetTile = root.GetAttrib("TargetTile", TargetTile);
        Destroy = root.GetAttrib("Destroy", Destroy);
        Delay = root.GetAttrib("Delay", Delay);
        Prefab = root.GetAttrib("Prefab", Prefab);
        Node = root.GetAttrib("Node", Node);
        CardName = root.GetAttrib("CardName", CardName);
        return true;
    }

    protected override void DeepCopyData(FVisEffect effect)
    {
        base.DeepCopyData(effect);

        FVisEffectAutoHint e = (FVisEffectAutoHint)effect;

        e.HintName = HintName;
        e.HintType = HintType;
        e.Unit = Unit;
        e.Tags = Tags;
        e.Tags2 = Tags2;
        e.Player = Player;
        e.TargetUnit = TargetUnit;
        e.TargetTile = TargetTile;
        e.Destroy = Destroy;
        e.Delay = Delay;
        e.Prefab = Prefab;
        e.Node = Node;
        e.CardName = CardName;
    }

    /// <summary>
    /// Writes every field in the same order that LoadInternal reads for a version 5 save.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.Write(HintName);
        writer.Write(HintType);
        writer.Write(Unit);
        writer.Write(Tags);
        writer.Write(Tags2);
        writer.Write(Player);
        writer.Write(TargetUnit);
        writer.Write(TargetTile);
        writer.Write(Destroy);
        writer.Write(Delay);
        writer.Write(Prefab);
        writer.Write(Node);
        writer.Write(CardName);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        // Gets the version recorded for this type in the save being read. Each later block of
        // fields is read only if that version contains it. For example, a version 2 save yields
        // HintName, Unit, Tags, Player, TargetUnit, TargetTile, Destroy and Delay. HintType,
        // Tags2, Prefab, Node and CardName keep their current values.
        int version = reader.GetVersion(typeof(FVisEffectAutoHint));

        HintName = reader.ReadString();
        if (version >= 3)
        {
            HintType = reader.ReadString();
        }
        Unit = reader.ReadString();

        if (version >= 1)
        {
            Tags = reader.ReadString();

            if (version >= 5)
            {
                Tags2 = reader.ReadString();
            }

            Player = reader.ReadString();
        }

        TargetUnit = reader.ReadString();
        TargetTile = reader.ReadFPoint2();
        Destroy = reader.ReadBool();

        // A version 0 save holds two integers after Destroy. They are read and discarded so the
        // following reads stay aligned.
        if (version == 0)
        {
            var obsolete_X = reader.ReadInt();
            var obsolete_Y = reader.ReadInt();
        }

        if (version >= 2)
        {
            Delay = reader.ReadFix64();
        }

        if (version >= 3)
        {
            Prefab = reader.ReadString();
            Node = reader.ReadString();
        }

        if (version >= 4)
        {
            CardName = reader.ReadString();
        }
    }

    public override bool Invoke(FVisWorld visWorld)
    {
        if (visWorld == null)
        {
            return false;
        }

        // When Destroy is set, the hint named HintName is removed. Otherwise a hint is created
        // from all the loaded fields.
        if (Destroy)
        {
            visWorld.Triggers.DestroyAutoHint(HintName);
            return true;
        }
        else
        {
            visWorld.Triggers.CreateAutoHint(HintName, HintType, Delay, Unit, Tags, Tags2, Player, TargetUnit, TargetTile, Prefab, Node, CardName);
        }

        return false;
    }
}
