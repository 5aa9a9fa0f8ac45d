/*
 * At Start, merges every child SkinnedMeshRenderer into one renderer on this object. Bone lists
 * and weights are concatenated with index offsets and the meshes are combined. Main textures are
 * packed into one atlas with UVs remapped into it, bindposes are taken from the current pose, and
 * the child renderer objects are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinnedMeshCombiner : MonoBehaviour {

  void Start() {
    SkinnedMeshRenderer[] renderers = GetComponentsInChildren<SkinnedMeshRenderer>();

    List<Transform> boneList = new List<Transform>();
    List<BoneWeight> boneWeightList = new List<BoneWeight>();
    List<CombineInstance> instanceList = new List<CombineInstance>();
    List<Texture2D> atlasList = new List<Texture2D>();

    int totalVertexCount = 0;
    foreach (var renderer in renderers) {
      totalVertexCount += renderer.sharedMesh.subMeshCount;
    }

    int[] vertexCounts = new int[totalVertexCount];

    int boneOffset = 0;
    for (int i = 0; i < renderers.Length; i++) {
      SkinnedMeshRenderer renderer = renderers[i];

      BoneWeight[] boneWeights = renderer.sharedMesh.boneWeights;
      foreach (var bw in boneWeights) {
        BoneWeight boneWeight = bw;
        // Offsets keep indices pointing at the right place in the merged boneList: if the first
        // renderer has 5 bones, the second renderer's bone 2 becomes 7.
        boneWeight.boneIndex0 += boneOffset;
        boneWeight.boneIndex1 += boneOffset;
        boneWeight.boneIndex2 += boneOffset;
        boneWeight.boneIndex3 += boneOffset;

        boneWeightList.Add(boneWeight);
      }

      boneOffset += renderer.bones.Length;

      Transform[] boneArray = renderer.bones;
      foreach (var bone in boneArray) {
        boneList.Add(bone);
      }

      // A renderer with no main texture adds a small blank texture, so every renderer keeps one
      // atlas rect in step with the meshes.
      if (renderer.material.mainTexture != null) {
        atlasList.Add(renderer.renderer.material.mainTexture as Texture2D);
      } else {
        atlasList.Add(new Texture2D(1, 1));
      }

      CombineInstance instance = new CombineInstance();
      instance.mesh = renderer.sharedMesh;
      vertexCounts[i] = instance.mesh.vertexCount;
      instance.transform = renderer.transform.localToWorldMatrix;
      instanceList.Add(instance);

      // Destroy takes effect at the end of the frame, so the mesh and bones read here stay usable
      // for the rest of Start.
      Destroy(renderer.gameObject);
    }

    List<Matrix4x4> bindposeList = new List<Matrix4x4>();

    for (int i = 0; i < boneList.Count; i++) {
      // Bindposes come from each bone's present placement relative to this object, so the current
      // pose becomes the bind pose.
      bindposeList.Add(boneList[i].worldToLocalMatrix * transform.localToWorldMatrix);
    }

    SkinnedMeshRenderer newSmr = gameObject.AddComponent<SkinnedMeshRenderer>();
    newSmr.sharedMesh = new Mesh();
    newSmr.sharedMesh.CombineMeshes(instanceList.ToArray(), true, true);

    Texture2D atlas = new Texture2D(128, 128);
    Rect[] coordArray = atlas.PackTextures(atlasList.ToArray(), 0);


    Vector2[] newUvArray = newSmr.sharedMesh.uv;
    Vector2[] uvArray = new Vector2[newUvArray.Length];
    int ti = 0;
    int t = 0;
    for (int i = 0; i < uvArray.Length; i++) {
      // ti is the mesh index and t its first vertex: with counts 100 and 50, vertices 0 to 99 use
      // rect 0 and vertex 100 onward uses rect 1.
      if (i >= vertexCounts[ti] + t) {
        t += vertexCounts[ti];
        ++ti;
      }
      // Each original UV is squeezed into its texture's atlas rect, e.g. u 0.2 in a rect from 0.5
      // to 1 becomes 0.6; Mathf.Lerp clamps, so UVs outside 0 to 1 land on the rect edge.
      uvArray[i].x = Mathf.Lerp(coordArray[ti].xMin, coordArray[ti].xMax, newUvArray[i].x);
      uvArray[i].y = Mathf.Lerp(coordArray[ti].yMin, coordArray[ti].yMax, newUvArray[i].y);
    }

    Material newMat = new Material(Shader.Find("Diffuse"));
    newMat.mainTexture = atlas;

    // reimplement UV mapping after skinning
    newSmr.sharedMesh.uv = uvArray;
    newSmr.sharedMaterial = newMat;

    newSmr.bones = boneList.ToArray();
    newSmr.sharedMesh.boneWeights = boneWeightList.ToArray();
    newSmr.sharedMesh.bindposes = bindposeList.ToArray();
    newSmr.sharedMesh.RecalculateBounds();
  }

}
