/*
 * Delegate signatures for GKBase events; each passes the GKBase raising it.
 */
using UnityEngine;

public delegate void	GKEvent				(GKBase self);
public delegate void	GKTapEvent			(GKBase self, int tapCount);
public delegate void	GKDragEvent			(int fingerId, GKBase self, Vector2 deltaPosition);
public delegate void	GKDragOverEvent		(GKBase self, GKBase over);
