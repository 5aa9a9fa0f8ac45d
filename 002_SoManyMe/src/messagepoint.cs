/*
 * Shows a short chat line from the player when its button is pressed, inside a cutscene that
 * disables the button until the line ends.
 */
using System.Collections;
using UnityEngine;
using SoManyMe;

public class MessagePoint : MonoBehaviour {
    public ButtonTrigger button;

    public int messageKey;

    bool mHasPress;

    void Awake() {
        button.mOnPressButton = OnPressButton;
    }

    public void OnPressButton() {
        // mHasPress blocks a second press until StepPlay clears it at the end.
        if (mHasPress) return;
        mHasPress = true;

        StartCoroutine(StepPlay());
    }

    IEnumerator StepPlay() {
        button.enabled = false;
        GamePad.StartCutScene();

        World.current.player.cockpit.Reset();

        ChatBooth chat = World.current.chat;
        yield return chat.BeginShortScene();
        string message = null;

        // For key 0, the line depends on the same bit in two artifact statuses; the case with only
        // the second bit missing and the case with both bits set show the same line. Any other key
        // leaves message null.
        if (messageKey == 0) {
            bool hasKey1 = (Preference.profile.GetArtifactStatus(0x000000000000015) & 0x0000000000000002) > 0;
            bool hasKey2 = (Preference.profile.GetArtifactStatus(0x000000000000016) & 0x0000000000000002) > 0;

            if (!hasKey1 && !hasKey2) {
                message = "It won't budge at all. Let's check back later.";
            }
            else if (!hasKey1) {
                message = "That weird [purple]Juggernaut[-] might know how to open this gate.";
            }
            else if (!hasKey2) {
                message = "Doesn't seems like we can pass this gate at the moment.";
            }
            else {
                message = "Doesn't seems like we can pass this gate at the moment.";
            }
        }


        yield return chat.Say(World.current.player.body, message);

        yield return chat.EndShortScene();
        GamePad.EndCutScene();
        button.enabled = true;

        mHasPress = false;
    }
}
