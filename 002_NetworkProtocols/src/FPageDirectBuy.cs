/*
 * A modal dialog that offers to craft one specific card, plus a helper that formats the time left
 * until a UTC moment. The constructor builds the dialog's nodes and a crafting item chosen from
 * the card's rarity. When the page is added to the stage, it lays itself out, animates in, and
 * shows its own resource bar in place of the HUD's one, putting the HUD bar back when removed.
 * Each update refreshes the buy button's text, colour and alpha from the first active crafting
 * station. Pressing buy checks materials, then starts crafting, offers to fast-forward, or offers
 * to collect.
 */
using System;
using System.Linq;
using UnityEngine;
using TangoMetaShared;
using TangoMeta;
using TangoSim;
using WebSocketSharp;
using Assets.Scripts;

public class FPageDirectBuy : FUIPage {

    protected FUICollider mBackgroundCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground, mBackgroundBorder;

    protected FUITitleBar mTitleBar;

    protected FLabel mBodyLabel;

    protected FVisCard mCardVis;
    protected FSlicedSprite mShadow;

    protected FUIButton mDirectBuyButton;

    protected Vector2 mMargin = new Vector2(8, 8);

    private Vector2 mSize = new Vector2(1200, 700);

    protected FCraftingItem mCraftingItem;

    protected FResourceNode mResourceNode;

    private FSimProtoCard mCard = null;

    public FPageDirectBuy(string name, FSimProtoCard card) : base(name) {
        mCard = card;
        // mCard must be non-null here because its Rarity is read at once; the recipe, egg and
        // station used later all come from this crafting item.
        mCraftingItem = FCraftingItem.Create(mCard.Rarity + 11);

        TransitionDialogInEaseType = GoEaseType.QuadOut;
        TransitionDialogOutEaseType = GoEaseType.QuadIn;

        TransitionDialogInTime = 0.15f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.10f;
        TransitionFadeOutTime = 0.10f;
        TransitionStyle = TransitionStyles.ScalePosition;
        Modal = true;
        SepiaUnder = true;
        // The collider covers the whole screen (sized in LayoutPage), but releasing on it closes
        // the dialog only on mobile.
        mBackgroundCollider = new FUICollider(Name + ".Collider");
        mBackgroundCollider.SetParent(this);
        mBackgroundCollider.AddSignalRelease(HandleScreenColliderTouchRelease);
        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");

        mBackground.SetParent(mDialog);
        mDirectBuyButton = FUI.Buttons.AllocateStandardButton2(Name + ".ButtonBuy", HandleBuyButton);
        mDirectBuyButton.SetBackground("SpindleButtonGreen.png");
        mDirectBuyButton.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("PageDirectBuy.Title"));
        mTitleBar.SetCloseButton(CloseDialog);
        mTitleBar.SetParent(mDialog);

        mBodyLabel = new FLabel(Name + ".Body", "DefaultStyleLight", FLoc.GetString("PageDirectBuy.Body") + "\n\n" + FLoc.GetString("Crafting.Error.HowToGetInk"), 36, true);
        mBodyLabel.Color = FColorNames.Get("UIBody");
        mBodyLabel.SetParent(mDialog);

        mCardVis = new FVisCard(Name + ".SelectedCard", null,
            FVisCard.Modes.Self, FVisCard.DetailModes.Full, false);
        mCardVis.SetParent(mDialog);
        mShadow = new FSlicedSprite(Name + "SelectedCardShadow", "CardShadow.png");
        mShadow.SetParent(mDialog);
        mShadow.Alpha = 0.6f;

        // The resource node is only created here; it is parented and laid out in
        // HandleAddedToStage, and only if the HUD blade and player data exist.
        mResourceNode = new FResourceNode(Name + ".ResourceNode", true);
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        LayoutPage();

        TransitionIn(mDialog);

        if (mResourceNode != null && FApp.HUD.PageBlade != null
            && FApp.HUD.PageBlade.ResourceNode != null && FApp.PlayerMeta != null) {
            FResourceNode resourceNodeRef = FApp.HUD.PageBlade.ResourceNode;
            // Copies the HUD labels' current text as a starting point; UpdateValues in
            // HandleUpdate refreshes the values afterwards.
            mResourceNode.SetDisplayGold(resourceNodeRef.GoldLabel.Text);
            mResourceNode.SetDisplayGems(resourceNodeRef.GemsLabel.Text);
            mResourceNode.SetDisplayInks(resourceNodeRef.InksLabel.Text);
            mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
            mResourceNode.HandleNameChanged();
            mResourceNode.HandleGuildDetailsChanged();
            mResourceNode.HandleRankChanged();

            mResourceNode.SetParent(this);

            mResourceNode.ClearPosition();
            mResourceNode.DockInside(this, InnerDock.Top, FResourceNode.cResourceNodeSize, 0f, 0f);
            mResourceNode.Layout();

            // Hides the HUD's own bar while this page docks its copy at the top;
            // HandleRemovedFromStage restores alpha 1.
            FApp.HUD.PageBlade.ResourceNode.Alpha = 0f;
        }
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();

        // This guard skips the PlayerMeta check, so on removal the node is unparented and the HUD
        // bar shown again even if it was never docked.
        if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null) {
            mResourceNode.Unparent();
            FApp.HUD.PageBlade.ResourceNode.Alpha = 1f;
        }
    }

    private void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch) {
        if (FApp.OnMobile()) {
            TransitionOut(mDialog);
        }
    }

    public override void LayoutPage() {
        base.LayoutPage();

        mBackgroundCollider.SetSize(Futile.Screen.Size);
        mBackgroundCollider.DockInside(this, InnerDock.Bottom, Futile.Screen.Size);

        // The dialog, and the background under it, take the fixed 1200 by 700 size and sit docked
        // to the bottom of the page.
        mDialog.DockInside(this, InnerDock.Bottom, mSize);

        mBackground.DockInside(mDialog, InnerDock.Bottom, mSize);

        Vector2 titleSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0, -mTitleBar.ExteriorMargin);

        ///Selected Card
        mCardVis.SetDetailMode(FVisCard.DetailModes.Full);
        // The card is pushed into the visual on every layout rather than once in the constructor.
        mCardVis.SetSimProtoCard(null, mCard);
        mCardVis.Layout();
        mCardVis.DockInside(mDialog, InnerDock.Right, mCardVis.Size, 96, -48);

        //Shadow
        float scalar = mCardVis.Size.x / FVisCard.cSizeFullDetails.x;
        Vector2 shadow_size = new Vector2(mCardVis.Size.x - 36 * scalar, 36 * scalar);
        mShadow.DockInside(mCardVis, InnerDock.BottomLeft, shadow_size, 0f, 0f);
        mShadow.MoveToBottom();

        // The body fills the width left beside the card, e.g. a 400-wide card leaves 1200 - 400 -
        // 160 = 640 by 190.
        Vector2 bodySize = new Vector2(titleSize.x - mCardVis.Size.x - 160, 190);

        mBodyLabel.DockInside(mDialog, InnerDock.Left, bodySize, -32, 32);

        mDirectBuyButton.DockOutside(mBodyLabel, OuterDock.BottomLeft, new Vector2(306, 144), -24, -48);
    }

    /// <summary>
    /// Returns the recipe's cost text, or empty when there is no recipe; with an egg present, a
    /// non-empty cost just gets the ingredient spacing appended and nothing else.
    /// </summary>
    private string GetCraftingCost() {
        string costString = mCraftingItem.ProtoRecipe != null ? mCraftingItem.ProtoRecipe.GetCraftingItemCostString() : string.Empty;

        FProtoEgg protoEgg = mCraftingItem.ProtoEgg;
        if (protoEgg != null) {
            if (costString.Length > 0) {
                costString += FProtoRecipe.cIngredientSpacing;
            }
        }

        return costString;
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();
        if (FApp.PlayerMeta == null) {
            return;
        }

        if (mResourceNode != null) {
            mResourceNode.UpdateValues();
        }

        // Only the first active crafting station is considered, whatever other stations exist.
        FCraftingStation currentCard = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();

        //Dim the buy button while this card is being crafted
        if (currentCard == null || currentCard.CardDBID != mCard.DBID) {
            mDirectBuyButton.Alpha = 1.0f;
            mDirectBuyButton.SetText(string.Format("{0}\n{1}", FLoc.GetString("PageDirectBuy.ButtonBuy"), GetCraftingCost()));

            // With no recipe, the foreground colour is left unchanged; otherwise grey marks
            // missing materials.
            if (mCraftingItem.ProtoRecipe != null) {
                if (!FApp.PlayerMeta.HasMaterialsForRecipe(mCraftingItem.ProtoRecipe)) {
                    mDirectBuyButton.SetForegroundColor(Color.grey);
                }
                else {
                    mDirectBuyButton.SetForegroundColor(FUI.Colors.UIBody);
                }
            }
        }
        else {
            mDirectBuyButton.Alpha = 0.8f;
        }
    }

    protected void HandleBuyButton(FUIButton button, FTouch touch) {
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null || mCraftingItem.ProtoRecipe == null) {
            CloseDialog();
            return;
        }

        // A failed check opens an OK dialog whose callback closes this page, so the page stays
        // open behind it until then.
        bool hasCraftingMaterials = FApp.PlayerMeta.HasMaterialsForRecipe(mCraftingItem.ProtoRecipe);
        if(!hasCraftingMaterials) {
            FApp.HUD.OpenOkDialog(FLoc.GetString("Crafting.Error.NotEnoughInk.Title"),
                FLoc.GetString("Crafting.Error.NotEnoughInk"),
                () => { CloseDialog(); },
                null,
                null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);

            return;
        }

        // The page is closed before any crafting action, so every path below runs with the dialog
        // already transitioning out.
        CloseDialog();

        FCraftingStation currentCrafting = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
        if(currentCrafting == null) {
            bool hasMaterials = playerMeta.HasMaterialsForRecipe(mCraftingItem.ProtoRecipe);
            if(hasMaterials) {
                // Starts crafting at the crafting item's own station, passing the card so the
                // result is tied to it.
                FPageCrafting.HandleRecipeButtonPress(mCraftingItem.CraftingStation.StationGUID, mCraftingItem.ProtoRecipe, mCard);
            }
            else {
                FApp.HUD.OpenOkDialog(FLoc.GetString("CraftingStation.NotEnoughMaterials.Title"),
                    FLoc.GetString("CraftingStation.NotEnoughMaterials.Details"),
                    null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
        }
        else {
            // With a station already busy, its egg must resolve; if it does not, nothing further
            // happens beyond the close above.
            FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(currentCrafting.EggDBID);
            if(protoEgg == null) {
                return;
            }
            else {
                // A station still crafting gets a fast-forward prompt; a complete one gets a
                // collect prompt; a station in neither state gets no dialog.
                if(currentCrafting.IsCrafting) {
                    FApp.HUD.OpenCraftingFFDialog(FLoc.GetString("CraftingStation.FinishNowTitle"), string.Empty,
                        FLoc.GetString("YesButton"), FCraftingHelper.DoFastForward,
                        FLoc.GetString("CancelButton"), null,
                        null, null,
                        currentCrafting.StationGUID, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
                }
                else if(currentCrafting.Complete) {
                    // The description key is built from the station's name, so each station type
                    // needs its own localized entry.
                    string body = FLoc.GetString("CraftingStation.InProgress.Description." + currentCrafting.ProtoCraftingStation.Name);
                    string craftingCompleteBody = body + "\n\n" + FLoc.GetString("CraftingStation.Ready.Body");
                    FApp.HUD.OpenYesNoDialog(FLoc.GetString("CraftingStation.Ready.Title"), craftingCompleteBody,
                        FLoc.GetString("YesButton"), FCraftingHelper.CollectCrafting,
                        FLoc.GetString("CancelButton"), null,
                        FCraftingHelper.CollectCrafting, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
                }
            }
        }
    }

    /// <summary>
    /// Shared by the title bar's close button, the not-enough-ink callback and the buy path; it
    /// plays the close sound, then animates the dialog out.
    /// </summary>
    protected void CloseDialog() {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        TransitionOut(mDialog);
    }
}

public static class CraftingDateTimeExtensions {
    public static string GetTimeLeft(this System.DateTime baseTime) {
        // baseTime is compared against UtcNow, so it must be a UTC time; the int cast drops the
        // fraction, e.g. 90.7 seconds left becomes 90.
        int secondsRemaining = (int)(baseTime - System.DateTime.UtcNow).TotalSeconds;
        float test = Mathf.Ceil(secondsRemaining);
        // Anything under one second left, or a time already past, gives an empty string instead of
        // a formatted interval.
        if (test <= 0) {
            return string.Empty;
        }

        return FGameUtil.LocalizedTimeIntervalToShortString(test);
    }
}
