/*
 * Runs the game without a player window, driven by text commands. Main boots a map in the mode
 * named by its first argument. It then reads lines from the file named by its second argument, or
 * from standard input, and writes each reply until input ends or Engine.quit is set. Exec skips
 * blank and '#' lines and hands the rest to Do, which either feeds simulated input and advances
 * Engine frames or reaches into GameUI fields and buttons by reflection. Show prints a text
 * snapshot of UI, audio, flags, pickups and players, and clears the audio clips it has reported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The start program: does what the Unity player would, driven by typed commands.
public static partial class Program
{
    /// <summary>
    /// Includes non-public instance fields, so reflection reaches serialized private fields such as
    /// those on GameUI and ChatBehaviour.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Invariant culture ties parsing and printing to '.', so "2.5" reads as 2.5 whatever the
    /// machine's locale.
    /// </summary>
    static readonly CultureInfo C = CultureInfo.InvariantCulture;

    public static void Main(string[] args)
    {
        // With no arguments the Deathmatch mode is used.
        Boot(args.Length > 0 ? args[0] : "Deathmatch");
        TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
        string line;
        // Stops as soon as a command sets Engine.quit, even if script lines remain.
        while (!Engine.quit && (line = input.ReadLine()) != null)
            Console.Write(Exec(line));
    }

    public static void Boot(string gameMode)
    {
        // Parses case-insensitively, so "capture_the_flag" works; an unknown name throws here,
        // outside Exec's catch, and ends the program.
        mode = Enum.Parse<GameMode>(gameMode, true);
        // The engine and both network sides are cleared before building, so a repeated Boot starts
        // without leftover objects or connections.
        Engine.Reset();
        NetworkServer.Shutdown();
        NetworkClient.Shutdown();
        // The prefab must exist before the scene loads, because the scene builder hands
        // playerPrefab to the network manager it creates.
        playerPrefab = Engine.Prefab(BuildPlayer);
        SceneManager.Register("Map", BuildMap);
        SceneManager.LoadScene("Map");
        AudioManager.instance.Play("menuMusic");
        // One frame runs before the first command is read.
        Engine.Frame();
    }

    /// <summary>
    /// Executes each line in order and joins their replies into one string.
    /// </summary>
    public static string Run(params string[] lines) => string.Concat(lines.Select(Exec));

    public static Player Find(string nickname)
    {
        // Returns a true null when Player.current is a destroyed Unity object, which otherwise
        // compares equal to null only through Unity's overloaded operator.
        if (nickname == "me")
            return Player.current ? Player.current : null;
        // With duplicate nicknames, whichever player FindObjectsOfType lists first is returned.
        return UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault(p => p.playerNickname == nickname);
    }

    public static string Exec(string line)
    {
        line = line.Trim();
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // RemoveEmptyEntries guarantees every word has at least one character, so w[0][0] cannot
        // go out of range.
        if (w.Length == 0 || w[0][0] == '#')
            return "";
        try
        {
            return Do(w, line);
        }
        catch (Exception e)
        {
            // Any failure, such as a missing argument or an unparsable number, becomes one
            // "error:" line and the script continues; a wrapped exception reports its inner
            // message.
            return "error: " + (e.InnerException ?? e).Message + "\n";
        }
    }

    static string Do(string[] w, string line)
    {
        switch (w[0])
        {
            case "wait":
                // "wait 30" advances up to 30 frames, stopping early if the game quits.
                for (int i = int.Parse(w[1]); i > 0 && !Engine.quit; i--)
                    Engine.Frame();
                break;
            // hold and release change key state without advancing a frame; press advances one so
            // the press is seen.
            case "hold":
                Input.Hold(Key(w[1]));
                break;
            case "release":
                Input.Release(Key(w[1]));
                break;
            case "press":
                Input.Press(Key(w[1]));
                Engine.Frame();
                break;
            case "mouse":
                Input.Move(Num(w[1]), Num(w[2]));
                Engine.Frame();
                break;
            case "type":
                // The text is everything after the second space of the trimmed line, so "type chat
                // hi there" types "hi there"; with no text, an empty string is used.
                return TypeText(w[1], line.Split(' ', 3).ElementAtOrDefault(2) ?? "");
            case "click":
                return Click(w[1]);
            case "join":
                // join needs this process to be hosting; the new connection's player enters under
                // the given nickname, with one frame before and one after.
                if (!NetworkServer.active)
                    return "no game is hosted here\n";
                Engine.Frame();
                NetworkServer.AddRemoteConnection().playerObject.GetComponent<Player>().Cmd_EnterGame(w[1]);
                Engine.Frame();
                break;
            case "put":
                Player p = Find(w[1]);
                if (!p)
                    return "no player " + w[1] + "\n";
                // The controller is disabled around the move so it does not overwrite the new
                // position, as Player.Spawn also does.
                CharacterController cc = p.GetComponent<CharacterController>();
                cc.enabled = false;
                p.transform.position = new Vector3(Num(w[2]), Num(w[3]), Num(w[4]));
                cc.enabled = true;
                break;
            case "show":
                return Show();
            default:
                return "unknown command: " + w[0] + "\n";
        }
        return "";
    }

    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    static float Num(string s) => float.Parse(s, C);

    /// <summary>
    /// Returns null for an unknown field name, which the callers' casts and type tests turn into an
    /// error or a "no input field" reply.
    /// </summary>
    static object Field(object target, string name) => target.GetType().GetField(name, All)?.GetValue(target);

    static string TypeText(string field, string text)
    {
        // "chat" targets the local player's chat input rather than a GameUI field.
        if (field == "chat")
        {
            if (!Player.current)
                return "no local player\n";
            ((InputField)Field(Player.current.GetComponent<ChatBehaviour>(), "chatInput")).Type(text);
            return "";
        }
        // A Slider field takes a number, as in "type sensitivtySlider 2.5"; an InputField takes
        // the raw text.
        if (Field(GameUI.current, field) is Slider slider)
        {
            slider.value = Num(text);
            return "";
        }
        if (!(Field(GameUI.current, field) is InputField input))
            return "no input field " + field + "\n";
        input.text = text;
        return "";
    }

    static string Click(string handler)
    {
        // Three handlers map to buttons named after their GameUI fields; other handlers, such as
        // Host_Game, are already the button's name.
        string name = handler == "Join_Game" ? "connectButton" : handler == "Resume" ? "resumeButton" : handler == "Disconnect_Session" ? "quitButton" : handler;
        Button b = GameUI.current.GetComponentsInChildren<Button>(true).FirstOrDefault(x => x.name == name);
        if (!b)
            return "no button " + handler + "\n";
        // Inactive buttons are found but refused, as are disabled ones, matching what a player
        // could click.
        if (!b.gameObject.activeInHierarchy)
            return "button hidden\n";
        if (!b.interactable)
            return "button disabled\n";
        b.onClick.Invoke();
        return "";
    }

    static string Show()
    {
        StringBuilder s = new StringBuilder(), meters = new StringBuilder("meters:"), groups = new StringBuilder("alpha:");
        GameUI ui = GameUI.current;
        GameObject follow = CameraFunction.current.focusedPlayer;
        // Each GameUI field is reported by type: non-empty Text on its own line, Image fill
        // amounts on the meters line and CanvasGroup alphas on the alpha line, each as "
        // name=0.75".
        foreach (FieldInfo f in typeof(GameUI).GetFields(All))
        {
            object v = f.GetValue(ui);
            if (v is Text t && !string.IsNullOrEmpty(t.text))
                s.Append(f.Name).Append(": ").Append(Line(t.text)).Append('\n');
            else if (v is Image i)
                meters.AppendFormat(C, " {0}={1:0.00}", f.Name, i.fillAmount);
            else if (v is CanvasGroup g)
                groups.AppendFormat(C, " {0}={1:0.00}", f.Name, g.alpha);
        }
        s.Append(meters).Append('\n').Append(groups).Append('\n');
        s.Append("menu: main=").Append(On(((CanvasGroup)Field(ui, "mainmenuUIGroup")).gameObject.activeSelf))
            .Append(" pause=").Append(On(((MenuElement)Field(ui, "pauseMenu_element")).isEnabled))
            .Append(" connect=").Append(On(ui.connectButton.interactable))
            .Append(" cursor=").Append(Cursor.lockState)
            .Append(" camera=").Append(Camera.main ? Camera.main.transform.root.name : "none")
            .Append(" fog=").Append(On(RenderSettings.fog))
            .Append(" teamScore=").Append(On(((MenuElement)Field(ui, "teamScoreDolly")).isEnabled))
            .Append(" follow=").Append(follow ? follow.GetComponent<Player>().playerNickname : "none").Append(' ').Append(Pos(CameraFunction.current.transform.position)).Append('\n');

        GunShotDebug debug = ui.GetComponentInChildren<GunShotDebug>();
        s.Append("debug:");
        // A Text field prints its text, and any other declared field is read as a GameObject's
        // active state, matching how BuildKept fills GunShotDebug.
        foreach (FieldInfo f in typeof(GunShotDebug).GetFields(All | BindingFlags.DeclaredOnly))
            s.Append(' ').Append(f.GetValue(debug) is Text t ? t.text : On(((GameObject)f.GetValue(debug)).activeSelf));
        s.Append('\n');

        ChatBehaviour chat = ChatBehaviour.current;
        // The chat line appears only when a ChatBehaviour is registered as current.
        if (chat)
            s.Append("chat: ").Append(Line(((Text)Field(chat, "chatText")).text))
                .AppendFormat(C, " (alpha {0:0.00}", ((CanvasGroup)Field(chat, "chatTextGroup")).alpha)
                .Append(((RectTransform)Field(chat, "chatBox")).gameObject.activeSelf ? "" : ", box hidden")
                .Append(chat.focusedInChat ? ", typing)\n" : ")\n");

        s.Append("sound:");
        AudioSource[] sources = Player.current ? Player.current.GetComponentsInChildren<AudioSource>(true) : new AudioSource[0];
        foreach (AudioSource a in sources)
        {
            // Lists the clips recorded in startedClips and then clears the list, so the next Show
            // names only clips started after this one.
            foreach (AudioClip clip in a.startedClips)
                s.Append(clip ? " " + clip.name : "");
            a.startedClips.Clear();
        }
        // Looping sources that are still playing report their volume, e.g. " jetpackLoop=1.00".
        foreach (AudioSource a in sources)
            if (a.loop && a.isPlaying)
                s.AppendFormat(C, " {0}={1:0.00}", a.clip.name, a.volume);
        if (GameManager.current && GameManager.current.aSrc.lastClip)
            s.Append(" announcer:").Append(GameManager.current.aSrc.lastClip.name);
        foreach (Sound snd in AudioManager.instance.sounds)
            s.Append(snd.source.isPlaying ? " playing:" + snd.name : "");
        s.Append('\n');

        // Flags are listed only in Capture_The_Flag, each as taken with its carrier, dropped, or
        // home.
        if (GameManager.current && GameManager.current.currentGameMode == GameMode.Capture_The_Flag)
            foreach (TeamFlagPickup flag in new[] { GameManager.current.redFlagObj, GameManager.current.bluFlagObj })
                s.Append("flag ").Append(flag.flag_team).Append(' ').Append(Pos(flag.transform.position))
                    .Append(flag.flagTaken ? " taken by " + flag.player_parent?.playerNickname : flag.strayFlag ? " dropped" : " home").Append('\n');
        foreach (PickupEntity e in UnityEngine.Object.FindObjectsOfType<PickupEntity>())
            s.Append("pickup ").Append(e.name).Append(e.canPickup ? " ready\n" : " taken\n");

        foreach (Player p in UnityEngine.Object.FindObjectsOfType<Player>())
        {
            PlayerMove m = p.GetComponent<PlayerMove>();
            // Look shows the camera's pitch and the body's yaw in whole degrees.
            s.Append("player ").Append(p.playerNickname).Append(p == Player.current ? " (me)" : "").Append(": pos ").Append(Pos(p.transform.position))
                .AppendFormat(C, " look {0}/{1}", Mathf.RoundToInt(p.cameraObject.transform.eulerAngles.x), Mathf.RoundToInt(p.transform.eulerAngles.y))
                .AppendFormat(C, " health {0} {1} {2} kills {3} deaths {4}", p.currentHealth, p.currentCondition, p.currentTeam, p.kills, p.deaths)
                .AppendFormat(C, " speed {0:0.00} fuel {1:0.00}", m.currentAcceleration, m.currentJetFuel)
                .Append(p.holdingFlag ? " flag\n" : "\n");
        }
        return s.ToString();
    }

    /// <summary>
    /// Flattens multi-line text, so "a\nb" prints as "a | b".
    /// </summary>
    static string Line(string text) => text.Trim().Replace("\n", " | ");

    static string On(bool on) => on ? "on" : "off";

    /// <summary>
    /// One decimal each, so (2, 0.46, -3) prints "(2.0, 0.5, -3.0)".
    /// </summary>
    static string Pos(Vector3 v) => string.Format(C, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);
}
