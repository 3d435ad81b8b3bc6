/// <summary>
/// Callback signatures that hand listeners the GKBase raising the event, plus a finger's drag
/// delta, a tap count or the object dragged over.
/// </summary>
public delegate void GKEvent(GKBase self);
public delegate void GKDragEvent(int fingerId, GKBase self, UnityEngine.Vector2 deltaPosition);
public delegate void GKTapEvent(GKBase self, int tapCount);
public delegate void GKDragOverEvent(GKBase self, GKBase gkbase);
