/*
 * Runs one tween on its own GameObject: Start calls Play when autoPlay is set, and Play picks a
 * configured tween, aims it at this object and starts it.
 */
using System;
using UnityEngine;
using static Tween;

public class TweenEvent : MonoBehaviour 
{
    public enum Type
    {
        None = 0,
        ValueTo,
        MoveTo,
        MoveFrom,
        MoveAdd,
        Move
    }

    public enum Method
    {
        _from = 0,
        _to,
        _add,
        _from_and_to
    }    
    public Type type;
    public Method method;

    public Tween.TweenValue[] tweenValues;
    public Tween.TweenMove[] tweenMoves;    

    [NonSerialized]
    public Tween.Base tween;

    public bool autoPlay = true;


    // Use this for initialization
    public void Start()
    {
        if (autoPlay) { Play(); }
    }

    public void Play()
    {
        // Cleared first so that, with both arrays empty, a repeat Play keeps no earlier tween and
        // returns.
        tween = null;
        // Value tweens win over move tweens, and only the first entry of the chosen array is
        // played.
        if (tweenValues != null && tweenValues.Length > 0) { tween = tweenValues[0]; }
        else if (tweenMoves != null && tweenMoves.Length > 0) { tween = tweenMoves[0]; } 

        if (tween == null) { return; }

        tween.target = gameObject;
        tween.Start();
    }
}
