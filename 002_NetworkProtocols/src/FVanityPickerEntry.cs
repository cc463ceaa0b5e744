/*
 * Builds one tile of a scrolling vanity-option picker for a card: a background, a frame, a
 * localized name, a lock icon and a posed 3D model of the card's summoned unit wearing the option.
 * The constructor creates the child nodes and hooks the collider's press, cancel and release
 * signals. SetData then applies the locked, new and selected state and builds the model, and
 * Layout places everything inside the item. Releasing an unlocked tile marks it selected and
 * forwards the touch to the supplied callback. Releasing a locked tile explains the unlock
 * requirement in a dialog and plays a locked sound, and the model is disposed when the tile leaves
 * the stage.
 */
using System;
using System.Text;
using TangoMeta;
using TangoSim;
using UnityEngine;

public class FVanityPickerEntry : FUIScrollListItem {
    protected FSlicedSprite mBackground;

    protected FSlicedSprite mOptionFrame;

    protected FLabel mOptionName;

    protected FSprite mLockIcon;

    /// <summary>
    /// Set by SetData; in HandleRelease it decides between showing the requirement dialog and
    /// invoking the callback.
    /// </summary>
    protected bool mLocked;

    protected bool mNew;

    protected FUICollider mCollider;

    /// <summary>
    /// Layout sizes its children from base.ItemSize, not from this value directly.
    /// </summary>
    public static Vector2 EntrySize = new Vector2(240f, 280f);

    protected FSimProtoCard mProtoCard;

    /// <summary>
    /// Created by SetData from the unit's GO tree, and disposed and cleared in
    /// HandleRemovedFromStage; Layout docks it only while it exists.
    /// </summary>
    protected FGameObjectNode mVanityObject;

    /// <summary>
    /// -1 means no option; SetData reads option data and extends the name key only for IDs of zero
    /// or above.
    /// </summary>
    protected int mOptionDBID = -1;

    protected Action<FUICollider, FTouch> mButtonPressAction;

    /// <summary>
    /// SetData and HandleRelease attach this and call MoveToBottom; SetData detaches it when the
    /// entry is not selected.
    /// </summary>
    protected FSlicedSprite mSelectedBackground;

    public FVanityPickerEntry(int optionDBID, FSimProtoCard protoCard, Action<FUICollider, FTouch> buttonPressAction) {
        // The collider is built before base.Name is replaced below, so its name uses the earlier
        // name while the sprites and label use the option's name.
        this.mCollider = new FUICollider(base.Name + ".Collider", false);
        this.mCollider.SetParent(this);
        this.mCollider.AddSignalPress(this.HandlePress);
        this.mCollider.AddSignalCancel(this.HandleCancel);
        this.mCollider.AddSignalRelease(this.HandleRelease);
        // The option ID is stored both as the list item's data and in mOptionDBID.
        this.mData = optionDBID;
        this.mOptionDBID = optionDBID;
        FProtoVanityCardOption protoVanityCardOption = FMeta.MetaCardManager.GetProtoVanityCardOption(optionDBID);
        // If no option matches the ID, Name keeps its earlier value, and the child names and
        // localization keys built from base.Name use that value.
        if (protoVanityCardOption != null) {
            base.Name = protoVanityCardOption.Name;
        }
        this.mProtoCard = protoCard;
        this.mSelectedBackground = new FSlicedSprite(base.Name + ".SelectedBG", "FrameLightBlue.png", -1f);
        this.mSelectedBackground.SetParent(this);
        this.mBackground = new FSlicedSprite(base.Name + ".Background", "WhiteSquare.png", -1f);
        this.mBackground.Color = FUI.Colors.Black;
        this.mBackground.SetParent(this);
        this.mOptionFrame = new FSlicedSprite(base.Name + ".AvatarFrame", "FrameAvatar.png", -1f);
        this.mOptionFrame.SetParent(this);
        this.mLockIcon = new FSprite(base.Name + ".LockIcon", "Lock2.png", -1f);
        this.mLockIcon.SetParent(this);
        // The label starts empty; SetData fills in the localized name.
        this.mOptionName = new FLabel(base.Name + ".OptionName", "DefaultStyleLight", string.Empty, 28f, false, true, true);
        this.mOptionName.SetParent(this);
        this.mOptionName.Color = FUI.Colors.White;
        this.mOptionName.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
        this.mButtonPressAction = buttonPressAction;
    }

    public override void HandleRemovedFromStage() {
        // The base handler runs first; then the model node is disposed and cleared, so a later
        // Layout skips it until SetData builds a new one.
        base.HandleRemovedFromStage();
        if (this.mVanityObject != null) {
            this.mVanityObject.Dispose();
            this.mVanityObject = null;
        }
    }

    public void SetData(bool isLocked, bool isNew, bool isSelected) {
        this.mLocked = isLocked;
        this.mNew = isNew;
        // The flags are stored even without a card, but in that case nothing visual is updated.
        if (this.mProtoCard == null) {
            return;
        }
        if (isSelected) {
            this.mSelectedBackground.SetParent(this);
            this.mSelectedBackground.MoveToBottom();
        } else {
            this.mSelectedBackground.Unparent();
        }
        // The ghost interface carries player-slot-1 colours and, when the option is found on the
        // card, its suffix into the model build.
        FGOTreeItemInterfaceGhost fGOTreeItemInterfaceGhost = new FGOTreeItemInterfaceGhost();
        fGOTreeItemInterfaceGhost.PlayerColor = FVisWorld.cDefaultPlayerColors[1];
        fGOTreeItemInterfaceGhost.PlayerColorB = FVisWorld.cDefaultPlayerColorsB[1];
        if (this.mOptionDBID >= 0) {
            FProtoVanityCard protoVanityCard = FMeta.MetaCardManager.VanityCards[this.mProtoCard.DBID];
            if (protoVanityCard != null && protoVanityCard.VanityOptions.ContainsKey(this.mOptionDBID)) {
                FProtoVanityCardOption fProtoVanityCardOption = protoVanityCard.VanityOptions[this.mOptionDBID];
                if (fProtoVanityCardOption != null) {
                    fGOTreeItemInterfaceGhost.VanitySuffix = fProtoVanityCardOption.Suffix;
                }
            }
        }
        string animTypeString = "IdleHappy";
        string fallbackAnimTypeString = "Idle";
        int animTypeID = FAnimDefManager.GetAnimTypeID(animTypeString);
        // A negative ID means "IdleHappy" is not defined, so the plain "Idle" animation is looked
        // up instead.
        if (animTypeID < 0) {
            animTypeID = FAnimDefManager.GetAnimTypeID(fallbackAnimTypeString);
        }
        FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(this.mProtoCard.GetSummonProtoUnit());
        // With no unit for the card's summon, no model is built and Layout has nothing extra to
        // dock.
        if (protoUnit != null) {
            FGOTreeInstance fGOTreeInstance = FGOTreeManager.Build(FClientInfoHelpers.GetClientInfo(protoUnit).GOTreeName, fGOTreeItemInterfaceGhost, FRandom.Generic, Vector3.zero, animTypeID, 0f);
            if (fGOTreeInstance != null && fGOTreeInstance.Base != null) {
                this.mVanityObject = new FGameObjectNode(fGOTreeInstance.Base, false, fGOTreeInstance.BasePrefab);
                this.mVanityObject.SetParent(this);
                if (this.mVanityObject.GameObj != null) {
                    // The model is rotated by the FConfig Euler angles and then lowered by 0.33
                    // world units on Y.
                    Vector3 offset = new Vector3(0f, -0.33f, 0f);
                    this.mVanityObject.GameObj.transform.forward = Vector3.left;
                    this.mVanityObject.GameObj.transform.rotation = Quaternion.Euler(FConfig.VanityRotationX, FConfig.VanityRotationY, FConfig.VanityRotationZ);
                    Transform transform = this.mVanityObject.GameObj.transform;
                    transform.position = transform.position + offset;
                }
            }
        }
        // With an option, the key gains the option name, e.g. card "Knight" and option "Gold" give
        // "ProtoCard.VisibleName.Knight.Vanity.Gold"; without one, the plain card name is used.
        string key = this.mProtoCard.Name;
        if (this.mOptionDBID > -1) {
            key = key + ".Vanity." + base.Name;
        }
        this.mOptionName.Text = FLoc.GetString("ProtoCard.VisibleName." + key, false);
        // A locked entry gets a gray frame and the lock icon; the else branch restores white and
        // removes the icon, so a later SetData call undoes both.
        if (this.mLocked) {
            this.mOptionFrame.Color = Color.gray;
            this.mLockIcon.SetParent(this);
            FProtoVanityCard protoVanityCard = FMeta.MetaCardManager.VanityCards[this.mProtoCard.DBID];
            FProtoVanityCardOption fProtoVanityCardOption = null;
            if (protoVanityCard != null && protoVanityCard.VanityOptions.ContainsKey(this.mOptionDBID)) {
                fProtoVanityCardOption = protoVanityCard.VanityOptions[this.mOptionDBID];
            }
            if (fProtoVanityCardOption != null) {
                FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
                FMetaRequirementData req = new FMetaRequirementData {
                    PlayerMeta = FApp.PlayerMeta,
                    PlayerStats = ((statsManager == null) ? null : statsManager.PlayerStatsReadable)
                };
                int progress;
                int target;
                if (fProtoVanityCardOption.GetProgressInfo(req, out progress, out target)) {
                    int remaining = target - progress;
                    int unlockedCardQuantity = remaining;
                    if (this.mProtoCard != null && FApp.PlayerMeta != null) {
                        int cardsOwned = FApp.PlayerMeta.CardsOwned(this.mProtoCard.Name);
                        if (cardsOwned < this.mProtoCard.DeckLimit) {
                            unlockedCardQuantity += this.mProtoCard.DeckLimit - cardsOwned;
                        }
                    }
                }
            }
        } else {
            this.mOptionFrame.Color = Color.white;
            this.mLockIcon.Unparent();
        }
    }

    public override void Layout() {
        // Example: for a 240×280 item, the content area is 220×240 and the name strip is 210×48,
        // while the model is fixed at 200×200.
        this.mCollider.ExpandToFill(this, 0f, 0f);
        Vector2 contentSize = new Vector2(base.ItemSize.x - 20f, base.ItemSize.y - 40f);
        Vector2 modelSize = new Vector2(200f, 200f);
        Vector2 nameSize = new Vector2(contentSize.x - 10f, 48f);
        // The selected background covers the full item width and is 10 taller than the item.
        this.mSelectedBackground.DockInside(this, InnerDock.Top, base.ItemSize.x, base.ItemSize.y + 10f, 0f, 0f);
        this.mBackground.DockInside(this, InnerDock.Top, contentSize, 0f, -10f);
        this.mOptionFrame.DockInside(this, InnerDock.Top, contentSize, 0f, -10f);
        // The name sits just outside the bottom edge of the frame, and the lock icon sits in the
        // frame's bottom-right corner.
        this.mOptionName.DockOutside(this.mOptionFrame, OuterDock.Bottom, nameSize, 0f, 0f);
        this.mLockIcon.DockInside(this.mOptionFrame, InnerDock.BottomRight, new Vector2(64f, 64f), 0f, 0f);
        if (this.mVanityObject != null) {
            this.mVanityObject.DockInside(this.mOptionFrame, InnerDock.Center, modelSize, 0f, 0f);
        }
    }

    public override void SetParentContainerCollider(FUICollider parentCollider) {
        if (this.mCollider != null) {
            // Only the entry's own collider is told about the scroll container's collider.
            this.mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    public void HandlePress(FUICollider collider, FTouch touch) {
        // Pressing shrinks the entry to 0.95 scale; cancel and release restore it to 1.
        this.SetPressed(true);
    }

    public void HandleCancel(FUICollider collider, FTouch touch) {
        this.SetPressed(false);
    }

    public void HandleRelease(FUICollider collider, FTouch touch) {
        this.SetPressed(false);
        // The locked path never reaches the callback: it may open an explanation dialog, then
        // plays the locked sound and returns.
        if (this.mLocked) {
            if (this.mProtoCard != null) {
                FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
                FMetaRequirementData req = new FMetaRequirementData {
                    PlayerMeta = FApp.PlayerMeta,
                    PlayerStats = ((statsManager == null) ? null : statsManager.PlayerStatsReadable)
                };
                FProtoVanityCard protoVanityCard = FMeta.MetaCardManager.VanityCards[this.mProtoCard.DBID];
                if (protoVanityCard != null && protoVanityCard.VanityOptions.ContainsKey(this.mOptionDBID)) {
                    FProtoVanityCardOption fProtoVanityCardOption = protoVanityCard.VanityOptions[this.mOptionDBID];
                    FSimFaction factionByDBID = FSimFactionManager.GetFactionByDBID(this.mProtoCard.FactionID);
                    string faction = string.Empty;
                    if (factionByDBID != null) {
                        faction = FLocUtil.VisibleName(factionByDBID);
                    }
                    string cardName = string.Empty;
                    if (this.mProtoCard != null) {
                        cardName = FLocUtil.VisibleName(this.mProtoCard);
                    }
                    // The option's display name is looked up with the same key SetData uses for
                    // the label.
                    string vanityName = FLoc.GetString("ProtoCard.VisibleName." + this.mProtoCard.Name + ".Vanity." + base.Name, false);
                    int progress;
                    int target;
                    // When progress info exists, a dialog opens only if target exceeds progress;
                    // e.g. progress 2 of target 5 leaves 3 needed. Otherwise a per-option
                    // ".Vanity.Locked." message is shown, and only if it is non-empty.
                    if (fProtoVanityCardOption.GetProgressInfo(req, out progress, out target)) {
                        int unlockedCardQuantity = target - progress;
                        if (unlockedCardQuantity > 0) {
                            FMetaRequirementProgressRequirement lockedFormatRequirement = fProtoVanityCardOption.GetLockedFormatRequirement();
                            string stringForReq = this.GetStringForReq(lockedFormatRequirement, target, unlockedCardQuantity, cardName, faction, vanityName, false);
                            FApp.HUD.OpenOkDialog(FLoc.Format("VanityOption.Locked.Title", vanityName), stringForReq, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                        }
                    } else {
                        string lockedMessage = FLoc.GetString("ProtoCard.VisibleName." + this.mProtoCard.Name + ".Vanity.Locked." + base.Name, false);
                        if (!string.IsNullOrEmpty(lockedMessage)) {
                            FApp.HUD.OpenOkDialog(FLoc.Format("VanityOption.Locked.Title", vanityName), lockedMessage, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                        }
                    }
                }
            }
            // The sound plays on every locked release, whether or not a dialog opened.
            FApp.SoundManager.PlaySoundSet("UI.Solo.SelectLevelLocked");
            return;
        }
        // An unlocked release shows the selected background before handing the touch to the
        // callback.
        this.mSelectedBackground.SetParent(this);
        this.mSelectedBackground.MoveToBottom();
        if (this.mButtonPressAction != null) {
            this.mButtonPressAction(collider, touch);
        }
    }

    protected string GetStringForReq(FMetaRequirementProgressRequirement req, int total, int needed, string cardName, string factionName, string vanityName, bool shortVersion = false) {
        // Returns an empty string for a null requirement and for any requirement type other than
        // the two handled here.
        if (req == null) {
            return string.Empty;
        }
        if (req is FMetaRequirementSlottableCardsOwned) {
            if (shortVersion) {
                return FLoc.Format("VanityOption.Locked.SlottableCardsOwned.Short.Body", needed, factionName, vanityName);
            }
            return FLoc.Format("VanityOption.Locked.SlottableCardsOwned.Body", needed, factionName, vanityName);
        } else {
            if (!(req is FMetaRequirementCardsEarned)) {
                return string.Empty;
            }
            // Example: needed 3, total 5, DeckLimit 3 and 1 owned give neededCards 3 + 2 = 5 and
            // totalCards 5 + 3 = 8. That selects the plural long body with 8 and 5.
            int neededCards = needed;
            int totalCards = total;
            if (this.mProtoCard != null && FApp.PlayerMeta != null) {
                int cardsOwned = FApp.PlayerMeta.CardsOwned(this.mProtoCard.Name);
                if (cardsOwned < this.mProtoCard.DeckLimit) {
                    neededCards += this.mProtoCard.DeckLimit - cardsOwned;
                }
            }
            totalCards += this.mProtoCard.DeckLimit;
            if (shortVersion) {
                // The singular keys are used only when exactly one card is needed.
                if (neededCards == 1) {
                    return FLoc.Format("VanityOption.Locked.CardsEarned.Short.Body.Singular", cardName, vanityName);
                }
                return FLoc.Format("VanityOption.Locked.CardsEarned.Short.Body", neededCards, cardName, vanityName);
            } else {
                if (neededCards == 1) {
                    return FLoc.Format("VanityOption.Locked.CardsEarned.Body.Singular", totalCards, cardName, vanityName);
                }
                return FLoc.Format("VanityOption.Locked.CardsEarned.Body", totalCards, neededCards, cardName, vanityName);
            }
        }
    }

    protected void SetPressed(bool pressed) {
        if (pressed) {
            base.Scale = 0.95f;
        } else {
            base.Scale = 1f;
        }
    }
}
