/*
 * Shows a modal overlay, without sepia, whose full-screen dialog node fades in and out, with a
 * small connection icon docked in its top-left corner. SetAlertLevel switches the icon between a
 * warning image and a failure image. The layout is redone each time the page is added to the
 * stage, before the dialog transitions in.
 */
using UnityEngine;

public class FPageConnectionAlert : FUIPage
{
	public FPageConnectionAlert(string name) : base(name)
	{
		this.Modal = true;
		this.SepiaUnder = false;
		this.mDialog = new FNode("AlertDialog");
		this.mDialog.SetParent(this);
		this.mAlertSprite = new FSprite("AlertSprite", "connectionAlert.png");
		this.mAlertSprite.SetParent(this.mDialog);
		this.TransitionStyle = FUIPage.TransitionStyles.Fade;
	}

	public void SetAlertLevel(MetaConcernLevel concernLevel)
	{
		// Levels other than Concerned and Block leave the current image unchanged.
		if (concernLevel == MetaConcernLevel.Concerned)
		{
			this.mAlertSprite.SetSprite("connectionAlert.png");
		}
		else if (concernLevel == MetaConcernLevel.Block)
		{
			this.mAlertSprite.SetSprite("connectionFail.png");
		}
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		this.mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		// The icon is 77x63 and inset 10 units from the dialog's top-left corner.
		this.mAlertSprite.DockInside(this.mDialog, InnerDock.TopLeft, FPageConnectionAlert.cAlertSize, 10f, 10f);
		this.MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		this.LayoutPage();
		base.TransitionIn(this.mDialog);
	}

	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		this.CloseDialog();
	}

	protected void CloseDialog()
	{
		base.TransitionOut(this.mDialog);
	}

	protected FNode mDialog;

	protected FSprite mAlertSprite;

	protected static readonly Vector2 cAlertSize = new Vector2(77f, 63f);
}
