/*
 * Passes every collider entering this trigger to the scene's correct-answer handler.
 */
using UnityEngine;

public class BonusCorrectAnswerTrigger : MonoBehaviour {
	public BonusQuestionScene scene;

	void OnTriggerEnter(Collider collider) {
		scene.OnCorrectAnswerTrigger(this);
	}
}
