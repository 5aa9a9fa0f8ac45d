/*
 * Ends a bonus level. When its button is pressed it saves the picked bonus coins to the profile
 * and reports achievements. It then plays a warp in which the player, or each Fargo in turn, spins
 * upward before levelName loads. Awake hands OnPressButton to the ButtonTrigger, and mHasPress
 * lets that press sequence run once per instance. StepWarp drives the cut-scene, while the fly-up
 * coroutines it starts run beside it and never finish on their own. The level-specific achievement
 * checks add a one-second pause only when a report returns true.
 */
using UnityEngine;
using System.Collections;

public class BonusEndGate : MonoBehaviour
{
	/// <summary>
	/// Only coins whose HasPicked is true at press time are saved to the profile.
	/// </summary>
	public BonusCoinItem[] coins;
	public bool saveAcquiredCoins = true;
	
	public ButtonTrigger	button;
	public float			flySpeed = 10;
	public float			rotateSpeed = 200;

	private bool mHasPress;

	public ParticleSystem	particle;
	public Transform		body;
	
	public SFXSet			sound;
	public SFX				warpSound;
	
	public string levelName = "home";

	////////////////////////////////////////////////////////////////////////////////
	/// Life Cycle
	
	// Use this for initialization
	void Awake ()
	{
		// Assigning, not adding, replaces any handler already on the button, so the button drives
		// only this gate.
		button.mOnPressButton = OnPressButton;
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// Teleport
	
	IEnumerator StepFlyUp(Agent agent)
	{
		if (agent.collider != null) {
			agent.collider.enabled = false;
		}
		agent.StartManualControl();
		
		var position = agent.body.position;
		// The agent eases toward the gate's x while climbing. A Lerp factor of 10 * deltaTime
		// closes about a sixth of the gap per frame at 60 fps.
		var startx = body.position.x;
		var direction = Quaternion.identity;
		var rotate = rotateSpeed;
		// Each call picks its own spin direction, so Fargos launched together can turn opposite
		// ways.
		if (Random.value < 0.5f) {
			rotate *= -1;
		}
		
		// There is no exit condition, so the agent keeps moving every frame for as long as this
		// coroutine keeps running.
		while (true)
		{
			float deltaTime = Time.deltaTime;
			
			position.x = Mathf.Lerp(position.x, startx, 10 * deltaTime);
			position.y += flySpeed * deltaTime;
			
			agent.body.position = position;
			
			// Rotation accumulates about z at rotateSpeed degrees per second; 200 gives a full
			// turn in 1.8 s.
			direction = Quaternion.Euler(0, 0, rotate * deltaTime) * direction;
			agent.body.rotation = direction;
			
			yield return null;
		}
	}
	
	IEnumerator TeleportPlayerUp()
	{
		int playerFamily = World.current.player.family;
		// Fargo players launch one at a time, 0.3 s apart; any other family sends only the player.
		if (playerFamily == Family.FARGO)
		{
			foreach (var item in World.current.mFargos)
			{
				StartCoroutine(StepFlyUp(item));
				
				yield return new WaitForSeconds(0.3f);
			}
		}
		else
		{
			StartCoroutine(StepFlyUp(World.current.player));
			
			if (playerFamily == Family.DRAGOLA)
			{
				// Award "Dragola Flies"
				if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.FLYING_DRAGOLA))
				{
					SoManyMe.Preference.profile.Commit();
				}
			}
		}
		
	}

	private IEnumerator StepWarp ()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();

		sound.Play(warpSound);
		particle.Play();
		
		// The fly-up is started but not awaited, so the achievement checks and the final wait
		// overlap it.
		StartCoroutine(TeleportPlayerUp());
		
		if (World.current.levelKey == SoManyMe.Level.LVL_X_12)
		{
			// Award "Beautify Coins"
			if (!World.current.hasUsedEtherizerInThisWorld)
			{
				if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.BONUS_SPIDER_SENSE))
				{
					SoManyMe.Preference.profile.Commit();
					yield return new WaitForSeconds(1);
				}
			}
		}
		else if (World.current.levelKey == SoManyMe.Level.LVL_X_11)
		{
			// Award "Bubble Defenders"
			
			BubbleCoinItem[] bubbles = FindObjectsOfType(typeof(BubbleCoinItem)) as BubbleCoinItem[];
			// This award needs no active BubbleCoinItem left in the scene.
			if (bubbles.Length <= 0)
			{
				if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.BONUS_THE_ONE))
				{
					SoManyMe.Preference.profile.Commit();
					yield return new WaitForSeconds(1);
				}
			}
		}
		else if (World.current.levelKey == SoManyMe.Level.LVL_X_10)
		{
			// Award "Second Chance"
			
			if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.BONUS_MILLIONAIRE))
			{
				SoManyMe.Preference.profile.Commit();
				yield return new WaitForSeconds(1);
			}
		}
		
		
		// This wait lets the fly-up play before the level switch; with an award granted the total
		// is two seconds.
		yield return new WaitForSeconds(1f);

		sound.RemoveAllSources();

		World.current.LoadLevel(levelName);
	}
	
	private void OnPressButton ()
	{
		if (mHasPress) {
			return;
		}
		mHasPress = true;
		
		// When this is false, the press only warps and nothing is written to the profile.
		if (saveAcquiredCoins) 
		{
			// pickup all coins
			AddAcquiredCoins();
			
			// Award "Specialist"
			SoManyMe.Preference.profile.ReportAchievementScore(SoManyMe.Achievement.SCORE_COLLECT_BONUS, (byte)SoManyMe.Preference.profile.CountAcquiredBonusCoins());
			
			// Award "Wild Bonus Hunter"
			SoManyMe.Preference.profile.ReportCompletionAchievementScore();
			
			// A single commit saves the coin pickups and both score reports made above.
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
		// Starts the warp directly, bypassing mHasPress and coin saving; callers can yield on the
		// returned Coroutine.
		return StartCoroutine(StepWarp());
	}
	
	private void AddAcquiredCoins ()
	{
		int levelKey = World.current.levelKey;
		bool acquired = false;
		for (int i = coins.Length-1; i >= 0; i--) 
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
		// The wallet is shown once if any AcquireLevelCoin call returned true, however many coins
		// were picked.
		if (acquired) 
		{
			World.current.gui.ShowWallet();
		}
	}
	
}
