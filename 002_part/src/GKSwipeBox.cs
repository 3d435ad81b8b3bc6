/*
 * Scrolls a container of GKBase children by finger drags along one or both axes, moving its own
 * local position so that a chosen child lines up with the parent's origin. Start, which OnEnable
 * also runs, gathers and sorts the children, derives the scroll bounds and builds optional page
 * dots. The finger handlers set targetPosition and dragInertion, FixedUpdate decays them, and
 * Update eases the real position toward the bounded target. Once released with little inertia, the
 * box snaps to the nearest child, while optional fisheye scaling and swinging hang objects react
 * to the motion.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class GKSwipeBox : GKBase
{
    public enum SwipeSide
    {
        upDown,
        leftRight,
        all
    }

    /// <summary>
    /// leftRight sorts children by x, and both other values sort them by y.
    /// </summary>
    public SwipeSide swipeSide = SwipeSide.leftRight;
    /// <summary>
    /// Factor applied to speed on each fixed step while dragging; at the default 0, speed is
    /// cleared every fixed step, so movement follows only the current frame's gap.
    /// </summary>
    public float elastic;
    /// <summary>
    /// Decay of release inertia per fixed step; at 0.7 it falls to about a third after three steps.
    /// </summary>
    public float inertion = 0.7f;
    public bool stick = true;

    public bool fisheye;
    /// <summary>
    /// The named object in each child shrinks from scale 1 toward fisheyeScale as it nears
    /// fisheyeDistance from the box origin, and the shadow copies that scale.
    /// </summary>
    public float fisheyeScale = 0.5f;
    public float fisheyeDistance = 2f;
    public string fisheyeObjectName;
    public string fisheyeShadowName;

    public bool hangEffect;
    public string hangObjectName;

    /// <summary>
    /// defaultDot is a hidden template cloned once per child into dotsContainer; selectedDot is
    /// moved over the dot of the snapped child.
    /// </summary>
    public Transform dotsContainer;
    public Transform defaultDot;
    public Transform selectedDot;
    public float dotsStep = 1f;

    /// <summary>
    /// When set, the bounds below are used as box positions directly instead of being derived from
    /// the children.
    /// </summary>
    public bool customMinMaxPosition;
    public Vector2 minimumPosition;
    public Vector2 maximumPosition;

    private BoxCollider boxCollider;
    private bool dragging;
    private Vector3 dragStartPosition;
    private Vector3 dragInertion;
    private Vector3 boxColliderCenter;
    /// <summary>
    /// Position the box eases toward; it may lie outside minPos..maxPos, and after release Update
    /// pulls it back.
    /// </summary>
    private Vector3 targetPosition;
    /// <summary>
    /// Bounds on the box's local position, by default the negated positions of the outermost
    /// children.
    /// </summary>
    private Vector3 minPos;
    private Vector3 maxPos;
    /// <summary>
    /// Velocity built up in Update by adding each frame's remaining gap.
    /// </summary>
    private Vector3 speed;
    private Transform[] fisheyeChildren;
    private Transform[] fisheyeShadowChildren;
    /// <summary>
    /// Copy of children sorted in descending order, so dot indices and snap indices share one
    /// order.
    /// </summary>
    private GKBase[] childs;
    private HangObject[] hangObjects;
    private Transform[] dots;

    /// <summary>
    /// With descending x the rightmost child comes first, so its negation becomes the lowest box
    /// position.
    /// </summary>
    private static int CompareGKBaseX(GKBase l, GKBase r) // r - l because we got to reverse sorting here
    {
        return r.transform.localPosition.x.CompareTo(l.transform.localPosition.x);
    }

    private static int CompareGKBaseY(GKBase l, GKBase r) // r - l because we got to reverse sorting here
    {
        return r.transform.localPosition.y.CompareTo(l.transform.localPosition.y);
    }

    public override void OnFingerDown()
    {
        base.OnFingerDown();
        // Drag offsets are added to the target held at touch-down, not to the live position.
        dragStartPosition = targetPosition;
        dragging = true;
    }

    public override void OnFingerUp()
    {
        base.OnFingerUp();
        if (children.Count == 0) return;

        dragging = false;
    }

    public override void OnFingerStationary()
    {
        base.OnFingerStationary();
        dragInertion *= 0.5f;
    }

    /// <summary>
    /// deltaPosition acts as the total offset since finger down; inertia is the change in target
    /// per second, e.g. a 0.1 change in a 0.02 s frame gives 5.
    /// </summary>
    public override void OnDrag(int fingerId, Vector2 deltaPosition)
    {
        base.OnDrag(fingerId, deltaPosition);
        if (children.Count == 0) return;

        if (swipeSide == SwipeSide.leftRight)
            deltaPosition.y = 0f;
        else if (swipeSide == SwipeSide.upDown)
            deltaPosition.x = 0f;

        dragInertion = (dragStartPosition + (Vector3) deltaPosition - targetPosition)/Time.deltaTime;
        targetPosition = dragStartPosition + (Vector3) deltaPosition;
    }

    private void OnEnable()
    {
        // Re-running Start rebuilds the child list and caches, so changes made while disabled are
        // picked up.
        Start();
    }

    public void Start()
    {
        targetPosition = transform.localPosition;
        fisheyeChildren = null;
        fisheyeShadowChildren = null;
        hangObjects = null;
        children.Clear();
        foreach (Transform child in transform)
        {
            var gk = child.GetComponent<GKBase>();
            if (gk != null)
                children.Add(gk);
        }
        // Without children boxCollider stays unset, which makes Update return early.
        if (children.Count == 0) return;

        boxCollider = (BoxCollider) collider;
        // Kept in parent space so that Update can set the center to this minus the current
        // position, holding the touch area still while the box scrolls.
        boxColliderCenter = boxCollider.center + transform.localPosition;
        childs = new GKBase[children.Count];
        for (var i = 0; i < childs.Length; i++)
        {
            childs[i] = (GKBase)children[i];
        }
        if (swipeSide == SwipeSide.leftRight)
        {
            Array.Sort(childs, CompareGKBaseX);
        }
        else
        {
            Array.Sort(childs, CompareGKBaseY);
        }

        if (customMinMaxPosition)
        {
            minPos = minimumPosition;
            maxPos = maximumPosition;
        }
        else
        {
            // A child at x 3 yields -3, the box position that brings that child to the parent
            // origin.
            minPos = -childs[0].transform.localPosition;
            maxPos = -childs[childs.Length-1].transform.localPosition;
            // Sorted by y, the ends give no x bounds, so all sides take the extremes of every child.
            if (swipeSide == SwipeSide.all)
            {
                foreach (var child in childs)
                {
                    minPos = Vector3.Min(minPos, -child.transform.localPosition);
                    maxPos = Vector3.Max(maxPos, -child.transform.localPosition);
                }
            }
        }

        if (dotsContainer != null)
        {
            defaultDot.gameObject.SetActive(false);

            dots = new Transform[childs.Length];
            // Walks backwards because DestroyImmediate removes children and would shift higher
            // indices; Int32.Parse throws on a non-numeric suffix after the prefix, and dots
            // numbered past the child count are destroyed.
            for (var i = dotsContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = dotsContainer.GetChild(i);
                if (child.name.StartsWith("_dot_"))
                {
                    int num = Int32.Parse(child.name.Substring(5));
                    if (num >= dots.Length)
                        DestroyImmediate(child.gameObject);
                    else
                        dots[num] = child;
                }
            }
            for (var i=0; i<childs.Length; i++)
            {
                if (dots[i] == null)
                {
                    var dot = (GameObject)Instantiate(defaultDot.gameObject);
                    dot.name = "_dot_" + i;
                    dot.transform.parent = dotsContainer;
                    dots[i] = dot.transform;
                }
                // Centers the row with index 0 at the positive end: with 3 children and step 1, x
                // is 1, 0, -1.
                dots[i].localPosition = new Vector3(-(i - (childs.Length - 1)/2f)*dotsStep, 0f);
            }
            // The z of -0.1 puts the marker in front of the dot it covers.
            selectedDot.localPosition = dots[dots.Length-1].localPosition + new Vector3(0, 0, -0.1f);
        }

        UpdateFisheye();
    }

    private void UpdateFisheye()
    {
        if (!fisheye) return;

        // Lookups are cached until Start clears them, and follow the order of children, not of the
        // sorted childs.
        if (fisheyeChildren == null)
        {
            fisheyeChildren = new Transform[children.Count];
            fisheyeShadowChildren = new Transform[children.Count];
            for (var i=0; i<children.Count; i++)
            {
                var child = (GKBase)children[i];
                fisheyeChildren[i] = child.transform.Find(fisheyeObjectName);
                fisheyeShadowChildren[i] = child.transform.Find(fisheyeShadowName);
            }
        }

        var transf = transform.localPosition;
        for (var i=0; i<fisheyeChildren.Length; i++)
        {
            var child = fisheyeChildren[i];
            // Measures from the object's box-space position to -transf, the box-space point at the
            // parent origin; Lerp clamps, so with scale 0.5 and distance 2, one unit away gives
            // 0.75 and two or more give 0.5.
            var scale = Mathf.Lerp(1f, fisheyeScale, Vector2.Distance(child.localPosition + child.parent.localPosition, -(Vector2) transf)/fisheyeDistance);
            fisheyeChildren[i].localScale = new Vector3(scale, scale, 1f);
            if (fisheyeShadowChildren[i] != null)
            {
                fisheyeShadowChildren[i].localScale = new Vector3(scale, scale, 1f);
            }
        }
    }

    /// <summary>
    /// rot is the swing value and rotacc its change per frame.
    /// </summary>
    public class HangObject
    {
        public Transform transform;
        public float rot;
        public float rotacc;
    }

    private void UpdateHangObjects()
    {
        if (!hangEffect) return;

        if (hangObjects == null)
        {
            hangObjects = new HangObject[children.Count];
            for (var i=0; i<children.Count; i++)
            {
                var child = (GKBase)children[i];
                hangObjects[i] = new HangObject();
                hangObjects[i].transform = child.transform.Find(hangObjectName);
            }
        }

        foreach (var obj in hangObjects)
        {
            // Objects at rest are skipped until Update adds a kick to rotacc.
            if (obj.rotacc == 0f) continue;
            if (obj.transform == null) continue;

            obj.rot = Mathf.Clamp(obj.rot + obj.rotacc, -180f, 180f);
            if (obj.rot != 0f)
            {
                // Springs back toward zero with a random stiffness each frame, so the objects
                // swing out of step; rot is also damped by 0.9.
                obj.rotacc += (-obj.rot*5f)*Time.deltaTime*Random.Range(0.1f, 1.5f);
                obj.rot *= 0.9f;
            }

            if (Mathf.Abs(obj.rot) < 0.5f && Mathf.Abs(obj.rotacc) < 0.5f)
            {
                obj.rot = 0f;
                obj.rotacc = 0f;
            }

            // Applies a fifth of rot, so the ±180 clamp limits the swing to ±36 degrees.
            obj.transform.localEulerAngles = new Vector3(0f, 0f, obj.rot / 5f);
        }
    }

    /// <summary>
    /// Decay runs per fixed step, so its rate does not depend on frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        if (dragging)
        {
            speed *= elastic;
        }
        else
        {
            speed *= 0f;
            dragInertion *= inertion;
        }
    }

    private void Update()
    {
        // Runs before the early return and before the kick below, so hangObjects exists whenever
        // the kick loop uses it.
        UpdateHangObjects();

        if (boxCollider == null) return;
        var currentlocalPosition = transform.localPosition;

        // Does nothing once position, inertia and speed have all settled.
        if (currentlocalPosition != targetPosition ||
            dragInertion.x != 0f || dragInertion.y != 0f || 
            speed.x != 0f || speed.y != 0f)
        {
            if (!dragging)
            {
                // Inertia at or below magnitude 1 is dropped, which is what lets snapping start.
                if (dragInertion.sqrMagnitude > 1f)
                {
                    targetPosition += dragInertion*Time.deltaTime;
                }
                else
                {
                    dragInertion = Vector2.zero;
                }

                if (stick && dragInertion.sqrMagnitude <= 1f)
                {
                    GKBase minDistChild = null;
                    float minDist = -1;
                    var selectedIndex = -1;
                    for (var i = 0; i < childs.Length; i++)
                    {
                        var child = childs[i];
                        // Child local position plus box position gives the child's place in parent
                        // space, ignoring any box rotation or scale, so this is its squared
                        // distance from the parent origin.
                        var d = Vector3.SqrMagnitude(child.transform.localPosition + currentlocalPosition);
                        if (d < minDist || minDist < 0)
                        {
                            minDist = d;
                            minDistChild = child;
                            selectedIndex = i;
                        }
                    }
                    if (minDistChild != null)
                    {
                        var childPosition = minDistChild.transform.localPosition;
                        // Only the active axes are retargeted; the others keep their value.
                        if (swipeSide == SwipeSide.leftRight || swipeSide == SwipeSide.all)
                            targetPosition.x = -childPosition.x;
                        if (swipeSide == SwipeSide.upDown || swipeSide == SwipeSide.all)
                            targetPosition.y = -childPosition.y;

                        if (dotsContainer != null && selectedDot != null)
                        {
                            if (selectedDot.localPosition.x != dots[selectedIndex].localPosition.x ||
                                selectedDot.localPosition.y != dots[selectedIndex].localPosition.y)
                            {
                                // Fades the marker out, moves it to the snapped dot, then fades it
                                // in, 0.01 s each; the position check keeps this from restarting
                                // each frame.
                                Tween.OpacityTo(
                                    selectedDot.GetComponent<GKBase>(), 
                                    "to", 0, 
                                    "time", 0.01f, 
                                    "oncomplete",
                                    new TweenCallback(
                                        () =>
                                        {
                                            selectedDot.localPosition = dots[selectedIndex].localPosition + new Vector3(0, 0, -0.1f);
                                            Tween.OpacityTo(selectedDot.GetComponent<GKBase>(), "to", 1, "time", 0.01f);
                                        }
                                        )
                                    );
                            }
                        }
                    }
                }
            }

            var localPos = targetPosition;
            if (swipeSide == SwipeSide.leftRight || swipeSide == SwipeSide.all)
            {
                if (localPos.x < minPos.x)
                {
                    // Rubber band: overshoot is halved, so with minPos.x -4 a target of -5 is
                    // shown at -4.5, and inertia shrinks by 0.9 for each frame spent outside.
                    localPos.x = minPos.x + (localPos.x - minPos.x) / 2f;
                    dragInertion *= 0.9f;
                }
                if (localPos.x > maxPos.x)
                {
                    localPos.x = maxPos.x + (localPos.x - maxPos.x) / 2f;
                    dragInertion *= 0.9f;
                }
                if (!dragging && targetPosition.x > maxPos.x)
                {
                    // After release the target closes 8·deltaTime of its overshoot per frame, 0.16
                    // of it at 0.02 s frames.
                    targetPosition.x += (maxPos.x - targetPosition.x) * Time.deltaTime * 8f;
                }
                if (!dragging && targetPosition.x < minPos.x)
                {
                    targetPosition.x += (minPos.x - targetPosition.x) * Time.deltaTime * 8f;
                }
                // Adds the signed gap between the bounded target and the current position to
                // speed.
                if (localPos.x < currentlocalPosition.x)
                {
                    speed.x -= Mathf.Abs(localPos.x - currentlocalPosition.x);
                }
                else
                {
                    speed.x += Mathf.Abs(localPos.x - currentlocalPosition.x);
                }
            }
            if (swipeSide == SwipeSide.upDown || swipeSide == SwipeSide.all)
            {
                if (localPos.y < minPos.y)
                {
                    localPos.y = minPos.y + (localPos.y - minPos.y) / 2f;
                    dragInertion *= 0.9f;
                }
                if (localPos.y > maxPos.y)
                {
                    localPos.y = maxPos.y + (localPos.y - maxPos.y) / 2f;
                    dragInertion *= 0.9f;
                }
                if (!dragging && targetPosition.y > maxPos.y)
                {
                    targetPosition.y += (maxPos.y - targetPosition.y) * Time.deltaTime * 8f;
                }
                if (!dragging && targetPosition.y < minPos.y)
                {
                    targetPosition.y += (minPos.y - targetPosition.y) * Time.deltaTime * 8f;
                }
                if (localPos.y < currentlocalPosition.y)
                {
                    speed.y -= Mathf.Abs(localPos.y - currentlocalPosition.y);
                }
                else
                {
                    speed.y += Mathf.Abs(localPos.y - currentlocalPosition.y);
                }
            }

            // Moves by speed with a gain of 5.
            currentlocalPosition += speed*Time.deltaTime*5f;
            transform.localPosition = currentlocalPosition;
            // Counter-shifts the collider center by the new position.
            boxCollider.center = boxColliderCenter - transform.localPosition;

            if (hangEffect)
            {
                foreach (var child in hangObjects)
                {
                    // Kicks each hang object by the x gap still left after this frame's move.
                    child.rotacc -= localPos.x - currentlocalPosition.x;
                }
            }

            UpdateFisheye();

            // Tiny values are zeroed so the motion check can become false and the box can settle.
            if (Mathf.Abs(dragInertion.x) < 0.02f) dragInertion.x = 0f;
            if (Mathf.Abs(dragInertion.y) < 0.02f) dragInertion.y = 0f;
            if (Mathf.Abs(speed.x) < 0.02f) speed.x = 0f;
            if (Mathf.Abs(speed.y) < 0.02f) speed.y = 0f;
            // Snaps to the bounded target once within 0.02 on both axes.
            if (Mathf.Abs(transform.localPosition.x - localPos.x) < 0.02f)
                if (Mathf.Abs(transform.localPosition.y - localPos.y) < 0.02f)
                {
                    transform.localPosition = localPos;
                }
        }
    }
}
