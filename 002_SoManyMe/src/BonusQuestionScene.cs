/*
 * Runs the bonus quiz. Entering a new BonusQuestionController makes it current, enters its room
 * and loads a question. Tag 0 gets a fixed two-choice question, and other tags get a random
 * question not yet asked. The labels are filled, the matching correct or wrong objects are shown,
 * and the labels fade in. LateUpdate keeps the labels over the controller's world anchor points.
 * Level reset hides the UI and forgets which questions were asked.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BonusQuestionScene : MonoBehaviour, IResettable {
	const int CHOICE_A = 0;
	const int CHOICE_B = 1;
	const int CHOICE_C = 2;

	public BonusQuestionController[] controllers;
	/// <summary>
	/// The controller whose question is shown. SetCurrentQuestion reads it, so it must be set
	/// before LoadQuestion runs.
	/// </summary>
	BonusQuestionController mController;

	public Camera uiCamera;
	public UILabel questionLabel;
	public UILabel[] choiceLabels;
	public Transform questionLabelBody;
	public Transform[] choiceLabelBodies;

	public SFX correctSound;
	public SFXSet sound;

	/// <summary>
	/// Ids already used in this level. Only the keys matter, and OnResetLevel clears them.
	/// </summary>
	Dictionary<int, bool> mAskedQuestionIds;

	void Awake() {
		mAskedQuestionIds = new Dictionary<int, bool>();
		World.current.AddResettable(this);
	}

	void LoadQuestion(int questionTag) {
		if (questionTag == 0) {
			// The third choice is null, so SetCurrentQuestion hides the third label.
			SetCurrentQuestion("Who are you?", "I'm Fibo.", "Filo is me.", null, CHOICE_B);
		} else {
			// Must match the number of cases below. GetUniqueQuestionId returns ids from 0 to
			// questionSize - 1.
			int questionSize = 12;
			int questionId = GetUniqueQuestionId(questionSize);

			switch (questionId) {
			case 0:
				SetCurrentQuestion(Localized.Text("What is your mission?"),
				                   Localized.Text("Catch a butterfly"),
				                   Localized.Text("Save the world"),
				                   Localized.Text("Destroy the Cloud-9"),
				                   CHOICE_B);
				break;
			case 1:
				SetCurrentQuestion(Localized.Text(" Who is the smartest?"),
				                   Localized.Text("Brainy"),
				                   Localized.Text("Me Too"),
				                   Localized.Text("Sturdy"),
				                   CHOICE_A);
				break;
			case 2:
				SetCurrentQuestion(Localized.Text("Where did you first meet Flora?"),
				                   Localized.Text("The river"),
				                   Localized.Text("The cliff"),
				                   Localized.Text("The cave"),
				                   CHOICE_C);
				break;
			case 3:
				SetCurrentQuestion(Localized.Text("What is Fume-Bloom's fav?"),
				                   Localized.Text("Plumberry"),
				                   Localized.Text("Rashberry"),
				                   Localized.Text("Zombie"),
				                   CHOICE_A);
				break;
			case 4:
				SetCurrentQuestion(Localized.Text("Who is the heaviest?"),
				                   Localized.Text("Jellosaur"),
				                   Localized.Text("Jellophant"),
				                   Localized.Text("BalloonBird"),
				                   CHOICE_B);
				break;

			case 5:
				SetCurrentQuestion(Localized.Text("How many stomps does it take to kill an enemy?"),
				                   Localized.Text("3"),
				                   Localized.Text("4"),
				                   Localized.Text("5"),
				                   CHOICE_A);
				break;
			case 6:
				SetCurrentQuestion(Localized.Text("How many dogs are there in Forest VII?"),
				                   Localized.Text("3"),
				                   Localized.Text("4"),
				                   Localized.Text("5"),
				                   CHOICE_A);
				break;
			case 7:
				SetCurrentQuestion(Localized.Text("What is the name of the Blacksmith?"),
				                   Localized.Text("Rahtok"),
				                   Localized.Text("Rothar"),
				                   Localized.Text("Roktarh"),
				                   CHOICE_C);
				break;
			case 8:
				SetCurrentQuestion(Localized.Text("Who has a mouth?"),
				                   Localized.Text("Mr. Franky"),
				                   Localized.Text("Afro Filo"),
				                   Localized.Text("Mr. Amazing"),
				                   CHOICE_C);
				break;
			case 9:
				SetCurrentQuestion(Localized.Text("Who has ears?"),
				                   Localized.Text("Mr. Amazing"),
				                   Localized.Text("Ferret Trick"),
				                   Localized.Text("Nin nin nin"),
				                   CHOICE_B);
				break;
			case 10:
				SetCurrentQuestion(Localized.Text("Where are you now?"),
				                   Localized.Text("Chrono Castle V"),
				                   Localized.Text("Chrono Castle VII"),
				                   Localized.Text("Chrono Castle X"),
				                   CHOICE_C);
				break;
			case 11:
				SetCurrentQuestion(Localized.Text("How many tentacles does Doom-bloom have?"),
				                   Localized.Text("4"),
				                   Localized.Text("5"),
				                   Localized.Text("6"),
				                   CHOICE_A);
				break;
			}
		}
	}

	public void OnCorrectAnswerTrigger(BonusCorrectAnswerTrigger sender) {
		World.current.SpawnAgent(Family.FX_FIREWORK, World.current.player.body.position, Quaternion.identity);
		sound.Play(correctSound);
	}

	public void OnQuestionTrigger(BonusQuestionController sender) {
		// Entering the current controller again does nothing, so a question is reloaded only when
		// a different controller is entered.
		if (mController == sender) {
			return;
		}
		mController = sender;
		World.current.EnterRoom(mController.room);

		LoadQuestion(sender.questionTag);
		// Labels go back to alpha 0 before the fade starts, so each one fades up from invisible.
		HideUI();
		StartCoroutine(StepShowUI());
	}

	void HideUI() {
		// Always clears the first three choice labels, whatever the length of choiceLabels.
		int size = 1 + 2;
		questionLabel.alpha = 0f;
		for (int i = size - 1; i >= 0; --i) {
			choiceLabels[i].alpha = 0f;
		}
	}

	IEnumerator StepFadeUp(UILabel label) {
		float timer = 0f;
		while (true) {
			// The timer advances before progress is computed, so the first frame already shows a
			// little alpha. A full fade takes 0.3 seconds.
			timer += Time.deltaTime;
			var progress = Mathf.Clamp01(timer / 0.3f);
			label.alpha = progress;
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
	}

	IEnumerator StepShowUI() {
		StartCoroutine(StepFadeUp(questionLabel));
		// The question fades in at once. The choices follow 0.2 seconds apart, so with three
		// choices the last one starts after 0.6 seconds.
		for (int i = 0; i < choiceLabels.Length; ++i) {
			yield return new WaitForSeconds(0.2f);
			StartCoroutine(StepFadeUp(choiceLabels[i]));
		}
	}

	void SetCurrentQuestion(string question, string choiceA, string choiceB, string choiceC, int correctChoice) {
		questionLabel.text = question;
		choiceLabels[CHOICE_A].text = choiceA;
		choiceLabels[CHOICE_B].text = choiceB;
		choiceLabels[CHOICE_C].text = choiceC;

		SMMTools.SetActive(questionLabel.gameObject, choiceA != null);
		SMMTools.SetActive(choiceLabels[CHOICE_A].gameObject, choiceA != null);
		SMMTools.SetActive(choiceLabels[CHOICE_B].gameObject, choiceB != null);
		SMMTools.SetActive(choiceLabels[CHOICE_C].gameObject, choiceC != null);

		// For each index i, either correctChoices[i] or wrongChoices[i] is shown, never both.
		// wrongChoices needs at least as many entries as correctChoices.
		int size = mController.correctChoices.Length;
		for (int i = size - 1; i >= 0; --i) {
			SMMTools.SetActive(mController.correctChoices[i], i == correctChoice);
			SMMTools.SetActive(mController.wrongChoices[i], i != correctChoice);
		}
	}

	Vector3 WorldToUIPoint(Vector3 worldPoint) {
		// Projects a world point to screen space with the main camera, then finds where the UI
		// camera's ray through that pixel meets the plane z = 0.
		var screenPoint = World.camera.mainCamera.WorldToScreenPoint(worldPoint);
		var ray = uiCamera.ScreenPointToRay(screenPoint);
		if (ray.origin.z != 0f && ray.direction.z != 0f) {
			// Moves along the ray until z is 0. For example, with origin z -10 and direction z 1,
			// it adds 10 times the direction.
			return ray.origin - ray.direction / ray.direction.z * ray.origin.z;
		}
		return ray.origin;
	}

	void LateUpdate() {
		if (mController != null) {
			questionLabelBody.position = WorldToUIPoint(mController.questionPoint.position);
			// Runs in LateUpdate so the labels follow the anchors after the camera has moved this
			// frame. choiceLabelBodies needs at least as many entries as answerPoints.
			for (int i = mController.answerPoints.Length - 1; i >= 0; --i) {
				choiceLabelBodies[i].position = WorldToUIPoint(mController.answerPoints[i].position);
			}
		}
	}

	int GetUniqueQuestionId(int size) {
		// If the random id was asked already, this walks forward with wraparound to the next
		// unused id. With size 12 and ids 5 and 6 used, a roll of 5 gives 7. Once every id has
		// been asked, the walk wraps fully round to the rolled id and returns it again.
		int id = Random.Range(0, size);
		if (mAskedQuestionIds.ContainsKey(id)) {
			for (int i = 0; i < size; ++i) {
				id = (id + 1) % size;
				if (!mAskedQuestionIds.ContainsKey(id)) {
					break;
				}
			}
		}
		mAskedQuestionIds[id] = true;
		return id;
	}

	public void OnResetLevel() {
		mController = null;
		// Stops the fade coroutines so no label fades back in after HideUI.
		StopAllCoroutines();
		HideUI();
		mAskedQuestionIds.Clear();
	}
}
