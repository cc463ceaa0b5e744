using System;
using UnityEngine;
using System.Collections.Generic;
using TangoMeta;
using System.Linq;
using TangoSim;

public partial class FPageBlade : FPageShell
{
    /// <summary>
    /// Shows a rewards page for any new packs in the command result; with no player delta or no new
    /// packs nothing is shown.
    /// </summary>
    protected void CollectMetaGameChangesRewardCallback(FMetaCommand command, FMetaCommandResult result)
    {
        List<FMetaChange> pChanges = new List<FMetaChange>();

        if (result.PlayerDelta != null && result.PlayerDelta.NewPacks != null)
        {
            for(int i = 0; i < result.PlayerDelta.NewPacks.Count; i++)
            {
                pChanges.Add(new FMetaChangePack(MetaChangeVerb.NewPack, result.PlayerDelta.NewPacks[i].Name, result.PlayerDelta.NewPacks[i].Seed));
            }
        }

        if (pChanges.Count > 0)
        {
            FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("Store.PremiumPacks"), "Good", false);
            FApp.HUD.PageRewards.AddRewards(pChanges, true);
            FApp.HUD.PageRewards.ShowStats = false;
            FApp.HUD.PushPage(FApp.HUD.PageRewards);

            // Refreshes the open-pack button so it reflects the new packs.
            FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
        }
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCramForExamsAnnounceFlow()
    {
        return CheckCramForExamsAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCramForExamsAnnounceFlow_Internal(bool force = false)
    {
        // On Steam this announcement is skipped but still recorded as complete, and FF_Remove
        // stops it from being checked again.
        if(FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CramForExamsAnnounce);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // force bypasses the unlock and already-seen checks but not the null player or download
        // checks above.
        if (force == true || (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.CramForExams) == true && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CramForExamsAnnounce) == false))
        {
            FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("CramForExamAnnounce");
            pPageDialog.SetupTitleBar(FLoc.GetString("FlowProgress.CramForExamsAnnounce.Title"), "BlackSquare.png", 0.5f, 8f, () => { ResetFlows(); }, true);
            pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
            pPageDialog.SetupForCramForExamAnnounce();
            pPageDialog.SetupOKButton(FLoc.GetString("ShowMeButton"), () => { BeginTeaching("CramForExamsAnnounceFlow"); }, () => { ResetFlows(); }, -384f, 48f);
            pPageDialog.Finish();
            pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;

            // Progress is recorded as soon as the dialog is built, before the player responds, so
            // closing it still counts as seen.
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CramForExamsAnnounce);

            FApp.HUD.PushPage(pPageDialog);

            // Blocks other forced flows from stacking on top of this dialog; ResetFlows from the
            // close callbacks or the teaching ends the block.
            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.CramForExamsAnnounce;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckKetsaliAnnounceFlow()
    {
        return CheckKetsaliAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckKetsaliAnnounceFlow_Internal(bool force = false)
    {
        if (FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.KetsaliAnnounce);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // With force set, every gate including the null checks is skipped, so FApp.MetaManager
        // must already be non-null for the completion call below.
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.KetsaliAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // Announcement waits until player level 3; below that it fails and is retried later.
            int lPlayerLevelBase = 3;


            if (FApp.PlayerMeta.PlayerLevel < lPlayerLevelBase)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // Unlike the other announcements, the dialog's title bar and screen collider get no close
        // callback here; only the OK button's close action calls ResetFlows.
        FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("KetsaliAnnounce");
        pPageDialog.SetupTitleBar(FLoc.GetString("FlowProgress.KetsaliAnnounce.Title"), "BlackSquare.png", 0.5f, 8f, null, true);
        pPageDialog.SetupScreenCollider(true, null);
        pPageDialog.SetupForKetsaliAnnounce();
        pPageDialog.SetupOKButton(FLoc.GetString("ShowMeButton"), () => { GotoCollection("Faction007"); }, () => { ResetFlows(); });
        pPageDialog.Finish();
        pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
      
        FApp.HUD.PushPage(pPageDialog);

        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.KetsaliAnnounce;

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.KetsaliAnnounce);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected void GotoCollection(string factionName)
    {
        // An unknown faction name does nothing; no mode change happens.
        FSimFaction lFaction = FSimFactionManager.GetFaction(factionName);

        if (lFaction == null)
        {
            return;
        }

        FApp.HUD.PageCollection.SetFaction(lFaction);

        // Outside the collection a mode switch is queued; already inside it, the mode is set again
        // with the same reason so the page refreshes to the new faction.
        if (mMode != Modes.CardCollection)
        {
            SetNextMode(Modes.CardCollection, "SpecificCollection");
        }
        else
        {
            SetMode(Modes.CardCollection, true, "SpecificCollection");
        }
    }

    /// <summary>
    /// Builds teaching steps that back out of the deck builder and deck picker, then pick the
    /// Faction007 collection entry.
    /// </summary>
    protected void SetupKetsaliAnnounceFlow()
    {
        if (mMode != Modes.CardCollection)
        {
            SetupChangeMode(Modes.CardCollection);
        }

        AddTeachMethodCall
        (
            () =>
            {
                if (FApp.HUD.PageDeckBuilder.OnStage == true)
                {
                    AddTeachClick(() => FApp.HUD.PageDeckBuilder.BackButton, () => FApp.HUD.PageDeckBuilder.BackButton.Collider);
                }

                // Queued as a method call so the picker's OnStage is read after the deck builder
                // back click has run, not when this step is built.
                AddTeachMethodCall
                (
                    () =>
                    {
                        if (FApp.HUD.PageDeckEditorPicker.OnStage == true)
                        {
                            AddTeachClick(() => FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton, () => FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton.Collider);
                        }
                    }
                );

                FSimFaction lFaction = FSimFactionManager.GetFaction("Faction007");

                // Missing faction ends the teaching at once instead of leaving the player stuck on
                // a click that can never happen.
                if (lFaction == null)
                {
                    CompleteTeaching();

                    return;
                }

                if (FApp.HUD.PageCollection.OnStage == true)
                {
                    if (FApp.HUD.PageCollection.Faction != lFaction)
                    {
                        AddTeachClick(() => FApp.HUD.PageCollection.CollectionBackButton, () => FApp.HUD.PageCollection.CollectionBackButton.Collider);
                    }
                    else
                    {
                        // Already viewing this faction's collection, so no further steps are
                        // needed.
                        return;
                    }
                }

                AddTeachMethodCall
                (
                    () =>
                    {
                        FCollectionSelectorEntry lCollectionEntry = FApp.HUD.PageCollectionSelector.GetCollectionEntryByFaction(lFaction);

                        if (lCollectionEntry == null)
                        {
                            CompleteTeaching();

                            return;
                        }

                        // Dragging is disabled so the player cannot scroll the highlighted entry
                        // away before clicking it; it is turned back on after the click step.
                        FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = false;

                        FApp.HUD.PageCollectionSelector.ScrollToEntry(lCollectionEntry);

                        // Short wait lets the scroll settle before the highlight is placed on the
                        // entry.
                        AddTeachDelay(0.1f);

                        AddTeachClick(lCollectionEntry, lCollectionEntry.Collider, resetHighlight: true, stretchHighlightToFitWidth: true, pRectScale: 1.0f);

                        AddTeachMethodCall
                        (
                            () =>
                            {
                                FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = true;
                            }
                        );
                    }
                );
            }
        );
    }

    /// <summary>
    /// Steam starter pack dialog is shown directly, without teaching steps, and flows are reset
    /// straight away.
    /// </summary>
    protected void SetupSteamStarterPackUnredeemed(FMetaProtoPack protoPack)
    {
        FPageFancyMarketingDialog pPageDialog = SetupSteamStarterPackDialog(protoPack, CallProcessSteamStarterPack, null);

        if (pPageDialog == null)
        {
            return;
        }

        FApp.HUD.PushPage(pPageDialog);

        ResetFlows();
    }

    protected void SetupStarterPackAnnounce(FMetaProtoPack protoPack)
    {
        FPageFancyMarketingDialog pPageDialog = SetupStarterPackDialog(protoPack, CallFIAPBuyPack, null);

        if (pPageDialog == null)
        {
            return;
        }

        // Pushing the dialog is queued as a teaching step so it appears in order with the dialogue
        // that follows.
        AddTeachMethodCall(() => { FApp.HUD.PushPage(pPageDialog); });

        // The details key is built from the pack name, so each starter pack needs its own
        // localized entry.
        AddTeachDialogue(cTeachAvatar, FLoc.GetString("FlowProgress.PackageAnnounce.Teach001.Title"), FLoc.GetString("FlowProgress.PackageAnnounce." + protoPack.Name + ".Details"));

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    /// <summary>
    /// Returns null for any pack not flagged as a starter pack; callers then show nothing.
    /// </summary>
    private FPageFancyMarketingDialog SetupStarterPackDialog(FMetaProtoPack protoPack, Action<string> btnPressAction, Action closeAction)
    {
        if (protoPack.StarterPack == false)
        {
            return null;
        }

        string lTitleText = FLoc.Format("FlowProgress.PackageAnnounce.Title.Prefix", FLoc.GetString(protoPack.StoreName));

        // Wraps the callback so the pack's StoreID is bound when the dialog is built.
        Action lBtnAction = () =>
        {
            btnPressAction(protoPack.StoreID);
        };

        FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("StoreMarketingDialog." + protoPack.Name);
        pPageDialog.SetupTitleBar(lTitleText, "BlackSquare.png", 0.5f, 8f, closeAction, true);
        pPageDialog.SetupScreenCollider(true, closeAction);
        pPageDialog.SetUpBuyButton(protoPack, lBtnAction, closeAction);
        pPageDialog.SetupForPack(protoPack.Name);
        pPageDialog.Finish();
        pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        pPageDialog.Position += new Vector2(0, -60);

        return pPageDialog;
    }

    /// <summary>
    /// Unlike SetupStarterPackDialog this has no StarterPack check and never returns null.
    /// </summary>
    private FPageFancyMarketingDialog SetupSteamStarterPackDialog(FMetaProtoPack protoPack, Action<string> btnPressAction, Action closeAction)
    {
        string lTitleText = FLoc.Format("FlowProgress.PackageAnnounce.Title.Prefix", FLoc.GetString(protoPack.StoreName));

        Action lBtnAction = () =>
        {
            btnPressAction(protoPack.StoreID);
        };

        FPageFancyMarketingDialog pPageDialog = new FPageFancyMarketingDialog("StoreMarketingDialog." + protoPack.Name);
        // Title bar close and screen collider are both disabled, so the only way out of this
        // dialog is its button.
        pPageDialog.SetupTitleBar(lTitleText, "BlackSquare.png", 0.5f, 8f, closeAction, false);
        pPageDialog.SetupScreenCollider(false, closeAction);
        pPageDialog.SetupOKButton(FLoc.GetString("CollectButtonLowercase"), lBtnAction, closeAction);

        pPageDialog.SetupForPack(protoPack.Name);
        pPageDialog.Finish();
        pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        pPageDialog.Position += new Vector2(0, -60);

        return pPageDialog;
    }

    private void CallFIAPBuyPack(string storeID)
    {
        FApp.SoundManager.PlaySoundSet("UI.Store.PurchaseGems");
        FCoreUtil.Log("Calling FIAPManager.BuyPack");
        FIAPManager.BuyPack(storeID);
    }

    private void CallProcessSteamStarterPack(string storeID)
    {
        // storeID is not passed on; the Steam pack is processed with a null argument.
        ProcessSteamPack(null);
    }

    /// <summary>
    /// Returns true only when the dialog was shown; unlike the other checks it reports through a
    /// bool rather than FlowFuncReturnValue.
    /// </summary>
    protected bool CheckDetentionAnnounceFlow()
    {
        if (FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DetentionAnnounce);
            return false;
        }

        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DetentionAnnounce) == true)
        {
            return false;
        }

        if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Campaign) == false)
        {
            return false;
        }

        // Needs the DetentionCampaign unlocked at the Normal level, on top of the campaign
        // feature.
        if (FApp.PlayerMeta.GetCampaignUnlocked("DetentionCampaign", "Normal") == false)
        {
            return false;
        }

        FPageOkDialog lPageDialog = new FPageOkDialog("DetentionAnnounce");
        lPageDialog.SetupBackground(new Vector2(800, 800), "PosterDetention.png", string.Empty, 16);
        lPageDialog.SetupText(FLoc.GetString("FlowProgress.DetentionAnnounce.Title"), FLoc.GetString("FlowProgress.DetentionAnnounce.Details"), 36, FColorNames.Get("UIBody"), true, new Vector2(570, 310), new Vector2(16, 16), InnerDock.SouthWest);
        lPageDialog.SetBodyJustification(FNode.Sides.Left, FNode.Sides.Bottom);
        lPageDialog.SetupSingleButton(FLoc.GetString("OkButton"), DetentionFlowComplete);
        lPageDialog.SetButton0Aligment(new Vector2(200, 96), new Vector2(-16, 16), InnerDock.SouthEast);
        lPageDialog.Finish();
        lPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        lPageDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        FApp.HUD.PushPage(lPageDialog);

        // Progress is recorded only in DetentionFlowComplete when OK is pressed, so closing this
        // dialog some other way leaves it unseen.
        mCurrentFlow = FlowProgress.DetentionAnnounce;

        return true;
    }

    protected void DetentionFlowComplete()
    {
        // Campaign mode is set up with empty values before switching to the solo campaign
        // sub-mode.
        FApp.HUD.PageSolo.HackStuffCampaignMode(string.Empty, string.Empty, string.Empty);
        SetSubMode(Modes.Solo, "Campaign");
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DetentionAnnounce);
        AllowForcedFlows = false;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDarkElvesAnnounceFlow()
    {
        return CheckDarkElvesAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDarkElvesAnnounceFlow_Internal(bool force = false)
    {
        // This forced-path check is repeated unconditionally below, so a null player fails whether
        // or not force is set.
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (force == true || (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.DarkElves) == true && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DarkElvesAnnounce) == false))
        {
            FSprite pSprite = new FSprite("DarkElfAnnounceDialog.Sprite", "DarkElvesUnlock.png");

            FPageOkDialog pPageDialog = new FPageOkDialog("DarkElfAnnounceDialog");
            pPageDialog.SetupBackground(new Vector2(1680, 850), "DialogBackground004.png", string.Empty, 32);
            pPageDialog.SetupVisual(pSprite, new Vector2(1680, 850), Vector2.zero);
            pPageDialog.SetupText(FLoc.GetString("FlowProgress.DarkElvesAnnounce.Title"), string.Empty, 72, FColorNames.Get("UIBody"), true, new Vector2(1680, 128), Vector2.zero, InnerDock.North);
            pPageDialog.ShowTitleBarBackground(false);
            pPageDialog.HideDetails();
            pPageDialog.SetupSingleButton(FLoc.GetString("ShowMeButton"), () => { BeginTeaching("DarkElvesAnnounceFlow"); }, "SpindleButtonBlue.png");
            pPageDialog.ClipContents = true;
            pPageDialog.Finish();
            pPageDialog.TurnOnCloseButton(true, () => { ResetFlows(); });
            pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
            pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
            pPageDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

            FApp.HUD.PushPage(pPageDialog);

            // Recorded right after the dialog is pushed, so dismissing it with the close button
            // still marks it seen.
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DarkElvesAnnounce);

            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.DarkElvesAnnounce;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected void SetupCramForExamsAnnounceFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.CramForExamsAnnounce.Teach004.Details"));
        }

        AddTeachMethodCall(() => { FApp.HUD.PageSolo.BeginTeaching("CramForExamsFlow", new Action(NextTeachStep)); });

        // A delay of -1 waits until PageSolo's teaching calls NextTeachStep back, so ResetFlows
        // runs only after the solo teaching finishes.
        AddTeachDelay(-1);

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    protected void SetupDarkElvesAnnounceFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.DarkElvesAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() => { FApp.HUD.PageSolo.BeginTeaching("DarkElvesFlow", new Action(NextTeachStep)); });

        // Waits for PageSolo to hand control back through NextTeachStep before flows are reset.
        AddTeachDelay(-1);

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWardenAnnounceFlow()
    {
        return CheckWardenAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWardenAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (force == true || (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Warden) == true && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.WardenAnnounce) == false))
        {
            FSprite pSprite = new FSprite("WardenAnnounceDialog.Sprite", "WardenUnlock.png");

            FPageOkDialog pPageDialog = new FPageOkDialog("WardenAnnounceDialog");
            pPageDialog.SetupBackground(new Vector2(1680, 850), "DialogBackground004.png", string.Empty, 32);
            pPageDialog.SetupVisual(pSprite, new Vector2(1680, 850), Vector2.zero);
            pPageDialog.SetupText(FLoc.GetString("FlowProgress.WardenAnnounce.Title"), string.Empty, 72, FColorNames.Get("UIBody"), true, new Vector2(1680, 128), Vector2.zero, InnerDock.North);
            pPageDialog.ShowTitleBarBackground(false);
            pPageDialog.HideDetails();
            pPageDialog.SetupSingleButton(FLoc.GetString("ShowMeButton"), () => { BeginTeaching("WardenAnnounceFlow"); }, "SpindleButtonBlue.png");
            pPageDialog.ClipContents = true;
            pPageDialog.Finish();
            pPageDialog.TurnOnCloseButton(true, () => { ResetFlows(); });
            pPageDialog.SetupScreenCollider(true, () => { ResetFlows(); });
            pPageDialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
            pPageDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

            FApp.HUD.PushPage(pPageDialog);

            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.WardenAnnounce);

            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.WardenAnnounce;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected void SetupWardenAnnounceFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.WardenAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() => { FApp.HUD.PageSolo.BeginTeaching("WardenFlow", new Action(NextTeachStep)); });

        // Held until the solo Warden teaching calls NextTeachStep.
        AddTeachDelay(-1);

        AddTeachMethodCall(() => { ResetFlows(); });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow()
    {
        return CheckSecondStoreAnnounceFlow_Internal(false);
    }

    private FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow_Internal(bool force)
    {
        if (force == false)
        {
            // Store announcements only run while this page is on stage and the store page exists.
            if (FApp.HUD.PageStore == null || OnStage == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pPlayerMeta = FApp.PlayerMeta;

            if (pPlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // This flow follows the first store announcement; until StoreAnnounce is recorded it
            // fails and is retried, never removed.
            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreAnnounce) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.SecondStoreAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // Requires at least 1000 gold; a player with 999 gold keeps getting FF_Fail and is
            // re-checked later rather than removed.
            if (pPlayerMeta.Gold < 1000)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager pStats = FApp.MetaManager.GetStatsManager();

            if (pStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Any unopened non-auto-open pack blocks this flow; CheckSecondStoreAnnounceFlow1
            // handles that case instead, once this one is marked complete.
            if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) > 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // Progress is recorded before teaching starts, so the flow will not fire again even if the
        // teaching is interrupted.
        mCurrentFlow = FlowProgress.SecondStoreAnnounce;
        AllowForcedFlows = false;
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SecondStoreAnnounce);

        BeginTeaching("SecondStoreAnnounce");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    //Hacking in for a tag that requires you bought a pack but didn't open the pack before the old flow.
    protected FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow1()
    {
        return CheckSecondStoreAnnounceFlow1_Internal(false);
    }

    private FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow1_Internal(bool force)
    {
        if (force == false)
        {
            if (FApp.HUD.PageStore == null || OnStage == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Skipped while the store has an item in use, so the teaching does not interrupt a
            // purchase.
            if (FApp.HUD.PageStore.ItemInUse == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pPlayerMeta = FApp.PlayerMeta;

            if (pPlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.SecondStoreAnnounce) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.SecondStoreAnnounce1) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager pStats = FApp.MetaManager.GetStatsManager();

            if (pStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) == 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.SecondStoreAnnounce1;
        AllowForcedFlows = false;
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SecondStoreAnnounce1);

        BeginTeaching("SecondStoreAnnounce1");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow1()
    {
        return CheckStoreAnnounceFlow1_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow1_Internal(bool force = false)
    {
        // On Steam the announcement is never shown; it is marked complete so later checks see it
        // as done, and FF_Remove drops it from the flow list.
        if (FConfig.UseSteam == true)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreAnnounce);

            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (force == false)
        {
            if (FApp.HUD.PageStore == null || OnStage == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.HUD.PageStore.ItemInUse == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FPlayerMeta pPlayerMeta = FApp.PlayerMeta;

            if (pPlayerMeta == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (pPlayerMeta.IsFlowProgressComplete(FlowProgress.StoreAnnounce) == true)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.MetaManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            FStatsManager pStats = FApp.MetaManager.GetStatsManager();

            if (pStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            IPlayerStats pPlayerStats = pStats.PlayerStatsReadable;

            if (pPlayerStats == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            Dictionary<string, UInt64> cardPackDict = pPlayerStats.CardPacksBought;

            if (cardPackDict == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool lBoughtPack = false;

            // Looks for any bought pack that is neither auto-opened nor an IAP pack with a count
            // above zero; unknown pack names from stats are skipped, and an empty dictionary
            // leaves lBoughtPack false.
            foreach (KeyValuePair<string, UInt64> pair in cardPackDict)
            {
                FMetaProtoPack pProtoPack = FMetaProtoPackManager.GetProtoPack(pair.Key);

                if (pProtoPack != null)
                {
                    if (pProtoPack.AutoOpen == false &&
                        pProtoPack.IsIAP == false &&
                        pair.Value > 0)
                    {
                        lBoughtPack = true;
                        break;
                    }
                }
            }

            if (lBoughtPack == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // The player must both have bought such a pack and still hold one unopened, otherwise
            // the store teaching has nothing to point at.
            if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) == 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.StoreAnnounce;
        AllowForcedFlows = false;
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreAnnounce);

        BeginTeaching("StoreAnnounce1");

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow()
    {
        return CheckStoreAnnounceFlow_Internal();
    }
}
