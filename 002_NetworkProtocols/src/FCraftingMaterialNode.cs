/*
 * UI node that shows how much of one material the player holds, meaning gold, gems, ink or a kind
 * of seal, as an icon by a number label on a sliced background. Joining the stage lays the node
 * out, reads the current count and subscribes to the player meta's change event for that material;
 * leaving the stage unsubscribes. Any material type other than gold, gems and ink is treated as a
 * seal whose rarity DBID is the type's integer value.
 */
using UnityEngine;
using TangoMeta;



// Material node wether Silver, Gold or Gems. Left of EggChoiceNode and ElixirStationChoiceNode
public class FCraftingMaterialNode : FNode
{
    public static readonly Vector2 cSize = new Vector2(175f, 80f);
    public static readonly Vector2 cBackgroundSize = new Vector2(125f, 40f);
    public static readonly Vector2 cIconSize = new Vector2(96f, 96f);
    public static readonly Vector2 cLabelSize = new Vector2(100f, 40f);

    protected const string cBackgroundImage = "inventorybg.png";

    protected TangoMeta.MaterialType mType;
    protected FSlicedSprite mBackground;
    protected FSprite mIcon;
    protected FLabel mLabel;

    public FCraftingMaterialNode(string _name, TangoMeta.MaterialType _craftingMaterialType)
           : base(_name)
    {
        mType = _craftingMaterialType;

        // The hierarchy is background, then label, then icon, so the icon moves with the label.
        mBackground = new FSlicedSprite(Name + ".CraftingMaterialNodeBackground", cBackgroundImage);
        mBackground.SetParent(this);

        mLabel = new FLabel(Name + ".CraftingMaterialNodeLabel", "DefaultStyleLight", "0", 36);
        mLabel.Color = FColorNames.Get("UIBody");

        mLabel.Justify(FNode.Sides.CenterX, FNode.Sides.CenterY);
        mLabel.SetParent(mBackground);

		string spriteName = FMaterialCostHelper.GetMaterialIcon(mType);
		mIcon = new FSprite(Name + ".CraftingMaterialNodeIcon",spriteName);
        mIcon.SetParent(mLabel);
    }

    public TangoMeta.MaterialType Type
    {
        get { return mType; }
    }

    public void Layout()
    {
        mBackground.DockInside(this, InnerDock.Center, cBackgroundSize, -8 * 2, 0);
        mLabel.DockInside(mBackground, InnerDock.Center, cLabelSize, 0, 0);

        mIcon.DockOutside(mBackground, OuterDock.Center, cIconSize.x, cIconSize.y, 36);

        MarkDirtyRecursive();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Layout();

        if (FApp.PlayerMeta != null)
        {

            // Removing the handler before adding it keeps a repeated stage add from subscribing it
            // twice.
            if (mType == TangoMeta.MaterialType.Gold)
            {
                FApp.PlayerMeta.RemoveGoldChangedEvent(OnGoldChanged);
                FApp.PlayerMeta.AddGoldChangedEvent(OnGoldChanged);
                mLabel.Text = FApp.PlayerMeta.Gold.ToString();
            }
            else if (mType == TangoMeta.MaterialType.Gems)
            {
                FApp.PlayerMeta.RemoveGemsChangedEvent(OnGemsChanged);
                FApp.PlayerMeta.AddGemsChangedEvent(OnGemsChanged);
                mLabel.Text = FApp.PlayerMeta.Gems.ToString();
            }
            else if (mType == TangoMeta.MaterialType.Ink)
            {
                FApp.PlayerMeta.AddInkChangedEvent(OnInkChanged);
                mLabel.Text = FApp.PlayerMeta.Ink.ToString();
            }
            else
            {
                FApp.PlayerMeta.RemoveSealChangedEvent(OnSealChanged);
                FApp.PlayerMeta.AddSealChangedEvent(OnSealChanged);
                // The seal count is looked up with the material type cast to int as the rarity
                // DBID.
                mLabel.Text = FApp.PlayerMeta.SealsOwned((int)mType).ToString();
            }
        }

        MarkDirtyRecursive();
    }

    public override void HandleRemovedFromStage()
    {
        // Unsubscribes using the same type branches as HandleAddedToStage, so each node removes
        // only the handler it added.
        base.HandleRemovedFromStage();

        if (FApp.PlayerMeta != null)
        {
            if (mType == TangoMeta.MaterialType.Gold)
            {
                FApp.PlayerMeta.RemoveGoldChangedEvent(OnGoldChanged);
            }
            else if (mType == TangoMeta.MaterialType.Gems)
            {
                FApp.PlayerMeta.RemoveGemsChangedEvent(OnGemsChanged);
            }
            else if (mType == TangoMeta.MaterialType.Ink)
            {
                FApp.PlayerMeta.RemoveInkChangedEvent(OnInkChanged);
            }
            else
            {
                FApp.PlayerMeta.RemoveSealChangedEvent(OnSealChanged);
            }
        }
    }

    /// <summary>
    /// Gold and gems nodes ignore seal events. Any other node updates only when the changed rarity
    /// DBID equals its type cast to int.
    /// </summary>
    public void OnSealChanged(int rarityDbid, int amount)
    {
        if (FApp.PlayerMeta == null) { return; }

        if (mType == TangoMeta.MaterialType.Gold)
        {
            return;
        }

        if (mType == TangoMeta.MaterialType.Gems)
        {
            return;
        }

        if (rarityDbid == (int)mType)
        {
            mLabel.Text = FApp.PlayerMeta.SealsOwned(rarityDbid).ToString();
        }
    }

    /// <summary>
    /// Each change handler checks the node's type again, so only a node of the matching material
    /// updates its label.
    /// </summary>
    public void OnGoldChanged()
    {
        if (FApp.PlayerMeta == null) { return; }

        if (mType != TangoMeta.MaterialType.Gold)
        {
            return;
        }

        mLabel.Text = FApp.PlayerMeta.Gold.ToString();
    }

    public void OnGemsChanged()
    {
        if (FApp.PlayerMeta == null) { return; }

        if (mType != TangoMeta.MaterialType.Gems)
        {
            return;
        }

        mLabel.Text = FApp.PlayerMeta.Gems.ToString();
    }

    public void OnInkChanged()
    {
        if (FApp.PlayerMeta == null) { return; }

        if (mType != TangoMeta.MaterialType.Ink)
        {
            return;
        }

        mLabel.Text = FApp.PlayerMeta.Ink.ToString();
    }
}
