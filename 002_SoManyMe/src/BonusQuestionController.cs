/*
 * Holds one question spot's choices and anchor points, and reports trigger entries to the question
 * scene.
 */
using UnityEngine;

public class BonusQuestionController : MonoBehaviour {
	public int questionTag = 0;
	public GameObject[] wrongChoices;
	public GameObject[] correctChoices;
	public Transform questionPoint;
	public Transform[] answerPoints;
	public BonusQuestionScene scene;
	public Room room;

	void OnTriggerEnter(Collider collider) {
		scene.OnQuestionTrigger(this);
	}
}
