/*
 * Holds per-level settings in the scene and publishes itself through the static current in Awake.
 * Awake also stores the loaded scene's index under the LocationKey preference when the level
 * counts as startable. In the editor it draws the bounds rectangle and, when drawGrid is set, a
 * unit grid inside it.
 */
using UnityEngine;
using SoManyMe;

public class LevelAttributes : MonoBehaviour {
    public bool useFadeIn = true;

    public bool drawPlatform;

    public bool drawGrid;

    public Rect bounds;

    public float fallOutBuffer = 5f;

    public float colliderThickness = 10f;

    public Song song;

    public Room fallbackRoom;

    public int totalFargos = 1;

    public int maxFargosOnStartLevel;

    /// <summary>
    /// Set in Awake, so the last LevelAttributes to wake is the one returned.
    /// </summary>
    public static LevelAttributes current;

    [HideInInspector]
    public int levelKey;

    [HideInInspector]
    public int chapterKey;

    void Awake() {
        LevelAttributes.current = this;

        if (SoManyMe.Level.IsStartableLevel(SoManyMe.Level.GetLevelKey(Application.loadedLevelName))) {
            PlayerPrefs.SetInt("LocationKey", Application.loadedLevel);
            // Save writes the preference to disk right away instead of waiting for the application
            // to exit.
            PlayerPrefs.Save();
        }
    }

    void OnDrawGizmos() {
        Gizmos.color = new Color(0.2f, 0.74f, 0.27f, 0.5f);

        Vector3 topLeft = new Vector3(bounds.xMin, bounds.yMax, 0f);
        Vector3 bottomleft = new Vector3(bounds.xMin, bounds.yMin, 0f);
        Vector3 topRight = new Vector3(bounds.xMax, bounds.yMax, 0f);
        Vector3 bottomRight = new Vector3(bounds.xMax, bounds.yMin, 0f);

        Gizmos.DrawLine(topLeft, bottomleft);
        Gizmos.DrawLine(bottomleft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);

        if (drawGrid) {
            DrawGrid();
        }
    }

    void DrawGrid() {
        {
            int xMax = Mathf.FloorToInt(bounds.xMax);
            int xMin = Mathf.FloorToInt(bounds.xMin);

            // Lines sit on each integer from floor(xMin) to floor(xMax); those at multiples of 4,
            // such as -4, 0 and 4, are drawn darker.
            for (int x = xMin; x <= xMax; x++) {
                if (x % 4 == 0) {
                    Gizmos.color = new Color(0.1f, 0.1f, 0.1f, 0.5f);
                }
                else {
                    Gizmos.color = new Color(0.1f, 0.1f, 0.1f, 0.1f);
                }
                Gizmos.DrawLine(new Vector3(x, bounds.yMin), new Vector3(x, bounds.yMax));
            }
        }
        {
            int yMax = Mathf.FloorToInt(bounds.yMax);
            int yMin = Mathf.FloorToInt(bounds.yMin);

            for (int y = yMin; y <= yMax; y++) {
                // Rows are offset by one, so y values -1, 3 and 7 get the darker line.
                if ((y + 1) % 4 == 0) {
                    Gizmos.color = new Color(0.1f, 0.1f, 0.1f, 0.5f);
                }
                else {
                    Gizmos.color = new Color(0.1f, 0.1f, 0.1f, 0.1f);
                }
                Gizmos.DrawLine(new Vector3(bounds.xMin, y), new  Vector3(bounds.xMax, y));
            }
        }
    }
}
