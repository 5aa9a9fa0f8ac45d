/*
 * Draws a disc of light whose rim is cut short wherever rays from its center hit geometry. Awake
 * picks a vertex count by platform, sizes the body by scale and builds a fan mesh from one center
 * vertex and a ring of unit-length rim vertices. Shine recasts a ray along each rim direction and
 * pulls that vertex in to the hit distance, leaving the triangles unchanged. It relies on the step
 * and rim order set up in Awake.
 */
using UnityEngine;
public class Moonlight : MonoBehaviour {
     private const float TWO_PI = 2f*Mathf.PI;
     public LayerMask collisionMask;
     public Transform body;
     public MeshFilter meshFilter;
     public int lowVertices = 400;
     public int highVertices = 800;

     private int mTotalVertices;
     private Quaternion mStep;
     public float scale = 8f;
     public float radius = 8f;

     /// <summary>
     /// Returns false for the listed web-player, NaCl, Flash and Android platforms, and true for
     /// every other platform, the editors included.
     /// </summary>
     private bool IsHighPerformanceDevice() {
          if( Application.platform == RuntimePlatform.NaCl ||
              Application.platform == RuntimePlatform.OSXWebPlayer ||
              Application.platform == RuntimePlatform.WindowsWebPlayer ||
              Application.platform == RuntimePlatform.Android ||
              Application.platform == RuntimePlatform.FlashPlayer ){
               return false;
          }
          if( Application.platform == RuntimePlatform.WindowsEditor ||
              Application.platform == RuntimePlatform.OSXEditor ){
               return true;
          }
          return true;
     }
     /// <summary>
     /// Sets scale and radius together and scales the body's x and y by the value, so a mesh vertex
     /// at length 1 sits radius units from the center.
     /// </summary>
     public void SetScale(float value) {
          scale = value;
          radius = value;
          Vector3 v = body.localScale;
          v.x = radius;
          v.y = radius;
          body.localScale = v;
     }
     private void Awake(){
          mTotalVertices = ( 
               (IsHighPerformanceDevice())?
               (highVertices):
               (lowVertices) 
          );
          // One rim step, clockwise about z; with 400 vertices each step is -0.9 degrees.
          mStep = Quaternion.Euler(0f, 0f, -TWO_PI*Mathf.Rad2Deg/mTotalVertices);
          SetScale(scale);

          Mesh mesh = new Mesh();
          meshFilter.mesh = mesh;

          // VERTICES

          Vector3[] vertices = new Vector3[mTotalVertices+1];
          Vector2[] uvs = new Vector2[mTotalVertices+1];
          // length/3=mTotalVertices
          int[] triangles = new int[mTotalVertices*3]; 
          Vector3[] normals = new Vector3[mTotalVertices+1];
          int index = 0;
          Vector3 backNormal = new Vector3(0f, 0f, -1f);

          uvs[index] = new Vector2(0.5f, 0.5f); // 0 0 0 
          normals[index] = backNormal;
          vertices[index] = Vector3.zero; 
          index += 1;

          Vector3 direction = Vector3.right;
          // Rim vertices 1..mTotalVertices lie on the unit circle starting at +x. Their UVs map
          // that circle into the unit square, so (1, 0) gets uv (1, 0.5).
          while( index <= mTotalVertices ){
               vertices[index] = direction;
               uvs[index] = new Vector2(0.5f + direction.x/2f, 0.5f + direction.y/2f);  
               normals[index] = backNormal;
               index += 1;
               direction = mStep*direction;
          }

          // TRIANGLES

          index = 0;
          // Triangles (0, p-1, p) for p = 2..N give N-1 triangles, and (0, N, 1) closes the ring.
          // With N = 4 this gives (0,1,2), (0,2,3), (0,3,4) and (0,4,1).
          for(int p = 2; p <= mTotalVertices; p += 1){
               triangles[index + 0] = 0;
               triangles[index + 1] = p - 1;
               triangles[index + 2] = p;
               index += 3;
          }
          triangles[index + 0] = 0;
          triangles[index + 1] = mTotalVertices;
          triangles[index + 2] = 1;
          mesh.vertices = vertices;
          mesh.normals = normals;
          mesh.uv = uvs;
          mesh.triangles = triangles;
     }
     public void Shine(){
          Mesh mesh = meshFilter.mesh;
          Vector3[] vertices = mesh.vertices;
          Vector2[] uvs = mesh.uv;

          RaycastHit hit;
          Vector3 o = body.position;
          o.z = 0f;

          float length = 0f;
          float distance = radius;
          int index = 1;

          Vector3 direction = Vector3.right;
          Vector3 vertex;

          // Steps through the same directions in the same order as Awake, so vertex i keeps its
          // angle.
          while( index <= mTotalVertices ){
               length = distance;
               if( length > 0f ) {
                    bool checkHit = Physics.Raycast(o, direction, out hit, length, (int)collisionMask);
                    if( checkHit ){
                         length = hit.distance;
                         // Hits on layer 0 are extended 0.1 past the surface, but never beyond the
                         // full radius.
                         if( hit.collider.gameObject.layer == 0 ){
                              length += 0.1f;
                              if( length > distance ){
                                   length = distance;
                              }
                         }
                    }
               }
               // Converts world length back into mesh units. When radius equals scale, as SetScale
               // leaves them, a miss keeps the vertex at length 1.
               float scale = length / this.scale;
               vertex = direction*scale;
               vertices[index] = vertex;
               uvs[index] = new Vector2(0.5f + vertex.x/2f, 0.5f + vertex.y/2f);  
               index += 1;
               direction = mStep*direction;
          }

          mesh.vertices = vertices;
          mesh.uv = uvs;
     }
}
