/*
 * On Awake, logs the hierarchy path, a mesh and texture signature and every UV of each skinned
 * mesh renderer under target. The renderer on the object named Plane_044 also gets its own copy of
 * the mesh with remapped UVs.
 */
using UnityEngine;

/// <summary>
/// Test UV.
/// </summary>
public class TestUV : MonoBehaviour
{
    public GameObject target;

    private string GetFullPath(GameObject obj)
    {
        if (obj.transform.parent == null)
        {
            return obj.name;
        }
        else
        {
            // Recurses up to the root, producing paths such as Root/Body/Plane.
            return string.Format("{0}/{1}", GetFullPath(obj.transform.parent.gameObject), obj.name);
        }
    }

    private string GetMeshSignature(Mesh mesh)
    {
        // The first UV is scaled by 1000 and rounded, e.g. (0.25, 0.5) gives 250:500; the mesh
        // needs at least one UV.
        return string.Format("{0}:{1}:{2}:{3}:{4}",
            mesh.name,
            mesh.uv.Length,
            mesh.vertexCount,
            Mathf.RoundToInt(mesh.uv[0].x * 1000),
            Mathf.RoundToInt(mesh.uv[0].y * 1000));
    }

    private string GetRendererSignature(SkinnedMeshRenderer renderer)
    {
        return string.Format("{0}-{1}", GetMeshSignature(renderer.sharedMesh), renderer.sharedMaterial.mainTexture.name);
    }

    private void Awake()
    {
        var renderers = target.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i = renderers.Length - 1; i >= 0; --i)
        {
            var renderer = renderers[i];

            // get current uvs
            Vector2[] uvs = renderer.sharedMesh.uv;

            // get renderer signature
            string signature = GetRendererSignature(renderer);

            // log full uvs
            Debug.Log("=== " + GetFullPath(renderer.gameObject) + " (" + signature + ") ===");
            for (int u = 0; u < uvs.Length; ++u)
            {
                Debug.Log(" uvs[" + u + "]: " + uvs[u]);
            }

            if (renderer.gameObject.name == "Plane_044")
            {
                // instantiate a new mesh
                Mesh mesh = Instantiate(renderer.sharedMesh) as Mesh;

                // fix uvs
                Vector2[] newUVs = new Vector2[mesh.uv.Length];
                // Each UV becomes (1 - u, 0.8 - v), e.g. (0.2, 0.3) becomes (0.8, 0.5).
                for (int u = 0; u < newUVs.Length; ++u)
                {
                    newUVs[u] = new Vector2(1.0f, 0.8f) - mesh.uv[u];
                }

                // The array is assigned to the cloned mesh, so the shared mesh asset and any other
                // renderer using it keep their UVs.
                mesh.uv = newUVs;
                mesh.RecalculateNormals();

                renderer.sharedMesh = mesh;
            }
        }
    }
}
