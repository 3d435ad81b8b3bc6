/*
 * Base component for GameKit visuals. It holds a mesh, its materials and per-vertex colors, and
 * forwards finger, tap and drag calls to public delegates. The scale setter marks UpdateFlags bits
 * and queues the object with GKManager, which runs the subclass's UpdateMesh before rendering and
 * then clears the flags. Opacity is applied at once by scaling vertex alphas, and it can be pushed
 * down the children list that each child fills in its Awake.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class GKBase : MonoBehaviour
{
	public GKEvent 			onFingerDown;
	public GKEvent 			onFingerUp;
	public GKEvent 			onFingerOut;
	public GKEvent 			onFingerStationary;
	public GKTapEvent 		onTap;
	public GKDragEvent 		onDrag;
	public GKDragOverEvent 	onDragOver;
	
	[HideInInspector]
	public Mesh 		mesh;
	[HideInInspector]
	public Material[] 	materials;
	[HideInInspector]
	public Color[] 		colors;
	[HideInInspector]
	public Color[] 		_colors;	//altered colors for opacity
	[HideInInspector]
	public float 		_opacity = 1;
	[HideInInspector]
	public bool			ghost;		//allow raycast through
	[System.NonSerialized]
	public UpdateFlags 	updateflags;//dirty info
	
	[HideInInspector]
	public Vector2 		_scale = Vector2.one;
	
	[HideInInspector]
	public Renderer 	_renderer;
	public ArrayList	children = new ArrayList();
	
	public float opacity
	{
		get
		{
			return _opacity;
		}
		set
		{
			UpdateOpacity(value);
		}
	}
	
	public Vector2 scale
	{
		get
		{
			return _scale;
		}
		set
		{
			if (_scale != value)
			{
				_scale = value;
				updateflags |= UpdateFlags.Vertex;
				QueueCommit();
			}
		}
	}

	// Queues this object in the manager's commit list; in edit mode there may be no manager.
	protected void QueueCommit()
	{
		GKManager gkmanager = GKManager.GetInstance();
		if (gkmanager != null)
		{
			gkmanager.Add2CommitList(this);
		}
	}
	
	public virtual void UpdateMesh()
	{
		;
	}
	
	public virtual bool PointOpaque(float c, float r)
	{
		return true;
	}
	
	public bool PointOpaque(RaycastHit hit)
	{
		BoxCollider collider = hit.collider as BoxCollider;
		
		// Maps the hit into the collider's local space, then to 0..1 with y counted down from the
		// top edge. For center (0,0), size (2,2) and a local hit at (0.5,0.5), x is 0.75 and y is
		// 0.25.
		Vector3 hitPoint = collider.transform.InverseTransformPoint(hit.point);
		float x = 0.5f + (-collider.center.x + hitPoint.x) / collider.size.x;
		float y = 0.5f + (collider.center.y - hitPoint.y) / collider.size.y;
		return PointOpaque(x, y);
	}
	
	public void UpdateOpacity(float f)
	{
		if(_opacity == f)
		{
			return;
		}
		
		_opacity = f;
		
		if(mesh == null)
		{
			return;
		}
		
		if(_renderer == null)
		{
			_renderer = GetComponent<MeshRenderer>();
			if(_renderer == null)
			{
				return;
			}
		}
		
		// Zero opacity disables the renderer instead of touching colors; the vertex alphas are
		// recomputed once opacity is nonzero again.
		if(_renderer.enabled != !(_opacity == 0))
		{
			_renderer.enabled = !(_opacity == 0);
			if(_opacity == 0)
			{
				return;
			}
		}
		
		// The copy leaves colors intact, so alphas can be rescaled from the originals each time;
		// for example, alpha 0.8 at opacity 0.5 gives 0.4.
		if(_colors == null || _colors.Length != colors.Length)
		{
			_colors = new Color[colors.Length];
			for(int i = 0 ; i < colors.Length ; i++)
			{
				_colors[i] = colors[i];
			}
		}
		
		for(int i = 0 ; i < colors.Length ; i++)
		{
			_colors[i].a = colors[i].a * _opacity;
		}
		
		mesh.colors = _colors;
	}
	
	public void UpdateOpacityRecursively(float f)
	{
		UpdateOpacity(f);
		
		foreach(GKBase gkbase in children)
		{
			gkbase.UpdateOpacityRecursively(_opacity);
		}
	}
	
	//flags
	[System.Flags]
	public enum UpdateFlags
	{
		None	= 0,
		Vertex	= (1<<0),
		UV		= (1<<1),
		Color	= (1<<2),
		Text	= (1<<3),
		Index	= (1<<4),
	}
	
	public void ForceUpdateMesh()
	{
		updateflags = UpdateFlags.Vertex | UpdateFlags.UV | UpdateFlags.Color | UpdateFlags.Text | UpdateFlags.Index;
		UpdateMesh();
	}
	
	void Awake()
	{
		if (mesh == null) { ForceUpdateMesh(); }
		
		if(transform.parent != null)
		{
			GKBase gkbase = transform.parent.gameObject.GetComponent<GKBase>();
			// The Contains check keeps a child from being registered twice in its parent.
			if(gkbase != null && !gkbase.children.Contains(this))
			{
				gkbase.children.Add(this);
			}
		}
	}
	
	public void SetRQ(int index)
	{
		int count = 0;
		// Gives every renderer material the same render queue and copies the main texture from
		// materials by position, while entries last.
		foreach (var m in renderer.materials)
		{
			m.renderQueue = index;
			if (count < materials.Length) {
				m.mainTexture = materials[count].mainTexture;
			}
			count++;
		}
	}
	
	public virtual void OnFingerStationary()
	{
		if (onFingerStationary != null) { onFingerStationary(this); }
	}
	
	public virtual void OnFingerDown()
	{
		if (onFingerDown != null) { onFingerDown(this); }
	}
	
	public virtual void OnFingerUp()
	{
		if (onFingerUp != null) { onFingerUp(this); }
	}
	
	public virtual void OnFingerOut()
	{
		if (onFingerOut != null) { onFingerOut(this); }
	}
	
	public virtual void OnTap(int tapCount)
	{
		if (onTap != null) { onTap(this, tapCount); }
	}
	
	public virtual void OnDrag(int fingerId, Vector2 deltaPosition)
	{
		if (onDrag != null) { onDrag(fingerId, this, deltaPosition); }
	}
	
	public virtual void OnDragOver(GKBase gkbase)
	{
		if (onDragOver != null) { onDragOver(this, gkbase); }
	}
}
