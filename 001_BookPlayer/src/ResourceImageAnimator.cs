/*
 * Plays a frame animation on a RawImage using textures loaded through Resources. Play loads frames
 * fromIndex through toIndex and starts the NukeMethod coroutine, which swaps the texture every
 * animationSpeed seconds and loops or ping-pongs as configured. Stop halts the coroutine and
 * unloads the frames. Enabling starts playback when playOnEnable is set, and disabling always
 * stops it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ResourceImageAnimator : MonoBehaviour
{
    public string path;
    public string imageName;
    public int fromIndex;
    public int toIndex;
    public RawImage image;
    public float animationSpeed;
    public bool playOnEnable;

    public bool loop = true;
    public bool pinpong = true;

    private Texture2D[] textures;

    #region Functions
    public void LoadImages()
    {
        // The frame count is inclusive: fromIndex 3 and toIndex 6 give 4 textures, named
        // path+imageName+3 through path+imageName+6.
        int i = Mathf.Abs(toIndex - fromIndex) + 1;    
        this.textures = new Texture2D[i];

        int count = 0;
        for (int k = this.fromIndex; k <= this.toIndex; k++)
        {
            // The texture with the retina suffix is tried first, and the plain name is loaded when
            // it is missing.
            this.textures[count] = Resources.Load<Texture2D>(path + this.imageName + k + BookStore.ScenesManager.instance.retinaSuffix);
            if (this.textures[count] == null)
            {
                NDebug.Log("not found retina image at path:" + path + this.imageName + k);
                this.textures[count] = Resources.Load<Texture2D>(path + this.imageName + k);
            }
            count++;
        }
    }

    public void UnloadImages()
    {
        image.texture = null;
        if (textures != null)
        {
            for (int i = 0; i < textures.Length; ++i)
            {
                Texture2D texture = textures[i];
                textures[i] = null;
                Resources.UnloadAsset(texture);
                texture = null;
            }
            textures = null;
        }
    }

    /// <summary>
    /// With 4 frames and both loop and pinpong on, the order is 0,1,2,3,3,2,1,0,0,1 and so on,
    /// because each end frame is shown once per direction. With loop on and pinpong off the order
    /// is 0,1,2,3,0. With loop off, playback stops after waiting on the last frame.
    /// </summary>
    public IEnumerator NukeMethod()
    {
        bool forward = true;
        int i = 0;
        bool play = true;
        int count = textures.Length;
        while (play)
        {
            image.texture = textures[i];
            yield return new WaitForSeconds(animationSpeed);

            if (forward)
            {
                ++i;
                if (i == count)
                {
                    if (!loop)
                    {
                        yield break;
                    }
                    if (pinpong)
                    {
                        forward = false;
                        --i;
                    }
                    else
                    {
                        i = 0;
                    }
                }
            }
            else
            {
                --i;
                if (i < 0)
                {
                    if (!loop)
                    {
                        yield break;
                    }
                    if (pinpong)
                    {
                        forward = true;
                        ++i;
                    }
                    else
                    {
                        i = count - 1;
                    }
                }
            }
        }
    }

    public void Play()
    {
        LoadImages();
        // Started by name so that StopCoroutine with the same string can stop it.
        StartCoroutine("NukeMethod");
    }

    public void Stop()
    {
        StopCoroutine("NukeMethod");
        UnloadImages();
    }
    #endregion

    #region Unity callbacks
    private void OnEnable()
    {
        if (playOnEnable)
        {
            Play();
        }
    }

    private void OnDisable()
    {
        Stop();
    }
    #endregion
}
