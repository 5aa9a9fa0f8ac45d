/*
 * Runs the volcano entrance's two key gates. Start restores saved progress, opening each gate
 * whose story is earned and placing its key card. StepPlay reads which volcano keys are in
 * inventory and opens the gates the player can now pass. It then records the gate stories and the
 * final-chapter score and commits the profile. The debug flag skips the restore and the saving and
 * acts as if both keys were held.
 */
using UnityEngine;
using System.Collections;

public class VolcanoEntranceScene : ChatScene
{
	/// <summary>
	/// When true, Start restores nothing, StepPlay always takes the first branch with two keys, and
	/// no progress is saved.
	/// </summary>
	public bool debug = false;

    public LavaEntrance entrance;
    public Keycard firstKey;
    public Keycard secondKey;

    public GameObject complain1;
    public GameObject complain2;

    public SFX fireworkSound;
    public SFX openGateSound;
    public SFXSet sound;

    void Start()
    {
        if (!debug)
        {
            if (SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.VOLCANO_GATE))            
            {
                SMMTools.SetActive(firstKey.gameObject, true);
                SMMTools.SetActive(complain1, false);
                entrance.gate1.OpenGate();
                firstKey.PlaceKey(entrance.gate1.keyTrigger.placeholder, false);
            }

            if (SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.VOLCANO_GATE_2))
            {
                SMMTools.SetActive(secondKey.gameObject, true);
                SMMTools.SetActive(complain2, false);
                entrance.gate2.OpenGate();
                secondKey.PlaceKey(entrance.gate2.keyTrigger.placeholder, false);
            }
        }
    }

    public override IEnumerator StepPlay()
    {
        // Artifact status is a set of bit flags; masking with IN_INVENTORY and testing for > 0
        // checks only that bit.
        bool hasKey1 = (SoManyMe.Preference.profile.GetArtifactStatus(SoManyMe.Artifact.VOLCANO_KEY) & (int)(SoManyMe.Artifact.IN_INVENTORY)) > 0;
        bool hasKey2 = (SoManyMe.Preference.profile.GetArtifactStatus(SoManyMe.Artifact.VOLCANO_KEY_2) & (int)(SoManyMe.Artifact.IN_INVENTORY)) > 0;

        // Gives 0, 1 or 2 keys, counting neither key as specific to either gate.
        int totalKeys = (hasKey1 ? 1 : 0) + (hasKey2 ? 1 : 0);

        if (debug)
        {
            totalKeys = 2;
        }

        // case 1: first trigger passage
        if (debug || !SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.VOLCANO_GATE))
        {
            if (totalKeys >= 2)
            {
                SMMTools.SetActive(complain1, false);
                SMMTools.SetActive(complain2, false);

                ChatBooth chat = World.current.chat;
                yield return chat.BeginScene(null);

                yield return StartCoroutine(StepOpenBothGates());

				if (!debug)
				{

	                SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.VOLCANO_GATE);
	                SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.VOLCANO_GATE_2);
	                // The score is 2 once both gates are open and 1 after only the first.
	                SoManyMe.Preference.profile.ReportAchievementScore(SoManyMe.Achievement.SCORE_FINAL_CHAPTER, 2);
	                SoManyMe.Preference.profile.Commit();
				}

                // EndScene is not awaited, so StepPlay finishes without waiting for the scene to
                // close.
                chat.EndScene();
            }
            else if (totalKeys >= 1)
            {
                SMMTools.SetActive(complain1, false);

                ChatBooth chat = World.current.chat;
                yield return chat.BeginScene(null);

                yield return StartCoroutine(StepOpenFirstGate());

				if (!debug)
				{

	                SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.VOLCANO_GATE);
	                SoManyMe.Preference.profile.ReportAchievementScore(SoManyMe.Achievement.SCORE_FINAL_CHAPTER, 1);
	                SoManyMe.Preference.profile.Commit();
				}

                chat.EndScene();
            }
        }

        // case 2: second trigger passage
		else if (!SoManyMe.Preference.profile.HasEarnStory(SoManyMe.Story.VOLCANO_GATE_2) && totalKeys >= 2)
        {
            SMMTools.SetActive(complain1, false);
            SMMTools.SetActive(complain2, false);

            ChatBooth chat = World.current.chat;
            yield return chat.BeginScene(null);

            yield return StartCoroutine(StepOpenSecondGate());

			if (!debug)
			{

	            SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.VOLCANO_GATE_2);
	            SoManyMe.Preference.profile.ReportAchievementScore(SoManyMe.Achievement.SCORE_FINAL_CHAPTER, 2);
	            SoManyMe.Preference.profile.Commit();
			}

            chat.EndScene();
        }
    }

    IEnumerator StepOpenBothGates()
    {
        // The gates open one after the other; the second walk starts only after the first gate's
        // sequence ends.
        yield return StartCoroutine(StepOpenFirstGate());
        yield return StartCoroutine(StepOpenSecondGate());
    }

    /// <summary>
    /// The player stops 5 units left of the key slot and the card appears there. The block is
    /// removed, then the player walks onto the slot and the key from ReleaseKey is placed in it.
    /// Fireworks play, the player walks to the gate's centre and the gate opens; manual control
    /// ends last.
    /// </summary>
    IEnumerator StepOpenFirstGate()
    {
        LavaEntranceGate gate = entrance.gate1;
        Keycard card = firstKey;

        // Walk to key trigger
        Fargo player = World.current.fargo;
        player.StartManualControl();
        yield return player.WalkTo(gate.keyTrigger.placeholder.position.x - 5);

        // Unparenting frees the card from its previous holder before it is moved to the player.
        card.body.parent = null;
        card.body.position = player.body.position;
        SMMTools.SetActive(card.gameObject, true);
        yield return new WaitForSeconds(1);

        // Hide one of the block entrances
        SMMTools.SetActive(gate.block, false);

        // insert key and walk it to insert place
        yield return player.WalkTo(gate.keyTrigger.placeholder.position.x);
        player.ReleaseKey().PlaceKey(gate.keyTrigger.placeholder);

        World.current.SpawnAgent(Family.FX_FIREWORK, gate.keyTrigger.placeholder.position, Quaternion.identity);
        sound.Play(fireworkSound);

        // Walk to the midle of gate
        yield return player.WalkTo(gate.body.position.x);
        player.FaceRight();

        // Hide gate
        gate.OpenGate();

        sound.Play(openGateSound);
        sound.RemoveAllSources(2f);
        
        yield return new WaitForSeconds(0.5f);
        player.StopManualControl();
    }

    /// <summary>
    /// The same steps as StepOpenFirstGate, applied to the second gate, with a 1 s final wait
    /// instead of 0.5 s.
    /// </summary>
    IEnumerator StepOpenSecondGate()
    {
        LavaEntranceGate gate = entrance.gate2;
        Keycard card = secondKey;

        // Walk to key trigger
        Fargo player = World.current.fargo;
        player.StartManualControl();
        yield return player.WalkTo(gate.keyTrigger.placeholder.position.x - 5);

        card.body.parent = null;
        card.body.position = player.body.position;
        SMMTools.SetActive(card.gameObject, true);
        yield return new WaitForSeconds(1);

        // Hide one of the block entrances
        SMMTools.SetActive(gate.block, false);

        // insert key and walk it to insert place
        yield return player.WalkTo(gate.keyTrigger.placeholder.position.x);
        player.ReleaseKey().PlaceKey(gate.keyTrigger.placeholder);

        World.current.SpawnAgent(Family.FX_FIREWORK, gate.keyTrigger.placeholder.position, Quaternion.identity);
        sound.Play(fireworkSound);

        // Walk to the midle of gate
        yield return player.WalkTo(gate.body.position.x);
        player.FaceRight();

        // Hide gate
        gate.OpenGate();

        sound.Play(openGateSound);
        sound.RemoveAllSources(2f);
        
        yield return new WaitForSeconds(1f);
        player.StopManualControl();
    }    
}
