/*
 * Drives a book's whole lifetime from one Player component. Load reads the project data through
 * the assets manager and checks its converter version and pages. It then restores or creates the
 * saved state hashtable, builds the project, loads the HUD scene and switches to the saved page,
 * the main menu or the first page. Page and popup navigation all run through SceneSwitch, where
 * the loading flag blocks overlapping switches and busy guards Load and Unload. SetCurrentScene
 * records progress into state each time a page opens, Unload waits for both flags to clear before
 * tearing everything down, and a pending locale change is applied by a full unload and reload that
 * keeps the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Lzf;

namespace BookPlayer
{
    public class Player : SettingsBehaviour
    {
        /// <summary>
        /// Load accepts a project only if its "converter_version" entry appears in this array; any
        /// other value ends with Error.UnsupportedVersion.
        /// </summary>
        public static readonly int[] SUPPORTED_CONVERTER_VERSIONS = { 0, 1, 2 };
        public static readonly int REVISION = 150;

        /// <summary>
        /// Reasons passed to Load's onFail: FailedToLoad when a project is already loaded, busy is
        /// set or asset initialization fails; InvalidProject when the project has no pages;
        /// UnsupportedVersion for a converter version not listed above.
        /// </summary>
        public enum Error
        {
            FailedToLoad,
            InvalidProject,
            UnsupportedVersion
        }

        /// <summary>
        /// Assigned in Awake and again in Initialize, so it refers to the Player that most recently
        /// ran either.
        /// </summary>
        public static Player instance;

        public GameObject HUDCamera;
        public MaterialPool materialPool;
        public FlipBook.Book flipBookPrefab;
        public GameObject arFloorPrefab;
        public HUD hud;
        public HUD popupHud;
        public PopupCanvas popupCanvas;
        public SceneSwitch.Effect defaultSceneSwitchEffect;
        public PlayerStoreBinding playerStoreBinding;
        public AudioClip clickSound;

        public AudioMixer audioMixer;
        public AudioMixerGroup sceneAudioGroup;
        public AudioMixerGroup popupAudioGroup;

        public Font[] fonts;

        [NonSerialized]
        public string projectId; // e.g. team/announcements
        [NonSerialized]
        public string path;
        [NonSerialized]
        public string locale = "default";

        [NonSerialized]
        public HashSet<BaseAddon> addons;

        [NonSerialized]
        public FlipBook.Book flipBook;
        [NonSerialized]
        public SceneSwitch sceneSwitch;
        [NonSerialized]
        public AssetsManager assetsManager;
        [NonSerialized]
        public AudioManager audioManager;
        [NonSerialized]
        public RenderOrderManager renderOrderManager;
        [NonSerialized]
        public QualityManager qualityManager;
        [NonSerialized]
        public ScreenOrientationManager screenOrientationManager;
        [NonSerialized]
        public DateTime builtTime;

        /// <summary>
        /// Reading progress keyed by strings: "uuid", "read-myself", "pages", "current-page-index",
        /// "current-page-name" and "read-pages". Load reuses a passed hashtable only when its uuid
        /// matches the project's.
        /// </summary>
        [NonSerialized]
        public Hashtable state = null;

        [NonSerialized]
        public bool readMyself = false;
        /// <summary>
        /// True while a scene or popup switch runs; navigation methods return early while it is
        /// set, and Unload waits for it to clear.
        /// </summary>
        [NonSerialized]
        public bool loading = false;
        /// <summary>
        /// True while Load or Unload is in progress and during a locale reload; Load refuses to
        /// start and Unload defers itself while it is set.
        /// </summary>
        [NonSerialized]
        public bool busy = false;
        [NonSerialized]
        public bool disableAugmentedReality = false;
        [NonSerialized]
        public bool developerMode = false;
        [NonSerialized]
        public bool arDefaultPainting = false;

        /// <summary>
        /// Kept apart from currentScene so hiding the popup returns to the scene underneath.
        /// </summary>
        Scene currentPopup = null;
        Scene currentScene = null;
        
        ScreenOrientationManager.ScreenOrientation initialScreenOrientation;

        bool loaded = false;

        public Player()
        {
        }
        
        public event Action onStartSceneChange;
        public event Action onDoneSceneChange;

        /// <summary>
        /// Helper components are created only when none were assigned, so ones set up ahead of time
        /// are kept.
        /// </summary>
        void Awake()
        {
           addons = new HashSet<BaseAddon>();
           instance = this;

           if (sceneSwitch == null)
           {
              sceneSwitch = gameObject.AddComponent<SceneSwitch>();
              sceneSwitch.player = this;
           }
           if (renderOrderManager == null)
              renderOrderManager = gameObject.AddComponent<RenderOrderManager>();
           if (qualityManager == null)
              qualityManager = new QualityManager();
           if (screenOrientationManager == null)
              screenOrientationManager = gameObject.AddComponent<ScreenOrientationManager>();
        }

        /// <summary>
        /// Reads true only when a project exists and the loaded flag is set, so it is false
        /// throughout Load and after Unload.
        /// </summary>
        public bool Loaded
        {
            get { return project != null && loaded; }

            set
            {
                loaded = value;
            }
        }

        /// <summary>
        /// Loads the project at path and reports through onComplete or onFail; state, when given,
        /// is a hashtable from an earlier session to resume from.
        /// </summary>
        public void Load(string id, string path, Action onComplete = null, Action<Error> onFail = null, Hashtable state = null)
        {
            // Only one project at a time: a Load while one is loaded or in progress fails at once
            // instead of replacing it.
            if (project != null || busy)
            {
                if (onFail != null)
                    onFail(Error.FailedToLoad);
                return;
            }

            this.projectId = id;
            this.path = path;
            busy = true;

            Initialize();

            // Remembered so Unload can restore the orientation the project may change.
            initialScreenOrientation = screenOrientationManager.Orientation;

            assetsManager.Initialize(path, delegate(Hashtable data)
            {
                if (Array.IndexOf(SUPPORTED_CONVERTER_VERSIONS, HashtableExtensions.Get<int>(data, "converter_version")) < 0)
                {
                    // busy is cleared before calling Unload because Unload keeps re-scheduling
                    // itself while busy is set.
                    busy = false;
                    Unload(delegate()
                    {
                        NDebug.LogError("Unsupported converter version");
                        if (onFail != null)
                            onFail(Error.UnsupportedVersion);
                    });
                    return;
                }

                // Example: with locales ["default","fr"] and locale "de", no match is found and
                // the book falls back to "default"; a missing list also falls back.
                var locales = HashtableExtensions.Get<ArrayList>(data, "locales");
                var doesLocaleExist = false;
                if (locales != null)
                {
                    foreach (string l in locales)
                    {
                        if (l == this.locale)
                        {
                            doesLocaleExist = true;
                            break;
                        }
                    }
                }

                if (!doesLocaleExist)
                    this.locale = "default";

                builtTime = HashtableExtensions.Get<DateTime>(data, "built_at", new DateTime(0));

                audioManager.Set("tips", false);
                
                // A saved state whose "uuid" differs from the project's, or no state at all, is
                // replaced by a fresh one holding only the new uuid, so progress from a different
                // project build is not applied.
                if (state == null || HashtableExtensions.Get<string>(state, "uuid") != HashtableExtensions.Get<string>(data, "uuid"))
                {
                    this.state = new Hashtable();
                    this.state["uuid"] = HashtableExtensions.Get<string>(data, "uuid");
                }
                else
                {
                    this.state = state;
                }

                // The read mode is the saved one: its pages, and its narration or tips.
                readMyself = HashtableExtensions.Get<bool>(this.state, "read-myself", false);
                audioManager.Set("tips", readMyself);

                // Ids of the scenes that were enabled when the state was saved; null when none
                // were saved, which leaves every scene's isEnabled as built.
                int[] activeScenes = HashtableExtensions.Get<int[]>(this.state, "pages", null);
                
                transform = gameObject.transform;

                this.project = CreateChild<Project>(data);

                if (project.pages != null && project.pages.Length > 0)
                {
                    // The flip book is created only for 3D projects that are not augmented
                    // reality.
                    if (project.Is3D && !project.IsAugmentedReality)
                    {
                        flipBook = this.CreateInstance<FlipBook.Book>(this.flipBookPrefab);
                        flipBook.player = this;
                    }

                    sceneSwitch.Initialize();

                    hud.Initialize();

                    // Project assets load first and the HUD scene second, nested so the HUD starts
                    // only after the project is ready.
                    assetsManager.Load(project, () =>
                    {
                        // load HUD scene
                        assetsManager.Load(project.hudScene, () =>
                        {
                            if (project.hudScene != null)
                            {
                                project.hudScene.PreparePlaying();
                                project.hudScene.gameObject.SetActive(true);
                                // The HUD starts with its camera off; UpdateHudState turns it on
                                // once a regular page is current.
                                project.hudScene.sceneCamera.renderCamera.enabled = false;
                                project.hudScene.StartPlaying();
                            }

                            // Start page: the saved index, overridden by the saved page name when
                            // a state was passed in. Example: index 2 saved but page "intro" now
                            // sits at index 0 gives 0; a name no page has gives -1.
                            var pageIndex = this.state.GetInt("current-page-index", -1);

                            if (state != null)
                            {
                                var pageName = HashtableExtensions.Get<string>(this.state, "current-page-name", null);
                                if (!string.IsNullOrEmpty(pageName))
                                {
                                    pageIndex = Array.FindIndex(project.pages, p =>
                                    {
                                        return HashtableExtensions.Get<string>(p.data, "name", null) == pageName;
                                    });
                                }
                            }

                            // AR projects without default painting open no page here; only
                            // onComplete is called.
                            if (project.IsAugmentedReality && !arDefaultPainting)
                            {
                                if (onComplete != null)
                                    onComplete();
                            }
                            else if (pageIndex < 0)
                            {
                                // With no saved page, the main menu opens if the project has one,
                                // else page 0.
                                if (project.mainMenuScene != null)
                                {
                                    SwitchToMainMenu(onComplete);
                                }
                                else
                                {
                                    SwitchToPage(0, onComplete);
                                }
                            }
                            else
                            {
                                if (activeScenes != null)
                                {
                                    // Each scene is enabled exactly when its id is in the saved
                                    // list, and UpdatePages runs before the saved page index is
                                    // applied.
                                    for (int i = project.scenes.Length; i-- > 0;)
                                    {
                                        var scene = project.scenes[i];
                                        scene.isEnabled = Array.IndexOf(activeScenes, scene.id) >= 0;
                                    }

                                    project.UpdatePages();
                                }

                                SwitchToPage(pageIndex, onComplete);
                            }

                            // Set only after the start page switch is requested, so Loaded stays
                            // false and busy stays true until this HUD callback runs.
                            this.data = data;
                            this.Loaded = true;
                            this.busy = false;

                            // Frees assets and memory left unreferenced by the loading steps.
                            Resources.UnloadUnusedAssets();
                            System.GC.Collect();
                        });
                    });
                }
                else
                {
                    // A project with no pages is unloaded again and reported as InvalidProject.
                    hud.Loading = false;
                    busy = false;

                    Unload(delegate()
                    {
                        if (onFail != null)
                            onFail(Error.InvalidProject);
                    });
                }
            },
            delegate()
            {
                // Asset initialization failed, so nothing was built: the flags are reset without
                // calling Unload.
                hud.Loading = false;
                busy = false;

                if (onFail != null)
                    onFail(Error.FailedToLoad);
            }, false);
        }

        /// <summary>
        /// Resets per-project fields and makes sure an AudioManager and AssetsManager exist, each
        /// wired back to this player, before base initialization; Load calls this before any asset
        /// work.
        /// </summary>
        protected override void Initialize()
        {
            instance = this;
            player = this;
            currentScene = null;
            currentPopup = null;
            loaded = false;

            if (audioManager == null)
            {
                audioManager = gameObject.AddComponent<AudioManager>();
                audioManager.player = this;
            }

            audioManager.Initialize();

            if (assetsManager == null)
            {
                assetsManager = gameObject.AddComponent<AssetsManager>();
                assetsManager.player = this;
            }

            base.Initialize();
        }

        /// <summary>
        /// Tears down the loaded project and calls onComplete at the end; with no project loaded it
        /// only calls onComplete.
        /// </summary>
        public void Unload(Action onComplete = null)
        {
            // While Load or another Unload runs, the call is retried after a delay rather than
            // failing, so the request is kept until busy clears.
            if (busy)
            {
                Tween.Delay(1, delegate() { Unload(onComplete); }).Start();
                return;
            }

            if (project == null)
            {
                if (onComplete != null)
                    onComplete();
                return;
            }

            busy = true;

            DisableAugmentedReality(delegate()
            {    
                // Waits for any running scene switch before stopping the popup and scene, then
                // waits again before teardown in case loading was set meanwhile.
                StartCoroutine(WaitLoadingToFinish(delegate()
                {
                    if (currentPopup != null)
                    {
                        currentPopup.StopPlaying();
                    }

                    if (currentScene != null)
                    {
                        currentScene.StopPlaying();
                    }

                    StartCoroutine(WaitLoadingToFinish(delegate()
                    {
                        // The project is deactivated first, then its render order, material, audio
                        // and asset data are released, and only then is its object destroyed.
                        project.gameObject.SetActive(false);

                        screenOrientationManager.Orientation = initialScreenOrientation;

                        Tween.Stop("hud-panel");

                        renderOrderManager.RemoveAll();

                        materialPool.RemoveAll();

                        audioManager.RemoveAll();
                        audioManager.RemoveEvents();

                        assetsManager.UnloadAll();

                        Destroy(project.gameObject);

                        if (flipBook != null)
                        {
                            Destroy(flipBook.gameObject);
                            flipBook = null;
                        }

                        project = null;
                        currentPopup = null;
                        currentScene = null;

                        hud.Unload();

                        UnloadSettings();

                        popupCanvas.canvas.worldCamera = null;
                        popupCanvas.gameObject.SetActive(false);
                        popupCanvas.fadeCanvas.gameObject.SetActive(false);

                        Loaded = false;

                        projectId = null;
                        addons.Clear();
                        
                        // With state cleared, a later Load without a state argument starts fresh
                        // progress.
                        state = null;

                        BookPlayer.Components.MeshComponent.ClearCache();
                        GC.Collect();
                        Resources.UnloadUnusedAssets();

                        // busy clears last, so a deferred Load or Unload proceeds only after
                        // teardown has finished.
                        busy = false;

                        if (onComplete != null)
                            onComplete();
                    }));
                }));
            });
        }

        /// <summary>
        /// Needs a loaded project; returns -1 when the current scene is not one of the pages, such
        /// as the main menu or no scene.
        /// </summary>
        public int GetCurrentPageIndex()
        {
            return Array.IndexOf(project.pages, currentScene);
        }

        public Scene GetCurrentScene()
        {
            return currentScene;
        }

        /// <summary>
        /// Called from the switch callbacks; besides storing the scene it refreshes the HUD
        /// buttons, notifies the store binding and, for pages only, saves progress into state.
        /// </summary>
        public void SetCurrentScene(Scene scene)
        {
            if (project == null)
                return;
            
            currentScene = scene;

            UpdateHudState();

            var pageIndex = GetCurrentPageIndex();

            // pageIndex is -1 for non-page scenes and is passed on as is.
            playerStoreBinding.OpenScene(projectId, pageIndex, project.pages.Length);

            if (pageIndex >= 0)
            {
                state["current-page-index"] = pageIndex;
                state["current-page-name"] = HashtableExtensions.Get<string>(scene.data, "name", null);

                // read-pages holds each visited page's scene id once. Example: {3,5} becomes
                // {3,5,7} on opening id 7 and stays {3,5} on reopening id 5.
                var arr = HashtableExtensions.Get<int[]>(state, "read-pages", null);

                if(arr == null)
                {
                    arr = new int[] { scene.id };
                }
                else if (Array.IndexOf(arr, scene.id) < 0)
                {
                    Array.Resize(ref arr, arr.Length + 1);
                    arr[arr.Length - 1] = scene.id;
                }

                state["read-pages"] = arr;
            }
        }

        public Scene GetCurrentPage()
        {
            if (project == null)
                return null;

            int pageIndex = GetCurrentPageIndex();
            return pageIndex < 0 ? null : project.pages[pageIndex];
        }

        public Scene GetCurrentPopup()
        {
            if (project == null)
                return null;
            
            return currentPopup;
        }

        public bool IsFirstPage
        {
            get
            {
                // Also true when the current scene is not a page, since the index is then -1.
                return GetCurrentPageIndex() <= 0;
            }
        }

        public bool IsLastPage
        {
            get
            {
                return project != null && GetCurrentPageIndex() >= project.pages.Length - 1;
            }
        }

        public bool HasHudScene
        {
            get { return project != null && project.hudScene != null; }
        }

        /// <summary>
        /// Moving before page 0 or past the last page is ignored by the range check in
        /// SwitchToPage(int).
        /// </summary>
        public void PreviousPage()
        {
            SwitchToPage(GetCurrentPageIndex() - 1);
        }

        public void NextPage()
        {
            SwitchToPage(GetCurrentPageIndex() + 1);
        }

        /// <summary>
        /// When the project has no main menu scene, control goes back to the store instead.
        /// </summary>
        public void SwitchToMainMenu(Action onComplete = null)
        {
            if (project.mainMenuScene != null)
            {
                SwitchToScene(project.mainMenuScene, onComplete);
            }
            else if (playerStoreBinding != null)
            {
                playerStoreBinding.SwitchBackToStore();
            }
        }

        public Scene SwitchToPage(string name, Action onComplete = null)
        {
            if (project != null)
            {
                // If no page has that name, scene is null, SwitchToScene ignores it and null is
                // returned.
                var scene = Array.Find(project.pages, p => (string)p.data["name"] == name);
                SwitchToScene(scene, onComplete);
                return scene;
            }

            return null;
        }

        public void SwitchToPage(int pageIndex, Action onComplete = null)
        {
            if (project != null && pageIndex >= 0 && pageIndex < project.pages.Length)
            {
                SwitchToScene(project.pages[pageIndex], onComplete);
            }
        }

        /// <summary>
        /// Replays the visible scene (the popup if one is shown) by switching it to itself forward,
        /// then calls UpdatePages.
        /// </summary>
        [ContextMenu("ResetScene")]
        public void ResetScene()
        {
            if (loading || busy)
                return;

            var scene = currentPopup != null ? currentPopup : currentScene;

            if (onStartSceneChange != null)
                onStartSceneChange();

            loading = true;

            if (player.project.hudScene != null)
            {
                player.project.hudScene.HideHUDPanels();
            }

            sceneSwitch.Switch(scene, scene, SceneSwitch.Direction.Forward, delegate()
            {
                SetCurrentScene(scene);

                project.UpdatePages();
            }, delegate()
            {
                loading = false;

                if (onDoneSceneChange != null)
                    onDoneSceneChange();
            });
        }

        /// <summary>
        /// The current scene is paused when the popup switch starts, and the popup and its HUD
        /// button are recorded when it ends; scenes without popup data are ignored.
        /// </summary>
        public void ShowPopup(Scene popupScene)
        {
            if (project == null || loading || popupScene == null || popupScene.popup == null)
                return;

            loading = true;

            sceneSwitch.ShowPopup(popupScene, delegate()
            {
                if (currentScene != null)
                    currentScene.IsPaused = true;
            },
            delegate()
            {
                currentPopup = popupScene;
                
                player.hud.popupButtons.SetEnabled(currentPopup.id);
                loading = false;
            });
        }

        public void HidePopup()
        {
            HidePopup(null);
        }

        /// <summary>
        /// With complete set, the popup's HUD button is marked passed and the matching PopupAction
        /// is completed rather than stopped.
        /// </summary>
        public void HidePopup(Action onComplete, bool complete = false)
        {
            if (project != null && currentPopup != null && !loading)
            {
                loading = true;

                if (complete)
                    player.hud.popupButtons.SetPassed(currentPopup.id);

                // currentPopup is cleared right after the switch starts, so the callback uses this
                // copy.
                var popup = currentPopup;

                sceneSwitch.HidePopup(currentPopup, delegate()
                {
                    if (currentScene != null)
                        currentScene.IsPaused = false;
                }, delegate()
                {
                    loading = false;

                    // invoke close event of the scene
                    if (currentScene != null)
                    {
                        // Only the first active PopupAction that opened this popup is closed and
                        // fires its "Close" relations.
                        foreach (var a in currentScene.allSceneActions)
                        {
                            if (a is BookPlayer.Actions.PopupAction)
                            {
                                var pa = ((BookPlayer.Actions.PopupAction)a);

                                if (pa.sceneId != popup.id)
                                    continue;

                                if (pa.isActive)
                                {
                                    if (complete)
                                        pa.Complete();
                                    else
                                        pa.Stop();

                                    pa.InvokeRelations("Close");
                                    break;
                                }
                            }
                        }
                        
                        // Raycasts are pointed back at the page once the popup is gone.
                        SetGlobalRaycasterScene(currentScene);
                    }
                });

                currentPopup = null;
            }
        }

        /// <summary>
        /// Switches the current scene out backward, leaving none. When the call can't proceed,
        /// onComplete still runs so callers aren't left waiting.
        /// </summary>
        public void UnloadScene(Action onComplete = null)
        {
            if (project == null || loading || currentScene == null || busy
                || (flipBook != null && flipBook.processing))
            {
                if (onComplete != null)
                    onComplete();
                
                return;
            }

            if (onStartSceneChange != null)
                onStartSceneChange();

            loading = true;

            if (player.project.hudScene != null)
            {
                player.project.hudScene.HideHUDPanels();
            }

            sceneSwitch.Switch(currentScene, null, SceneSwitch.Direction.Backward, delegate()
            {
                SetCurrentScene(null);
            }, delegate()
            {
                loading = false;

                if (onDoneSceneChange != null)
                    onDoneSceneChange();

                if (onComplete != null)
                    onComplete();
            });
        }

        /// <summary>
        /// Page and main-menu switches go through here; the call is ignored when nothing is loaded,
        /// the scene is already current, or a switch or flip is running.
        /// </summary>
        public void SwitchToScene(Scene scene, Action onComplete = null, bool updatePages = false)
        {
            if (project == null || scene == null || scene == currentScene || loading)
                return;

            if (flipBook != null && flipBook.processing)
                return;

            // Paid scenes open the purchase popup instead, unless developer mode is on or the
            // store binding reports the book bought; without a purchase popup the switch proceeds.
            if (!developerMode && scene.paidScene && !player.playerStoreBinding.IsBookPurchased() && project.purchasePopup != null)
            {
                this.ShowPopup(project.purchasePopup);
                return;
            }

            // A pending locale from ChangeLocaleAction is applied only when the target is a page:
            // the target is saved into state, the project is reloaded with that state, and Load
            // then opens that page by name.
            if (BookPlayer.Actions.ChangeLocaleAction.Locale != null && BookPlayer.Actions.ChangeLocaleAction.Locale != this.locale)
            {
                var pageIndex = Array.IndexOf(project.pages, scene);

                if (pageIndex >= 0)
                {
                    this.locale = BookPlayer.Actions.ChangeLocaleAction.Locale;
                    BookPlayer.Actions.ChangeLocaleAction.Locale = null;
                    state["current-page-index"] = pageIndex;
                    state["current-page-name"] = HashtableExtensions.Get<string>(scene.data, "name", null);
                    var reloadId = projectId;
                    var reloadState = state;

                    // The fade covers the reload: PreProcess and Process run before the unload,
                    // PostProcess after the new load.
                    var effect = (sceneSwitch.GetEffect <BookPlayer.SceneSwitchEffects.ScreenFadeEffect>());
                    effect.newScene = scene;

                    // busy blocks other loads during the fade; it is cleared just before Unload so
                    // Unload doesn't keep deferring itself.
                    busy = true;

                    Action afterLoad = delegate() {
                        busy = true;

                        effect.PostProcess(delegate () {
                            busy = false;

                            if (onComplete != null)
                                onComplete();
                        });
                    };

                    effect.PreProcess(delegate () {
                        effect.Process(delegate () {
                            busy = false;

                            this.Unload(delegate () {
                                this.Load(reloadId, this.path, afterLoad, delegate(Player.Error error)
                                {
                                    // A failed reload still finishes the fade and calls
                                    // onComplete.
                                    afterLoad();
                                }, reloadState);
                            });
                        });
                    });

                    return;
                }
            }

            if (onStartSceneChange != null)
                onStartSceneChange();

            loading = true;

            if (player.project.hudScene != null)
            {
                player.project.hudScene.HideHUDPanels();
            }

            // Direction comes from scene order: scanning project.scenes from the start, reaching
            // the target before the current scene means going back. Example: with scenes A, B, C,
            // going from C to A is Backward and from A to C is Forward.
            var direction = SceneSwitch.Direction.Forward;
            if (currentScene != null)
            {
                for (int i = 0; i < project.scenes.Length; ++i)
                {
                    if (project.scenes[i] == scene)
                    {
                        direction = SceneSwitch.Direction.Backward;
                        break;
                    }
                    else if (project.scenes[i] == currentScene)
                    {
                        break;
                    }
                }
            }

            sceneSwitch.Switch(currentScene, scene, direction, delegate()
            {
                SetCurrentScene(scene);

                // updatePages defaults to false, so pages are refreshed only for callers that pass
                // true.
                if (updatePages)
                {
                    project.UpdatePages();
                }
            }, delegate()
            {
                loading = false;

                if (onDoneSceneChange != null)
                    onDoneSceneChange();

                if (onComplete != null)
                    onComplete();
            });
        }

        /// <summary>
        /// Shows the HUD camera only for regular scenes, not HUD or main menu scenes or when none
        /// is current, and hides Previous on the first page and Next on the last.
        /// </summary>
        public void UpdateHudState()
        {
            if (project == null || project.hudScene == null)
                return;

            if (currentScene == null)
            {
                project.hudScene.sceneCamera.renderCamera.enabled = false;
                return;
            }

            var hidden = currentScene.type == Scene.Type.HUD || currentScene.type == Scene.Type.MainMenu;

            project.hudScene.sceneCamera.renderCamera.enabled = !hidden;

            if (!hidden)
            {
                var buttons = player.project.hudScene.GetComponentsInChildren<BookPlayer.Components.ButtonComponent>();

                foreach (var button in buttons)
                {
                    if (button.type == BookPlayer.Components.ButtonComponent.Type.Previous)
                    {
                        button.node.Visible = !player.IsFirstPage;
                    }
                    else if (button.type == BookPlayer.Components.ButtonComponent.Type.Next)
                    {
                        button.node.Visible = !player.IsLastPage;
                    }
                }
            }
        }

        /// <summary>
        /// Points the flip book's 2D raycaster at scene so input reaches it; without a flip book
        /// this does nothing.
        /// </summary>
        public void SetGlobalRaycasterScene(Scene scene)
        {
            if (flipBook != null)
                flipBook.cameraControl.rayCamera.GetComponent<BookPlayer.Misc.PhysicsRaycaster2D>().scene = scene;
        }
        
        /// <summary>
        /// Runs the first active MessageReceiverAction whose Method matches, searching the popup if
        /// one is shown (else the current scene) before the HUD scene; only one action runs.
        /// Returns false when nothing matched or the player is busy, loading or not loaded.
        /// </summary>
        public bool CallMethod(string method)
        {
            if (busy || loading || !loaded || project == null)
                return false;
            
            var scene = currentPopup != null ? currentPopup : currentScene;

            if (scene != null)
            {
                foreach (var action in scene.allSceneActions)
                {
                    var ma = action as BookPlayer.Actions.MessageReceiverAction;
                    if (ma != null && ma.Method == method && ma.Active)
                    {
                        ma.Run();
                        return true;
                    }
                }
            }

            if (project.hudScene != null)
            {
                foreach (var action in project.hudScene.allSceneActions)
                {
                    var ma = action as BookPlayer.Actions.MessageReceiverAction;
                    if (ma != null && ma.Method == method && ma.Active)
                    {
                        ma.Run();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Skips one frame first, so a switch started in the same frame has set loading, then waits
        /// until loading clears.
        /// </summary>
        IEnumerator WaitLoadingToFinish(Action onComplete)
        {
            yield return null;

            while (loading)
            {
                yield return null;
            }

            onComplete();
        }

        /// <summary>
        /// Calls onComplete right away; Unload's teardown only continues through this callback.
        /// </summary>
        void DisableAugmentedReality(Action onComplete)
        {
            if (onComplete != null)
                onComplete();
        }
    }
}
