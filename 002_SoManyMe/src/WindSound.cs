/*
 * Plays a wind ambient sound registered with `Bridge` at start, fading volume and pitch in and
 * out. The output volume is always the stored volume times a master factor, so changing the factor
 * re-applies the current volume.
 */
using UnityEngine;
using System.Collections;

public class WindSound : AmbientProxy
{
    public Transform body;
    public AudioSource audioSource;
    public float volume = 0;
    public float pitch = 0;
    public float lowestPitch = 0;
    float mPitch;
    float mVolume;
    float mVolumeFactor;
    public float fadeTime = 1;

    void Start()
    {
        Bridge.shared.AddAmbient(this);
    }

    public override void SetMasterVolumeFactor(float volumeFactor)
    {
        mVolumeFactor = volumeFactor;
        SetVolume(mVolume);
    }

    void SetVolume(float value)
    {
        mVolume = value;
        // Example: stored volume 0.8 with master factor 0.5 gives 0.4 on the source.
        audioSource.volume = mVolume * mVolumeFactor;
    }

    void SetPitch(float value)
    {
        mPitch = value;
        audioSource.pitch = value;
    }

    public override void Play()
    {
        StopAllCoroutines();
        audioSource.Play();
        
        // Fading needs a running coroutine, which an inactive object cannot start, so when
        // inactive the targets are applied at once.
        if (gameObject.activeInHierarchy) StartCoroutine(StepFadeTo(volume, pitch, fadeTime));
        else
        {
            SetPitch(pitch);
            SetVolume(volume);
        }
    }

    public override void FadeOut()
    {
        StopAllCoroutines();
        if (gameObject.activeInHierarchy) StartCoroutine(StepFadeTo(0, lowestPitch, fadeTime));
        else
        {
            SetPitch(lowestPitch);
            SetVolume(0);
            audioSource.Stop();
        }
    }

    IEnumerator StepFadeTo(float targetVolume, float targetPitch, float sec)
    {
        // The fade starts from the current stored values, so a fade cut short by another call
        // continues from where it stopped. With fadeTime 1, after 0.5 seconds both values are
        // halfway.
        float startVolume = mVolume;
        float startPitch = mPitch;
        
        float timer = 0;
        for (;;)
        {
            float dt = Time.deltaTime;
            timer += dt;
            float progress = Mathf.Clamp01(timer/sec);
            SetPitch(Mathf.Lerp(startPitch, targetPitch, progress));
            SetVolume(Mathf.Lerp(startVolume, targetVolume, progress));
            if (progress >= 1.0f) break;
            yield return null; // StepFadeTo
        }

        // A fade down to zero volume stops the source at the end, which makes `FadeOut` silence
        // it.
        if (targetVolume <= 0)
        {
            audioSource.Stop();
        }
    }

    public override void Stop()
    {
        StopAllCoroutines();
        audioSource.Stop();
        SetVolume(0);
    }
}
