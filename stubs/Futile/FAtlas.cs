// Stand-in for the Futile 2D renderer's atlases, fonts, shaders and sprite animations: elements are made on demand by name, with no images behind them.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FAtlas
{
	public FAtlas(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
	public int UseCount { get; set; }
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
	public static int DF_GlobalCounter = 0;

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
	readonly Dictionary<string, FAtlasElement> mElements = new Dictionary<string, FAtlasElement>();
	readonly Dictionary<string, FFont> mFonts = new Dictionary<string, FFont>();
	readonly FAtlas mAtlas = new FAtlas("Elements");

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
