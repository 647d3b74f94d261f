// The host's part: what the editor's scene and prefab files would hold, built in code for the
// SinglePlayer and Duel scenes (layers, the input action asset, the player and XR rig prefabs).
using System.Linq;
using Core;
using Fusion;
using RuneSystem;
using RuneSystem.Drawing;
using Spells;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using User;
using User.Movement;
using VFX;
using Xr;
using Xr.Gui;
using Xr.Gui.Indicators;
using Xr.Gui.QuitMenu;
using Cursor = Xr.Gui.Cursor;

namespace Arena
{
    public static partial class Scenes
    {
        /// <summary>
        /// These layer numbers are used twice. Register names them, and the builders assign them to
        /// objects and pass them as raycast, teleport and cursor layers. Border and Meteor are the
        /// pair whose collisions Register turns off.
        /// </summary>
        public const int PlayerLayer = 6, GroundLayer = 7, GuiLayer = 8, BorderLayer = 9, MeteorLayer = 10;
        public static readonly string[] Names = { "SinglePlayer", "Duel" };

        /// <summary>
        /// These strings are the whole set of actions in the asset. Action(name) looks each one up
        /// by the exact string, and RigPrefab builds the "left/" and "right/" prefixes from the
        /// controller side. So every name passed to Action must appear here.
        /// </summary>
        private static readonly string[] ActionNames =
            { "left/trigger", "left/grab", "left/stick", "right/trigger", "right/grab", "right/stick", "menu", "save" };

        /// <summary>
        /// Build sets this before any prefab builder runs. The player and spell prefabs read it for
        /// their mixer groups, so those builders are only valid after Build has assigned it.
        /// </summary>
        private static AudioMixerGroup _master;
        /// <summary>
        /// Build creates this border visual first. The player's head and the light beam both hand
        /// it to a BorderInstanceHandler.
        /// </summary>
        private static Renderer _border;

        /// <summary>
        /// Each call to Build replaces the asset, so every scene load gets a fresh asset. The
        /// prefabs built in that load reference that asset.
        /// </summary>
        public static InputActionAsset Actions { get; private set; }

        /// <summary>
        /// Register must run before either scene loads. Both scenes share one builder and differ
        /// only in the game mode passed to it: Single for SinglePlayer and Host for Duel.
        /// </summary>
        public static void Register()
        {
            LayerMask.DeclareLayer(PlayerLayer, "Player");
            LayerMask.DeclareLayer(GroundLayer, "Ground");
            LayerMask.DeclareLayer(GuiLayer, "GUI");
            LayerMask.DeclareLayer(BorderLayer, "Border");
            LayerMask.DeclareLayer(MeteorLayer, "Meteor");
            // Meteors are put on MeteorLayer and the border trigger sits on BorderLayer. With
            // collisions off between the two layers, physics reports no contact between a meteor
            // and the border sphere.
            Physics.IgnoreLayerCollision(BorderLayer, MeteorLayer);
            SceneManager.RegisterScene("SinglePlayer", () => Build(GameMode.Single));
            SceneManager.RegisterScene("Duel", () => Build(GameMode.Host));
        }

        /// <summary>
        /// Steps run in dependency order. The input asset, mixer group and border visual come
        /// first, because SpellList and PlayerPrefab read Actions, _master and _border. Next come
        /// the networked spell manager and the launcher holding the player prefab, then the floor,
        /// border and spawn boxes. The menus come last and exist only in single-player mode.
        /// </summary>
        private static void Build(GameMode mode)
        {
            Actions = ScriptableObject.CreateInstance<InputActionAsset>();
            foreach (string action in ActionNames) Actions.AddAction(action);
            // The mixer exposes MasterVolume starting at 0. The same mixer is handed to the audio
            // menu below, and _master belongs to it.
            var mixer = new AudioMixer { name = "Master" };
            mixer.ExposeParameter("MasterVolume", 0f);
            _master = new AudioMixerGroup { name = "Master", audioMixer = mixer };
            // The visual gets the same scale of 50 as the Border trigger sphere built below.
            _border = GameObject.CreatePrefab("BorderVisual").AddComponent<MeshRenderer>();
            _border.transform.localScale = Vector3.one * 50;

            var spellManager = new GameObject("SpellManager");
            spellManager.AddComponent<NetworkObject>();
            // SpellList() builds every spell prefab, so it has to come after _master and _border
            // are set.
            spellManager.AddComponent<SpellManager>().Set("spellList", SpellList());
            // The rig prefab is built first and passed in, because the player links to the rig's
            // PlayerInputHandler. The launcher receives the player's NetworkObject, not its
            // GameObject.
            new GameObject("GameLauncher").AddComponent<GameLauncher>()
                .Set("singlePlayerScenePath", "SinglePlayer").Set("gameMode", mode)
                .Set("playerPrefab", PlayerPrefab(RigPrefab()).GetComponent<NetworkObject>());

            // The floor's top is at y = 0: a 1 m tall box centred at y = -0.5 spans -1 to 0. It
            // sits on GroundLayer, the layer the teleport and aim raycasts are given.
            var floor = new GameObject("Floor") { layer = GroundLayer };
            floor.transform.position = new Vector3(0, -0.5f, 0);
            floor.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
            // A sphere collider's default radius is 0.5, so a scale of 50 makes a trigger of
            // radius 25 m around the origin. The tag and layer both mark it as the border.
            var border = new GameObject("Border") { tag = "Border", layer = BorderLayer };
            border.AddComponent<SphereCollider>().isTrigger = true;
            border.transform.localScale = Vector3.one * 50;
            // This makes two spawn boxes on the z axis, at -5 and 5, 10 m apart. Each gets its own
            // TextMeshPro as its "text" field.
            foreach (float z in new[] { -5f, 5f })
            {
                var box = new GameObject("SpawnBox");
                box.transform.position = new Vector3(0, 0, z);
                box.AddComponent<SpawnBox>().Set("text", box.AddComponent<TextMeshPro>());
            }

            // Duel (Host mode) ends here. Only single-player gets the main menu and the audio
            // menu.
            if (mode != GameMode.Single) return;
            var mainMenu = new GameObject("MainMenu").AddComponent<MainMenu>();
            mainMenu.transform.position = new Vector3(-0.6f, 1.5f, -3.5f);
            // The two buttons sit 0.1 above and below the menu's origin, 0.2 apart. Their
            // colliders are 0.15 tall, which leaves a 0.05 gap between them.
            Button(mainMenu.gameObject, "QuitButton", new Vector3(0, 0.1f, 0), mainMenu, "QuitApplication");
            // The extra params argument becomes the argument of the persistent OpenUrl call.
            Button(mainMenu.gameObject, "WebsiteButton", new Vector3(0, -0.1f, 0), mainMenu, "OpenUrl", "https://example.org/arena");
            var audioMenu = new GameObject("AudioMenu");
            audioMenu.transform.position = new Vector3(0.6f, 1.5f, -3.5f);
            // The audio menu gets a list holding the one mixer whose MasterVolume was exposed
            // above, plus its own text component.
            var menu = audioMenu.AddComponent<AudioMenu>().Set("audioMixers", new System.Collections.Generic.List<AudioMixer> { mixer })
                .Set("volumeText", audioMenu.AddComponent<TextMeshPro>());
            Button(audioMenu, "VolumeUpButton", new Vector3(0, 0.1f, 0), menu, "IncreaseVolume");
            Button(audioMenu, "VolumeDownButton", new Vector3(0, -0.1f, 0), menu, "DecreaseVolume");
        }

        /// <summary>
        /// The child copies its parent's layer, so callers that need another layer (GUI, player)
        /// reassign it afterwards. SetParent with false keeps the new object's identity local
        /// transform, so localPosition is then relative to the parent.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
        {
            var child = new GameObject(name) { layer = parent.layer };
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// This reads Actions at call time, so it only works after Build has created the asset. It
        /// wraps the named action in an InputActionProperty.
        /// </summary>
        private static InputActionProperty Action(string name) => new(Actions[name]);

        /// <summary>
        /// The clip is mono with 44100 samples at 44100 Hz, so it lasts 1 s. Only the name differs
        /// between clips.
        /// </summary>
        private static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        /// <summary>
        /// Without a parent, the system is its own prefab and gets a Destroy stop action, so a
        /// spawned copy removes itself once it stops. With a parent, it is a child of the built
        /// object and keeps the default stop action.
        /// </summary>
        private static ParticleSystem Particles(string name, GameObject parent = null, bool playOnAwake = true)
        {
            GameObject go = parent == null ? GameObject.CreatePrefab(name) : Child(parent, name);
            var particles = go.AddComponent<ParticleSystem>();
            particles.playOnAwake = playOnAwake;
            // MainModule is a struct, but its setters write through to the particle system, so
            // setting stopAction on this local copy takes effect.
            ParticleSystem.MainModule main = particles.main;
            if (parent == null) main.stopAction = ParticleSystemStopAction.Destroy;
            return particles;
        }

        /// <summary>A NetworkedEffect with that identifier, whose start and stop call methods of the target.</summary>
        private static NetworkedEffect Effect(GameObject go, string identifier, Object target = null, string start = null,
            string stop = null, params object[] args)
        {
            var effect = go.AddComponent<NetworkedEffect>().Set("identifier", identifier);
            // Start listeners receive args, and stop listeners get no argument. With start and
            // stop both null, the effect only carries its identifier.
            if (start != null) effect.OnEffectStart.AddPersistentListener(target, start, args);
            if (stop != null) effect.OnEffectStop.AddPersistentListener(target, stop);
            return effect;
        }

        /// <summary>
        /// Every button is moved to GuiLayer whatever the menu's layer is. That is the same layer
        /// each controller's Cursor is given in RigPrefab. The 0.3 × 0.15 × 0.05 box is the
        /// button's only collider.
        /// </summary>
        private static void Button(GameObject menu, string name, Vector3 localPosition, Object target, string method,
            params object[] args)
        {
            GameObject button = Child(menu, name, localPosition);
            button.layer = GuiLayer;
            button.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.15f, 0.05f);
            // Each button gets its own UnityEvent with one persistent listener that calls method
            // on target with args.
            var onClick = new UnityEvent();
            onClick.AddPersistentListener(target, method, args);
            button.AddComponent<XrButton>().Set("onClickFunction", onClick);
        }

        /// <summary>
        /// The gradient runs from green at 0 to red at 1. Each call returns a new Gradient, so the
        /// two life bars don't share one.
        /// </summary>
        private static Gradient HealthGradient() => new()
        {
            colorKeys = new[] { new GradientColorKey(Color.green, 0), new GradientColorKey(Color.red, 1) }
        };

        /// <summary>
        /// The camera sits 1.7 m up under "Camera Offset", the same height as the player's Head in
        /// PlayerPrefab.
        /// </summary>
        private static GameObject RigPrefab()
        {
            GameObject rig = GameObject.CreatePrefab("XRRig");
            GameObject offset = Child(rig, "Camera Offset");
            GameObject camera = Child(offset, "Camera", new Vector3(0, 1.7f, 0));
            camera.AddComponent<Camera>();
            camera.AddComponent<TrackedPoseDriver>();
            // side.ToLower() turns "Left" into the "left" prefix, giving "left/trigger",
            // "left/stick" and "left/grab". The trigger action is used twice: as the cursor's
            // activation and as the controller's trigger.
            XrController Controller(string side)
            {
                GameObject controller = Child(offset, side + "Controller");
                Child(controller, "Wand").AddComponent<WandMarker>().gameObject.AddComponent<MeshRenderer>();
                controller.AddComponent<LineRenderer>();
                controller.AddComponent<Cursor>().Set("guiLayer", GuiLayer)
                    .Set("activationInputAction", Action(side.ToLower() + "/trigger"));
                return controller.AddComponent<XrController>().Set("actionMap", Actions)
                    .Set("primary2DAxis", Action(side.ToLower() + "/stick"))
                    .Set("grab", Action(side.ToLower() + "/grab")).Set("trigger", Action(side.ToLower() + "/trigger"));
            }

            // C# evaluates arguments left to right, so the left controller's children are created
            // before the right one's.
            rig.AddComponent<PlayerInputHandler>().Set("head", camera.transform)
                .Set("leftController", Controller("Left")).Set("rightController", Controller("Right"));
            GameObject quitMenu = Child(rig, "QuitMenu");
            // The quit menu opens on the "menu" action at a distance of 1 m from the head. Its Yes
            // and No buttons are 0.4 apart on the x axis.
            var quit = quitMenu.AddComponent<QuitMenu>().Set("openQuitMenuInputAction", Action("menu"))
                .Set("menuDistance", 1f).Set("head", camera.transform);
            Button(quitMenu, "YesButton", new Vector3(-0.2f, 0, 0), quit, "YesButtonTriggered");
            Button(quitMenu, "NoButton", new Vector3(0.2f, 0, 0), quit, "NoButtonTriggered");
            // This bar is a child of the camera, 0.3 up and 1 ahead, so it moves with the view.
            // The enemyHealth flag sets it apart from the player's own life bar, which is given a
            // player instead.
            GameObject enemyBar = Child(camera, "EnemyLifeBar", new Vector3(0, 0.3f, 1));
            enemyBar.AddComponent<MeshRenderer>();
            enemyBar.AddComponent<Lifebar>().Set("enemyHealth", true).Set("gradient", HealthGradient());
            return rig;
        }

        private static GameObject PlayerPrefab(GameObject rig)
        {
            GameObject player = GameObject.CreatePrefab("Player");
            player.AddComponent<NetworkObject>();
            // The head is 1.7 m up, matching the rig camera's height.
            GameObject head = Child(player, "Head", new Vector3(0, 1.7f, 0));
            head.AddComponent<FollowHeadset>();
            head.AddComponent<BorderInstanceHandler>().Set("borderPrefab", _border);
            GameObject character = Child(player, "Character");
            // The box is 1.8 tall and centred at 0.9, so it spans 0 to 1.8 above the player's
            // origin.
            character.layer = PlayerLayer;
            var body = character.AddComponent<BoxCollider>();
            body.center = new Vector3(0, 0.9f, 0);
            body.size = new Vector3(0.4f, 1.8f, 0.4f);
            // The NetworkRigidbody interpolates the character's own transform.
            character.AddComponent<NetworkRigidbody>().InterpolationTarget = character.transform;
            character.AddComponent<Character>().Set("headLockThreshold", 0.3f).Set("minFollowThreshold", 0.05f)
                .Set("maxCamFollowSpeed", 1f).Set("camFollowSpeed", 2f).Set("hitParticleSystem", Particles("HitParticles"));
            GameObject model = Child(character, "Model");
            model.AddComponent<MeshRenderer>();
            var plane = Child(player, "DrawingPlane").AddComponent<DrawingPlane>();

            var hitSource = player.AddComponent<AudioSource>();
            hitSource.clip = Clip("PlayerHit");
            // The player takes the rig's PlayerInputHandler, which RigPrefab adds to the rig root.
            // It also takes _master as its mixer group.
            var playerComponent = player.AddComponent<Player>().Set("xRRig", rig.GetComponent<PlayerInputHandler>())
                .Set("head", head.transform).Set("modelVisuals", model).Set("maxHealth", 100f).Set("hitEffectSource", hitSource)
                .Set("globalEnemyHitSound", Clip("EnemyHit")).Set("audioMixerGroup", _master);
            // The "enemyHitSound" effect calls PlayEnemyHitSound on this same Player when it
            // starts.
            Effect(player, "enemyHitSound", playerComponent, "PlayEnemyHitSound");
            var cooldownManager = player.AddComponent<CooldownManager>();
            var runeManager = player.AddComponent<RuneManager>().Set("drawingPlane", plane).Set("head", head)
                .Set("saveRuneAction", Action("save"));
            player.AddComponent<SnapTurn>().Set("rightPrimary2DAxis", Action("right/stick"));
            player.AddComponent<ContinuousMovement>().Set("speed", 3f);
            // The volume starts with weight 0 and an inactive Vignette override, so as built it
            // changes nothing on screen.
            var vignette = player.AddComponent<Volume>();
            vignette.weight = 0;
            vignette.profile.Add<Vignette>().active = false;
            player.AddComponent<HitVignette>();
            player.AddComponent<Flashable>().Set("maxPostExposure", 4f);

            // Both hands' line trackers share one rune prefab.
            Rune runePrefab = RunePrefab();
            foreach (Handedness handedness in new[] { Handedness.Left, Handedness.Right })
            {
                // The hands are placed at x = -0.2 (left) or 0.2 (right), 1.3 m up and 0.3 m
                // forward.
                float side = handedness == Handedness.Left ? -0.2f : 0.2f;
                GameObject hand = Child(player, handedness + "Hand", new Vector3(side, 1.3f, 0.3f));
                // Child copied the player object's layer, which is never set to PlayerLayer. So
                // the hand is assigned PlayerLayer here, matching the character.
                hand.layer = PlayerLayer;
                var trigger = hand.AddComponent<SphereCollider>();
                trigger.isTrigger = true;
                trigger.radius = 0.1f;
                hand.AddComponent<Hand>().Set("handedness", handedness);
                Effect(hand, "followControllerLocalVisual");
                hand.AddComponent<FollowController>().Set("Handedness", handedness).Set("Following", (NetworkBool)true);
                GameObject tip = Child(hand, "Tip");
                // Each modifier gets one looping particle system under the tip that does not play
                // on awake. Its effect identifier is "draw" plus the modifier, for example
                // "drawStrong". Start plays it and stop stops it.
                NetworkedEffect DrawEffect(string modifier)
                {
                    ParticleSystem particles = Particles("Draw" + modifier, tip, false);
                    particles.loop = true;
                    return Effect(hand, "draw" + modifier, particles, "Play", "Stop");
                }

                // The tip offset is 0.15 m along the hand's local z axis.
                var tracker = hand.AddComponent<LineTracker>().Set("runeManager", runeManager).Set("runePrefab", runePrefab)
                    .Set("drawingPlane", plane).Set("handedness", handedness).Set("tipOffset", new Vector3(0, 0, 0.15f))
                    .Set("networkedEffectNormal", DrawEffect("Normal")).Set("networkedEffectStrong", DrawEffect("Strong"))
                    .Set("networkedEffectDefensive", DrawEffect("Defensive"));
                hand.AddComponent<PlaneProjector>().Set("runeManager", runeManager).Set("drawingPlane", plane)
                    .Set("projected", tip.transform).Set("lineTracker", tracker);
                Child(hand, "Wand").AddComponent<WandMarker>().gameObject.AddComponent<MeshRenderer>();
                // Only the right hand goes on to get a line renderer and teleport.
                if (handedness == Handedness.Left) continue;
                hand.AddComponent<LineRenderer>();
                GameObject marker = GameObject.CreatePrefab("TeleportMarker");
                marker.AddComponent<MeshRenderer>();
                // The teleport gets GroundLayer as its target and PlayerLayer, with a 1 s
                // cooldown. Its particle prefab has no parent, so it does not play on awake and
                // destroys itself when stopped.
                var teleport = hand.AddComponent<Teleport>().Set("hitPrefab", marker).Set("teleportLayer", GroundLayer)
                    .Set("cooldown", 1f).Set("head", head.transform).Set("playerLayer", PlayerLayer)
                    .Set("teleportParticleSystemPrefab", Particles("TeleportParticles", null, false));
                Effect(hand, "teleportEffect", teleport, "PlayTeleportEffect");
            }

            // The life bar sits at 2.1 m and the cooldown bar at 2.2 m, both above the 1.8 m
            // character box.
            GameObject lifeBar = Child(player, "LifeBar", new Vector3(0, 2.1f, 0));
            lifeBar.AddComponent<MeshRenderer>();
            lifeBar.AddComponent<Lifebar>().Set("player", playerComponent).Set("gradient", HealthGradient());
            GameObject cooldownBar = Child(player, "CooldownBar", new Vector3(0, 2.2f, 0));
            cooldownBar.AddComponent<MeshRenderer>();
            cooldownBar.AddComponent<Cooldownbar>().Set("cooldownManager", cooldownManager);
            return player;
        }

        private static Rune RunePrefab()
        {
            GameObject rune = GameObject.CreatePrefab("Rune");
            // The rune is networked and draws with a LineRenderer on its root.
            rune.AddComponent<NetworkObject>();
            rune.AddComponent<LineRenderer>();
            return rune.AddComponent<Rune>();
        }
    }
}
