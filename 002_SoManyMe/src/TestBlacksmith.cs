/*
 * Sets up a shop scene for manual testing: on start it sends a fixed command list to the terminal
 * booth, makes two artifacts purchasable through the profile and opens the shop booth; while the
 * booth is closed, a GUI button reopens it.
 */
using UnityEngine;
using SoManyMe;

/// <summary>
/// Test blacksmith.
/// </summary>
public class TestBlacksmith : MonoBehaviour
{
    public ShopBooth shopBooth;

    // ------------------------------------------------------------
    private void Start()
    {
        TerminalBooth.ShowTerminal(new string[] { 
            "/resetprofile",
            "/give 3 coin",
            "/hide",
        });

        Preference.profile.MakeArtifactPurchasableAt(Artifact.NINTH_RIFLE, 8);

        Preference.profile.MakeArtifactPurchasableAt(Artifact.TULIP_ESSENCE, 8);

        shopBooth.ShowShopBooth();
    }

    // ------------------------------------------------------------
    private void OnGUI()
    {
        // Drawn only while the booth's GameObject is inactive, so closing the shop is what brings
        // the button back.
        if (shopBooth.gameObject.activeSelf == false)
        {
            GUILayout.BeginArea(new Rect(0, 0, 200, 400));

            if (GUILayout.Button("Show Blacksmith"))
            {
                shopBooth.ShowShopBooth();
            }

            GUILayout.EndArea();
        }
    }
}
