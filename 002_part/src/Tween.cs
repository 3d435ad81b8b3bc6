/*
 * Animates values over time: position, rotation, scale, an opacity or a bare float, each handled
 * by a subclass of Base. A tween is built in one of two ways. The kit-style static calls pass
 * name/value pairs through StartTween, which fills the tween and calls ParseArguments. Chained
 * calls set fields and then need Start(). Start adds the tween to the static running list and
 * makes sure one Tween component exists; that component's Update ticks every running tween each
 * frame. A tween waits out its delay, captures its start values in OnStart/Init, then on each Step
 * eases its progress, writes the value with Apply and runs its callbacks, until it completes,
 * loops, reverses or is stopped.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// The component keeps no state of its own per tween; all tween state lives in the Base objects
/// held by the static lists, and its Update only drives them.
/// </summary>
public class Tween : MonoBehaviour
{
    // The order of the first nine names is the kit's; the rest follow, so stored values keep their meaning.
    public enum EaseType
    {
        /// <summary>
        /// None leaves the tween's ease delegate as it is, because Start only calls EaseFunction
        /// when easetype is not None.
        /// </summary>
        None = 0,
        linear,
        easeInOutQuad,
        easeOutBack,
        easeInBounce,
        easeOutBounce,
        easeInElastic,
        easeOutElastic,
        easeInOutElastic,
        /// <summary>
        /// Maps to Ease.linear just like lowercase linear, because EaseFunction special-cases it:
        /// no Ease method carries this name.
        /// </summary>
        Linear,
        easeInQuad,
        easeOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInQuart,
        easeOutQuart,
        easeInOutQuart,
        easeInQuint,
        easeOutQuint,
        easeInOutQuint,
        easeInSine,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeInOutExpo,
        easeInCirc,
        easeOutCirc,
        easeInOutCirc,
        easeInBack,
        easeInOutBack,
        easeInOutBounce,
    }

    /// <summary>
    /// Start turns loop into the loop flag and pingpong into both the loop and pingpong flags; none
    /// leaves those flags as SetLoop or SetPingPong set them.
    /// </summary>
    public enum Loop
    {
        none = 0,
        loop,
        pingpong
    }

    /// <summary>
    /// The single driver component, found or created by the first Base.Start, whose Update advances
    /// every tween.
    /// </summary>
    private static Tween instance;
    /// <summary>
    /// Holds Base objects from Start until they complete or are stopped, delayed and paused ones
    /// included; static, so every scene shares it.
    /// </summary>
    public static ArrayList running = new ArrayList();
    public static ArrayList paused = new ArrayList();

    ////////////////////////////////////////////////
    // Static
    ////////////////////////////////////////////////

    public static void ValueTo(params object[] args)
    {
        // Kit-style value tween: TweenValue.ParseArguments unboxes "from" and "to" as floats, so
        // both must be given.
        StartTween(new TweenValue(), "to", args);
    }

    public static void MoveTo(params object[] args)
    {
        StartTween(new TweenMove(), "to", args);
    }

    /// <summary>
    /// "from" sets the start and lets the end fall back to the current value in Init, so the object
    /// jumps to the given value when it begins and returns to where it was.
    /// </summary>
    public static void MoveFrom(params object[] args)
    {
        StartTween(new TweenMove(), "from", args);
    }

    public static void MoveAdd(params object[] args)
    {
        // "add" moves by an offset from wherever the object is when the tween begins, e.g.
        // "amount" (0,2,0) from (1,0,0) ends at (1,2,0).
        StartTween(new TweenMove(), "add", args);
    }

    public static void RotateTo(params object[] args)
    {
        // TweenRotate turns each axis the shorter way round unless the method is "add".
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

    /// <summary>
    /// ScaleFrom starts at the given scale and grows or shrinks back to the current localScale.
    /// </summary>
    public static void ScaleFrom(params object[] args)
    {
        StartTween(new TweenScale(), "from", args);
    }

    /// <summary>
    /// TweenOpacity ignores the method name, so only whether "from" and "to" appear among the
    /// arguments decides its two ends; the target must cast to GKBase.
    /// </summary>
    public static void OpacityTo(params object[] args)
    {
        StartTween(new TweenOpacity(), "to", args);
    }

    public static void OpacityFrom(params object[] args)
    {
        StartTween(new TweenOpacity(), "from", args);
    }

    ////////////////////////////////////////////////
    // Chained tweens: nothing runs until Start()
    ////////////////////////////////////////////////

    /// <summary>
    /// A float from 0 to 1 unless From and To say otherwise.
    /// </summary>
    public static TweenValue Value(float time, float delay = 0)
    {
        // start keeps its default of 0, so this runs 0 to 1 until To or From change it.
        return new TweenValue { time = time, delay = delay, end = 1 };
    }

    /// <summary>
    /// Calls the action once, after time seconds.
    /// </summary>
    public static Base Delay(float time, Action action)
    {
        // The tween has no target, so only its completion matters; like every chained tween it
        // waits for Start(), and the action runs on the first frame after time seconds have
        // passed.
        return Value(time).OnComplete(action);
    }

    public static TweenMove Move(object target, float time, float delay = 0)
    {
        // Start later resolves transform from a Component or GameObject target; a chained tween
        // leaves replace false, so it does not stop other moves on the same transform.
        return new TweenMove { target = target, time = time, delay = delay };
    }

    public static TweenScale Scale(object target, float time, float delay = 0)
    {
        return new TweenScale { target = target, time = time, delay = delay };
    }

    public static TweenRotate Rotate(object target, float time, float delay = 0)
    {
        return new TweenRotate { target = target, time = time, delay = delay };
    }

    /// <summary>
    /// Stopping runs OnStop and OnFinal, never OnComplete. A null tag matches any tween.
    /// </summary>
    public static void Stop(object target, string tag)
    {
        // Each walks a copy of running, so each Stop removing itself from the list does not upset
        // the walk.
        Each(t => t.Matches(target, tag), t => t.Stop());
    }

    public static void Stop(object target)
    {
        Stop(target, null);
    }

    /// <summary>
    /// Stops every tween that carries one of the tags.
    /// </summary>
    public static void Stop(params string[] tags)
    {
        // A tween with no tags matches none of them, since HasTag is false when tags is null.
        Each(t => tags.Any(t.HasTag), t => t.Stop());
    }

    public static void StopAll()
    {
        // Clears the lists without calling Stop, so no onstop or onfinal runs; the tweens simply
        // stop receiving Update.
        paused.Clear();
        running.Clear();
    }

    /// <summary>
    /// Started tweens count until they end or stop, paused or still waiting out their delay too.
    /// </summary>
    public static bool IsRunning(object target, string tag)
    {
        // A null target returns false, because Matches rejects a null object.
        return running.Cast<Base>().Any(t => t.Matches(target, tag));
    }

    public static bool IsRunning(object target)
    {
        return IsRunning(target, null);
    }

    public static bool IsRunning(string[] tags)
    {
        return running.Cast<Base>().Any(t => tags.Any(t.HasTag));
    }

    public static void Pause(object target)
    {
        // Only sets the flag; the tween stays in running, so IsRunning still reports it, and
        // Update leaves its time and any delay untouched.
        Each(t => t.Matches(target, null), t => t.Pause());
    }

    public static void Pause(string tag)
    {
        Each(t => t.HasTag(tag), t => t.Pause());
    }

    public static void Unpause(object target)
    {
        Each(t => t.Matches(target, null), t => t.Unpause());
    }

    public static void Unpause(string tag)
    {
        Each(t => t.HasTag(tag), t => t.Unpause());
    }

    public static void Iterate(object target, Action<Base> action)
    {
        // Hands each tween on the target, whatever its tags, to the action, which may stop or
        // change it during the walk.
        Each(t => t.Matches(target, null), action);
    }

    public static void Finish(object target, string tag)
    {
        // A null tag finishes every tween on the target, so each one jumps to its end and runs its
        // completion callbacks.
        Each(t => t.Matches(target, tag), t => t.Finish());
    }

    static void Each(Func<Base, bool> match, Action<Base> action)
    {
        // ToArray takes a snapshot, so actions that remove tweens from running or start new ones
        // do not disturb this loop.
        foreach (Base t in running.ToArray())
            if (match(t))
                action(t);
    }

    static Func<float, float> EaseFunction(EaseType type)
    {
        // Every name but None and Linear is the name of its function in Ease.
        var name = type == EaseType.None || type == EaseType.Linear ? "linear" : type.ToString();
        // The delegate binds to the static Ease method of that name whose signature is float to
        // float, which picks the one-argument easeOutBounce among its overloads.
        return (Func<float, float>) Delegate.CreateDelegate(typeof(Func<float, float>), typeof(Ease), name);
    }

    public static void StartTween(Base tm, string method, object[] args)
    {
        // With no arguments nothing is created or started.
        if (args.Length == 0)
            return;
        var j = 0;
        // The target is optional; when the first argument is a GameObject or Component, the pairs
        // begin at index 1.
        if (args[0] is GameObject || args[0] is Component)
        {
            tm.target = args[0];
            j = 1;
        }
        // The default curve is easeInOutQuad. Choosing an EaseType value in Start replaces it; a
        // TweenEaseFunction replaces it directly. When an AnimationCurve is given, it wins over
        // both during Update. A kit tween replaces the one of its kind on its transform when it
        // begins.
        tm.ease = Ease.easeInOutQuad;
        tm.easetype = EaseType.None;
        tm.replace = true;
        // "method" travels in the table so the subclass's ParseArguments can tell "to", "from" and
        // "add" apart.
        Hashtable arguments = new Hashtable((args.Length - j) / 2);
        arguments["method"] = method;
        // Pairs are read as key, value; a trailing key with no value is skipped. Example: (go,
        // "time", 1, "x", 5) gives j = 1 and reads the pairs at indexes 1 and 3.
        for (int i = j; i < args.Length - 1; i += 2)
        {
            // Keys must be strings, or the cast throws.
            var k = (string) args[i];
            object o = args[i + 1];
            // Numeric literals are turned into float so the later (float) casts accept ints and
            // doubles, e.g. "time", 2 becomes 2f. Enum values such as Loop and EaseType are left as
            // they are.
            if (o is int)
                o = (float) (int) o;
            else if (o is double)
                o = (float) (double) o;
            // Keys known to Base are written straight to its fields, where a repeated key makes
            // the later one win; any other key goes to the table, where Hashtable.Add throws on a
            // repeated key.
            switch (k)
            {
                case "name":
                    // A kit name becomes the tween's single tag, so Stop(tag) and Pause(tag) can
                    // find it.
                    tm.Tags((string) o);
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
                        tm.ease = ((TweenEaseFunction) o).Invoke;
                    else
                        tm.easetype = (EaseType) o;
                    break;
                case "onupdate":
                    // A string is sent with SendMessage on each step; the delegate types become
                    // the typed value callbacks; any other type is ignored.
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
                    // The cast throws unless the value is a GameObject; a null value leaves the
                    // target null, so Callback falls back to the tween's own target.
                    tm.onupdatetarget = (GameObject) o;
                    break;
                case "onstart":
                    // A method name wins over the delegate in OnStart if both end up set, since
                    // the two are stored in different fields.
                    if (o is TweenCallback)
                        tm.onstart = ((TweenCallback) o).Invoke;
                    else
                        tm.onstartmethod = (string) o;
                    break;
                case "onstarttarget":
                    tm.onstarttarget = (GameObject) o;
                    break;
                case "oncomplete":
                    if (o is TweenCallback)
                        tm.oncomplete = ((TweenCallback) o).Invoke;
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
        // ParseArguments must come before Start, because Start may run OnStart and Init at once,
        // and both rely on the parsed fields.
        tm.ParseArguments(arguments);
        tm.Start();
    }

    ////////////////////////////////////////////////
    // Non-static
    ////////////////////////////////////////////////

    void Update()
    {
        // Walks a copy because a tween can stop itself or others, or start new ones, while it
        // updates.
        foreach (Base tween in running.ToArray())
        {
            // A tween whose Update throws is dropped from running without onstop or onfinal; the
            // exception is swallowed and the other tweens still update.
            try
            {
                tween.Update();
            }
            catch (Exception)
            {
                running.Remove(tween);
            }
        }
    }

    ////////////////////////////////////////////////
    // Easing: progress 0..1 to eased 0..1
    ////////////////////////////////////////////////

    public static class Ease
    {
        /// <summary>
        /// Used for None and both linear names; the progress is returned as it is.
        /// </summary>
        public static float linear(float value)
        {
            return value;
        }

        /// <summary>
        /// Progress is doubled so each half is its own quadratic: 0.25 gives 0.5 and so 0.125,
        /// while 0.75 gives 1.5, then 0.5 after value--, and so 0.875.
        /// </summary>
        public static float easeInOutQuad(float value)
        {
            value /= .5f;
            if (value < 1)
                return 0.5f * value * value;
            value--;
            return -0.5f * (value * (value - 2) - 1);
        }

        /// <summary>
        /// With start 0 and change 1 this is v*v*((overshoot+1)*v+overshoot)+1 with v = value-1: 0
        /// maps to 0 and 1 to 1, and 0.8 gives about 1.0465, going past the end before settling.
        /// </summary>
        public static float easeOutBack(float value)
        {
            float start = 0f;
            float change = 1f;
            float overshoot = 1.70158f;
            change -= start;
            value = value - 1f;
            return ((((change * ((value * value) * (((overshoot + 1f) * value) + overshoot))) + 1f) * change) + start);
        }

        /// <summary>
        /// The mirror of easeOutBounce: the result is 1 minus the bounce of the remaining progress,
        /// so the bounces come at the start.
        /// </summary>
        public static float easeInBounce(float value)
        {
            float start = 0f;
            float change = 1f;
            change -= start;
            float duration = 1f;
            return ((change - easeOutBounce(0f, change, duration - value)) + start);
        }

        /// <summary>
        /// The progress picks one of four segments by its thresholds, and each segment is a
        /// parabola scaled by end minus start and then added to start; e.g. 0.2 falls in the first
        /// and gives 7.5625 * 0.04 = 0.3025.
        /// </summary>
        public static float easeOutBounce(float start, float end, float value)
        {
            end -= start;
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

        /// <summary>
        /// The one-argument form is the one that EaseFunction can bind by name.
        /// </summary>
        public static float easeOutBounce(float value)
        {
            return easeOutBounce(0f, 1f, value);
        }

        /// <summary>
        /// Returns exactly 0 and 1 at the ends; in between the result swings around 0 with a
        /// growing size, dipping below 0 before it jumps to the end.
        /// </summary>
        public static float easeInElastic(float value)
        {
            float start = 0f;
            float change = 1f;
            change -= start;
            float duration = 1f;
            float period = duration * 0.3f;
            float phase = 0f;
            float amplitude = 0f;
            if (value == 0.0f)
            {
                return start;
            }
            if ((value = value / duration) == 1.0f)
            {
                return (start + change);
            }
            if (amplitude == 0.0f || amplitude < Mathf.Abs(change))
            {
                amplitude = change;
                phase = period / 4f;
            }
            else
            {
                phase = ((period / 6.2831855f) * Mathf.Asin(change / amplitude));
            }
            return -(amplitude * Mathf.Pow(2f, 10f * (value -= 1f)) * Mathf.Sin(((value * duration) - phase) * 6.2831855f / period)) +
                   start;
        }

        /// <summary>
        /// Returns exactly 0 and 1 at the ends; in between it passes beyond 1 and swings around it
        /// with a shrinking size.
        /// </summary>
        public static float easeOutElastic(float value)
        {
            float start = 0f;
            float change = 1f;
            change -= start;
            float duration = 1f;
            float period = duration * 0.3f;
            float phase = 0f;
            float amplitude = 0f;
            if (value == 0.0f)
            {
                return start;
            }
            if ((value = value / duration) == 1.0f)
            {
                return start + change;
            }
            if (amplitude == 0.0f || amplitude < Mathf.Abs(change))
            {
                amplitude = change;
                phase = period / 4f;
            }
            else
            {
                phase = period / 6.2831855f * Mathf.Asin(change / amplitude);
            }
            return amplitude * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value * duration - phase) * 6.2831855f / period) + change + start;
        }

        /// <summary>
        /// Progress is doubled, so 2 marks the end: the first half is an elastic ease-in scaled by
        /// half, and the second an elastic ease-out.
        /// </summary>
        public static float easeInOutElastic(float value)
        {
            float start = 0f;
            float change = 1f;
            change -= start;
            float duration = 1f;
            float period = duration * 0.3f;
            float phase = 0f;
            float amplitude = 0f;
            if (value == 0.0f)
            {
                return start;
            }
            if ((value = value / (duration / 2f)) == 2.0f)
            {
                return (start + change);
            }
            if (amplitude == 0.0f || amplitude < Mathf.Abs(change))
            {
                amplitude = change;
                phase = period / 4f;
            }
            else
            {
                phase = ((period / 6.2831855f) * Mathf.Asin(change / amplitude));
            }
            if (value < 1.0f)
            {
                return -0.5f *
                       (amplitude * Mathf.Pow(2f, 10f * (value -= 1f)) * Mathf.Sin(((value * duration) - phase) * 6.2831855f / period)) +
                       start;
            }
            return amplitude * Mathf.Pow(2f, -10f * (value -= 1f)) * Mathf.Sin(((value * duration) - phase) * 6.2831855f / period) * 0.5f +
                   change + start;
        }

        public static float easeInQuad(float value)
        {
            return value * value;
        }

        /// <summary>
        /// For example 0.5 gives 0.75.
        /// </summary>
        public static float easeOutQuad(float value)
        {
            return value * (2 - value);
        }

        public static float easeInCubic(float value)
        {
            return value * value * value;
        }

        public static float easeOutCubic(float value)
        {
            value--;
            return value * value * value + 1;
        }

        /// <summary>
        /// Each half is a scaled cubic and both meet at 0.5; e.g. 0.25 gives 0.0625 and 0.75 gives
        /// 1 - 0.125/2 = 0.9375.
        /// </summary>
        public static float easeInOutCubic(float value)
        {
            return value < .5f ? 4 * value * value * value : 1 - easeInCubic(2 - 2 * value) / 2;
        }

        public static float easeInQuart(float value)
        {
            return value * value * value * value;
        }

        public static float easeOutQuart(float value)
        {
            return 1 - easeInQuart(1 - value);
        }

        public static float easeInOutQuart(float value)
        {
            // 8 times value to the fourth gives exactly 0.5 at 0.5, where the mirrored second half
            // begins.
            return value < .5f ? 8 * easeInQuart(value) : 1 - easeInQuart(2 - 2 * value) / 2;
        }

        public static float easeInQuint(float value)
        {
            return value * value * value * value * value;
        }

        public static float easeOutQuint(float value)
        {
            return 1 - easeInQuint(1 - value);
        }

        public static float easeInOutQuint(float value)
        {
            // 16 times value to the fifth gives exactly 0.5 at 0.5, where the mirrored second half
            // begins.
            return value < .5f ? 16 * easeInQuint(value) : 1 - easeInQuint(2 - 2 * value) / 2;
        }

        public static float easeInSine(float value)
        {
            return 1 - Mathf.Cos(value * Mathf.PI / 2);
        }

        public static float easeOutSine(float value)
        {
            return Mathf.Sin(value * Mathf.PI / 2);
        }

        public static float easeInOutSine(float value)
        {
            return (1 - Mathf.Cos(value * Mathf.PI)) / 2;
        }

        // The exponential curves are pinned to 0 and 1 at the ends, which the formula only nears.
        public static float easeInExpo(float value)
        {
            // Example: 0.5 gives 2 to the power -5, that is 0.03125.
            return value <= 0 ? 0 : Mathf.Pow(2, 10 * (value - 1));
        }

        public static float easeOutExpo(float value)
        {
            // Example: 0.5 gives 1 - 1/32 = 0.96875.
            return value >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * value);
        }

        public static float easeInOutExpo(float value)
        {
            return value < .5f ? easeInExpo(2 * value) / 2 : 1 - easeInExpo(2 - 2 * value) / 2;
        }

        public static float easeInCirc(float value)
        {
            // A quarter circle; Mathf.Sqrt of a negative yields NaN, so a progress beyond 1 in
            // size gives NaN.
            return 1 - Mathf.Sqrt(1 - value * value);
        }

        public static float easeOutCirc(float value)
        {
            return 1 - easeInCirc(1 - value);
        }

        public static float easeInOutCirc(float value)
        {
            return value < .5f ? easeInCirc(2 * value) / 2 : 1 - easeInCirc(2 - 2 * value) / 2;
        }

        public static float easeInBack(float value)
        {
            // Dips below 0 at the start, the mirror of easeOutBack.
            return 1 - easeOutBack(1 - value);
        }

        public static float easeInOutBack(float value)
        {
            // Each half is a halved easeInBack, so the tween dips below 0 near the start and goes
            // past 1 near the end.
            return value < .5f ? easeInBack(2 * value) / 2 : 1 - easeInBack(2 - 2 * value) / 2;
        }

        public static float easeInOutBounce(float value)
        {
            // The first half bounces up to 0.5 and the mirrored second half bounces on to 1.
            return value < .5f ? easeInBounce(2 * value) / 2 : 1 - easeInBounce(2 - 2 * value) / 2;
        }
    }

    ////////////////////////////////////////////////
    // Base
    ////////////////////////////////////////////////

    /// <summary>
    /// Inside a tween class the names Ease, Loop and Time are its members, so the easing class,
    /// the Loop enum and the engine clock are written Tween.Ease, Tween.Loop and UnityEngine.Time.
    /// </summary>
    public abstract class Base
    {
        /// <summary>
        /// Tags set by Tags() or the kit "name"; with null, only queries that pass a null tag can
        /// match.
        /// </summary>
        public string[] tags;

        /// <summary>
        /// Length of one pass in seconds; 0 or less makes a pass end after a single frame.
        /// </summary>
        public float time = .75f;

        /// <summary>
        /// Seconds to wait; Start reads it only once, when it turns it into a negative runningTime.
        /// </summary>
        public float delay;

        /// <summary>
        /// Resolved into ease by Start unless it is None.
        /// </summary>
        public EaseType easetype;

        /// <summary>
        /// Turned into the loop and pingpong flags by Start; it also makes the completion callbacks
        /// run at the end of every pass.
        /// </summary>
        public Loop looptype;

        /// <summary>
        /// Vector tweens read and write local position or rotation when true, world values when
        /// false; scale is always local.
        /// </summary>
        public bool isLocal = true;

        /// <summary>
        /// Receiver for onstartmethod; when null, Callback sends to the target itself.
        /// </summary>
        public GameObject onstarttarget;

        public GameObject onupdatetarget;

        public GameObject oncompletetarget;

        public string onstartmethod;

        public string onupdatemethod;

        public string oncompletemethod;

        /// <summary>
        /// A Component or GameObject for transform tweens, a GKBase for opacity, and it may be null
        /// for value tweens.
        /// </summary>
        public object target;

        /// <summary>
        /// Chained tweens start out linear, while StartTween sets easeInOutQuad; Step uses
        /// easeCurve instead when one is set.
        /// </summary>
        [NonSerialized]
        public Func<float, float> ease = Tween.Ease.linear;

        public AnimationCurve easeCurve;

        /// <summary>
        /// Used only when no onstartmethod is set.
        /// </summary>
        public Action onstart;

        public Action oncomplete;

        /// <summary>
        /// Step calls the first of these three that is set, passing GetValue cast to its type, so
        /// it must match the tween: float for value and opacity tweens, Vector3 for move, rotate
        /// and scale.
        /// </summary>
        public TweenFloatValue floatCallback;

        public TweenVector3Value vector3Callback;

        public TweenColorValue colorCallback;

        [NonSerialized]
        public Action onupdate, onrepeat, onreverse, onfinal, onstop;

        /// <summary>
        /// stop is set once the tween has ended or been stopped. loop repeats it until stopped;
        /// pingpong plays it back to the start after each pass, and without loop it then ends.
        /// </summary>
        public bool stop, paused, loop, pingpong, realTime;

        /// <summary>
        /// Set only by StartTween, so only kit tweens stop other tweens of their type on the same
        /// transform when they begin.
        /// </summary>
        internal bool replace;

        /// <summary>
        /// Resolved from the target in Start; it stays null when the target is neither a Component
        /// nor a GameObject.
        /// </summary>
        protected Transform transform;

        /// <summary>
        /// True during the return leg of a pingpong, when percentage counts down from 1 to 0.
        /// </summary>
        protected bool reverse;

        /// <summary>
        /// Negative while the delay runs; otherwise the seconds spent in the current pass.
        /// </summary>
        protected float runningTime;

        /// <summary>
        /// Progress through the pass, 0 to 1, which the easing function or curve reads.
        /// </summary>
        protected float percentage;

        /// <summary>
        /// The eased progress that Apply blends with; it can leave 0..1 for the back and elastic
        /// curves.
        /// </summary>
        protected float easevalue;

        /// <summary>
        /// Only StartTween calls this, with "method" and the keys that Base did not take.
        /// </summary>
        public abstract void ParseArguments(Hashtable args);

        /// <summary>
        /// Runs from OnStart once the delay is over, so the start values come from the target as it
        /// is then, not as it was at Start.
        /// </summary>
        protected abstract void Init();

        protected abstract void Apply();

        /// <summary>
        /// Boxed value passed to SendMessage callbacks and unboxed for the typed callbacks.
        /// </summary>
        protected abstract object GetValue();

        protected Base()
        {
        }

        /// <summary>
        /// A tween matches the object it targets, and, like the kit, any GameObject or Component
        /// on the same transform, so a GameObject and its Component count as the same. A null tag
        /// matches any tween.
        /// </summary>
        public bool Matches(object obj, string tag)
        {
            // A null object never matches, not even tweens that have no target.
            if (obj == null)
                return false;
            // t stays null for objects that are neither Component nor GameObject, and then only
            // the same object matches.
            Transform t = null;
            if (obj is Component)
                t = ((Component) obj).transform;
            else if (obj is GameObject)
                t = ((GameObject) obj).transform;
            // Checking transform for null keeps two null transforms from matching each other.
            return (obj == target || transform != null && t == transform) && (tag == null || HasTag(tag));
        }

        public bool HasTag(string tag)
        {
            return tags != null && Array.IndexOf(tags, tag) >= 0;
        }

        public Base Target(object target)
        {
            this.target = target;
            return this;
        }

        /// <summary>
        /// Replaces any tags set before rather than adding to them.
        /// </summary>
        public Base Tags(params string[] tags)
        {
            this.tags = tags;
            return this;
        }

        public Base Ease(EaseType type)
        {
            // Start replaces this with easetype unless easetype is None, its default for chained
            // tweens.
            ease = EaseFunction(type);
            return this;
        }

        public Base Ease(Func<float, float> function)
        {
            ease = function;
            return this;
        }

        public Base SetLoop(bool loop)
        {
            this.loop = loop;
            return this;
        }

        public Base SetPingPong(bool pingpong)
        {
            this.pingpong = pingpong;
            return this;
        }

        /// <summary>
        /// A getter with a side effect, so it is written as .Loop inside a chain.
        /// </summary>
        public Base Loop
        {
            get { return SetLoop(true); }
        }

        public Base PingPong
        {
            // Alone, this plays forward, back once, and then completes at the start.
            get { return SetPingPong(true); }
        }

        /// <summary>
        /// Runs on unscaled time, so Time.timeScale does not slow or stop it.
        /// </summary>
        public Base RealTime
        {
            get
            {
                realTime = true;
                return this;
            }
        }

        public Base Time(float time)
        {
            this.time = time;
            return this;
        }

        public Base OnStart(Action action)
        {
            onstart = action;
            return this;
        }

        /// <summary>
        /// Replaces any float callback; GetValue is cast to float, so this fits value and opacity
        /// tweens only.
        /// </summary>
        public Base OnUpdate(Action<float> action)
        {
            floatCallback = new TweenFloatValue(action);
            return this;
        }

        /// <summary>
        /// Runs on each step with no argument, after the typed value callback.
        /// </summary>
        public Base OnUpdate(Action action)
        {
            onupdate = action;
            return this;
        }

        public Base OnRepeat(Action action)
        {
            onrepeat = action;
            return this;
        }

        public Base OnReverse(Action action)
        {
            onreverse = action;
            return this;
        }

        /// <summary>
        /// Runs when the tween reaches its end or is finished, not when it is stopped.
        /// </summary>
        public Base OnComplete(Action action)
        {
            oncomplete = action;
            return this;
        }

        /// <summary>
        /// Runs once whichever way the tween ends, before OnComplete.
        /// </summary>
        public Base OnFinal(Action action)
        {
            onfinal = action;
            return this;
        }

        public Base OnStop(Action action)
        {
            onstop = action;
            return this;
        }

        /// <summary>
        /// Must be called once the target and the settings are in place, since it resolves
        /// transform and ease from them.
        /// </summary>
        public Base Start()
        {
            if (target is Component)
                transform = ((Component) target).transform;
            else if (target is GameObject)
                transform = ((GameObject) target).transform;

            // An empty method name counts as none, so Callback is not called with it and the
            // delegate is used instead.
            if (onstartmethod == string.Empty)
                onstartmethod = null;
            if (onupdatemethod == string.Empty)
                onupdatemethod = null;
            if (oncompletemethod == string.Empty)
                oncompletemethod = null;
            if (easetype != EaseType.None)
                ease = EaseFunction(easetype);
            // Only a looptype other than none sets these flags; otherwise loop and pingpong keep
            // what SetLoop and SetPingPong gave them.
            if (looptype != Tween.Loop.none)
            {
                loop = true;
                pingpong = looptype == Tween.Loop.pingpong;
            }

            // The delay is stored as a negative running time, e.g. delay 0.5 gives -0.5 and Update
            // counts it up to zero. A running time that is already negative is a delay set
            // directly. With no delay, OnStart runs right away, before the tween is added to
            // running.
            stop = false;
            if (runningTime >= 0)
                runningTime = -delay;

            // A negative delay leaves runningTime positive, so the tween begins at once part way
            // through: delay -0.25 with time 1 starts its first pass a quarter of the way in.
            if (runningTime >= 0)
                OnStart();
            running.Add(this);

            // The first tween creates or finds one scene object named "Tween" whose component
            // drives every tween through Update. Later tweens reuse it, across scene loads too.
            if (instance == null)
            {
                // GameObject.Find returns only an active object; an object found this way is not
                // passed to DontDestroyOnLoad here.
                var go = GameObject.Find("Tween");
                if (go == null)
                {
                    go = new GameObject("Tween");
                    DontDestroyOnLoad(go);
                }

                instance = go.GetComponent<Tween>();
                if (instance == null)
                    instance = go.AddComponent<Tween>();
            }
            return this;
        }

        /// <summary>
        /// Called by Start when there is no delay, by Update when the delay runs out, and by Finish
        /// on a tween that has not yet begun.
        /// </summary>
        public void OnStart()
        {
            // Init runs before the other tweens are stopped, so the start value is wherever those
            // tweens left the transform on their last step.
            Init();
            if (replace && transform != null)
            {
                // Remove other tweens.
                for (int i = running.Count - 1; i >= 0; i--)
                {
                    // The tween is already in running when called from Update or Finish, and must
                    // not stop itself.
                    if (running[i] == this)
                        continue;
                    if (((Base) running[i]).transform == null)
                        continue;
                    if (((Base) running[i]).transform == transform &&
                        running[i].GetType() == GetType())
                    {
                        ((Base) running[i]).Stop();
                    }
                }
            }

            // A method name wins over the delegate, and when it is set the delegate never runs.
            if (onstartmethod != null)
                Callback(onstarttarget, onstartmethod);
            else if (onstart != null)
                onstart();
        }

        /// <summary>
        /// The stop flag makes a second call do nothing; the target keeps the value from the last
        /// Apply.
        /// </summary>
        public void Stop()
        {
            if (stop)
                return;
            stop = true;
            running.Remove(this);
            if (onstop != null)
                onstop();
            if (onfinal != null)
                onfinal();
        }

        /// <summary>
        /// Only the flag changes; the tween stays in running, and Update returns early until
        /// Unpause.
        /// </summary>
        public void Pause()
        {
            paused = true;
        }

        public void Unpause()
        {
            paused = false;
        }

        /// <summary>
        /// Jumps to the end (the start again for a ping-pong) and completes.
        /// </summary>
        public void Finish()
        {
            // A tween that already ended or was stopped is left as it is.
            if (stop)
                return;
            // A tween still in its delay begins now, so Init captures its values before it jumps
            // to the end.
            if (runningTime < 0)
            {
                runningTime = 0;
                OnStart();
            }
            // A pingpong ends where it started, so it is set as if its return leg were done.
            reverse = pingpong;
            percentage = pingpong ? 0 : 1;
            // Step applies the end value and runs the update callbacks, which may stop the tween;
            // hence the check. Loop tweens complete here too and do not repeat.
            Step();
            if (!stop)
                Complete();
        }

        /// <summary>
        /// Shows the tween at the given progress (0..1), stopped or not; a running tween goes on
        /// from there.
        /// </summary>
        public void SetProgress(float progress)
        {
            // Example: progress 0.5 with time 2 gives runningTime 1, so the next Update steps at
            // 0.5 again and goes on from there.
            percentage = progress;
            runningTime = progress * time;
            Step();
        }

        public void Update()
        {
            // Stopped and paused tweens do nothing, not even count down their delay.
            if (stop || paused)
                return;
            // realTime uses unscaled time, so the tween goes on while the game's time scale is 0.
            var deltaTime = realTime ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
            if (runningTime < 0)
            {
                runningTime += deltaTime;
                // What is left over of the frame is dropped: -0.1 plus a 0.25 frame gives 0.15,
                // reset to 0; the first Step comes on the next frame.
                if (runningTime > 0)
                {
                    runningTime = 0;
                    OnStart();
                }
            }
            else if (percentage >= 1f && !reverse || percentage <= 0f && reverse)
            {
                // Clamping makes an overshoot such as 1.03 apply exactly the end value, or 0 at
                // the end of a return leg.
                percentage = Mathf.Clamp01(percentage);
                Step();
                // An update callback may have stopped the tween during this Step.
                if (stop)
                    return;

                runningTime = 0;

                // A pingpong turns back first; at the start again it repeats forward if loop is
                // set, or completes. A plain loop jumps back to the start value on each pass.
                if (pingpong && !reverse)
                {
                    reverse = true;
                    if (onreverse != null)
                        onreverse();
                }
                else if (loop)
                {
                    // Percentage 0 with reverse false means the next frame steps at the start
                    // again.
                    percentage = 0;
                    reverse = false;
                    if (onrepeat != null)
                        onrepeat();
                }
                else
                {
                    Complete();
                }

                // The kit's looping tweens (looptype) run their completion callbacks at the end of
                // every pass, as they never complete.
                if (looptype != Tween.Loop.none && !stop)
                    Completed();
            }
            else
            {
                Step();

                // Time advances after Apply, so each frame shows the percentage computed on the
                // previous frame and the first frame applies percentage 0 (or the last reversed
                // value). A tween with no time is at its end after one frame.
                runningTime += deltaTime;
                // Unless SetProgress put it elsewhere, Update steps only at percentages in 0..1:
                // this branch runs while the value is below 1 (above 0 in reverse), and the end
                // branch clamps first.
                percentage = time > 0 ? runningTime / time : 1;
                if (reverse)
                    percentage = 1 - percentage;
            }
        }

        private void Step()
        {
            // An AnimationCurve, when set, is used instead of the ease delegate.
            easevalue = easeCurve != null ? easeCurve.Evaluate(percentage) : ease(percentage);
            // The value is applied before any callback runs, so each callback sees the new value;
            // then come the SendMessage callback, the typed value callback and onupdate, in that
            // order.
            Apply();
            if (onupdatemethod != null)
                Callback(onupdatetarget, onupdatemethod);
            UpdateCallback();
            if (onupdate != null)
                onupdate();
        }

        private void Complete()
        {
            // stop is set before any callback runs, so a Stop called from onfinal or oncomplete
            // does nothing and onstop does not run.
            stop = true;
            running.Remove(this);
            if (onfinal != null)
                onfinal();
            Completed();
        }

        /// <summary>
        /// Also called at the end of each pass for kit looping tweens, which stay running.
        /// </summary>
        private void Completed()
        {
            if (oncompletemethod != null)
                Callback(oncompletetarget, oncompletemethod);
            else if (oncomplete != null)
                oncomplete();
        }

        private void Callback(GameObject targetObject, string method)
        {
            // DontRequireReceiver means no error when no script on the receiver has the method;
            // the current value is sent as the argument.
            if (targetObject != null)
                targetObject.SendMessage(method, GetValue(), SendMessageOptions.DontRequireReceiver);
            else if (target is GameObject)
                ((GameObject) target).SendMessage(method, GetValue(), SendMessageOptions.DontRequireReceiver);
            else if (target is Component)
                ((Component) target).SendMessage(method, GetValue(), SendMessageOptions.DontRequireReceiver);
        }

        private void UpdateCallback()
        {
            // Only the first callback that is set is called, in the order float, Vector3, Color.
            if (floatCallback != null)
                floatCallback((float) GetValue());
            else if (vector3Callback != null)
                vector3Callback((Vector3) GetValue());
            else if (colorCallback != null)
                colorCallback((Color) GetValue());
        }
    }

    ////////////////////////////////////////////////
    // Vector3: Move, Rotate and Scale
    ////////////////////////////////////////////////

    /// <summary>
    /// Tweens a Vector3 that a subclass reads with Get and writes with Set. Axes that neither
    /// From nor To name keep the value the target has, so tweens on other axes can run beside it.
    /// </summary>
    [Serializable]
    public class TweenVector3 : Base
    {
        /// <summary>
        /// Only the axes flagged in startx..endz keep these values; Init refills the others from
        /// the target.
        /// </summary>
        public Vector3 start;
        public Vector3 end;
        /// <summary>
        /// Offset for "add"; Init adds it to the current value to get the end.
        /// </summary>
        public Vector3 amount;
        /// <summary>
        /// Read through Get when the tween begins, so the tween heads for that transform's value at
        /// that moment and does not follow it later.
        /// </summary>
        public Transform startTransform;
        public Transform endTransform;
        /// <summary>
        /// The kit method "from", "to" or "add"; null for chained tweens.
        /// </summary>
        public string method;

        public bool startx;
        public bool starty;
        public bool startz;

        public bool endx;
        public bool endy;
        public bool endz;

        /// <summary>
        /// When true, end is start plus amount and every axis is tweened.
        /// </summary>
        public bool useAmount;

        public bool anchored;

        /// <summary>
        /// The last blended value, written by Set and returned by GetValue.
        /// </summary>
        public Vector3 valueVector3;

        /// <summary>
        /// The kit's argument that holds a Vector3 or a Transform: "position", "rotation" or
        /// "scale".
        /// </summary>
        protected virtual string key
        {
            get { return null; }
        }

        /// <summary>
        /// The base Get returns the last value and Set does nothing; Move, Rotate and Scale
        /// override both.
        /// </summary>
        protected virtual Vector3 Get(Transform t)
        {
            return valueVector3;
        }

        protected virtual void Set(Vector3 value)
        {
        }


        public override void ParseArguments(Hashtable args)
        {
            // A Vector3 or Transform under key sets all three axes, and x, y or z then override
            // single axes. With a Transform, Init later replaces all of start or end, so x, y and
            // z given with it have no effect.
            method = (string) args["method"];
            switch (method)
            {
                case "from":
                    if (args.Contains(key))
                    {
                        if (args[key] is Transform)
                            startTransform = (Transform) args[key];
                        else
                            start = (Vector3) args[key];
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
                    if (args.Contains(key))
                    {
                        if (args[key] is Transform)
                            endTransform = (Transform) args[key];
                        else
                            end = (Vector3) args[key];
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
                    // "amount" wins over x, y and z; any axis not named adds 0.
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
            // Reads the target's value when the tween begins, after the delay.
            Init(Get(transform));
        }

        protected void Init(Vector3 current)
        {
            // Axes that were not given fall back to the current value, so a "to" with only x
            // moves along x alone and a "from" with only y starts from the current x and z.
            if (startTransform != null)
                start = Get(startTransform);
            if (endTransform != null)
                end = Get(endTransform);
            if (!startx)
                start.x = current.x;
            if (!starty)
                start.y = current.y;
            if (!startz)
                start.z = current.z;

            if (useAmount)
            {
                // The start flags stay false for "add", so start is the current value; e.g.
                // current (1,0,0) and amount (0,2,0) give end (1,2,0).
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
            // Reading the current value on each frame lets untouched axes follow whatever else
            // moves them.
            Apply(Get(transform));
            Set(valueVector3);
        }

        protected void Apply(Vector3 current)
        {
            // The blend is unclamped, so eases that overshoot go past the end: start 0, end 10 and
            // easevalue 1.0465 give about 10.465.
            valueVector3 = start + (end - start) * easevalue;
            if (!useAmount)
            {
                // An axis named by neither end keeps the target's current value, as Apply's own
                // comment on the class describes; "add" tweens every axis.
                if (!startx && !endx)
                    valueVector3.x = current.x;
                if (!starty && !endy)
                    valueVector3.y = current.y;
                if (!startz && !endz)
                    valueVector3.z = current.z;
            }
        }

        protected override object GetValue()
        {
            return valueVector3;
        }

        /// <summary>
        /// Forgets the From and To values, so both ends follow the target again.
        /// </summary>
        public virtual void Reset()
        {
            // The start and end values themselves stay, but with the flags cleared Init overwrites
            // them from the target, and the tween changes nothing until From or To is called
            // again.
            startx = starty = startz = endx = endy = endz = useAmount = false;
            startTransform = endTransform = null;
        }

        public TweenVector3 From(Vector3 value)
        {
            start = value;
            startx = starty = startz = true;
            return this;
        }

        public TweenVector3 From(float x, float y, float z)
        {
            return From(new Vector3(x, y, z));
        }

        /// <summary>
        /// Only z is fixed; x and y still start from the target's current value.
        /// </summary>
        public TweenVector3 FromZ(float z)
        {
            start.z = z;
            startz = true;
            return this;
        }

        public TweenVector3 To(Vector3 value)
        {
            end = value;
            endx = endy = endz = true;
            return this;
        }

        public TweenVector3 To(float x, float y, float z)
        {
            return To(new Vector3(x, y, z));
        }

        /// <summary>
        /// z is left to follow the target.
        /// </summary>
        public TweenVector3 To(float x, float y)
        {
            return ToX(x).ToY(y);
        }

        public TweenVector3 ToX(float x)
        {
            end.x = x;
            endx = true;
            return this;
        }

        public TweenVector3 ToY(float y)
        {
            end.y = y;
            endy = true;
            return this;
        }

        public TweenVector3 ToZ(float z)
        {
            end.z = z;
            endz = true;
            return this;
        }

        public TweenVector3 SetLocal(bool local)
        {
            isLocal = local;
            return this;
        }

        public TweenVector3 Local
        {
            get { return SetLocal(true); }
        }

        public TweenVector3 Global
        {
            get { return SetLocal(false); }
        }

        /// <summary>
        /// A move on a RectTransform then works on its anchored position.
        /// </summary>
        public TweenVector3 Anchored
        {
            get
            {
                anchored = true;
                return this;
            }
        }
    }

    ////////////////////////////////////////////////
    // Move
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenMove : TweenVector3
    {
        protected override string key
        {
            get { return "position"; }
        }

        protected override Vector3 Get(Transform t)
        {
            // The anchored flag is checked before isLocal, so on a RectTransform it ignores Local
            // and Global.
            if (anchored && t is RectTransform)
                return ((RectTransform) t).anchoredPosition3D;
            return isLocal ? t.localPosition : t.position;
        }

        protected override void Set(Vector3 value)
        {
            if (anchored && transform is RectTransform)
                ((RectTransform) transform).anchoredPosition3D = value;
            else if (isLocal)
                transform.localPosition = value;
            else
                transform.position = value;
        }
    }

    ////////////////////////////////////////////////
    // Opacity
    ////////////////////////////////////////////////
    [Serializable]
    public class TweenOpacity : Base
    {
        /// <summary>
        /// Both become false when the kit arguments lack "from" or "to", and Init then reads that
        /// end from the target's opacity.
        /// </summary>
        public bool useStart = true;
        public bool useEnd = true;
        public float start;
        public float end;
        /// <summary>
        /// When set, an inactive target is activated to fade in, and a target faded out to 0 is
        /// deactivated.
        /// </summary>
        public bool activate;
        public bool recursively;
        private float value;

        public override void ParseArguments(Hashtable args)
        {
            if (args.ContainsKey("activate"))
                activate = (bool) args["activate"];
            // With neither "from" nor "to", start and end both come from the target's opacity, and
            // the tween does not change it.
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
            // The target is cast to GKBase; any other type throws here.
            if (!useStart)
                start = ((GKBase)target).opacity;
            if (!useEnd)
                end = ((GKBase)target).opacity;

            // An inactive object fading to a visible value starts from 0 once activated, so it
            // fades in instead of popping up.
            if (!((GKBase)target).gameObject.activeSelf && end != 0 && activate)
            {
                start = 0;
                if (recursively)
                    ((GKBase)target).gameObject.SetActive(true);
                else 
                    ((GKBase)target).gameObject.SetActive(true);
            }

            // The start opacity is written at once, so the object shows it before the first Step.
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

            // At easevalue 1 the blend gives start - start, exactly 0, so a fade to 0 with
            // activate hides the object on its last step; when start is also 0 this already
            // happens on the first step.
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
    public class TweenRotate : TweenVector3
    {
        /// <summary>
        /// Set by DisableAngleFixing; skips the shorter-way adjustment in Init.
        /// </summary>
        bool disableFixing;

        protected override string key
        {
            get { return "rotation"; }
        }

        /// <summary>
        /// Keeps turns of more than half a circle as given.
        /// </summary>
        public TweenRotate DisableAngleFixing
        {
            get
            {
                disableFixing = true;
                return this;
            }
        }

        protected override Vector3 Get(Transform t)
        {
            // Unity reports euler angles in the range 0 to 360, which is why Init may shift an end
            // by 360.
            return isLocal ? t.localEulerAngles : t.eulerAngles;
        }

        protected override void Set(Vector3 value)
        {
            if (isLocal)
                transform.localEulerAngles = value;
            else
                transform.eulerAngles = value;
        }

        protected override void Init()
        {
            // base.Init fills start and end first, so the adjustment below sees complete values.
            base.Init();
            // Euler angles wrap at 360, so each axis may shift one end by -360 to take the shorter
            // way round. Example: start 350 and end 10 give distances 340, 20 and 700, so start
            // becomes -10 and the tween turns 20 degrees, not 340. "add" skips this and keeps the
            // full amount.
            if (method == "add" || disableFixing)
                return;
            for (int i = 0; i < 3; i++)
            {
                var dist = Mathf.Abs(start[i] - end[i]);
                var dist2 = Mathf.Abs((start[i] - 360f) - end[i]);
                var dist3 = Mathf.Abs(start[i] - (end[i] - 360f));

                // Ties shift nothing: start 0 and end 180 give distances 180, 540 and 180, so
                // neither end moves and the tween turns 180 degrees.
                if ((dist2 < dist) && (dist2 < dist3))
                    start[i] -= 360f;
                else if ((dist3 < dist) && (dist3 < dist2))
                    end[i] -= 360f;
            }
        }
    }

    ////////////////////////////////////////////////
    // Scale
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenScale : TweenVector3
    {
        protected override string key
        {
            get { return "scale"; }
        }

        protected override Vector3 Get(Transform t)
        {
            // Scale is always local, whatever isLocal says.
            return t.localScale;
        }

        protected override void Set(Vector3 value)
        {
            transform.localScale = value;
        }
    }
    ////////////////////////////////////////////////
    // Value
    ////////////////////////////////////////////////

    [Serializable]
    public class TweenValue : Base
    {
        /// <summary>
        /// start defaults to 0; Value sets end to 1, while the kit path reads both from "from" and
        /// "to".
        /// </summary>
        public float start;
        public float end;
        private float value;
        /// <summary>
        /// Records that From was called, so a later To does not overwrite the start.
        /// </summary>
        private bool from;

        public TweenValue From(float value)
        {
            start = value;
            from = true;
            return this;
        }

        /// <summary>
        /// Without From the value starts at the other end of 0..1, so To(0) alone fades from 1.
        /// </summary>
        public TweenValue To(float value)
        {
            // Example: To(0.3) alone gives start 0.7.
            end = value;
            if (!from)
                start = 1 - value;
            return this;
        }

        public override void ParseArguments(Hashtable args)
        {
            start = (float) args["from"];
            end = (float) args["to"];
            if (args.Contains("callback"))
                floatCallback = (TweenFloatValue) args["callback"];
        }

        /// <summary>
        /// There is nothing to read from a target, so the start stays as given.
        /// </summary>
        protected override void Init()
        {
        }

        protected override void Apply()
        {
            // Unclamped, so eases that overshoot push the value past end.
            value = start + (end - start) * easevalue;
        }

        protected override object GetValue()
        {
            return value;
        }
    }
}

public static class TweenExtensions
{
    public static Tween.TweenMove Move(this Transform transform, float time, float delay = 0)
    {
        // Lets a chain start from a transform, as in transform.Move(1).To(...).Start(); the tween
        // does not replace other moves on it.
        return Tween.Move(transform, time, delay);
    }
}

/// <summary>
/// TweenCallback fills onstart and oncomplete, and TweenEaseFunction the ease, when passed as kit
/// arguments.
/// </summary>
public delegate void TweenCallback();
public delegate float TweenEaseFunction(float value);

/// <summary>
/// Typed update callbacks; the one chosen must match the tween's value type, or the cast in
/// UpdateCallback throws.
/// </summary>
public delegate void TweenFloatValue(float value);
public delegate void TweenVector3Value(Vector3 value);
public delegate void TweenColorValue(Color value);
