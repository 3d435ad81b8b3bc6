/*
 * Shows a prefab, loaded from Resources by a path read from the component data, in place of a
 * mesh. The copy is made when the component is enabled and destroyed when it is disabled.
 */
using System.Collections;
using UnityEngine;
using BookPlayer;

namespace BookPlayer.Components
{
	public class UnityPrefabComponent : MeshComponent
	{
		private string path;

		private GameObject prefab;
		private GameObject instance;
		private UnityPrefab unityPrefab;

		public UnityPrefabComponent() : base()
		{
		}

		public GameObject Instance
		{
			get { return instance; }
		}

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			path = data.Get<string>("path");
		}

		public virtual void SetRenderOrder(ref int renderOrder)
		{
			if (unityPrefab != null)
			{
				unityPrefab.SetRenderOrder(ref renderOrder);
			}
		}

		/// <summary>
		/// Left empty so the base class builds no mesh or renderer of its own.
		/// </summary>
		protected override void CreateMesh(Hashtable data)
		{
		}

		protected override void CreateRenderer(Hashtable data)
		{
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (prefab == null)
			{
				prefab = Resources.Load<GameObject>("BookPlayer/UnityPrefabs/" + path);
			}
			if (prefab == null)
			{
				return;
			}
			if (instance == null)
			{
				instance = Instantiate(prefab);
			}
			if (instance == null)
			{
				return;
			}
			// The copy is reset to the component's own position, scale and rotation.
			instance.transform.SetParent(transform);
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
			instance.transform.localEulerAngles = Vector3.zero;
			unityPrefab = instance.GetComponent<UnityPrefab>();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (instance != null)
			{
				Destroy(instance);
				instance = null;
			}
			// Dropping the prefab reference lets UnloadUnusedAssets free it; the next enable loads
			// it again.
			prefab = null;
			Resources.UnloadUnusedAssets();
		}
	}
}
