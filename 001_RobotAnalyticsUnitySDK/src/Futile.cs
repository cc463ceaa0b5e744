using UnityEngine;

using System.Collections.Generic;


public class FResolutionLevel
{
	public float MaxLength; //what is the max display length of this resolution. so nexus is 800 - your level says only use this when the length is x or more
	public float DisplayScale; //how much of the screen to cover
	public float ResourceScale; //how much to scale up the sprites
	public string ResourceSuffix; //what do we affix to the xml and png files to load this version of the sprites?
}

//this class contains the settings for setting up Futile - changing these should let you configure how it behaves
//these are shared between iOS and Android
public class FutileParams
{
	//here are all of the parameters which are exposed to the outside
	
	//the design for orientation support
	public ScreenOrientation SingleOrientation;
	
	public bool SupportsLandscapeLeft;
	public bool SupportsLandscapeRight;
	public bool SupportsPortrait;
	public bool SupportsPortraitUpsideDown;
	/// <summary>
	/// The constructor always overwrites this initializer.
	/// </summary>
	public readonly ScreenOrientation DefaultSupportedOrientation = ScreenOrientation.LandscapeRight;
	
	//this whole thing is a little hacky, don't change these numbers, 
	//we're just out to solve the individual needs of each resolution
	public List<FResolutionLevel> ResLevels = new List<FResolutionLevel>(); //an ordered list of the different resolutions we can use
		
	public int StartingQuadsPerLayer = 10; //each layer has its own array of quads
	public int QuadsPerLayerExpansion = 10; //if it needs more, it expands by this much
	public int MaxEmptyQuadsPerLayer = 60; //if it has unused leftover quads, more than this number, after popuating, it will shrink its number of unused quads to this
	
	public Vector2 Origin = new Vector2(0.5f,0.5f); //what part of the screen is the spot at (0,0) in Futile's coordinate system?	
	
	public int TargetFrameRate = 60;
	
	public Color BackgroundColor = Color.black; //what color to clear the screen to, mostly useful if you're letter boxing this thing in a narrower aspect ratio that's not black
	
	public bool ShouldLerpToNearestResolutionLevel = true; //set this value to true to stop scaling issues that might arise when the switching between different resource levels

	//set up the constructor to take in parameters
	public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown, ScreenOrientation defaultSupportedOrientation)
	{
		this.SupportsLandscapeLeft = supportsLandscapeLeft;
		this.SupportsLandscapeRight = supportsLandscapeRight;
		this.SupportsPortrait = supportsPortrait;
		this.SupportsPortraitUpsideDown = supportsPortraitUpsideDown;
		this.DefaultSupportedOrientation = defaultSupportedOrientation;
	}
	
	//in ascending order, how do we upres things?
	public FResolutionLevel AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		return AddResolutionLevel(ResLevels, maxLength, displayScale, resourceScale, resourceSuffix);
	}
	
	/// <summary>
	/// Keeps the list ascending by MaxLength. A new level goes before the first strictly larger
	/// one, so equal values land after existing ones.
	/// </summary>
	public FResolutionLevel AddResolutionLevel(List<FResolutionLevel> levels, float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel level = new FResolutionLevel();
		level.MaxLength = maxLength;
		level.DisplayScale = displayScale;
		level.ResourceScale = resourceScale;
		level.ResourceSuffix = resourceSuffix;
	
		bool hasInsertedLevel = false;
		for(int i = 0; i < levels.Count; i++)
		{
			if(level.MaxLength < levels[i].MaxLength) 
			{
				levels.Insert(i, level);
				hasInsertedLevel = true;
				break;
			}
		}
		
		if(!hasInsertedLevel) 
			levels.Add(level);
		
		return level;
	}
	
	// find the first level to support the result
	public FResolutionLevel GetResolutionLevel(float length)
	{
		return GetResolutionLevel(ResLevels, length);
	}
	
	/// <summary>
	/// Returns the first level with MaxLength &gt;= length. With levels 480, 1024 and 2048, length
	/// 800 gives 1024 and length 3000 falls through to 2048.
	/// </summary>
	public FResolutionLevel GetResolutionLevel(List<FResolutionLevel> levels, float length)
	{
		FResolutionLevel currentLevel;
		
		// find the first level to support the result
		foreach(FResolutionLevel level in levels)
		{
			if(length <= level.MaxLength)
			{
				return level;
			}
		}
		
		// if no results found then return the last resolution level in the list (it must support higher values)
		currentLevel = levels.GetLastObject();
		return currentLevel;
	}
}
