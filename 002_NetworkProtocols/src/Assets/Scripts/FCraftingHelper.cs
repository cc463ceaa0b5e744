/*
 * Static helpers that drive the crafting flow on the client: pricing and paying for a gem
 * fast-forward, collecting a finished station, starting an egg craft and showing what came out.
 * Each flow reads the first active crafting station from the player meta and sends a server
 * command through the meta manager, with another method here as its callback. A completed
 * fast-forward leads to CollectCrafting, which either collects into HandleRecipeCollectResult or
 * fetches card choices into HandleCraftCollectResult. A single collected egg starts a new craft
 * through StartEggCraft, whose success callback collects again, and several follow-up calls are
 * deferred to the end of the frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using TangoMeta;
using TangoSim;

using TangoMetaShared;

namespace Assets.Scripts
{
    public static class FCraftingHelper
    {

        /// <summary>
        /// Builds the finish-now button label from the gem cost of the time left on the first
        /// active station. Returns an empty string when there is no active station or its egg
        /// prototype can't be found.
        /// </summary>
        public static string GetFinishNowText()
        {
            FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
            if (station == null)
            {
                return string.Empty;
            }

            FProtoEgg egg = FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
            if (egg == null)
            {
                return string.Empty;
            }

            // Time left is rounded up to whole seconds and clamped to 0 through the egg's hatch
            // time. For example, 12.2 s left gives 13, an overdue station gives 0, and any gap
            // larger than the hatch time is capped at it. DoFastForward repeats this exact
            // calculation, so the price shown matches the seconds sent.
            int secondsToFinish = Mathf.Clamp(Mathf.CeilToInt((float)(station.EndTime - FApp.UtcNow).TotalSeconds), 0, egg.HatchTimeInSeconds);
            int cost = station.GetCraftingFastForwardGemCost(FApp.PlayerMeta, secondsToFinish);

            return FLoc.Format("Crafting.FinishNowButton", cost);
        }

        /// <summary>
        /// Pays to finish the first active station now. With enough gems it sends the fast-forward
        /// command for the same clamped seconds the button text used; otherwise it opens a yes/no
        /// dialog that offers the gem store.
        /// </summary>
        public static void DoFastForward()
        {
            FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
            if (station == null)
            {
                return;
            }

            FProtoEgg egg = FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
            if (egg == null)
            {
                return;
            }

            int secondsToFinish = Mathf.Clamp(Mathf.CeilToInt((float)(station.EndTime - FApp.UtcNow).TotalSeconds), 0, egg.HatchTimeInSeconds);
            int cost = station.GetCraftingFastForwardGemCost(FApp.PlayerMeta, secondsToFinish);

            // Having exactly the cost is enough. The server's reply arrives in
            // FastForwardComplete.
            if (FApp.PlayerMeta.Gems >= cost)
            {
                FApp.MetaManager.CallCraftingFastForward(station.StationGUID, secondsToFinish, FastForwardComplete);
            }
            else
            {
                // This one action is passed as the Yes action and again in a later argument slot,
                // so both lead to the buy-gems page. No gets a null action.
                System.Action purchaseAction = () =>
                {
                    FApp.HUD.PageBlade.GoToBuyGemsPage();
                };

                FApp.HUD.OpenYesNoDialog

                (FLoc.GetString("CraftingStation.NotEnoughGems"),
                    FLoc.GetString("CraftingStation.GoToStorePrompt"),
                    FLoc.GetString("YesButton"),
                    purchaseAction,
                    FLoc.GetString("NoButton"),
                    null,
                    purchaseAction,
                    null,
                    FUIPage.TransitionStyles.Fade,
                    FPageOkDialog.AndroidBackButtonType.Button1
                );
            }
        }
        /// <summary>
        /// Callback for the fast-forward command. After handling the result it reads the first
        /// active station again and, only if that station now reports complete, schedules
        /// CollectCrafting for the end of the frame.
        /// </summary>
        public static void FastForwardComplete(FMetaCommand command, FMetaCommandResult result)
        {
            HandleFastForwardResult(result);

            FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
            if (station == null)
            {
                return;
            }

            if (!station.Complete) //go Collect now
            {
                return;
            }

            // Deferring means the collect command is sent after this callback returns rather than
            // from inside it.
            FGameUtil.ExecuteAtEndOfFrame(CollectCrafting);
        }

        public static void HandleFastForwardResult(FMetaCommandResult result)
        {
            FMetaCommandCraftingFastForwardResult ffResult = result as FMetaCommandCraftingFastForwardResult;
            if (ffResult == null)
            {
                return;
            }
        }
        //serverside calculates everything, this just updates the local values
        public static void CollectCrafting()
        {
            // Proceeds only when there is a player meta and the first active station is complete.
            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null) { return; }

            FCraftingStation station = playerMeta.GetActiveCraftingStations().FirstOrDefault();
            if (station == null)
            {
                return;
            }

            if (!station.Complete)
            {
                return;
            }

            //Clears out special Rewards so we will be able to get them all just for this purpose.
            //Should have no other consequences other than the local list will be empty when the server gives us the results list.
            if (playerMeta.SpecialRewards != null)
            {
                playerMeta.SpecialRewards.Clear(); 
            }

            //this means we had just clicked on egg in the blacksmith. place in the rare card slot. we don't need special cards anymore.
            if (station.UsesSpecificCard()) {
                // Both commands take the station GUID. The callback chosen decides which result
                // type is expected and which page follows.
                FApp.MetaManager.CallCraftingCollect(
                    station.StationGUID,
                    HandleRecipeCollectResult
                );
            }
            //None of these use the special rewards. we just let them just post the result directly.
            else
            {
                FApp.MetaManager.CallCraftingGetChoices(
                    station.StationGUID,
                    HandleCraftCollectResult
                );
            }
        }




        /// <summary>
        /// Callback for the collect command; it returns silently if the command or result is not
        /// the crafting type. On success, a result holding exactly one change that is an egg is
        /// treated as an egg to incubate, so StartEggCraft is scheduled with that egg's DBID and
        /// the card and slot from the result. Any other result is shown as rewards.
        /// </summary>
        public static void HandleRecipeCollectResult(FMetaCommand command, FMetaCommandResult result)
        {
            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null) { return; }

            FMetaCommandCraftingCollect craftCommand = command as FMetaCommandCraftingCollect;
            FMetaCommandCraftingResult craftingResult = result as FMetaCommandCraftingResult;

            if (craftCommand == null || craftingResult == null)
            {
                return;
            }

            if (result.WasSuccessful())
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                FApp.HUD.PageRewards.ClearRewards();


                if (craftingResult.CraftResults.Count == 1 &&
                    craftingResult.CraftResults[0].Entity == MetaChangeEntity.Egg)
                {
                    FGameUtil.ExecuteAtEndOfFrame(() =>
                    {
                        StartEggCraft(
                            craftCommand.StationGUID, 
                            ((FMetaChangeEgg)craftingResult.CraftResults[0]).DBID, 
                            craftingResult.CardDBID, 
                            craftingResult.CraftingSlot);
                    }
                    );
                }
                else
                {

                    // The station title and quick-reward flag come from the station's prototype.
                    // With no GUID, no station or no prototype, the title stays empty and the full
                    // rewards page is used.
                    string stationKey = string.Empty;
                    bool quickRewards = false;
                    if (!string.IsNullOrEmpty(craftCommand.StationGUID))
                    {
                        FCraftingStation station = FApp.PlayerMeta.GetCraftingStation(craftCommand.StationGUID);
                        if (station != null && station.ProtoCraftingStation != null)
                        {
                            stationKey = FLoc.GetString("CraftingStation.VisibleName." + station.ProtoCraftingStation.Name);
                            quickRewards = station.ProtoCraftingStation.QuickReward;
                        }
                    }

                    // Quick-reward stations use the lighter rewards page and skip the title, stats
                    // and continue hook set on the full page below.
                    if (quickRewards)
                    {
                        FApp.HUD.PageQuickRewards.AddRewards(craftingResult.CraftResults, true);
                        FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, alreadyInStackOk: false);
                    }
                    else
                    {
                        // An empty station name selects the generic title with the
                        // GoodSpecificCard style; otherwise the localized station name is
                        // formatted into the title with the Good style.
                        if (string.IsNullOrEmpty(stationKey))
                        {
                            FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("CraftingStation.Collect"), "GoodSpecificCard");
                        }
                        else
                        {
                            FApp.HUD.PageRewards.SetupDisplay(FLoc.Format("CraftingStation.Collect.Specific", stationKey), "Good");
                        }

                        FApp.HUD.PageRewards.AddRewards(craftingResult.CraftResults, true);
                        FApp.HUD.PageRewards.ShowStats = false;
                        // Adds a handler that, when continue is pressed, asks the blade to request
                        // local notifications, but only once the Notifications feature is
                        // unlocked.
                        FApp.HUD.PageRewards.ContinuePressAction += () => { if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Notifications)) FApp.HUD.PageBlade.RequestLocalNotifs = true; };
                        // The crafting page is refreshed only when it is the top page, before the
                        // rewards page is pushed over it.
                        if (FApp.HUD.PageCrafting.IsTopPage)
                        {
                            FApp.HUD.PageCrafting.RefreshControls();
                        }
                        FApp.HUD.PushPage(FApp.HUD.PageRewards, alreadyInStackOk: false);
                    }
                }
            }
            else
            {

                // A failed collect only plays the fail sound and leaves the pages unchanged.
                FApp.SoundManager.PlaySoundSet("UIFail");
            }
        }


        /// <summary>
        /// Starts incubating an egg. With no GUID it takes an open station that accepts the egg by
        /// name; otherwise it uses the named station. It quits if the player meta, egg prototype or
        /// station is missing. On success it clears special rewards and, at the end of the frame,
        /// collects that station through HandleRecipeCollectResult, which can come back here if the
        /// collect yields another single egg. On failure the result detail is written to the
        /// console as an error.
        /// </summary>
        public static void StartEggCraft(string stationGUID, int eggDBID, int cardDBID, int craftingSlot)
        {
            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null) { return; }

            FProtoEgg egg = FMeta.CraftingManager.GetProtoEggByDBID(eggDBID);
            if (egg == null) return;

            FCraftingStation station = null;

            if (string.IsNullOrEmpty(stationGUID))
            {
                station = playerMeta.GetOpenCraftingStationForEgg(egg.Name);
            }
            else
            {
                station = playerMeta.GetCraftingStation(stationGUID);
            }

            if (station == null)
            {
                return;
            }

            // Complete the forced flow step that lets you use the recipe egg
            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CraftingAnnounce))
            {
                // No callback is passed here, so the craft start below is sent without waiting for
                // this command.
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce, null);
            }

            FApp.MetaManager.CallCraftingStart(station.StationGUID,
                                                        -1,
                                                        eggDBID,
                                                        cardDBID,
                                                        craftingSlot,
                                                        (FMetaCommand returnedCommand, FMetaCommandResult result) =>
                                                        {
															if (result.WasSuccessful())
															{
																FConsoleCore.Output("Egg incubation started.");
                                                                FApp.PlayerMeta.SpecialRewards.Clear();

                                                                FGameUtil.ExecuteAtEndOfFrame(() =>
                                                                {
                                                                    FApp.MetaManager.CallCraftingCollect(
                                                                        station.StationGUID,
                                                                        HandleRecipeCollectResult
                                                                    );
                                                                }
                                                                );

                                                            }
                                                            else
                                                            {
																FConsoleCore.Error(result.Detail);
                                                            }
                                                        });
        }
        //the following two methods are used when collectign card by converting them into ink

        public static void HandleConvertCardsResult(FMetaCommand command, FMetaCommandResult result)
        {
            // Overload with no continue action. When no ink is gained, nothing follows the sound.
            HandleConvertCardsResult(command, result, null);
        }

        /// <summary>
        /// Shows the ink gained from converting extra cards. Ink is counted only when the result
        /// holds exactly one change and that change is an Ink resource. With a positive amount, a
        /// dialog lists each rarity's card count and ink, then the total. Otherwise the continue
        /// action, if given, runs at once. The dialog receives the continue action in all three of
        /// its action slots.
        /// </summary>
        public static void HandleConvertCardsResult(FMetaCommand command, FMetaCommandResult result, System.Action continueAction)
        {
            string infoSTring = string.Empty;
            FApp.SoundManager.PlaySoundSet("UI.Card.Disenchant");
            FMetaCommandConvertExtraCardsResult convertResult = result as FMetaCommandConvertExtraCardsResult;

            int changeAmount = 0;
            if (convertResult.ConvertResults != null && convertResult.ConvertResults.Count == 1 && convertResult.ConvertResults[0].Entity == MetaChangeEntity.Resource)
            {
                FMetaChangeResource resourceChange = convertResult.ConvertResults[0] as FMetaChangeResource;
                if (resourceChange.GetResourceType() == ResourceType.Ink)
                {
                    changeAmount = resourceChange.Quantity;
                }
            }

            if (changeAmount > 0)
            {


                if (convertResult.CardsPerRarity != null)
                {
                    List<KeyValuePair<int, int>> kvpList = convertResult.CardsPerRarity.ToList();
                    kvpList.Sort((a, b) =>
                    {
                        // The negated comparison sorts by rarity DBID in descending order; for
                        // example, keys 1, 3, 2 become 3, 2, 1.
                        return -a.Key.CompareTo(b.Key);
                    });

                    foreach (KeyValuePair<int, int> kvp in kvpList)
                    {
                        FSimProtoCardRarity rarityDef = FSimProtoCardManager.GetCardRarityByDBID(kvp.Key);
                        if (rarityDef != null)
                        {
                            // The format gets the card count, the rarity DBID minus one, the ink
                            // per card and their product; for example, 4 cards worth 5 ink each
                            // give 20.
                            infoSTring += FLoc.Format("Crafting.Disenchant.Rarity", kvp.Value, rarityDef.DBID - 1, rarityDef.InkValue, kvp.Value * rarityDef.InkValue) + "\n\n";
                        }
                    }
                }

                infoSTring = infoSTring + FLoc.Format("Crafting.Disenchant.Details", changeAmount);

                FApp.HUD.OpenCraftingDisenchantDialog(
                    FLoc.GetString("Crafting.Disenchant.Title"),
                    infoSTring,
                    continueAction,
                    continueAction,
                    continueAction,
                    FUIPage.TransitionStyles.Fade,
                    FPageOkDialog.AndroidBackButtonType.Button0
                );

            }
            else if (continueAction != null)
            {
                continueAction();
            }
        }

        /// <summary>
        /// Callback for the get-choices command. It hands the station GUID and the offered cards to
        /// the card chooser page and pushes that page. A command or result of the wrong type, or
        /// null choices, does nothing.
        /// </summary>
        public static void HandleCraftCollectResult(FMetaCommand command, FMetaCommandResult result)
        {
            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null) { return; }

            FMetaCommandCraftingGetChoices choicesCommand = command as FMetaCommandCraftingGetChoices;
            FMetaCommandCraftingGetChoicesResult choicesResult = result as FMetaCommandCraftingGetChoicesResult;

            if (choicesCommand == null || choicesResult == null || choicesResult.CardChoices == null) { return; }

            FApp.HUD.PageCardChooser.AddRewards(choicesCommand.StationGUID, choicesResult.CardChoices);
            FApp.HUD.PushPage(FApp.HUD.PageCardChooser, alreadyInStackOk: false);
        }
    }
}
