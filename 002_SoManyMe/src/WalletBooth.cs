/*
 * Pops up the coin count and keeps it in step with the profile: while shownCoins lags coins it
 * slides in, follows every change, and slides out after timeout seconds with no change. If coins
 * change during the one-second slide-out it slides in again; otherwise the booth deactivates.
 */
using System.Collections;
using UnityEngine;
using SoManyMe;

public class WalletBooth : MonoBehaviour {
	public Transform prefix;
	public UILabel label;
	public Transform labelBody;
	public float timeout = 5;
	
	public Animation clip;
	public Transform panel;

	void SetMoney(int amount) {
		// Amounts below 10 get a leading zero, e.g. 7 becomes 07, and larger ones are
		// digit-grouped.
		var amountString = amount < 10 ? string.Format("0{0}", amount) : string.Format("{0:n0}", amount);
		label.text = string.Format(Localized.Text("x{0}", "Number of Coins"), amountString);
		
		var position = labelBody.localPosition;
		// Places the prefix left of the label by the label's scaled width.
		position.x = labelBody.localPosition.x - label.relativeSize.x * labelBody.localScale.x;
		
		prefix.localPosition = position;
	}
	
	public Coroutine ShowWallet() {
		panel.localScale = Vector3.zero;
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepShowWallet());
	}
	
	IEnumerator StepShowWallet() {
		SetMoney(Preference.profile.shownCoins);
		
		while (Preference.profile.shownCoins != Preference.profile.coins) {
			clip.Play("wallet-in");
			yield return new WaitForSeconds(0.2f);

			var lastAmount = Preference.profile.shownCoins;
			
			float timer = 0;
			while (true) {
				float deltaTime = Time.deltaTime;

				var amount = Preference.profile.coins;
				if (amount != lastAmount) {
					timer = 0;
					Preference.profile.shownCoins = amount;
					SetMoney(amount);
					lastAmount = amount;
				} else {
					timer += deltaTime;
					if (timer > timeout) {
						break;
					}
				}

				yield return null;
			}
		
			clip.Play("wallet-out");
			
			timer = 0;
			while (timer < 1) {
				if (Preference.profile.shownCoins != Preference.profile.coins) break;
				
				timer += Time.deltaTime;
				yield return null;
			}
		}
		
		SMMTools.SetActive(gameObject, false);
	}
}
