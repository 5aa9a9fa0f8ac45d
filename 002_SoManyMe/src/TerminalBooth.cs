/*
 * Runs an in-game command console. The first ShowTerminal call builds one persistent terminal from
 * a prefab and sets the terminal bit in GamePad.level. Each frame, Update reads typed characters
 * into the input label and hands the line to OnSubmit on return or a percent sign; Awake also
 * sends the input widget's own submit event there. OnSubmit echoes the line into the output label
 * and passes slash-prefixed lines to OnCommand, a chain of tests where the first match runs and
 * returns. Apart from the cheat toggle, every command needs the static enabledCheat flag, and
 * scripted batches go through ExecuteCommands.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;
using System;

/// <summary>
/// At most one instance is created through ShowTerminal and kept in the static shared field.
/// Commands write their results into the output label rather than returning values, and command
/// failures are reported there as text lines instead of exceptions wherever a try block or null
/// check is present.
/// </summary>
public class TerminalBooth : MonoBehaviour {

    /// <summary>
    /// Output log. OnSubmit replaces its text with the submitted line, and each command then
    /// appends its result as a new line indented by two spaces.
    /// </summary>
    public UILabel outputField;
    /// <summary>
    /// Update shows the line being typed in its label, and its text is emptied on every submit.
    /// Awake dereferences this field, so it has to be assigned on the prefab before the object
    /// wakes.
    /// </summary>
    public UIInput inputField;

    /// <summary>
    /// Set on the first ShowTerminal call and reused afterwards. Its object is marked
    /// DontDestroyOnLoad, so the same terminal and its output text survive level loads.
    /// </summary>
    private static TerminalBooth shared;
    /// <summary>
    /// Gates every command except '/cheat on' and '/cheat off'. Because it is static, it keeps its
    /// value for the rest of the run regardless of scene loads, and it starts false.
    /// </summary>
    public static bool enabledCheat = false;

    public static void ShowTerminal(string text) {
        // Only the first call loads 'Prefab/Terminal'. Later calls reuse the stored component, so
        // repeated calls never stack terminals.
        if (shared == null) {
            GameObject prefab = Resources.Load("Prefab/Terminal") as GameObject;
            GameObject myObject = (GameObject) Instantiate(prefab);
            shared = myObject.GetComponent<TerminalBooth>();
            DontDestroyOnLoad(myObject);
        }
        SMMTools.SetActive(shared.gameObject, true);
        // Sets only the LEVEL_TERMINAL bit and leaves the other bits of GamePad.level as they
        // were. HideTerminal clears the same bit with an AND of its complement.
        GamePad.level |= GamePad.LEVEL_TERMINAL;
        // SetText fills both the label and the text, so the given string appears as the line being
        // edited.
        shared.SetText(text);
    }
    
    /// <summary>
    /// Calls the single-string overload first, so that shared exists and the input line is empty
    /// before any line runs. The output label keeps its current text and each line is appended to
    /// it by ExecuteCommands.
    /// </summary>
    public static void ShowTerminal(string[] lines) {
        ShowTerminal(string.Empty);
        shared.ExecuteCommands(lines);
    }
    
    /// <summary>
    /// Clears the terminal bit set by ShowTerminal, then passes false to SMMTools.SetActive for
    /// this object. Commands that hand control to another screen call this right after starting it.
    /// </summary>
    void HideTerminal() {
        GamePad.level &= ~GamePad.LEVEL_TERMINAL;
        SMMTools.SetActive(this.gameObject, false);
    }

    void Awake() {
        // Routes the input widget's own submit event into the same OnSubmit path that Update uses
        // for return and percent keys.
        inputField.onSubmit = new UIInput.OnSubmit(OnSubmit);
    }

    public void OnSubmit(string message) {
        // Emptied before anything else. Update copies inputField.text back into the label after
        // calling this method, so the typed line ends up blank.
        inputField.text = string.Empty;
        // An empty submission closes the terminal instead of echoing anything.
        if (message.Length <= 0) {
            inputField.text = string.Empty;
            HideTerminal();
            return;
        }
        // Replaces rather than appends, so each submitted line starts a fresh output with itself
        // at the top and the command's results below it.
        outputField.text = message;
        // Lines without a leading slash are only echoed and never executed.
        if (message.StartsWith("/")) {
            OnCommand(message);
        }
    }
    
    /// <summary>
    /// Returns the GameObject of the first loaded object of type T that FindObjectOfType reports,
    /// or null when there is none. The /fps, /safezone and /explorer commands use it to decide
    /// whether to create or destroy their helper object.
    /// </summary>
    private GameObject Find<T> () where T: MonoBehaviour {
        T t = FindObjectOfType(typeof(T)) as T;
        if (t != null) {
            return t.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Echoes each line on its own output line before running it, so every result appears under the
    /// command that produced it. Lines go straight into OnCommand, so they need the slash prefix
    /// and, apart from the cheat toggle, enabledCheat like typed lines. A '/clear' in the list
    /// wipes the echoes written before it.
    /// </summary>
    private void ExecuteCommands(string[] lines) {
        for (int i = 0; i < lines.Length; ++i) {
            string line = lines[i];
            outputField.text += "\n" + line;
            OnCommand(line);
        }
    }

    /// <summary>
    /// A coroutine that makes the player's body speak one line in a short chat scene. It starts a
    /// cut scene and resets the player's cockpit before the chat steps, then ends the cut scene
    /// once the chat scene is over. Each yield waits on the chat object's step before the next one
    /// begins.
    /// </summary>
    IEnumerator StepSay(string text) {
        GamePad.StartCutScene();
        World.current.player.cockpit.Reset();
        ChatBooth chat = World.current.chat;
        yield return chat.BeginShortScene();
        yield return chat.Say(World.current.player.body, text);
        yield return chat.EndShortScene();
        GamePad.EndCutScene();
    }

    /// <summary>
    /// Dispatches one command line. Tests run in source order and the first match returns, so a
    /// prefix test placed before a more specific equality test would swallow it. Anything
    /// unmatched, and everything except the cheat toggle while cheats are off, ends at the
    /// unknown-command line.
    /// </summary>
    private void OnCommand(string text) {
        // Every pipe character is removed before matching, so '/gi|ve coin' is treated as '/give
        // coin'.
        text = text.Replace("|", string.Empty);
        // The toggle is tested before the enabledCheat gate, so cheats can be switched on while
        // they are off.
        if (text.Equals("/cheat on")) {
            enabledCheat = true;
            return;
        }
        if (text.Equals("/cheat off")) {
            enabledCheat = false;
            return;
        }
        if (enabledCheat) {
            if (text.Equals("/clear")) {
                outputField.text = string.Empty;
                return;
            }
            // Moves a keycard whose GameObject name matches the argument, ignoring case, to the
            // player's position. For example, '/grab RedCard' compares 'redcard' against each
            // lowered object name.
            if (text.StartsWith("/grab ")) {
                Agent agent = World.current.player;
                // Bails out with a message when there is no player, because the card is moved to
                // the player's transform.
                if (agent == null) {
                    outputField.text += string.Format("\n  no player");
                    return;
                }
                string name = text.Substring("/grab ".Length).Trim();
                Keycard[] cards = FindObjectsOfType(typeof(Keycard)) as Keycard[];
                // Walks the array from its end. The first match found this way moves and returns,
                // so when names repeat only one card moves.
                for (int i = cards.Length - 1; i >= 0; --i) {
                    Keycard card = cards[i];
                    if (card == null) 
                        continue;
                    if (card.gameObject == null)
                        continue;
                    if (card.gameObject.name.ToLower() == name.ToLower()) {
                        card.transform.position = agent.transform.position;
                        return;
                    }
                }
                // Reached only when no card name matched.
                outputField.text += string.Format("\n  '{0}' not found", name);
                return;
            }
            // Calls the player's OnDead handler directly; it is guarded by the same no-player
            // check as the other player commands.
            if (text.Equals("/dead")) {
                Agent agent = World.current.player;
                if (agent == null) {
                    outputField.text += string.Format("\n  no player");
                    return;
                }
                agent.OnDead();
                return;
            }
            // Everything after '/say ' becomes the spoken line, trimmed, and the terminal closes
            // while the chat plays.
            if (text.StartsWith("/say ")) {
                Agent agent = World.current.player;
                if (agent == null) {
                    outputField.text += string.Format("\n  no player");
                    return;
                }
                string name = text.Substring("/say ".Length).Trim();
                // The chat object is activated first because Unity cannot start a coroutine on an
                // inactive object. StartCoroutine is also called on the chat rather than on this
                // terminal, so HideTerminal on the next line does not stop the scene.
                SMMTools.SetActive(World.current.chat.gameObject, true);
                World.current.chat.StartCoroutine(StepSay(name));
                HideTerminal();
                return;
            }
            // Shows the summary screen and closes the terminal so it does not sit over it.
            if (text.Equals("/summary")) {
                World.current.summary.ShowSummary();
                HideTerminal();
                return;
            }
            // Tested before the '/profile' prefix test further down; otherwise this exact text
            // would be handled as a profile listing.
            if (text.Equals("/profileroot")) {
                outputField.text += string.Format("\n  {0}", Preference.GetRootDirectory());
                return;
            }
            if (text.Equals("/startbooth")) {
                World.current.ShowStartBooth();
                HideTerminal();
                return;
            }
            // Resets all stats through SteamGameObject and then stores them, so the reset is
            // pushed immediately.
            if (text.Equals("/resetsteam")) {
                SteamGameObject.ResetAllStats();
                SteamGameObject.StoreStats();
                return;
            }
            // The argument form must come before the bare '/steam' equality test. '/steam '
            // followed only by spaces still lands here with an empty name.
            if (text.StartsWith("/steam ")) {
                string achvName = text.Substring("/steam ".Length).Trim();
                SteamGameObject.ActivateGameOverlay(achvName);
                HideTerminal();
                return;
            }
            if (text.Equals("/steam")) {
                string name = null;
                // Maps known state numbers to labels. Any other value leaves name null, which
                // string.Format prints as empty text after 'steam: '.
                switch (SteamGameObject.state) {
                    case 0: name = "idle"; break;
                    case 2: name = "dll not found"; break;
                    case 3: name = "init failed"; break;
                    case 1: name = "require restart"; break;
                    case 10: name = "ok"; break;
                }
                outputField.text += string.Format("\n  steam: {0}", name);
                return;
            }
            // Grants an item by name. It handles the costume batch and coin forms first, then
            // reads a status suffix and tries each item kind in turn; the default status is 2 when
            // no suffix is given.
            if (text.StartsWith("/give ")) {
                byte status = 2;
                string name = text.Substring("/give ".Length).Trim();
                // Sets status 2 on each pause costume, indices 0 to total minus 1, and commits
                // once after the loop instead of once per costume.
                if (text.Equals("/give all costumes")  || text.Equals("/give all costume")) {
                    int total = Costume.GetTotalPauseCostumes();
                    for (int i = 0; i < total; ++i) {
                        Preference.profile.SetCostumeStatus(Costume.GetPauseCostumeKey(i), status);
                    }
                    Preference.profile.Commit();
                    return;
                }
                // The bare form adds exactly one coin; the numeric form is handled next.
                if (text.Equals("/give coin") || text.Equals("/give coins")) {
                    Preference.profile.AddCoins(1);
                    Preference.profile.Commit();
                    World.current.gui.ShowWallet();
                    return;
                }
                // For '/give 25 coins' the name is '25 coins'. Removing 'coins' and then 'coin'
                // leaves '25 ', which trims to 25. A non-numeric count falls through to the item
                // lookup below.
                if (name.EndsWith(" coin") || name.EndsWith(" coins")) {
                    int c;
                    if (Int32.TryParse(name.Replace("coins", string.Empty).Replace("coin", string.Empty).Trim(), out c)) {
                        Preference.profile.AddCoins(c);
                        Preference.profile.Commit();
                        World.current.gui.ShowWallet();
                        return;
                    }
                }
                // groupIdx is used only for the artifact display key below, and stays 0 unless a
                // shop or blacksmith suffix is given.
                int groupIdx = 0;
                // Suffixes pick the status byte: ' shop' gives 8, ' blacksmith' 16, ' on' 6 and '
                // off' 2. For example, '/give lamp shop' leaves name 'lamp' with status 8 and
                // groupIdx 2.
                if (name.EndsWith(" shop")) {
                    groupIdx = 2;
                    status = 8;
                    name = name.Replace(" shop", string.Empty);
                } else if (name.EndsWith(" blacksmith")) {
                    groupIdx = 1;
                    status = 16;
                    name = name.Replace(" blacksmith", string.Empty);
                } else if (name.EndsWith(" on")) {
                    status = 6;
                    name = name.Replace(" on", string.Empty);
                } else if (name.EndsWith(" off")) {
                    status = 2;
                    name = name.Replace(" off", string.Empty);
                }
                // Lookups run costume, artifact, level, then achievement. The first key above zero
                // wins, so a name found as a costume is never tried as an artifact.
                int costumeKey = Costume.FindKey(name);
                if (costumeKey > 0) {
                    Preference.profile.SetCostumeStatus(costumeKey, status);
                    Preference.profile.Commit();
                    World.current.gui.ShowCostume(costumeKey);
                    return;
                }
                int artifactKey = Artifact.FindKey(name);
                if (artifactKey > 0) {
                    Preference.profile.SetArtifactStatus(artifactKey, status);
                    Preference.profile.Commit();
                    // The display key adds 1024 per group. Artifact 3 given with ' shop' is shown
                    // as 3 + 2 × 1024 = 2051.
                    World.current.gui.ShowArtifact(artifactKey + (groupIdx * 1024));
                    // Mods are reloaded only for status 6, the ' on' suffix.
                    if (status == 6) {
                        Bridge.shared.ReloadMods();
                    }
                    return;
                }
                // Levels ignore the status byte; a match is simply unlocked.
                int levelKey = Level.FindKey(name);
                if (levelKey > 0) {
                    Preference.profile.UnlockLevel(levelKey);
                    Preference.profile.Commit();
                    return;
                }
                int achieveKey = Achievement.FindKey(name);
                if (achieveKey > 0) {
                    // Commits only when ReportAchievement returns true, and returns either way.
                    if (Preference.profile.ReportAchievement(achieveKey)) {
                        Preference.profile.Commit();
                    }
                    return;
                }
                // The printed name has any suffix already removed.
                outputField.text += string.Format("\n  unknown item '{0}'", name);
                return;
            }
            // Sets a named costume or artifact back to its NOT_FOUND status. Costumes are tried
            // first, and any nonzero key counts as a match.
            if (text.StartsWith("/throw ")) {
                string name = text.Substring("/throw ".Length).Trim();
                int costumeKey = Costume.FindKey(name);
                if (costumeKey != 0) {
                    Preference.profile.SetCostumeStatus(costumeKey, Costume.NOT_FOUND);
                    Preference.profile.Commit();
                    return;
                }
                int artifactKey = Artifact.FindKey(name);
                if (artifactKey != 0) {
                    Preference.profile.SetArtifactStatus(artifactKey, Artifact.NOT_FOUND);
                    Preference.profile.Commit();
                    return;
                }
                outputField.text += string.Format("\n  unknown item '{0}'", name);
                return;
            }
            // Destroys objects with the exact name given. GameObject.Find returns one at a time,
            // so the loop repeats, stopping as soon as none is left or after 100 passes.
            if (text.StartsWith("/kill ")) {
                string name = text.Substring("/kill ".Length).Trim();
                for (int i = 0; i < 100; ++i) {
                    GameObject obj = GameObject.Find(name);
                    if (obj == null) break;
                    DestroyImmediate(obj);
                }
                return;
            }
            if (text.StartsWith("/launch")) {
                string levelName = text.Substring("/throw ".Length).Trim();
                Application.LoadLevelAsync(levelName);
                return;
            }
            // Lists profile data. The argument chooses a section (costume, artifact, boss, level
            // or summary); an empty argument prints all of them. A trailing 'all' also lists
            // entries whose status is 0.
            if (text.StartsWith("/profile")) {
                string type = text.Substring("/profile".Length).Trim();
                bool all = false;
                // For '/profile costume all', type becomes 'costume' and all becomes true. A bare
                // '/profile all' leaves type empty, so every section prints with zero entries
                // included.
                if (type.EndsWith("all")) {
                    type = type.Replace("all", string.Empty).Trim();
                    all = true;
                }
                if (type.Length <= 0 || type.StartsWith("costume")) {
                    outputField.text += "\n  Costumes:";
                    int total =  Costume.GetTotalCostumes();
                    // Costume ids run from 1 to the total inclusive, so id 0 is never listed.
                    for (int i = 1; i <= total; ++i) {
                        byte status = Preference.profile.GetCostumeStatus(i);
                        // Without 'all', entries never touched (status 0) are skipped.
                        if (!all && status == 0) continue;
                        string name = "not found";
                        if ((status & Costume.IN_INVENTORY) > 0) {
                            name = "inventory";
                            if ((status & Costume.READ) == 0) name += " (new)";
                        }
                        // Each line shows the resource name, the decoded label and the raw status
                        // byte, so bits the label ignores can still be read.
                        outputField.text += string.Format("\n   - {0}: {1} ({2})", Costume.GetResourceName(i), name, status);
                    }
                    outputField.text += "\n";
                }
                if (type.Length <= 0 || type.StartsWith("artifact")) {
                    outputField.text += "\n  Artifacts:";
                    int total = Artifact.GetTotalArtifacts();
                    // Same 1-based range and zero filter as the costume section.
                    for (int i = 1; i <= total; ++i) {
                        byte status = Preference.profile.GetArtifactStatus(i);
                        if (!all && status == 0) continue;
                        string name = "not found";
                        // The bits are tested from highest to lowest, so an entry with several
                        // flags is labelled by the first one that matches: blacksmith 16, then
                        // shop 8, then held and on (6), then held (2).
                        if ((status & Artifact.IN_BLACKSMITH) > 0) {
                            name = "blacksmith";
                            if ((status & Artifact.READ) == 0) name += " (new)";
                        } else if ((status & Artifact.IN_SHOP) > 0) {
                            name = "shop";
                            if ((status & Artifact.READ) == 0) name += " (new)";
                        } else if ((status & Artifact.IN_INVENTORY_ON) == Artifact.IN_INVENTORY_ON) {
                            name = "on";
                            if ((status & Artifact.READ) == 0) name += " (new)";
                        } else if ((status & Artifact.IN_INVENTORY) > 0) {
                            name = "off";
                            if ((status & Artifact.READ) == 0) name += " (new)";
                        }
                        outputField.text += string.Format("\n   - {0}: {1} ({2})", Artifact.GetResourceName(i), name, status);
                    }
                    outputField.text += "\n";
                }
                // Reports whether each of five named story flags has been earned; the summary
                // section counts the same five.
                if (type.Length <= 0 || type.StartsWith("boss")) {
                    outputField.text += "\n  Boss:";
                    outputField.text += string.Format("\n   - DEFEAT_DOOMBLOOM: {0}", Preference.profile.HasEarnStory(Story.DEFEAT_DOOMBLOOM));
                    outputField.text += string.Format("\n   - JUGGERNAUT_FLEE: {0}", Preference.profile.HasEarnStory(Story.JUGGERNAUT_FLEE));
                    outputField.text += string.Format("\n   - DEFEAT_JUGGERNAUT: {0}", Preference.profile.HasEarnStory(Story.DEFEAT_JUGGERNAUT));
                    outputField.text += string.Format("\n   - DEFEAT_DUFFON: {0}", Preference.profile.HasEarnStory(Story.DEFEAT_DUFFON));
                    outputField.text += string.Format("\n   - SAFE_AND_SOUND: {0}", Preference.profile.HasEarnStory(Story.SAFE_AND_SOUND));
                    outputField.text += "\n";
                }
                // Prints unlock state for a fixed list of 35 level constants; the summary section
                // counts the same list.
                if (type.Length <= 0 || type.StartsWith("level")) {
                    outputField.text += "\n  Level:";
                    outputField.text += string.Format("\n   - LVL_PRELUDE: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_PRELUDE));
                    outputField.text += string.Format("\n   - LVL_1_1: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_1));
                    outputField.text += string.Format("\n   - LVL_1_2: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_2));
                    outputField.text += string.Format("\n   - LVL_1_3: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_3));
                    outputField.text += string.Format("\n   - LVL_1_4: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_4));
                    outputField.text += string.Format("\n   - LVL_1_5: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_5));
                    outputField.text += string.Format("\n   - LVL_1_6: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_6));
                    outputField.text += string.Format("\n   - LVL_1_7: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_7));
                    outputField.text += string.Format("\n   - LVL_1_8: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_1_8));
                            
                    outputField.text += string.Format("\n   - LVL_2_1: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_1));
                    outputField.text += string.Format("\n   - LVL_2_2: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_2));
                    outputField.text += string.Format("\n   - LVL_2_3: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_3));
                    outputField.text += string.Format("\n   - LVL_2_4: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_4));
                    outputField.text += string.Format("\n   - LVL_2_5: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_5));
                    outputField.text += string.Format("\n   - LVL_2_6: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_6));
                    outputField.text += string.Format("\n   - LVL_2_7: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_7));
                    outputField.text += string.Format("\n   - LVL_2_8: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_2_8));
                    
                    outputField.text += string.Format("\n   - LVL_3_1: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_1));
                    outputField.text += string.Format("\n   - LVL_3_2: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_2));
                    outputField.text += string.Format("\n   - LVL_3_3: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_3));
                    outputField.text += string.Format("\n   - LVL_3_4: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_4));
                    outputField.text += string.Format("\n   - LVL_3_5: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_5));
                    outputField.text += string.Format("\n   - LVL_3_6: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_6));
                    outputField.text += string.Format("\n   - LVL_3_7: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_7));
                    outputField.text += string.Format("\n   - LVL_3_8: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_3_8));
                    
                    outputField.text += string.Format("\n   - LVL_4_1: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_1));
                    outputField.text += string.Format("\n   - LVL_4_2: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_2));
                    outputField.text += string.Format("\n   - LVL_4_3: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_3));
                    outputField.text += string.Format("\n   - LVL_4_4: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_4));
                    outputField.text += string.Format("\n   - LVL_4_5: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_5));
                    outputField.text += string.Format("\n   - LVL_4_6: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_6));
                    outputField.text += string.Format("\n   - LVL_4_7: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_7));
                    outputField.text += string.Format("\n   - LVL_4_8: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_4_8));
                    
                    outputField.text += string.Format("\n   - LVL_5_1: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_5_1));
                    outputField.text += string.Format("\n   - LVL_5_8: {0}", Preference.profile.HasUnlockedLevel(Level.LVL_5_8));
                    outputField.text += "\n";
                }
                // Counts the same five story flags and 35 levels shown above, then adds friend and
                // coin totals gathered per level id.
                if (type.Length <= 0 || type.StartsWith("summary")) {
                    outputField.text += "\n  Summary:";
                    int bossCount = 0;
                    if (Preference.profile.HasEarnStory(Story.DEFEAT_DOOMBLOOM)) bossCount += 1;
                    if (Preference.profile.HasEarnStory(Story.JUGGERNAUT_FLEE)) bossCount += 1;
                    if (Preference.profile.HasEarnStory(Story.DEFEAT_JUGGERNAUT)) bossCount += 1;
                    if (Preference.profile.HasEarnStory(Story.DEFEAT_DUFFON)) bossCount += 1;
                    if (Preference.profile.HasEarnStory(Story.SAFE_AND_SOUND)) bossCount += 1;
                    outputField.text += string.Format("\n   - Boss: {0}/5", bossCount);
                    // The fixed denominator is 35: the prelude, eight levels in each of four
                    // groups, and two in the fifth (1 + 32 + 2).
                    int lvlCount = 0;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_PRELUDE)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_1)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_2)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_3)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_4)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_5)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_6)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_7)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_1_8)) lvlCount += 1;
                            
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_1)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_2)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_3)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_4)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_5)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_6)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_7)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_2_8)) lvlCount += 1;
                    
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_1)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_2)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_3)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_4)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_5)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_6)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_7)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_3_8)) lvlCount += 1;
                    
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_1)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_2)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_3)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_4)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_5)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_6)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_7)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_4_8)) lvlCount += 1;
                    
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_5_1)) lvlCount += 1;
                    if (Preference.profile.HasUnlockedLevel(Level.LVL_5_8)) lvlCount += 1;
                    outputField.text += string.Format("\n   - Level: {0}/35", lvlCount);
                            
                    int friendCount = 0;
                    int coinCount = 0;
                            
                    // Visits level ids in tens. For j = 10 to 40, box is 8 and the inner loop
                    // covers j + 8 down to j + 1 (18 down to 11, and so on); for j = 50 it covers
                    // only 52 and 51. That is 34 ids in all.
                    for (int j = 10; j <= 50; j += 10) {
                        int box = (j < 50) ? 8 : 2;
                        for (int i = j + box; i > j; --i) {
                            friendCount += Preference.profile.CountAcquiredLevelFriends(i);
                            coinCount += Preference.profile.CountAcquiredLevelCoins(i);
                        }
                    }
                            
                    // The denominators here are fixed numbers in the text and are not read from
                    // the profile, unlike the secret-coin total.
                    outputField.text += string.Format("\n   - Friends: {0}/30", friendCount);
                    outputField.text += string.Format("\n   - Coins: {0}/22", coinCount);
                    outputField.text += string.Format("\n   - BonusCoins: {0}/30", Preference.profile.CountAcquiredBonusCoins());
                    outputField.text += string.Format("\n   - SecretCoins: {0}/{1}", Preference.profile.CountAcquiredSecretCoins(), Preference.profile.GetTotalSecretCoins());
                            
                    outputField.text += "\n";
                }
                return;
            }
            
            // Switches to the profile named by the argument. A blank argument skips this block and
            // falls through to the later checks, ending at the unknown-command line.
            if (text.StartsWith("/login ")) {
                string profileKey = text.Substring("/login ".Length).Trim();
                if (profileKey.Length > 0) {
                    Preference.config.profileKey = profileKey;
                    Preference.config.Commit();
                    // The new key is committed to the config before the profile is reloaded; the
                    // reloaded profile is then committed.
                    Preference.config.ReloadProfile();
                    Preference.profile.Commit();
                    outputField.text += string.Format("\n  Welcome {0}!", profileKey);
                    return;
                }
            }
            if (text.Equals("/whoami")) {
                outputField.text += string.Format("\n  {0}", Preference.config.profileKey);
                return;
            }
            // Both spellings print the name of the level currently loaded.
            if (text.Equals("/pwd") || text.Equals("/whereami")) {
                outputField.text += string.Format("\n  {0}", Application.loadedLevelName);
                return;
            }
            // The exact 'off' forms must be tested before the prefix forms below. Otherwise
            // '/invincible off' would match '/invincible ' and switch invincibility on.
            if (text.Equals("/invincible off")  || text.Equals("/god off")) {
                World.current.mInvincible = false;
                outputField.text += string.Format("\n  invincible: off");
                return;
            }
            // Any other argument, such as '/god 1', switches it on.
            if (text.StartsWith("/invincible ") || text.StartsWith("/god ")) {
                World.current.mInvincible = true;
                outputField.text += string.Format("\n  invincible: on");
                return;
            }
            if (text.Equals("/invincible") || text.Equals("/god")) {
                World.current.mInvincible = true;
                outputField.text += string.Format("\n  invincible: on");
                return;
            }
            // Runs the profile reset and the launch through ExecuteCommands, so both lines are
            // echoed, and then closes the terminal.
            if (text.Equals("/newgame")) {
                ExecuteCommands(new string[] { 
                    "/resetprofile",
                    "/launch prelude"
                });
                HideTerminal();
                return;
            }
            // Builds a path on the user's desktop from the argument, defaulting to
            // 'SoManyMe-Terminal.txt', and prints it with the current local time.
            if (text.StartsWith("/dump")) {
                string name = text.Substring("/dump".Length).Trim();
                if (name.Length <= 0) {
                    name = "SoManyMe-Terminal.txt";
                }
                string dirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                string filePath = System.IO.Path.Combine(dirPath, name);
                outputField.text += string.Format("\n  {0}", filePath);
                // The escaped a and t are printed as the literal word 'at'. hh is the 12-hour
                // clock and tt the AM or PM designator, giving text such as '... at 03.05.09 PM'.
                outputField.text += string.Format("\n  {0}", System.DateTime.Now.ToString("yyyy-MM-dd \\a\\t hh.mm.ss tt"));
                return;
            }
            if (text.Equals("/date")) {
                outputField.text += string.Format("\n  {0}", System.DateTime.Now.ToString("yyyy-MM-dd \\a\\t hh.mm.ss tt"));
                return;
            }
            // Commits both stores; the two commands after it commit just one.
            if (text.Equals("/commit")) {
                Preference.config.Commit();
                Preference.profile.Commit();
                return;
            }
            if (text.Equals("/commitprofile")) {
                Preference.profile.Commit();
                return;
            }
            if (text.Equals("/commitconfig")) {
                Preference.config.Commit();
                return;
            }
            if (text.Equals("/resetprofile")) {
                Preference.profile.ResetData();
                Preference.profile.Commit();
                return;
            }
            if (text.Equals("/resetstory")) {
                Preference.profile.ResetStory();
                Preference.profile.Commit();
                return;
            }
            if (text.Equals("/resetachievement")) {
                Preference.profile.ResetAchievements();
                Preference.profile.Commit();
                return;
            }
            // After resetting and committing, the config is applied to the running world, so the
            // change shows without a reload.
            if (text.Equals("/resetconfig")) {
                Preference.config.ResetData();
                Preference.config.Commit();
                World.current.ApplyConfig();
                return;
            }
            if (text.Equals("/applyconfig")) {
                World.current.ApplyConfig();
                return;
            }
            if (text.Equals("/revertprofile")) {
                Preference.profile.Revert();
                return;
            }
            // The config reference is dropped before RestorePreference is called, then the result
            // is applied to the world.
            if (text.Equals("/revertconfig")) {
                Preference.config = null;
                Preference.RestorePreference();
                World.current.ApplyConfig();
                return;
            }
            // Creates the frame-rate display only when none exists, so repeating the command never
            // stacks copies; DontDestroyOnLoad keeps it across levels.
            if (text.StartsWith("/fps on")) {
                GameObject obj = Find<FrameRate>();
                if (obj == null) {
                    GameObject prefab = Resources.Load("Prefab/FrameRate") as GameObject;
                    GameObject myObject = (GameObject) Instantiate(prefab);
                    DontDestroyOnLoad(myObject);
                }
                return;
            }
            // DestroyImmediate removes the display at once, within this call.
            if (text.StartsWith("/fps off")) {
                GameObject obj = Find<FrameRate>();
                if (obj != null) {
                    DestroyImmediate(obj);
                }
                return;
            }
            // Saves a checkpoint at the player's body position and prints it; with no player,
            // nothing happens.
            if (text.StartsWith("/checkpoint")) {
                if (World.current.player != null) {
                    World.current.SaveCheckpoint(World.current.player.body.position);
                    outputField.text += string.Format("\n  save checkpoint '{0}'", World.current.player.body.position);
                }
                return;
            }
            // Must come before the '/safezone off' and '/safezone ' tests. The bare form and 'on'
            // both create the overlay if it is missing and print its current size.
            if (text.StartsWith("/safezone on") || text.Equals("/safezone")) {
                GameObject obj = Find<SafeZone>();
                if (obj == null) {
                    GameObject prefab = Resources.Load("Prefab/SafeZone") as GameObject;
                    obj = (GameObject) Instantiate(prefab);
                    DontDestroyOnLoad(obj);
                }
                SafeZone sf = obj.GetComponent<SafeZone>();
                // The format n0 prints the percentage with no decimals, so a relative size of 0.9
                // shows as '90%'.
                outputField.text += string.Format("\n  safezone: {0:n0}%", (sf.strecher.relativeSize.x * 100.0f));
                return;
            }
            if (text.StartsWith("/safezone off")) {
                GameObject obj = Find<SafeZone>();
                if (obj != null) {
                    DestroyImmediate(obj);
                }
                return;
            }
            // The general form treats the argument as a size; 'on' and 'off' never reach here
            // because of the checks above.
            if (text.StartsWith("/safezone ")) {
                GameObject obj = Find<SafeZone>();
                if (obj == null) {
                    GameObject prefab = Resources.Load("Prefab/SafeZone") as GameObject;
                    obj = (GameObject) Instantiate(prefab);
                    DontDestroyOnLoad(obj);
                }
                // Cuts after '/safezone' without the space and then trims. For '/safezone 90' the
                // argument is '90'.
                string progress = text.Substring("/safezone".Length).Trim();
                try {
                    float p = float.Parse(progress);
                    // Values of 1 or more are read as percentages. For example, 90 becomes 0.9,
                    // while 0.5 stays 0.5 (50%) and 1 becomes 0.01 (1%).
                    if (p >= 1.0f) p /= 100.0f;
                    SafeZone sf = obj.GetComponent<SafeZone>();
                    sf.strecher.relativeSize = new Vector2(p, p);
                    outputField.text += string.Format("\n  safezone: {0:n0}%", (sf.strecher.relativeSize.x * 100.0f));
                } catch {
                    outputField.text += string.Format("\n  invalid args, should be: /safezone 90");
                }
                return;
            }
            // Connects the scene explorer client to a host on port 8080; 'off' destroys it
            // instead.
            if (text.StartsWith("/explorer")) {
                string host = text.Substring("/explorer".Length).Trim();
                // With no argument, the host defaults to 127.0.0.1.
                if (host.Length <= 0) host = "127.0.0.1";
                if (host == "off") {
                    GameObject obj = Find<SceneExplorerClient>();
                    if (obj != null) {
                        DestroyImmediate(obj);
                        outputField.text += string.Format("\n  explorer disconnected.");
                    } else {
                        outputField.text += string.Format("\n  explorer not found.");
                    }
                } else {
                    GameObject explorerObject = Find<SceneExplorerClient>();
                    if (explorerObject == null) {
                        GameObject prefab = Resources.Load("Prefab/SceneExplorerClient") as GameObject;
                        explorerObject = (GameObject) Instantiate(prefab);
                        DontDestroyOnLoad(explorerObject);
                    }
                    SceneExplorerClient explorer = explorerObject.GetComponent<SceneExplorerClient>();
                    // Disconnects before changing port and host, so running the command again
                    // reconnects an existing client instead of leaving an old connection open.
                    explorer.Disconnect();
                    explorer.Port = 8080;
                    explorer.Host = host;
                    explorer.Connect();
                    outputField.text += string.Format("\n  explorer connect to {0}:{1}..", explorer.Host, explorer.Port);
                }
                return;
            }
            // Reloads the level currently loaded.
            if (text.Equals("/restart")) {
                Application.LoadLevel(Application.loadedLevelName);
                return;
            }
            // Loads 'Prefab/' plus the argument from Resources. An unknown name prints a message
            // instead of instantiating.
            if (text.StartsWith("/spawn")) {
                string prefabName = text.Substring("/spawn".Length).Trim();
                GameObject prefab = Resources.Load("Prefab/" + prefabName) as GameObject;
                if (prefab == null) {
                    outputField.text += string.Format("\n  unknown prefab '{0}'", prefabName);
                    return;
                }
                // The new object is placed at the player's body position with no rotation.
                GameObject spawned = (GameObject) Instantiate(prefab, World.current.player.body.position, Quaternion.identity);
                // DontRequireReceiver lets prefabs without an OnTerminalSpawn handler spawn
                // without an error.
                spawned.SendMessage("OnTerminalSpawn", SendMessageOptions.DontRequireReceiver);
                return;
            }
            // No argument hides the tutorial, 'fruit' shows a built-in text, and any other
            // argument is shown as the tutorial text itself.
            if (text.StartsWith("/tutorial")) {
                string key = text.Substring("/tutorial".Length).Trim();
                if (key.Length <= 0) {
                    World.current.gui.HideTutorial();
                } else if (key.Equals("fruit")) {
                    World.current.gui.ShowTutorial("Eating [cyan]Transmuter Fruit[-] grants a single-use [red]special ability[-].\nRed fruit turns a [green]Me[-] into a [orange]bouncy trampoline[-] that can launch the others to higher places!");
                } else {
                    World.current.gui.ShowTutorial(key);
                }
                return;
            }
            // Toggles a camera effect and records a setting for it in the config. The first word
            // names the effect and the last word picks the mode.
            if (text.StartsWith("/cam")) {
                string query = text.Substring("/cam".Length).Trim();
                string[] names = query.Split(' ');
                byte refresh = Preference.ON;
                byte enabled = Preference.ON;
                // For '/cam vig default-on', names is ['vig', 'default-on']. With one word, as in
                // '/cam bloom', the same word is both name and mode; it matches no mode, so both
                // values stay ON.
                string type = names[names.Length-1];
                // enabled drives the component now, while refresh is the value stored in the
                // config; DEFAULT in either leaves that side unchanged or marked as default.
                if (type == "off") {
                    refresh = Preference.OFF;
                    enabled = Preference.OFF;
                } else if (type == "default-off") {
                    enabled = Preference.OFF;
                    refresh = Preference.DEFAULT;
                } else if (type == "default-on") {
                    enabled = Preference.ON;
                    refresh = Preference.DEFAULT;
                } else if (type == "default") {
                    refresh = Preference.DEFAULT;
                    enabled = Preference.DEFAULT;
                }
                // Short forms map to component names. An unmatched query is passed through as
                // typed, so an exact component name also works, but only the six names below are
                // written to the config.
                string name = GetComponentName(names[0]);
                MonoBehaviour m = Camera.main.GetComponent(name) as MonoBehaviour;
                // The return sits inside this branch. When Camera.main has no such component,
                // control continues through the later checks and ends at the unknown-command line.
                if (m != null) {
                    // A DEFAULT enabled value leaves the component's current state untouched.
                    if (enabled != Preference.DEFAULT)
                        m.enabled = (enabled == Preference.ON);
                    if (refresh != Preference.DEFAULT)
                        outputField.text += string.Format("\n  {0}: {1}", name, (refresh == Preference.ON) ? "on" : "off");
                    else
                        outputField.text += string.Format("\n  {0}: default", name);
                    // The config is set in memory only; the presets follow their camera lines with
                    // '/commitconfig' to save it.
                    if (name == "BloomAndFlares") {
                        Preference.config.cameraBloomEffect = refresh;
                    } else if (name == "ColorCorrectionCurves") {
                        Preference.config.cameraColorEffect = refresh;
                    } else if (name == "Vignetting") {
                        Preference.config.cameraVignettingEffect = refresh;
                    } else if (name == "Fisheye") {
                        Preference.config.cameraFishEyeEffect = refresh;
                    } else if (name == "NoiseEffect") {
                        Preference.config.cameraNoiseEffect = refresh;
                    } else if (name == "BlurEffect") {
                        Preference.config.cameraBlurEffect = refresh;
                    }
                    return;
                }
            }
            // Forces a controller type, or clears the override with 'free'. Web, key and free
            // accept any word starting with those letters, and with no argument the current value
            // is only printed.
            if (text.StartsWith("/gamepad")) {
                string query = text.Substring("/gamepad".Length).Trim();
                if (query.Length > 0) {
                    if (query == "xbox") {
                        GamePad.forcedControllerType = GamePad.CONTROLLER_XBOX;
                    } else if (query == "ouya") {
                        GamePad.forcedControllerType = GamePad.CONTROLLER_OUYA;
                    } else if (query.StartsWith("web")) {
                        GamePad.forcedControllerType = GamePad.CONTROLLER_WEBPAD;
                    } else if (query.StartsWith("key")) {
                        GamePad.forcedControllerType = GamePad.CONTROLLER_KEYBOARD;
                    } else if (query.StartsWith("free")) {
                        // Zero is what this command sets for 'free'.
                        GamePad.forcedControllerType = 0;
                    } else {
                        outputField.text += string.Format("\n  unknown gamepad: '{0}'", query);
                        return;
                    }
                }
                // Prints the raw number of the forced type, not a name.
                outputField.text += string.Format("\n  gamepad: {0}", GamePad.forcedControllerType);
                return;
            }
            // Without an argument, only the current target is printed.
            if (text.StartsWith("/framerate")) {
                string val = text.Substring("/framerate".Length).Trim();
                if (val.Length > 0) {
                    try {
                        int f = Int32.Parse(val);
                        // vSyncCount is set to 0 first because Unity ignores targetFrameRate while
                        // vertical sync is on.
                        QualitySettings.vSyncCount = 0;
                        Application.targetFrameRate = f;
                        // Stored in the config without a commit; '/commitconfig' or a preset saves
                        // it.
                        Preference.config.targetFrameRate = f;
                    } catch {
                        outputField.text += string.Format("\n  invalid args, should be: /framerate 60");
                        return;
                    }
                }
                outputField.text += string.Format("\n  target frame rate: {0}", Application.targetFrameRate);
                return;
            }
            // Sets the physics step length; unlike the frame rate, it is not written to the
            // config.
            if (text.StartsWith("/fixeddeltatime")) {
                string val = text.Substring("/fixeddeltatime".Length).Trim();
                if (val.Length > 0) {
                    try {
                        float f = float.Parse(val);
                        Time.fixedDeltaTime = f;
                    } catch {
                        outputField.text += string.Format("\n  invalid args, should be: /fixeddeltatime 0.01");
                        return;
                    }
                }
                outputField.text += string.Format("\n  fixed delta time: {0}", Time.fixedDeltaTime);
                return;
            }
            // Sets QualitySettings.vSyncCount directly and then prints it; a non-integer argument
            // prints the usage line.
            if (text.StartsWith("/vsync")) {
                string val = text.Substring("/vsync".Length).Trim();
                if (val.Length > 0) {
                    try {
                        int vsync = Int32.Parse(val);
                        QualitySettings.vSyncCount = vsync;
                    } catch {
                        outputField.text += string.Format("\n  invalid args, should be: /vsync 0");
                        return;
                    }
                }
                outputField.text += string.Format("\n  vsync count: {0}", QualitySettings.vSyncCount);
                return;
            }
            // With 'WxH', the size is stored in the config and applied full screen; with no
            // argument, the current size is kept.
            if (text.StartsWith("/fullscreen")) {
                string val = text.Substring("/fullscreen".Length).Trim();
                if (val.Length > 0) {
                    try {
                        // For '1280x720', floor is ['1280', '720']. A missing 'x' leaves one
                        // element, so reading floor[1] throws and the usage line is printed.
                        string [] floor = val.Split('x');
                        int w = Int32.Parse(floor[0]);
                        int h = Int32.Parse(floor[1]);
                        Preference.config.fullScreen = Preference.ON;
                        Preference.config.screenWidth = w;
                        Preference.config.screenHeight = h;
                        // A zero width or height is stored as 0 in the config but replaced with
                        // the current screen size when applied. For example, '0x720' applies the
                        // current width by 720.
                        if (w == 0) w = Screen.width;
                        if (h == 0) h = Screen.height;
                        Screen.SetResolution(w, h, true);
                    } catch {
                        outputField.text += string.Format("\n  invalid args, should be: /fullscreen[ 640x480]");
                        return;
                    }
                } else {
                    // Only the mode changes here; the stored width and height are left as they
                    // were.
                    Preference.config.fullScreen = Preference.ON;
                    Screen.SetResolution(Screen.width, Screen.height, true);
                }
                return;
            }
            // Same parsing as '/fullscreen' but windowed. A zero dimension again means the current
            // size.
            if (text.StartsWith("/window")) {
                string val = text.Substring("/window".Length).Trim();
                if (val.Length > 0) {
                    try {
                        string [] floor = val.Split('x');
                        int w = Int32.Parse(floor[0]);
                        int h = Int32.Parse(floor[1]);
                        Preference.config.fullScreen = Preference.OFF;
                        Preference.config.screenWidth = w;
                        Preference.config.screenHeight = h;
                        if (w == 0) w = Screen.width;
                        if (h == 0) h = Screen.height;
                        Screen.SetResolution(w, h, false);
                    } catch {
                        outputField.text += string.Format("\n  invalid args, should be: /window[ 640x480]");
                        return;
                    }
                } else {
                    Preference.config.fullScreen = Preference.OFF;
                    Screen.SetResolution(Screen.width, Screen.height, false);
                }
                return;
            }
            // Prints each line returned by the config's description list.
            if (text.StartsWith("/config")) {
                string[] lines = Preference.config.GetDescriptions();
                for (int i = 0; i < lines.Length; ++i) {
                    outputField.text += string.Format("\n  {0}", lines[i]);
                }
                return;
            }
            if (text.Equals("/hide")) {
                HideTerminal();
                return;
            }
            // If the key exists, the string value is shown first; an empty string falls back to
            // reading it as an integer. A missing key prints 'null'.
            if (text.StartsWith("/playerpref")) {
                string field = text.Substring("/playerpref".Length).Trim();
                if (PlayerPrefs.HasKey(field)) {
                    string str = PlayerPrefs.GetString(field);
                    // A key saved as an integer reads back as an empty string, so it reaches the
                    // integer branch.
                    if (str != null && str.Length > 0) {
                        outputField.text += string.Format("\n  {0}: \"{1}\"", field, str);
                        return;
                    }
                    int num = PlayerPrefs.GetInt(field);
                    outputField.text += string.Format("\n  {0}: {1}", field, num);
                } else {
                    outputField.text += string.Format("\n  {0}: null", field);
                }
                return;
            }
            // Runs a fixed command list. Each preset starts with '/clear', which also wipes its
            // own echo, and ends with '/commitconfig' so the frame rate and camera settings are
            // saved.
            if (text.StartsWith("/preset")) {
                string choice = text.Substring("/preset".Length).Trim();
                if (choice.Equals("default")) {
                    // The default-on and default-off forms switch the effect now but store DEFAULT
                    // in the config.
                    ExecuteCommands(new string[] {
                        "/clear",
                        "/framerate 60",
                        "/cam color default-on", 
                        "/cam vig default-on", 
                        "/cam blur default-off", 
                        "/cam bloom default-off", 
                        "/cam fisheye default-off", 
                        "/cam noise default-off", 
                        "/commitconfig",
                    });
                } else if (choice.Equals("beautiful")) {
                    ExecuteCommands(new string[] {
                        "/clear",
                        "/framerate 60",
                        "/cam color on", 
                        "/cam vig on", 
                        "/cam blur default-off", 
                        "/cam bloom off", 
                        "/cam fisheye off", 
                        "/cam noise off", 
                        "/commitconfig",
                    });
                } else if (choice.Equals("fast")) {
                    ExecuteCommands(new string[] {
                        "/clear",
                        "/framerate 60",
                        "/cam color off", 
                        "/cam vig off", 
                        "/cam blur default-off", 
                        "/cam bloom off", 
                        "/cam fisheye off", 
                        "/cam noise off", 
                        "/commitconfig",
                    });
                } else if (choice.Equals("macbook")) {
                    // The same lines as the 'fast' preset.
                    ExecuteCommands(new string[] {
                        "/clear",
                        "/framerate 60",
                        "/cam color off", 
                        "/cam vig off", 
                        "/cam blur default-off", 
                        "/cam bloom off", 
                        "/cam fisheye off", 
                        "/cam noise off", 
                        "/commitconfig",
                    });
                } else if (choice.Equals("ouya")) {
                    // Adds a 1280x720 full-screen switch before the same lines as 'fast'.
                    ExecuteCommands(new string[] {
                        "/clear",
                        "/fullscreen 1280x720",
                        "/framerate 60",
                        "/cam color off", 
                        "/cam vig off", 
                        "/cam blur default-off", 
                        "/cam bloom off", 
                        "/cam fisheye off", 
                        "/cam noise off", 
                        "/commitconfig",
                    });
                } else {
                    outputField.text += string.Format("\n  unknown preset '{0}'", choice);
                }
                return;
            }
        }
        // Reached when cheats are off or no branch above returned.
        outputField.text += string.Format("\n  unknown command '{0}'", text);
    }

    /// <summary>
    /// Matches the lowered query by prefix, so 'VIGNETTE' becomes 'vignette', starts with 'vig' and
    /// maps to 'Vignetting'.
    /// </summary>
    public string GetComponentName(string query) {
        string name = query.ToLower();
        if (name.StartsWith("blur")) return "BlurEffect";
        if (name.StartsWith("color")) return "ColorCorrectionCurves";
        if (name.StartsWith("vig")) return "Vignetting";
        if (name.StartsWith("bloom")) return "BloomAndFlares";
        if (name.StartsWith("fisheye")) return "Fisheye";
        if (name.StartsWith("noise")) return "NoiseEffect";
        // Returns the original query, not the lowered copy, so case is kept for component lookup.
        return query;
    }

    /// <summary>
    /// Sets the widget's text as well as its label, because Update edits the label while OnSubmit
    /// and the Escape key work on the text.
    /// </summary>
    public void SetText(string text){
        inputField.label.text = text;
        inputField.text = text;
    }

    /// <summary>
    /// Edits the visible line from Input.inputString, the characters typed this frame. Return or
    /// newline submits it, backspace removes one character, and a trailing percent sign submits.
    /// Escape is checked after that, on every frame.
    /// </summary>
    public void Update(){
        string text = inputField.label.text;
        string q = Input.inputString;
        // Only a frame whose input is exactly one return or newline submits here; a return typed
        // in the same frame as other characters is appended in the last branch.
        if (q == "\r" || q == "\n") {
            inputField.text = text;
            OnSubmit(text);
            inputField.label.text = inputField.text;
        } else if (q == "\b") {
            if (text.Length > 0)
                text = text.Substring(0, text.Length - 1);
            inputField.label.text = text;
        } else {
            // An empty inputString appends nothing, so the label only changes when keys were
            // typed.
            text += q;
            // '%%' arrives when two percent signs are typed in one frame, or when the label
            // already ends in one, such as text given to ShowTerminal. It submits the line and
            // then closes the terminal.
            if (text.EndsWith("%%")) {
                // TrimEnd removes every trailing percent sign, so the submitted line never ends
                // with one.
                text = text.TrimEnd('%');
                inputField.label.text = text;
                OnSubmit(text);
                inputField.label.text = inputField.text;
                HideTerminal();
            } else if (text.EndsWith("%")) {
                text = text.TrimEnd('%');
                inputField.label.text = text;
                OnSubmit(text);
                // OnSubmit has emptied inputField.text by now, so copying it back blanks the
                // visible line.
                inputField.label.text = inputField.text;
            } else {
                inputField.label.text = text;
            }
        }
        // Escape discards the line and closes the terminal, even when keys were also handled
        // earlier in this frame.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            inputField.text = string.Empty;
            HideTerminal();
        }
    }
}
