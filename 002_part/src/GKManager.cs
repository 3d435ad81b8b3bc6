/*
 * Collects GKBase objects whose data changed and rebuilds their meshes in OnPreRender, which Unity
 * calls on components of a rendering camera.
 */
using UnityEngine;
using System.Collections;

public class GKManager : MonoBehaviour
{
	bool update;
	
	public static GKManager instance;
	
	ArrayList objs = new ArrayList();
	
	public static float GetTexelSize()
	{
		return 7.68f / Screen.height;
	}
	
	public static GKManager GetInstance()
	{
		if(instance != null)
		{
			return instance;
		}
		
		// Without a cached instance it takes the first one in the scene, else looks among
		// orthographic cameras; with none of either it returns null.
		GKManager[] all = FindObjectsOfType(typeof(GKManager)) as GKManager[];
		
		if(all.Length > 0)
		{
			instance = all[0];
		}
		else
		{
			foreach (Camera camera in Camera.allCameras)
			{
				if(camera.isOrthoGraphic)
				{
					instance = camera.gameObject.GetComponent<GKManager>();
					if(instance == null)
					{
						instance = Camera.main.gameObject.AddComponent<GKManager>();
					}
				}
			}
		}
			
		return instance;
	}
	
	void OnPreRender()
	{
		if(!update)
		{
			return;
		}
		
		foreach (GKBase gkbase in objs)
		{
			gkbase.UpdateMesh();
			gkbase.updateflags = GKBase.UpdateFlags.None;
		}
		
		objs.Clear();
	}
	
	public void Add2CommitList(GKBase obj)
	{
		update = true;
		objs.Add(obj);
	}
}
