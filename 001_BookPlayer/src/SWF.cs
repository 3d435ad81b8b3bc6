/*
 * Plays a loading animation built from exported data. Awake decodes a mesh atlas and a timeline
 * file from Resources and creates one UI Graphic child for each timeline that has a mesh. Play
 * blocks input, picks one run of frames from animations, loads the shared texture, fades in, and
 * then loops a tween over those frames. On each step SetFrame places, transforms and depth-sorts
 * the characters. Stop restores input, unloads the texture and fades out before deactivating the
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using static BookPlayer.Components.TimelineComponent;


public class SWF : MonoBehaviour {
    [ContextMenu("Play")]
    public void TestPlay() {
        Play(-1, true);
    }
    public void Play(int index = -1, bool disableEventSystem = true) {
        if(disableEventSystem) {
            if(eventSystem == null)
                eventSystem = UnityEngine.EventSystems.EventSystem.current;
            if(eventSystem != null && eventSystem.enabled)
                eventSystem.enabled = false;
        }
        canvasGroup.alpha = 0f;
        gameObject.SetActive(true);
        startFrame = 0;
        // Index -1 picks the animation after the last one played, wrapping around. startFrame adds
        // up the lengths of the earlier animations, so animations {10,20,15} with index 2 give
        // startFrame 30 and endFrame 45.
        animationIndex = (index < 0 ? animationIndex+1 : index)%animations.Length;
        for(int a=0; a<animationIndex; a++)
            startFrame += animations[a];
        endFrame = startFrame + animations[animationIndex];
        if(texture == null) {
            texture = Resources.Load<Texture2D>("LoadingSWF/0");
        }
        // Every character draws from one texture, which Stop unloads, so it is reloaded here
        // whenever it is null.
        foreach(KeyValuePair<string, Character> c in characters)
            c.Value.texture = texture;
        swfParent.gameObject.SetActive(false);
        Tween.Stop(canvasGroup);
        Tween.Value(0.5f, 0f)
        .OnUpdate((float f) => canvasGroup.alpha = f)
        .Target(canvasGroup)
        .OnComplete(() => {
            Tween.Stop(this);
            swfParent.gameObject.SetActive(true);
            SetFrame(startFrame);
            // Rounding turns the tween value into whole frames from startFrame to endFrame-1.
            // Targeting this lets Tween.Stop(this) end the loop.
            Tween.Value((endFrame-startFrame)/swfData.frameRate, 0).From(startFrame).To(endFrame-1)
            .OnUpdate((float frame) => SetFrame(Mathf.RoundToInt(frame)))
            .Loop.Target(this).Start();
        }).Start();
    }
    [ContextMenu("Stop")]
    public void Stop() {
        if(eventSystem != null)
            eventSystem.enabled = true;
        eventSystem = null;
        swfParent.gameObject.SetActive(false);
        Tween.Stop(this);
        if(texture != null)
            Resources.UnloadAsset(texture);
        texture = null;
        Tween.Stop(canvasGroup);
        Tween.Value(1f, 0f)
        .OnUpdate((float f) => canvasGroup.alpha = 1f - f)
        .Target(canvasGroup)
        .OnComplete(() => {
            Tween.Stop(this);
            gameObject.SetActive(false);
        }).Start();
    }
    Dictionary<string, Character> characters = new Dictionary<string, Character>();
    List<Character> charactersOrder = new List<Character>();
    public static SWF instance;
    void Awake() {
        instance = this;
        // Each atlas entry holds an integer name plus vertex, uv and index arrays, and the meshes
        // are keyed by that name.
        TextAsset mesh = Resources.Load<TextAsset>("LoadingSWF/atlas.bor");
        ArrayList meshArray = (ArrayList) BOR.Decode(mesh.bytes);
        Resources.UnloadAsset(mesh);
        mesh = null;
        Dictionary<int, MeshData> meshes = new Dictionary<int, MeshData>();
        foreach(Hashtable hash in meshArray) {
            int name = hash.Get<int>("name");
            Vector3[] vertices = hash.Get<Vector3[]>("vertices");
            Vector2[] uv = hash.Get<Vector2[]>("uv");
            int[] indices = hash.Get<int[]>("indices");
            meshes[name] = new MeshData { vertices = vertices, uv = uv, indices = indices };
        }
        TextAsset data = Resources.Load<TextAsset>("LoadingSWF/data.bor");
        swfData = new SwfData((Hashtable) BOR.Decode(data.bytes));
        Resources.UnloadAsset(data);
        data = null;
        foreach(SwfData.Timeline t in swfData.timelines) {
            int index;
            // A timeline name is a mesh number, optionally followed by an underscore, so "12_a"
            // uses mesh 12. Timelines without a matching mesh get no character.
            int s = t.name.IndexOf("_");
            if(s > 0)
                index = int.Parse(t.name.Substring(0,s));
            else
                index = int.Parse(t.name);
            if(!meshes.ContainsKey(index))
                continue;
            MeshData md = meshes[index];
            // Each character gets its own vertex copy so that it can be rewritten every frame,
            // while meshData keeps the source positions.
            Vector3[] vertices = new Vector3[md.vertices.Length];
            System.Array.Copy(md.vertices, vertices, md.vertices.Length);
            GameObject go = new GameObject(t.name);
            go.transform.SetParent(swfParent);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localEulerAngles = Vector3.zero;
            Character character = go.AddComponent<Character>();
            character.vertices = vertices;
            character.meshData = md;
            character.color = new Color(0,0,0,0);
            characters[t.name] = character;
        }
    }
    void SetFrame(int frame) {
        // The clamp keeps the frame at most framesCount-1. The currentFrame check skips the work
        // when the rounded tween value repeats a frame.
        frame = Mathf.Clamp(frame, -1, swfData.framesCount-1);
        if(swfData != null && swfData.currentFrame != frame) {
            swfData.currentFrame = frame;
            charactersOrder.Clear();
            foreach(SwfData.Timeline t in swfData.timelines) {
                if(!characters.ContainsKey(t.name))
                    continue;
                Character character = characters[t.name];
                SwfData.Frame f = t.frames[frame];
                // A null frame means the timeline is empty there, so the character is disabled and
                // left out of the sort.
                character.enabled = f != null;
                if(f == null)
                    continue;
                character.depthOrder = f.depth - swfData.minDepth;
                character.transform.localPosition = new Vector3(f.translateX, f.translateY)*50f;
                SetSWFProperties(character, t.character.pivotX*50f, t.character.pivotY*50f, f.rotate0, f.rotate1, f.scaleX, f.scaleY);
                character.SetAllDirty();
                charactersOrder.Add(character);
            }
            // Sibling order follows depth, so characters with higher depth draw later and appear
            // on top.
            charactersOrder.Sort((Character l, Character r) => l.depthOrder.CompareTo(r.depthOrder));
            int index = 0;
            charactersOrder.ForEach((c) => c.transform.SetSiblingIndex(index++));
        }
    }
    void SetSWFProperties(Character c, float pivotX, float pivotY, float rotate0, float rotate1, float scaleX, float scaleY) {
        Vector3[] vertices = c.vertices;
        Vector3[] vertices2 = c.meshData.vertices;
        // Each source vertex is doubled and y-flipped, offset by the pivot, then multiplied by
        // (scaleX, -rotate1; rotate0, -scaleY) with y negated. With unit scale, zero rotation and
        // zero pivot, (1,2) becomes (2,-4).
        for(int i=0; i<vertices.Length; i++) {
            Vector3 p2 = vertices2[i]*2;
            p2.y = -p2.y;
            float lox = p2.x + pivotX;
            float loy = p2.y - pivotY;
            float lx = lox*scaleX - loy*rotate1;
            float ly = lox*rotate0 - loy*scaleY;
            vertices[i] = new Vector3(lx, -ly);
        }
        c.vertices = vertices;
    }
    private class MeshData {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] indices;
    }
    private class Character : Graphic {
        public MeshData meshData;
        public Texture texture;
        public int depthOrder;
        public Vector3[] vertices;
        public override Texture mainTexture {
            get {
                return texture;
            }
        }
        protected override void OnPopulateMesh(VertexHelper toFill) {
            toFill.Clear();
            Vector2[] uv = meshData.uv;
            // Vertex i uses uv i and white color, so uv must be at least as long as vertices.
            for(int i=0; i<vertices.Length; i++) {
                toFill.AddVert(vertices[i], Color.white, uv[i]);
            }
            int[] triangles = meshData.indices;
            for(int i=0; i<triangles.Length; i+=3) {
                toFill.AddTriangle(triangles[i], triangles[i+1], triangles[i+2]);
            }
        }
    }
    public CanvasGroup canvasGroup;
    [SerializeField] Transform swfParent;
    /// <summary>
    /// These are the frame counts of consecutive animations on the shared timeline, in play order.
    /// </summary>
    public int[] animations;
    
    SwfData swfData;
    Texture texture;
    
    EventSystem eventSystem;
    
    /// <summary>
    /// Because this starts at 0, the first Play(-1) shows animation 1 (wrapping around if there is
    /// only one).
    /// </summary>
    int animationIndex = 0;
    int startFrame = 0;
    int endFrame = 0;
}
