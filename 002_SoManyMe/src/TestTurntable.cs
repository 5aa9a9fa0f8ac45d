/*
 * Tests music playback and intro-to-loop hand-overs from GUI buttons. The song buttons go through
 * the world music player, while the two test buttons stop everything and run a coroutine that
 * plays near the end of a clip on introSource, then starts the loop clip on loopSource and
 * cross-fades between them.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Test turntable.
/// </summary>
public class TestTurntable : MonoBehaviour
{
    public Song songA;
    public Song songB;
    public Song songC;

    /// <summary>
    /// Time.time of the last button press; the label shows the seconds since then.
    /// </summary>
    float time = 0.0f;

    public AudioSource introSource;
    public AudioSource loopSource;

    /// <summary>
    /// Seconds subtracted from a clip's length to get the hand-over point in both test coroutines.
    /// </summary>
    public float duplicateDuration = 1.0f;
    public float fadeDuration = 0.5f;

    // ------------------------------------------------------------
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, 200, 400));

        if (GUILayout.Button("Song A"))
        {
            time = Time.time;
            DebugSong(songA);
            World.music.PlaySong(songA);
        }
        else if (GUILayout.Button("Song B"))
        {
            time = Time.time;
            DebugSong(songB);
            World.music.PlaySong(songB);
        }
        else if (GUILayout.Button("Song C"))
        {
            time = Time.time;
            DebugSong(songC);
            World.music.PlaySong(songC);
        }
        else if (GUILayout.Button("Fade Out"))
        {
            time = Time.time;
            World.music.FadeOut();            
        }
        else if (GUILayout.Button("Stop"))
        {
            time = Time.time;
            introSource.Stop();
            loopSource.Stop();
            World.music.StopSong();
        }
        else if (GUILayout.Button("Test Intro A"))
        {
            time = Time.time;
            introSource.Stop();
            loopSource.Stop();
            World.music.StopSong();
            // Stopping all coroutines also ends fades still running from an earlier test.
            StopAllCoroutines();
            StartCoroutine( StepTestIntro(songA) );
        }
        else if (GUILayout.Button("Test Loop A"))
        {
            time = Time.time;
            introSource.Stop();
            loopSource.Stop();
            World.music.StopSong();
            StopAllCoroutines();
            StartCoroutine( StepTestLoop(songA) );
        }

        GUILayout.Label("time: " + (Time.time - time));
        // Volume from 0 to 1 shown as a percent with two decimals, e.g. 0.5 shows as 50.00%.
        GUILayout.Label(string.Format("intro: {0:n2}%", introSource.volume * 100));
        GUILayout.Label(string.Format("loop: {0:n2}%", loopSource.volume * 100));

        GUILayout.EndArea();
    }


    // ------------------------------------------------------------
    private void DebugSong(Song song)
    {
        // Logs nothing when the song has no loop clip; a missing intro is logged as length 0.
        if (song.introClip == null && song.clip != null)
        {
            Debug.Log("song:intro:0  clip:" + song.clip.length);
        }
        else if (song.introClip != null && song.clip != null)
        {
            Debug.Log("song:intro:" + song.introClip.length + "  clip:" + song.clip.length);
        }
    }


    // ------------------------------------------------------------
    public IEnumerator StepTestIntro(Song song)
    {
        // mute all
        introSource.Stop();
        loopSource.Stop();
        introSource.volume = 0;
        loopSource.volume = 0;

        // no intro at all
        if (song.introClip == null)
            yield break;

        // start, skip the duplicate duration
        float introStart = song.introClip.length - duplicateDuration;

        // pre play the intro
        float introTime = introStart - 3.0f;

        // Example: a 20 s intro with duplicateDuration 1 gives introStart 19 and introTime 16, so
        // the intro plays from 16 s for 3 s before the hand-over; a 2.5 s intro gives introStart
        // 1.5 and introTime -1.5, which is clamped here to 0.
        if (introTime <= 0)
            introTime = 0.0f;

        // play intro
        introSource.Stop();
        introSource.volume = 1.0f;
        introSource.clip = song.introClip;
        introSource.Play();
        introSource.time = introTime;

        // wait for loop
        yield return new WaitForSeconds(introStart - introTime);

        // play loop
        loopSource.Stop();
        // The loop starts silent from its beginning and is raised only by the cross-fade.
        loopSource.volume = 0.0f;
        loopSource.clip = song.clip;
        loopSource.Play();

        // cross fade
        StartCoroutine( StepFadeTo(introSource, 0.0f, fadeDuration) );
        // Neither fade is awaited, so this coroutine ends while both fades go on together.
        StartCoroutine( StepFadeTo(loopSource, 1.0f, fadeDuration) );
    }

    // ------------------------------------------------------------
    public IEnumerator StepTestLoop(Song song)
    {
        // mute all
        introSource.Stop();
        loopSource.Stop();
        introSource.volume = 0;
        loopSource.volume = 0;

        // start, skip the duplicate duration
        float loopStart = song.clip.length - duplicateDuration;

        // pre play the intro
        float time = loopStart - 3.0f;

        // This local time hides the class field, so the elapsed-time label is not touched here; it
        // clamps like introTime, e.g. a 2 s clip gives loopStart 1 and time 0.
        if (time <= 0)
            time = 0.0f;

        // play intro
        introSource.Stop();
        introSource.volume = 1.0f;
        // Both sources play song.clip, so the cross-fade tests the join from the clip's end back
        // to its start; song.clip must be set.
        introSource.clip = song.clip;
        introSource.Play();
        introSource.time = time;

        // wait for loop
        yield return new WaitForSeconds(loopStart - time);

        // play loop
        loopSource.Stop();
        loopSource.volume = 0.0f;
        loopSource.clip = song.clip;
        loopSource.Play();

        // cross fade
        StartCoroutine( StepFadeTo(introSource, 0.0f, fadeDuration) );
        StartCoroutine( StepFadeTo(loopSource, 1.0f, fadeDuration) );
    }


    // ------------------------------------------------------------
    private IEnumerator StepFadeTo(AudioSource source, float target, float sec)
    {
        // A zero or negative duration sets the target at once, so the division below never sees
        // zero.
        if (sec <= 0f)
        {
            source.volume = target;
            yield break;
        }

        float timer = 0f;
        float start = source.volume;

        while (true)
        {
            timer += Time.deltaTime;
            // Example: start 1, target 0 and sec 0.5; after 0.25 s progress is 0.5 and the volume
            // is 0.5.
            float progress = Mathf.Clamp01(timer / sec);

            source.volume = Mathf.Lerp(start, target, progress);

            // The clamp makes the last step land exactly on target before the loop exits.
            if (progress >= 1f)
                break;

            yield return null;
        }
    }

}
