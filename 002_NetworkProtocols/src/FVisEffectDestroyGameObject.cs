/*
 * Destroys a scene object found by name, typically one created by FVisEffectCreateGameObject with
 * a matching ObjectName. The name comes from XML or a savegame, and Init resets it to empty.
 */
using System;
using System.Xml;
using UnityEngine;
using BXPCoreUtil;


[SaveVersion(0)]
public class FVisEffectDestroyGameObject : FVisEffect
{
	public string ObjectName { get; protected set; } = null;

	public FVisEffectDestroyGameObject()
	{
	}

	public override string ToString()
	{
		return string.Format("FVisEffectDestroyGameObject: ObjectName={0}", ObjectName);
	}

	public override void Init()
	{
		base.Init();

		ObjectName = string.Empty;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		ObjectName = root.GetAttrib("ObjectName", ObjectName);

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		FVisEffectDestroyGameObject e = (FVisEffectDestroyGameObject)effect;
		e.ObjectName = ObjectName;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(ObjectName);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		ObjectName = reader.ReadString();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return false;
		}

		// GameObject.Find returns only one active object with this name. Invoke returns true only
		// when such an object exists and destruction is requested.
		GameObject go = GameObject.Find(ObjectName);
		if(go != null)
		{
			UnityEngine.Object.Destroy(go);
			return true;
		}
		return false;
	}
}
