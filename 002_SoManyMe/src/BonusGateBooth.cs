/*
 * Shows a speech-bubble booth above a bonus gate, telling either how many more friends are needed
 * to unlock its level or which of its two level coins are collected. ShowBonusGateBooth fills in
 * the labels and icons, then starts StepShowBonusGateBooth. That coroutine grows a chain of three
 * bubbles, makes the main bubble follow the gate on screen, and finally collapses them back toward
 * the gate. Each call pushes mTimeout half a second ahead, so the booth stays open only while
 * callers keep calling at least that often. mState and mShowingGate block any other gate until the
 * collapse finishes.
 */
using UnityEngine;

using SoManyMe;

public class BonusGateBooth : MonoBehaviour
{
	const int STATE_IDLE = 0;
	const int STATE_SHOWING = 1;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awoken booth.
	/// </summary>
	static public BonusGateBooth current;

	public Camera uiCamera;
	public UIRoot root;

	public GameObject bubbleRoot;
	public UISprite contentBubble;
	public UISprite smallBubble;
	public UISprite tinyBubble;

	public Transform contentBubbleBody;
	public Transform smallBubbleBody;
	public Transform tinyBubbleBody;

	public GameObject coinFound;
	public GameObject coinBlack;

	public GameObject coinFound2;
	public GameObject coinBlack2;

	public GameObject lockedCointainer;
	public GameObject unlockedCointainer;

	public UISprite egg;
	public UILabel remainCoinsLabel;
	public UILabel requiredFriendsLabel;

	public Transform requiredFriendsLabelBody;
	public Transform eggBody;

	int mState;
	BonusGate mShowingGate;
	/// <summary>
	/// Time.time at which the follow loop ends and the collapse begins.
	/// </summary>
	float mTimeout;

	void Awake()
	{
		current = this;
	}

	public void ShowBonusGateBooth( BonusGate gate )
	{
		// Runs before the early returns, so repeat calls for the gate already shown keep its booth
		// alive.
		mTimeout = Time.time + 0.5f;
		if( mShowingGate == gate )
		{
			return;
		}
		// A different gate is ignored while a booth is still showing or collapsing.
		if( mState != STATE_IDLE )
		{
			return;
		}
		mShowingGate = gate;
		int levelKey = Level.GetLevelKey( gate.levelName );
		int acquiredFriends = Preference.profile.CountAcquiredFriends();
		int requiredFriends = Level.GetRequiredFriendsToUnlockLevel( levelKey );

		if( acquiredFriends < requiredFriends )
		{
			// show friend gate
			SMMTools.SetActive( lockedCointainer, true );
			SMMTools.SetActive( unlockedCointainer, false );

			int friendCount = requiredFriends - acquiredFriends;
			requiredFriendsLabel.text = string.Format( Localized.Text( "{0} MORE" ), friendCount );

			// Centres the label and the 60-wide egg as one row with a 15-unit gap. A label 100
			// wide gives a total of 175, puts the label at x = -87.5 and the egg at -87.5 + 100 +
			// 15 = 27.5.
			float firstWidth = requiredFriendsLabel.relativeSize.x * requiredFriendsLabelBody.localScale.x;
			float em_firstWidth = 15f;
			float egg_Width = 60;
			float totalWidth = firstWidth + em_firstWidth + egg_Width;
			float x = 0;

			x = -totalWidth / 2f;
			requiredFriendsLabelBody.localPosition = new Vector3( x, 0f, 0f );
			x += firstWidth;
			x += em_firstWidth;
			eggBody.localPosition = new Vector3( x, 0f, 0f );
		}
		else
		{
			// show coin gate
			SMMTools.SetActive( lockedCointainer, false );
			SMMTools.SetActive( unlockedCointainer, true );

			// The count drives both coin slots. 0 shows two black coins and "2 Remaining!", 1
			// shows one found and one black coin, and 2 or more shows both found and "Completed!".
			int remainCoins = Preference.profile.CountAcquiredLevelCoins( levelKey );
			SMMTools.SetActive( coinFound, ( remainCoins >= 1 ) );
			SMMTools.SetActive( coinBlack, ( remainCoins < 1 ) );

			SMMTools.SetActive( coinFound2, ( remainCoins >= 2 ) );
			SMMTools.SetActive( coinBlack2, ( remainCoins < 2 ) );

			if( remainCoins == 0 )
			{
				remainCoinsLabel.text = Localized.Text( "2 Remaining!" );
			}
			else if( remainCoins == 1 )
			{
				remainCoinsLabel.text = Localized.Text( "1 Remaining!" );
			}
			else
			{
				remainCoinsLabel.text = Localized.Text( "Completed!" );
			}
		}

		mState = STATE_SHOWING;
		StartCoroutine( StepShowBonusGateBooth( gate ) );
	}

	/// <summary>
	/// Maps a world position onto the UI camera through shared viewport coordinates, so the bubble
	/// lines up with where the main camera draws that position; z is flattened to 0.
	/// </summary>
	Vector3 WorldToUIPoint( Vector3 worldPoint )
	{
		Vector3 a = World.camera.mainCamera.WorldToViewportPoint( worldPoint );
		Vector3 b = uiCamera.ViewportToWorldPoint( a );
		b.z = 0;

		return b;
	}

	System.Collections.IEnumerator StepShowBonusGateBooth( BonusGate gate )
	{
		// Two frames pass before any bubble is placed or shown.
		yield return null;
		yield return null;

		float bubbleWidth = 329f;
		float bubbleHeight = 230f;

		float bubbleX = 112;
		float bubbleY = 90;
		float bubbleHalfX = bubbleX / 2f;
		float bubbleHalfY = bubbleY / 2f;

		float bubbleAlpha = 0f;
		// Scale and alpha both ease toward 3, and each bubble uses a different slice of 0..3, so
		// the tiny, small and content bubbles appear one after another.
		float bubbleScale = 0f;

		contentBubble.alpha = 0;
		smallBubble.alpha = 0;
		tinyBubble.alpha = 0f;

		Vector3 gatePoint = gate.body.position;
		contentBubbleBody.position = WorldToUIPoint( gatePoint + Vector3.up * 3f );

		SMMTools.SetActive( bubbleRoot, true );
		do
		{
			float dt = Time.deltaTime;
			Vector3 camPoint = World.camera.body.position;

			// Anchor just above and to the right of the gate, in the bubble parent's local space;
			// the tiny bubble sits here, and the collapse later shrinks everything into it.
			Vector3 refPoint = contentBubbleBody.parent.InverseTransformPoint( WorldToUIPoint( gatePoint + Vector3.up * 3f + Vector3.right ) );
			Vector3 point = gatePoint;
			point.y += 4f;
			point.x += 1f;

			Vector3 goalPoint = contentBubbleBody.parent.InverseTransformPoint( WorldToUIPoint( point ) );
			// Bobs the goal between 50 units below and 10 above the tracked point, with a period
			// of about 6.3 seconds.
			goalPoint += ( 30f * Mathf.Sin( Time.time ) - 20f ) * Vector3.up;

			float halfActiveHeight = root.activeHeight / 2f;
			// Keeps the bubble inside 90 percent of the visible UI area. For example, activeHeight
			// 640 on a 1024x768 screen gives half sizes of 288 by 384, so x is clamped to [-328,
			// 111] and y to [-243, 103].
			float halfActiveWidth = halfActiveHeight * Screen.width / Screen.height;

			halfActiveHeight *= 0.9f;
			halfActiveWidth *= 0.9f;

			goalPoint.x = Mathf.Clamp( goalPoint.x, -halfActiveWidth + bubbleHalfX, halfActiveWidth - bubbleWidth + bubbleHalfX );
			goalPoint.y = Mathf.Clamp( goalPoint.y, -halfActiveHeight + bubbleHalfY, halfActiveHeight - bubbleHeight + bubbleHalfY );

			// lerp
			Vector3 current = contentBubbleBody.localPosition;
			bubbleScale = Mathf.Lerp( bubbleScale, 3f, 3f * dt );
			bubbleAlpha = Mathf.Lerp( bubbleAlpha, 3f, 3f * dt );
			// Frame-rate dependent easing: each frame the bubble covers 20*dt of the remaining
			// distance to the goal.
			current = Vector3.Lerp( current, goalPoint, 20f * dt );
			contentBubbleBody.localPosition = current;

			// The small bubble sits three quarters of the way from the anchor to the content
			// bubble, nudged 20 right and 20 down, forming a trail.
			smallBubbleBody.localPosition = ( refPoint + current * 3f ) / 4f + new Vector3( 20f, -20f );
			tinyBubbleBody.localPosition = refPoint;

			tinyBubble.alpha = Mathf.Clamp01( bubbleAlpha );
			smallBubble.alpha = Mathf.Clamp01( bubbleAlpha - 0.5f );
			contentBubble.alpha = Mathf.Clamp01( bubbleAlpha - 1f );

			tinyBubbleBody.localScale = Mathf.Clamp01( bubbleScale ) * Vector3.one;
			smallBubbleBody.localScale = Mathf.Clamp01( bubbleScale - 1f ) * Vector3.one;
			contentBubbleBody.localScale = Mathf.Clamp01( bubbleScale - 1.5f ) * Vector3.one;

			// Checked after the frame's updates, so the bubbles are placed at least once before
			// collapsing.
			if( Time.time >= mTimeout )
			{
				break;
			}

			yield return null;
		}
		while( true );

		float timer = 0f;
		do
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01( timer / 0.5f );

			Vector3 refPoint = contentBubbleBody.parent.InverseTransformPoint( WorldToUIPoint( gatePoint + Vector3.up * 3f + Vector3.right ) );
			// Each step lerps from the current value rather than a saved start, so the collapse
			// speeds up. After 0.5 seconds, when progress reaches 1, everything lands on the
			// anchor with zero scale.
			tinyBubbleBody.localPosition = Vector3.Lerp( tinyBubbleBody.localPosition, refPoint, progress );
			smallBubbleBody.localPosition = Vector3.Lerp( smallBubbleBody.localPosition, refPoint, progress );
			contentBubbleBody.localPosition = Vector3.Lerp( contentBubbleBody.localPosition, refPoint, progress );

			tinyBubbleBody.localScale = Vector3.Lerp( tinyBubbleBody.localScale, Vector3.zero, progress );
			smallBubbleBody.localScale = Vector3.Lerp( smallBubbleBody.localScale, Vector3.zero, progress );
			contentBubbleBody.localScale = Vector3.Lerp( contentBubbleBody.localScale, Vector3.zero, progress );

			if( progress >= 1f )
			{
				break;
			}

			yield return null;
		}
		while( true );

		// Only from here can a new gate be shown.
		mState = STATE_IDLE;
		mShowingGate = null;
		SMMTools.SetActive( bubbleRoot, false );
	}
}
