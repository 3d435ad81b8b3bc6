using System;
using System.Collections;
using UnityEngine;

public class Tween : MonoBehaviour
{
    public enum Ease
    {
        none = 0,
        linear,
        easeInOutQuad,
        easeOutBack,
        easeInBounce,
        easeOutBounce,
        easeInElastic,
        easeOutElastic,
        easeInOutElastic,
    }

    public enum Loop
    {
        none = 0,
        loop,
        pingpong
    }

    private static Tween instance;
    public static ArrayList running = new ArrayList();
    public static ArrayList paused = new ArrayList();

    ////////////////////////////////////////////////
    // Static
    ////////////////////////////////////////////////

    public static void ValueTo(params object[] args)
    {
        StartTween(new TweenValue(), "to", args);
    }

    public static void MoveTo(params object[] args)
    {
        StartTween(new TweenMove(), "to", args);
    }

    public static void MoveFrom(params object[] args)
    {
        StartTween(new TweenMove(), "from", args);
    }

    public static void MoveAdd(params object[] args)
    {
        StartTween(new TweenMove(), "add", args);
    }

    public static void RotateTo(params object[] args)
    {
        StartTween(new TweenRotate(), "to", args);
    }

    public static void RotateFrom(params object[] args)
    {
        StartTween(new TweenRotate(), "from", args);
    }

    public static void RotateAdd(params object[] args)
    {
        StartTween(new TweenRotate(), "add", args);
    }

    public static void ScaleTo(params object[] args)
    {
        StartTween(new TweenScale(), "to", args);
    }

    public static void ScaleFrom(params object[] args)
    {
        StartTween(new TweenScale(), "from", args);
    }

    public static void OpacityTo(params object[] args)
    {
        StartTween(new TweenOpacity(), "to", args);
    }

    public static void OpacityFrom(params object[] args)
    {
        StartTween(new TweenOpacity(), "from", args);
    }

    public static void Stop(object target, string name)
    {
        TweenBase.Stop(target, name);
    }

    public static void Stop(object target)
    {
        TweenBase.Stop(target, null);
    }

    /// <summary>
    /// The paused list is cleared as well, although nothing shown adds to it.
    /// </summary>
    public static void StopAll()
    {
        paused.Clear();
        running.Clear();
    }

    public static bool IsRunning(object target, string name)
    {
        return TweenBase.IsRunning(target, name);
    }

    public static bool IsRunning(object target)
    {
        return TweenBase.IsRunning(target, null);
    }

    /// <summary>
    /// Arguments are an optional GameObject or Component target, then alternating string keys and
    /// values. A trailing key with no value is ignored. Common keys are copied onto the tween;
    /// everything else goes to ParseArguments together with "method".
    /// </summary>
    public static void StartTween(TweenBase tm, string method, object[] args)
    {
        if (args.Length == 0)
            return;
        // Without an object as the first argument the target stays null. This suits ValueTo, while
        // the transform tweens then have no transform to work on.
        var j = 0;
        if (args[0] is GameObject || args[0] is Component)
        {
            tm.target = args[0];
            j = 1;
        }
        // The default curve is easeInOutQuad. Choosing an Ease value in Start replaces it; a
        // TweenEaseFunction replaces it directly. When an AnimationCurve is given, it wins over
        // both during Update.
        tm.ease = easeInOutQuad;
        tm.easetype = Tween.Ease.none;
        Hashtable arguments = new Hashtable((args.Length - j) / 2);
        arguments["method"] = method;
        // A key that appears twice replaces the tween field when it is a common key, but the
        // Hashtable Add throws when it is any other key.
        for (int i = j; i < args.Length - 1; i += 2)
        {
            var k = (string) args[i];
            object o = args[i + 1];
            // Numeric literals are turned into float so the later (float) casts accept ints and
            // doubles, e.g. "time", 2 becomes 2f. Enum values such as Loop and Ease are left as
            // they are.
            if (o is int)
                o = (float) (int) o;
            else if (o is double)
                o = (float) (double) o;
            switch (k)
            {
                case "name":
                    tm.name = (string) o;
                    break;
                case "time":
                    tm.time = (float) o;
                    break;
                case "delay":
                    tm.delay = (float) o;
                    break;
                case "islocal":
                    tm.isLocal = (bool) o;
                    break;
                case "loop":
                    tm.looptype = (Loop) o;
                    break;
                case "ease":
                    if (o is AnimationCurve)
                        tm.easeCurve = o as AnimationCurve;
                    else if (o is TweenEaseFunction)
                        tm.ease = o as TweenEaseFunction;
                    else
                        tm.easetype = (Ease) o;
                    break;
                case "onupdate":
                    if (o is string)
                        tm.onupdatemethod = o as string;
                    else if (o is TweenFloatValue)
                        tm.floatCallback = o as TweenFloatValue;
                    else if (o is TweenVector3Value)
                        tm.vector3Callback = o as TweenVector3Value;
                    else if (o is TweenColorValue)
                        tm.colorCallback = o as TweenColorValue;
                    break;
                case "onupdatetarget":
                    tm.onupdatetarget = (GameObject) o;
                    break;
                case "onstart":
                    if (o is TweenCallback)
                        tm.onstart = o as TweenCallback;
                    else
                        tm.onstartmethod = (string) o;
                    break;
                case "onstarttarget":
                    tm.onstarttarget = (GameObject) o;
                    break;
                case "oncomplete":
                    if (o is TweenCallback)
                        tm.oncomplete = o as TweenCallback;
                    else
                        tm.oncompletemethod = (string) o;
                    break;
                case "oncompletetarget":
                    tm.oncompletetarget = (GameObject) o;
                    break;
                default:
                    arguments.Add(k, o);
                    break;
            }
        }
        tm.ParseArguments(arguments);
        tm.Start();
    }

    ////////////////////////////////////////////////
    // Non-static
    ////////////////////////////////////////////////

    void Update()
    {
        // Walks backwards because a tween can remove itself or others from running while it
        // updates. The Count check covers the case where an update removed several entries at
        // once.
        for (int i = running.Count - 1; i >= 0; i--)
        {
            if (running.Count > i)
            {
                try
                {
                    ((TweenBase) running[i]).Update();
                }
                catch (Exception)
                {
                    running.RemoveAt(i);
                }
            }
        }
    }

    private static float linear(float value)
    {
        return value;
    }

    private static float easeInOutQuad(float value)
    {
        // Input is 0..1. The first half is a quadratic ease in and the second half a mirrored ease
        // out, e.g. 0.25 gives 0.125 and 0.75 gives 0.875.
        value /= .5f;
        if (value < 1)
            return 0.5f * value * value;
        value--;
        return -0.5f * (value * (value - 2) - 1);
    }

    private static float easeOutBack(float value)
    {
        float num = 0f;
        float num2 = 1f;
        float num3 = 1.70158f;
        num2 -= num;
        value = (value / 1f) - 1f;
        // Overshoots past 1 near the end before settling, e.g. 0.8 gives about 1.09, then returns
        // exactly 1 at value 1.
        return ((((num2 * ((value * value) * (((num3 + 1f) * value) + num3))) + 1f) * num2) + num);
    }

    private static float easeInBounce(float value)
    {
        float num = 0f;
        float num2 = 1f;
        num2 -= num;
        float num3 = 1f;
        // Bounce-in is the bounce-out curve mirrored in time and value.
        return ((num2 - easeOutBounce(0f, num2, num3 - value)) + num);
    }

    private static float easeOutBounce(float start, float end, float value)
    {
        value /= 1f;
        end -= start;
        // Four parabolic segments split at 1/2.75, 2/2.75 and 2.5/2.75; each later bounce is lower
        // and ends at the full end value.
        if (value < (1.0f / 2.75f))
        {
            return ((end * ((7.5625f * value) * value)) + start);
        }
        if (value < (2.0f / 2.75f))
        {
            value -= 1.5f / 2.75f;
            return ((end * (((7.5625f * value) * value) + 0.75f)) + start);
        }
        if (value < (2.5 / 2.75))
        {
            value -= 2.25f / 2.75f;
            return ((end * (((7.5625f * value) * value) + 0.9375f)) + start);
        }
        value -= 2.625f / 2.75f;
        return ((end * (((7.5625f * value) * value) + 0.984375f)) + start);
    }

    private static float easeOutBounce(float value)
    {
        return easeOutBounce(0f, 1f, value);
    }

    private static float easeInElastic(float value)
    {
        float num = 0f;
        float num2 = 1f;
        num2 -= num;
        float num3 = 1f;
        float num4 = num3 * 0.3f;
        float num5 = 0f;
        float num6 = 0f;
        // The ends return exactly 0 and 1, because the oscillating formula does not reach them on
        // its own.
        if (value == 0.0f)
        {
            return num;
        }
        if ((value = value / num3) == 1.0f)
        {
            return (num + num2);
        }
        // With amplitude 0, the first branch always runs, so the phase is a quarter of the 0.3
        // period.
        if (num6 == 0.0f || num6 < Mathf.Abs(num2))
        {
            num6 = num2;
            num5 = num4 / 4f;
        }
        else
        {
            num5 = ((num4 / 6.2831855f) * Mathf.Asin(num2 / num6));
        }
        return -(num6 * Mathf.Pow(2f, 10f * (value -= 1f)) * Mathf.Sin(((value * num3) - num5) * 6.2831855f / num4)) +
               num;
    }

    private static float easeOutElastic(float value)
    {
        float num = 0f;
        float num2 = 1f;
        num2 -= num;
        float num3 = 1f;
        float num4 = num3 * 0.3f;
        float num5 = 0f;
        float num6 = 0f;
        if (value == 0.0f)
        {
            return num;
        }
        if ((value = value / num3) == 1.0f)
        {
            return num + num2;
        }
        if (num6 == 0.0f || num6 < Mathf.Abs(num2))
        {
            num6 = num2;
            num5 = num4 / 4f;
        }
        else
        {
            num5 = num4 / 6.2831855f * Mathf.Asin(num2 / num6);
        }
        return num6 * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value * num3 - num5) * 6.2831855f / num4) + num2 + num;
    }

    private static float easeInOutElastic(float value)
    {
        float num = 0f;
        float num2 = 1f;
        num2 -= num;
        float num3 = 1f;
        float num4 = num3 * 0.3f;
        float num5 = 0f;
        float num6 = 0f;
        if (value == 0.0f)
        {
            return num;
        }
        // Here value is scaled to 0..2, so the two halves meet at value 1, where the curve is
        // about 0.5.
        if ((value = value / (num3 / 2f)) == 2.0f)
        {
            return (num + num2);
        }
        if (num6 == 0.0f || num6 < Mathf.Abs(num2))
        {
            num6 = num2;
            num5 = num4 / 4f;
        }
        else
        {
            num5 = ((num4 / 6.2831855f) * Mathf.Asin(num2 / num6));
        }
        if (value < 1.0f)
        {
            return -0.5f *
                   (num6 * Mathf.Pow(2f, 10f * (value -= 1f)) * Mathf.Sin(((value * num3) - num5) * 6.2831855f / num4)) +
                   num;
        }
        return num6 * Mathf.Pow(2f, -10f * (value -= 1f)) * Mathf.Sin(((value * num3) - num5) * 6.2831855f / num4) * 0.5f +
               num2 + num;
    }

    ////////////////////////////////////////////////
    // Base
    ////////////////////////////////////////////////

    public abstract class TweenBase
    {
        public string name;

        public float time = .75f;

        public float delay;

        public Ease easetype;

        public Loop looptype;

        public bool isLocal = true;

        public GameObject onstarttarget;

        public GameObject onupdatetarget;

        public GameObject oncompletetarget;

        public string onstartmethod;

        public string onupdatemethod;

        public string oncompletemethod;

        public object target;

        [NonSerialized]
        public TweenEaseFunction ease;

        public AnimationCurve easeCurve;

        public TweenCallback onstart;

        public TweenCallback oncomplete;

        public TweenFloatValue floatCallback;

        public TweenVector3Value vector3Callback;

        public TweenColorValue colorCallback;

        protected Transform transform;

        protected bool reverse;

        protected float runningTime;

        protected float percentage;

        protected float easevalue;

        public abstract void ParseArguments(Hashtable args);

        protected abstract void Init();

        protected abstract void Apply();

        protected abstract object GetValue();

        protected TweenBase()
        {
        }

        /// <summary>
        /// Tweens are matched by the transform of the target, so a GameObject and its Component
        /// count as the same. A null name matches any tween, and a non-object target always gives
        /// false.
        /// </summary>
        public static bool IsRunning(object target, string name)
        {
            Transform transform = null;

            if (target is Component)
                transform = ((Component) target).transform;
            else if (target is GameObject)
                transform = ((GameObject) target).transform;

            if (transform == null)
                return false;

            for (int i = running.Count - 1; i >= 0; i--)
            {
                if (((TweenBase) running[i]).transform == transform)
                {
                    if (name == null || ((TweenBase) running[i]).name == name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static void Stop(object target, string name)
        {
            Transform transform = null;

            if (target is Component)
                transform = ((Component) target).transform;
            else if (target is GameObject)
                transform = ((GameObject) target).transform;

            if (transform == null)
                return;

            for (int i = running.Count - 1; i >= 0; i--)
            {
                if (((TweenBase) running[i]).transform == transform)
                {
                    if (name == null || ((TweenBase) running[i]).name == name)
                    {
                        running.RemoveAt(i);
                    }
                }
            }
        }

        public void Start()
        {
            if (target is Component)
                transform = ((Component) target).transform;
            else if (target is GameObject)
                transform = ((GameObject) target).transform;

            // Empty method names count as unset so the typed delegates can be used instead.
            if (onstartmethod == string.Empty)
                onstartmethod = null;
            if (onupdatemethod == string.Empty)
                onupdatemethod = null;
            if (oncompletemethod == string.Empty)
                oncompletemethod = null;
            if (easetype != Ease.none)
            {
                switch (easetype)
                {
                    case Ease.linear:
                        ease = linear;
                        break;
                    case Ease.easeInOutQuad:
                        ease = easeInOutQuad;
                        break;
                    case Ease.easeOutBack:
                        ease = easeOutBack;
                        break;
                    case Ease.easeInBounce:
                        ease = easeInBounce;
                        break;
                    case Ease.easeOutBounce:
                        ease = easeOutBounce;
                        break;
                    case Ease.easeInElastic:
                        ease = easeInElastic;
                        break;
                    case Ease.easeOutElastic:
                        ease = easeOutElastic;
                        break;
                    case Ease.easeInOutElastic:
                        ease = easeInOutElastic;
                        break;
                    default:
                        ease = linear;
                        break;
                }
            }

            // The delay is stored as a negative running time, e.g. delay 0.5 gives -0.5 and Update
            // counts it up to zero. With no delay, OnStart runs right away, before the tween is
            // added to running.
            runningTime = -delay;

            if (runningTime >= 0)
                OnStart();
            running.Add(this);

            // The first tween creates or finds one scene object named "Tween" whose component
            // drives every tween through Update. Later tweens reuse it.
            if (instance == null)
            {
                var go = GameObject.Find("Tween");
                if (go == null)
                    go = new GameObject("Tween");

                instance = go.GetComponent<Tween>();
                if (instance == null)
                    instance = go.AddComponent<Tween>();
            }
        }

        /// <summary>
        /// Init reads the current transform values, so it must run at the real start (after any
        /// delay) rather than when the tween is created.
        /// </summary>
        public void OnStart()
        {
            Init();
            if (transform != null)
            {
                // Remove other tweens.
                for (int i = running.Count - 1; i >= 0; i--)
                {
                    if (running[i] == this)
                        continue;
                    if (((TweenBase) running[i]).transform == null)
                        continue;
                    if (((TweenBase) running[i]).transform == transform &&
                        running[i].GetType() == GetType())
                    {
                        running.RemoveAt(i);
                    }
                }
            }

            if (onstartmethod != null)
                Callback(onstarttarget, onstartmethod);
            else if (onstart != null)
                onstart();
        }

        public void Stop()
        {
            running.Remove(this);
        }

        public void Update()
        {
            // A negative runningTime is the remaining start delay. OnStart runs only once it
            // crosses above zero; if the delay ends exactly on zero, the next frame takes the else
            // branch without calling OnStart.
            if (runningTime < 0)
            {
                runningTime += Time.deltaTime;
                if (runningTime > 0)
                {
                    runningTime = 0;
                    OnStart();
                }
            }
            else if (percentage >= 1f && !reverse || percentage <= 0f && reverse)
            {
                percentage = Mathf.Clamp01(percentage);

                easevalue = easeCurve != null ? easeCurve.Evaluate(percentage) : ease(percentage);
                Apply();
                if (onupdatemethod != null)
                    Callback(onupdatetarget, onupdatemethod);
                UpdateCallback();

                // Reset before the loop handling, so a loop or ping-pong pass starts counting from
                // zero on the next frame. For ping-pong this works because the reversed pass
                // computes 1 - runningTime / time, which begins at 1.
                runningTime = 0;

                if (looptype == Loop.loop)
                {
                    percentage = 0;
                }
                else if (looptype == Loop.pingpong)
                {
                    reverse = !reverse;
                }
                else
                {
                    Stop();
                }


                // Completion callbacks fire at the end of every pass, not only on the final stop,
                // so with loop or pingpong they repeat on each pass.
                if (oncompletemethod != null)
                    Callback(oncompletetarget, oncompletemethod);
                else if (oncomplete != null)
                    oncomplete();
            }
            else
            {
                easevalue = easeCurve != null ? easeCurve.Evaluate(percentage) : ease(percentage);
                Apply();
                if (onupdatemethod != null)
                    Callback(onupdatetarget, onupdatemethod);
                UpdateCallback();

                // Time advances after Apply, so each frame shows the percentage computed on the
                // previous frame and the first frame applies percentage 0 (or the last reversed
                // value).
                runningTime += Time.deltaTime;
                percentage = reverse ? 1 - runningTime / time : runningTime / time;
            }
        }

        /// <summary>
        /// SendMessage sends to onupdatetarget, onstarttarget or oncompletetarget when it is set,
        /// otherwise to the tween target. It uses DontRequireReceiver so a missing method is
        /// ignored.
        /// </summary>
        private void Callback(GameObject targetObject, string method)
        {
            if (targetObject != null)
                targetObject.SendMessage(method, GetValue(), SendMessageOptions.DontRequireReceiver);
            else if (target is GameObject)
                ((GameObject) target).SendMessage(method, GetValue(), SendMessageOptions.DontRequireReceiver);
            else if (target is Component)
                ((Component) target).SendMessage(method, GetValue(), SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Only the first typed update callback that is set gets called, and its type must match
        /// GetValue: float for value and opacity, Vector3 for move, rotate and scale. A mismatched
        /// cast throws, and Update then drops the tween.
        /// </summary>
        private void UpdateCallback()
        {
            if (floatCallback != null)
                floatCallback((float) GetValue());
            else if (vector3Callback != null)
                vector3Callback((Vector3) GetValue());
            else if (colorCallback != null)
                colorCallback((Color) GetValue());
        }
    }

    ////////////////////////////////////////////////
    // Move
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenMove : TweenBase
    {
        public Vector3 start;
        public Vector3 end;
        public Vector3 amount;
        public Transform startTransform;
        public Transform endTransform;

        public bool startx;
        public bool starty;
        public bool startz;

        public bool endx;
        public bool endy;
        public bool endz;

        public bool useAmount;

        private Vector3 value;

        public override void ParseArguments(Hashtable args)
        {
            string method = (string) args["method"];
            switch (method)
            {
                case "from":
                    if (args.Contains("position"))
                    {
                        if (args["position"] is Transform)
                            startTransform = (Transform) args["position"];
                        else
                            start = (Vector3) args["position"];
                        startx = starty = startz = true;
                    }
                    if (args.Contains("x"))
                    {
                        start.x = (float) args["x"];
                        startx = true;
                    }
                    if (args.Contains("y"))
                    {
                        start.y = (float) args["y"];
                        starty = true;
                    }
                    if (args.Contains("z"))
                    {
                        start.z = (float) args["z"];
                        startz = true;
                    }
                    break;
                case "to":
                    if (args.Contains("position"))
                    {
                        if (args["position"] is Transform)
                            endTransform = (Transform) args["position"];
                        else
                            end = (Vector3) args["position"];
                        endx = endy = endz = true;
                    }
                    if (args.Contains("x"))
                    {
                        end.x = (float) args["x"];
                        endx = true;
                    }
                    if (args.Contains("y"))
                    {
                        end.y = (float) args["y"];
                        endy = true;
                    }
                    if (args.Contains("z"))
                    {
                        end.z = (float) args["z"];
                        endz = true;
                    }
                    break;
                case "add":
                    useAmount = true;
                    if (args.Contains("amount"))
                    {
                        amount = (Vector3) args["amount"];
                    }
                    else
                    {
                        amount = Vector3.zero;
                        if (args.Contains("x"))
                        {
                            amount.x = (float) args["x"];
                        }
                        if (args.Contains("y"))
                        {
                            amount.y = (float) args["y"];
                        }
                        if (args.Contains("z"))
                        {
                            amount.z = (float) args["z"];
                        }
                    }
                    break;
            }
        }

        protected override void Init()
        {
            // Axes that were not given fall back to the current position, so a "to" with only x
            // moves along x alone and a "from" with only y starts from the current x and z.
            var current = isLocal ? transform.localPosition : transform.position;
            if (startTransform != null)
                start = isLocal ? startTransform.localPosition : startTransform.position;
            if (endTransform != null)
                end = isLocal ? endTransform.localPosition : endTransform.position;
            if (!startx)
                start.x = current.x;
            if (!starty)
                start.y = current.y;
            if (!startz)
                start.z = current.z;

            if (useAmount)
            {
                // For "add", the end is relative to the start as it is at the moment the tween
                // begins, not when it was created.
                end = start + amount;
            }
            else
            {
                if (!endx)
                    end.x = current.x;
                if (!endy)
                    end.y = current.y;
                if (!endz)
                    end.z = current.z;
            }
        }

        protected override void Apply()
        {
            value = start + (end - start) * easevalue;
            if (isLocal)
                transform.localPosition = value;
            else
                transform.position = value;
        }

        protected override object GetValue()
        {
            return value;
        }
    }

    ////////////////////////////////////////////////
    // Opacity
    ////////////////////////////////////////////////
    [Serializable]
    public class TweenOpacity : TweenBase
    {
        public bool useStart = true;
        public bool useEnd = true;
        public float start;
        public float end;
        public bool activate;
        public bool recursively;
        private float value;

        public override void ParseArguments(Hashtable args)
        {
            if (args.ContainsKey("activate"))
                activate = (bool) args["activate"];
            if(!args.ContainsKey("from"))
                useStart = false;
            else 
                start = (float) args["from"];

            if(!args.ContainsKey("to"))
                useEnd = false;
            else 
                end = (float) args["to"];

            if (args.Contains("callback"))
                floatCallback = (TweenFloatValue) args["callback"];

            if (args.Contains("recursively"))
                recursively = (bool)args["recursively"];
        }

        protected override void Init()
        {
            // With no "from" or "to", that end takes the target's current opacity. The target must
            // be a GKBase.
            if (!useStart)
                start = ((GKBase)target).opacity;
            if (!useEnd)
                end = ((GKBase)target).opacity;

            // With activate set, an inactive object that is fading toward a nonzero opacity is
            // shown again and starts from 0, so it fades in rather than popping in.
            if (!((GKBase)target).gameObject.activeSelf && end != 0 && activate)
            {
                start = 0;
                if (recursively)
                    ((GKBase)target).gameObject.SetActive(true);
                else 
                    ((GKBase)target).gameObject.SetActive(true);
            }

            if (recursively)
                ((GKBase)target).UpdateOpacityRecursively(start);
            else
                ((GKBase)target).opacity = start;
        }

        protected override void Apply()
        {
            value = start + (end - start) * easevalue;

            if (recursively)
                ((GKBase)target).UpdateOpacityRecursively(value);
            else
                ((GKBase)target).opacity = value;

            // With activate set, the object is turned off once a fade to 0 actually reaches 0.
            if (activate && value == 0 && end == 0)
            {
                if (recursively)
                    ((GKBase)target).gameObject.SetActive(false);
                else 
                    ((GKBase)target).gameObject.SetActive(false);
            }
        }

        protected override object GetValue()
        {
            return value;
        }
    }

    ////////////////////////////////////////////////
    // Rotate
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenRotate : TweenBase
    {
        public Vector3 start;
        public Vector3 end;
        public Vector3 st;
        public Vector3 en;
        public Vector3 amount;
        public Transform startTransform;
        public Transform endTransform;
        public string method;

        public bool startx;
        public bool starty;
        public bool startz;

        public bool endx;
        public bool endy;
        public bool endz;

        public bool useAmount;

        private Vector3 value;

        public override void ParseArguments(Hashtable args)
        {
            method = (string) args["method"];
            switch (method)
            {
                case "from":
                    if (args.Contains("rotation"))
                    {
                        if (args["rotation"] is Transform)
                            startTransform = (Transform) args["rotation"];
                        else
                            start = (Vector3) args["rotation"];
                        startx = starty = startz = true;
                    }
                    if (args.Contains("x"))
                    {
                        start.x = (float) args["x"];
                        startx = true;
                    }
                    if (args.Contains("y"))
                    {
                        start.y = (float) args["y"];
                        starty = true;
                    }
                    if (args.Contains("z"))
                    {
                        start.z = (float) args["z"];
                        startz = true;
                    }
                    break;
                case "to":
                    if (args.Contains("rotation"))
                    {
                        if (args["rotation"] is Transform)
                            endTransform = (Transform) args["rotation"];
                        else
                            end = (Vector3) args["rotation"];
                        endx = endy = endz = true;
                    }
                    if (args.Contains("x"))
                    {
                        end.x = (float) args["x"];
                        endx = true;
                    }
                    if (args.Contains("y"))
                    {
                        end.y = (float) args["y"];
                        endy = true;
                    }
                    if (args.Contains("z"))
                    {
                        end.z = (float) args["z"];
                        endz = true;
                    }
                    break;
                case "add":
                    useAmount = true;
                    if (args.Contains("amount"))
                    {
                        amount = (Vector3) args["amount"];
                    }
                    else
                    {
                        amount = Vector3.zero;
                        if (args.Contains("x"))
                        {
                            amount.x = (float) args["x"];
                        }
                        if (args.Contains("y"))
                        {
                            amount.y = (float) args["y"];
                        }
                        if (args.Contains("z"))
                        {
                            amount.z = (float) args["z"];
                        }
                    }
                    break;
            }
        }

        protected override void Init()
        {
            var current = isLocal ? transform.localEulerAngles : transform.eulerAngles;
            if (startTransform != null)
                start = isLocal ? startTransform.localEulerAngles : startTransform.eulerAngles;
            if (endTransform != null)
                end = isLocal ? endTransform.localEulerAngles : endTransform.eulerAngles;

            if (!startx)
                start.x = current.x;
            if (!starty)
                start.y = current.y;
            if (!startz)
                start.z = current.z;

            if (useAmount)
            {
                end = start + amount;
            }
            else
            {
                if (!endx)
                    end.x = current.x;
                if (!endy)
                    end.y = current.y;
                if (!endz)
                    end.z = current.z;
            }
            // The interpolation works on copies, so start and end stay the values that were worked
            // out before the wrap shift.
            st = start;
            en = end;
            // Euler angles wrap at 360, so each axis may shift one end by -360 to take the shorter
            // way round. Example: st.x 350 and en.x 10 give distances 340, 20 and 700, so st.x
            // becomes -10 and the tween turns 20 degrees, not 340. "add" skips this and keeps the
            // full amount.
            if ((method == "to") || (method == "from"))
            {
                var xdist = Mathf.Abs(st.x - en.x);
                var xdist2 = Mathf.Abs((st.x - 360) - en.x);
                var xdist3 = Mathf.Abs((st.x) - (en.x - 360));

                if ((xdist2 < xdist) && (xdist2 < xdist3))
                {
                    st.x -= 360f;
                }
                else if ((xdist3 < xdist) && (xdist3 < xdist2))
                {
                    en.x -= 360f;
                }

                var ydist = Mathf.Abs((st.y) - (en.y));
                var ydist2 = Mathf.Abs((st.y - 360f) - (en.y));
                var ydist3 = Mathf.Abs((st.y) - (en.y - 360f));

                if ((ydist2 < ydist) && (ydist2 < ydist3))
                {
                    st.y -= 360f;
                }
                else if ((ydist3 < ydist) && (ydist3 < ydist2))
                {
                    en.y -= 360f;
                }

                var zdist = Mathf.Abs((st.z) - (en.z));
                var zdist2 = Mathf.Abs((st.z - 360f) - (en.z));
                var zdist3 = Mathf.Abs((st.z) - (en.z - 360f));

                if ((zdist2 < zdist) && (zdist2 < zdist3))
                {
                    st.z -= 360f;
                }
                else if ((zdist3 < zdist) && (zdist3 < zdist2))
                {
                    en.z -= 360f;
                }
            }
        }

        protected override void Apply()
        {
            value = st + (en - st) * easevalue;
            if (isLocal)
                transform.localEulerAngles = value;
            else
                transform.eulerAngles = value;
        }

        protected override object GetValue()
        {
            return value;
        }
    }

    ////////////////////////////////////////////////
    // Scale
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenScale : TweenBase
    {
        public Vector3 start;
        public Vector3 end;
        public Vector3 amount;
        public Transform startTransform;
        public Transform endTransform;

        public bool startx;
        public bool starty;
        public bool startz;

        public bool endx;
        public bool endy;
        public bool endz;

        public bool useAmount;

        private Vector3 value;

        public override void ParseArguments(Hashtable args)
        {
            string method = (string) args["method"];
            switch (method)
            {
                case "from":
                    if (args.Contains("scale"))
                    {
                        if (args["scale"] is Transform)
                            startTransform = (Transform) args["scale"];
                        else
                            start = (Vector3) args["scale"];
                        startx = starty = startz = true;
                    }
                    if (args.Contains("x"))
                    {
                        start.x = (float) args["x"];
                        startx = true;
                    }
                    if (args.Contains("y"))
                    {
                        start.y = (float) args["y"];
                        starty = true;
                    }
                    if (args.Contains("z"))
                    {
                        start.z = (float) args["z"];
                        startz = true;
                    }
                    break;
                case "to":
                    if (args.Contains("scale"))
                    {
                        if (args["scale"] is Transform)
                            endTransform = (Transform) args["scale"];
                        else
                            end = (Vector3) args["scale"];
                        endx = endy = endz = true;
                    }
                    if (args.Contains("x"))
                    {
                        end.x = (float) args["x"];
                        endx = true;
                    }
                    if (args.Contains("y"))
                    {
                        end.y = (float) args["y"];
                        endy = true;
                    }
                    if (args.Contains("z"))
                    {
                        end.z = (float) args["z"];
                        endz = true;
                    }
                    break;
                case "add":
                    useAmount = true;
                    if (args.Contains("amount"))
                    {
                        amount = (Vector3) args["amount"];
                    }
                    else
                    {
                        amount = Vector3.zero;
                        if (args.Contains("x"))
                        {
                            amount.x = (float) args["x"];
                        }
                        if (args.Contains("y"))
                        {
                            amount.y = (float) args["y"];
                        }
                        if (args.Contains("z"))
                        {
                            amount.z = (float) args["z"];
                        }
                    }
                    break;
            }
        }

        protected override void Init()
        {
            // Scale always works in local scale, so the islocal flag has no effect here.
            var current = transform.localScale;
            if (startTransform != null)
                start = startTransform.localScale;
            if (endTransform != null)
                end = endTransform.localScale;

            if (!startx)
                start.x = current.x;
            if (!starty)
                start.y = current.y;
            if (!startz)
                start.z = current.z;

            if (useAmount)
            {
                end = start + amount;
            }
            else
            {
                if (!endx)
                    end.x = current.x;
                if (!endy)
                    end.y = current.y;
                if (!endz)
                    end.z = current.z;
            }
        }

        protected override void Apply()
        {
            value = start + (end - start) * easevalue;
            transform.localScale = value;
        }

        protected override object GetValue()
        {
            return value;
        }
    }

    ////////////////////////////////////////////////
    // Value
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenValue : TweenBase
    {
        public float start;
        public float end;
        private float value;

        public override void ParseArguments(Hashtable args)
        {
            // "from" and "to" are both required. Without them the unboxing cast throws.
            start = (float) args["from"];
            end = (float) args["to"];
            if (args.Contains("callback"))
                floatCallback = (TweenFloatValue) args["callback"];
        }

        /// <summary>
        /// Nothing to capture, since the range is fixed by the arguments.
        /// </summary>
        protected override void Init()
        {
        }

        protected override void Apply()
        {
            value = start + (end - start) * easevalue;
        }

        protected override object GetValue()
        {
            return value;
        }
    }
}
