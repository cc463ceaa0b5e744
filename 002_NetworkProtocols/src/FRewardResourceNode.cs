/*
 * Shows a gold or gems reward as a labelled icon pile, then animates it into the player's HUD
 * totals. Setup picks the icon and label text and stores RewardQuantity. StartDrain records the
 * player's current total and turns on a two-second draining phase. While draining, the per-frame
 * update, hooked to Futile only while the node is on stage, writes the total minus RewardQuantity
 * into both HUD resource displays and throws coin sprites toward the HUD label. Other methods spin
 * the icon, replace an effect prefab, and move the node between stored positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class FRewardResourceNode : FNode {
    protected const float cMinProjectileInterval = 0.1f;
    protected const float cProjectileTime = 1.5f;

    protected string mResourceName = string.Empty;
    protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// Optional preset places for this node, filled by AddPosition and read by GetPosition; null
    /// until the first AddPosition.
    /// </summary>
    protected List<Vector2> Positions;

    protected FNode mResourceIconHolder;
    protected FLabel mResourceLabel;
    protected FSprite mResourceIcon;
    protected FGameObjectNode mFX;

    /// <summary>
    /// True only from StartDrain until the first two-second delay ends; HandleUpdate does nothing
    /// while it is false.
    /// </summary>
    protected bool mDraining = false;
    /// <summary>
    /// The player's stored total, captured at StartDrain; the HUD displays it minus RewardQuantity.
    /// </summary>
    protected int mEndQuantity = 0;
    protected float mLastProjectileSpawn;
    protected float mProjectileStartTime;

    public FRewardResourceNode(string name) : base(name) {
        mResourceLabel = new FLabel(this.Name + ".GoldLabel", "DefaultStyleStroke", "[Resource]", 72, false, true, false);
        mResourceLabel.Color = FColorNames.Get("UIEmphasis");
        mResourceLabel.SetParent(this);

        mResourceIconHolder = new FNode(this.Name + ".ResourceIconHolder");
        mResourceIconHolder.ExpandToFill(this);
        mResourceIconHolder.SetParent(this);
        // Clipping keeps the icon pile, which is sized to the whole node, from drawing outside the
        // holder.
        mResourceIconHolder.ClipToExtents = true;
    }

    // Accessors

    public Vector2 Size {
        get { return mSize; }
    }

    public int RewardQuantity { get; set; }

    // Public methods

    public bool Setup(Vector2 size, string resourceName, int quantity) {
        if (FApp.PlayerMeta == null) {
            return false;
        }

        mSize = size;
        mResourceName = resourceName;

        // Only gold and gems have an icon, so any other name makes Setup fail before anything is
        // laid out.
        if (mResourceName == "Gold") {
            mResourceIcon = new FSprite(this.Name + ".ResourceIcon", "StoreGoldPile.png");
        } else if (mResourceName == "Gems") {
            mResourceIcon = new FSprite(this.Name + ".ResourceIcon", "StoreGemsPile3.png");
        } else {
            return false;
        }

        // Reusing the node drops positions stored for an earlier reward.
        if (Positions != null) {
            Positions.Clear();
        }

        // The holder is 60 units shorter than the node and is moved to the bottom of the child
        // order, while the label below is moved to the top.
        mResourceIconHolder.DockInside(this, InnerDock.Center, mSize - new Vector2(0.0f, 60.0f));
        mResourceIconHolder.MoveToBottom();

        mResourceIcon.SetParent(mResourceIconHolder);
        mResourceIcon.ExpandToFill(this);

        // The label spans the full width with a height of half the width; a width of 200 gives
        // 100.
        mResourceLabel.DockInside(this, InnerDock.Top, new Vector2(mSize.x, mSize.x / 2.0f));
        mResourceLabel.MoveToTop();

        if (mResourceName == "Gold") {
            mResourceLabel.Text = FLoc.Format("RewardReveal.Gold", quantity);
        } else if (mResourceName == "Gems") {
            mResourceLabel.Text = FLoc.Format("RewardReveal.Gems", quantity);
        }

        this.RewardQuantity = quantity;

        return true;
    }

    public void StartDrain(System.Action drainCompleteAction) {
        if (FApp.PlayerMeta == null) {
            // Without player data there is nothing to drain into, so the callback runs at once and
            // nothing animates.
            if (drainCompleteAction != null) {
                drainCompleteAction();
            }
            return;
        }

        if (mResourceName == "Gold") {
            mEndQuantity = FApp.PlayerMeta.Gold;
        } else if (mResourceName == "Gems") {
            mEndQuantity = FApp.PlayerMeta.Gems;
        }

        mDraining = true;

        // The label's action sequence times the drain: 2 s of draining, then half a second more,
        // then the effect is cleaned up and the callback fires.
        FEntityActionSequence drainAction = new FEntityActionSequence(
                new FEntityActionDelay(2.0f),
                new FEntityActionCallMethod(
                    delegate() {
                        mDraining = false;
                    }, false),
                new FEntityActionDelay(0.5f),
                new FEntityActionCallMethod(
                    delegate() {
                        FNode.Cleanup(mFX);
                        if (drainCompleteAction != null) {
                            drainCompleteAction();
                        }
                    }, false));
        mResourceLabel.AddAction(drainAction);

        // Zeroing the last spawn time lets the first coin appear as soon as the interval check
        // passes against the current time.
        mLastProjectileSpawn = 0.0f;
        mProjectileStartTime = Time.time;
    }

    /// <summary>
    /// Registers the per-frame update; HandleRemovedFromStage removes it again, so a node off stage
    /// gets no update calls.
    /// </summary>
    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        if (!mDraining) {
            return;
        }

        // The HUD shows the stored total minus what is still pending. With 500 at StartDrain and
        // RewardQuantity 120 it shows 380, and it reaches 500 when RewardQuantity hits 0. At that
        // point the label switches to the resource's name.
        if (mResourceName == "Gold") {
            mResourceLabel.Text = (this.RewardQuantity > 0) ? FLoc.Format("RewardReveal.Gold", this.RewardQuantity) : FLoc.GetString("Resource.Gold.VisibleName");
            FApp.HUD.PageRewards.ResourceNode.SetDisplayGold(mEndQuantity - this.RewardQuantity);
            FApp.HUD.PageBlade.ResourceNode.SetDisplayGold(mEndQuantity - this.RewardQuantity);
        } else if (mResourceName == "Gems") {
            mResourceLabel.Text = (this.RewardQuantity > 0) ? FLoc.Format("RewardReveal.Gems", this.RewardQuantity) : FLoc.GetString("Resource.Gems.VisibleName");
            FApp.HUD.PageRewards.ResourceNode.SetDisplayGems(mEndQuantity - this.RewardQuantity);
            FApp.HUD.PageBlade.ResourceNode.SetDisplayGems(mEndQuantity - this.RewardQuantity);
        } else if (mResourceName == "Ink") {
            mResourceLabel.Text = (this.RewardQuantity > 0) ? FLoc.Format("RewardReveal.Ink", this.RewardQuantity) : FLoc.GetString("Resource.Ink.VisibleName");
            FApp.HUD.PageRewards.ResourceNode.SetDisplayInks(mEndQuantity - this.RewardQuantity);
            FApp.HUD.PageBlade.ResourceNode.SetDisplayInks(mEndQuantity - this.RewardQuantity);
        }

        // Update the projectiles
        if ((Time.time - mProjectileStartTime) < cProjectileTime && (Time.time - mLastProjectileSpawn) > cMinProjectileInterval && FRandom.Generic.RandBool()) {
            SpawnProjectile();
        }
    }

    // Sling a life coin towards the gold count
    protected void SpawnProjectile() {
        string typeName = string.Empty;
        Vector2 endPos = Vector2.zero;

        if (mResourceName == "Gold") {
            typeName = "IconGold.64.png";
            FLabel goldLabel = FApp.HUD.PageRewards.ResourceNode.GoldLabel;
            // The target is the HUD label's position, converted to global coordinates through the
            // label's parent.
            endPos = goldLabel.Parent.LocalToGlobal(goldLabel.Position);
        } else if (mResourceName == "Gems") {
            typeName = "IconGems.64.png";
            FLabel gemsLabel = FApp.HUD.PageRewards.ResourceNode.GemsLabel;
            endPos = gemsLabel.Parent.LocalToGlobal(gemsLabel.Position);
        }

        FSprite coin = new FSprite(typeName);
        coin.SetParent(FApp.HUD.PageRewards);
        // The coin starts at a random point across this node's width and within 20 units
        // vertically of its centre.
        coin.DockInside(this, InnerDock.Center, 64.0f, 64.0f, FRandom.Generic.RangeFloat(-mSize.x / 2.0f, mSize.x / 2.0f), FRandom.Generic.RangeFloat(-20.0f, 20.0f));

        // Randomize behavior
        FEntityActionSequence coinMove = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.15f, "y", coin.Position.y + 150.0f, GoEaseType.QuadOut),
            new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.3f, "y", endPos.y, FRandom.Generic.RandBool() ? GoEaseType.SineIn : GoEaseType.SineOut),
                new FEntityActionTweenPropertyToFloat(0.3f, "x", endPos.x, GoEaseType.QuadIn)));

        // The coin rises 150 units in 0.15 s, then moves x and y together to the HUD label over
        // 0.3 s, with a random ease on y.
        coin.AddAction(coinMove);

        // 0.45 s is the rise plus the flight, so the sprite is removed as it arrives.
        FGameUtil.DelayExecute(0.45f,
            delegate() {
                FNode.Cleanup(coin);
            });

        mLastProjectileSpawn = Time.time;
    }

    public void StartSpin(bool randomizeStart) {
        if (randomizeStart) {
            mResourceIcon.Rotation = FRandom.Generic.RangeFloat(0.0f, 360.0f);
        }

        // Passes -1 as the repeat count with a 360-degree turn every 0.4 s; StopSpin clears it.
        mResourceIcon.AddAction(new FEntityActionRepeat(-1, new FEntityActionTweenPropertyByFloat(0.4f, "Rotation", 360.0f)));
    }

    public void StopSpin() {
        // Clears every action on the icon, not only the spin.
        mResourceIcon.RemoveAllActions();
    }

    public void StartFX(string prefabName) {
        // The earlier effect is cleaned up first, so only one effect node is held at a time;
        // StartDrain also cleans it up at the end.
        if (mFX != null) {
            FNode.Cleanup(mFX);
            mFX = null;
        }
        mFX = new FGameObjectNode(prefabName);
        mFX.SetParent(this);
        mFX.ExpandToFill(this);
    }

    // Used to create piles of resources generated in space
    public void AddPosition(Vector2 pos) {
        if (Positions == null) {
            Positions = new List<Vector2>(4);
        }
        Positions.Add(pos);
    }

    public Vector2 GetPosition(int index) {
        // No stored positions or an out-of-range index yields the zero vector instead of throwing.
        return (Positions == null || index < 0 || index >= Positions.Count) ? new Vector2() : Positions[index];
    }

    public void MoveToPosition(int index, float time = 0.3f) {
        Vector2 pos = this.GetPosition(index);
        // With a bad index the node tweens to the zero vector, because that is what GetPosition
        // returns.
        this.AddAction(new FEntityActionTweenPropertyToVector2(time, "Position", pos));
    }
}
