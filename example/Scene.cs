/*
 * Builds in code the scene objects and the player prefab the game expects. BuildMap, registered
 * for the "Map" scene, first calls BuildKept for the UI, network manager, audio manager and camera
 * controller. It then adds the ground, MapInfo with spawn and flag points, a GameManager with
 * announcer clips and both flags, a health pickup and a jump pad. BuildPlayer makes the prefab
 * that Boot stores in playerPrefab and BuildKept hands to the network manager. Private serialized
 * fields are filled through Set by reflection, and GameUI's UI fields are created by walking its
 * field list, so a new field of such a type gets an object automatically.
 */
using System;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The scene and the player prefab, as the editor would have saved them.
public static partial class Program
{
    /// <summary>
    /// Set by Boot before the scene loads and copied into MapInfo.map_gameMode.
    /// </summary>
    static GameMode mode;
    static GameObject playerPrefab;
    /// <summary>
    /// Exact field types that BuildKept makes an object for; GameUI fields of any other type,
    /// subclasses of these included, are skipped.
    /// </summary>
    static readonly Type[] uiTypes = { typeof(Text), typeof(Image), typeof(InputField), typeof(Button), typeof(Slider), typeof(CanvasGroup), typeof(MenuElement) };

    // Inspector values: name, value, name, value...
    static void Set(object target, params object[] pairs)
    {
        // Takes name/value pairs, so the count must be even; a misspelled name throws
        // MissingFieldException, and a value of the wrong type throws from SetValue, e.g. passing
        // 10 instead of 10f for a float field.
        for (int i = 0; i < pairs.Length; i += 2)
            (target.GetType().GetField((string)pairs[i], All) ?? throw new MissingFieldException(target.GetType().Name, (string)pairs[i]))
                .SetValue(target, pairs[i + 1]);
    }

    static GameObject Node(Transform parent, string name, float x = 0, float y = 0, float z = 0, bool ui = false)
    {
        // A UI node gets its RectTransform at creation, before anything else is attached.
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent);
        // Set after parenting, so the coordinates are local to the parent; a null parent leaves
        // the node at the scene root.
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static T Add<T>(Transform parent, string name, bool ui = true) where T : Component
    {
        // Unlike Node, defaults to a UI node; pass false for world objects.
        return Node(parent, name, ui: ui).AddComponent<T>();
    }

    static AudioClip Clip(string name) => new AudioClip(name);

    static void BuildMap()
    {
        BuildKept();

        GameObject ground = Node(null, "Ground", 0, -5, 0);
        ground.layer = LayerMask.NameToLayer("Ground");
        // Centred at y -5 with height 10, so the ground's top face lies at y 0.
        ground.AddComponent<BoxCollider>().size = new Vector3(400, 10, 400);

        MapInfo map = Node(null, "MapInfo").AddComponent<MapInfo>();
        Transform t = map.transform;
        // Points sit 1.2 above the ground, placed relative to MapInfo at the origin.
        Func<float, float, Transform> point = (x, z) => Node(t, "Point", x, 1.2f, z).transform;
        // Four shared points for non-team play, two per team at x -25 for red and 25 for blue,
        // with the flag points further out at ±40.
        map.spawnPoints = new[] { point(-10, -10), point(10, -10), point(-10, 10), point(10, 10) };
        map.redTeam_spawnPoints = new[] { point(-25, -5), point(-25, 5) };
        map.bluTeam_spawnPoints = new[] { point(25, -5), point(25, 5) };
        map.redFlag_t = point(-40, 0);
        map.blueFlag_t = point(40, 0);
        map.mapCam = Node(null, "MapCamera", 0, 30, -60);
        // Tagged MainCamera, so Camera.main can return it.
        map.mapCam.tag = "MainCamera";
        map.mapCam.AddComponent<Camera>();
        map.mapName = "Arena";
        map.map_gameMode = mode;
        Set(map, "enableFog", true, "fogColor", new Color(0.5f, 0.55f, 0.6f, 1), "fogAmount", 0.01f);

        GameManager gm = Node(null, "GameManager").AddComponent<GameManager>();
        gm.aSrc = gm.gameObject.AddComponent<AudioSource>();
        // One entry per tag that Rpc_PlayAnnouncer may be asked for, each clip named "announcer_"
        // plus the tag.
        gm.announcerSFX = Array.ConvertAll(new[] { "redFlagTaken", "blueFlagTaken", "redFlagReturned", "blueFlagReturned", "redScores", "blueScores" },
            tag => new AnnouncerSFX { soundTag = tag, soundClip = Clip("announcer_" + tag) });
        Set(gm, "warmupTime", 10f);
        gm.redFlagObj = Flag("RedFlag", Team.Red);
        gm.bluFlagObj = Flag("BlueFlag", Team.Blue);

        HealthPickup health = Node(null, "HealthPickup", 0, 0, 25).AddComponent<HealthPickup>();
        // entityID is what Rpc_PickupEntity matches; 25 is the heal amount and 3.5 the respawn
        // delay.
        health.entityID = 1;
        health.quantity = 25;
        health.respawnTime = 3.5f;
        health.pickupRend = Sprite(health.transform, "Sprite", 1);

        // These fields are private, so they go through Set.
        Set(Node(null, "JumpPad", 0, 0, -25).AddComponent<JumpPadEntity>(), "collisionRadius", 2f, "upwardForce", 30f, "forwardForce", 20f);
    }

    static SpriteRenderer Sprite(Transform parent, string name, float y)
    {
        GameObject go = Node(parent, name, 0, y, 0);
        // The sprite turns toward the main camera while ignoring Y.
        Set(go.AddComponent<Billboard>(), "findMainCamera", true, "ignoreY", true);
        return go.AddComponent<SpriteRenderer>();
    }

    // Built at the origin: MapInfo places the flags on their points and records originPos.
    static TeamFlagPickup Flag(string name, Team team)
    {
        GameObject go = Node(null, name);
        TeamFlagPickup flag = go.AddComponent<TeamFlagPickup>();
        flag.flag_team = team;
        flag.flag_rb = go.AddComponent<Rigidbody>();
        // Kinematic with a trigger collider, so the flag is moved by code and detects overlaps
        // without being pushed; NetworkTransform replicates its position.
        flag.flag_rb.isKinematic = true;
        go.AddComponent<SphereCollider>().isTrigger = true;
        go.AddComponent<NetworkTransform>();
        flag.pickupRend = Sprite(go.transform, "Sprite", 1);
        flag.minimapIcon = Add<SpriteRenderer>(go.transform, "MinimapIcon", false).gameObject;
        // The indicator floats at height 4, above the flag sprite at 1.
        flag.flagIndicator = Sprite(go.transform, "Indicator", 4).transform;
        return flag;
    }

    // Kept across scenes; a reloaded copy destroys itself.
    static void BuildKept()
    {
        GameUI ui = Node(null, "GameUI", ui: true).AddComponent<GameUI>();
        // The group parents start null and are set when their own field is reached, so a child
        // field met before its group is parented at the scene root.
        Transform canvas = ui.transform, mainMenu = null, pause = null, dolly = null;
        // Each field whose type is in uiTypes gets a child object named after the field, and the
        // new component is stored back into that field.
        foreach (FieldInfo f in typeof(GameUI).GetFields(All))
        {
            if (Array.IndexOf(uiTypes, f.FieldType) < 0)
                continue;
            // server_ fields and the nickname, address and connect controls go under the main
            // menu; resume and quit go under the pause menu; fields ending in TeamPoints go under
            // the team score dolly; the rest go on the canvas.
            Transform parent = f.Name.StartsWith("server_") || f.Name is "nicknameInput" or "ipAdressInput" or "connectButton" ? mainMenu
                : f.Name is "resumeButton" or "quitButton" ? pause : f.Name.EndsWith("TeamPoints") ? dolly : canvas;
            Component c = Node(parent, f.Name, ui: true).AddComponent(f.FieldType);
            f.SetValue(ui, c);
            // The main menu group keeps its starting alpha; every other CanvasGroup starts at
            // alpha 0.
            if (f.Name == "mainmenuUIGroup")
                mainMenu = c.transform;
            else if (c is CanvasGroup g)
                g.alpha = 0;
            else if (c is MenuElement menu)
            {
                // Each menu element gets two rect values, at the origin and 800 to the left, and a
                // lerp speed of 10.
                Set(menu, "rectValue", new[] { Vector2.zero, new Vector2(-800, 0) }, "lerpSpeed", 10f);
                pause = f.Name == "pauseMenu_element" ? c.transform : pause;
                dolly = f.Name == "teamScoreDolly" ? c.transform : dolly;
            }
        }
        Slider sensitivity = (Slider)Field(ui, "sensitivtySlider");
        // Sensitivity ranges from 0.1 to 10 and starts at 2.
        sensitivity.minValue = 0.1f;
        sensitivity.maxValue = 10;
        sensitivity.value = 2;
        // The reticle starts white and reticle_basic records that colour; reticle_red is set to
        // red.
        ui.reticle_basic = ui.reticle.color = Color.white;
        ui.reticle_red = Color.red;
        // These three buttons are named after their fields, which is why Click maps their handler
        // names.
        ui.connectButton.onClick.AddListener(ui.Join_Game);
        ((Button)Field(ui, "resumeButton")).onClick.AddListener(ui.Resume);
        ((Button)Field(ui, "quitButton")).onClick.AddListener(ui.Disconnect_Session);
        // Buttons without a GameUI field are named after their handler, so Click finds them
        // directly.
        Add<Button>(mainMenu, "Host_Game").onClick.AddListener(ui.Host_Game);
        Add<Button>(mainMenu, "Exit_Game").onClick.AddListener(ui.Exit_Game);
        Add<Button>(canvas, "Stop_Connection").onClick.AddListener(ui.Stop_Connection);
        // Runs after every button exists, inactive ones included, so each gets the click sound;
        // hosting or connecting stops looping audio, and leaving restarts the menu music.
        foreach (Button b in ui.GetComponentsInChildren<Button>(true))
        {
            b.onClick.AddListener(() => AudioManager.instance.Play("click"));
            if (b.name is "Host_Game" or "connectButton")
                b.onClick.AddListener(() => AudioManager.instance.StopAllLoops());
            else if (b.name is "Stop_Connection" or "quitButton")
                b.onClick.AddListener(() => AudioManager.instance.Play("menuMusic"));
        }

        GunShotDebug debug = Add<GunShotDebug>(canvas, "GunShotDebug");
        // Covers only GunShotDebug's own fields: Text fields get a Text child and the others a
        // bare UI object, so any non-Text field must be a GameObject.
        foreach (FieldInfo f in typeof(GunShotDebug).GetFields(All | BindingFlags.DeclaredOnly))
            f.SetValue(debug, f.FieldType == typeof(Text) ? Add<Text>(debug.transform, f.Name) : Node(debug.transform, f.Name, ui: true));

        SeejNetworkManager net = Node(null, "NetworkManager").AddComponent<SeejNetworkManager>();
        net.playerPrefab = playerPrefab;
        // Both scene names are "Map", the one scene Boot registers.
        net.onlineScene = net.offlineScene = "Map";

        AudioManager audio = Node(null, "AudioManager").AddComponent<AudioManager>();
        audio.isGlobalAudioManager = true;
        // menuMusic loops at half volume; Boot plays it once the scene is built.
        audio.sounds = new[]
        {
            new Sound { name = "menuMusic", clip = Clip("menuMusic"), volume = 0.5f, loop = true },
            new Sound { name = "click", clip = Clip("click") },
        };

        Set(Node(null, "CameraFunction").AddComponent<CameraFunction>(), "step", 10f);
    }

    static GameObject BuildPlayer()
    {
        GameObject root = new GameObject("Player");
        Transform r = root.transform;
        // The controller capsule is 2 tall with radius 0.5.
        root.layer = LayerMask.NameToLayer("Player");
        CharacterController cc = root.AddComponent<CharacterController>();
        cc.height = 2;
        cc.radius = 0.5f;
        Player player = root.AddComponent<Player>();
        PlayerMove move = root.AddComponent<PlayerMove>();
        PlayerShoot shoot = root.AddComponent<PlayerShoot>();
        ChatBehaviour chat = root.AddComponent<ChatBehaviour>();
        root.AddComponent<NetworkTransform>();

        player.local_aSrc = root.AddComponent<AudioSource>();
        // The camera sits 0.6 above the root; Player.Start disables it on every non-local player.
        player.cameraObject = Node(r, "Camera", 0, 0.6f, 0);
        player.cameraObject.tag = "MainCamera";
        player.cameraObject.AddComponent<Camera>();
        player.cameraObject.AddComponent<PlayerLook>();
        // PlaySfx picks at random among the two hurt clips, and the death list holds one clip.
        Set(player, "hitSound", Clip("hit"),
            "playerModelSFX", new PlayerModelSFX { hurtSfx = new[] { Clip("hurt1"), Clip("hurt2") }, deathSfx = new[] { Clip("death") } });

        // jumpFallOff falls from 1 at time 0 to 0 at time 0.5.
        Set(move, "horizontalInputName", "Horizontal", "verticalInputName", "Vertical", "movementSpeed", 5f,
            "slopeForce", 6f, "slopeForceRayLength", 1.5f, "slopeUpRayLength", 1f, "slopeDownRayLength", 1f,
            "jumpKey", KeyCode.Space, "jumpFallOff", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0)));
        move.jumpMultiplier = 10;
        move.weaponView_anim = Add<Animator>(player.cameraObject.transform, "WeaponView", false);
        move.jetpackAsrc = Add<AudioSource>(r, "JetpackAudio", false);
        move.jetpackAsrc.clip = Clip("jetpackLoop");
        move.surfLoopAsrc = Add<AudioSource>(r, "SurfAudio", false);
        move.surfLoopAsrc.clip = Clip("surfLoop");
        // Both loops repeat; of the two, only the jetpack source is kept from starting on awake.
        move.jetpackAsrc.loop = move.surfLoopAsrc.loop = true;
        move.jetpackAsrc.playOnAwake = false;
        move.pushJumpSound = Clip("pushJump");
        move.landThumpSound = Clip("landThump");
        move.jumpInputSound = Clip("jump");

        // The primary blast deals 25 damage, the alternate 0.
        Set(shoot, "primaryBlast", Blast(r, "PrimaryBlast", player, 25), "altBlast", Blast(r, "AltBlast", player, 0));

        // Chat UI: PlayerInterface > ChatBoxMask > ChatBox (backdrop) > ChatText, ChatInput > Placeholder.
        GameObject face = Node(r, "PlayerInterface", ui: true);
        Transform mask = Node(face.transform, "ChatBoxMask", ui: true).transform;
        Image box = Add<Image>(mask, "ChatBox");
        box.color = new Color(0, 0, 0, 0.5f);
        Text text = Add<Text>(box.transform, "ChatText");
        InputField input = Add<InputField>(box.transform, "ChatInput");
        Image inputBackdrop = input.gameObject.AddComponent<Image>();
        inputBackdrop.color = new Color(0, 0, 0, 0.6f);
        // Ending an edit sends the message; each change in the text plays the typing sound.
        input.onEndEdit.AddListener(chat.Send);
        // CreateDelegate binds chat as TypeSfx's first argument, giving a UnityAction<string>
        // whose target is the ChatBehaviour.
        input.onValueChanged.AddListener((UnityAction<string>)Delegate.CreateDelegate(typeof(UnityAction<string>), chat,
            typeof(Program).GetMethod(nameof(TypeSfx), BindingFlags.NonPublic | BindingFlags.Static)));
        chat.aSrc = Add<AudioSource>(r, "ChatAudio", false);
        // chatTextGroup is a CanvasGroup on the text, whose alpha Show reports; voxSounds pairs
        // chat commands with clips.
        Set(chat, "playerInterface", face, "chatBoxMask", mask, "chatBox", box.transform, "chatBoxBackdrop", box,
            "chatText", text, "chatTextGroup", text.gameObject.AddComponent<CanvasGroup>(), "chatInput", input,
            "chatBoxInputBackdrop", inputBackdrop, "inputPlaceHolderText", Add<Text>(input.transform, "Placeholder"),
            "loginSfx", Clip("login"), "msgSfx", Clip("message"), "typeSfx", Clip("type"), "voxSounds", new[]
            {
                new VoxSound { voxCommand = "!hello", voxSound = Clip("voxHello") },
                new VoxSound { voxCommand = "!gg", voxSound = Clip("voxGG") },
            });
        return root;
    }

    // A persistent call without arguments; bound to the ChatBehaviour, so Instantiate retargets it.
    static void TypeSfx(ChatBehaviour chat, string text) => chat.Init_TypeSfx();

    static DamageField Blast(Transform parent, string name, Player player, int damage)
    {
        GameObject go = Node(parent, name);
        // Built inactive; its 0.95 s dissipate timer is what Player's 1 s hurt window is measured
        // against.
        go.SetActive(false);
        go.AddComponent<MeshRenderer>();
        // LerpScale grows the blast from 0.5 to 7 on each axis.
        Set(go.AddComponent<LerpScale>(), "originScale", new Vector3(0.5f, 0.5f, 0.5f), "setScale", new Vector3(7, 7, 7));
        DamageField field = go.AddComponent<DamageField>();
        field.playerParent = player;
        Set(field, "damage", damage, "collideRadius", 3.5f, "dissipateTimer", 0.95f);
        return field;
    }
}
