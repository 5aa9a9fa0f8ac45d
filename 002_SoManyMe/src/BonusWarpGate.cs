/*
 * Gate inside a bonus level that tracks and saves that level's coins. Its eyes light as each
 * BonusCoinItem reports a pickup, and pressing the button saves the picked coins, reports scores,
 * commits and warps into levelName. Start registers the gate for level resets, wires the button,
 * starts the looping clip and becomes the delegate of every coin. On a level reset, uncommitted
 * profile changes are reverted while the shown coin count is kept, and then the eyes and coins are
 * reset. The warp shrinks the player or each Fargo toward target and loads the level after one
 * second.
 */
using UnityEngine;
using System.Collections;

public class BonusWarpGate : MonoBehaviour, IResettable, BonusCoinItemDelegate
{
	// two coins
	public BonusCoinItem[] coins;
	public GameObject[] eyes;
	public bool saveAcquiredCoins = true;
	
	public ButtonTrigger	button;
	public float			rotateSpeed = 200;

	private bool mHasPress;

	public Transform		body;
	public Transform		target;
	public Animation		clip;
	
	private bool mOpened;

	public SFXSet			sound;
	public SFX				warpSound;
	
	public string levelName = "home";
	
	////////////////////////////////////////////////////////////////////////////////
	/// Life Cycle
	
	void Start () 
	{
		// Registration happens in Start, so World.current must already exist by the first frame.
		World.current.AddResettable(this);
		button.mOnPressButton = OnPressButton;
		ReloadClip();
		ReloadEyes();
		
		// Each coin calls back OnBonusCoinItemPickUp when picked, which redraws the eyes.
		for (int i = coins.Length - 1; i >= 0; i--) {
			coins[i].SetDelegate(this);
		}
	}

	////////////////////////////////////////////////////////////////////////////////
	/// Teleport

	IEnumerator StepFlyIn(Agent agent)
	{
		if (agent.collider != null) {
			agent.collider.enabled = false;
		}
		agent.StartManualControl();
		
		var position = agent.body.position;
		var startx = body.position.x;
		var direction = Quaternion.identity;
		var rotate = rotateSpeed;
		if (Random.value < 0.5f) {
			rotate *= -1;
		}
		
		const float kFlySpeed = 1;
		Vector3 p0 = agent.body.position;
		Vector3 p1 = target.position;
		float timer = 0;
		
		while (true)
		{
			float deltaTime = Time.deltaTime;
			timer += deltaTime;
			
			var r = Mathf.Clamp01(timer / kFlySpeed);
			position = Vector3.Lerp(p0, p1, r);
			agent.body.localScale = new Vector3(1 - r, 1 - r, 1);
			
			agent.body.position = position;
			
			direction = Quaternion.Euler(0, 0, rotate * deltaTime) * direction;
			agent.body.rotation = direction;
			
			yield return null;
		}
	}
	
	IEnumerator TeleportPlayerIn()
	{
		if (World.current.player == World.current.dragola)
		{
			StartCoroutine(StepFlyIn(World.current.dragola));
		}
		else
		{
			foreach (var item in World.current.mFargos)
			{
				StartCoroutine(StepFlyIn(item));
				
				yield return new WaitForSeconds(0.3f);
			}
		}
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// Animation
	
	public void OpenGate ()
	{
		if (mOpened) {
			return;
		}
		mOpened = true;
	}
	
	public void CloseGate ()
	{
		mOpened = false;
	}
	
	IEnumerator StepWarp ()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();

		sound.Play(warpSound);
		OpenGate();
		
		// The teleport is not awaited; the level loads after the fixed one-second wait below.
		StartCoroutine(TeleportPlayerIn());
		
		yield return new WaitForSeconds(1f);

		sound.RemoveAllSources();

		World.current.LoadLevel(levelName);
	}

	////////////////////////////////////////////////////////////////////////////////
	/// EVENT
	
	private void OnPressButton ()
	{
		if (mHasPress) 
		{
			return;
		}
		mHasPress = true;
		
		// When this is false, the press only warps and nothing is written to the profile.
		if (saveAcquiredCoins) 
		{
			AddAcquiredCoins();
			
			// Award "Specialist"
			SoManyMe.Preference.profile.ReportAchievementScore(SoManyMe.Achievement.SCORE_COLLECT_BONUS, (byte)SoManyMe.Preference.profile.CountAcquiredBonusCoins());

			// Award "Wild Bonus Hunter"
			SoManyMe.Preference.profile.ReportCompletionAchievementScore();
			
			// Commit comes after the coin pickup and both score reports, so all of them are saved
			// together.
			SoManyMe.Preference.profile.Commit();
		}
		
		StartCoroutine(StepPlay());
	}
	
	private IEnumerator StepPlay() 
	{
		yield return StartCoroutine(StepWarp());
	}

	////////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	
	public Coroutine Warp ()
	{
		// Starts the warp directly, bypassing mHasPress and coin saving.
		return StartCoroutine(StepWarp());
	}
	
	public void ReloadClip ()
	{
		clip.Stop();

		AnimationState state = clip["Default Take"];
		
		state.enabled = true;
		state.wrapMode = WrapMode.Loop;
		
		// The clip loops from wherever Play starts it; unlike BonusGate, no start phase is set.
		clip.Play("Default Take");
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// IResettable
	
	public void OnResetLevel ()
	{
		SoManyMe.Profile profile = SoManyMe.Preference.profile;
		// Only a dirty profile is reverted. shownCoins is kept around Revert so the wallet keeps
		// its displayed count before it is shown again.
		if (profile.dirty) {
			int shownCoins = SoManyMe.Preference.profile.shownCoins;
			profile.Revert();
			SoManyMe.Preference.profile.shownCoins = shownCoins;
			World.current.gui.ShowWallet();
		}
		
		ReloadEyes();
		// Every coin is reset as well, because this gate owns them through coins.
		for (int i = coins.Length - 1; i >= 0; i--) {
			coins[i].OnResetLevel();
		}
	}
	
	void AddAcquiredCoins()
	{
		int levelKey = World.current.levelKey;
		bool acquired = false;
		for (int i = coins.Length - 1; i >= 0; i--) 
		{
			BonusCoinItem item = coins[i];
			if (item.HasPicked()) 
			{
				if (SoManyMe.Preference.profile.AcquireLevelCoin(levelKey, item.coinId)) 
				{
					acquired = true;
				}
			}
		}
		// The wallet appears only if at least one AcquireLevelCoin call returned true.
		if (acquired) 
		{
			World.current.gui.ShowWallet();
		}
	}
	
	////////////////////////////////////////////////////////////////////////////////
	// Eyes
	
	void ReloadEyes () 
	{
		if (eyes == null) {
			return;
		}
		// A null or empty eyes array skips the eye update.
		if (eyes.Length <= 0) {
			return;
		}
		
		// Eyes follow this run's pickups (HasPicked), not the profile. Each is indexed by its
		// coin's coinId, so coins needs two entries and both ids must be valid eye indices.
		SMMTools.SetActive(eyes[coins[0].coinId], coins[0].HasPicked());
		SMMTools.SetActive(eyes[coins[1].coinId], coins[1].HasPicked());
	}

	////////////////////////////////////////////////////////////////////////////////
	/// BonusCoinItemDelegate
	
	public void OnBonusCoinItemPickUp (BonusCoinItem coin)
	{
		ReloadEyes();
	}
}
