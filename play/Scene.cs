// The host's part of the game scene: builds on plain objects (blank placeholders, no art) what a
// Unity scene would hold, sets the fields the scene would hold, then activates it.
using System.Collections.Generic;
using AI;
using Anims;
using DataScripts;
using GameUI;
using LevelsVisuals;
using RootMotion.FinalIK;
using TMPro;
using ToolScripts;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Holds references to everything Build creates, so Program can reach the player, the AIs, the
    /// managers and the UI panels without searching the hierarchy.
    /// </summary>
    public class Scene
    {
        public GameObject root;
        public GamePlayManager gamePlayManager;
        public GameManager gameManager;
        public UiManager uiManager;
        public StoreManager storeManager;
        public PlayerController player;
        /// <summary>
        /// The same three AIs are also handed to GamePlayManager; this list is what Program walks
        /// to attach trigger logging.
        /// </summary>
        public List<AIController> ais = new List<AIController>();
        public List<ActorControllerBase> bonusActors = new List<ActorControllerBase>();
        /// <summary>
        /// The inactive stage templates that LevelManager copies when it builds a level.
        /// </summary>
        public List<StageScript> stagePrefabs = new List<StageScript>();

        /// <summary>
        /// Builds the whole game scene and activates it; Start methods run on the first frame.
        /// </summary>
        public static Scene Build()
        {
            var scene = new Scene { root = new GameObject("Scene") };
            // While the root is inactive, added components do not get Awake or OnEnable. Every
            // field can therefore be wired first, and all of them wake together at
            // SetActive(true).
            scene.root.SetActive(false);
            var managers = Child(scene.root, "Managers");
            // Start runs in this order: remote config first, the level flow after it.
            managers.AddComponent<BasicCoroutineHandler>();
            managers.AddComponent<FirebaseController>();
            managers.AddComponent<AnalyticsManager>();
            var adManager = managers.AddComponent<AdManager>();
            managers.AddComponent<VivoAdManager>();
            managers.AddComponent<AppExit>();
            scene.gameManager = managers.AddComponent<GameManager>();
            // Created empty here and filled by GenerateLevelData only after activation.
            scene.gameManager.levelData = ScriptableObject.CreateInstance<LevelData>();
            managers.AddComponent<SeasonManager>();
            scene.storeManager = managers.AddComponent<StoreManager>();
            managers.AddComponent<TouchManager>();
            managers.AddComponent<LevelManager>();
            var positionFinder = managers.AddComponent<PositionFinder>();
            scene.gamePlayManager = managers.AddComponent<GamePlayManager>();

            var prefabs = Child(scene.root, "Prefabs");
            // Keeps the stage templates inert under an inactive parent; only the copies
            // LevelManager makes are set active and used.
            prefabs.SetActive(false);
            // Ids 0 to 3 happen to match list positions, but LevelManager looks stages up by
            // stageId, not by index.
            scene.stagePrefabs.Add(ClimbStage(prefabs, 0));
            scene.stagePrefabs.Add(CannonStage(prefabs, 1));
            scene.stagePrefabs.Add(SwingStage(prefabs, 2));
            scene.stagePrefabs.Add(HammerStage(prefabs, 3));
            // A separate list, so changing GamePlayManager's stages does not change stagePrefabs,
            // and the other way round.
            scene.gamePlayManager.stages = new List<StageScript>(scene.stagePrefabs);

            // These three textures are shared: the store items sell them, and every AI's colour
            // list starts with them.
            var shirts = new List<Texture> { Texture("shirt 0"), Texture("shirt 1"), Texture("shirt 2") };
            // Run speed 5 against the default 4 the AIs get; the player's body stays on the centre
            // line with a lane offset of 0.
            scene.player = Actor<PlayerController>(scene.root, "Player", 0f, 2, 5f);
            scene.gamePlayManager.player = scene.player;
            for (int i = 0; i < 3; i++)
            {
                // Lane offsets are picked by index: AI 1 at -1, AI 2 at 1, AI 3 at 0.5.
                var ai = Actor<AIController>(scene.root, "AI " + (i + 1), new[] { -1f, 1f, 0.5f }[i], 2);
                // The store's shirts are colours too, so no opponent may wear the player's.
                ai.colors = new List<Texture>(shirts) { Texture("red"), Texture("blue") };
                ai.skins = new List<Texture> { Texture("skin a"), Texture("skin b"), Texture("skin c"), Texture("skin d") };
                // Taken from the first character's material, which Actor created as "<name>
                // material".
                ai.defaultMaterial = ai.characters[0].meshRenderer.sharedMaterial;
                ai.transparentMaterial = new Material { name = "transparent" };
                scene.ais.Add(ai);
            }
            scene.gamePlayManager.aiControllers = new List<AIController>(scene.ais);

            var bonus = Child(scene.root, "Bonus");
            // The five bonus actors are built under this object, and its controller and
            // PositionFinder both hold them.
            var crowd = bonus.AddComponent<BonusLevelCharactersController>();
            crowd.bonusActorMaterial = new Material { name = "bonus actor" };
            crowd.allActors = new List<ActorControllerBase>();
            for (int i = 0; i < 5; i++)
            {
                // (i - 2) * 0.6 spreads them around the centre: -1.2, -0.6, 0, 0.6 and 1.2. Each
                // has one character and the default run speed.
                var actor = Actor<BonusLevelActor>(bonus, "Bonus " + (i + 1), (i - 2) * 0.6f, 1);
                crowd.allActors.Add(actor);
                scene.bonusActors.Add(actor);
            }
            // This link lets PositionFinder's actors list, which WantsToRun reads in bonus levels,
            // cover the crowd.
            positionFinder.charactersController = crowd;

            var ui = Child(scene.root, "UI");
            adManager.bannerBackgroundGo = Child(ui, "Banner").AddComponent<Image>();
            // Item order matters: index 5, the second Character item, is set by position on the
            // next line.
            scene.storeManager.items = new List<StoreItemScript>
            {
                StoreItem(ui, StoreItemType.Shirt, 0, 0, true, shirts[0]),
                StoreItem(ui, StoreItemType.Shirt, 1, 150, false, shirts[1]),
                StoreItem(ui, StoreItemType.Shirt, 2, 300, false, shirts[2]),
                StoreItem(ui, StoreItemType.Animation, 0, 0, true, null),
                StoreItem(ui, StoreItemType.Character, 0, 0, true, null),
                StoreItem(ui, StoreItemType.Character, 1, 200, false, null),
            };
            // Only this item gets a characterPrefabId, so reordering the list above would move it
            // to another item.
            scene.storeManager.items[5].characterPrefabId = 1;
            scene.uiManager = ui.AddComponent<UiManager>();
            scene.uiManager.uiCamera = ui.AddComponent<Camera>();
            scene.uiManager.mainMenuUi = Panel<MainMenuUi>(ui, "Main");
            var searching = Panel<SearchingUi>(ui, "Searching");
            // Three name texts for three AIs; SearchingUi fills only as many as exist.
            for (int i = 0; i < 3; i++)
                searching.opponentNames.Add(Text(searching.gameObject, "Opponent " + (i + 1)));
            scene.uiManager.searchingUi = searching;
            scene.uiManager.bonusLoadingUi = Panel<BonusLoadingUi>(ui, "Bonus Loading");
            var gamePlay = Panel<GamePlayUi>(ui, "Game Play");
            gamePlay.holdToRunText = Text(gamePlay.gameObject, "Hold To Run");
            gamePlay.countdownText = Text(gamePlay.gameObject, "Countdown");
            scene.uiManager.gamePlayUi = gamePlay;
            var completed = Panel<LevelCompletedUi>(ui, "Level Completed");
            completed.rankText = Text(completed.gameObject, "Rank");
            scene.uiManager.levelCompletedUi = completed;
            var bonusFinish = Panel<BonusFinishUi>(ui, "Bonus Finish");
            bonusFinish.goldText = Text(bonusFinish.gameObject, "Gold");
            scene.uiManager.bonusCompletedUi = bonusFinish;
            scene.uiManager.settingsPanel = Panel<SettingsPanel>(ui, "Settings");
            // A bare GameObject with no panel component, so Program's panel report never names it.
            scene.uiManager.rateUsPanel = Child(ui, "Rate Us");

            scene.root.SetActive(true);
            // The level data asset, made as the editor would make it, once the stages are known.
            scene.gameManager.levelData.GenerateLevelData();
            return scene;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps its zero local position and starts at
            // the parent's origin.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// A 1×1 texture; only its name tells the textures apart in logs.
        /// </summary>
        static Texture Texture(string name) => new Texture2D(1, 1) { name = name };

        static TextMeshProUGUI Text(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

        static T Panel<T>(GameObject ui, string name) where T : UiPanelBase => Child(ui, name).AddComponent<T>();

        static StoreItemScript StoreItem(GameObject ui, StoreItemType type, int id, int price, bool isDefault, Texture shirt)
        {
            // Named from type and id, e.g. "Shirt 1" or "Character 0". Every reference the item
            // holds is filled, so none is left null.
            var item = Child(ui, $"{type} {id}").AddComponent<StoreItemScript>();
            item.itemType = type;
            item.itemId = id;
            item.price = price;
            item.defaultItem = isDefault;
            item.shirtTexture = shirt;
            item.background = item.gameObject.AddComponent<Image>();
            item.itemTexture = Child(item.gameObject, "Texture").AddComponent<Image>();
            item.useText = Text(item.gameObject, "Use");
            item.pricePanel = Child(item.gameObject, "Price Panel");
            item.priceText = Text(item.pricePanel, "Price");
            item.lockedPanel = Child(item.gameObject, "Locked");
            item.lockIcon = Child(item.gameObject, "Lock");
            item.selectedItemSprite = new Sprite { name = "selected" };
            item.unselectedItemSprite = new Sprite { name = "unselected" };
            return item;
        }

        /// <summary>
        /// An actor: root with the controller, its characters with body, pelvis and hands, each
        /// character with every move animation and the AnimController added last.
        /// </summary>
        public static T Actor<T>(GameObject parent, string name, float laneOffset, int characterCount, float runSpeed = 4f) where T : ActorControllerBase
        {
            var root = Child(parent, name);
            // The root carries the controller, the collision component and a kinematic rigidbody;
            // the lane offset goes only on each character's body.
            var actor = root.AddComponent<T>();
            root.AddComponent<ActorCollision>();
            var rigid = root.AddComponent<Rigidbody>();
            // Kinematic, so physics never moves the root and only code places it.
            rigid.isKinematic = true;
            rigid.mass = 0.1f;
            actor.characters = new List<CharacterBase>();
            for (int id = 0; id < characterCount; id++)
            {
                var go = Child(root, "Character " + id);
                var body = Child(go, "Body");
                // The offset is applied along the right axis: -1 puts the body one unit left of
                // the actor root, 0.5 half a unit right.
                body.transform.localPosition = Vector3.right * laneOffset;
                var bodyRigid = body.AddComponent<Rigidbody>();
                bodyRigid.isKinematic = true;
                bodyRigid.useGravity = false;
                var capsule = body.AddComponent<CapsuleCollider>();
                // Centred one unit up, so the capsule stands on the ground instead of sitting
                // halfway into it.
                capsule.center = Vector3.up;
                var pelvis = Child(go, "Pelvis").AddComponent<Rigidbody>();
                pelvis.isKinematic = true;
                pelvis.transform.localPosition = Vector3.up;
                var hands = new List<Rigidbody>();
                foreach (float side in new[] { -0.3f, 0.3f })
                {
                    var hand = Child(body, "Hand");
                    // Two hands at x of -0.3 and 0.3, one unit up and 0.3 forward of the body;
                    // SwingAnim receives both as its hand colliders.
                    hand.transform.localPosition = new Vector3(side, 1f, 0.3f);
                    var handRigid = hand.AddComponent<Rigidbody>();
                    handRigid.isKinematic = true;
                    handRigid.useGravity = false;
                    hand.AddComponent<SphereCollider>();
                    hands.Add(handRigid);
                }

                var character = go.AddComponent<CharacterBase>();
                character.characterId = id;
                character.meshRenderer = go.AddComponent<SkinnedMeshRenderer>();
                character.meshRenderer.sharedMaterial = new Material { name = name + " material" };
                go.AddComponent<Animator>();
                go.AddComponent<RagdollUtility>();
                // Each animation gets its own layer, 0 to 4, in list order. Only run uses the
                // actor's run speed; dance has speed 0, and swing and both climbs use 2.
                var anims = new List<AnimationBase>
                {
                    Anim<RunAnim>(go, MoveType.run, 0, runSpeed, 0.1f, 0.1f),
                    Anim<DanceAnim>(go, MoveType.dance, 1, 0f, 0.1f, 0.1f),
                    Anim<SwingAnim>(go, MoveType.swing, 2, 2f, 0.3f, 0.1f),
                    Anim<ClimbForwardAnim>(go, MoveType.climbForward, 3, 2f, 0.3f, 0.3f),
                    Anim<ClimbUpAnim>(go, MoveType.climbUp, 4, 2f, 0.3f, 0.3f),
                };
                // The cast relies on SwingAnim being third in the list above; reordering it breaks
                // this line.
                var swing = (SwingAnim)anims[2];
                // These private fields are named by string, so renaming them in SwingAnim or
                // AnimController is not caught by the compiler.
                Engine.SetField(swing, "handColliders", hands);
                Engine.SetField(swing, "actorPositionOffset", new Vector3(0, 2f, 0));
                var animController = go.AddComponent<AnimController>();
                Engine.SetField(animController, "anims", anims);
                animController.pelvis = pelvis;
                Engine.SetField(animController, "innerRigid", bodyRigid);
                Engine.SetField(animController, "innerCapsule", capsule);
                character.animController = animController;
                actor.characters.Add(character);
            }

            return actor;
        }

        static AnimationBase Anim<T>(GameObject go, MoveType type, int layer, float speed, float start, float end) where T : AnimationBase
        {
            var anim = go.AddComponent<T>();
            anim.moveType = type;
            anim.layerIndex = layer;
            anim.moveSpeed = speed;
            anim.startDuration = start;
            anim.endDuration = end;
            return anim;
        }

        /// <summary>
        /// Segments are (start distance, move type) pairs. Example: (0 run), (3 swing), (10 run) on
        /// a 14-long stage means run until 3, swing from 3 to 10, then run to 14.
        /// </summary>
        static StageScript Stage(GameObject prefabs, string name, int id, float length, params (float, MoveType)[] segments)
        {
            var stage = Child(prefabs, name).AddComponent<StageScript>();
            stage.stageId = id;
            stage.length = length;
            foreach (var (start, type) in segments)
                stage.segments.Add(new StageScript.StageSegment { startDistance = start, moveType = type });
            return stage;
        }

        static AnimationScript Tween(GameObject go, LoopType loop, AnimationType type, Vector3 from, Vector3 to, float delay)
        {
            // A single linear animation on go's own transform from one value to the other, pausing
            // for delay at both ends.
            var tween = go.AddComponent<AnimationScript>();
            tween.loopType = loop;
            tween.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            tween.animations = new List<AnimationData>
            {
                new AnimationData
                {
                    transform = go.transform, animationType = type, startValue = from, destValue = to,
                    constraints = new AnimationConstraints(), delayOnStart = delay, delayOnFinish = delay
                }
            };
            return tween;
        }

        static GameObject Box(GameObject parent, string name, string tag, Vector3 position, Vector3 size, bool trigger = false)
        {
            var go = Child(parent, name);
            go.tag = tag;
            // The position is local to the parent, so boxes move with their stage when
            // LevelManager places and turns it.
            go.transform.localPosition = position;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }

        /// <summary>
        /// A hammer sweeping across the path, with a decision point before it.
        /// </summary>
        public static StageScript HammerStage(GameObject prefabs, int id)
        {
            // A 12-long run stage with the hammer 7 ahead, moving back and forth between x -4 and
            // x 4 with a one-second pause at each end.
            var stage = Stage(prefabs, "Hammer Stage", id, 12f, (0f, MoveType.run));
            var hammer = Box(stage.gameObject, "Hammer", "Obstacle", new Vector3(-4, 1, 7), new Vector3(1, 2, 1));
            stage.obstacleAnimation = Tween(hammer, LoopType.PingPong, AnimationType.Move, new Vector3(-4, 1, 7), new Vector3(4, 1, 7), 1f);
            // A 6-wide trigger 3.5 ahead, halfway to the hammer at 7, tagged so that Program logs
            // AIs entering it.
            var point = Box(stage.gameObject, "Decision Point", "AiDecisionPoint", new Vector3(0, 1, 3.5f), new Vector3(6, 2, 1), true)
                .AddComponent<AiDecisionPoint>();
            point.properTimeIntervalToMove = new List<Vector2> { new Vector2(0.15f, 0.65f), new Vector2(-0.85f, -0.35f) };
            point.actorCanWaitHere = true;
            return stage;
        }

        /// <summary>
        /// A rope swinging over a gap: jump on, let go, land on the ground beyond.
        /// </summary>
        public static StageScript SwingStage(GameObject prefabs, int id)
        {
            var stage = Stage(prefabs, "Swing Stage", id, 14f, (0f, MoveType.run), (3f, MoveType.swing), (10f, MoveType.run));
            var pivot = Child(stage.gameObject, "Swing Pivot");
            // The pivot hangs 4.5 up at 7 ahead; the rope centre sits 2.5 below it, which is 2 up
            // when the rope hangs straight.
            pivot.transform.localPosition = new Vector3(0, 4.5f, 7);
            // The pivot rocks about x from 40 to -40 degrees with a 0.2 s pause at each end.
            stage.obstacleAnimation = Tween(pivot, LoopType.PingPong, AnimationType.Rotate, new Vector3(40, 0, 0), new Vector3(-40, 0, 0), 0.2f);
            var rope = Child(pivot, "Rope");
            rope.tag = "Swing";
            rope.transform.localPosition = new Vector3(0, -2.5f, 0);
            var capsule = rope.AddComponent<CapsuleCollider>();
            capsule.radius = 1.5f;
            capsule.height = 3f;
            // The landing spans 10 to 15 ahead, matching the run segment that starts at 10, and it
            // is tagged Ground.
            Box(stage.gameObject, "Landing", "Ground", new Vector3(0, 0.1f, 12.5f), new Vector3(6, 1, 5));
            // One point to jump on, one on the rope's forward swing to let go.
            foreach (var (z, window) in new[] { (4.5f, new Vector2(0.25f, 0.4f)), (8.5f, new Vector2(0.85f, 1f)) })
            {
                var point = Box(stage.gameObject, "Decision Point", "AiDecisionPoint", new Vector3(0, 1.5f, z), new Vector3(6, 3, 1), true)
                    .AddComponent<AiDecisionPoint>();
                point.properTimeIntervalToMove = new List<Vector2> { window };
                point.actorCanWaitHere = true;
            }
            return stage;
        }

        public static StageScript ClimbStage(GameObject prefabs, int id)
        {
            // Run to 3, climb up from 3 to 5, climb forward from 5 to 7, then run to the stage's
            // end at 10.
            var stage = Stage(prefabs, "Climb Stage", id, 10f, (0f, MoveType.run), (3f, MoveType.climbUp), (5f, MoveType.climbForward), (7f, MoveType.run));
            // Spans 3 to 7 ahead and stands 2 high; it is Untagged, so ClearAhead never stops for
            // it.
            Box(stage.gameObject, "Wall", "Untagged", new Vector3(0, 1, 5), new Vector3(6, 2, 4));
            return stage;
        }

        /// <summary>
        /// A cannon firing a ball across the path at 45% of each cycle; the ball cracks the floor.
        /// </summary>
        public static StageScript CannonStage(GameObject prefabs, int id)
        {
            var stage = Stage(prefabs, "Cannon Stage", id, 12f, (0f, MoveType.run));
            var cannon = Child(stage.gameObject, "Cannon");
            // Placed 1.5 to the left and 7 ahead, at the same distance along the path as the
            // crack.
            cannon.transform.localPosition = new Vector3(-1.5f, 0, 7);
            var cannonScript = cannon.AddComponent<CannonScript>();
            // Faces across the path; the ball flies along the cannon's forward and drops on it.
            var aim = new Vector3(0, 90, 0);
            // Loops from (0, 90, 0) to (-10, 90, 0), a 10-degree tilt about x, pausing 0.5 s at
            // each end.
            cannonScript.cannonAnimation = Tween(cannon, LoopType.Loop, AnimationType.Rotate, aim, aim + new Vector3(-10, 0, 0), 0.5f);
            var ball = Child(cannon, "Ball");
            // Tagged Obstacle, so ClearAhead holds the player back while the ball is just ahead.
            ball.tag = "Obstacle";
            ball.transform.localPosition = new Vector3(0, 1, 0);
            ball.AddComponent<SphereCollider>();
            var ballRigid = ball.AddComponent<Rigidbody>();
            ballRigid.mass = 1000f;
            ball.AddComponent<CannonReflect>();
            cannonScript.balls = new List<GameObject> { ball };
            var crack = Child(stage.gameObject, "Crack").AddComponent<SpriteRenderer>();
            // Raised 0.01 above the floor at the cannon's distance along the path, so it draws on
            // top of the ground.
            crack.transform.localPosition = new Vector3(0, 0.01f, 7);
            cannonScript.crackSprites = new List<SpriteRenderer> { crack };
            return stage;
        }
    }
}
