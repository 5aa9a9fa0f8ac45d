/*
 * Plays a reunion cutscene: Flora walks in, talks with Filo, then leaves. Start records where
 * Flora was placed and despawns her, so she is absent until the scene runs. StepPlay respawns her
 * at that point, scripts the camera, movement and dialogue, then despawns her again and restores
 * fargo controls. OnSkipScene stops the script and does the same cleanup, despawning Flora only if
 * she is still present. Both paths release sound sources with RemoveAllSources(2).
 */
using UnityEngine;
using System.Collections;

public class FloraReunitedScene : ChatScene {
	
	public Transform focusTarget;
	public Transform focusTarget2;
	public Transform stopPosition;
	public Transform stopPositionFlora;
	
	public Flora flora;
	/// <summary>
	/// Flora's placed position, captured in Start and later used as her spawn point when the scene
	/// plays.
	/// </summary>
	private Vector3 mFloraPoint;
	
	public SFX marimbaSound;
	public SFX floraGoneSound;
	
	public FiloVoice filoVoice;
	public FloraVoice floraVoice;
	
	public SFXSet sound;
	
	private void Start() {
		if (flora != null) {
			// The position is read before DespawnAgent, because the body is gone afterwards.
			mFloraPoint = flora.body.position;
			World.current.DespawnAgent(flora);
			flora = null;
		}
	}
	
	public override IEnumerator StepPlay() {
		ChatBooth chat = World.current.chat;
		Camcorder camera = World.camera;
		
		yield return chat.BeginScene(this);
		
		// After Start the field is null, so Flora is normally spawned here. The check avoids
		// spawning a second Flora if one is still assigned.
		if (flora == null) {
			flora = World.current.SpawnAgent(Family.FLORA,
											 mFloraPoint,
											 Quaternion.identity) as Flora;
		}
		flora.StartManualControl();
		
		camera.FlyTo(focusTarget, 1.0f);
		yield return new WaitForSeconds(0.5f);
		
		Fargo filo = World.current.FindFargo(SoManyMe.Character.FILO);
		World.current.ChangeFargoLeader(filo);
		// Filo must reach stopPosition before the reaction beat, so this walk is yielded.
		yield return filo.WalkTo(stopPosition.position.x);
		yield return new WaitForSeconds(0.5f);
		
		World.current.PlayVoice(filoVoice.curious);
		World.current.SpawnEmoticon(Family.EMOTICON_PANIC, filo);
		filo.FaceTo(new Vector3(-40, 0, 0));
		
		camera.FlyTo(focusTarget2, 2.0f);
		
		// play marimba sound
		sound.Play(marimbaSound);
		// The marimba starts with Flora's entrance, and the dialogue waits until she reaches
		// stopPositionFlora.
		yield return flora.WalkTo(stopPositionFlora.position.x);
		
		ChatCharacter girlChat = chat.SpawnChatCharacter(SoManyMe.Character.FLORA, ChatAnchor.BottomLeft);
		yield return girlChat.Say(Localized.Text("[green]Folo[-] [green]FOLO[-]!!! Oh, [green]Folo[-].\nI'm so glad you're alright!"),
								  floraVoice.hello);
		// The first jump is awaited. The second is not, so her portrait hides while she is still
		// in the air.
		yield return flora.Jump();
		flora.Jump();
		girlChat.HideCharacter();
		
		ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO, ChatAnchor.BottomRight);
		yield return filoChat.Say(Localized.Text("[purple]Flora[-]?!\n" +
												 "What are you doing here?\n" +
												 "And it's [green]Filo[-], actually."),
								  filoVoice.mischief);
		filoChat.HideCharacter();
		yield return girlChat.Say(Localized.Text("Oh, yes, of course.\nI was nearby when I heard the commotion."));
		yield return girlChat.Say(Localized.Text("I came running and who should I see? None other than my rescuer!"),
								  floraVoice.happy);
		yield return girlChat.Say(Localized.Text("My green knight being set upon by those brutes."));
		yield return girlChat.Say(Localized.Text("What on earth did you do to provoke such an attack?"),
								  floraVoice.curious2);
		girlChat.HideCharacter();
		yield return filoChat.Say(Localized.Text("I wish I knew.\nHe did say something about [red]'the Commander'[-] though."),
								  filoVoice.regret);
		filoChat.HideCharacter();
		yield return girlChat.Say(Localized.Text("Well, you've done it now.\n[red]Cloud-9[-] runs this whole area."));
		yield return girlChat.Say(Localized.Text("You'd better get going before more of them show up. Hurry!"),
								  floraVoice.glad);
		girlChat.HideCharacter();
		sound.Play(floraGoneSound);
		// Flora must finish walking to x 1 before she is despawned, so her exit stays visible.
		yield return flora.WalkTo(1);
		
		flora.StopManualControl();
		World.current.DespawnAgent(flora);
		// Clearing the field tells OnSkipScene and any later StepPlay that Flora no longer exists.
		flora = null;
		
		girlChat.HideCharacter();
		yield return filoChat.HideCharacter();
		
		camera.Resume();
		// Controls are restored and sounds released only after EndScene finishes.
		yield return chat.EndScene();
		
		World.current.RestoreFargoControls();
		sound.RemoveAllSources(2);
	}
	
	/// <summary>
	/// This path can run at any point in StepPlay. The null check covers both a skip before Flora
	/// spawns and one after she has already been despawned.
	/// </summary>
	public override void OnSkipScene() {
		StopAllCoroutines();
		base.OnSkipScene();
		
		sound.RemoveAllSources(2);
		World.camera.Resume();
		World.current.RestoreFargoControls();
		
		if (flora != null) {
			flora.StopManualControl();
			World.current.DespawnAgent(flora);
			flora = null;
		}
	}
}
