/*
 * A ghost the player can ride: its ButtonTrigger calls EnterDinosaur, which hands control to this
 * agent, and from then on the gamepad steers it each frame until the jump button calls
 * ExitDinosaur, which fades it out and destroys it three seconds later. Update moves the body at
 * flySpeed with no gravity, plays a fade clip while mirroring to a new facing, and asks the world
 * to exit the room once each time the piloted ghost leaves the camera view. It carries at most one
 * key in keyHolder and hands it to a key trigger that accepts it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * @class Ghost
 * 可搭乘操控的悬浮鬼魂
 */
public class Ghost : Agent
{
    /// <summary>
    /// 閒置狀態
    /// </summary>
    private const int STATE_IDLING = 0;

    /// <summary>
    /// 游走狀態
    /// </summary>
    private const int STATE_WALKING = 1;

    /// <summary>
    /// 放棄挾持狀態
    /// </summary>
    private const int STATE_ABANDON = 100;

    /// <summary>
    /// 消失
    /// </summary>
    private const int STATE_HIDDEN = 7;

    /// <summary>
    /// 除錯用, 開啟時無法按鍵離開
    /// </summary>
    public bool debug = false;

    /// <summary>
    /// 測試關卡結束後是否要把小奶龍關在裡面
    /// </summary>
    public bool saveJellies = false;

    /// <summary>
    /// 交通工具可行走的范围，传送后使交通工具出现在graph的位置靠上來一些
    /// </summary>
    public Transform center;

    /// <summary>
    /// 飞行速度
    /// </summary>
    public float flySpeed = 6f;

    /// <summary>
    /// 所属的按钮
    /// </summary>
    public ButtonTrigger trigger;

    /// <summary>
    /// 动画
    /// </summary>
    public Animation clip;

    /// <summary>
    /// 挂载动画的节点
    /// </summary>
    public Transform root;

    /// <summary>
    /// 出现的声音
    /// </summary>
    public SFX appearSound;

    /// <summary>
    /// 音效集局部變數
    /// </summary>
    public SFXSet sound;

    /// <summary>
    /// 场景氛围音效集局部變數
    /// </summary>
    public AmbientProxy ambient;

    /// <summary>
    /// 進入後多久才可離開的時間點
    /// </summary>
    private float mEnterCooldown = 0f;

    /// <summary>
    /// 牵手出去的位置
    /// </summary>
    public Transform passengerGate;

    /// <summary>
    /// 当前状态
    /// </summary>
    private int mState = STATE_IDLING;

    /// <summary>
    /// 是否正在转身中
    /// </summary>
    private bool mIsTurning = false;

    /// <summary>
    /// 当前循环的计时器秒数
    /// </summary>
    private float mTimer = 0f;

    /// <summary>
    /// 当前循环应该经过多久的总秒数
    /// </summary>
    private float mTotalTime;

    /// <summary>
    /// 是否已请求离开房间
    /// </summary>
    private bool mLeavingRoom = false;

    #region Primary Properties

    /// <summary>
    /// 持有钥匙的节点, Key Holder
    /// </summary>
    public Transform keyHolder;

    /// <summary>
    /// 手上的钥匙
    /// </summary>
    private IKey mKey = null;

    #endregion

    /// <summary>
    /// 决定此Agent所属的Agent家族
    /// </summary>
    public override int family
    {
        get { return Family.GHOST; }
    }

    /// <summary>
    /// 初始化时进行的动作
    /// </summary>
    void Awake()
    {
        // Wires the trigger's button press to EnterDinosaur, so a press on that trigger boards the
        // ghost.
        trigger.mOnPressButton = new ButtonTrigger.VoidEventHandler(OnPressToEnterDinosaur);
        ReloadClip();
    }

    /// <summary>
    /// 重载动作Clip
    /// </summary>
    private void ReloadClip()
    {
        clip["idle"].layer = 1;
        clip["idle"].wrapMode = WrapMode.Loop;

        clip["appear"].layer = 1;
        clip["appear"].wrapMode = WrapMode.Once;

        clip["disappear"].layer = 1;
        // ClampForever holds the last frame of disappear after it ends, keeping the ghost in its
        // vanished pose until the object is deactivated or destroyed.
        clip["disappear"].wrapMode = WrapMode.ClampForever;

        // The fade clip is on layer 2 so it plays over idle during a turn.
        clip["fade"].layer = 2;
        clip["fade"].wrapMode = WrapMode.Once;

        // Unlike Foban, the reload stops every clip without starting idle; Appear plays appear and
        // then idle.
        clip.Stop();
    }

    /// <summary>
    /// 轉場用，隱藏
    /// </summary>
    public void Hide()
    {
        ambient.Stop();
        clip.Stop();
        SMMTools.SetActive(gameObject, false);
        root.localScale = Vector3.zero;
        mState = STATE_HIDDEN;
    }

    /// <summary>
    /// 轉場用，顯示
    /// </summary>
    public void Appear()
    {
        float faceScaleX = (cockpit.face == Agent.FACE_LEFT) ? -1f : 1f;
        if (body.localScale.x != faceScaleX)
        {
            body.localScale = new Vector3(faceScaleX, 1f, 1f);
        }

        mIsTurning = false;
        SMMTools.SetActive(gameObject, true);
        // Stopping coroutines cancels a pending StepDisappear that would deactivate the ghost
        // after it reappears; mIsTurning is cleared above because a stopped turn never resets it.
        StopAllCoroutines();
        ReloadClip();

        sound.Play(appearSound);
        sound.RemoveAllSources(2f);
        
        clip.Play("appear");
        // Idle is queued to crossfade in once the appear clip finishes.
        clip.CrossFadeQueued("idle");
        ambient.Play();
        mState = STATE_IDLING;
    }

    /// <summary>
    /// 轉場用，消失
    /// </summary>
    public void Disappear()
    {
        if (!SMMTools.GetActive(gameObject))
        {
            return;
        }

        // The guards make a repeated Disappear a no-op, so the disappear clip and the delayed
        // deactivation start only once.
        if (mState == STATE_HIDDEN)
        {
            return;
        }

        mState = STATE_HIDDEN;
        // Plays the held disappear clip and fades the ambient sound, and the object is deactivated
        // one second later.
        clip.CrossFade("disappear");
        StartCoroutine(StepDisappear(1f));
        ambient.FadeOut();
    }

    /// <summary>
    /// 延遲Deactive
    /// </summary>
    /// <param name="sec"></param>
    /// <returns></returns>
    IEnumerator StepDisappear(float sec)
    {
        yield return new WaitForSeconds(sec);

        SMMTools.SetActive(gameObject, false);
    }

    #region Agent Events

    /// <summary>
    /// 当被系统注册时
    /// </summary>
    public override void OnRegister()
    {
        mIsTurning = false;
        base.OnRegister();
   
        ReloadClip();
    }

    public override void OnUnregister()
    {
        cockpit.message = Agent.MESSAGE_NORMAL;
        mState = STATE_IDLING;
        base.OnUnregister();
    }

    #endregion

    /// <summary>
    /// 根据手把输入自己Update
    /// </summary>
    /// <param name="deltaTime"></param>
    private void UpdatePilot(float deltaTime)
    {
        if (World.current.IsPausing())
        {
            return;
        }

        if (GamePad.level > 0)
        {
            return;
        }

        float h = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
        float v = GamePad.GetAxis(GamePad.AXIS_VERTICAL, cockpit.gamePadIndex);

        // 获取移动方向
        cockpit.direction.x = (h == 0f) ? 0 : ((h < 0f) ? -1 : 1);
        cockpit.direction.y = v;

        // 设定操作
        if (h != 0f)
        {
            cockpit.action = Agent.ACTION_WALK;
        }
        else
        {
            cockpit.action = Agent.ACTION_IDLE;
        }

        // 设定转向
        if (h < 0f)
        {
            cockpit.face = Agent.FACE_LEFT;
        }
        else if (h > 0f)
        {
            cockpit.face = Agent.FACE_RIGHT;
        }

        if (GamePad.GetButtonDown(GamePad.BUTTON_JUMP, cockpit.gamePadIndex))
        {
            // Exit needs debug off and at least 0.1 seconds since entering: boarding at Time.time
            // 10.0 ignores jump presses until after 10.1.
            if (!debug && Time.time > mEnterCooldown)
            {
                ExitDinosaur();
            }
        }

        // 按下当前的按钮触发器
        if (GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex))
        {
            ButtonTrigger tri = World.current.buttonTrigger;
            if (tri != null) tri.PressButton();
        }
    }

    /// <summary>
    /// 进入并开始操控
    /// </summary>
    public override void EnterDinosaur()
    {
        // A hidden ghost cannot be boarded.
        if (mState == STATE_HIDDEN)
        {
            return;
        }

        mEnterCooldown = Time.time + 0.1f;

        // The boarding trigger is hidden while the ghost is piloted; ExitDinosaur shows it again.
        SMMTools.SetActive(trigger.gameObject, false);
        mState = STATE_IDLING;
        pilot = true;

        // saveJellies is passed through to the world's boarding handler.
        World.current.OnEnterDinosaur(this, saveJellies);
        Vector3 pos = body.position;
        pos.z = -5f;
        body.position = pos;
        pos.z = 0f;
        // The body is set to z = -5 and then back to z = 0, so it ends on the z = 0 plane with x
        // and y unchanged.
        body.position = pos;
    }

    /// <summary>
    /// 离开并消失
    /// </summary>
    public override void ExitDinosaur()
    {
        // STATE_ABANDON makes a second ExitDinosaur call return at once.
        if (mState == STATE_ABANDON)
        {
            return;
        }

        mState = STATE_ABANDON;
        cockpit.Reset();
        SMMTools.SetActive(trigger.gameObject, true);
        pilot = false;

        trigger.enabled = false;
        // The passenger is let out at passengerGate's position.
        World.current.OnExitDinosaur(this, passengerGate.position);

        clip.CrossFade("disappear");
        ambient.FadeOut();
        Bridge.shared.RemoveAmbient(ambient);

        // Destruction waits 3 seconds while the disappear clip and ambient fade run; disabling the
        // component stops Update at once, so no more movement or room-exit checks happen.
        Object.Destroy(gameObject, 3f);
        enabled = false;
    }

    /// <summary>
    /// 当按钮被按下时
    /// </summary>
    void OnPressToEnterDinosaur()
    {
        EnterDinosaur();
    }

    /// <summary>
    /// 处理特定shadow碰撞的反应.
    /// </summary>
    public override void OnShadowTag(Agent shadow)
    {
        base.OnShadowTag(shadow);
    }

    /// <summary>
    /// 更新各种行为
    /// </summary>
    void Update()
    {
        float deltaTime = Time.deltaTime;

        // 是否完全自动根据cockpit移动
        if (pilot)
        {
            UpdatePilot(deltaTime);
        }

        // 移动时朝正前方行走
        if (!mIsTurning)
        {
            float faceScaleX = (cockpit.face == Agent.FACE_LEFT) ? -1f : 1f;
            if (body.localScale.x != faceScaleX)
            {
                mIsTurning = true;
                // Only one StepTurning runs at a time, since mIsTurning stays true until the turn
                // ends.
                StartCoroutine(StepTurning());
            }
        }

        // 移动
        body.position += cockpit.direction*(flySpeed*deltaTime);

        // 超出镜头，离开房间
        if (!World.camera.IsPointVisible(body.position))
        {
            // Leaving the visible camera area while piloted exits the room once, and this is
            // checked every frame after moving.
            if (pilot && !mLeavingRoom)
            {
                mLeavingRoom = true;
                World.current.ExitRoom(null);
            }
        }
        else
        {
            // Coming back into view clears the flag, so the next time the piloted ghost leaves the
            // view the room exit is requested again.
            mLeavingRoom = false;
        }
    }

    /// <summary>
    /// Turns with the fade clip and two fixed 0.15 second waits instead of the tint fades Foban
    /// uses; the facing is read after the first wait so the latest direction wins.
    /// </summary>
    IEnumerator StepTurning()
    {
        mIsTurning = true;

        // 角色渐出
        clip.Play("fade");
        yield return new WaitForSeconds(0.15f);

        // 设定与面向相符合的左右镜像
        float expectScaleX = (cockpit.face == Agent.FACE_LEFT) ? -1f : 1f;
        if (body.localScale.x != expectScaleX)
        {
            body.localScale = new Vector3(expectScaleX, 1f, 1f);
        }

        yield return new WaitForSeconds(0.15f);

        mIsTurning = false;
    }
    
    /// <summary>
    /// 角色死亡的事件处理方法。
    /// </summary>
    public override void OnDead()
    {
        World.current.SpawnAgent(Family.FX_FARGO_DEAD, body.position, Quaternion.identity);

        // 从世界移除
        World.current.DespawnAgent(this);

        // 0.5秒后重新开始关卡
        World.current.ResetLevel(0.5f);
    }

    /// <summary>
    /// 放出手上的钥匙
    /// </summary>
    /// <returns></returns>
    public override IKey ReleaseKey()
    {
        // Returns null when empty; otherwise tells the key it is released, clears the slot and
        // returns that same key.
        if (mKey == null)
        {
            return null;
        }

        IKey ret = mKey;
        mKey.ReleaseKey();
        mKey = null;
        return ret;
    }

    /// <summary>
    /// 处理特定钥匙的触碰
    /// </summary>
    /// <param name="sender"></param>
    public override void OnTouchKey(IKey sender)
    {
        // Holds one key at most: a key touched while already carrying one is ignored, as is a null
        // sender.
        if (mKey != null)
        {
            return;
        }

        if (sender == null)
        {
            return;
        }

        mKey = sender;
        mKey.PickKey(keyHolder);
    }

    /// <summary>
    /// 处理钥匙的传递
    /// </summary>
    /// <param name="sender"></param>
    public override void OnPassKey(IKey sender)
    {
        if (mKey != null)
        {
            return;
        }

        if (sender == null)
        {
            return;
        }

        mKey = sender;
        // Passed keys are given keyHolder through PlaceKey, where touched keys use PickKey.
        mKey.PlaceKey(keyHolder);
    }

    /// <summary>
    /// 处理钥匙触碰到特定触发器的反应.
    /// </summary>
    public override void OnTouchKeyTrigger(KeyTrigger keyTrigger)
    {
        if (mKey == null)
        {
            return;
        }

        // The key is kept when the trigger refuses it, so it can still be used elsewhere.
        if (!keyTrigger.CanAcceptKey(mKey))
        {
            return;
        }

        // ReleaseKey empties the slot and returns the key, which the trigger then receives.
        keyTrigger.InsertKey(ReleaseKey());
    }

    /// <summary>
    /// 忽略Trooper子弹的碰撞.
    /// </summary>
    public override void OnHitTrooperBullet(Agent sender)
    {
    }

    /// <summary>
    /// 在Terminal生成时重新出现
    /// </summary>
    public void OnTerminalSpawn ()
    {
        pilot = true;
        // Hide followed by Appear resets clips, scale, coroutines and state to a fresh idle
        // appearance, with pilot already set.
        Hide();
        Appear();

        // 如果当前玩家是fargo, 直接进入
        if (World.current.player == World.current.fargo)
        {
            // Boards at once only when the current player is the world's fargo.
            EnterDinosaur();
        }
    }

}
