/*
 * Fades the curtain from opaque to clear while the player is scripted to walk to x 31, then loads
 * the next level about three seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class Intro1 : MonoBehaviour
{
	public Curtain	curtain;

	void Awake()
	{
		curtain.SetAlpha(1);
	}

	IEnumerator Start()
	{
	    Turntable.shared.FadeOut();
	    World.current.player.StartManualControl();
	    yield return new WaitForSeconds(1f);
	    World.current.player.WalkTo(31);
	    curtain.FadeTo(0, 0.6f);
	    yield return new WaitForSeconds(2f);
	    World.current.LoadLevel("#next");
	}
}
