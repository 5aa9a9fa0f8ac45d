using UnityEngine;

/**
 * @class FloraClip
 * Flora的动画节点
 */
public class FloraClip : MonoBehaviour
{
    /// <summary>
    /// 所属的Flora
    /// </summary>
    public Flora flora;

    public void PlayWalkSound()
    {
        // Animation event hook; it needs flora assigned, or the event throws.
        flora.PlayWalkSound();
    }
}
