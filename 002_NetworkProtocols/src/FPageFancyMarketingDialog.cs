/*
 * Builds a marketing dialog out of entries: a picture icon and translucent text boxes. Entries
 * either sit in one vertical stack or are docked straight into the dialog. SetupStack, SetupIcon
 * and SetupTextBox only record the stack and entries in fields. Layout runs after them, parenting
 * and docking everything against mDialog in the order entries were added. The SetupFor methods are
 * fixed recipes that call SetupBackground, SetupStack, SetupIcon and SetupTextBox with set sizes
 * and localized strings. The button helpers wrap the inherited SetupButton calls. Any stacked
 * entry needs SetupStack to have run before Layout, because Layout calls StackChild on mEntryStack
 * for it.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

public class FPageFancyMarketingDialog : FPageMarketingDialog
{
		protected FSprite mSprite;
		/// <summary>
		/// Null until SetupStack runs; Layout skips docking it while null.
		/// </summary>
		protected FNodeStack mEntryStack;
		/// <summary>
		/// Dock, size and offset that place the whole stack inside mDialog.
		/// </summary>
		protected FUILayoutData mEntryStackLD;
		/// <summary>
		/// Kept in insertion order; Layout walks it in that order, so stacked entries appear in the
		/// stack in the order their Setup calls were made.
		/// </summary>
		protected List<FFancyMarketingEntry> mEntries = new List<FFancyMarketingEntry>();

		public FPageFancyMarketingDialog(string name) : base(name)
		{
		}

		//Setup the stack. See FNodeStack.cs for Mode and ItemMargin
		public void SetupStack(FUILayoutData stackLD, FNodeStack.Modes stackMode, float itemMargin)
		{
				mEntryStackLD = stackLD;
				// A second call replaces the stack. Entries are only added to it during Layout, so
				// whichever stack is current then receives them.
				mEntryStack = new FNodeStack(Name + ".EntryStack", stackMode, itemMargin);
		}

		//Set up entries in the stack 
		//Icon will be placed with the layout data
		public void SetupIcon(string name, FUILayoutData layoutData, string icon)
		{
				// The default inner layout has the entry's own size and rotation, centered with
				// zero offset, so the icon fills its box; a 512x512 entry gets a 512x512 centered
				// icon.
				SetupIcon(name, layoutData, icon, new FUILayoutData(layoutData.Size, InnerDock.Center, Vector2.zero, layoutData.Rotation));
		}

		//Icon will be placed with the layout data and size the inner icon layout data.
		public void SetupIcon(string name, FUILayoutData layoutData, string icon, FUILayoutData iconLayoutData)
		{
				// Icon entries are always created unstacked, so Layout docks them directly into
				// mDialog using their own dock, size and offset.
				FFancyMarketingEntry entry = new FFancyMarketingEntry(name, layoutData, false);
				entry.SetupIcon(icon, iconLayoutData);
				mEntries.Add(entry);
		}

		/// <summary>
		/// Builds one boxed group of lines: a black square background at the given alpha, a
		/// vertical line stack using stackMargin and stackItemMargin, and the lines in list order.
		/// Only the list's elements are passed on, not the list itself, which is why callers can
		/// Clear and reuse one list for several boxes. An empty list gives a background with no
		/// text.
		/// </summary>
		public void SetupTextBox(string name, FUILayoutData layoutData, bool stacked, List<FUITextLine> lines, float stackMargin, float stackItemMargin, float alpha = 0.5f)
		{
				FFancyMarketingEntry entry = new FFancyMarketingEntry(name, layoutData, stacked);
				entry.SetupBackground("BlackSquare.png", alpha); 
				entry.SetupTextLineStack(FNodeStack.Modes.Vertical, stackMargin, stackItemMargin);
				for(int i = 0; i < lines.Count; i++)
				{
						entry.AddTextLine(lines[i]);
				}
				mEntries.Add(entry);
		}

		public override void Layout()
		{
				// The base layout runs first; every entry below is then parented and docked
				// against mDialog.
				base.Layout(); 

				if(mEntryStack != null)
				{
						mEntryStack.SetParent(mDialog); 
						mEntryStack.DockInside(mDialog, mEntryStackLD.Dock, mEntryStackLD.Size, mEntryStackLD.Offset); 
				}

				for(int i = 0; i < mEntries.Count; i++)
				{
						//If we are stacking this in the entry stack 
						if(mEntries[i].StackedInParent)
						{
								// Each entry lays out its own children before it is placed, so its
								// content exists when the stack or dock positions it.
								mEntries[i].Layout(); 	
								// Stacked entries pass only size and offset; their Dock value is
								// not used, because the stack decides their position along its
								// vertical flow.
								mEntryStack.StackChild(mEntries[i], mEntries[i].LayoutData.Size, mEntries[i].LayoutData.Offset); 
						}
						else
						{
								mEntries[i].Layout(); 	
								mEntries[i].SetParent(mDialog); 
								// Unstacked entries are docked with their full layout data
								// relative to the dialog, independent of the stack.
								mEntries[i].DockInside(mDialog, mEntries[i].LayoutData.Dock, mEntries[i].LayoutData.Size, mEntries[i].LayoutData.Offset); 
						}
				}
		}

		/// <summary>
		/// Picks a fixed layout by pack name. An unrecognized name adds nothing. The two if/else-if
		/// chains are separate, but since the names differ, at most one branch runs per call.
		/// </summary>
		internal void SetupForPack(string name)
		{
				List<FUITextLine> lines = new List<FUITextLine>(); 
				// Shared by every text box below: 600 wide, matching the 600-wide stack they go
				// into, with 96 as the line box height.
				FUILayoutData lineLd = new FUILayoutData(new Vector2(600f, 96f), InnerDock.Center, new Vector2(0f, 0f), 0f); 
				if(name == "StarterPack01")
				{
						SetupBackground(new Vector2(1160, 780), "GreenFancy.png", "FrameAvatar.png", 12); 

						// The stack takes the right side of the dialog, inset 24 from the right
						// edge, leaving the left side for the icon docked next.
						SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), InnerDock.Right, new Vector2(-24.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f); 

						SetupIcon("StarterPackIcon", new FUILayoutData(new Vector2(512f, 512f), InnerDock.Left, new Vector2(-48, 0), 0), "StarterPack001.png"); 

						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title1"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Details1"), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX)); 
						SetupTextBox("Sale", lineLd, true, lines, 16f, 0f, 0.5f); 
						// Clearing after each SetupTextBox lets the next box start from an empty
						// list; the lines already added stay in the earlier entry.
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title2"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Details2"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("PremiumPacks", lineLd, true, lines, 16f, 0f, 0.5f); 
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title3.1"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title3.2"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("Loot", lineLd, true, lines, 16f, 0f, 0.5f); 
				}
				else if(name == "StarterPack02")
				{
						SetupBackground(new Vector2(1160, 880), "GreenFancy.png", "FrameAvatar.png", 12); 
						SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), InnerDock.Right, new Vector2(-24.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f); 
						// A larger 768 icon docked bottom-left with negative offsets, so it sits
						// further toward the corner than the 512 left-docked icon of
						// StarterPack01.
						SetupIcon("CarePackageIcon", new FUILayoutData(new Vector2(768f, 768f), InnerDock.BottomLeft, new Vector2(-96, -16), 0), "CarePackage.png"); 
						
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title1"), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX)); 
						SetupTextBox("Sale", lineLd, true, lines, 16f, 0f, 0.5f); 
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title2"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Details2"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("UltraPacks", lineLd, true, lines, 16f, 0f, 0.5f); 
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title3"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Details3"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("PremiumPacks", lineLd, true, lines, 16f, 0f, 0.5f);
						lines.Clear(); 
						
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title4.1"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title4.2"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title4.3"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("Box5", lineLd, true, lines, 16f, 0f, 0.5f);
				}

				if(name == "SteamPack01")
				{
						SetupBackground(new Vector2(1160, 830), "GreenFancy.png", "FrameAvatar.png", 12); 
						SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), InnerDock.Right, new Vector2(-24.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f); 
						SetupIcon("SteamStarterPackIcon", new FUILayoutData(new Vector2(512f, 512f), InnerDock.Left, new Vector2(-48, 0), 0), "StarterPack001.png"); 

						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce01"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce02"), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX)); 
						SetupTextBox("Sale", lineLd, true, lines, 16f, 0f, 0.5f); 
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce03"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce04"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("PremiumPacks", lineLd, true, lines, 16f, 0f, 0.5f); 
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce05"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce06"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce07"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce08"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						lines.Add(new FUITextLine(FLoc.GetString("SteamStarterPackAnnounce09"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX)); 
						SetupTextBox("Loot", lineLd, true, lines, 16f, 0f, 0.5f); 
				}

				else if(name == "StarterPackKetsali01")
				{
						SetupBackground(new Vector2(1160, 880), "GreenFancy.png", "FrameAvatar.png", 12); 
						SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), InnerDock.Right, new Vector2(-24.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f); 
						SetupIcon("CarePackageIcon", new FUILayoutData(new Vector2(768f, 768f), InnerDock.BottomLeft, new Vector2(-96, -16), 0), "KetsaliPackage.png"); 
						
						//Get price data for sale
						if(FApp.PlayerMeta != null && FApp.PlayerMeta.MetaManager != null)
						{
								// Discount lines and the sale button appear only when player meta
								// data exists and the pack reports a positive discount for one
								// unit. Without that, no Sale box is added and the button is left
								// as configured elsewhere.
								TangoMeta.FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(name);
								FMetaProtoPackManager.ItemPurchaseInfo info = FMetaProtoPackManager.GetItemPurchaseInfo(FApp.MetaManager, protoPack, 1);
								if (info.PercentDiscount > 0)
								{
										// Only Gems and Gold are handled; any other currency adds
										// no sale lines and no sale button even when discounted.
										if(info.CurrencyType == ResourceType.Gems)
										{
												lines.Add(new FUITextLine(FLoc.Format("Store.Details.StarterPackKetsaliSale01", info.PercentDiscount), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX, true, true)); 
												lines.Add(new FUITextLine(FLoc.Format("Store.GemsSale.DiscountOnly", info.PercentDiscount), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX, true, true)); 
												SetupTextBox("Sale", lineLd, true, lines, 16f, 0f, 0.5f); 

												// Rebuilds the buy button to show the full and the
												// discounted cost side by side.
												SetupSaleBuyButton(info.TotalCostMSRP, info.TotalCostFinal, ResourceType.Gems);
										}
										else if(info.CurrencyType == ResourceType.Gold)
										{
												lines.Add(new FUITextLine(FLoc.Format("Store.Details.StarterPackKetsaliSale01", info.PercentDiscount), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX, true, true)); 
												lines.Add(new FUITextLine(FLoc.Format("Store.GoldSale.DiscountOnly", info.PercentDiscount), "DefaultStyle", 36f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Sides.CenterX, true, true)); 
												SetupTextBox("Sale", lineLd, true, lines, 16f, 0f, 0.5f); 

												SetupSaleBuyButton(info.TotalCostMSRP, info.TotalCostFinal, ResourceType.Gold);
										}
								}
						}
						
						// Clears the list whether or not the sale branch ran, so sale lines never
						// leak into the UltraPacks box.
						lines.Clear(); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPackKetsali01.Title2"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX, true, true)); 
						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPackKetsali01.Details2"), "DefaultStyleLight", 36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true)); 
						SetupTextBox("UltraPacks", lineLd, true, lines, 16f, 0f, 0.5f); 
						lines.Clear(); 

						lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPackKetsali01.Title3"), "DefaultStyle", 36f, FColorNames.Get("UITitle"), FNode.Sides.CenterX, true, true)); 
						SetupTextBox("PremiumPacks", lineLd, true, lines, 16f, 0f, 0.5f);
				}
		}

		/// <summary>
		/// Replaces the button's single text with two price labels on a child node that fills the
		/// button. The old price has a strike-out sprite over it.
		/// </summary>
		private void SetupSaleBuyButton(int regularCost, int saleCost, ResourceType currencyType)
		{
				// Setup the button so it shows both costs.  Ex.   1000 <image name='IconGems.32.png'/> ---X--->    667 <image name='IconGems.32.png'/>		
				mButton.SetText(string.Empty); 
				// Widens the button from the 300 used by the other button helpers to 350, making
				// room for two prices.
				mButtonSize = new Vector2(350, 96); 
			
				FNode selfRoot = new FNode(Name + ".BuyButtonSaleNode"); 
				selfRoot.SetParent(mButton); 
				selfRoot.ExpandToFill(mButton); 

				FLabel oldLabel = new FLabel(Name + ".OldPrice", "DefaultStyleStroke", string.Empty, 36.0f); 
				oldLabel.SetParent(selfRoot);
				// The old price spans from 44 inside the left edge to 10 left of center. The new
				// price mirrors it, from 10 right of center to 44 inside the right edge, leaving a
				// 20-unit gap in the middle.
				oldLabel.DockCustom(selfRoot, HorizSide.Left, 44, selfRoot, HorizSide.CenterX, -10, selfRoot, VertSide.Top, -14, selfRoot, VertSide.Bottom, 14.0f);

				FLabel newLabel = new FLabel(Name + ".NewPrice", "DefaultStyleStroke", string.Empty, 36.0f);
				newLabel.SetParent (selfRoot); 
				newLabel.DockCustom(selfRoot, HorizSide.CenterX, 10, selfRoot, HorizSide.Right, -44, selfRoot, VertSide.Top, -14, selfRoot, VertSide.Bottom, 14.0f);

				FSprite oldStrikeOut = new FSprite(Name + ".OldPriceCrossout", "StrikeOut.png"); 
				oldStrikeOut.SetParent(oldLabel); 
				// A 180x80 strike-out centered on the old price and shifted 15 to the left.
				oldStrikeOut.DockInside(oldLabel, InnerDock.Center, 180, 80, -15, 0); 


				//Setup currency strings
				string oldCostString = string.Empty;
				string newCostString = string.Empty;
				// For a currency other than Gold or Gems, both strings stay empty and the button
				// shows no prices.
				if(currencyType == ResourceType.Gold)
				{
						oldCostString = string.Format("{0} <image name='IconGold.32.png'/>", regularCost);
						newCostString = string.Format("{0} <image name='IconGold.32.png'/>", saleCost);
				}
				else if (currencyType == ResourceType.Gems)
				{
						oldCostString = string.Format("{0} <image name='IconGems.32.png'/>", regularCost);
						newCostString = string.Format("{0} <image name='IconGems.32.png'/>", saleCost);
				}

				oldLabel.Text = oldCostString;
				newLabel.Text = newCostString;
		}

		/// <summary>
		/// Lays out a poster on the left with a wrapped title over it, and three text boxes in the
		/// right-hand stack. The boxes use 0.75 alpha, making them more opaque than the 0.5
		/// default.
		/// </summary>
		internal void SetupForCramForExamAnnounce()
		{
				List<FUITextLine> lines = new List<FUITextLine>();
				FUILayoutData lineLd = new FUILayoutData(new Vector2(600f, 96f), InnerDock.Center, new Vector2(0f, 0f), 0f);
				SetupBackground(new Vector2(1088f,864f), "GreenFancy.png", "FrameAvatar.png", 12);
				SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), InnerDock.Right, new Vector2(-48.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f);
				SetupIcon("CramForExamsPoster", new FUILayoutData(new Vector2(352f, 560f), InnerDock.Left, new Vector2(32, 0), 0), "PosterCramForExamsCampaign.png");

				FLabel title = new FLabel(Name + ".Title", "DefaultStyleStroke", string.Empty, 36.0f, true); 
				title.Wrap = true; 
				title.Color = FColorNames.Get("UIBody");
				title.Text = FLoc.GetString("LevelGroup.CramForExamsCampaign.VisibleName"); 
				title.SetParent(this); 
				// Parented to the page but docked to mEntries[0]. That is the poster only when
				// this dialog had no entries before this call, since SetupIcon above appends to
				// the list. The 352 width matches the poster width, and -32 pulls the title down
				// from the poster's top edge.
				title.DockInside(mEntries[0], InnerDock.Top, 352, 100, 0f, -32.0f);
				// Raised to the top so the title draws above the poster and other siblings.
				title.MoveToTop(); 

				float alpha = 0.75f;
				lines.Add(new FUITextLine(FLoc.GetString("FlowProgress.CramForExamsAnnounce.Teach001.Details"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach001", lineLd, true, lines, 16f, 0f, alpha);
				lines.Clear ();

				lines.Add(new FUITextLine(FLoc.GetString("FlowProgress.CramForExamsAnnounce.Teach002.Details"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach002", lineLd, true, lines, 16f, 0f, alpha);
				lines.Clear ();

				lines.Add(new FUITextLine(FLoc.GetString("FlowProgress.CramForExamsAnnounce.Teach003.Details"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach003", lineLd, true, lines, 16f, 0f, alpha);
		}

		/// <summary>
		/// Has no icon entry; the announcement art is the 1680-wide background image, and only the
		/// stacked text boxes sit on top of it.
		/// </summary>
		internal void SetupForKetsaliAnnounce()
		{
				List<FUITextLine> lines = new List<FUITextLine>();
				FUILayoutData lineLd = new FUILayoutData(new Vector2(600f, 96f), InnerDock.Center, new Vector2(0f, 0f), 0f);
				SetupBackground(new Vector2(1680f, 850f), "KetsaliAnnounce.png", "FrameAvatar.png", 12);
				SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), InnerDock.Right, new Vector2(-24.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f);

				float alpha = 0.75f;
				lines.Add(new FUITextLine(FLoc.GetString("FlowProgress.KetsaliAnnounce.Teach001.Details"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach001", lineLd, true, lines, 16f, 0f, alpha);
				lines.Clear ();

				lines.Add(new FUITextLine(FLoc.GetString("FlowProgress.KetsaliAnnounce.Teach002.Details"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach002", lineLd, true, lines, 16f, 0f, alpha);
				lines.Clear ();

				lines.Add(new FUITextLine(FLoc.GetString("FlowProgress.KetsaliAnnounce.Teach003.Details"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach003", lineLd, true, lines, 16f, 0f, alpha);
		}

		/// <summary>
		/// A wider layout: boxWidth sets both the stack and each line box to 900, so the boxes fill
		/// the stack's width.
		/// </summary>
		internal void SetupForMetaGame()
		{
				float boxWidth = 900.0f;
				List<FUITextLine> lines = new List<FUITextLine>(); 
				FUILayoutData lineLd = new FUILayoutData(new Vector2(boxWidth, 96.0f), InnerDock.Center, new Vector2(0f, 0f), 0.0f); 
				SetupBackground(new Vector2(1360.0f, 1024f), "GreenFancy.png", "FrameAvatar.png", 12);
				SetupStack(new FUILayoutData(new Vector2(boxWidth, 900.0f), InnerDock.Right, new Vector2(-24.0f, 0.0f), 0.0f), FNodeStack.Modes.Vertical, 32.0f);
				SetupIcon("MetaGame", new FUILayoutData(new Vector2(512.0f, 512f), InnerDock.BottomLeft, new Vector2(-96, -16), 0), "StarterPack001.png"); 
				
				lines.Add(new FUITextLine(FLoc.GetString("NewMetaEconomy.Details2.02"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach001", lineLd, true, lines, 16f, 0f, 0.5f);
				lines.Clear();

				lines.Add(new FUITextLine(FLoc.GetString("NewMetaEconomy.Details1.04"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach002", lineLd, true, lines, 16f, 0f, 0.5f);
				lines.Clear();

				lines.Add(new FUITextLine(FLoc.GetString("NewMetaEconomy.Details2.04"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach003", lineLd, true, lines, 16f, 0f, 0.5f);
				lines.Clear();

				lines.Add(new FUITextLine(FLoc.GetString("NewMetaEconomy.Details2.05"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach003", lineLd, true, lines, 16f, 0f, 0.5f);
				lines.Clear();

				lines.Add(new FUITextLine(FLoc.GetString("NewMetaEconomy.Details2.06"), "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach004", lineLd, true, lines, 16f, 0f, 0.5f);
				lines.Clear();

				string premiumString = FLoc.GetString("Store.PremiumPacks");
				// The localized template is filled with the number 3 and the localized
				// premium-pack name.
				string body = FLoc.Format("NewMetaEconomy.Details1.08", 3, premiumString);

				lines.Add(new FUITextLine(body, "DefaultStyleLight",36f, FColorNames.Get("UIBody"), FNode.Sides.CenterX, true, true));
				SetupTextBox("Teach005", lineLd, true, lines, 16f, 0f, 0.5f);
		}

		/// <summary>
		/// Docks a 300x96 button bottom-right, by default 174 in from the right and 24 up.
		/// buttonAction is passed in both of the first two action slots and closeAction in the
		/// third.
		/// </summary>
		internal void SetupOKButton(string buttonString, Action buttonAction, Action closeAction, float offsetX = -174f, float offsetY = 24f)
		{
				SetupButton(buttonString, FColorNames.Get("UIBody"), "SpindleButtonBlue.png", new Vector2(300f, 96f), InnerDock.BottomRight, new Vector2(offsetX, offsetY), buttonAction, buttonAction, closeAction);
		}
		
		internal void Setup2Buttons(string buttonString, Action buttonAction, Action closeAction, string buttonString2, Action buttonAction2, Action closeAction2 = null)
		{
				// Both buttons are 300 wide and docked bottom-right. The first sits at -348 and
				// the second at -24; 348 - 24 = 324, which is one button width plus a 24 gap.
				SetupButton(buttonString, FColorNames.Get("UIBody"), "SpindleButtonBlue.png", new Vector2(300f, 96f), InnerDock.BottomRight, new Vector2(-348f, 24f), buttonAction, buttonAction, closeAction);
				// The second button uses white text instead of the UIBody color and passes
				// closeAction2 in both of its last two action slots.
				SetupButton2(buttonString2, Color.white, "SpindleButtonBlue.png", new Vector2(300f, 96f), InnerDock.BottomRight, new Vector2(-24f, 24f), buttonAction2, closeAction2, closeAction2);
		}

		internal void SetUpBuyButton(TangoMeta.FMetaProtoPack protoPack, Action buyAction, Action closeAction)
		{
				string buttonString = string.Empty;
				// The button text comes from the store entry with the same pack name, not from the
				// meta pack passed in.
				TangoMeta.FMetaProtoPack iapKitPack = FIAPManager.GetPackByPackName(protoPack.Name);

				if(iapKitPack != null)
				{
						if(iapKitPack.ExternalCostLoaded)
						{
								buttonString = iapKitPack.ExternalCostString;
						}
						else
						{
								// While the store price has not loaded, the button shows the
								// localized loading text but already carries buyAction.
								buttonString = FLoc.GetString("Loading");
						}
						SetupButton(buttonString, FColorNames.Get("UIBody"), "SpindleButtonBlue.png", new Vector2(300f, 96f), InnerDock.BottomRight, new Vector2(-174f, 24f), buyAction, closeAction, closeAction);

						// If the button font lacks glyphs for the store price string, it falls
						// back to the ISO code and the numeric cost with two decimals, such as
						// "USD 4.99".
						if(!string.IsNullOrEmpty(buttonString) && Button.Label.Font.HasMissingChars(buttonString))
						{
								Button.SetText(FLoc.FormatRaw("{0} {1:F2}", iapKitPack.ISOCurrencyCode, iapKitPack.Cost));
						}
				}
				else
				{
						// With no store entry, the button reads "not available" and every action
						// slot only closes the dialog.
						SetupButton(FLoc.GetString("NotAvailable"), FColorNames.Get("UIBody"), "SpindleButtonBlue.png", new Vector2(300f, 96f), InnerDock.BottomRight, new Vector2(-174f, 24f), closeAction, closeAction, closeAction); 
				}
		}
}
