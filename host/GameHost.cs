using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace PC.Host
{
    /// <summary>
    /// Plays Unity's part: loads data/, builds the scene, runs the scene context, starts a new game
    /// and runs frames, driven by one command a line.
    /// </summary>
    public class GameHost
    {
        public const float FrameTime = 1f / 60f;

        private readonly TextWriter Output;

        public AssetLibrary Assets { get; private set; }
        public SceneContext Context { get; private set; }
        public PCGameManager GameManager { get; private set; }
        public PCTimeManager TimeManager { get; private set; }
        public EventSystem EventSystem { get; private set; }

        private string SceneFile;

        /// <summary>
        /// The root of the main menu's scene while it is open.
        /// </summary>
        private GameObject MainMenu;

        private GameHost(TextWriter output)
        {
            Output = output;
        }

        /// <summary>
        /// Starts the program: the scene built and injected, its scripts awake and started, a new game set up.
        /// </summary>
        public static GameHost Boot(TextWriter output)
        {
            var host = Build(output);
            host.GameManager.StartNewGame();
            return host;
        }

        /// <summary>
        /// The program up to the new game: the scene built and injected, its scripts awake and started.
        /// </summary>
        public static GameHost Build(TextWriter output)
        {
            EngineLoop.ResetScene();
            Input.mousePosition = Vector3.zero;
            var dataFolder = AssetLibrary.FindDataFolder();
            I2.Loc.LocalizationManager.LoadTerms(Path.Combine(dataFolder, "Localization"));
            var host = new GameHost(output) { Assets = AssetLibrary.Load(dataFolder), SceneFile = Path.Combine(dataFolder, "Scene.json") };
            UnityEngine.SceneManagement.SceneManager.Loader = host.LoadScene;
            host.BuildScene(host.SceneFile);
            host.RunFrames(1);
            return host;
        }

        /// <summary>
        /// The managers and controllers that the game's scene holds at its root, in the order
        /// they wake.
        /// </summary>
        private static readonly Type[] SceneRoots =
        {
            typeof(PC.PCInput.PCInputManager), typeof(PCGameController), typeof(PCTimeManager), typeof(EventSystem),
            typeof(PC.TerrainGrid.PCTerrainGridController), typeof(PC.TerrainGrid.PCTerrainGridSelectionController),
            typeof(PC.TerrainGrid.PCDepositGroupSelectionController), typeof(PC.TerrainGrid.PCClusterDivideSelectionController),
            typeof(PC.TerrainGrid.PCExplorationPointsSelectionController), typeof(Assets.Scripts.UI.PCTerrainGridVisualisation), typeof(PC.TerrainGrid.PCTerrainGridFogOfWarController),
            typeof(PCWorldObjectController), typeof(PCStructureInstanceLazyInitializationController), typeof(PC.WorldView.PCWorldViewController),
            typeof(PCWorldViewConstructor), typeof(PCClusterController), typeof(PCCitizensViewController), typeof(PC.WorldView.PCPathLinesController),
            typeof(PC.WorldView.PCHeatmapController), typeof(PC.WorldView.PCResourceDepositsSpawnersController), typeof(PC.WorldView.PCSunLight), typeof(PC.UI.CapsuleSpawner), typeof(PCCoroutineManager), typeof(PC.SaveLoad.PCSaveSlotsManager),
            typeof(PC.Audio.PCAudioManager), typeof(PC.Mods.PCModsManager), typeof(PCRenderingVolumeHandler), typeof(VM.VMFixedTooltipController),
            typeof(PC.UI.PCUITextStylesController), typeof(PC.UI.PCUIBlockingOverlay), typeof(PC.UI.PCUICursorSimulator), typeof(PC.UI.PCUIGamepadCursor),
            typeof(PC.UI.PCUIRegionNavigationController), typeof(PC.UI.PCUIBackgroundBlurController), typeof(PCVideoSettingsExecutor),
            typeof(PC.WorldView.PCRainController), typeof(UnityEngine.Rendering.HighDefinition.PlanarReflectionProbe)
        };

        private void BuildScene(string sceneFile)
        {
            var scene = new SceneBuilder(Assets, sceneFile);
            var installers = GameTypes.All.Where(t => typeof(MonoInstaller).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
            var contextObject = scene.AddRoot("SceneContext", new[] { typeof(SceneContext) }.Concat(installers).ToArray());
            var mainCamera = scene.AddRoot("Main Camera", typeof(Camera), typeof(PC.WorldView.RTS_Camera));
            mainCamera.tag = "MainCamera";
            foreach (var type in SceneRoots)
            {
                scene.AddRoot(type.Name, type);
            }
            foreach (PC.UI.EViewType viewType in Enum.GetValues(typeof(PC.UI.EViewType)))
            {
                var viewMode = scene.AddRoot($"View {viewType}", typeof(PC.UI.PCUIViewMode));
                SceneBuilder.SetField(viewMode.GetComponent<PC.UI.PCUIViewMode>(), "ViewType", viewType);
            }
            var uiRoot = scene.AddRoot("UIRoot", typeof(RectTransform), typeof(Canvas), typeof(PC.UI.PCUIController));
            scene.AddWindows(uiRoot);
            scene.FillPrefabs();
            scene.FillFields();
            foreach (var billboardsView in UnityEngine.Object.FindObjectsOfType<PC.UI.PCUIBillboardsView>(true))
            {
                billboardsView.BillboardHandlerPrefab.gameObject.SetActive(true);
            }
            Context = contextObject.GetComponent<SceneContext>();
            Context.Installers.AddRange(contextObject.GetComponents<MonoInstaller>());
            contextObject.GetComponent<PCGameInstaller>().Assets.AddRange(Assets.All);
            Context.Run();
            scene.Activate();
            GameManager = Context.Container.Resolve<PCGameManager>();
            TimeManager = Context.Container.Resolve<PCTimeManager>();
            EventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();
        }

        /// <summary>
        /// Plays a scene load. The main menu's scene is built as the game's is, a root holding its
        /// view with the windows that data/Scene.json lists, injected from the game's container;
        /// the game's UI is hidden meanwhile. The game's scene stays built, so loading it takes
        /// the menu down and shows the game's UI again, its windows hidden.
        /// </summary>
        private void LoadScene(string sceneName)
        {
            if (MainMenu)
            {
                UnityEngine.Object.Destroy(MainMenu);
            }
            bool mainMenu = sceneName == PCGameManager.MainMenuScene;
            Find("UIRoot").SetActive(!mainMenu);
            if (!mainMenu)
            {
                // The game's scene loads with its windows hidden, the pause menu that left it too.
                foreach (var window in Find("UIRoot").GetComponentsInChildren<PC.UI.PCUIViewExpanded>().Where(window => window.IsShown))
                {
                    window.Hide();
                }
                return;
            }
            var scene = new SceneBuilder(Assets, SceneFile);
            MainMenu = scene.AddRoot(sceneName, typeof(RectTransform), typeof(Canvas), typeof(PCUIMainMenuView));
            scene.AddWindows(MainMenu);
            scene.FillFields();
            foreach (var behaviour in MainMenu.GetComponentsInChildren<MonoBehaviour>(true).Reverse())
            {
                Context.Container.Inject(behaviour);
            }
            scene.Activate();
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame(FrameTime);
                Input.ReleaseAll();
            }
        }

        /// <summary>
        /// The object at a path from a root; a name ending in [N] is the Nth child of that name
        /// (from 0), for rows of copies that share one.
        /// </summary>
        public static GameObject Find(string path) => path.Contains('[') ? FindNumbered(path) : GameObject.Find(path.StartsWith("/") ? path : "/" + path) ?? FindInactive(path);

        private static GameObject FindNumbered(string path)
        {
            var parts = path.Trim('/').Split('/');
            Transform current = FindInactive(parts[0])?.transform;
            foreach (var part in parts.Skip(1))
            {
                var open = part.LastIndexOf('[');
                int index = 0;
                bool numbered = part.EndsWith("]") && open > 0 && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index);
                var name = numbered ? part.Substring(0, open) : part;
                current = current?.Cast<Transform>().Where(child => child.name == name).ElementAtOrDefault(index);
            }
            return current?.gameObject;
        }

        private static GameObject FindInactive(string path)
        {
            var parts = path.Trim('/').Split('/', 2);
            var root = UnityEngine.Object.FindObjectsOfType<Transform>(true).FirstOrDefault(t => t.parent == null && t.name == parts[0]);
            return parts.Length == 1 ? root?.gameObject : root?.Find(parts[1])?.gameObject;
        }

        /// <summary>
        /// Runs one command; false once the program should end.
        /// </summary>
        public bool Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            switch (words[0])
            {
                case "frames":
                    RunFrames(int.Parse(words[1]));
                    break;
                case "click":
                    Click(Require(string.Join(' ', words.Skip(1))));
                    break;
                case "hover":
                    EventSystem.Hover(Require(string.Join(' ', words.Skip(1))));
                    RunFrames(1);
                    break;
                case "key":
                    foreach (var name in line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1))
                    {
                        if (Enum.TryParse<KeyCode>(name, true, out var key))
                        {
                            Input.Press(key);
                            Rewired.ReInput.SetJoystickActive(key.ToString().StartsWith("Joystick"));
                        }
                        else
                        {
                            Rewired.ReInput.PressAction(name);
                        }
                    }
                    RunFrames(1);
                    break;
                case "mouse":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f);
                    RunFrames(1);
                    break;
                case "world":
                    var camera = Camera.main;
                    Input.mousePosition = camera.WorldToScreenPoint(new Vector3(Number(words[1]), 0f, Number(words[2])));
                    RunFrames(1);
                    break;
                case "scroll":
                    Input.mouseScrollDelta = new Vector2(0f, Number(words[1]));
                    RunFrames(1);
                    Input.mouseScrollDelta = Vector2.zero;
                    break;
                case "drag":
                    var to = words[2].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                    Drag(Require(words[1]), new Vector3(to[0], 0f, to[1]));
                    break;
                case "type":
                    var dropdown = Require(words[1]).GetComponent<TMPro.TMP_Dropdown>();
                    var slider = Require(words[1]).GetComponent<UnityEngine.UI.Slider>();
                    if (dropdown != null || slider != null)
                    {
                        if (dropdown != null)
                        {
                            dropdown.value = int.Parse(words[2]);
                        }
                        else
                        {
                            slider.value = Number(words[2]);
                        }
                        RunFrames(1);
                        break;
                    }
                    var input = Require(words[1]).GetComponent<TMPro.TMP_InputField>();
                    input.text = words.Length > 2 ? words[2] : string.Empty;
                    input.onEndEdit.Invoke(input.text);
                    RunFrames(1);
                    break;
                case "dump":
                    Output.Write(Dump(words.Length > 1 ? words[1] : null));
                    break;
                case "set":
                    SetAssetValue(words[1], words[2]);
                    break;
                case "quit":
                    return false;
                default:
                    Output.WriteLine($"unknown command: {words[0]}");
                    break;
            }
            return !Application.IsQuitting;
        }

        /// <summary>
        /// A UI object is clicked through the event system, then a frame runs; a world object gets
        /// the mouse over its collider, the left button pressed for a frame and let go the next.
        /// </summary>
        private void Click(GameObject target)
        {
            if (target.transform is RectTransform)
            {
                EventSystem.Click(target);
                RunFrames(1);
                return;
            }
            var collider = target.GetComponent<Collider>();
            Input.mousePosition = Camera.main.WorldToScreenPoint(collider ? collider.bounds.center : target.transform.position);
            Input.Press(KeyCode.Mouse0);
            RunFrames(2);
        }

        /// <summary>
        /// The mouse over the world object's collider (a UI object: on it, dragged through the event
        /// system), the left button pressed, then held while the cursor moves over ten frames to
        /// the world point, let go the next frame.
        /// </summary>
        private void Drag(GameObject target, Vector3 to)
        {
            bool ui = target.transform is RectTransform;
            var collider = target.GetComponent<Collider>();
            if (ui)
            {
                EventSystem.BeginDrag(target);
            }
            var from = Input.mousePosition = ui ? Input.mousePosition : Camera.main.WorldToScreenPoint(collider ? collider.bounds.center : target.transform.position);
            Input.Press(KeyCode.Mouse0);
            EngineLoop.RunFrame(FrameTime);
            for (int step = 1; step <= 10; step++)
            {
                Input.Hold();
                Input.mousePosition = Vector3.Lerp(from, Camera.main.WorldToScreenPoint(to), step / 10f);
                EngineLoop.RunFrame(FrameTime);
                if (ui)
                {
                    EventSystem.DragTo(Input.mousePosition);
                }
            }
            Input.ReleaseAll();
            if (ui)
            {
                EventSystem.EndDrag();
            }
            RunFrames(1);
        }

        /// <summary>
        /// Sets a field of a data asset, as an edited file in data/ would (PATH is ASSET.FIELD; a
        /// string where an asset is expected names it), or the player's preference that
        /// PCUserPrefsKeys.KEY names; VALUE is JSON.
        /// </summary>
        private void SetAssetValue(string path, string value)
        {
            var parts = path.Split('.', 2);
            var token = Newtonsoft.Json.Linq.JToken.Parse(value);
            if (parts[0] == nameof(PCUserPrefsKeys))
            {
                var key = typeof(PCUserPrefsKeys).GetField(parts[1]).GetValue(null);
                var valueType = key.GetType().GetGenericArguments()[0];
                typeof(VM.VMUserPrefsManager).GetMethod(nameof(VM.VMUserPrefsManager.SetValue)).MakeGenericMethod(valueType).Invoke(null, new[] { key, token.ToObject(valueType) });
                return;
            }
            object target = Assets.Find(parts[0]) ?? throw new ArgumentException($"no asset {parts[0]}");
            var names = parts[1].Split('.');
            for (int i = 0; ; i++)
            {
                var field = target.GetType().GetField(names[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                            ?? throw new ArgumentException($"{path} has no field {names[i]}");
                if (i == names.Length - 1)
                {
                    field.SetValue(target, Assets.ToValue(token, field.FieldType));
                    return;
                }
                target = field.GetValue(target);
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static GameObject Require(string path) => Find(path) ?? throw new ArgumentException($"no object at {path}");

        public string Dump(string path = null)
        {
            var header = $"frame {Time.frameCount} | time {Time.time:F2}s | game tick {TimeManager.GameCurrentTick} | game time {TimeManager.GetCurrentTime():F2}s | speed {TimeManager.GetState().TimeScaleIndex} (x{TimeManager.TickDeltaTime / Mathf.Max(Time.deltaTime, 1e-6f):0.#})"
                         + $" | ready {GameManager.IsGameReadyToPlay()}{Environment.NewLine}";
            return header + SceneDump.Write(path == null ? null : Require(path));
        }
    }
}
