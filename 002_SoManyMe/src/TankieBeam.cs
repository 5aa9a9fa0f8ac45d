/*
 * Drives a one-shot beam attack: FireOneShot activates the object and starts a coroutine that
 * grows the beam, pulses it three times, shrinks it and then deactivates the object. While the
 * beam is visible, its length comes from a sphere cast against collisionMask, so the chassis
 * stretches to wherever the beam is blocked and the footer sits at that end. All beam renderers
 * share one material, so SetAlpha fades them together. StopAllActions cancels a shot midway and
 * resets length and alpha before hiding the object.
 */
using UnityEngine;
using System.Collections;

public class TankieBeam : MonoBehaviour
{
    public Transform body;
    public Transform beam;
    public Transform chassis;
    public Transform footer;
    public Transform right;

    Material mMaterial;

    public Renderer[] beamRenderer;

    public ParticleSystem muzzleParticle;
    public ParticleSystem beamParticle;
    public Transform beamParticleBody;
    public Transform muzzleParticleBody;

    public float radius = 0.6f;
    public LayerMask collisionMask;
    public SFXSet sound;
    public SFX beamSound;

    void Awake()
    {
        // Reading .material gives a per-object copy of the first renderer's material. Assigning
        // that copy back as sharedMaterial to every renderer lets one colour change reach all of
        // them without touching the project asset.
        mMaterial = beamRenderer[0].material;
        for (int i = beamRenderer.Length - 1; i >= 0; --i)
        {
            beamRenderer[i].sharedMaterial = mMaterial;
        }

        // Starts collapsed and invisible so nothing shows before the first shot.
        SetLength(0);
        SetAlpha(0);
    }

    public void StopAllActions()
    {
        // Coroutines are stopped first so a running shot cannot set length or alpha again after
        // this reset.
        StopAllCoroutines();
        SetLength(0);
        SetAlpha(0);
        SMMTools.SetActive(gameObject, false);
    }

    float mAlpha = 1f;
    void SetAlpha(float value)
    {
        mAlpha = value;
        if (mMaterial == null)
        {
            return;
        }

        mMaterial.SetColor("_Color",
            new Color(1f, 1f, 1f, value));
    }

    /// <summary>
    /// The footer is moved to the same x the chassis is stretched to, so the end piece stays at the
    /// tip of the beam.
    /// </summary>
    void SetLength(float length)
    {
        chassis.localScale = new Vector3(length, 1, 1);
        footer.localPosition = new Vector3(length, 0, 0);
    }

    /// <summary>
    /// Sphere-casts in the z = 0 plane from body towards right. The cast starts behind the body,
    /// offset by twice the body-to-right vector, and 2 is subtracted from the hit distance while
    /// the radius is added back. Example: hit.distance 10 with radius 0.6 gives 10 - 2 + 0.6 = 8.6.
    /// With no hit the length stays 100, and a negative result is clamped to 0.
    /// </summary>
    float GetBeamLength()
    {
        RaycastHit hit;
        float length = 100f;

        Vector3 origin = body.position;
        Vector3 direction = right.position - origin;

        origin.z = 0f;
        direction.z = 0f;
        if (Physics.SphereCast(origin - 2f * direction, radius,
            direction, out hit, length + 2f, collisionMask))
        {
            length = hit.distance - 2f + radius;
        }
        if (length < 0f)
        {
            length = 0f;
        }

        lastBeamLength = length;

        return length;
    }

    /// <summary>
    /// Restarts any shot in progress from zero length and alpha. The returned Coroutine lets a
    /// caller yield until the whole shot, including the final one-second wait, has ended.
    /// </summary>
    public Coroutine FireOneShot()
    {
        StopAllCoroutines();

        if (SMMTools.GetActive(gameObject) == false)
        {
            SMMTools.SetActive(gameObject, true);
        }
        SetAlpha(0f);
        SetLength(0f);
        return StartCoroutine(StepFireOneShot());
    }

    internal float lastBeamLength;

    IEnumerator StepFireOneShot()
    {
        Vector3 right = body.right;
        beamParticle.Play(true);

        beam.localScale = new Vector3(1, 0, 1);
        sound.Play(beamSound).FadeOut(0.7f);

        float scale = 0f;
        float alpha = 0f;
        float l = 0f;
        float timer = 0f;

        // Grow phase of 0.2 s. Each frame, scale, alpha and length are lerped towards their
        // targets by the elapsed fraction, which both eases them and lands them exactly on 1 (and
        // on the current cast length) once the fraction reaches 1.
        while (true)
        {
            timer += Time.deltaTime;
            float progress = Mathf.Clamp01(timer / 0.2f);
            scale = Mathf.Lerp(scale, 1f, progress);
            alpha = Mathf.Lerp(alpha, 1f, progress);

            l = Mathf.Lerp(l, GetBeamLength(), progress);

            beam.localScale = new Vector3(1, scale, 1);
            SetLength(l);
            SetAlpha(alpha);
            if (progress >= 1f)
            {
                break;
            }

            yield return null;
        }

        muzzleParticle.Play(true);

        // Three pulses, each made of two 0.05 s halves: alpha dips from 1 to 0.7 while thickness
        // swells towards 1.1, then both return to 1. Length is re-cast every frame so the beam
        // follows obstacles.
        for (int i = 0; i < 3; ++i)
        {
            timer = 0f;
            while (true)
            {
                timer += Time.deltaTime;
                float progress = Mathf.Clamp01(timer / 0.05f);
                alpha = Mathf.Lerp(1f, 0.7f, progress);
                scale = Mathf.Lerp(scale, 1.1f, progress);
                SetAlpha(alpha);
                SetLength(GetBeamLength());
                beam.localScale = new Vector3(1, scale, 1);
                if (progress >= 1f)
                {
                    break;
                }

                yield return null;
            }

            timer = 0f;
            while (true)
            {
                timer += Time.deltaTime;
                float progress = Mathf.Clamp01(timer / 0.05f);
                alpha = Mathf.Lerp(0.7f, 1f, progress);
                scale = Mathf.Lerp(scale, 1f, progress);
                SetAlpha(alpha);
                SetLength(GetBeamLength());
                beam.localScale = new Vector3(1, scale, 1);

                if (progress >= 1f)
                {
                    break;
                }

                yield return null;
            }
        }
        muzzleParticle.Stop(true);
        beamParticle.Stop(true);

        // Shrink phase of 0.2 s: thickness and alpha ease to zero while the length still tracks
        // the cast.
        timer = 0f;
        while (true)
        {
            timer += Time.deltaTime;
            float progress = Mathf.Clamp01(timer / 0.2f);
            scale = Mathf.Lerp(scale, 0f, progress);
            alpha = Mathf.Lerp(alpha, 0f, progress);
            beam.localScale = new Vector3(1, scale, 1);
            SetLength(GetBeamLength());
            SetAlpha(alpha);
            if (progress >= 1f)
            {
                break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(1f);

        SMMTools.SetActive(gameObject, false);
    }
}
