/* FPageBlocker.cs
 *
 * Simple page that blocks input to any layers below it.
 */

using UnityEngine;

// Click-blocking page
public class FPageBlocker : FUIPage {

	protected FUICollider mCollider;

	public FPageBlocker(string name) : base(name) {
		Modal = true;
		TransitionStyle = TransitionStyles.None;
		Blocking = true;

		// The collider name is the literal "Name.Collider", not built from the page name.
		mCollider = new FUICollider("Name.Collider", false);
		mCollider.SetParent(this);
	}


	public override void LayoutPage()
	{
		base.LayoutPage();
		
		// A full-screen collider catches every touch so nothing reaches the pages below while this
		// page is shown.
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		
		MarkDirtyRecursive();
	}
}
