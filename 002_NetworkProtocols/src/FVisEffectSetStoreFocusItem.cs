/*
 * Holds one item name, taken from the XML "FocusItem" attribute or from save data, and on Invoke
 * tells the HUD's store page to focus that item.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectSetStoreFocusItem : FVisEffect
{
	public FVisEffectSetStoreFocusItem() : base()
	{
		FocusItem = string.Empty;
	}

	public string FocusItem { get; protected set; }

	public override string ToString()
	{
		return string.Format("FVisEffectSetStoreFocusItem: FocusItem={0}.", FocusItem);
	}


	public override void Init()
	{
		base.Init();
		FocusItem = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }

		FocusItem = root.GetAttrib("FocusItem", FocusItem);
		return true;
	}


	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		FVisEffectSetStoreFocusItem effectSetStoreFocusItem = effect as FVisEffectSetStoreFocusItem;
		effectSetStoreFocusItem.FocusItem = FocusItem;
	}


	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(FocusItem);
	}


	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		FocusItem = reader.ReadString();
	}


	public override bool Invoke(FVisWorld visWorld)
	{
		// Returns false only when the HUD or the store page is missing. Once the page exists, the
		// effect reports true even for an empty FocusItem, since nothing from SetFocusItem is
		// used.
		if (FApp.HUD == null || FApp.HUD.PageStore == null)
		{
			return false;
		}

		FApp.HUD.PageStore.SetFocusItem(FocusItem);
		return true;
	}
}
