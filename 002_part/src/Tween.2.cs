using UnityEngine;

public delegate void TweenCallback();
public delegate float TweenEaseFunction(float value);

/// <summary>
/// Per-step callbacks receive the current interpolated value.
/// </summary>
public delegate void TweenFloatValue(float value);
public delegate void TweenVector3Value(Vector3 value);
public delegate void TweenColorValue(Color value);
