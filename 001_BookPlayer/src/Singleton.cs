using UnityEngine;

//
// Singleton - slightly different than the one explcitly outlined in
// Design Patterns. Using a sort of strict schema
//
public class Singleton<T> : MonoBehaviour where T: Singleton<T>{

	//
	// Static Variables
	//
	private static T _mInstance;
	
	/// <summary>
	/// Finds the single scene instance or makes one. If there are several, all are destroyed and a
	/// new one is made that survives scene loads.
	/// </summary>
	protected static Singleton<T> mInstance
	{
		get{
			if (!Singleton<T>._mInstance) {
				// If it doesn't exist. Attempt to find it
				T[] objects = GameObject.FindSceneObjectsOfType(typeof(T)) as T[];
				if(objects.Length != 0){
					//If we have exactly one instance. Use that. Otherwise log an error
					if(objects.Length == 1){
						Singleton<T>._mInstance = objects[0];
                        // The found object is renamed to the type name.
                        Singleton<T>._mInstance.gameObject.name = (typeof(T)).Name;
						return Singleton<T>._mInstance;
					}
					Debug.LogError("You have more than one " + (typeof(T)).Name + " in the scene. You only need 1, it's a singleton!");
					foreach(T obj in objects){
						Destroy (obj.gameObject);
					}
				}
				
				// If there are none in the scene. Create one
				GameObject gameObj = new GameObject( (typeof(T)).Name, typeof(T));
				Singleton<T>._mInstance = gameObj.GetComponent<T>();
				DontDestroyOnLoad (gameObj);
			}
			return Singleton<T>._mInstance;
		}
		set {
			Singleton<T>._mInstance = value as T;
		}
	}
}
