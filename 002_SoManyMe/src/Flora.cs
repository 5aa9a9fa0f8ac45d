/*
 * A villager of the FLORA family that can push one render queue value onto every Renderer under
 * its animation clip, and that extends the inherited clip reload by putting six named clips on
 * layer 3, with SubSwitch playing once and the rest looping.
 */
using UnityEngine;

/**
 * @class Flora
 * 村民的一种
 */
public class Flora : Villager
{
    /// <summary>
    /// 当前的RenderQueue
    /// </summary>
    private int mRenderQueue = 3000;

    /// <summary>
    /// 決定此Agent所属的Agent家族
    /// </summary>
    public override int family
    {
        get { return Family.FLORA; }
    }

    /// <summary>
    /// 设定RenderQueue, 会自动也把关连的Renderer都设一遍
    /// </summary>
    /// <param name="queue"></param>
    public void SetRenderQueue(int queue)
    {
        if (clip == null)
        {
            return;
        }

        mRenderQueue = queue;

        // 把影响链路上的物件也设置一轮
        Renderer[] renderers = clip.GetComponentsInChildren<Renderer>();
        for (int i = renderers.Length - 1; i >= 0; i--)
        {
            Renderer rd = renderers[i];
            // Renderers whose shared material already has the queue are skipped, so the
            // per-renderer material copy Unity creates on reading rd.material is only made where a
            // change is needed.
            if (rd.sharedMaterial.renderQueue == queue)
            {
                continue;
            }
            rd.material.renderQueue = queue;
        }
    }

    /// <summary>
    /// 重新载入Clip
    /// </summary>
    protected override void ReloadClip()
    {
        base.ReloadClip();

        clip["panic"].layer = 3;
        clip["panic"].wrapMode = WrapMode.Loop;
        clip["TrytoSub"].layer = 3;
        clip["TrytoSub"].wrapMode = WrapMode.Loop;
        clip["SubSwitch"].layer = 3;
        clip["SubSwitch"].wrapMode = WrapMode.Once;
        clip["Cry"].layer = 3;
        clip["Cry"].wrapMode = WrapMode.Loop;
        clip["Scare"].layer = 3;
        clip["Scare"].wrapMode = WrapMode.Loop;
        clip["Running"].layer = 3;
        clip["Running"].wrapMode = WrapMode.Loop;
    }
}
