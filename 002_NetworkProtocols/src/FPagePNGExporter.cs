/*
 * Renders each eligible proto card as a visual card and saves it as a PNG in a VisCardScreenshots
 * folder under the persistent data path. StartExport arms the page. HandleUpdate then calls
 * DoExport on at most every second frame. DoExport moves to the next card, builds it, docks it at
 * the bottom-left and starts the TakeScreenshot coroutine. mScreenshotBusy holds back the next
 * card until the current file is written. When the cards run out or Escape is pressed, the page
 * disposes itself, and on removal the HUD pages hidden by the constructor are shown again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FPagePNGExporter : FUIPage
{
	protected FUICollider mCollider;
	protected PNGExportTarget mTarget;
	protected bool mExporting;

	protected Vector2 mExportSize = Vector2.zero;
	protected Vector2 mVisCardSize = new Vector2(300f, 420f);
	protected FVisCard mVisCard;

	protected int mCurrExportIndex = -1;

	protected int mLastFrameCount = -1;
    protected string mFilename = string.Empty;
    private bool mScreenshotBusy;

    public enum PNGExportTarget
	{
		None,
		AllVisCards
	}
	
	public FPagePNGExporter(string name) : base(name)
	{
		mCollider = new FUICollider("PNGExporter.Collider", false);
		mCollider.SetParent(this);
		
		// The HUD pages are made invisible while exporting, and HandleRemovedFromStage sets each
		// alpha back to 1.
		FApp.HUD.PageBlade.GetCurrentModePage().Alpha = 0f;
		FApp.HUD.PageBackground.Alpha = 0f;
		FApp.HUD.PageBlade.Alpha = 0f;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mCollider.ExpandToFill(this);

		MarkDirtyRecursive();
	}

	/// <summary>
	/// Starts the export.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="exportSize">Export size.</param>
	public void StartExport(PNGExportTarget target, Vector2 exportSize)
	{
		mTarget = target;
        mExportSize = exportSize;
		
		mExporting = true;
	}

    public IEnumerator TakeScreenshot()
    {
        // Pixels are read only after the frame has rendered, so the newly docked card is in the
        // frame buffer.
        yield return new WaitForEndOfFrame();

        try
        {
            // Any existing file of the same name is removed before the new PNG is written.
            System.IO.File.Delete(mFilename);

            Texture2D screenTexture = new Texture2D((int)mExportSize.x, (int)mExportSize.y, TextureFormat.ARGB32, false);

            if(mTarget == PNGExportTarget.AllVisCards)
            {
                // An area of the export size is read from the screen's bottom-left corner.
                screenTexture.ReadPixels(new Rect(0f, 0f, mExportSize.x, mExportSize.y), 0, 0, false);
            }
            
            screenTexture.Apply();

            byte[] bytes = screenTexture.EncodeToPNG();
            System.IO.File.WriteAllBytes(mFilename, bytes);
        }
        finally
        {
            // This flag is cleared even if encoding or writing throws; otherwise HandleUpdate
            // would never start another card.
            mScreenshotBusy = false;
        }
    }

	protected override void HandleUpdate()
	{
		// This runs at most every second frame: with mLastFrameCount at 10, frame 11 returns and
		// frame 12 proceeds.
		if(Time.frameCount <= mLastFrameCount + 1)
		{
			return;
		}

		if(mExporting)
		{
            if(!mScreenshotBusy)
            {
                DoExport();
            }
		}
		else
		{
			// StartExport must be called before the first update that passes the gate, because
			// with mExporting false the page disposes itself.
			Dispose();
		}

		mLastFrameCount = Time.frameCount;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FApp.HUD.PageBlade.GetCurrentModePage().Alpha = 1f;
		FApp.HUD.PageBackground.Alpha = 1f;
		FApp.HUD.PageBlade.Alpha = 1f;
	}

	protected void DoExport()
	{
		if(mTarget == PNGExportTarget.AllVisCards)
		{
			// The index advances on every call, including calls for skipped cards, so each skipped
			// card costs one passing update.
			mCurrExportIndex++;

			// create save folder if it doesn't exist
			string saveFolder = FUtil.PersistentDataPath + "/VisCardScreenshots/";
			System.IO.Directory.CreateDirectory(saveFolder);

			// The card is scaled so its 420-unit height fills the export height; for example, an
			// export size of 600x840 gives a scale of 2.
			float scale = mExportSize.y / mVisCardSize.y;

			if(mCurrExportIndex < TangoSim.FSimProtoCardManager.ProtoCardsByID.Count)
			{
				TangoSim.FSimProtoCard card = TangoSim.FSimProtoCardManager.ProtoCardsByID[mCurrExportIndex];
				if(card.IsBaseCard || !card.UseableInPlayerDecks)
				{
					// For a skipped card no screenshot is taken, and the previous card stays on
					// screen.
					return;
				}
				
				// destroy and remove vis card
				if(mVisCard != null)
				{
					mVisCard.Unparent();
					FNode.Cleanup(mVisCard);
					mVisCard = null;
				}

				mVisCard = new FVisCard("PNGExporter.VisCard." + card.Name, null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, false);
				mVisCard.SetParent(this);
				mVisCard.SetSimProtoCard(null, card);
				mVisCard.Layout();
				mVisCard.EnableCollider(false);
				mVisCard.Scale = scale;	

				mVisCard.DockInside(this, InnerDock.BottomLeft, mVisCardSize);

                mFilename = saveFolder + FLocUtil.VisibleName(card) + ".png";
                // The flag is set before the coroutine starts, so the next HandleUpdate waits
                // until this file is written.
                mScreenshotBusy = true;
                StartCoroutine(TakeScreenshot());

                MarkDirtyRecursive();
			}
			else
			{
				// The index has passed the last card, so the next passing update disposes the
				// page.
				mExporting = false;
			}
		}
	}

	//--Handle Input--------------------------

	public override bool HandleInput()
	{		
		// Cancel / Escape button
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			// This ends the export, so the page disposes itself on the next update that passes the
			// frame gate.
			mExporting = false;
			return true;
		}

		return false;
	}
}
