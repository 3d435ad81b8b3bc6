/*
 * Caches cover textures by path and version and merges concurrent requests for the same cover into
 * a single load. LoadImage answers from the cache when it can. Otherwise it queues the callback
 * under the key, and the first request also starts LoadTexture through AssetsManager. That load's
 * completion stores the texture, calls every queued callback and drops the queue. Clear and
 * OnDestroy destroy cached textures, and the destroyed flag makes later completions discard their
 * result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace BookStore.EVMETOR
{
    public class CoversData : MonoBehaviour
    {
        private Dictionary<string, Texture2D> dict = new Dictionary<string, Texture2D>();

        private Dictionary<string, List<Action<Texture2D>>> callbacks = new Dictionary<string, List<Action<Texture2D>>>();

        private bool destroyed;

        public BookStore Store
        {
            get { return BookStore.instance; }
        }

        public Texture2D GetTexture2D(string path, int version)
        {
            string key = path + "-" + version;
            if (dict.ContainsKey(key) && dict[key] != null)
            {
                return dict[key];
            }
            else
            {
                return null;
            }
        }
        public void LoadImage(string path, int version, Action<Texture2D> action)
        {
            string key = path + "-" + version;
            if (dict.ContainsKey(key) && dict[key] != null)
            {
                if (action != null)
                {
                    action(dict[key]);
                }
            }
            else
            {
                // Only the request that creates the waiting list starts a load; later requests for
                // the same key just add their callback, null or not.
                bool isFirst = false;
                if (!callbacks.ContainsKey(key))
                {
                    isFirst = true;
                    callbacks[key] = new List<Action<Texture2D>>();
                }

                callbacks[key].Add(action);

                if (isFirst)
                {
                    if (!path.Contains("@2x"))
                    {
                        path = path.Replace(".jpg", "@2x.jpg");
                    }
                    if (string.IsNullOrEmpty(UserPreferences.instance.userKey))
                    {
                        LoadTexture(path, version, key, false);
                    }
                    else
                    {
                        LoadTexture(path, version, key, true);
                    }
                }
            }
        }

        private void LoadTexture(string path, int version, string key, bool ignoreStreamingPath)
        {
            Debug.Log("Cover image path: " + path);
            AssetsManager.instance.Load(path, version, wwwTexture =>
            {
                // Textures 10 pixels or smaller on either side are rejected, as is any result
                // arriving after OnDestroy; then the queued callbacks are dropped without being
                // called.
                if (!destroyed && wwwTexture != null && dict != null && wwwTexture.width > 10 && wwwTexture.height > 10)
                {
                    wwwTexture.wrapMode = TextureWrapMode.Clamp;
                    // An existing key, such as one whose texture was destroyed and now compares
                    // equal to null, keeps its entry, though callbacks still get the new texture.
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, wwwTexture);
                    }
                    for (int i = 0; i < callbacks[key].Count; i++)
                    {
                        if (callbacks[key][i] != null)
                        {
                            callbacks[key][i](wwwTexture);
                        }
                    }
                    callbacks.Remove(key);
                }
                else
                {
                    callbacks.Remove(key);
                }
            }, false, ignoreStreamingPath);
        }

        public void Clear()
        {
            foreach (var p in dict)
            {
                Destroy(p.Value);
            }
            dict.Clear();
        }

        private void OnDestroy()
        {
            destroyed = true;
            Clear();
        }

        public static Texture2D LoadPNG(string filePath)
        {
            Texture2D tex = null;

            if (File.Exists(filePath))
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                // The 2×2 size is only a starting size, since LoadImage resizes the texture to the
                // decoded image; a missing file returns null.
                tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                tex.LoadImage(fileData);
            }
            return tex;
        }
    }
}
