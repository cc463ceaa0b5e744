/*
 * Animates a clickable spider after FVisWorld's game-start event: an intro animation after
 * IntroDelay, an intro sound after IntroSoundDelay, then idling with occasional bored animations
 * and reactions to clicks on its collider. Update runs one branch of an ordered chain each frame:
 * intro countdown, intro end, poke end, bored end, bored countdown. The intro sound timer runs
 * alongside that chain. Clicks spaced less than PokeTime apart build a count that, once past five
 * or with shift held, triggers the big poke.
 */
using UnityEngine;

public class FSpider : MonoBehaviour
{
	public float	IntroDelay		= 0;
	public float	IntroSoundDelay = 2;
	
	protected bool	mIntroDone			= false;
	protected bool	mIntroSoundPlayed	= false;
	protected bool	mPlayingBored		= false;
	protected bool	mPlayingPoked		= false;
	protected float	mIntroTimer			= 0;
	protected float mIntroSoundTimer 	= 0;

	public float	BoredDelay		= -1;
	public float	BoredThreshhold = 2;

	
	/// <summary>
	/// Stays at -1, which keeps the bored countdown off, unless BoredDelay is positive.
	/// </summary>
	protected float mBoredTimer 	= -1;

	protected bool mGameStarted		= false;

	protected static string PokeAnim = "Poke02";
	protected static string PokeAnimBig = "Poke01";
	protected static float	PokeTime = 3;

	/// <summary>
	/// Time.time minus float.MaxValue is negative, so the first poke counts as rapid and raises
	/// mPokeCount to 1.
	/// </summary>
	protected float mPokeTime = float.MaxValue;
	
	protected bool mBigPoke = false;
	protected int mPokeCount = 0;

	void Awake()
	{
	}
	
	void Start()
	{
		// Until the event fires, mGameStarted is false and Update does nothing.
		FVisWorld.GameStartEvent += GameStart;
	}

	public void GameStart()
	{
		// spider will twitch occasionally while idling, want soemthing exciting to happen right away
		
		mIntroTimer = IntroDelay;
		mIntroSoundTimer = IntroSoundDelay;
		
		if(gameObject != null)
			gameObject.PlayAnim("Intro01", 0);// force initial condition

		mIntroDone = false;

		if(BoredDelay > 0)
		{
			float animLen = gameObject.GetAnimLength("Intro01");
			
			// Example: BoredDelay 10, IntroDelay 0 and a 3 s intro give a first bored timer of 13
			// s.
			mBoredTimer = BoredDelay + IntroDelay + animLen;
		}

		mGameStarted = true;
	}
	
	public void Initialize()
	{
		
	}

	void Update()
	{
		if(!mGameStarted) return;

		if(gameObject == null) return;

		float updateTime = Time.deltaTime;

		if(mIntroDone && !mPlayingPoked && Input.GetMouseButtonDown(0) && FApp.VisWorld != null && FApp.VisWorld.Camera != null)
		{
			RaycastHit hit;
			Ray ray = FApp.VisWorld.Camera.ScreenPointToRay(Input.mousePosition);        
			if(Physics.Raycast(ray, out hit))
			{
				if(hit.collider != null)
				{
					GameObject colliderRootGO = hit.collider.gameObject.GetParentGameObject();

					if(colliderRootGO == this.gameObject) // we clicked on the spider
					{
						mPlayingPoked = true;
						
						float sinceLast = Time.time - mPokeTime;
						
						mPokeTime = Time.time;

						if(sinceLast < PokeTime)
							mPokeCount++;
						else
							mPokeCount = 0;
						
						
						// After a slow click resets the count to 0, six more clicks each under 3 s
						// apart take it to 6, so the seventh click overall plays the big poke.
						if(mPokeCount > 5 || FApp.HUD.IsShiftDown)
						{
							mPokeCount = 0;
							mBigPoke = true;
							
							FApp.SoundManager.PlaySoundSet("Spider.Poked.Big");
							gameObject.PlayAnim(PokeAnimBig);
							SpawnGoo("SpiderPokeBig");
						}
						else
						{
							mBigPoke = false;
							FApp.SoundManager.PlaySoundSet("Spider.Poked");
							gameObject.PlayAnim(PokeAnim);
							SpawnGoo("SpiderPoke");
						}
					}
				}
			}
		}

		// With IntroDelay 0 the timer starts at 0, which still passes this test, so the intro
		// plays on the first frame.
		if(mIntroTimer >= 0) // post intro initial setup?
		{
			mIntroTimer -= updateTime;
			
			if(mIntroTimer < 0)
			{
				gameObject.PlayAnim("Intro01");
			}
		}
		else if(!mIntroDone && gameObject.HasAnimEnded("Intro01"))
		{
			mIntroDone = true;
			gameObject.PlayAnim("Idle01");
		}
		else if(mPlayingPoked)
		{
			string pokeAnim = PokeAnim;

			if(mBigPoke)
				pokeAnim = PokeAnimBig;

			if(gameObject.HasAnimEnded(pokeAnim))
			{
				mPlayingPoked = false;
				gameObject.PlayAnim("Idle01");
				
				ResetBored();
			}
		}
		else if(mPlayingBored && gameObject.HasAnimEnded("Idle02"))
		{
			gameObject.PlayAnim("Idle01");
			
			ResetBored();
		}
		else if(mBoredTimer >= 0) // ok, we can start counting down for bored
		{
			mBoredTimer -= updateTime;
			
			if(mBoredTimer < 0)
			{
				FApp.SoundManager.PlaySoundSet("Spider.Bored");
				gameObject.PlayAnim("Idle02");
				mPlayingBored = true;
			}
		}
		
		// Checked outside the chain, so the intro sound fires even while other branches are
		// active.
		if(!mIntroSoundPlayed && mIntroSoundTimer >= 0)
		{
			mIntroSoundTimer -= updateTime;
			
			if(mIntroSoundTimer < 0)
			{
				mIntroSoundPlayed = true;
				
				FApp.SoundManager.PlaySoundSet("Spider.Intro");
			}
		}
	}

	protected void SpawnGoo(string effectName)
	{
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(effectName);

		// Goo is attached only when the effect names a prefab and has a positive lifespan, which
		// the fade needs.
		if(impactEffect != null && impactEffect.Spawn != null && FCoreUtil.Valid(impactEffect.Spawn.PrefabName) && impactEffect.Spawn.Lifespan > 0)
		{
			GameObject attachment = gameObject.AddAttachment(impactEffect.Spawn.SpawnAt, impactEffect.Spawn.PrefabName);

			FVisObject visObject = new FVisObject(attachment);

			visObject.BeginFadeLifespan(impactEffect.Spawn.Lifespan, impactEffect.Spawn.LifespanFadeTime, impactEffect.Spawn.LifespanLingerTime);
		}
	}
	
	protected void ResetBored()
	{
		mPlayingBored = false;

		float bored = 0;
		if(BoredThreshhold > 0)
			bored = FRandom.Generic.RangeFloat(-BoredThreshhold, BoredThreshhold);
		// Example: BoredDelay 10 and BoredThreshhold 2 give a next bored animation 8 to 12 s
		// later.
		mBoredTimer = BoredDelay + bored;
	}

}
