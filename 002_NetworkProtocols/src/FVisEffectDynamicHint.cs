/*
 * Shows a dynamic hint with a title, body and avatar, optionally after a delay. The values come
 * from the Hint child element in XML or from a savegame. Invoke needs the world page, the vis
 * world and its DynamicHints object. When Destroy is set, it first removes the current hint dialog
 * and clears the queue, and then forces the new hint to trigger. Init leaves the fields at their
 * initializer values.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectDynamicHint : FVisEffect
{
	public string Title = string.Empty;
	public string Body = string.Empty;
	public string Avatar = string.Empty;
	public bool Destroy = true;
	/// <summary>
	/// -1 is the default passed to ForceTriggerHint when no Delay attribute is given.
	/// </summary>
	public float Delay = -1;

	public FVisEffectDynamicHint()
	{
	}

	public override string ToString()
	{
		string str = "VisDynamicHint: \n";
		str = str + "\tTitle: " + Title + "\n";
		str = str + "\tBody: " + Body + "\n";
		str = str + "\tAvatar: " + Avatar + "\n";
		str = str + "\tDelay: " + Delay + "\n";

		return str + ", " + base.ToString();
	}

	public override void Init()
	{
		base.Init();
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element)
				continue;

			XmlElement e = n as XmlElement;
			// Each Hint element overwrites all five fields, so with several Hint children only the
			// last one counts. Missing attributes reset the fields to fixed defaults, not to the
			// current values.
			if (e.Name == "Hint")
			{
                Title = e.GetAttrib("Title", string.Empty);
                Body = e.GetAttrib("Text", string.Empty);
                Avatar = e.GetAttrib("RecipientAvatar", string.Empty);
                Destroy = e.GetAttrib("Destroy", true);
                Delay = e.GetAttrib("Delay", -1f);
			}
		}

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		var e = (FVisEffectDynamicHint)effect;
		e.Title = Title;
		e.Body = Body;
		e.Avatar = Avatar;
		e.Destroy = Destroy;
		e.Delay = Delay;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Title);
		writer.Write(Body);
		writer.Write(Avatar);
		writer.Write(Destroy);
		writer.Write(Delay);
	}

	/// <summary>
	/// The class has save version 0 and reads every field unconditionally, in the same order
	/// SaveInternal writes them.
	/// </summary>
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Title = reader.ReadString();
		Body = reader.ReadString();
		Avatar = reader.ReadString();
        Destroy = reader.ReadBool();
        Delay = reader.ReadFloat();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		FPageVisWorld p = FApp.PageVisWorld;
		if (p == null || visWorld == null || visWorld.DynamicHints == null)
			return false;
		
		// With Destroy false, the new hint is triggered without removing the current dialog or
		// emptying the queue.
		if (Destroy)
		{
			p.TryRemoveDynamicHintDialog();
			p.ClearHintQueue();
		}

        visWorld.DynamicHints.ForceTriggerHint(Title, Body, Avatar, Delay);
        return true;
	}
}
