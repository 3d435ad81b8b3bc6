/*
 * Builds a playable scene from its data hashtable and drives its actions through play, pause and
 * stop. Initialize reads the scene's type, filter, transition and locales, then calls the base
 * initializer and picks a camera from the children. It then parses the tree of actions, and
 * registers texture callbacks for the AR painting, the flip-book pages and the popup buttons.
 * Last, it attaches a popup component if the data names one. Initialize has to run before the
 * other methods: it creates actions and allSceneActions, and PreparePlaying, StartPlaying,
 * StopPlaying, Reset and IsPaused all iterate those collections. Popup-type scenes also take part
 * in render ordering by registering with the render order manager while enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BookPlayer.Actions;
using BookPlayer.Components;
using BookPlayer.Popups;
using UnityEngine;

namespace BookPlayer
{
    /// <summary>
    /// Represents a scene
    /// </summary>
    public class Scene : BaseBehaviour, IRenderOrder
    {
        /// <summary>
        /// Initialize maps the "type" string onto these values; a string not in its switch leaves
        /// the field unchanged, which on a fresh instance is MainMenu.
        /// </summary>
        public enum Type
        {
            MainMenu,
            Contents,
            HUD,
            HUDPopup,
            Scene3D,
            Scene2D,
            ReadPage,
            Popup,
            Video
        }

        /// <summary>
        /// Parsed from "filter" with "ALL" as the fallback; any string not matched, including "ALL"
        /// itself, becomes All.
        /// </summary>
        public enum Filter
        {
            All,
            ReadToMe,
            ReadMySelf,
            RateBefore,
            RateAfter
        }

        /// <summary>
        /// Initialize only ever assigns Default, Fade or ScreenFlip; an unmatched or missing
        /// "transition" gives Default, and None is not produced there.
        /// </summary>
        public enum Transition
        {
            None,
            Default,
            Fade,
            ScreenFlip
        }

        [NonSerialized] public Type type;
        [NonSerialized] public Filter filter;
        [NonSerialized] public Transition transition;
        [NonSerialized] public GameObject arFloor;
        /// <summary>
        /// Set by Initialize to the camera component of the last child that has one; stays null if
        /// no child has a camera.
        /// </summary>
        [NonSerialized] public Components.CameraComponent sceneCamera;
        /// <summary>
        /// Created in Initialize from the "popup" string; null when the data names no popup or an
        /// unknown kind.
        /// </summary>
        [NonSerialized] public BasePopup popup;
        /// <summary>
        /// Only the top-level actions of the scene, with null entries removed; nested actions hang
        /// off each action's own actions array.
        /// </summary>
        [NonSerialized] public BaseAction[] actions;
        /// <summary>
        /// Flat list of every parsed action at every depth, in pre-order (a parent comes before its
        /// children). Update, IsPaused and the popup-button setup walk this list rather than the
        /// tree.
        /// </summary>
        [NonSerialized] public List<BaseAction> allSceneActions;
        [NonSerialized] public List<HUDPanel> hudPanels;
        /// <summary>
        /// Stays null when the data has no "locales" list; otherwise holds the distinct non-null
        /// entries.
        /// </summary>
        [NonSerialized] public HashSet<string> locales;
        /// <summary>
        /// Only ever true for Popup scenes whose data sets "fullscreen".
        /// </summary>
        [NonSerialized] public bool fullscreen = false;
        [NonSerialized] public bool paidScene = false;
        /// <summary>
        /// Built as "scene-&lt;id&gt;-actions", the same form as the second tag that StopPlaying
        /// passes to Tween.Stop.
        /// </summary>
        [NonSerialized] public string tweenSceneTag;
        /// <summary>
        /// When the AR default texture finishes loading, it is written into "_ARTex" on every
        /// material held here; OnDisable clears this to null.
        /// </summary>
        [NonSerialized] public Dictionary<int, Material[]> defaultArTextureMaterials;
        [NonSerialized] public Texture2D defaultArTexture;
        [NonSerialized] public bool isEnabled = true;

        private bool paused;

        /// <summary>
        /// Per-scene clone of the flip book's default left page, created lazily by LeftPage and
        /// destroyed in OnDestroy.
        /// </summary>
        private Material leftPage = null;
        private Material rightPage = null;

        private int rendererSortingOrder;

        /// <summary>
        /// Setting the value it already holds does nothing, so Pause or Unpause is never sent twice
        /// in a row. Setting it requires allSceneActions, and that list exists only after
        /// Initialize.
        /// </summary>
        public bool IsPaused
        {
            get => paused;
            set
            {
                if (paused != value)
                {
                    paused = value;
                    // The flat list is used, so nested actions are paused and resumed too, not
                    // just the top-level ones.
                    allSceneActions.ForEach(a =>
                    {
                        if (paused)
                        {
                            a.Pause();
                        }
                        else
                        {
                            a.Unpause();
                        }
                    });
                }
            }
        }

        public void HideHUDPanels()
        {
            // Tolerates a scene that never received HUD panels.
            if (hudPanels == null) return;
            hudPanels.ForEach(p => { p.Hide(); });
        }

        /// <summary>
        /// Clones player.flipBook.defaultLeftPage on first access, so texture and shader changes
        /// affect only this scene's copy. It returns null while no flip book exists and no clone
        /// was made, which is why the page callbacks check player.flipBook first.
        /// </summary>
        public Material LeftPage
        {
            get
            {
                if (leftPage == null && player.flipBook != null)
                {
                    leftPage = new Material(player.flipBook.defaultLeftPage);
                }

                return leftPage;
            }
        }

        /// <summary>
        /// Same lazy cloning as LeftPage, from the flip book's default right page.
        /// </summary>
        public Material RightPage
        {
            get
            {
                if (rightPage == null && player.flipBook != null)
                {
                    rightPage = new Material(player.flipBook.defaultRightPage);
                }

                return rightPage;
            }
        }


        /// <summary>
        /// Puts the scene into its starting state before play. It resets the actions, updates child
        /// visibility, prepares the popup, refreshes render order and lets each addon initialize
        /// against this scene.
        /// </summary>
        public void PreparePlaying()
        {
            Reset();
            // Popup buttons are reset only when scene.type is a content type; popups, the main
            // menu and the HUD types keep their current buttons.
            if (scene.type != Type.Popup
                && scene.type != Type.MainMenu
                && scene.type != Type.HUD
                && scene.type != Type.HUDPopup)
            {
                player.hud.popupButtons.ResetAll();
            }
            Node.UpdateChildrenVisibility(this);
            if (popup != null) popup.PreparePlaying();
            player.renderOrderManager.UpdateAll();

            foreach (var addon in player.addons)
            {
                addon.SceneInitialize(this);
            }
        }

        /// <summary>
        /// Touches only the top-level array; actions nested in action.actions are not visited by
        /// this loop.
        /// </summary>
        public void AwakeActions()
        {
            foreach (var action in actions)
            {
                action.Awake();
            }
        }

        /// <summary>
        /// Each top-level action decides in AutoStart whether to begin; the popup starts after all
        /// of them.
        /// </summary>
        public void StartPlaying()
        {
            foreach (var action in actions)
            {
                action.AutoStart();
            }
            if (popup != null) popup.StartPlaying();
        }

        /// <summary>
        /// Returns actions and popup to their reset state and hides whichever hint belongs to this
        /// scene kind. It then stops the tweens tagged "scene-&lt;id&gt;" and
        /// "scene-&lt;id&gt;-actions".
        /// </summary>
        public void StopPlaying()
        {
            foreach (var action in actions)
            {
                action.ResetAction();
            }
            if (popup != null) popup.StopPlaying();
            // Popup and HUD-popup scenes show hints on popupHud, all other scene types on hud, so
            // only the matching hint is hidden.
            if (type == Type.Popup || type == Type.HUDPopup)
            {
                player.popupHud.hint.Hide();
            }
            else
            {
                player.hud.hint.Hide();
            }
            Tween.Stop("scene-" + scene.id, "scene-" + scene.id + "-actions");
        }

        /// <summary>
        /// Relies on actions being non-null, which Initialize guarantees by falling back to an
        /// empty array.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (popup != null) popup.Reset();
            foreach (var action in actions)
            {
                action.ResetAction();
            }
        }


        #region IRenderOrder

        /// <summary>
        /// Popup scenes report 6000000 and all other scenes 0, so a popup sorts far above ordinary
        /// scenes.
        /// </summary>
        public int VirtualRenderOrder
        {
            get
            {
                if (type == Type.Popup)
                {
                    return 6000000;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int SortingOrder { get; set; }

        /// <summary>
        /// The popup is told only when the value actually changes, not on every assignment.
        /// </summary>
        public int RendererSortingOrder
        {
            get { return rendererSortingOrder; }
            set
            {
                if (rendererSortingOrder != value)
                {
                    rendererSortingOrder = value;
                    if (popup != null)
                    {
                        popup.UpdateRenderOrder(rendererSortingOrder);
                    }
                }
            }
        }

        /// <summary>
        /// Numbers all nodes in depth-first pre-order across every top-level child. Example:
        /// children A (with child A1) and B give A=0 with parent 0, A1=1 with parent 0, and B=2
        /// with parent 0. Top-level nodes always get parent index 0.
        /// </summary>
        public void UpdateHierarchyOrder()
        {
            int index = 0;
            foreach (Node node in children)
            {
                if (node != null)
                {
                    UpdateHierarchyOrder(node, ref index, 0);
                }
            }
        }

        /// <summary>
        /// index is passed by ref so the count carries across sibling subtrees. A node without a
        /// meshComponent still uses up an index, so the numbers stay contiguous in tree order.
        /// </summary>
        private void UpdateHierarchyOrder(Node node, ref int index, int parentIndex)
        {
            if (node.meshComponent != null)
            {
                node.meshComponent.hierarchyIndex = index;
                node.meshComponent.hieraryIndexParent = parentIndex;
            }
            // parentIndex is overwritten with this node's own index before recursing, so its
            // children record this node as their parent.
            parentIndex = index;
            index++;
            if (node.children != null)
            {
                foreach (Node childNode in node.children)
                {
                    if (childNode != null)
                    {
                        UpdateHierarchyOrder(childNode, ref index, parentIndex);
                    }
                }
            }
        }

        #endregion


        #region Unity life cycle

        /// <summary>
        /// Only Popup scenes join the render order manager; it registers them and then positions
        /// them.
        /// </summary>
        private void OnEnable()
        {
            if (type == Type.Popup)
            {
                player.renderOrderManager.Register(this);
                player.renderOrderManager.UpdatePosition(this);
            }
        }

        private void OnDisable()
        {
            // Cleared for every scene type; a late AR texture callback then skips pushing into
            // materials.
            defaultArTextureMaterials = null;
            if (type == Type.Popup)
            {
                player.renderOrderManager.UnRegister(this);
            }
        }

        #endregion


        #region Helpers

        /// <summary>
        /// The scene fields are parsed before base.Initialize, and the camera and actions are
        /// handled after it. Because allSceneActions is created here, the popup-button loop further
        /// down can see every action, nested ones included.
        /// </summary>
        protected override void Initialize()
        {
            tweenSceneTag = "scene-" + id + "-actions";

            #region Scene data

            // A null "type" matches no case and leaves type unchanged.
            switch ((string)data["type"])
            {
                case "mainmenu":
                    type = Type.MainMenu;
                    break;
                case "contents":
                    type = Type.Contents;
                    break;
                case "hud":
                    type = Type.HUD;
                    break;
                case "hud_popup":
                    type = Type.HUDPopup;
                    break;
                case "scene3d":
                    type = Type.Scene3D;
                    break;
                case "scene2d":
                    type = Type.Scene2D;
                    break;
                case "read_page":
                    type = Type.ReadPage;
                    break;
                case "popup":
                    type = Type.Popup;
                    break;
                case "video":
                    type = Type.Video;
                    break;
            }
            switch (data.Get("filter", "ALL"))
            {
                case "READ_TO_ME":
                    filter = Filter.ReadToMe;
                    break;
                case "READ_MYSELF":
                    filter = Filter.ReadMySelf;
                    break;
                case "RATE_BEFORE":
                    filter = Filter.RateBefore;
                    break;
                case "RATE_AFTER":
                    filter = Filter.RateAfter;
                    break;
                default:
                    filter = Filter.All;
                    break;

            }
            switch (data.Get("transition", "default"))
            {
                case "fade":
                    transition = Transition.Fade;
                    break;
                case "screen_flip":
                    transition = Transition.ScreenFlip;
                    break;
                default:
                    transition = Transition.Default;
                    break;
            }

            // The "fullscreen" flag is ignored unless the scene is a Popup.
            fullscreen = type == Type.Popup && data.Get("fullscreen", false);
            // Null entries are skipped, and duplicate locale strings collapse into a single entry
            // in the set.
            ArrayList locales = data.Get<ArrayList>("locales", null);
            if (locales != null)
            {
                this.locales = new HashSet<string>();
                foreach (string locale in locales)
                {
                    if (locale != null)
                    {
                        this.locales.Add(locale);
                    }
                }
            }

            #endregion

            base.Initialize();

            #region Find camera
            // The loop does not stop at the first match, so the last child carrying a camera wins.
            var childrenEnumerator = ChildrenEnumerator();
            while (childrenEnumerator.MoveNext())
            {
                var baseBehaviour = childrenEnumerator.Current as BaseBehaviour;
                if (baseBehaviour != null && baseBehaviour.cameraComponent != null)
                {
                    sceneCamera = baseBehaviour.cameraComponent;
                }
            }
            #endregion

            #region Actions

            // Must exist before ParseActions runs, since ParseActions appends every action it
            // builds to this list.
            allSceneActions = new List<BaseAction>();
            // ParseActions returns null when there is no "actions" list and leaves null slots for
            // entries it cannot build. The fallback and the filter therefore make actions non-null
            // and free of nulls.
            actions = Array.FindAll(ParseActions(data, null) ?? new BaseAction[0], (a) => { return a != null; });

            #endregion

            // Registers the AR texture only for AR projects with default painting enabled, and
            // only when a resource named "<id>-ar-paint-default" exists.
            if (project.IsAugmentedReality && player.arDefaultPainting && player.assetsManager.HasResource(id + "-ar-paint-default"))
            {
                player.assetsManager.Register<Texture2D>(this, id + "-ar-paint-default", (tex) =>
                {
                    this.defaultArTexture = tex;
                    if (defaultArTextureMaterials != null)
                    {
                        foreach (var kvp in defaultArTextureMaterials)
                        {
                            foreach (var mat in kvp.Value)
                            {
                                mat.SetTexture("_ARTex", tex);
                            }
                        }
                    }
                });
            }

            #region FlipBook pages

            // Page textures and the text shader are set up only for 3D, read-page and contents
            // scenes.
            if (type == Type.Scene3D || type == Type.ReadPage || type == Type.Contents)
            {
                // GetLocale turns the value into a resource name, either a plain string or a
                // localized pick; null means this page has no texture.
                var leftPage = GetLocale(data["left_page"]);
                if (leftPage != null)
                {
                    player.assetsManager.Register<Texture2D>(this, leftPage, (tex) =>
                    {
                        if (tex != null)
                        {
                            // Clamp wrapping is applied whenever the texture is non-null, even if
                            // there is no flip book to show it.
                            tex.wrapMode = TextureWrapMode.Clamp;
                        }
                        // Guard needed because LeftPage is null without a flip book.
                        if (player.flipBook != null)
                        {
                            LeftPage.mainTextureScale = Vector2.one;
                            LeftPage.mainTexture = tex;
                        }
                    });
                    // Tags the page texture resource as "page" in the assets manager.
                    player.assetsManager.SetResourceTag(leftPage, "page");
                }

                var rightPage = GetLocale(data["right_page"]);
                if (rightPage != null)
                {
                    player.assetsManager.Register<Texture2D>(this, rightPage, (tex) =>
                    {
                        if (tex != null)
                        {
                            tex.wrapMode = TextureWrapMode.Clamp;
                        }
                        if (player.flipBook != null)
                        {
                            RightPage.mainTextureScale = Vector2.one;
                            RightPage.mainTexture = tex;
                        }
                    });
                    player.assetsManager.SetResourceTag(rightPage, "page");

                }

                var text = GetLocale(data["text"]);
                var karaoke = GetLocale(data["karaoke"]);
                var active = GetLocale(data["active"]);
                // The text shader is chosen by which layers exist: PageText with no karaoke,
                // PageKaraoke with karaoke but no active, and PageKaraokeActive with both. Active
                // without karaoke still gets PageText.
                Shader textShader;
                if (karaoke == null)
                {
                    textShader = Shader.Find("FlipBook/PageText");
                }
                else if (active == null)
                {
                    textShader = Shader.Find("FlipBook/PageKaraoke");
                }
                else
                {
                    textShader = Shader.Find("FlipBook/PageKaraokeActive");
                }
                // The karaoke and active textures are registered only inside this block, so they
                // are ignored when no text texture is given.
                if (text != null)
                {
                    player.assetsManager.Register<Texture>(this, text, (tex) =>
                    {
                        if (player.flipBook == null) return;
                        // Each of the three callbacks assigns the same chosen shader, so whichever
                        // texture loads first sets up both pages.
                        LeftPage.shader = RightPage.shader = textShader;
                        LeftPage.SetTexture("_TextTex", tex);
                        RightPage.SetTexture("_TextTex", tex);
                        // One text texture spans the whole spread. With scale 0.5 and offset 0 the
                        // left page samples u from 0 to 0.5, and with offset 0.5 the right page
                        // samples u from 0.5 to 1.
                        LeftPage.SetTextureScale("_TextTex", new Vector2(0.5f, 1f));
                        RightPage.SetTextureScale("_TextTex", new Vector2(0.5f, 1f));
                        LeftPage.SetTextureOffset("_TextTex", Vector2.zero);
                        RightPage.SetTextureOffset("_TextTex", new Vector2(0.5f, 0f));
                    });
                    player.assetsManager.SetResourceTag(text, "page");

                    if (karaoke != null)
                    {
                        player.assetsManager.Register<Texture>(this, karaoke, (tex) =>
                        {
                            if (tex != null)
                            {
                                // Point filtering is set whenever the karaoke texture is non-null,
                                // before the flip-book check.
                                tex.filterMode = FilterMode.Point;
                            }
                            if (player.flipBook == null) return;
                            LeftPage.shader = RightPage.shader = textShader;
                            LeftPage.SetTexture("_KaraokeTex", tex);
                            RightPage.SetTexture("_KaraokeTex", tex);
                            // Uses the same half-and-half split as the text texture, so both
                            // karaoke halves line up with their text.
                            LeftPage.SetTextureScale("_KaraokeTex", new Vector2(0.5f, 1f));
                            RightPage.SetTextureScale("_KaraokeTex", new Vector2(0.5f, 1f));
                            LeftPage.SetTextureOffset("_KaraokeTex", Vector2.zero);
                            RightPage.SetTextureOffset("_KaraokeTex", new Vector2(0.5f, 0f));
                            // Starting values for the karaoke shader parameters, written
                            // identically on both pages.
                            LeftPage.SetFloat("_Index", 1f);
                            LeftPage.SetFloat("_From", 0f);
                            LeftPage.SetFloat("_To", 0f);
                            RightPage.SetFloat("_Index", 1f);
                            RightPage.SetFloat("_From", 0f);
                            RightPage.SetFloat("_To", 0f);
                        });
                        player.assetsManager.SetResourceTag(karaoke, "page");
                    }

                    if (active != null)
                    {
                        player.assetsManager.Register<Texture>(this, active, (tex) =>
                        {
                            if (player.flipBook == null) return;
                            LeftPage.shader = RightPage.shader = textShader;
                            LeftPage.SetTexture("_ActiveTex", tex);
                            RightPage.SetTexture("_ActiveTex", tex);
                            // The active texture is split across the two pages the same way as the
                            // text and karaoke layers.
                            LeftPage.SetTextureScale("_ActiveTex", new Vector2(0.5f, 1f));
                            RightPage.SetTextureScale("_ActiveTex", new Vector2(0.5f, 1f));
                            LeftPage.SetTextureOffset("_ActiveTex", Vector2.zero);
                            RightPage.SetTextureOffset("_ActiveTex", new Vector2(0.5f, 0f));
                            LeftPage.SetFloat("_Active", -1f);
                            RightPage.SetFloat("_Active", -1f);
                        });
                        player.assetsManager.SetResourceTag(active, "page");
                    }
                }
            }
            #endregion

            #region Popup buttons

            // For every PopupAction at any depth, this looks up the target scene's entry in
            // project.data["scenes"]. If that entry names a "popup-button" texture, the texture is
            // registered and handed to the HUD under the target scene id.
            foreach (var action in allSceneActions)
            {
                var popupAction = action as PopupAction;
                // A negative sceneId means the action has no target scene, so no button is set up.
                if (popupAction == null || popupAction.sceneId < 0) continue;

                string popupButton = null;

                // The first scene entry with a matching id wins; with no match popupButton stays
                // null and the action is skipped.
                foreach (Hashtable sceneData in (ArrayList)project.data["scenes"])
                {
                    if (sceneData.Get<int>("id") == popupAction.sceneId)
                    {
                        popupButton = sceneData.Get<string>("popup-button", null);
                        break;
                    }
                }

                if (string.IsNullOrEmpty(popupButton))
                    continue;

                // The target scene id goes through as the callback's extra argument, so the loaded
                // texture reaches the button for that scene.
                player.assetsManager.Register<Texture2D, int>(this, popupButton, (tex, sceneId) =>
                {
                    player.hud.popupButtons.SetTexture(sceneId, tex);
                }, popupAction.sceneId);
            }

            #endregion

            #region Popups

            // Only a string value is considered; a string outside this switch leaves popup null.
            if (data["popup"] is string)
            {
                switch ((string)data["popup"])
                {
                    case "custom":
                        popup = gameObject.AddComponent<CustomPopup>();
                        break;
                    case "jigsaw":
                        popup = gameObject.AddComponent<JigsawPopup>();
                        break;
                    case "pipe":
                        popup = gameObject.AddComponent<PipePopup>();
                        break;
                    case "match_game":
                        popup = gameObject.AddComponent<MatchGamePopup>();
                        break;
                    case "maze":
                        popup = gameObject.AddComponent<MazePopup>();
                        break;
                    case "purchase":
                        popup = gameObject.AddComponent<PurchasePopup>();
                        break;
                }
                if (popup != null)
                {
                    // The scene reference is set before popup.Initialize so the popup can reach
                    // its scene during setup.
                    popup.scene = this;
                    popup.Initialize();
                }
            }

            #endregion

            string sceneName = data.Get<string>("name");
            // For example, name "Intro" with type Scene3D gives "Intro (Scene3D)"; an empty or
            // missing name gives "(Scene3D)".
            gameObject.name = (string.IsNullOrEmpty(sceneName) ? string.Empty : sceneName + " ") + "(" + type.ToString() + ")";
        }

        /// <summary>
        /// Instantiats Actions, and actions of actions
        /// </summary>
        /// <param name="data">Hashtable</param>
        /// <returns>Array with the actions added to the scene</returns>
        BaseAction[] ParseActions(Hashtable data, BaseAction parent)
        {
            // Stays null when the data has no "actions" ArrayList, and the callers treat that as
            // no actions.
            BaseAction[] actions = null;

            var actionsData = data["actions"] as ArrayList;
            if (actionsData != null)
            {
                // The array has one slot per list entry. Slots for entries that are not a
                // Hashtable, or whose type is unknown, stay null for the callers to filter out.
                actions = new BaseAction[actionsData.Count];
                for (int index = 0; index < actions.Length; index++)
                {
                    var actionData = actionsData[index] as Hashtable;
                    if (actionData == null) continue;

                    BaseAction action = null;

                    // Maps the "type" string to an action class; an unknown or missing type is
                    // logged with its JSON and skipped.
                    switch (actionData["type"] as string)
                    {
                        case "Transform":
                            action = new TransformAction();
                            break;
                        case "Group":
                            action = new GroupAction();
                            break;
                        case "TapTween":
                            action = new TapAction();
                            break;
                        case "Component":
                            action = new ComponentAction();
                            break;
                        case "ComponentIn":
                            action = new ComponentInAction();
                            break;
                        case "ComponentOut":
                            action = new ComponentOutAction();
                            break;
                        case "Audio":
                            action = new AudioAction();
                            break;
                        case "HideShow":
                            action = new HideShowAction();
                            break;
                        case "Timer":
                            action = new TimerAction();
                            break;
                        case "Camera":
                            action = new CameraAction();
                            break;
                        case "Karaoke":
                            action = new KaraokeAction();
                            break;
                        case "Animate":
                            action = new AnimateAction();
                            break;
                        case "Condition":
                            action = new ConditionAction();
                            break;
                        case "Counter":
                            action = new CounterAction();
                            break;
                        case "Swipe":
                            action = new SwipeAction();
                            break;
                        case "ChangeScene":
                            action = new ChangeSceneAction();
                            break;
                        case "Drag":
                            action = new DragAction();
                            break;
                        case "ToolTip":
                            action = new HintAction();
                            break;
                        case "Random":
                            action = new RandomAction();
                            break;
                        case "Popup":
                            action = new PopupAction();
                            break;
                        case "PopupComplete":
                            action = new PopupCompleteAction();
                            break;
                        case "Particle":
                            action = new ParticlesAction();
                            break;
                        case "Tunnel":
                            action = new TunnelAction();
                            break;
                        case "Influence":
                            action = new InfluenceAction();
                            break;
                        case "Url":
                            action = new OpenURL();
                            break;
                        case "CheckDirection":
                            action = new CheckDirectionAction();
                            break;
                        case "Sequence":
                            action = new SequenceAction();
                            break;
                        case "SceneAction":
                            action = new SceneAction();
                            break;
                        #region Mazes
                        case "MazeOnCollision":
                            action = new MazeOnCollisionAction();
                            break;
                        case "MazeOnComplete":
                            action = new MazeOnCompleteAction();
                            break;
                        case "MazeOnSolve":
                            action = new MazeOnSolveAction();
                            break;
                        case "MazeToggleCollision":
                            action = new MazeToggleCollisionAction();
                            break;
                        #endregion
                        case "Scenario":
                            action = new ScenarioAction();
                            break;
                        case "Video":
                            action = new VideoAction();
                            break;
                        case "Volume":
                            action = new VolumeAction();
                            break;
                        case "TimeLine":
                            action = new TimelineAction();
                            break;
                        case "Dispatcher":
                            action = new DispatcherAction();
                            break;
                        case "Sender":
                            action = new SenderAction();
                            break;
                        case "SetColor":
                            action = new SetColorAction();
                            break;
                        case "Coloring":
                            action = new ColoringAction();
                            break;
                        case "UITextState":
                            action = new UITextStateAction();
                            break;
                        case "Glow":
                            action = new GlowAction();
                            break;
                        case "CustomComplete":
                            action = new CustomCompleteAction();
                            break;
                        case "ChangeLanguage":
                            action = new ChangeLocaleAction();
                            break;
                        case "Trigger":
                            action = new TriggerAction();
                            break;
                        case "SetBrush":
                            action = new SetBrushAction();
                            break;
                        case "CameraZone":
                            action = new CameraZoneAction();
                            break;
                        case "DragPath":
                            action = new DragPathAction();
                            break;
                        case "Move":
                            action = new MoveByPathAction();
                            break;
                        case "TimeLinePlayer":
                            action = new TimelineControlsAction();
                            break;
                        case "TakeScreenShot":
                            action = new ScreenshotAction();
                            break;
                        case "ScreenTap":
                            action = new ScreenTapAction();
                            break;
                        case "Instantiate":
                            action = new InstantiateAction();
                            break;
                        case "ResetScene":
                            action = new ResetSceneAction();
                            break;
                        case "InstantiateGroup":
                            action = new InstantiateGroupAction();
                            break;
                        case "SetParent":
                            action = new SetParentAction();
                            break;
                        case "InappPurchase":
                            action = new InappPurchaseAction();
                            break;
                        case "InappIsPurchased":
                            action = new InappIsPurchasedAction();
                            break;
                        case "InappRestorePurchases":
                            action = new InappRestoreAction();
                            break;
                        case "SendMessage":
                            action = new SendMessageAction();
                            break;
                        case "ReceiverMessage":
                            action = new MessageReceiverAction();
                            break;
                    }
                    if (action == null)
                    {
                        Debug.Log("Action not found: " + JSON.JsonEncode(actionData));
                        continue;
                    }

                    // player, parent, project and scene are all set before Initialize(actionData),
                    // so Initialize can use them.
                    action.id = actionData.Get<int>("id");
                    action.autoStart = actionData.Get<bool>("autostart");
                    action.player = this.player;
                    action.parent = parent;
                    action.project = this.project;
                    action.scene = this;
                    action.Initialize(actionData);
                    // Registers the action in project.references by id; a repeated id overwrites
                    // the earlier entry there.
                    project.references[action.id] = actions[index] = action;
                    // The parent is added before its children are parsed, which gives
                    // allSceneActions its parent-first order.
                    allSceneActions.Add(action);
                    // Recurses with this action as parent; the null slots in the returned array
                    // are then removed.
                    action.actions = ParseActions(actionData, action);
                    if (action.actions != null)
                    {
                        action.actions = Array.FindAll(action.actions, (a) => { return (a != null); });
                    }
                }

            }
            return actions;
        }

        /// <summary>
        /// Advances every action in the flat list once per frame. IsPaused does not stop these
        /// calls; it only sends Pause or Unpause to the actions.
        /// </summary>
        void Update()
        {
            // Null until Initialize has run.
            if (allSceneActions != null)
            {
                allSceneActions.ForEach(action =>
                {
                    if (action != null)
                    {
                        action.Update();
                    }
                });
            }
        }

        /// <summary>
        /// Destroys the page materials that LeftPage and RightPage cloned, if any were created.
        /// </summary>
        void OnDestroy()
        {
            if (leftPage != null)
            {
                Destroy(leftPage);
                leftPage = null;
            }

            if (rightPage != null)
            {
                Destroy(rightPage);
                rightPage = null;
            }
        }

        /// <summary>
        /// A plain string is returned unchanged. A Hashtable is looked up by player.locale and then
        /// by "default", and anything else, including null, yields null. Example: {"en": "page-en",
        /// "default": "page"} with locale "fr" returns "page".
        /// </summary>
        string GetLocale(object o)
        {
            if (o is string) return (string)o;
            string s = null;
            if (o is Hashtable)
            {
                Hashtable localeData = (Hashtable)o;
                s = localeData[player.locale] as string;
                if (s == null)
                {
                    s = localeData["default"] as string;
                }
            }
            return s;
        }

        #endregion

    }
}
