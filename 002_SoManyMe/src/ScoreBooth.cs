/*
 * Shows a score booth while a device's value is positive. Awake hooks OnDeviceValueChanged, which
 * starts StepShowBooth once per playback. That coroutine runs StepSwapScore alongside it to choose
 * and cycle the label texts, fades the booth in, blinks it while the device stays on, fades it
 * out, and repeats if the device turns on again. Label alpha is the product of mAlpha, from the
 * booth envelope, and mFade, from the score swapping.
 */
using UnityEngine;
using System.Collections;

public class ScoreBooth : MonoBehaviour {
	public UILabel captionLabel;
	public UILabel scoreLabel;

    public GameObject ui;

    public int bestScore;
    public int previousScore;
    public bool hasPreviousScore;
    public bool isNewRecord;

	public Device device;
	bool mPlayingClip = false;
    float mFade = 0.0f;
    float mAlpha = 0.0f;

	public void OnDeviceValueChanged(float value) {
		if (value <= 0.0f) {
			return;
		}
		if (!mPlayingClip) {
			mPlayingClip = true;
			StartCoroutine(StepShowBooth());
		}
	}

    public void ReloadAlpha() {
        // Multiplying lets the booth blink and the score text crossfade independently; either
        // value at 0 hides both labels.
        float alpha = mAlpha * mFade;
        captionLabel.alpha = alpha;
        scoreLabel.alpha = alpha;
    }

    public void Awake() {
		device.OnDeviceValueChanged = OnDeviceValueChanged;
	}

    IEnumerator StepFade(float alpha, float sec) {
        // Starts from the current mFade, so a fade that begins mid-way never jumps.
        float s = mFade;
        float timer = 0.0f;
        while (true) {
            timer += Time.deltaTime;
            float progress = Mathf.Clamp01(timer / sec);
            mFade = Mathf.Lerp(s, alpha, progress);
            if (progress >= 1.0f) {
                break;
            }
            yield return null;
        }
    }

    IEnumerator StepSwapScore() {
        // Picks one of four displays. With no previous score and no best, it shows previousScore.
        // With no previous score, it shows bestScore. A new record shows previousScore once.
        // Otherwise it alternates score and best without end, about 1.3 s each plus fades, and
        // stops after the first score if bestScore is not positive.
        if (!hasPreviousScore && bestScore <= 0) {
            scoreLabel.text = previousScore.ToString();
            captionLabel.text = Localized.Text("Score", "Bonus Score");
            yield return (StartCoroutine(StepFade(1.0f, 0.3f)));
        } else if (!hasPreviousScore) {
            scoreLabel.text = bestScore.ToString();
            captionLabel.text = Localized.Text("Best Score", "Bonus High Score");
            yield return (StartCoroutine(StepFade(1.0f, 0.3f)));
        } else if (isNewRecord) {
            scoreLabel.text = previousScore.ToString();
            captionLabel.text = Localized.Text("New Record!", "Bonus New High Score");
            yield return (StartCoroutine(StepFade(1.0f, 0.3f)));
        } else {
            mFade = 0.0f;
            while (true) {
                scoreLabel.text = previousScore.ToString();
                captionLabel.text = Localized.Text("Score");
                yield return (StartCoroutine(StepFade(1.0f, 0.3f)));
                if (bestScore <= 0) {
                    break;
                }
                yield return new WaitForSeconds(1.0f);
                yield return (StartCoroutine(StepFade(0.0f, 0.3f)));
                scoreLabel.text = bestScore.ToString();
                captionLabel.text = Localized.Text("Best Score");
                yield return (StartCoroutine(StepFade(1.0f, 0.3f)));
                yield return new WaitForSeconds(1.0f);
                yield return (StartCoroutine(StepFade(0.0f, 0.3f)));
            }
        }
    }

    IEnumerator StepShowBooth() {
		mPlayingClip = true;

        StartCoroutine(StepSwapScore());

        SMMTools.SetActive(ui, true);

		while (true) {

			float timer;

            // Wait for 0.5 sec to show the booth itself
			timer = 0.0f;
			while (true) {
                // Called every frame of the fade-in so the marker stays hidden while the booth
                // appears.
                World.current.plumbbob.Hide();
                timer += Time.deltaTime;
                float progress = Mathf.Clamp01(timer / 0.5f);
                mAlpha = Mathf.Lerp(mAlpha, 1.0f, progress);
                ReloadAlpha();
                if (progress >= 1.0f) {
                    break;
				}
				yield return null;
			}

			// Open the blink animation
			timer = 1.0f;
			while (true) {
				// Break when the device action switched off
				if (device.value <= 0.0f) {
					break;
				}
				// The timer advances at triple speed and wraps into [0,2), giving a triangle wave
				// between 0.5 and 1: timer 1 gives 1.0, 1.5 gives 0.75, and 0 gives 0.5. Starting
				// at 1 makes blinking begin at full alpha.
				timer += Time.deltaTime * 3.0f;
				if (timer >= 2.0f) {
					timer -= 2.0f;
				}
				if (timer > 1.0f) {
                    mAlpha = (2.0f - timer) / 2.0f + 0.5f;
                } else {
                    mAlpha = timer / 2.0f + 0.5f;
                }
                ReloadAlpha();
				yield return null;
			}

			// Fade the booth out over 0.5 sec
			timer = 0.0f;
			while (true) {
				timer += Time.deltaTime;
                float progress = Mathf.Clamp01(timer / 0.5f);
                mAlpha = Mathf.Lerp(mAlpha, 0.0f, progress);
                ReloadAlpha();
                if (progress >= 1.0f) {
                    break;
				}
				// Break when the device action switched on again
				if (device.value > 0.0f) {
					break;
				}
				yield return null;
			}

			// Continue blink animation
			if (device.value > 0.0f) {
				continue;
			}

			// Exit animation
			break;
		}

        SMMTools.SetActive(ui, false);

        mPlayingClip = false;

        // Also ends the endless StepSwapScore loop, so the next playback starts fresh.
        StopAllCoroutines();
	}
}
