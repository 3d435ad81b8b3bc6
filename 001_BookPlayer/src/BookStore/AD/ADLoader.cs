/*
 * Fetches ad data and images through the shared AssetsManager from the server root given at
 * construction. LoadData skips the request when offline and hands back null. It also treats
 * payloads under 32 bytes as empty. LoadImage returns a non-readable texture.
 */
using UnityEngine;

namespace BookStore.AD
{
    public class ADLoader
    {

        string server;

        public ADLoader(string server)
        {
            this.server = server;
        }
        public void LoadData(string path, System.Action<byte[]> onComplete)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                if (onComplete != null)
                {
                    onComplete(null);
                }
                return;
            }

            AssetsManager.instance.Load(server, path, 0, (WWW www) =>
            {
                // When the loader hands back a null WWW, onComplete is never called.
                if (www != null)
                {
                    // A response shorter than 32 bytes is reported as null, so callers see it the
                    // same as a failed or offline load.
                    if (www.bytes.Length < 32)
                    {
                        if (onComplete != null)
                        {
                            onComplete(null);
                        }
                    }
                    else
                    {
                        if (onComplete != null)
                        {
                            onComplete(www.bytes);
                        }
                    }

                    www.Dispose();
                }
            });
        }

        public void LoadImage(string path, System.Action<Texture2D> action)
        {
            AssetsManager.instance.Load(server, path, 0, (WWW www) =>
            {
                if (www != null)
                {
                    var texture = www.textureNonReadable;
                    if (action != null)
                    {
                        action(texture);
                    }
                    www.Dispose();
                }
            },false);
        }
    }

}
