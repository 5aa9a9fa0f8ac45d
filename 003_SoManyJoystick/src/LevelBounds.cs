using UnityEngine;

// This script requires the car object to have a Rigidbody component attached and pass through a
// trigger that has this script attached. This will call ResetLevel() on the car's control 
// script if it leaves the trigger.
public class LevelBounds : MonoBehaviour
{
	// We need a link to the car script so that we can call ResetLevel() on it when needed
	
	public Car hero;
	

	// Initialisation
	public void Start()
	{

		hero = GameObject.Find("Car").GetComponent(typeof(Car)) as Car;

	}
	
	public void OnTriggerEnter()
	{
		hero.insideBoundsCount += 1;
	}
	
	/// <summary>
	/// The counter spans every bounds trigger the car is inside, so overlapping areas don't reset
	/// the level; only leaving the last one does.
	/// </summary>
	public void OnTriggerExit()
	{
		hero.insideBoundsCount -= 1;

		if (hero.insideBoundsCount <= 0)
		{
			hero.ResetLevel();
		}
		
	}
}
