using UnityEngine;


//a base class for object that have worldspace geometry but cannot exist without a reference to some image
public class FFacetNode : FNode
{
	protected FAtlasElement mElement;
	
	protected FShader mShader;
	
	//how many quads is this node taking up? re used by FRenderLayer
	protected int mNumberOfVerticesNeeded;
	
	public FFacetNode()
	{
	}
	
	public FFacetNode(string name) : base(name)
	{		
	}
	
	public FAtlasElement Element { 
		get { return mElement; }
	}
	
	public string ElementName { 
		get { if(Element == null) { return null; } else { return Element.Name; }}
	}
	
	public void SetElement(FAtlasElement newElement)
	{
		// The same element makes no use-count change, which avoids a double increment.
		if(mElement == newElement) return;
		
		// If the old element exists and we are on stage then decrement it
		if(mOnStage && mElement != null) 
		{
			mElement.DecrementUseCount(this.Name);
		}

		mElement = newElement; //to reload, set this to null
		
		//the new element needs to be changed!
		//we do this here, instead of inside HandleElementChanged() because DisplayObject doesn't use elements, but its a FacetNode
		//incrememnting ensures that the atlas stays loaded while this is actively on stage
		if(mOnStage && mElement != null)
		{
			mElement.IncrementUseCount(Name);
		}
	}
	
	//call this to initialize your graphics, instead of setting our members directly
	protected virtual void Init( FAtlasElement element, int numberOfVerticesNeeded)
	{
		
		SetElement(element); //subclasses can override SetElement() to do something different
		
		if(mShader == null)
		{
			mShader = FShader.DefaultShader;
		}
		
		mNumberOfVerticesNeeded = numberOfVerticesNeeded;
		
		HandleElementChanged();	
	}
	
	public override void PopulateRenderLayer()
	{
		
	}
	
	public override void HandleAddedToStage ()
	{
		// Runs before base, so mOnStage still has the pre-entry value. The check prevents a second
		// increment.
		if(mElement != null && !mOnStage)
		{
			mElement.IncrementUseCount(Name);
		
			if(F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem!=null){
				F3DTrackerAtlasHelper.IncrementAtlas (mElement.Atlas);
			}
		}
		
		base.HandleAddedToStage ();
	}
	
	public override void HandleRemovedFromStage ()
	{
		// Runs before base so the on-stage state still matches the increment being undone.
		if( mElement != null && mOnStage ) 
		{
			mElement.DecrementUseCount(Name); //allow the atlas to be unloaded if this is the last facetnode referencing the element it uses
		}
		base.HandleRemovedFromStage ();
	}
	
	//basically a cheesy way to do Signals
	public virtual void HandleElementChanged()
	{
		
	}
	
	protected override void PrimeAtlas() {
		if (mElement != null)
		{
			mElement.Redraw();
		}
		
		base.PrimeAtlas();
	}
	
	protected int LastAge;
		
	
	//check to see if this node is out of date (i.e, the atlasElement changed since the last render)
	protected bool DynamicElementUVsExpired()
	{
		// Reports true once per Age change, because LastAge is updated here. A null element always
		// gives false.
		if (mElement != null) {
			if(mElement.Age != LastAge)
			{
				LastAge = mElement.Age;
				return true;
			}	
		} 
		
		return false;
	}
}
