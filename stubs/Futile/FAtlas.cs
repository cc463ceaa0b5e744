// Stand-in for the Futile 2D renderer's atlases, fonts, shaders and sprite animations: elements are made on demand by name, with no images behind them.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FAtlas
{
	// when an atlas may be let go: never, once nothing uses it, or only when memory runs low
	public enum eUnloadStrategy
	{
		NeverUnload,
		OneShot,
		HighMemoryOnly
	}

	public FAtlas(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
	public int UseCount { get; set; }
	public eUnloadStrategy UnloadStrategy { get; set; }
	public Texture2D Texture { get; set; }

	// seconds an unused atlas is kept before it may be unloaded
	public float mKeepAliveTime;

	// no image ships with the stand-in: the texture is only there when one was given
	public Texture2D GetOrLoadTexture(ref bool dontSetTexture)
	{
		dontSetTexture = Texture == null;
		return Texture;
	}
}

public class FAtlasElement
{
	// no images ship with the stand-in, so every element has this nominal size
	public static readonly Vector2 cNominalSize = new Vector2(32f, 32f);

	readonly Dictionary<string, int> mUsers = new Dictionary<string, int>();

	public FAtlasElement(string name, FAtlas atlas)
	{
		Name = name;
		Atlas = atlas;
		SourceSize = cNominalSize;
	}

	public string Name { get; private set; }
	public FAtlas Atlas { get; private set; }
	public Vector2 SourceSize { get; set; }
	public int Age { get; private set; }

	public void IncrementUseCount(string user)
	{
		Atlas.UseCount++;
	}

	public void DecrementUseCount(string user)
	{
		Atlas.UseCount = Math.Max(0, Atlas.UseCount - 1);
	}

	public void Redraw()
	{
		Age++;
	}
}

public class FFont
{
	public const string DefaultStyle = "DefaultStyle";
	public const string DefaultStyleLight = "DefaultStyleLight";
	public const string Plain = "Plain";

	public static int DF_GlobalCounter = 0;
	public static bool SpriteFontsDisabled;

	// dynamic (system) fonts: there are none to load or track
	public static void LoadAllDynamicFonts()
	{
	}

	public static void ClearDFLabelTracking()
	{
	}

	// a line is as high as the label's point size (see FLabel)
	public float LineHeight { get { return 1f; } }

	// with no glyph tables every character counts as present
	public bool HasMissingChars(string text)
	{
		return false;
	}

	public FFont(string name, FAtlasElement element)
	{
		this.name = name;
		this.element = element;
	}

	public string name;
	public FAtlasElement element;
}

public class FShader
{
	public static readonly FShader DefaultShader = new FShader("Basic");

	public FShader(string name)
	{
		this.name = name;
	}

	public string name;
}

public class FAtlasManager
{
	public static bool AtlasUnloadingEnabled;
	public static bool CompressedAtlasesEnabled;

	readonly Dictionary<string, FAtlasElement> mElements = new Dictionary<string, FAtlasElement>();
	readonly Dictionary<string, FFont> mFonts = new Dictionary<string, FFont>();
	readonly Dictionary<string, FAtlas> mAtlases = new Dictionary<string, FAtlas>();
	readonly FAtlas mAtlas = new FAtlas("Elements");

	// atlases hold no images here: loading one records its name and strategy
	public FAtlas LoadAtlas(string atlasPath, FAtlas.eUnloadStrategy unloadStrategy)
	{
		FAtlas atlas;
		if (!mAtlases.TryGetValue(atlasPath, out atlas))
		{
			atlas = new FAtlas(atlasPath);
			mAtlases[atlasPath] = atlas;
		}
		atlas.UnloadStrategy = unloadStrategy;
		return atlas;
	}

	public FAtlas LoadAtlasMulti(string atlasPath, int count, FAtlas.eUnloadStrategy unloadStrategy)
	{
		return LoadAtlas(atlasPath, unloadStrategy);
	}

	public FAtlas LoadDynamicAtlas(string atlasPath, int width, int height, FAtlas.eUnloadStrategy unloadStrategy)
	{
		return LoadAtlas(atlasPath, unloadStrategy);
	}

	// an image is an atlas of one element of the same name
	public FAtlas LoadImage(string imagePath)
	{
		FAtlas atlas = LoadAtlas(imagePath, FAtlas.eUnloadStrategy.NeverUnload);
		mElements[imagePath] = new FAtlasElement(imagePath, atlas);
		return atlas;
	}

	public FAtlas LoadAtlasFromTexture(string name, Texture2D texture)
	{
		FAtlas atlas = LoadAtlas(name, FAtlas.eUnloadStrategy.NeverUnload);
		atlas.Texture = texture;
		FAtlasElement element = new FAtlasElement(name, atlas);
		element.SourceSize = new Vector2(texture.width, texture.height);
		mElements[name] = element;
		return atlas;
	}

	public bool DoesContainAtlas(string name)
	{
		return mAtlases.ContainsKey(name);
	}

	// the fonts are made on demand by name (see GetFontWithName)
	public void LoadFonts()
	{
	}

	public FFont GetFontWithStyleAndSize(string style, float size)
	{
		return GetFontWithName(style);
	}

	// counts of atlases used by 3D items start again from none
	public void ResetUseCount3d()
	{
		foreach (FAtlas atlas in mAtlases.Values)
		{
			atlas.UseCount = 0;
		}
	}

	public FAtlasElement GetElementWithName(string elementName)
	{
		return GetElementWithName(elementName, true);
	}

	public FAtlasElement GetElementWithName(string elementName, bool required)
	{
		if (string.IsNullOrEmpty(elementName))
		{
			return null;
		}
		FAtlasElement element;
		if (!mElements.TryGetValue(elementName, out element))
		{
			element = new FAtlasElement(elementName, mAtlas);
			mElements[elementName] = element;
		}
		return element;
	}

	public FFont GetFontWithName(string fontName)
	{
		if (string.IsNullOrEmpty(fontName))
		{
			return null;
		}
		FFont font;
		if (!mFonts.TryGetValue(fontName, out font))
		{
			font = new FFont(fontName, GetElementWithName(fontName));
			mFonts[fontName] = font;
		}
		return font;
	}

	public void Flush()
	{
	}

	// nothing is loaded, so nothing is unloaded
	public List<FAtlas> UnloadUnusedAtlases()
	{
		return null;
	}

	public void OnDestroy()
	{
		mElements.Clear();
		mFonts.Clear();
	}
}

public class FSpriteAnimFrame
{
	public FAtlasElement Element;
	public float Duration;
}

public class FSpriteAnim
{
	readonly List<FSpriteAnimFrame> mFrames = new List<FSpriteAnimFrame>();

	public FSpriteAnim(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
	public bool Loops = true;

	public void AddFrame(FAtlasElement element, float duration)
	{
		mFrames.Add(new FSpriteAnimFrame { Element = element, Duration = duration });
	}

	public float Length
	{
		get
		{
			float total = 0f;
			foreach (FSpriteAnimFrame frame in mFrames)
			{
				total += frame.Duration;
			}
			return total;
		}
	}

	public FSpriteAnimFrame GetFrameForTime(float time)
	{
		float length = Length;
		if (length <= 0f)
		{
			return mFrames[0];
		}
		time = Loops ? Mathf.Repeat(time, length) : Mathf.Min(time, length);
		foreach (FSpriteAnimFrame frame in mFrames)
		{
			if (time < frame.Duration)
			{
				return frame;
			}
			time -= frame.Duration;
		}
		return mFrames[mFrames.Count - 1];
	}
}

// Sprite animations named <name>_0, <name>_1 ... ; with no animation data every name gives one frame.
public class FSpriteAnimManager
{
	readonly Dictionary<string, FSpriteAnim> mAnims = new Dictionary<string, FSpriteAnim>();

	// the animation file lists frames of atlas images: none ship, so animations are made by name
	public void LoadAnimFile(string path)
	{
	}

	public FSpriteAnim GetAnim(string animName)
	{
		FSpriteAnim anim;
		if (!mAnims.TryGetValue(animName, out anim))
		{
			anim = new FSpriteAnim(animName);
			anim.AddFrame(Futile.AtlasManager.GetElementWithName(animName), 1f);
			mAnims[animName] = anim;
		}
		return anim;
	}
}

// A list that may be changed while it is walked: changes made during a walk apply when it ends.
public class FFastList<T>
{
	readonly List<T> mItems = new List<T>();
	readonly List<KeyValuePair<bool, T>> mPending = new List<KeyValuePair<bool, T>>();
	int mWalkers;
	int mIndex = -1;

	public int Count { get { return mItems.Count; } }

	public void AddUnique(T item)
	{
		if (mWalkers > 0)
		{
			mPending.Add(new KeyValuePair<bool, T>(true, item));
		}
		else if (!mItems.Contains(item))
		{
			mItems.Add(item);
		}
	}

	public void Remove(T item)
	{
		if (mWalkers > 0)
		{
			mPending.Add(new KeyValuePair<bool, T>(false, item));
		}
		else
		{
			mItems.Remove(item);
		}
	}

	public void StartEnumeration()
	{
		mWalkers++;
		mIndex = -1;
	}

	public bool MoveNext()
	{
		mIndex++;
		return mIndex < mItems.Count;
	}

	public T GetCurrent()
	{
		return mItems[mIndex];
	}

	public void EndEnumeration()
	{
		mWalkers--;
		if (mWalkers == 0)
		{
			foreach (KeyValuePair<bool, T> change in mPending)
			{
				if (change.Key)
				{
					if (!mItems.Contains(change.Value))
					{
						mItems.Add(change.Value);
					}
				}
				else
				{
					mItems.Remove(change.Value);
				}
			}
			mPending.Clear();
		}
	}
}
