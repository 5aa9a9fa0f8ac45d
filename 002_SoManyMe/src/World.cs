/*
 * Runs one loaded level: it owns the list of Fargos, the cast stones, the agent pools and the
 * saved checkpoint, and it turns controller input into stone casting, stone callback, pause and
 * camera panning each frame. Agents are spawned and despawned through pooled objects, and
 * registering an agent calls its OnRegister, which feeds the Add* list methods here. The first
 * Fargo added becomes the leader and triggers spawning of the rest of the family, with each
 * follower trailing 0.2 behind the one ahead on its log time. Entering a vehicle agent despawns
 * the family, and leaving it rebuilds the family at the exit point. Resetting fades the curtain,
 * despawns stones and Fargos, calls every registered IResettable, and respawns the checkpoint's
 * agent.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SoManyMe;

/// <summary>
/// Awake also runs in the editor; the isPlaying checks in Awake and Start keep profile, pool and
/// session work to play mode only.
/// </summary>
[ExecuteInEditMode]
public class World : MonoBehaviour, OuyaSDK.IMenuAppearingListener
{
	/// <summary>
	/// Values of mState; Update only reads input while it is STATE_PLAY, and ResetLevel ignores
	/// repeat calls while it is STATE_RESET_LEVEL.
	/// </summary>
	private const int STATE_START = 0;
	private const int STATE_PLAY = 1;
	private const int STATE_RESET_LEVEL = 2;
	private const int STATE_PAUSE = 5;
	private const int STATE_TERMINAL = 10;

	// GameObject layers named in the scripts (others write them as literals: 10 leader, 11 follower).
	public const int BLOCK_LAYER = 21;           // cast stones
	public const int BLOCK_HITAREA_LAYER = 22;   // stones whose collider is off (Stone.DisableCollider)
	public const int BLOCK_OBSERVE_LAYER = 23;   // stone magnets
	public const int AGENT_LAYER = 24;           // rockets
	public const int TANK_TRIGGER_LAYER = 26;    // checkpoints meant for the tank
	public const int BREAKABLE_BLOCK_LAYER = 27; // agents that take a crate hit (JuggernautCrate)

	// A chapter key that SoManyMe.Level does not define in this build (no chapter is excluded).
	public const int ANDROMEDA = 70;

	/// <summary>
	/// These statics are set in Awake and read by the rest of the scene through World.current,
	/// camera and level.
	/// </summary>
	public static Turntable music;
	public static Camcorder camera;
	public static LevelAttributes level;
	public static World current;
	public GUIBooth gui;

	internal List<Agent> mBigMoons;
	internal List<MoonStone> mMoons;
	internal List<Fargo> mFargos;
	internal List<Stone> mStones;
	internal List<RageSpore> mSpores;
	internal List<ShadyPlant> mFlowers;
	internal List<Monster> mMonsters;
	/// <summary>
	/// Objects told to restore themselves by RevertToCheckpoint, in reverse order of registration.
	/// </summary>
	private List<IResettable> mResettables;
	internal List<ITankTarget> mTankTargets;
	/// <summary>
	/// Agents are pooled per family number; unknown families are loaded on demand through
	/// LoadAgentPrefab.
	/// </summary>
	private GameObjectPool<Agent> mAgentPool;
	private CostumePool mCostumePool;
	internal Butterfly butterfly;
	internal SoManyMe.Timeline mTimeline;

	public Curtain curtain;
	public ChatBooth chat;
	public AudioSourceObjectPool audioPool;
	[HideInInspector] public int countFargos;
	[HideInInspector] public Agent player;
	[HideInInspector] public Fargo fargo;
	[HideInInspector] public Agent dinosaur;
	/// <summary>
	/// Vehicle the family last left, and the exit point relative to its body, used when the family
	/// is rebuilt after OnExitDinosaur.
	/// </summary>
	private Agent mLastDinosaur;
	private Vector3 mLastDinosaurPassengerGateOffset;
	[HideInInspector] public Agent dragola;
	[HideInInspector] public Agent bomber;
	[HideInInspector] public Agent tankie;
	[HideInInspector] public Agent juggernaut;
	[HideInInspector] public Agent foban;
	internal int levelKey;
	internal int chapterKey;
	internal bool mUnstableBody;
	internal bool mFilumina;
	internal bool mSpringFiber;
	internal bool mEtherizer;
	internal bool mStoneCallback;
	public bool hasUsedEtherizerInThisWorld;
	public UISound uiSound;
	public PlumbBob plumbbob;
	/// <summary>
	/// Guards AddFargo so the family is spawned once per leader spawn; it is cleared by
	/// RevertToCheckpoint and SpawnFargoFamily(Vector3).
	/// </summary>
	private bool mHasSpawnFargoFamily = false;
	private bool mSpawnFargoFamilyWithLastDinosaur = false;
	internal bool mInvincible;
	internal bool mNinthRifle;
	internal bool mNinthHelmet;

	/* Internal Machanic */

	private int mNextFriendIndex;
	private bool mLastAltCallback;
	private bool mLastCallback;
	internal bool mIsCallingback;
	private float mCallbackTimer;
	/// <summary>
	/// Time until which a blocked stone cast is retried; -5 keeps Time.time &lt; mStoneTimer false
	/// until a sneeze sets it.
	/// </summary>
	private float mStoneTimer = -5f;
	private Vector3 mCheckpoint;
	private List<Jelly> mSaveJellies;
	private List<Jelly> mDinosaurJellies;
	/// <summary>
	/// Family of the agent to respawn on reset; 0 means no checkpoint yet, which lets the first
	/// SetPlayer save one.
	/// </summary>
	private int mCheckpointFamily;

	[HideInInspector] public bool isResettingLevel;
	private int mState;

	public SummaryBooth summary;
	public PauseBooth pause;
	private TerminalBooth mTerminal;
	public AudioSource sound;
	private int mButtonPriority;
	private ButtonTrigger mButtonTrigger;
	public ActionButton actionButton;
	private string mText = string.Empty;
	private bool mOuyaNeedPause;
	/// <summary>
	/// End of the window in which the current ButtonTrigger counts as shown; -10 keeps the window
	/// closed at startup.
	/// </summary>
	private float mButtonTimer = -10f;

	public void Awake ()
	{
		// The static handles and every list are set before the isPlaying return, so edit-mode
		// scripts can read them too.
		current = this;
		music = Turntable.shared;
		mSaveJellies = new List<Jelly>();
		mDinosaurJellies = new List<Jelly>();
		mFargos = new List<Fargo>();
		mStones = new List<Stone>();
		mBigMoons = new List<Agent>();
		mMoons = new List<MoonStone>();
		mSpores = new List<RageSpore>();
		mFlowers = new List<ShadyPlant>();
		mMonsters = new List<Monster>();
		GamePad.EndCutScene();
		GamePad.level = GamePad.LEVEL_GAME_PLAY;
		AudioListener.pause = false;
		mResettables = new List<IResettable>();
		mTankTargets = new List<ITankTarget>();
		// Both pools start with a capacity argument of 8, and the timeline with 10.
		mAgentPool = new GameObjectPool<Agent>(8, LoadAgentPrefab);
		mCostumePool = new CostumePool(8);
		mTimeline = new SoManyMe.Timeline(10f);

		camera = Camcorder.current;
		level = LevelAttributes.current;
		levelKey = Level.GetLevelKey(Application.loadedLevelName);
		chapterKey = Level.GetChapterKey(levelKey);

		Input.ResetInputAxes();

		// Everything below changes saved data, screen settings or listeners, so it only runs in
		// play mode.
		if (!Application.isPlaying)
			return;

		Preference.RestorePreference();
		// The chapter leader is reset to index 0 each time a level loads, so SpawnFargoFamily
		// starts from the chapter's first character.
		Preference.profile.SetChapterLeader(chapterKey, 0);
		ApplyConfig();

		if (GamePad.IsOuya())
		{
			Screen.SetResolution(1280, 720, true, 60);
			OuyaSDK.registerMenuAppearingListener(this);

            OuyaBridge.RequestReceiptIfRequired();
		}

		Bridge.shared.OnReloadCostumes = OnBridgeReloadCostumes;
		Bridge.shared.OnReloadMods = OnBridgeReloadMods;

		if (Level.ShowSummaryBooth(levelKey))
			summary.RecordStartProfile();

		Preference.profile.UnlockLevel(levelKey);
		if (levelKey == Level.LVL_CASTLE_LOBBY)
			Preference.profile.ReportAchievement(Achievement.BONUS_ENTER);
		Preference.profile.ReportCompletionAchievementScore();
		Preference.profile.Commit();
		
		// Called once by hand so the mod flags are set before any Fargo registers, not only when
		// the bridge reloads mods.
		OnBridgeReloadMods(); // Force to Apply Mods
		// countFargos must be positive, since SpawnFargoFamily and SpawnFargo take indexes modulo
		// it.
		countFargos = GetTotalFargosOnStartLevel();

		if (level != null && level.fallbackRoom != null)
			EnterRoom(level.fallbackRoom);
		// Fades from black only if more than a second has passed since launch and the level asks
		// for it.
		if (Time.time > 1f && level.useFadeIn)
		{
			curtain.SetAlpha(1f);
			curtain.FadeTo(0f, 1f);
		}
	}
	
	/// <summary>
	/// Gets the total fargos on start level.
	/// </summary>
	/// <returns>The total fargos on start level.</returns>
	private int GetTotalFargosOnStartLevel()
	{
		// Levels 1 and 2 of each chapter add the friends found in that level; levels 3 to 8 allow
		// the level's base count plus its friends, but no more than 1 plus the chapter's friends,
		// and never fewer than 3. For example, in LVL_1_5 with levelJellies 1 and chapterJellies
		// 4, Min(6, 5) = 5 and Max(3, 5) = 5; with chapterJellies 0, Min(6, 1) = 1 is raised to 3.
		int levelJellies = Preference.profile.CountAcquiredLevelFriends(levelKey);
		int chapterJellies = Preference.profile.CountAcquiredChapterFriends(chapterKey);
		
		switch (levelKey)
		{
		case Level.LVL_PRELUDE:
			return 1;
		/* Fargozard */
		case Level.LVL_1_1: return 1 + levelJellies;
		case Level.LVL_1_2: return 2 + levelJellies;
		case Level.LVL_1_3: return Mathf.Max(3, Mathf.Min(3 + levelJellies, 1 + chapterJellies));
		case Level.LVL_1_4: return Mathf.Max(3, Mathf.Min(4 + levelJellies, 1 + chapterJellies));
		case Level.LVL_1_5: return Mathf.Max(3, Mathf.Min(5 + levelJellies, 1 + chapterJellies));
		case Level.LVL_1_6: return Mathf.Max(3, Mathf.Min(6 + levelJellies, 1 + chapterJellies));
		case Level.LVL_1_7: return Mathf.Max(3, Mathf.Min(7 + levelJellies, 1 + chapterJellies));
		case Level.LVL_1_8: return Mathf.Max(3, Mathf.Min(8 + levelJellies, 1 + chapterJellies));
		
		/* Mushrooms */
		case Level.LVL_2_1: return 1 + levelJellies;
		case Level.LVL_2_2: return 2 + levelJellies;
		case Level.LVL_2_3: return Mathf.Max(3, Mathf.Min(3 + levelJellies, 1 + chapterJellies));
		case Level.LVL_2_4: return Mathf.Max(3, Mathf.Min(4 + levelJellies, 1 + chapterJellies));
		case Level.LVL_2_5: return Mathf.Max(3, Mathf.Min(5 + levelJellies, 1 + chapterJellies));
		case Level.LVL_2_6: return Mathf.Max(3, Mathf.Min(6 + levelJellies, 1 + chapterJellies));
		case Level.LVL_2_7: return Mathf.Max(3, Mathf.Min(7 + levelJellies, 1 + chapterJellies));
		case Level.LVL_2_8: return Mathf.Max(3, Mathf.Min(8 + levelJellies, 1 + chapterJellies));
		
		/* Cave */
		case Level.LVL_3_1: return 1 + levelJellies;
		case Level.LVL_3_2: return 2 + levelJellies;
		case Level.LVL_3_3: return Mathf.Max(3, Mathf.Min(3 + levelJellies, 1 + chapterJellies));
		case Level.LVL_3_4: return Mathf.Max(3, Mathf.Min(4 + levelJellies, 1 + chapterJellies));
		case Level.LVL_3_5: return Mathf.Max(3, Mathf.Min(5 + levelJellies, 1 + chapterJellies));
		case Level.LVL_3_6: return Mathf.Max(3, Mathf.Min(6 + levelJellies, 1 + chapterJellies));
		case Level.LVL_3_7: return Mathf.Max(3, Mathf.Min(7 + levelJellies, 1 + chapterJellies));
		case Level.LVL_3_8: return Mathf.Max(3, Mathf.Min(8 + levelJellies, 1 + chapterJellies));
		
		/* Sky Fortress */
		case Level.LVL_4_1: return 1 + levelJellies;
		case Level.LVL_4_2: return 2 + levelJellies;
		case Level.LVL_4_3: return Mathf.Max(3, Mathf.Min(3 + levelJellies, 1 + chapterJellies));
		case Level.LVL_4_4: return Mathf.Max(3, Mathf.Min(4 + levelJellies, 1 + chapterJellies));
		case Level.LVL_4_5: return Mathf.Max(3, Mathf.Min(5 + levelJellies, 1 + chapterJellies));
		case Level.LVL_4_6: return Mathf.Max(3, Mathf.Min(6 + levelJellies, 1 + chapterJellies));
		case Level.LVL_4_7: return Mathf.Max(3, Mathf.Min(7 + levelJellies, 1 + chapterJellies));
		case Level.LVL_4_8: return Mathf.Max(3, Mathf.Min(8 + levelJellies, 1 + chapterJellies));
		
		/* Villige */
		case Level.LVL_5_1: return 1 + levelJellies;
		case Level.LVL_5_8: return 3;
		
		case Level.LVL_HOME: return 1;
		
		case Level.LVL_X_01: return 1;
		case Level.LVL_X_02: return 1;
		case Level.LVL_X_03: return 1;
		case Level.LVL_X_04: return 1;
		case Level.LVL_X_05: return 1;
		case Level.LVL_X_06: return 1;
		case Level.LVL_X_07: return 1;
		case Level.LVL_X_08: return 1;
		case Level.LVL_X_09: return 1;
		case Level.LVL_X_10: return 1;
		case Level.LVL_X_11: return 1;
		case Level.LVL_X_12: return 1;
		case Level.LVL_X_13: return 1;
		case Level.LVL_X_14: return 1;
		case Level.LVL_X_15: return 1;
		case Level.LVL_X_16: return 1;
		case Level.LVL_X_17: return 1;
		case Level.LVL_X_18: return 1;
		case Level.LVL_X_19: return 1;
		case Level.LVL_X_20: return 1;
		case Level.LVL_CASTLE_LOBBY: return 1;
		}
		// For other levels, the count is 1 plus the chapter's friends, raised to level.totalFargos
		// and capped by maxFargosOnStartLevel when that is positive. For example, 2 friends gives
		// 3; a totalFargos of 5 raises it to 5; a max of 4 lowers it to 4.
		if (level != null)
		{
			int fixnum = Preference.profile.CountAcquiredChapterFriends(chapterKey) + 1;
			if (fixnum < level.totalFargos)
				fixnum = level.totalFargos;
			if (level.maxFargosOnStartLevel > 0 && fixnum > level.maxFargosOnStartLevel)
				fixnum = level.maxFargosOnStartLevel;
			return fixnum;
		}
		return 1;
	}

	private void OnDestroy()
	{
		if (GamePad.IsOuya())
			OuyaSDK.unregisterMenuAppearingListener(this);
		// Clears held axis values so input from this scene does not carry into the next one.
		Input.ResetInputAxes();
	}
	
	private IEnumerator Start()
	{
		if (!Application.isPlaying)
			yield break;

		GamePad.OnStart();

		// Pre-creates one inactive block stone and one unstable stone in their pools before play
		// starts.
		LoadAgent(Family.BLOCK_STONE);
		LoadAgent(Family.UNSTABLE_STONE);

		Turntable.shared.SetWorldVolume(1f);
		GameSession session = GameSession.GetInstance();
		// The intro booth is shown at most once per game session, and only on startable levels.
		if (session != null && ! session.hasIntro && Level.IsStartableLevel(levelKey))
		{
			session.hasIntro = true;
			yield return ShowStartBooth();
		}

		// Waits one more frame before play input is accepted and the level's song starts.
		yield return null;
		mState = STATE_PLAY;
		Turntable.shared.PlaySong(level.song);
	}
	
	public Coroutine ShowStartBooth()
	{
		return StartCoroutine(StepShowStartBooth());
	}
	
	IEnumerator StepShowStartBooth()
	{
		// The prelude does not enter cut-scene input mode here, and the matching EndCutScene below
		// is skipped for it too.
		if (current.levelKey != Level.LVL_PRELUDE)
			GamePad.StartCutScene();
		Bridge.shared.isShowingIntro = true;
		// Loading and instantiating the booth happen on separate frames, and the intro flag stays
		// set until the booth's own coroutine finishes.
		yield return null;
		GameObject prefab = (GameObject)Resources.Load("Prefab/StartBooth");
		yield return null;
		GameObject n = (GameObject)Instantiate(prefab);
		yield return null;
		StartBooth startBooth = n.GetComponent<StartBooth>();
		yield return startBooth.ShowStartBooth();
		Bridge.shared.isShowingIntro = false;
		if (current.levelKey != Level.LVL_PRELUDE)
			GamePad.EndCutScene();
	}

	private IEnumerator StepLoadLevel(string sceneName)
	{
		Debug.Log(String.Format("level:navigate: {0}", sceneName));
		// The curtain fades to black over the same 0.3 s the coroutine waits, so the scene switch
		// happens behind a black screen.
		curtain.FadeTo(1f, 0.3f);
		Bridge.shared.StopAllAmbient();
		yield return new WaitForSeconds(0.3f);

		// Stores the scene being left under "Location.Last" before the load begins.
		PlayerPrefs.SetString("Location.Last", Application.loadedLevelName);
		// "#next" loads the scene after the current one in build order; any other string is a
		// scene name.
		if (sceneName == "#next") {
			Application.LoadLevelAsync(Application.loadedLevel + 1);
		} else {
			Application.LoadLevelAsync(sceneName);
		}

		// Stops this behaviour's other coroutines once the async load has been requested.
		StopAllCoroutines();
	}

	public Coroutine LoadLevel(string sceneName)
	{
		// Stops running coroutines first, such as a pending reset or pause step, so none of them
		// runs while the level loads.
		StopAllCoroutines();
		return StartCoroutine(StepLoadLevel(sceneName));
	}
	
	public void ApplyVideoConfigs()
	{
		Preference p = Preference.config;
		
		// Resolution is only touched when a preference is set; unset width, height or fullscreen
		// fall back to the current screen. For example, width 1920 with height 0 on a 1280x720
		// screen asks for 1920x720, and SetResolution runs only if that differs from the current
		// mode.
		if (p.screenWidth > 0 || p.screenHeight > 0 || p.fullScreen != Preference.DEFAULT)
		{
			int width = (p.screenWidth > 0) ? p.screenWidth : Screen.width;
			int height = (p.screenHeight > 0) ? p.screenHeight : Screen.height;
			bool fullScreen = (p.fullScreen != Preference.DEFAULT) ? (p.fullScreen == Preference.ON) : Screen.fullScreen;
			if (width != Screen.width || height != Screen.height || fullScreen != Screen.fullScreen)
				Screen.SetResolution(width, height, fullScreen);
		}
		if (p.targetFrameRate > 0)
			Application.targetFrameRate = p.targetFrameRate;
		// ON turns vertical sync on; both DEFAULT and OFF set vSyncCount to 0.
		if (p.verticalSync == Preference.ON)
			QualitySettings.vSyncCount = 1;
		else if (p.verticalSync == Preference.DEFAULT)
			QualitySettings.vSyncCount = 0;
		else if (p.verticalSync == Preference.OFF)
			QualitySettings.vSyncCount = 0;
		ApplyCameraComponent("BloomAndFlares", p.cameraBloomEffect);
		ApplyCameraComponent("ColorCorrectionCurves", p.cameraColorEffect);
		ApplyCameraComponent("Vignetting", p.cameraVignettingEffect);
		ApplyCameraComponent("Fisheye", p.cameraFishEyeEffect);
		ApplyCameraComponent("NoiseEffect", p.cameraNoiseEffect);
	}
	
	public void ApplySoundConfigs()
	{
		if (Turntable.shared != null)
			Turntable.shared.SetMasterVolume(Preference.config.musicVolume);
		if (audioPool != null)
			audioPool.SetMasterVolume(Preference.config.audioVolume);
	}

	private void ApplyCameraComponent(string name, byte enabled)
	{
		// DEFAULT leaves the camera effect as the scene set it; only ON or another explicit value
		// changes it.
		if (enabled == Preference.DEFAULT)
			return;
		
		// The effect is found by component type name on the main camera; if it is not there,
		// nothing happens.
		MonoBehaviour a = Camera.main.GetComponent(name) as MonoBehaviour;
		if (a != null)
			a.enabled = (enabled == Preference.ON);		
	}
	
	public void ApplyConfig()
	{
		ApplyVideoConfigs();
		ApplySoundConfigs();
	}
	
	public void AddTankTarget(ITankTarget target)
	{
		mTankTargets.Add(target);
	}	

	public void AddResettable(IResettable resettable)
	{
		mResettables.Add(resettable);
	}

	public void AddAgent(Agent agent)
	{
		// The isRegistered flag makes repeat calls do nothing, so OnRegister runs once per spawn
		// and OnUnregister once per despawn.
		if (! agent.isRegistered)
		{
			agent.isRegistered = true;
			agent.OnRegister();
		}
	}
	
	private void RemoveAgent(Agent agent)
	{
		if (agent.isRegistered)
		{
			agent.isRegistered = false;
			agent.OnUnregister();
		}
	}

	private GameObject LoadAgentPrefab(int family)
	{
		// Maps a family number to a Resources path; a missing path or prefab is logged and null is
		// returned to the pool.
		string path = Family.GetResourceName(family);
		if (path == null)
		{
			Debug.LogError("prefab:missing family " + family);
			return null;
		}
		GameObject prefab = (GameObject) Resources.Load(path);
		
		if (prefab == null)
			Debug.LogError("prefab:missing " + path);
		return prefab;
	}
	
	public void AddAgentBlueprint(int family, GameObject blueprint)
	{
		mAgentPool.AddPrefab(family, blueprint);
	}
	
	public int CountUnusedAgent(int family)
	{
		return mAgentPool.CountUnusedItems(family);
	}

	public Agent SpawnAgentIfAvailable(int family, Vector3 position, Quaternion rotation)
	{
		// Returns null instead of spawning when the family's pool has no idle agent.
		if (CountUnusedAgent(family) <= 0)
			return null;
		return SpawnAgent(family, position, rotation);
	}

	public void LoadAgent(int family)
	{
		SoManyMe.ResourcePool<Agent> pool = mAgentPool.GetPool(family);
		// Only fills an empty pool: it spawns one agent off-screen at x = -100, hides it and
		// returns it to the pool at once, so the prefab is loaded before it is first needed.
		if (pool.Count <= 0) 
		{
			Agent unusedAgent = mAgentPool.Spawn(family, new Vector3(-100f, 0), Quaternion.identity);
			SMMTools.SetActive(unusedAgent.gameObject, false);
			EnqueueAgent(unusedAgent);
		}
	}
	
	public Agent SpawnAgent(int family, Vector3 position, Quaternion rotation)
	{
		// Activation comes before registration, so the agent is active when OnRegister runs.
		Agent agent = mAgentPool.Spawn(family, position, rotation);
		SMMTools.SetActive(agent.gameObject, true);
		AddAgent(agent);
		return agent;
	}

	public Emoticon SpawnEmoticon(int emoticonFamily, Agent attachTo, Vector3 offset, float timeout)
	{
		// The emoticon is placed at the agent's origin plus offset, and AttachTo keeps it there
		// for the timeout.
		Emoticon emoticon = SpawnAgent(emoticonFamily, attachTo.origin + offset, Quaternion.identity) as Emoticon;
		emoticon.AttachTo(attachTo, offset, timeout);
		return emoticon;
	}
	
	public Emoticon SpawnEmoticon(int emoticonFamily, Agent attachTo)
	{
		// Default attachment is one unit above the agent for 1 second.
		return SpawnEmoticon(emoticonFamily, attachTo, Vector3.up, 1f);
	}
	
	public Emoticon SpawnEmoticon(int emoticonFamily, Vector3 position, float timeout)
	{
		Emoticon emoticon = SpawnAgent(emoticonFamily, position, Quaternion.identity) as Emoticon;
		// With a null agent the emoticon stays where it was spawned until the timeout.
		emoticon.AttachTo(null, Vector3.zero, timeout);
		return emoticon;
	}
	
	public void DespawnAllAgentsInPool(int poolIndex)
	{
		SoManyMe.ResourcePool<Agent> pool = mAgentPool.GetPool(poolIndex);
		if (pool == null)
			return;
		// Keeps despawning used agents of this pool until FindUsedItem returns null.
		while (true)
		{
			Agent agent = pool.FindUsedItem();
			if (agent == null)
				break; 
			DespawnAgent(agent);
		}
	}

	public void DespawnAgent(Agent agent)
	{
		RemoveAgent(agent);
		SMMTools.SetActive(agent.gameObject, false);
		// A poolIndex of 0 means unset, and the family number is then used as the pool key.
		if (agent.poolIndex == 0)
			agent.poolIndex = agent.family;
		switch (agent.poolIndex)
		{
		case Family.BLOCK_STONE:
			// Stone families wait 1 s plus 0.2 s per current Fargo before going back to the pool;
			// with 4 Fargos that is 1.8 s. Other families go back at once.
			StartCoroutine(EnqueueAgent(agent, 0.2f * mFargos.Count + 1f));
			break;
		case Family.UNSTABLE_STONE:
			StartCoroutine(EnqueueAgent(agent, 0.2f * mFargos.Count + 1f));
			break;
		case Family.MOON_STONE:
			StartCoroutine(EnqueueAgent(agent, 0.2f * mFargos.Count + 1f));
			break;
		case Family.BALLOON_STONE:
			StartCoroutine(EnqueueAgent(agent, 0.2f * mFargos.Count + 1f));
			break;
		case Family.SPRING_STONE:
			StartCoroutine(EnqueueAgent(agent, 0.2f * mFargos.Count + 1f));
			break;
		default:
			EnqueueAgent(agent);
			break;
		}
	}

	public void AddAgentPrefab(int poolIndex, GameObject prefab)
	{
		mAgentPool.AddPrefab(poolIndex, prefab);
	}

	private void EnqueueAgent(Agent agent)
	{
		mAgentPool.Despawn(agent);
	}

	private IEnumerator EnqueueAgent(Agent agent, float sec)
	{
		yield return new WaitForSeconds(sec);
		EnqueueAgent(agent);
	}

	public void AddMoon(MoonStone moon)
	{
		mMoons.Add(moon);
	}

	public void RemoveMoon(MoonStone moon)
	{
		mMoons.Remove(moon);
	}

	public void AddBigMoon(Agent moon)
	{
		mBigMoons.Add(moon);
	}

	public void RemoveBigMoon(Agent moon)
	{
		mBigMoons.Remove(moon);
	}

	public CostumeController SpawnCostume(int costumeKey, int jelly, Vector3 position, Quaternion rotation)
	{
		// The jelly value is shifted above the low 10 bits of the key, so keys from 0 to 1023 stay
		// distinct from the jelly part; costume 5 with jelly 2 gives 5 | 2048 = 2053.
		CostumeController costume = mCostumePool.Spawn(costumeKey | (jelly << 10), position, rotation);
		SMMTools.SetActive(costume.gameObject, true);
		return costume;
	}
	
	public void DespawnCostume(CostumeController costume)
	{
		SMMTools.SetActive(costume.gameObject, false);
		// The body is detached before pooling so it does not stay parented to the Fargo that wore
		// it.
		costume.body.parent = null; // detach from fargo
		mCostumePool.Despawn(costume);
	}

	public void AddSpore(RageSpore spore)
	{
		// The isRegistered flag keeps a spore from being listed twice or removed twice.
		if (! spore.isRegistered)
		{
			spore.isRegistered = true;
			mSpores.Add(spore);
		}
	}

	public void RemoveSpore(RageSpore spore)
	{
		if (spore.isRegistered)
		{
			spore.isRegistered = false;
			mSpores.Remove(spore);
		}
	}

	public void KillAllFargos()
	{
		int count = mFargos.Count;
		if (count <= 0)
			return;

		// One death sound is played for the whole family, taken from the first Fargo.
		PlaySound(mFargos[0].deadSound.GetAudioClip(), 1f);
		// Iterates backwards because despawning a Fargo can shrink mFargos during the loop.
		for (int i = count - 1; i >= 0; --i)
		{
			Fargo fargo = mFargos[i];
			SpawnAgent(Family.FX_FARGO_DEAD, fargo.body.position, Quaternion.identity);
			// A Fargo holding a jelly saved at the checkpoint lets go of it before it is
			// despawned.
			if (fargo.jelly != null && mSaveJellies.Contains(fargo.jelly))
				fargo.jelly = null;
			DespawnAgent(fargo);
		}
	}

	public void SetPlayer(Agent candidate)
	{
		SetPlayer(candidate, 0f);
	}

	public void SetPlayer(Agent candidate, float sec)
	{
		if (candidate == null)
			return;
		// Setting the same player again does nothing, so the camera target is not reset and the
		// plumb bob is not shown again.
		if (player == candidate)
			return;
		
		player = candidate;
		camera.SetTarget(player.body, sec);
		StartCoroutine(StepShowPlumbBob());

		// A checkpoint family of 0 means none was saved yet, so the first player set in a level
		// also becomes the first checkpoint.
		if (mCheckpointFamily == 0)
			SaveCheckpoint(player.transform.position);
	}

	public void SetPlayerWithoutPlumbBob(Agent candidate, float sec)
	{
		if (candidate == null)
			return;
		if (player == candidate)
			return;
		
		player = candidate;
		camera.SetTarget(player.body, sec);

		if (mCheckpointFamily == 0)
			SaveCheckpoint(player.transform.position);
	}
	
	/// <summary>
	/// Waits two frames, then shows the plumb bob only if the same player is still set, is piloted
	/// and no GamePad level is active.
	/// </summary>
	IEnumerator StepShowPlumbBob()
	{
		yield return null;
		yield return null;
		if (player == null)
			yield break;
		if (! player.pilot)
			yield break;
		if (GamePad.level > 0)
			yield break;
		plumbbob.Show();
	}
	
	void OnBridgeReloadCostumes()
	{
		int count = mFargos.Count;
		// Every Fargo reloads its costume, in reverse order.
		for (int i = count - 1; i >= 0; --i)
			mFargos[i].ReloadCostume();

		// achievement : Fargo Fashion
		if (count >= 8 && ! Preference.profile.HasAcquiredAchievement(Achievement.COSTUME_DIFF))
		{
		    bool duplicated = false;
		    // Compares each pair of Fargos' costumes; break only leaves the inner loop, but any
		    // match is enough to deny the achievement.
		    for (int a = count - 1; a >= 0; --a)
            {
		        int costumeA = Preference.profile.GetCharacterCostume(mFargos[a].characterKey);
                for (int b = a - 1; b >= 0; --b)
                {
                    int costumeB = Preference.profile.GetCharacterCostume(mFargos[b].characterKey);
                    if (costumeA == costumeB)
                    {
                        duplicated = true;
                        break;
                    }
                }                
            }
		    if (! duplicated)
		    {
		        Preference.profile.ReportAchievement(Achievement.COSTUME_DIFF);
		        Preference.profile.Commit();
		    }
		}
	    
        // achievement : Royalty
        if (count >= 6
            && ! Preference.profile.HasAcquiredAchievement(Achievement.ROYAL_BATTLE)
            && HasCostumeKey(Costume.ARZEL)
            && HasCostumeKey(Costume.TESTU)
            && HasCostumeKey(Costume.TERASU)
            && HasCostumeKey(Costume.MIMI)
            && HasCostumeKey(Costume.PAINA)
            && HasCostumeKey(Costume.NOA)
        )
        {
            Preference.profile.ReportAchievement(Achievement.ROYAL_BATTLE);
            Preference.profile.Commit();
        }
	}
    
    /// <summary>
    /// True when any current Fargo's character wears the given costume key.
    /// </summary>
    bool HasCostumeKey(int costumeKey)
    {
        for (int a = mFargos.Count - 1; a >= 0; --a)
        {
            if (Preference.profile.GetCharacterCostume(mFargos[a].characterKey) == costumeKey)
                return true;
        }
        return false;
    }

	void OnBridgeReloadMods()
	{
		mSpringFiber = Preference.profile.Mod(Artifact.SPRING_FIBER);
		mUnstableBody = Preference.profile.Mod(Artifact.UNSTABLE_BODY);
		mFilumina = Preference.profile.Mod(Artifact.FILUMINA);
		mEtherizer = Preference.profile.Mod(Artifact.ETHERIZER);
		mStoneCallback = Preference.profile.Mod(Artifact.STONE_CALLBACK);
		// Once the etherizer mod has been on during this world, this flag stays true even after
		// the mod is turned off.
		hasUsedEtherizerInThisWorld |= mEtherizer;
		for (int i = mFargos.Count - 1; i >= 0; --i)
			mFargos[i].rollOnJump = mSpringFiber;
		if (fargo != null)
		{
			fargo.SetMagicWand(mFilumina);
			fargo.SetEtherealSuit(mEtherizer);
		}
		if (bomber != null)
		{
			Bomber bombie = bomber as Bomber;
			bombie.ReloadMods();
		}
		ReloadButterflyMods();
		ReloadDragolaMods();
		ReloadTankieMods();
		ReloadVillagerMods();
	}
	
	void ReloadVillagerMods()
	{
		// Returns early when neither mod changed; both flags start false, so a first call with
		// both mods off changes no villager.
		bool gun = Preference.profile.Mod(Artifact.NINTH_RIFLE);
		bool helmet = Preference.profile.Mod(Artifact.NINTH_HELMET);
		if (helmet == mNinthHelmet && gun == mNinthRifle)
			return;
		mNinthHelmet = helmet;
		mNinthRifle = gun;
		for (int i = mMonsters.Count - 1; i >= 0; --i) {
			Monster monster = mMonsters[i];
			if (monster.family != Family.VILLAGER) continue;
			Villager villager = (Villager) monster;
			villager.SetGun(mNinthRifle);
			villager.SetHelmet(mNinthHelmet);
		}
	}

	void ReloadButterflyMods()
	{
        if (Preference.profile.Mod(Artifact.TULIP_ESSENCE))
        {
			if (butterfly == null)
			{
				// The butterfly spawns 100 units left of the player, or at (-5, 30) when there is
				// no player.
				Vector3 p = new Vector3(-5, 30, 0);
				if (current.player != null)
					p = current.player.origin - new Vector3(100, 0);
				SpawnAgent(Family.BUTTERFLY, p, Quaternion.identity);
			}
			else
			{
				butterfly.Play();
			}
        }
        else if (butterfly != null)
        {
			butterfly.Exit();
        }
	}

	void ReloadDragolaMods()
	{
		if (dragola == null)
			return;
		
        // Returns early if the mod already matches the current family; otherwise the vehicle is
        // respawned as the other family with its position, rotation and facing kept.
        int family = Preference.profile.Mod(Artifact.CHILI_POWDER) ? Family.FIRE_DRAGOLA : Family.DRAGOLA;
		if (family == dragola.family)
			return;
		
		// If the player is driving it, the old vehicle is exited first and the new one is entered;
		// otherwise it is spawned empty.
		if (player == dragola)
		{
			dragola.ExitDinosaur();
			Vector3 p = dragola.body.position;
			Quaternion r = dragola.body.rotation;
			byte face = dragola.cockpit.face;
			DespawnAgent(dragola);
			SpawnDinosaur(family, p, r);
			// Read after SpawnDinosaur, so dragola must by then refer to the newly spawned agent.
			dragola.cockpit.face = face;
		}
		else
		{
			Vector3 p = dragola.body.position;
			Quaternion r = dragola.body.rotation;
			byte face = dragola.cockpit.face;
			DespawnAgent(dragola);
			SpawnDinosaur(family, p, r, false /* enter */);
			dragola.cockpit.face = face;
		}
	}
	
	void ReloadTankieMods()
	{
		if (tankie == null)
			return;
        // Same swap as ReloadDragolaMods, switching between the armor and plain tank families.
        int family = Preference.profile.Mod(Artifact.ABYSS_PREDATOR) ? Family.ARMOR_TANKIE : Family.TANKIE;
		if (family == tankie.family)
			return;
		if (player == tankie)
		{
			tankie.ExitDinosaur();
			Vector3 p = tankie.body.position;
			Quaternion r = tankie.body.rotation;
			byte face = tankie.cockpit.face;
			DespawnAgent(tankie);
			SpawnDinosaur(family, p, r);	
			tankie.cockpit.face = face;
		}
		else
		{
			Vector3 p = tankie.body.position;
			Quaternion r = tankie.body.rotation;
			byte face = tankie.cockpit.face;
			DespawnAgent(tankie);
			SpawnDinosaur(family, p, r, false /* enter */);
			tankie.cockpit.face = face;
		}
	}

	public void ReloadFargoBridge()
	{
		int count = mFargos.Count;
		Bridge.shared.totalFargos = count;
		// totalFargos gets the full count, but only as many character keys as the bridge array
		// holds are copied.
		if (count > Bridge.shared.fargoCharacterKeys.Length)
			count = Bridge.shared.fargoCharacterKeys.Length;
		for (var i = 0; i < count; ++i)
			Bridge.shared.fargoCharacterKeys[i] = mFargos[i].characterKey;
	}

	public void AddFargo(Fargo fargo)
	{
		// The spring fiber mod applies to every Fargo, leader and followers alike.
		fargo.rollOnJump = mSpringFiber;
		int lastQueueIndex = mFargos.Count;
		// The first Fargo added becomes leader, player and World.fargo. Each later one follows 0.2
		// behind the previous Fargo's log time; for example, a leader at 10 gives 9.8, then 9.6.
		if (lastQueueIndex <= 0)
		{
			fargo.SetMagicWand(mFilumina);
			fargo.SetEtherealSuit(mEtherizer);
			fargo.BecomeLeader();
			this.fargo = fargo;
			SetPlayer(fargo);
		}
		else
		{
			fargo.SetMagicWand(false);
			fargo.SetEtherealSuit(false);
			fargo.BecomeFollower(mFargos[lastQueueIndex - 1].mLogTime - 0.2f);
		}
		fargo.ReloadQueueIndex(lastQueueIndex);
		mFargos.Add(fargo);
		/* Spawn Family */
		if (! mHasSpawnFargoFamily)
		{
			// Set before SpawnFargoFamily so that any AddFargo reached while the followers spawn
			// does not start another family spawn.
			mHasSpawnFargoFamily = true;
			SpawnFargoFamily();
		}
	}
	
	public int GetFargoLeaderSaveJellySkill()
	{
		// Skill of the first jelly saved at the checkpoint, or 0 when none was saved.
		if (mSaveJellies.Count > 0)
			return mSaveJellies[0].jellySkill;
		return 0;
	}
	
	void SpawnFargoFamily()
	{
		int totalCount = countFargos;
		// The family starts at the saved chapter leader and goes round the character list. For
		// example, leader 4 with 3 Fargos starts at 1, and followers take 2, then 0.
		mNextFriendIndex = Preference.profile.GetChapterLeader(chapterKey) % totalCount;
		// After leaving a vehicle, the jellies carried into it are handed back; otherwise the
		// jellies saved at the checkpoint are used.
		List<Jelly> list = mSpawnFargoFamilyWithLastDinosaur ? mDinosaurJellies : mSaveJellies;
		if (list.Count > 0)
		{
			fargo.jelly = list[0];
			fargo.jelly.AcquireJelly();
		}
		fargo.friendIndex = mNextFriendIndex;
		fargo.characterKey = Level.GetChapterCharacter(chapterKey, mNextFriendIndex);
		fargo.ReloadCostume();
		for (int i = 1; i < totalCount; ++i)
		{
			mNextFriendIndex = (mNextFriendIndex + 1) % totalCount;
			bool foundFriendOnStone = false;
			// A friend whose index is already held by a cast stone is not spawned again.
			for (int s = mStones.Count - 1; s >= 0; --s)
			{
				if (mStones[s].friendIndex == mNextFriendIndex)
				{
					foundFriendOnStone = true;
					break;
				}
			}
			if (foundFriendOnStone)
				continue;
			Vector3 origin = Vector3.zero;
			// Followers appear at the exit point of the vehicle the family left if it is still
			// active, and otherwise at the last Fargo in the list.
			if (mSpawnFargoFamilyWithLastDinosaur && mLastDinosaur.gameObject.activeSelf)
				origin = mLastDinosaur.body.position + mLastDinosaurPassengerGateOffset;
			else
				origin = mFargos[mFargos.Count - 1].body.position;
			Fargo follower = (Fargo) SpawnAgent(Family.FARGO, origin, Quaternion.identity);
				
			// Jellies are handed out by loop position i, counted from the leader, whether or not
			// friends before it were skipped for being on a stone.
			if (i < list.Count){
				follower.jelly = list[i];
				follower.jelly.AcquireJelly();
			}
			follower.friendIndex = mNextFriendIndex;
			follower.characterKey = Level.GetChapterCharacter(chapterKey, mNextFriendIndex);

			follower.ReloadCostume();
		}
		// After the initial family is built, the next friend index is set to the total count.
		mNextFriendIndex = totalCount;
		ReloadFargoBridge();

		if (mSpawnFargoFamilyWithLastDinosaur) {
			mDinosaurJellies.Clear();
			mSpawnFargoFamilyWithLastDinosaur = false;
		}

		// Queue indexes are renumbered over everything now in mFargos.
		for (int i = 0, count = mFargos.Count; i < count; ++i)
			mFargos[i].ReloadQueueIndex(i);
	}
	
	public Fargo SpawnFargo(Vector3 position)
	{
		Fargo follower = (Fargo) SpawnAgent(Family.FARGO, position, Quaternion.identity);
		follower.friendIndex = mNextFriendIndex;
		follower.characterKey = Level.GetChapterCharacter(chapterKey, mNextFriendIndex);
		follower.ReloadCostume();
		// Wraps the index modulo countFargos, which must be positive.
		mNextFriendIndex = (mNextFriendIndex + 1) % countFargos;
		return follower;
	}

	public void _SetHasSpawnFargoFamily(bool value)
	{
		mHasSpawnFargoFamily = value;
	}

	public void RemoveFargo(Fargo fargo)
	{
		mFargos.Remove(fargo);
	}

	public void CastStone()
	{
		CastStone(0);
	}
	
	public void CastStone(int stoneFamily)
	{
		int fargoCount = mFargos.Count;
		bool useCallback = false;
		float callbackApex = 0f;
		float callbackLastSpringApex = 0f;
		// A stone needs at least two Fargos, one to become the stone and one to lead. With the
		// stone callback mod on, a lone Fargo first calls back the newest stone to get a second
		// Fargo; the jump apex values are kept for a spring stone.
		if (fargoCount < 2)
		{
			if (mStoneCallback)
			{
				if (current.mStones.Count <= 0)
					return;
				current.CallbackLastStoneToFargo();
				useCallback = true;
				fargoCount = mFargos.Count;
				callbackApex = fargo.apex;
				callbackLastSpringApex = fargo.lastSpringApex;
			}
			else
			{
				return;
			}
		}
		if (fargoCount < 2)
			return;
		
		Vector3 point = fargo.center.position;
		int characterKey = fargo.characterKey;
		int friendIndex = fargo.friendIndex;

		Jelly jelly = null;
		// Family 0 means "choose from the jelly": skill 1 gives a spring stone, 2 a moon stone, 3
		// a balloon stone, and any other skill or no jelly gives a block stone.
		if (stoneFamily == 0)
		{
			stoneFamily = Family.BLOCK_STONE;
			if (fargo.jelly != null)
			{
				jelly = fargo.jelly;
				fargo.jelly = null;
				switch (jelly.jellySkill)
				{
				case 1:
					stoneFamily = Family.SPRING_STONE;
					break;
				case 2:
					stoneFamily = Family.MOON_STONE;
					break;
				case 3:
					stoneFamily = Family.BALLOON_STONE;
					break;
				}
			}
		}
		// The unstable body mod replaces only block stones; a stone chosen by jelly skill keeps
		// its family.
		if (stoneFamily == Family.BLOCK_STONE && mUnstableBody)
		{
			stoneFamily = Family.UNSTABLE_STONE;
		}
		// The leader's key is taken before the leader is despawned, and is handed to the new
		// leader further down.
		IKey key = fargo.ReleaseKey();
		fargo.SetMagicWand(false);
		fargo.SetEtherealSuit(false);
		DespawnAgent(fargo);
		
		fargoCount = mFargos.Count;

		// exception: try to spawn stone in an empty space
		for (int attempts = 0; attempts < 16; ++attempts)
		{
			bool collide = false;
			for (int i = mStones.Count - 1; i >= 0; --i)
			{
				Stone stone = mStones[i];
				if (stone == null)
					break;
				Vector3 dist = stone.body.position - point;
				if (Mathf.Abs(dist.x) <= 1.1f && Mathf.Abs(dist.y) <= 1.1f){
					collide = true;
					point = stone.body.position + stone.GetEmptySpace(point, fargo.collisionMask);
				}
			}
			if (!collide)
				break;
		}
		
		Stone newStone = (Stone) SpawnAgent(stoneFamily, point, Quaternion.identity);
		newStone.jelly = jelly;
		newStone.characterKey = characterKey;
		newStone.friendIndex = friendIndex;

		// The new leader is mFargos[0], which assumes despawning the old leader removed it from
		// the list.
		fargo = mFargos[0];
		fargo.SetMagicWand(mFilumina);
		fargo.SetEtherealSuit(mEtherizer);
		fargo.BecomeLeader();
		fargo.OnPassKey(key);
		// The new leader's index is saved as the chapter leader, so the next spawn of the family
		// in this chapter starts with it.
		Preference.profile.SetChapterLeader(chapterKey, fargo.friendIndex);

		SetPlayerWithoutPlumbBob(fargo, 0.2f);
		SpawnAgent(Family.FX_SMOKE_PUFF, new Vector3(point.x, point.y, 3f), Quaternion.identity);
		
		// On callback, a spring stone gets the old jump apex values and the last Fargo flies to it
		// as a shadow. Other stones attach the new leader to their magnet with its collider off.
		// Without callback, non-spring stones only tell the leader about the magnet.
		if (useCallback)
		{
			if (newStone.family == Family.SPRING_STONE)
			{
				SpringStone spring = newStone as SpringStone;
				spring.fargoApex = callbackApex;
				spring.fargoLastSpringApex = callbackLastSpringApex;
				camera.SetTarget(spring.body);
				CallLastFargoToAgent(spring);
			}
			else
			{
				Magnet magnet = newStone.magnet;
				fargo.OnParentBecomeMagnet(magnet);
				fargo.AttachToMagnet(magnet, false);
				fargo.bodyCollider.enabled = false;
			}
		}
		else
		{
			if (newStone.family != Family.SPRING_STONE)
			{
				Magnet magnet = newStone.magnet;
				fargo.OnParentBecomeMagnet(magnet);
			}
		}

		fargoCount = mFargos.Count;
		for (int i = 0; i < fargoCount; ++i)
			mFargos[i].ReloadQueueIndex(i);
		ReloadFargoBridge();
	}

	public void CallbackLastStoneToFargo()
	{
		int count = mStones.Count;
		if (count <= 0)
			return;
		// The most recently listed stone is the one called back.
		Stone stone = mStones[count - 1];
		CallbackStoneToFargo(stone);
	}

	public void CallbackStoneToFargo(Stone stone)
	{
		// The stone's identity is read before the empty-family check, so with no Fargos the stone
		// is left as it was.
		Vector3 point = stone.transform.position;
		int characterKey = stone.characterKey;
		int friendIndex = stone.friendIndex;
		int count = mFargos.Count;
		if (count <= 0)
			return;
		Fargo lastFargo = mFargos[count - 1];
		stone.Unfreeze();
		// The returning Fargo is spawned half a unit below the stone and added to the end of the
		// queue, 0.2 behind the last Fargo.
		Fargo newFargo = (Fargo) SpawnAgent(Family.FARGO, point - Vector3.up / 2f, Quaternion.identity);
		newFargo.characterKey = characterKey;
		newFargo.friendIndex = friendIndex;
		newFargo.ReloadCostume();
		newFargo.BecomeFollower(lastFargo.mLogTime - 0.2f);
		newFargo.ReloadQueueIndex(count);
		newFargo.FlyBackFromStone();
		ReloadFargoBridge();
	}

	public void CallbackLastStoneToDinosaur(Agent dinosaur)
	{
		int count = mStones.Count;
		if (count <= 0)
			return;
		Stone stone = mStones[count - 1];
		CallbackStoneToDinosaur(dinosaur, stone);
	}

	public void CallLastFargoToAgent(Agent agent)
	{
		// Needs at least one Fargo: the last one is despawned and replaced by a shadow with the
		// same character that flies to the agent.
		int count = mFargos.Count;
		Fargo fargo = mFargos[count - 1];
		Vector3 point = fargo.body.position;
		int characterKey = fargo.characterKey;
		int friendIndex = fargo.friendIndex;
		DespawnAgent(fargo);
		ReloadFargoBridge();
		
		Shadow shadow = (Shadow) SpawnAgent(Family.SHADOW, point, Quaternion.identity);
		shadow.characterKey = characterKey;
		shadow.friendIndex = friendIndex;
		shadow.ReloadCostume();
		shadow.FlyToAgent(agent, Vector3.zero);
	}
	
	public void CallbackStoneToDinosaur(Agent dinosaur, Stone lastStone)
	{
		int fargoCount = mFargos.Count;
		// Like CallbackStoneToFargo, but a shadow flies into the vehicle instead of a Fargo
		// joining the queue.
		Vector3 point = lastStone.body.position;
		int characterKey = lastStone.characterKey;
		int friendIndex = lastStone.friendIndex;
		lastStone.Unfreeze();
		Shadow shadow = (Shadow) SpawnAgent(Family.SHADOW, point - Vector3.up / 2f, Quaternion.identity);
		shadow.characterKey = characterKey;
		shadow.friendIndex = friendIndex;
		shadow.ReloadCostume();
		shadow.FlyToAgent(dinosaur, Vector3.zero);
	}
	
	public bool IsInSpore(Vector3 point, float radius)
	{
		// Tests the two points radius above and below the given point, not the point itself;
		// radius 0.5 checks y + 0.5 and y - 0.5.
		return IsInSpore(point + Vector3.up * radius) || IsInSpore(point - Vector3.up * radius);
	}
	
	public bool IsInSpore(Vector3 point)
	{
		for (int i = mSpores.Count - 1; i >= 0; --i)
			if (mSpores[i].IsInSpore(point))
				return true;
		return false;
	}
	
	void UpdateFargoLeader(float dt)
	{
		if (current.IsPausing())
			return;
		if (GamePad.level > 0)
			return;
		if (GamePad.GetButtonDown(GamePad.BUTTON_STONE))
		{
			mIsCallingback = false;
			// Pressing stone inside a spore only sneezes and opens a 0.3 s window; while the
			// window lasts, the cast goes ahead on the first frame the leader is out of the spore.
			if (IsInSpore(fargo.center.position, 0.5f))
			{
				mStoneTimer = Time.time + 0.3f;
				fargo.Sneeze();
			}
			else
			{
				mStoneTimer = -5f;
				CastStone();
			}
		}
		else if (Time.time < mStoneTimer && ! IsInSpore(fargo.center.position, 0.5f))
		{
			mStoneTimer = -5f;
			CastStone();				
		}

		bool callback = GamePad.GetButton(GamePad.BUTTON_CALLBACK, fargo.cockpit.gamePadIndex);
		bool altCallback = GamePad.GetButton(GamePad.BUTTON_ALT_CALLBACK, fargo.cockpit.gamePadIndex);
		// Holding a callback button calls back one stone at once, the next after 0.4 s, then one
		// every 0.2 s until both buttons are released.
		if (mIsCallingback)
		{
			mCallbackTimer -= dt;
			if (mCallbackTimer < 0f)
			{
				CallbackLastStoneToFargo();
				mCallbackTimer = 0.2f;
			}
			mIsCallingback = callback || altCallback;
		}
		else if (altCallback && ! mLastAltCallback)
		{
			fargo.ForceNewLog();
			CallbackLastStoneToFargo();
			mIsCallingback = true;
			mCallbackTimer = 0.4f;
		}
		else if (callback && ! mLastCallback && !fargo.IsStickingWithMagnet())
		{
			fargo.ForceNewLog();
			CallbackLastStoneToFargo();
			mIsCallingback = true;
			mCallbackTimer = 0.4f;
		}
		// The last button states are kept so that a new callback starts only on a press, not while
		// a button is held.
		mLastAltCallback = altCallback;
		mLastCallback = callback;
	}
	
	void UpdateDinosaur(float dt)
	{
		if (current.IsPausing())
			return;
		if (GamePad.level > 0)
			return;
		// Same hold-to-repeat timing as the leader's callback, but stones go into the vehicle as
		// shadows.
		bool callback = GamePad.GetButton(GamePad.BUTTON_CALLBACK, dinosaur.cockpit.gamePadIndex);
		bool altCallback = GamePad.GetButton(GamePad.BUTTON_ALT_CALLBACK, dinosaur.cockpit.gamePadIndex);
		if (mIsCallingback)
		{
			mCallbackTimer -= dt;
			if (mCallbackTimer < 0f)
			{
				CallbackLastStoneToDinosaur(dinosaur);
				mCallbackTimer = 0.2f;
			}
			mIsCallingback = callback || altCallback;
		}
		else if (altCallback && ! mLastAltCallback)
		{
			CallbackLastStoneToDinosaur(dinosaur);
			mIsCallingback = true;
			mCallbackTimer = 0.4f;
		}
		else if (callback && ! mLastCallback)
		{
			CallbackLastStoneToDinosaur(dinosaur);
			mIsCallingback = true;
			mCallbackTimer = 0.4f;
		}
		mLastAltCallback = altCallback;
		mLastCallback = callback;
	}
	
	public Agent SpawnDinosaur(int family, Vector3 position, Quaternion rotation)
	{
		return SpawnDinosaur(family, position, rotation, true);
	}
	
	public Agent SpawnDinosaur(int family, Vector3 position, Quaternion rotation, bool enter)
	{
		switch (family)
		{
		case Family.FIRE_DRAGOLA:
		case Family.DRAGOLA:
			// Only one vehicle of each kind may be active: an active one of the same kind is
			// despawned before the new one spawns.
			if (dragola != null && SMMTools.GetActive(dragola.gameObject))
			{
				DespawnAgent(dragola);
				dragola = null;
			}
			break;
		case Family.BOMBER:
			if (bomber != null && SMMTools.GetActive(bomber.gameObject))
			{
				DespawnAgent(bomber);
				bomber = null;
			}
			break;
		case Family.ARMOR_TANKIE:
		case Family.TANKIE:
			if (tankie != null && SMMTools.GetActive(tankie.gameObject))
			{
				DespawnAgent(tankie);
				tankie = null;
			}
			break;
		}
		Agent newAgent = SpawnAgent(family, position, rotation);
		// With enter false the vehicle is spawned empty through AbandonDinosaur.
		if (enter)
			newAgent.EnterDinosaur();
		else
			newAgent.AbandonDinosaur();
		return newAgent;
	}
	
	internal void OnEnterDinosaur(Agent agent, bool saveJellies)
	{
		IKey key = null;
		// The current player's key is taken so it can be handed to the vehicle.
		if (player != null)
		{
			key = player.ReleaseKey();
		}
		// When jellies are saved, Fargos holding a saved jelly let go of it before the family is
		// despawned.
		mDinosaurJellies.Clear();
		if (saveJellies)
		{
			SaveDinosaurJellies();
			for (int i = mFargos.Count - 1; i >= 0; --i)
			{
				Fargo fargo = mFargos[i];
				if (fargo.jelly != null && mDinosaurJellies.Contains(fargo.jelly))
					fargo.jelly = null;
			}
		}
		// The poof effect is skipped while time runs at half speed or slower, such as during
		// pause.
		if (Time.timeScale > 0.5f)
		{
			for (int i = mFargos.Count - 1; i >= 0; --i)
				current.SpawnAgent(Family.FX_MAGIC_POOF, mFargos[i].origin, Quaternion.identity);
		}
		DespawnFargoFamily();
		fargo = null;
		dinosaur = agent;
		agent.OnPassKey(key);
		SetPlayer(agent, 0.1f);
	}
	
	internal void OnExitDinosaur(Agent agent, Vector3 point)
	{
		IKey key = null;
		if (player != null)
		{
			key = player.ReleaseKey();
		}
		// Records the vehicle and the exit point relative to its body, so the family spawned by
		// AddFargo comes out of it with the vehicle's jellies.
		mSpawnFargoFamilyWithLastDinosaur = true;
		mLastDinosaur = agent;
		mLastDinosaurPassengerGateOffset = point - agent.body.position;
		fargo = (Fargo) SpawnFargoFamily(point);
		dinosaur = null;
		fargo.OnPassKey(key);
		SetPlayer(fargo);
	}
	
	void SaveJellies()
	{
		mSaveJellies.Clear();
		// Only the unbroken run of jelly holders from the leader backwards is saved: [J, J, none,
		// J] saves two.
		for (int i = 0; i < mFargos.Count; ++i)
		{
			Fargo fargo = mFargos[i];
			if (fargo.jelly == null) // complete at first non-jelly Fargo
				break;
			mSaveJellies.Add(fargo.jelly);
		}
	}

	void SaveDinosaurJellies()
	{
		mDinosaurJellies.Clear();
		for (int i = 0; i < mFargos.Count; ++i)
		{
			Fargo fargo = mFargos[i];
			if (fargo.jelly == null) // complete at first non-jelly Fargo
				break;
			mDinosaurJellies.Add(fargo.jelly);
		}
	}

	public void SaveCheckpoint(Vector3 point)
	{
		if (player != null)
		{
			SaveCheckpoint(point, player.family);
		}
	}

	public void SaveCheckpoint(Vector3 point, int family)
	{
		// Jellies are saved only while Fargos exist; a checkpoint taken in a vehicle keeps the
		// previous list.
		if (mFargos.Count > 0)
			SaveJellies();
		mCheckpoint = point;
		mCheckpointFamily = family;
	}

	public Vector3 GetLastCheckpoint()
	{
		return mCheckpoint;
	}

	public void ResetLevel(float delay)
	{
		// A reset already in progress makes further calls do nothing until StepResetLevel returns
		// the state to play.
		if (mState == STATE_RESET_LEVEL)
			return;
		mState = STATE_RESET_LEVEL;
		isResettingLevel = true;
		StartCoroutine(StepResetLevel(delay));
	}

	public void ResetLevel()
	{
		ResetLevel(0f);
	}

	private IEnumerator StepResetLevel(float delay)
	{
		isResettingLevel = true;
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		// The revert happens while the screen is fully black, between a 0.5 s fade out and a 0.5 s
		// fade in.
		yield return curtain.FadeTo(1f, 0.5f);
		RevertToCheckpoint();
		mState = STATE_PLAY;
		yield return curtain.FadeTo(0f, 0.5f);
		isResettingLevel = false;
	}

	public void ResetFargoTimeline()
	{
		// Rebuilds the leader and follower chain from the current list order, each follower 0.2
		// behind the previous one.
		mTimeline.Clear();
		int count = mFargos.Count;
		if (count > 0)
		{
			Fargo leader = mFargos[0];
			leader.SetMagicWand(mFilumina);
			leader.SetEtherealSuit(mEtherizer);
			leader.BecomeLeader();
			for (int i = 1; i < count; ++i)
			{
				Fargo follower = mFargos[i];
				follower.SetMagicWand(false);
				follower.SetEtherealSuit(false);
				follower.BecomeFollower(mFargos[i - 1].mLogTime - 0.2f);
			}
		}
	}
	
	public void SetFargoFamilyFace(int direction)
	{
		for (int i = mFargos.Count - 1; i >= 0; --i)
		{
			if (direction == Agent.FACE_LEFT)
				mFargos[i].FaceLeft();
			else
				mFargos[i].FaceRight();
		}
	}

	public void ChangeFargoLeader(Fargo newLeader)
	{
		if (newLeader == null)
			return;
		
		int count = mFargos.Count;
		if (count <= 0)
			return;
		
		if (mFargos[0] == newLeader)
			return;
		
		/* Reorganize mFargos */
		for (int i = 0; i < count; ++i)
		{
			Fargo first = mFargos[0];
			if (first == newLeader)
				break;
			for (int j = 1; j < count; ++j)
				mFargos[j - 1] = mFargos[j];
			mFargos[count - 1] = first;
		}
		/* Update First Leader And Player */
		if (mFargos[0] == newLeader)
		{
			for (int i = 0; i < count; ++i)
				mFargos[i].ReloadQueueIndex(i);
			// If the old leader was the player, the player moves to the new leader before
			// SetPlayer, which then does nothing for it but the checkpoint check.
			if (player == fargo)
				player = newLeader;
			fargo = newLeader;
			ResetFargoTimeline();
			fargo.ForceIdleLog();
			if (player == fargo)
				camera.SetTarget(player.body);
			SetPlayer(newLeader);
		}
	}

	private void RevertToCheckpoint()
	{
		// Clears the player first; each branch below then reads player.body, so spawning the
		// checkpoint agent must set player again.
		player = null;
		mTimeline.Clear();
		mHasSpawnFargoFamily = false;
		mSpawnFargoFamilyWithLastDinosaur = false;
		// Stones are despawned before Fargos, and respawn signals are cleared before the
		// resettables run.
		for (int i = mStones.Count - 1; i >= 0; --i)
			DespawnAgent(mStones[i]);
		for (int i = mFargos.Count - 1; i >= 0; --i)
			DespawnAgent(mFargos[i]);
		DespawnAllAgentsInPool(Family.FX_RESPAWN_SIGNAL);
		
		for (int i = mResettables.Count - 1; i >= 0; --i)
		{
			mResettables[i].OnResetLevel();
		}
		
		if (mCheckpointFamily == Family.DRAGOLA || mCheckpointFamily == Family.FIRE_DRAGOLA)
		{
			camera.WarpToPoint(mCheckpoint + camera.targetOffset);
			SpawnDinosaur(mCheckpointFamily, mCheckpoint, Quaternion.identity);
			camera.SetTarget(player.body);
		}
		else if (mCheckpointFamily == Family.BOMBER)
		{
			camera.WarpToPoint(mCheckpoint + camera.targetOffset);
			SpawnDinosaur(mCheckpointFamily, mCheckpoint, Quaternion.identity);
			camera.SetTarget(player.body);
		}
		else if (mCheckpointFamily == Family.TANKIE || mCheckpointFamily == Family.ARMOR_TANKIE)
		{
			camera.WarpToPoint(mCheckpoint + camera.targetOffset);
			SpawnDinosaur(mCheckpointFamily, mCheckpoint, Quaternion.identity);
			camera.SetTarget(player.body);
		}
		else if (mCheckpointFamily != Family.NOTHING) // HACK: For Butterfly Mod Case / Do Not Respawn Butterfly
		{
			// A checkpoint family of 0 respawns a Fargo, and jellies that went into a vehicle are
			// restored before it.
			if (mCheckpointFamily == 0)
				mCheckpointFamily = Family.FARGO;
			for (int i = mDinosaurJellies.Count - 1; i >= 0; --i)
				mDinosaurJellies[i].RestoreJelly();
			mDinosaurJellies.Clear();
			camera.WarpToPoint(mCheckpoint + camera.targetOffset);
			SpawnAgent(mCheckpointFamily, mCheckpoint, Quaternion.identity);
			camera.SetTarget(player.body);
		}
	}

	public void OnFargoTouchJelly(Jelly jelly)
	{
		if (fargo == null)
			return;
		int count = mFargos.Count;

		/* Cycle Jelly */
		if (mFargos[0].jelly != null)
		{
			// When the leader already holds a jelly, every jelly moves one Fargo back so the
			// leader is free. If the last Fargo already holds one, the new jelly is ignored. For
			// example, [J1, J2, none] becomes [none, J1, J2].
			if (mFargos[count - 1].jelly != null)
				return;
			for (int i = count - 1; i >= 1; --i)
			{
				Fargo left = mFargos[i];
				Fargo right = mFargos[i - 1];
				left.jelly = right.jelly;
				right.jelly = null;
				left.ReloadCostume();
			}
		}
		
		fargo.jelly = jelly;
		fargo.ReloadCostume();
		jelly.AcquireJelly();

		if (!Preference.profile.HasAcquiredAchievement(Achievement.FRUIT_DIFF))
		{
			bool hasA = false, hasB = false, hasC = false;
			// Only the unbroken run of jelly holders from the leader counts toward the
			// achievement, which needs skills 1, 2 and 3 all present.
			for (int i = 0; i < count; ++i)
			{
				Fargo f = mFargos[i];
				Jelly j = f.jelly;
				if (j == null)
					break;
				switch (j.jellySkill)
				{
				case 1:	hasB = true; break;
				case 2:	hasC = true; break;
				case 3:	hasA = true; break;
				}
			}
			if (hasA && hasB && hasC)
			{
				Preference.profile.ReportAchievement(Achievement.FRUIT_DIFF);
				Preference.profile.Commit();
			}
		}
	}

	public void DespawnFargoFamily()
	{
		for (int i = mFargos.Count - 1; i >= 0; --i)
			DespawnAgent(mFargos[i]);
	}

	public Agent SpawnFargoFamily(Vector3 position)
	{
		// Clears the timeline and the family flag so the AddFargo for this new leader spawns the
		// rest of the family again.
		mTimeline.Clear();
		mHasSpawnFargoFamily = false;
		Fargo fargo = (Fargo) SpawnAgent(Family.FARGO, position, Quaternion.identity);
		fargo.ForceIdleLog();
		return fargo;
	}

	private void UpdateGameMechanic(float dt)
	{
		// The Fargo family takes priority; the vehicle is updated only when no leader exists, and
		// only the Fargo branch checks the pause state.
		if (fargo != null)
		{
			if (mState == STATE_PAUSE)
				return;
			UpdateFargoLeader(dt);
			for (int i = 0; i < mFargos.Count; ++i)
				mFargos[i].OnUpdate(dt);		
		} 
		else if (dinosaur != null)
		{
			UpdateDinosaur(dt);
		}

	}

	public void CallbackStone(Stone stone)
	{
		if (fargo != null)
			CallbackStoneToFargo(stone);
		else if (dinosaur != null)
			CallbackStoneToDinosaur(dinosaur, stone);
	}

	public void CallbackAllStones()
	{
		int count = mStones.Count;
		if (fargo != null)
		{
			for (int i = count - 1; i >= 0; --i)
				CallbackStoneToFargo(mStones[i]);
		} 
		else if (dinosaur != null)
		{
			for (int i = count - 1; i >= 0; --i)
				CallbackStoneToDinosaur(dinosaur, mStones[i]);
		}

	}

	public void Update()
	{
		float dt = Time.deltaTime;
		GamePad.OnUpdate(dt);
		UpdateGameMechanic(dt);
		// A one-pass loop whose break skips the remaining checks for this frame after a terminal
		// or pause is opened.
		while (true)
		{
			// While the terminal is closed, slash opens it with "/" typed in and T opens it empty.
			if ((GamePad.level & GamePad.LEVEL_TERMINAL) <= 0)
			{
				if (Input.GetKeyUp(KeyCode.Slash))
				{
					TerminalBooth.ShowTerminal("/");
					break;
				}
				if (Input.GetKeyUp(KeyCode.T))
				{
					TerminalBooth.ShowTerminal(string.Empty);
					break;
				}
			}
			if (mState == STATE_PLAY)
			{
				if (Input.GetKeyDown(KeyCode.F9) && Settings.CanUseFileSystem)
				{
					StartCoroutine(StepLateTakeScreenshot());
				}
				if (GamePad.level <= 0)
				{
					// A camera stick or the pan button starts a pan only when the level allows it
					// and no pan is running.
					if (Level.AllowCameraPan(levelKey) && (GamePad.level & GamePad.LEVEL_CAMERA_PAN) <= 0)
					{
						if (GamePad.GetAxis(GamePad.AXIS_CAMERA_X) != 0f || GamePad.GetAxis(GamePad.AXIS_CAMERA_Y) != 0f)
						{
							GamePad.level |= GamePad.LEVEL_CAMERA_PAN;
							PanCamera();
						}
						else if (GamePad.GetButton(GamePad.BUTTON_CAMERA_PAN))
						{
							GamePad.level |= GamePad.LEVEL_CAMERA_PAN;
							PanCamera();
						}
					}
					if (GamePad.GetButtonDown(GamePad.BUTTON_PAUSE))
					{
						mState = STATE_PAUSE;
						mOuyaNeedPause = false;
						StartCoroutine(StepShowPause(-1));
						break;
					}
					else if (GamePad.GetButtonDown(GamePad.BUTTON_SYSTEM))
					{
						mState = STATE_PAUSE;
						mOuyaNeedPause = false;
						StartCoroutine(StepShowPause(PauseBooth.MENU));
						break;
					}
				}
				// A menu press from OuyaMenuButtonUp is handled here, and opens the menu only when
				// no GamePad level is active.
				if (mOuyaNeedPause)
				{
					mOuyaNeedPause = false;
					if (GamePad.level <= 0)
					{
						mState = STATE_PAUSE;
						StartCoroutine(StepShowPause(PauseBooth.MENU));
						break;
					}
				}
				/* Cheat */
				if (TerminalBooth.enabledCheat)
				{
					if (Input.GetKeyDown(KeyCode.F8) && current.player == fargo)
					{
						GameObject asimovPrefab = (GameObject) Resources.Load("Prefab/Asimov");
						if (asimovPrefab != null)
						{
							GameObject asimov = (GameObject) Instantiate(asimovPrefab, current.player.body.position, Quaternion.identity);
							asimov.SendMessage("OnTerminalSpawn", SendMessageOptions.DontRequireReceiver);
						}
					}
					if ((GamePad.level & GamePad.LEVEL_TERMINAL) <= 0)
					{
						/* Debug Spawn Fargo */
						if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
						{
							if (current.player == fargo)
							{
								// The cheat keys change countFargos along with the family, so
								// later modulo wraps use the new size.
								countFargos ++;
								fargo.OnAcquireNewFriend();
								Vector3 origin = mFargos[mFargos.Count - 1].origin;
								Fargo follower = SpawnFargo(origin);		// Attention: Call reload bridge
								follower.SetCenter(origin);
								ReloadFargoBridge();
							}
						}
						
						/* Debug Remove Fargo */
						if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
						{
							if (player == fargo && mFargos.Count > 1)
							{
								countFargos --;
								DespawnAgent(mFargos[mFargos.Count - 1]);
								ReloadFargoBridge();
							}
						}
					}
				}
			}
			break;
		}
	}

	public void EnterPause()
	{
		GamePad.level = GamePad.LEVEL_PAUSE;
		// Time scale 0.001 is below the 0.01 that IsPausing checks, so the game counts as paused;
		// ExitPause restores a scale of 1 and a fixed step of 0.04.
		Time.timeScale = 0.001f;
		Time.fixedDeltaTime = 0.0005f;
		audioPool.PauseAll();
		Turntable.shared.FadeWorldVolumeTo(0.2f, 1f);
	}

	public void ExitPause()
	{
		GamePad.level = GamePad.LEVEL_GAME_PLAY;
		Time.timeScale = 1f;
		Time.fixedDeltaTime = 0.04f;
		audioPool.ResumeAll();
		Turntable.shared.FadeWorldVolumeTo(1f, 1f);
	}

	public void EnterCameraPan()
	{
		GamePad.level |= GamePad.LEVEL_CAMERA_PAN;
	}

	public void ExitCameraPan()
	{
		// Only acts when a pan is running, so calling it twice ends camera control once.
		if ((GamePad.level & GamePad.LEVEL_CAMERA_PAN) > 0)
		{
			GamePad.level &= ~GamePad.LEVEL_CAMERA_PAN;
			camera.EndControlCamera();
		}
	}

	Coroutine PanCamera()
	{
		// Whether the pan button was held at the start picks the mode: button mode pans with the
		// move axes until release; stick mode stops 0.2 s after the camera stick goes idle.
		bool panWithShift = GamePad.GetButton(GamePad.BUTTON_CAMERA_PAN);
		EnterCameraPan();
		return StartCoroutine(StepPanCamera(panWithShift));
	}
	
	IEnumerator StepPanCamera(bool panWithShift)
	{
		if (current.player != null)
			current.player.StopAllActions();

		float panSpeed = 14f;
		float timer = 0f;
		Vector3 point = camera.body.position;
		camera.BeginControlCamera();
		while (true)
		{
			if ((GamePad.level & GamePad.LEVEL_CAMERA_PAN) <= 0)
				break;

			float dt = Time.deltaTime;
			float camX = 0f, camY = 0f;
			if (panWithShift)
			{
				if (! GamePad.GetButton(GamePad.BUTTON_CAMERA_PAN))
					break;
				camX = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL);
				camY = GamePad.GetAxis(GamePad.AXIS_VERTICAL);
			} else {
				if (timer > 0.2f)
					break;
				timer += dt;
				camX = GamePad.GetAxis(GamePad.AXIS_CAMERA_X);
				camY = GamePad.GetAxis(GamePad.AXIS_CAMERA_Y);
			}
			if (camX != 0f || camY != 0f)
			{
				point = camera.body.position;
				// Speed is 30 % base plus 70 % of the axis, times 14 per second: full tilt moves
				// 14 units/s, half tilt (0.3 + 0.35) x 14 = 9.1, and the smallest tilt about 4.2.
				if (camX < 0f)
					point.x += (-0.3f + camX * 0.7f) * panSpeed * dt;
				else if (camX > 0f)
					point.x += (+0.3f + camX * 0.7f) * panSpeed * dt;
				if (camY < 0f)
					point.y += (-0.3f + camY * 0.7f) * panSpeed * dt;
				else if (camY > 0f)
					point.y += (+0.3f + camY * 0.7f) * panSpeed * dt;
				timer = 0f;
				// The camera may clamp the point, and the clamped result is kept.
				point = camera.WarpToPoint(point);
			}
			yield return null;
		}
		ExitCameraPan();
	}

	private IEnumerator StepShowPause(int boothIndex)
	{
		// Waits a frame so the press that opened pause does not also reach the booth, then dims
		// the screen to 0.7 while the booth is shown.
		yield return null;
		EnterPause();
		current.curtain.FadeTo(0.7f, 0.2f);
		yield return null;
		yield return pause.ShowPauseBooth(boothIndex);
		current.curtain.FadeTo(0f, 0.2f);
		ExitPause();
		yield return null;
		mOuyaNeedPause = false;
		mState = STATE_PLAY;
	}
	
	public void TakeScreenshot()
	{
		string pictureFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
		// The backslashes make "at" literal text in the timestamp.
		string timeStamp = System.DateTime.Now.ToString("yyyy-MM-dd \\a\\t hh.mm.ss tt");
		string format = string.Format("{0}/SoManyMe {1}.png", pictureFolder, timeStamp);
		// If the name is taken, it tries " (2)" up to " (16)" with the same timestamp.
		for (int count = 1; count < 16; ++count) {
			if (!System.IO.File.Exists(format)) {
				break;
			}
			format = string.Format("{0}/SoManyMe {1} ({2}).png", pictureFolder, timeStamp, count + 1);
		}
		Debug.Log(String.Format("world:screenshot {0}", format));
		Application.CaptureScreenshot(format, 1);
	}
	
	public bool IsPausing()
	{
		return Time.timeScale < 0.01f;
	}

	public IEnumerator StepLateTakeScreenshot()
	{
		// Waits for the end of the frame so the capture includes the rendered frame, then flashes
		// the curtain white and fades it out over 0.8 s.
		yield return new WaitForEndOfFrame();
		TakeScreenshot();
		yield return null;
		yield return null;
		yield return null;
		Color color = curtain.GetColor();
		curtain.SetColor(Color.white);
		yield return curtain.FadeTo(0f, 0.8f);
		curtain.SetColor(color);
	}

	public void PlaySound(AudioClip clip, float volume)
	{
		// Shares one AudioSource, so a new clip cuts off the one playing; volume is scaled by the
		// pool's volume factor.
		sound.clip = clip;
		sound.volume = volume * audioPool.volumeFactor;
		sound.Play();
	}

	public void PlayVoice(AudioClip clip)
	{
		PlaySound(clip, 0.8f);
	}
	
	public void PlayVoice(SFX sfx)
	{
		uiSound.PlaySound(sfx);
	}

	public void StopFargoManualControls()
	{
		for (int i = mFargos.Count - 1; i >= 0; --i)
		{
			Fargo fargo = mFargos[i];
			fargo.StopManualControl();
		}
	}

	public void RestoreFargoControls()
	{
		StopFargoManualControls();
		ResetFargoTimeline();
		if (fargo != null)
			fargo.ForceIdleLog();
	}

	public Fargo FindFargo(int characterKey)
	{
		// Searches from the back, so with duplicate character keys the last match is returned.
		for (int i = mFargos.Count - 1; i >= 0; --i)
		{
			Fargo fargo = mFargos[i];
			if (fargo.characterKey == characterKey)
			{
				return fargo;
			}
		}
		return null;
	}

	public Coroutine WaitForFargo(int characterKey)
	{
		return StartCoroutine(StepWaitForFargo(characterKey));
	}
	
	/// <summary>
	/// Polls once per frame until a Fargo with that character key is in the list.
	/// </summary>
	IEnumerator StepWaitForFargo(int characterKey)
	{
		while (true)
		{
			for (int i = mFargos.Count - 1; i >= 0; --i)
			{
				Fargo fargo = mFargos[i];
				if (fargo.characterKey == characterKey)
				{
					yield break;
				}
			}
			yield return null;
		}
	}

	public void ExitRoom(Room room)
	{
		// Leaving any room falls back to the level's fallback room, or else clears the camera
		// locks and room bounds.
		if (LevelAttributes.current.fallbackRoom != null)
		{
			EnterRoom(LevelAttributes.current.fallbackRoom);
		} else {
			camera.ResetLock();
			camera.SetRoomBounds(new Rect(0, 0, 0, 0));
		}
	}

	public void EnterRoom(Room room)
	{
		camera.SetRoomBounds(room.bounds);
		camera.SetLockX(room.lockX);
		camera.SetLockY(room.lockY);
		if (room.fullWidth || room.fullHeight)
		{
			// Camera size is half the visible height. Height fit uses bounds.height / 2; width fit
			// converts width to height by screen aspect, so 32 wide on 1280x720 gives 16 x 720 /
			// 1280 = 9; fitting both takes the larger.
			if (room.fullWidth && room.fullHeight)
				camera.targetSize = Mathf.Max(room.bounds.height, room.bounds.width / Screen.width * Screen.height) / 2f;
			else if (room.fullHeight)
				camera.targetSize = room.bounds.height / 2f;
			else if (room.fullWidth)
				camera.targetSize = room.bounds.width / 2f / Screen.width * Screen.height;
		} else {
			camera.targetSize = 0;
		}
	}

	public ButtonTrigger buttonTrigger
	{
		get
		{
			// A trigger counts only within 0.1 s of its last SetButtonTrigger and while it is
			// enabled, so triggers must set it every frame to stay shown.
			if (Time.time > mButtonTimer)
				return null;
			if (mButtonTrigger != null && !mButtonTrigger.enabled)
				return null;
			return mButtonTrigger;
		}
	}

	public bool IsShowingActionButton()
	{
		return Time.time <= mButtonTimer;
	}

	public void ClearButtonTrigger()
	{
		mButtonTrigger = null;
	}

	public void SetButtonTrigger(ButtonTrigger trigger)
	{
		float now = Time.time;
		// Within the open window, an enabled trigger of higher priority keeps its place against a
		// different one; otherwise the new trigger takes over and the window is renewed.
		if (now <= mButtonTimer && mButtonPriority > trigger.priority && mButtonTrigger != null && mButtonTrigger != trigger && (mButtonTrigger == null || mButtonTrigger.enabled))
			return;
		mButtonTimer = now + 0.1f;
		mButtonPriority = trigger.priority;
		mButtonTrigger = trigger;
		if (trigger != null && trigger.enabled)
			actionButton.Show(0.1f);
	}

	public void OuyaMenuButtonUp()
	{
		// During play the press is only flagged and Update opens the menu; during pause it cancels
		// the pause booth.
		if (mState == STATE_PLAY) 
		{
			mOuyaNeedPause = true;
		}
		else if (mState == STATE_PAUSE)
		{
			current.pause.CancelPause();
		}
	}
	
	public void OuyaMenuAppearing()
	{
		if (mState == STATE_PLAY)
		{
		}
	}

	public void QuitGame()
	{
		SteamGameObject.Shutdown();
		// Web player builds tell the page through an external call; other platforms quit the
		// application.
		if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.NaCl) {
			Application.ExternalCall("OnGameQuit");
		} else {
			Application.Quit();
		}
	}
}
