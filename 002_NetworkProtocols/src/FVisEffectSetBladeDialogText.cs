/*
 * Carries a title and a description that Invoke hands to the HUD's blade page as its last entered
 * dialog. The values are loaded from XML attributes, save data or a deep copy. Both strings are
 * set empty in the constructor and again in Init.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectSetBladeDialogText : FVisEffect
{
	public FVisEffectSetBladeDialogText() : base()
	{
		Title = string.Empty;
		Description = string.Empty;
	}

	public string Title { get; protected set; }
	public string Description { get; protected set; }
	
	public override string ToString()
	{
		// The null checks keep ToString from throwing if either field is null; a null field prints
		// as empty.
		string localTitle = (Title != null) ? Title.ToString() : string.Empty;
		string localDescription = (Description != null) ? Description.ToString() : string.Empty;
		return string.Format("FVisEffectSetBladeDialogText: Title={0}, Description={1}.", localTitle, localDescription);
	}


	public override void Init()
	{
		base.Init();
		Title = string.Empty;
		Description = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }
		
		Title = root.GetAttrib("Title", Title);
		Description = root.GetAttrib("Description", Description);
		return true;
	}

	
	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		FVisEffectSetBladeDialogText effectSetBladeDialogText = effect as FVisEffectSetBladeDialogText;
		effectSetBladeDialogText.Title = Title;
		effectSetBladeDialogText.Description = Description;
	}


	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Title);
		writer.Write(Description);
	}

	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Title = reader.ReadString();
		Description = reader.ReadString();
	}


	public override bool Invoke(FVisWorld visWorld)
	{
		// Without a HUD or a blade page, nothing is set and false is returned. Otherwise the
		// result is whatever SetLastEnteredDialog reports.
		if (FApp.HUD == null || FApp.HUD.PageBlade == null)
		{
			return false;
		}

		return FApp.HUD.PageBlade.SetLastEnteredDialog(Title, Description);
	}
}
