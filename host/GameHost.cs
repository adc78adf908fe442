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
            var dataFolder = AssetLibrary.FindDataFolder();
            I2.Loc.LocalizationManager.LoadTerms(Path.Combine(dataFolder, "Localization"));
            var host = new GameHost(output) { Assets = AssetLibrary.Load(dataFolder) };
            host.BuildScene(Path.Combine(dataFolder, "Scene.json"));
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
            typeof(PC.WorldView.PCHeatmapController), typeof(PC.UI.CapsuleSpawner), typeof(PCCoroutineManager), typeof(PC.SaveLoad.PCSaveSlotsManager),
            typeof(PC.Audio.PCAudioManager), typeof(PC.Mods.PCModsManager), typeof(PCRenderingVolumeHandler), typeof(VM.VMFixedTooltipController),
            typeof(PC.UI.PCUITextStylesController), typeof(PC.UI.PCUIBlockingOverlay), typeof(PC.UI.PCUICursorSimulator), typeof(PC.UI.PCUIGamepadCursor),
            typeof(PC.UI.PCUIRegionNavigationController), typeof(PC.UI.PCUIBackgroundBlurController)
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

        public void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame(FrameTime);
                Input.ReleaseAll();
            }
        }

        public static GameObject Find(string path) => path.Contains('[') ? FindIndexed(path) : GameObject.Find(path.StartsWith("/") ? path : "/" + path) ?? FindInactive(path);

        private static GameObject FindInactive(string path)
        {
            var parts = path.Trim('/').Split('/', 2);
            var root = UnityEngine.Object.FindObjectsOfType<Transform>(true).FirstOrDefault(t => t.parent == null && t.name == parts[0]);
            return parts.Length == 1 ? root?.gameObject : root?.Find(parts[1])?.gameObject;
        }

        /// <summary>
        /// A path whose part "NAME[i]" stands for the i-th (from 0) of the children so named.
        /// </summary>
        private static GameObject FindIndexed(string path)
        {
            var parts = path.Trim('/').Split('/');
            var current = FindInactive(parts[0])?.transform;
            foreach (var part in parts.Skip(1))
            {
                var open = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
                var name = open < 0 ? part : part.Substring(0, open);
                var index = open < 0 ? 0 : int.Parse(part.Substring(open + 1, part.Length - open - 2));
                current = current?.Cast<Transform>().Where(child => child.name == name).ElementAtOrDefault(index);
            }
            return current?.gameObject;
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
                    Click(Require(words[1]));
                    break;
                case "hover":
                    EventSystem.Hover(Require(words[1]));
                    RunFrames(1);
                    break;
                case "key":
                    foreach (var name in line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1))
                    {
                        if (Enum.TryParse<KeyCode>(name, true, out var key))
                        {
                            Input.Press(key);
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
                case "type":
                    var input = Require(words[1]).GetComponent<TMPro.TMP_InputField>();
                    input.text = words.Length > 2 ? words[2] : string.Empty;
                    input.onEndEdit.Invoke(input.text);
                    RunFrames(1);
                    break;
                case "dump":
                    Output.Write(Dump(words.Length > 1 ? words[1] : null));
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

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static GameObject Require(string path) => Find(path) ?? throw new ArgumentException($"no object at {path}");

        public string Dump(string path = null)
        {
            var header = $"frame {Time.frameCount} | time {Time.time:F2}s | game tick {TimeManager.GameCurrentTick} | game time {TimeManager.GetCurrentTime():F2}s"
                         + $" | ready {GameManager.IsGameReadyToPlay()}{Environment.NewLine}";
            return header + SceneDump.Write(path == null ? null : Require(path));
        }
    }
}
