/*
 * Shows a level friend in the home scene as a costume doll, and the object stays active only if
 * the profile has acquired that friend or debug is on. Start picks the costume, replaces a
 * preplaced doll that doesn't match with a freshly spawned one parented to placeholder, and plays
 * a clip chosen by action.
 */
using UnityEngine;
using SoManyMe;

public class HomeMate : Agent
{
    public const int ACTION_IDLE = 1;
    public const int ACTION_SLEEP = 2;
    public const int ACTION_WALK = 3;

    public int action = ACTION_IDLE;
    public bool debug = false;

    public int levelKey;
    public int friendId;

    public int costumeKey;
    public CostumeController costume;
    public Transform placeholder;

    private Animation mClip;

    void Awake()
    {
        SMMTools.SetActive(gameObject, (Preference.profile.HasAcquiredLevelFriend(levelKey, friendId) || debug));
    }

    void Start()
    {
        int costumeKey = this.costumeKey;
        if (costumeKey <= 0)
        {
            // A key of zero or less falls back to the level's costume at index 0.
            costumeKey = Level.GetCostumeKey(levelKey, 0);
        }

        // Outside debug, a costume whose profile status lacks the IN_INVENTORY flag is swapped for
        // Costume.DAVE.
        if (!debug)
        {
            // 如果没有收集过这套换装
            if ((Preference.profile.GetCostumeStatus(costumeKey)&Costume.IN_INVENTORY)==0)
            {
                // 设定为使用基本配色
                costumeKey = Costume.DAVE;
            }
        }

        // 如果是睡眠动作, 不秀出光
        if (action == ACTION_SLEEP)
        {
        }
        else if (GamePad.IsOuya())
        {
            // Outside sleep, on Ouya the key also gets the 4096 bit set before it is compared with
            // the preplaced costume.
            costumeKey |= 4096;
        }

        // 如果发现目前的换装和当前不符合时, 移除这个物件
        if (costume != null)
        {
            if (costume.costumeKey != costumeKey)
            {
                // 把Renderer设为10层, 隐藏起来
                foreach (Renderer i in costume.costumeRenderers)
                {
                    i.gameObject.layer = 10;
                }

                // The mismatched doll is handed back to the world and the slot cleared, so a new
                // one is spawned below.
                World.current.DespawnCostume(costume);
                costume = null;
            }
        }

        // 生成一个玩偶
        if (costume == null)
        {
            costume = World.current.SpawnCostume(costumeKey, 0, placeholder.position, placeholder.rotation);

            // 把Renderer设为正常显示
            foreach (Renderer i in costume.costumeRenderers)
            {
                i.gameObject.layer = 0;
            }

            // 把这个玩偶挂到placeholder下.
            Transform body = costume.body;
            // The spawned doll's body is reparented and reset to the placeholder's origin, with
            // unit scale and no rotation.
            body.parent = placeholder;
            body.localPosition = Vector3.zero;
            body.localScale = Vector3.one;
            body.localRotation =  Quaternion.identity;
        }
        
        mClip = costume.clip;
        RunAction();
    }

    /// <summary>
    /// 播放对应的动作
    /// </summary>
    private void RunAction()
    {
        if (mClip == null)
        {
            return;
        }

        if (action == ACTION_SLEEP)
        {
            mClip.Play("sleep");
        }
        else if (action == ACTION_WALK)
        {
            mClip.Play("walk");
        }
        else
        {
            // Any action other than sleep or walk, including ACTION_IDLE, plays idle.
            mClip.Play("idle");
        }
    }

    void OnDrawGizmos()
    {
        if (placeholder == null) return;

        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(placeholder.position+placeholder.up/2, 0.5f);
    }
}
