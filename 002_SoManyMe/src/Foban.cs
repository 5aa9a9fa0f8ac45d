/*
 * A player-flown agent of the FOBAN family that adds itself to the world on Awake and, while pilot
 * is set, turns gamepad axes into cockpit direction, action and facing each frame. Update then
 * moves the body along cockpit.direction at flySpeed with no gravity, and when the facing no
 * longer matches the mirror scale it runs a fade-out, flip, fade-in turn. All color changes run in
 * coroutines that share mTintId as a token, so starting a new fade or highlight stops the one
 * before. Collisions on this object and on FobanCollider both reach OnCollisionEnter, which
 * reports them to the touched agent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * @class Foban
 * 可飞行的法奔
 */
public class Foban : Agent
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
    /// 交通工具可行走的範圍，傳送後使交通工具出現在graph的位置靠上來一些
    /// </summary>
    public Transform center;

    /// <summary>
    /// 飛行速度
    /// </summary>
    public float flySpeed = 6f;

    /// <summary>
    /// 动画
    /// </summary>
    public Animation clip;

    /// <summary>
    /// 出现的声音
    /// </summary>
    public SFX appearSound;

    /// <summary>
    /// 音效集局部變數
    /// </summary>
    public SFXSet sound;

    /// <summary>
    /// 当前状态
    /// </summary>
    private int mState = STATE_IDLING;

    /// <summary>
    /// 是否正在转身中
    /// </summary>
    private bool mIsTurning = false;

    /// <summary>
    /// 霸气火球Particle
    /// </summary>
    public ParticleSystem blastParticle;

    /// <summary>
    /// 护盾Particle
    /// </summary>
    public ParticleSystem shieldParticle;

    /// <summary>
    /// 左侧護盾Particle
    /// </summary>
    public ParticleSystem leftShieldParticle;

    /// <summary>
    /// 右侧護盾Particle
    /// </summary>
    public ParticleSystem rightShieldParticle;

    /// <summary>
    /// 吼叫Particle
    /// </summary>
    public ParticleSystem roarParticle;

    /// <summary>
    /// 上次碰撞的Agent, 因为FobanCollider会跟Foban互相碰撞, 所以会产生两次
    /// </summary>
    private Agent mLastCollisionAgent = null;

    /// <summary>
    /// 上次碰撞的碰撞器, 因为FobanCollider会跟Foban互相碰撞, 所以会产生两次
    /// </summary>
    private Collider mLastCollisionCollider = null;

    /// <summary>
    /// 上次碰撞点
    /// </summary>
    private Vector3 mLastCollisionPoint = Vector3.zero;

    /// <summary>
    /// 碰撞器集
    /// </summary>
    public Collider[] colliders;

    /// <summary>
    /// 改变Foban的颜色。
    /// </summary>
    private int mTintId = 0;
    private Color mTintColor;
    public Material material;

    /// <summary>
    /// True while the shield particles are meant to be playing; SetShieldEnable compares against it
    /// so a repeated call with the same value does nothing.
    /// </summary>
    private bool mShield = false;
    
    /// <summary>
    /// 法奔的預設顏色
    /// </summary>
    private Color mDefaultTintColor = new Color(1f, 1f, 1f, 0.8f);

    #region Foban's AI Delegate
    /// <summary>
    /// When set, rocket hits go to this delegate instead of the base Agent handler; OnUnregister
    /// clears it so a new registration starts without one.
    /// </summary>
    private FobanDelegate mDelegate = null;
    #endregion

    /// <summary>
    /// 决定此Agent所属的Agent家族
    /// </summary>
    public override int family
    {
        get { return Family.FOBAN; }
    }

    /// <summary>
    /// 初始化时进行的动作
    /// </summary>
    void Awake()
    {
        ReloadClip();

        World.current.AddAgent(this);
    }

    /// <summary>
    /// 重载动作Clip
    /// </summary>
    private void ReloadClip()
    {
        // Idle and the cutscene clip sit on layer 1 while the action clips use layer 2, so a
        // playing action clip takes precedence over idle in legacy Animation layering.
        clip["idle"].layer = 1;
        clip["idle"].wrapMode = WrapMode.Loop;

        clip["Burst_Power"].layer = 2;
        clip["Burst_Power"].wrapMode = WrapMode.Once;

        clip["Take_Damage"].layer = 2;
        clip["Take_Damage"].wrapMode = WrapMode.Once;
        clip["Take_Damage"].blendMode = AnimationBlendMode.Blend;

        clip["Take_Damage-Repeat"].layer = 2;
        clip["Take_Damage-Repeat"].wrapMode = WrapMode.Loop;
        clip["Take_Damage-Repeat"].blendMode = AnimationBlendMode.Blend;
        
        clip["Burst_Power_take2_Repeat"].layer = 2;
        clip["Burst_Power_take2_Repeat"].wrapMode = WrapMode.Loop;
        clip["Burst_Power_take2_Repeat"].blendMode = AnimationBlendMode.Blend;
        
        clip["Burst_Power_To_Idle"].layer = 2;
        clip["Burst_Power_To_Idle"].wrapMode = WrapMode.Once;
        clip["Burst_Power_To_Idle"].blendMode = AnimationBlendMode.Blend;

        clip["Stun_Repeat"].layer = 2;
        clip["Stun_Repeat"].wrapMode = WrapMode.Loop;
        
        clip["Stun_To_Scream"].layer = 2;
        clip["Stun_To_Scream"].wrapMode = WrapMode.Once;
        
        clip["Scream_Repeat"].layer = 2;
        clip["Scream_Repeat"].wrapMode = WrapMode.Loop;
        
        clip["Dropdow_Repeat"].layer = 2;
        clip["Dropdow_Repeat"].wrapMode = WrapMode.Loop;

        clip["See_Top"].layer = 2;
        clip["See_Top"].wrapMode = WrapMode.Loop;
        
        clip["ToFloor"].layer = 2;
        clip["ToFloor"].wrapMode = WrapMode.Once;
        
        clip["ToFloor_Idle"].layer = 2;
        clip["ToFloor_Idle"].wrapMode = WrapMode.Loop;

        clip["TakeOut_Cutscene"].layer = 1;
        clip["TakeOut_Cutscene"].wrapMode = WrapMode.Once;
        
        clip.Stop();
        clip.Play("idle");

        SetTintColor(mDefaultTintColor);
    }

    /// <summary>
    /// 法奔轉場用，隱藏法奔
    /// </summary>
    public void Hide()
    {
        clip.Stop();
        // Deactivates at once with no fade; setting STATE_HIDDEN also makes a later Disappear
        // return early.
        SMMTools.SetActive(gameObject, false);
        mState = STATE_HIDDEN;
    }

    /// <summary>
    /// 法奔轉場用，顯示法奔
    /// </summary>
    public void Appear()
    {
        // Snapping the mirror scale to the facing here means Update finds them equal and does not
        // start a turn animation on the first frame.
        float faceScaleX = (cockpit.face == Agent.FACE_LEFT) ? -1f : 1f;
        if (body.localScale.x != faceScaleX)
        {
            body.localScale = new Vector3(faceScaleX, 1f, 1f);
        }

        mIsTurning = false;
        SMMTools.SetActive(gameObject, true);
        // Cancels any pending StepDisappear, which would otherwise deactivate the object after it
        // reappears, along with turn and tint coroutines; mIsTurning is cleared above because a
        // stopped StepTurning never resets it.
        StopAllCoroutines();
        ReloadClip();

        sound.Play(appearSound);
        sound.RemoveAllSources(2f);

        // Fades from the current tint to alpha 1 × 0.8 = 0.8 over 0.2 seconds.
        FadeTo(1f, 0.2f);
        clip.CrossFade("idle");
        mState = STATE_IDLING;
    }

    /// <summary>
    /// 法奔轉場用，消失
    /// </summary>
    public void Disappear()
    {
        if (!SMMTools.GetActive(gameObject))
        {
            return;
        }

        // The two guards make Disappear a no-op on an inactive or already hidden foban, so the
        // fade and the delayed deactivation start only once.
        if (mState == STATE_HIDDEN)
        {
            return;
        }

        mState = STATE_HIDDEN;
        FadeTo(0f, 0.2f);
        StartCoroutine(StepDisappear(1f));
    }

    /// <summary>
    /// 延遲將將法奔Deactive
    /// </summary>
    /// <param name="sec"></param>
    /// <returns></returns>
    IEnumerator StepDisappear(float sec)
    {
        yield return new WaitForSeconds(sec);

        SMMTools.SetActive(gameObject, false);
    }

    #region Agent Events
    public override void OnRegister()
    {
        mIsTurning = false;
        World.current.foban = this;
        ReloadClip();
        // Overrides the 0.8-alpha default tint that ReloadClip set just above with opaque white.
        SetTintColor(Color.white);
    }

    public override void OnUnregister()
    {
        // Only clears the world reference if it still points here, so unregistering an older
        // instance leaves a newer registered foban in place.
        if (World.current.foban == this)
        {
            World.current.foban = null;
        }
        mDelegate = null;
        SetCollidersEnable(true);

        blastParticle.Stop();
        blastParticle.Clear();

        SetShieldEnable(false);
        // SetShieldEnable only stops the shield particles if mShield was true, but these Clear
        // calls wipe any remaining shield particles either way.
        shieldParticle.Clear();
        leftShieldParticle.Clear();
        rightShieldParticle.Clear();
        cockpit.message = Agent.MESSAGE_NORMAL;
        mState = STATE_IDLING;
        StopAllCoroutines();
        base.OnUnregister();
    }

    public void SetDelegate(FobanDelegate value)
    {
        mDelegate = value;
    }
    #endregion
    
    /// <summary>
    /// 将颜色转换成指定的颜色
    /// </summary>
    /// <param name="color"></param>
    private void SetTintColor(Color color)
    {
        mTintColor = color;
        material.SetColor("_Color", color);
    }

    /// <summary>
    /// 渐变颜色
    /// </summary>
    /// <param name="targetColor"></param>
    /// <param name="sec"></param>
    /// <returns></returns>
    IEnumerator StepLerpColor(Color targetColor, float sec)
    {
        // Each tint coroutine takes a new token from a counter that wraps at 1024; when a later
        // coroutine bumps mTintId, the loop condition fails and this one stops. For example, a
        // FadeTo started during a highlight makes the highlight exit on its next check.
        mTintId = (mTintId+1)%1024;
        int pk = mTintId;

        float timer = 0;
        while (pk == mTintId)
        {
            timer += Time.deltaTime;
            // Progress is elapsed time over duration, clamped: with sec = 0.2 and 0.05 second
            // frames it goes 0.25, 0.5, 0.75, 1.
            float progress = Mathf.Clamp01(timer/sec);
            // Because mTintColor is updated each frame, the lerp starts from the color reached so
            // far, so the change is front-loaded rather than linear, but at progress 1 the color
            // equals the target exactly.
            SetTintColor(Color.Lerp(mTintColor, targetColor, progress));
            if (progress >= 1f)
            {
                break;
            }

            yield return null;
        }
    }
    /// <summary>
    /// 在指定颜色与预设颜色之间来回闪烁
    /// </summary>
    /// <param name="targetColor"></param>
    /// <returns></returns>
    IEnumerator StepHighlightColor(Color targetColor)
    {
        mTintId = (mTintId+1)%1024;
        int pk = mTintId;
        
        // Flashes without end: 0.2 seconds easing toward the target, then 0.2 seconds easing back
        // to the default tint, until another tint coroutine changes mTintId. Each frame closes 8 ×
        // smoothDeltaTime of the remaining gap, about 13% at 60 frames per second.
        Color c = mTintColor;
        float timer = 0;
        while (true)
        {
            timer = 0;
            while (timer < 0.2f)
            {
                if (pk != mTintId)
                {
                    yield break;
                }
                c = Color.Lerp(c, targetColor, 8f*Time.smoothDeltaTime);
                SetTintColor(c);
                yield return null;
                timer+=Time.deltaTime;
            }
            timer = 0;
            while (timer < 0.2f)
            {
                if (pk != mTintId)
                {
                    yield break;
                }
                c = Color.Lerp(c, mDefaultTintColor, 8f*Time.smoothDeltaTime);
                SetTintColor(c);
                yield return null;
                timer+=Time.deltaTime;
            }
        }
    }
    /// <summary>
    /// StartCoroutine runs the flasher up to its first yield right away, so by the next line
    /// mTintId already holds the flasher's token and this wrapper shares it.
    /// </summary>
    IEnumerator StepHighlightColor(Color targetColor, float sec)
    {
        StartCoroutine(StepHighlightColor(targetColor));
        
        int pk = mTintId;
        float timer = 0;
        // If another tint coroutine takes over during the wait, this wrapper quits without
        // restoring the default color.
        while (timer < sec)
        {
            if (pk != mTintId)
            {
                yield break;
            }

            yield return null;
            timer+=Time.deltaTime;
        }
        
        // Starting StepLerpColor changes the token, which ends the flasher, and then fades back to
        // the default tint over 0.3 seconds.
        yield return StartCoroutine(StepLerpColor(mDefaultTintColor, 0.3f));
    }

    /// <summary>
    /// 會暫時把Foban高亮一下
    /// </summary>
    /// <param name="targetColor"></param>
    /// <param name="sec">高亮幾秒後回復原本顏色</param>
    /// <returns></returns>
    public Coroutine HighlightColor(Color targetColor, float sec)
    {
        return StartCoroutine(StepHighlightColor(targetColor, sec));
    }
    public Coroutine FadeTo(float alpha, float sec)
    {
        // Keeps RGB white and scales the requested alpha by the default 0.8, so FadeTo(1, t) gives
        // alpha 0.8 and FadeTo(0.5, t) gives 0.4; any other tint is dropped.
        return StartCoroutine(StepLerpColor(new Color(1f, 1f, 1f, alpha*mDefaultTintColor.a), sec));
    }

    /// <summary>
    /// 讓法奔自己Update
    /// </summary>
    /// <param name="deltaTime"></param>
    private void UpdatePilot(float deltaTime)
    {
        // Direction is zeroed before the pause and GamePad.level checks, so the foban stops moving
        // whenever input is skipped.
        cockpit.direction.x = 0f;
        cockpit.direction.y = 0f;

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
        // Horizontal input was snapped to -1, 0 or 1 while vertical stays analog: h = 0.3, v = 0.3
        // gives direction (1, 0.3).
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

        // 按下当前的按钮触发器
        if (GamePad.GetButtonDown(GamePad.BUTTON_ACTION, cockpit.gamePadIndex))
        {
            ButtonTrigger tri = World.current.buttonTrigger;
            if (tri != null) tri.PressButton();
        }
    }

    /// <summary>
    /// 更新Foban各种行为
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
            // A mismatch between facing and mirror scale starts a single StepTurning; mIsTurning
            // blocks further starts until that turn finishes.
            float faceScaleX = (cockpit.face == Agent.FACE_LEFT) ? -1f : 1f;
            if (body.localScale.x != faceScaleX)
            {
                mIsTurning = true;
                StartCoroutine(StepTurning());
            }
        }

        // 移动，這是飛行，不受重力影響
        body.position += cockpit.direction*(flySpeed*deltaTime);
    }

    /// <summary>
    /// 標記為轉向中，暫停自動轉向
    /// </summary>
    public void StartTurning()
    {
        mIsTurning = true;
    }
    /// <summary>
    /// 取消轉向中的標記
    /// </summary>
    public void StopTurning()
    {
        mIsTurning = false;
    }
    IEnumerator StepTurning()
    {
        // Fades to alpha 0 over 0.15 seconds, flips while invisible, then fades back in; the
        // facing is read after the fade-out so the latest direction is used. If another tint
        // coroutine takes the token, the yielded fade ends early and the turn carries on.
        mIsTurning = true;

        // 角色渐出
        yield return FadeTo(0f, 0.15f);

        // 设定与面向相符合的左右镜像
        float expectScaleX = (cockpit.face == Agent.FACE_LEFT) ? -1f : 1f;
        if (body.localScale.x != expectScaleX)
        {
            body.localScale = new Vector3(expectScaleX, 1f, 1f);
        }

        yield return FadeTo(1f, 0.15f);

        mIsTurning = false;
    }

    /// <summary>
    /// 角色死亡的事件处理方法。
    /// </summary>
    public override void OnDead()
    {
        // 生成翅膀破掉的效果
        World.current.SpawnAgent(Family.FX_FARGO_DEAD, body.position, Quaternion.identity);

        // 从世界移除
        World.current.DespawnAgent(this);

        // 0.5秒后重新开始关卡
        World.current.ResetLevel(0.5f);
    }

    /// <summary>
    /// 处理碰撞事件
    /// </summary>
    /// <param name="collision"></param>
    public void OnCollisionEnter(Collision collision)
    {
        Collider other = collision.collider;
        
        // 如果碰撞器不同, 保存对应的Agent
        if (mLastCollisionCollider != other)
        {
            // GetComponent runs only when the collider differs from the last one, so the duplicate
            // event from FobanCollider and Foban reuses the cached agent; a collider without an
            // Agent caches null and is ignored.
            mLastCollisionCollider = other;
            mLastCollisionAgent = collision.gameObject.GetComponent<Agent>();
        }
        
        // 处理碰撞事件
        if (mLastCollisionAgent != null)
        {
            Vector3 collisionPoint = collision.contacts[0].point;
            // The first contact point is kept relative to the body position, while the world-space
            // point and a value of 3 are passed to the touched agent.
            mLastCollisionPoint = collisionPoint-body.position;
            mLastCollisionAgent.OnTouchMonster(this, collisionPoint, 3f);
        }
    }
    
    /// <summary>
    /// 开关所有碰撞器
    /// </summary>
    public void SetCollidersEnable(bool value)
    {
        for (int idx=colliders.Length-1; idx>=0; --idx)
        {
            colliders[idx].enabled = value;
        }
    }

    /// <summary>
    /// 是否有Shield
    /// </summary>
    public bool HasShield()
    {
        return mShield;
    }

    /// <summary>
    /// 开启或关闭顯示护盾
    /// </summary>
    public void SetShieldEnable(bool value)
    {
        if (value == mShield)
        {
            return;
        }

        mShield = value;
        
        if (mShield)
        {
            // Play(true) and Stop(true) also apply to each particle system's children.
            shieldParticle.Play(true);
            leftShieldParticle.Play(true);
            rightShieldParticle.Play(true);
        }
        else
        {
            shieldParticle.Stop(true);
            leftShieldParticle.Stop(true);
            rightShieldParticle.Stop(true);
        }
    }

    #region Impact functions

    /// <summary>
    /// 处理特定Weapon火箭的碰撞
    /// </summary>
    public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
    {
        if (mDelegate != null)
        {
            mDelegate.OnFobanHitRocket(this, rocket, hitPoint);
        }
        else
        {
            base.OnHitRocket(rocket, hitPoint);
        }
    }

    /// <summary>
    /// 忽略尖刺、子弹与重击
    /// </summary>
    public override void OnHitSpike(Transform sender, Collision collision)
    {
    }
    public override void OnHitTrooperBullet(Agent sender)
    {
    }
    public override void OnSmash(Agent sender)
    {
    }

    #endregion
}
