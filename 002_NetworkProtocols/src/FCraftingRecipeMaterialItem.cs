/*
 * Shows one material line of a crafting recipe: an icon docked at the left and a label to its
 * right with the required amount. Layout sizes both parts from the material type and then calls
 * UpdateMaterialStatus. UpdateMaterialStatus reads the player's current holding for that type,
 * sets the icon and label, and colours the label by HasRequiredQuantity. MaxQuantity and Type are
 * fixed at construction. CurrentQuantity changes only when UpdateMaterialStatus runs with player
 * meta present.
 */
using System;
using UnityEngine;
using TangoMeta;
using TangoSim;

public class FCraftingRecipeMaterialItem : FNode
{
	protected static readonly Vector2 cRarityIconSize = new Vector2(96f, 96);
	protected static readonly Vector2 cGoldIconSize = new Vector2(64f, 64f);
	protected FSprite mIcon = null;
	protected FLabel mProgressLabel = null;

	public MaterialType Type{ get; private set;}
	public int CurrentQuantity{ get; private set;}
	public int MaxQuantity{ get; private set;}

	public FCraftingRecipeMaterialItem(string name, MaterialType type, int maxQuantity)
		: base(name)
	{
		mIcon = new FSprite(this.Name + ".RecipeItemIcon", "BlackSquare.png");
		mIcon.SetParent(this);

		mProgressLabel = new FLabel(this.Name + ".LowerProgressDetails", "DefaultStyleLightStroke", string.Empty, 48f, false, true, false);
		mProgressLabel.Color = FColorNames.Get("UIBody");
		mProgressLabel.SetParent(this);

		MaxQuantity = maxQuantity;
		Type = type;
	}

	/// <summary>
	/// Gold and Gems get a 64x64 icon and the five seal types get 96x96. Any other type keeps a
	/// zero-size icon. The label takes the remaining width, so with size.x 400 a seal label is 304
	/// wide.
	/// </summary>
	public void Layout(Vector2 size)
	{
		Vector2 iconSize = Vector2.zero;
		switch(Type)
		{
		case MaterialType.Gold:
		case MaterialType.Gems:
			iconSize = cGoldIconSize;
			break;

		case MaterialType.SealRarity1:
		case MaterialType.SealRarity2:
		case MaterialType.SealRarity3:
		case MaterialType.SealRarity4:
		case MaterialType.SealRarity5:
			iconSize = cRarityIconSize;
			break;
		}

		mIcon.DockInside(this, InnerDock.Left, iconSize, 0, 0);

		mProgressLabel.JustificationX = FNode.Sides.Right;
		mProgressLabel.SetParent(this);
		mProgressLabel.DockOutside(mIcon, OuterDock.Right, new Vector2(size.x - iconSize.x, 64), 0, 0);

		UpdateMaterialStatus();
	}

	public void UpdateMaterialStatus()
	{
		// Without player meta, the icon, label and CurrentQuantity keep their previous values.
		if(FApp.PlayerMeta == null)
		{
			return;
		}

		string spriteName = string.Empty;

		switch (Type)
		{
		case MaterialType.Gold:
			spriteName = "IconGold.96.png";
			CurrentQuantity = FApp.PlayerMeta.Gold;
			break;

		case MaterialType.Gems:
			spriteName = "IconGems.96.png";
			CurrentQuantity = FApp.PlayerMeta.Gems;
			break;

		case MaterialType.SealRarity1:
		case MaterialType.SealRarity2:
		case MaterialType.SealRarity3:
		case MaterialType.SealRarity4:
		case MaterialType.SealRarity5:
			spriteName = FMaterialCostHelper.GetMaterialIcon(Type);
			// The enum value itself, cast to int, is the key passed to SealsOwned.
			CurrentQuantity = FApp.PlayerMeta.SealsOwned((int)Type);
			break;
		}

		// Types not handled above leave spriteName empty. So do seal types for which
		// GetMaterialIcon returns nothing. Either way the icon and label stay unchanged.
		if(string.IsNullOrEmpty(spriteName))
		{
			return;
		}

		mIcon.SetSprite(spriteName);
		// The label shows only the required amount. The current holding shows only through the
		// colour: for example, 3 owned of 5 needed gives the disabled colour.
		mProgressLabel.Text = FLoc.Format("CraftingStation.Seal.Amount", MaxQuantity.ToString());

		if(HasRequiredQuantity())
		{
			mProgressLabel.Color = FColorNames.Get("UIBody");
		}
		else
		{
			mProgressLabel.Color = FUI.Colors.UIDisabled;
		}
	}

	public bool HasRequiredQuantity()
	{
		return (CurrentQuantity >= MaxQuantity);
	}
}
