/*
 * Gives a zoom factor for a transform near this marker: zoom inside an inner region, 1 beyond its
 * border, and a linear blend in between. The region is either a box with half-width width and full
 * height height, or a circle of radius width; gizmos draw both edges.
 */
using UnityEngine;

public class CamcorderZoom : MonoBehaviour
{
    private Transform mBody;

    public bool box = true;
    public float zoom = 0.5f;
    public float border = 5f;
    public float width = 5f;
    public float height = 10f;

    public void Awake()
    {
        mBody = transform;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "zoom");
    }

    void OnDrawGizmosSelected()
    {
        Transform cachedBody = transform;
        Gizmos.color = new Color(0f, 0.2f, 1f, 0.5f);

        if (box)
        {
            Gizmos.DrawWireCube(cachedBody.position, new Vector3(2f * width, height, 0f));
            Gizmos.DrawWireCube(cachedBody.position, new Vector3(2f * (width + border), height, 0f));
        }
        else
        {
            Gizmos.DrawWireSphere(cachedBody.position, width);
            Gizmos.DrawWireSphere(cachedBody.position, width + border);
        }
    }

    /// <summary>
    /// Uses mBody from Awake and ignores z. Box example: width 5, border 5, zoom 0.5 and |dx| 7.5
    /// give Lerp(0.5, 1, 0.5) = 0.75; beyond |dx| 10, or more than height/2 away vertically, it
    /// returns 1.
    /// </summary>
    public float GetScale(Transform sender)
    {
        Vector3 controllerPoint = mBody.position;
        Vector3 targetPoint = sender.position;
        Vector3 dp = targetPoint - controllerPoint;
        dp.z = 0f;

        if (box)
        {
            if (Mathf.Abs(dp.y) > height / 2f)
            {
                return (1f);
            }

            if (Mathf.Abs(dp.x) <= width)
            {
                return zoom;
            }

            if (Mathf.Abs(dp.x) <= width + border)
            {
                return Mathf.Lerp(zoom, 1f, (Mathf.Abs(dp.x) - width) / border);
            }
        }
        else
        {
            float distance = dp.magnitude;

            if (distance <= width)
            {
                return zoom;
            }

            if (distance <= width + border)
            {
                return Mathf.Lerp(zoom, 1f, (distance - width) / border);
            }
        }

        return (1f);
    }
}
