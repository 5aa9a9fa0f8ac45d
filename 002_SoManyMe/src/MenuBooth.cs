/*
 * Runs a pause menu of four buttons (restart, help, options, exit) driven by gamepad axes, the
 * mouse wheel or clicks. ShowMenuBooth resets the buttons and cursor, activates the object and
 * starts StepShowMenuBooth. That long-running coroutine ignores input until Play moves it from
 * idle to menu selection. Selection changes go through SelectMenuButtonByIndex, which updates
 * button scales, starts the cursor animation and rewrites the hint labels on the root PauseBooth.
 * Accept opens the help or options booth and waits for it, or asks ConfirmBooth before restarting
 * or quitting; cancel hands control back to the root.
 */
using UnityEngine;
using System.Collections;

public class MenuBooth : MonoBehaviour, MenuButtonDelegate 
{
    /// <summary>
    /// The menu loop reads input only in STATE_SELECT_MENU; in STATE_IDLE it just waits until Play
    /// is called.
    /// </summary>
    private const int STATE_IDLE = 0;
    private const int STATE_SELECT_MENU = 1;

    private const int TOTAL_MENU_BUTTONS = 4;

    /// <summary>
    /// Keys for the hold-to-repeat tracker; the menu loop passes in only UP and DOWN.
    /// </summary>
    private const int BUTTON_LEFT = 51;
    private const int BUTTON_RIGHT = 52;
    private const int BUTTON_UP = 53;
    private const int BUTTON_DOWN = 54;

    public bool debug;
    public PauseBooth root;
    public MenuButton restartButton;
    public MenuButton howToButton;
    public MenuButton optionsButton;
    public MenuButton exitButton;
    public OptionsBooth optionsBooth;
    public HelpBooth helpBooth;
    public Transform cursor;
    public Transform cursorRightArrow;
    public ConfirmBooth confirmBooth;

    private int mState = STATE_SELECT_MENU;
    private int mSelectedButtonIndex;

    /// <summary>
    /// Hold-to-repeat state: which direction is held, how many repeats have fired and the time left
    /// until the next one.
    /// </summary>
    private int mLastButtonKey;
    private int mLastButtonCounter;
    private float mLastButtonTimer;

    private Vector3 mLastMousePoint;
    /// <summary>
    /// Set by a mouse click on a button and consumed by the menu loop as if accept had been
    /// pressed.
    /// </summary>
    private bool mClicked;
    /// <summary>
    /// True while StepLerpingCursor runs, so selection changes reuse it instead of starting
    /// another.
    /// </summary>
    private bool mLerpingCursor;

    /// <summary>
    /// Maps index 0 to 3 to the buttons in menu order; any other index gives null.
    /// </summary>
    private MenuButton GetMenuButton(int index)
    {
        switch(index)
        {
            case 0:
                return restartButton;
            case 1:
                return howToButton;
            case 2:
                return optionsButton;
            case 3:
                return exitButton;
            default:
                return null;
        }
    }

    public Coroutine ShowMenuBooth()
    {
        OnRegister();

        // The loop reads no input until Play switches the state to menu selection.
        mState = STATE_IDLE;
        SMMTools.SetActive(gameObject, true);
        return StartCoroutine(StepShowMenuBooth());
    }

    void OnRegister()
    {
        ResetRepeatButton();

        mLerpingCursor = false;
        

        // Configure menu buttons
        for(int i = 0; i < TOTAL_MENU_BUTTONS; ++i)
        {
            MenuButton button = GetMenuButton(i);
            // The tag doubles as the button's index, which OnClickMenuButton hands back to
            // SelectMenuButtonByIndex.
            button.buttonTag = i;
            button.OnRegister();
            button.SetDelegate(this);
        }

        MenuButton b = GetMenuButton(0);

        float posY = b.body.localPosition.y;

        // The arrow sits past the end of the label: a relativeSize.x of 2 places it at 2 × 75 + 20
        // = 170.
        float arrowX = b.label.relativeSize.x * 75f + 20f;
        float arrowY = 8f;

        // The cursor keeps this fixed x and only moves vertically between buttons.
        float cursorX = -750f;
        
        cursor.localPosition = new Vector3(cursorX, posY);
        cursorRightArrow.localPosition = new Vector3(arrowX, arrowY);

        mSelectedButtonIndex = 0;

        // Configure options and help booth
        SMMTools.SetActive(optionsBooth.gameObject, false);
        SMMTools.SetActive(helpBooth.gameObject, false);
    }   

    IEnumerator StepShowMenuBooth()
    {
        // Selecting index 0 also starts the cursor lerp and fills the labels before any input is
        // read.
        SelectMenuButtonByIndex(0);

        while(true)
        {
            if(mState == STATE_SELECT_MENU)
            {
                // Cancel waits one frame, lets the root close the booth and drops to idle. The
                // coroutine keeps running and resumes reading input after the next Play.
                if(GamePad.GetButtonDown(GamePad.BUTTON_CANCEL))
                {
                    UISound.Instance.UICancel();
                    yield return null;

                    root.OnExitBooth();
                    mState = STATE_IDLE;
                    continue;
                }
                else 
                    if(GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) || mClicked)
                    {
                        // A click already played its sound in OnClickMenuButton, so the sound is
                        // played here only for the accept button.
                        if(!mClicked)
                            UISound.Instance.UIOk();

                        // Only the booth belonging to the chosen entry is activated; both stay off
                        // for restart and exit.
                        SMMTools.SetActive(helpBooth.gameObject, mSelectedButtonIndex == 1);
                        SMMTools.SetActive(optionsBooth.gameObject, mSelectedButtonIndex == 2);

                        mClicked = false;

                        // Restart: after confirmation the pause ends, the curtain camera is raised
                        // to depth 90 and the curtain fades to 1 over 0.3 s before the current
                        // scene is reloaded.
                        if(mSelectedButtonIndex == 0)
                        {
                            yield return null;
                            yield return confirmBooth.ShowConfirm(Localized.Text("Restart Level?"), Localized.Text("Restart", "Restart Level? - Restart"), Localized.Text("Cancel", "Restart Level? - Cancel"), false);
                            
                            if(confirmBooth.resultValue)
                            {
                                World.current.ExitPause();                                
                                World.current.curtain.curtainCamera.depth = 90f;
                                yield return World.current.curtain.FadeTo(1f, 0.3f);                                                                
                                World.current.LoadLevel(Application.loadedLevelName);
                                // Parks this coroutine instead of returning to input handling
                                // while the new level loads.
                                yield return new WaitForSeconds(100f);
                            }
                            // A declined confirmation goes straight back to the loop, skipping the
                            // frame wait at the bottom.
                            continue;
                        }
                        else
                            if(mSelectedButtonIndex == 1)
                            {
                                yield return null;
                                yield return helpBooth.ShowHelpBooth();
                                // The sub-booth's coroutine has finished, so it is deactivated and
                                // the labels are rewritten for the current entry.
                                SMMTools.SetActive(helpBooth.gameObject, false);

                                ReloadKeysLabel();
                            }
                            else
                                if(mSelectedButtonIndex == 2)
                                {
                                    yield return null;
                                    yield return optionsBooth.ShowOptionsBooth();
                                    SMMTools.SetActive(optionsBooth.gameObject, false);

                                    ReloadKeysLabel();
                                }
                                else
                                    if(mSelectedButtonIndex == 3)
                                    {
                                        yield return null;
                                        yield return confirmBooth.ShowConfirm(Localized.Text("Exit Game?"), Localized.Text("Exit", "Exit Game? - Exit"), Localized.Text("Cancel", "Exit Game? - Cancel"), false);

                                        // Exit follows the same curtain sequence as restart but
                                        // ends by quitting the game.
                                        if(confirmBooth.resultValue)
                                        {                               
                                            World.current.ExitPause();
                                            World.current.curtain.curtainCamera.depth = 90f;
                                            yield return World.current.curtain.FadeTo(1f, 0.3f);
                                            World.current.QuitGame();
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        // Any other index does nothing but wait a frame.
                                        yield return null;
                                        continue;
                                    }
                    }
                    else
                    {                
                        // Check buttons
                        // Check mouse
                        float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
                        if(mouseScroll < 0f)
                        {
                            mLastMousePoint = Input.mousePosition;
                            if(mSelectedButtonIndex + 1 < TOTAL_MENU_BUTTONS)
                            {
                                UISound.Instance.UIMove();
                                SelectMenuButtonByIndex(mSelectedButtonIndex + 1);
                            }
                            yield return null;
                            continue;
                        }
                        else
                            if(mouseScroll > 0f)
                            {
                                mLastMousePoint = Input.mousePosition;
                                if(mSelectedButtonIndex > 0)
                                {
                                    UISound.Instance.UIMove();
                                    SelectMenuButtonByIndex(mSelectedButtonIndex - 1);
                                }
                                yield return null;
                                continue;
                            }                        
                        else
                            if(GamePad.GetAxis(GamePad.AXIS_VERTICAL) > 0.2f)
                            {
                                if(mSelectedButtonIndex > 0)
                                {
                                    UISound.Instance.UIMove();
                                    SelectMenuButtonByIndex(mSelectedButtonIndex - 1);
                                }

                                // The wait ends when the stick is released or the repeat delay
                                // runs out. In the second case the next loop pass moves again, so
                                // a steady hold repeats after about 0.4 s, then every 0.1 s, and
                                // from the fifth step every 0.05 s.
                                while(IsJustPressingRepeatButton(BUTTON_UP, Time.deltaTime))
                                    yield return null;

                                yield return null;
                                continue;
                            }
                            else
                                if(GamePad.GetAxis(GamePad.AXIS_VERTICAL) < -0.2f)
                                {
                                    if(mSelectedButtonIndex + 1 < TOTAL_MENU_BUTTONS)
                                    {
                                        UISound.Instance.UIMove();
                                        SelectMenuButtonByIndex(mSelectedButtonIndex + 1);
                                    }

                                    // Same hold-to-repeat handling as above, for moving down.
                                    while(IsJustPressingRepeatButton(BUTTON_DOWN, Time.deltaTime))
                                        yield return null;

                                    yield return null;
                                    continue;
                                }
                    }
            }
            
            // Idle state and frames with no input just wait a frame.
            yield return null;
        }
    }

    void ResetRepeatButton()
    {
        mLastButtonKey = 0;
    }

    /// <summary>
    /// Returns false when the direction for buttonKey is no longer held, and forgets it. Returns
    /// true on the first call for a newly held key, then true while its timer counts down. Once the
    /// timer runs out it returns false and reloads the timer for the next repeat.
    /// </summary>
    bool IsJustPressingRepeatButton(int buttonKey, float dt)
    {        
        switch(buttonKey)
        {
            case BUTTON_UP:
                if(GamePad.GetAxis(GamePad.AXIS_VERTICAL) <= 0.2f)
                {
                    ResetRepeatButton();
                    return false;
                }
                break;
            case BUTTON_DOWN:
                if(GamePad.GetAxis(GamePad.AXIS_VERTICAL) >= -0.2f)
                {
                    ResetRepeatButton();
                    return false;
                }
                break;
            case BUTTON_RIGHT:
                if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) <= 0.2f)
                {
                    ResetRepeatButton();
                    return false;
                }
                break;
            case BUTTON_LEFT:
                if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) >= -0.2f)
                {
                    ResetRepeatButton();
                    return false;
                }
                break;
        }

        // New key: the caller has already made the first step, so this arms the 0.4 s initial
        // delay.
        if(mLastButtonKey != buttonKey)
        {
            mLastButtonKey = buttonKey;
            mLastButtonCounter = 1;
            mLastButtonTimer = 0.4f;
            return true;
        }
        else
        {        
            // dt arrives as scaled deltaTime; dividing by timeScale turns it into real seconds.
            mLastButtonTimer -= dt / Time.timeScale;
            if(mLastButtonTimer <= 0f)
            {
                mLastButtonCounter += 1;

                // Counter trace: the first three expiries raise it to 2, 3 and 4 with 0.1 s
                // reloads, and from 5 on the reload is 0.05 s, so a long hold speeds up.
                if(mLastButtonCounter > 4)
                    mLastButtonTimer = 0.05f;
                else
                    mLastButtonTimer = 0.1f;               

                return false;
            }
        }
        return true;        
    }

    public void OnClickMenuButton(MenuButton sender)
    {
        UISound.Instance.UIOk();

        // Each sub-booth not belonging to the clicked button has its running actions stopped.
        if(optionsButton != sender)
            optionsBooth.StopAllActions();

        if(howToButton != sender)
            helpBooth.StopAllActions();
        
        SelectMenuButtonByIndex(sender.buttonTag);
        // Read only in STATE_SELECT_MENU; while idle the flag stays set, and the click is acted on
        // once Play switches the state.
        mClicked = true;
    }

    public void SelectMenuButtonByIndex(int index)
    {
        mSelectedButtonIndex = index;        
        ReloadCursorAndButtons();
        ReloadKeysLabel();
    }

    void ReloadKeysLabel()
    {
        // The key hint is the same for every entry; only screenLabel depends on the selection.
        root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] SELECT   [button:cancel] EXIT"));

        if(mSelectedButtonIndex == 0)
            root.screenLabel.text = Localized.Text("Restart this Level");
        else
            if(mSelectedButtonIndex == 1)
                root.screenLabel.text = Localized.Text("Tips & Tricks");
            else
                if(mSelectedButtonIndex == 2)
                    root.screenLabel.text = Localized.Text("Customize Game");
                else
                    if(mSelectedButtonIndex == 3)
                    {
                        // With a keyboard the exit entry reads as exiting to Windows; every other
                        // controller family gets the generic text.
                        byte family = GamePad.GetControllerFamily();
                        switch(family)
                        {
                            case GamePad.CONTROLLER_KEYBOARD:
                                root.screenLabel.text = Localized.Text("Exit to Windows");
                                break;
                            default:
                                root.screenLabel.text = Localized.Text("Exit Game");
                                break;
                        }
                       
                    }
  
    }

    public void ReloadCursorAndButtons()
    {
        for(int i = 0; i < TOTAL_MENU_BUTTONS; ++i)
        {
            MenuButton button = GetMenuButton(i);
            button.SetSelected(mSelectedButtonIndex == i);
        }

        // A running lerp notices the new index on its next frame, so only one lerp is started.
        if(!mLerpingCursor)
        {
            mLerpingCursor = true;
            StartCoroutine(StepLerpingCursor());
        }
    }

    IEnumerator StepLerpingCursor()
    {
        mLerpingCursor = true;

        float cursorX = -750f;

        float cursorY = cursor.localPosition.y;        

        float lerpTimer = 0f;
        // index remembers which button the lerp targets; when the selection changes, the timer
        // restarts toward the new button.
        int index = mSelectedButtonIndex;
        MenuButton button = GetMenuButton(index);

        float arrowX = cursorRightArrow.localPosition.x;
        float arrowY = 8f;

        float targetArrowX = button.label.relativeSize.x * 75f + 20f;        
        float targetCursorY = button.body.localPosition.y;
        
        while(true) 
        {
            if(index != mSelectedButtonIndex)
            {
                lerpTimer = 0f;
                index = mSelectedButtonIndex;
                button = GetMenuButton(index);
                targetArrowX = button.label.relativeSize.x * 75f + 20f;
                targetCursorY = button.body.localPosition.y;
            }

            lerpTimer += Time.deltaTime / Time.timeScale;
            float progress = Mathf.Clamp01(lerpTimer / 0.5f);
            
            // Lerping from the current value by a growing progress gives an accelerating ease that
            // lands exactly on the target when progress reaches 1 after 0.5 s. For example, at
            // progress 0.1 the cursor covers 10% of what remains on that frame.
            cursorY = Mathf.Lerp(cursorY, targetCursorY, progress);
            
            arrowX = Mathf.Lerp(arrowX, targetArrowX, progress);
            arrowY = 8f;
            
            cursor.localPosition = new Vector3(cursorX, cursorY);
            cursorRightArrow.localPosition = new Vector3(arrowX, arrowY);

            if(progress >= 1f)
                break;
            
            yield return null;
        }

        mLerpingCursor = false;
    }

    public void Play()
    {
        // Only an idle booth is switched to menu selection; calling this while already selecting
        // changes nothing.
        if(mState == STATE_IDLE)
        {
          mState = STATE_SELECT_MENU;            
        }
    }

    // Debug
    void Start()
    {
        // With debug set, the booth opens itself on start but still waits for Play before reading
        // input.
        if(debug)
            ShowMenuBooth();
    }
        
}
