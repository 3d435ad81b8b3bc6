/*
 * Extracts an AR coloring page from a book folder. It reads and decompresses the project's
 * out.datalzf index and finds the first listed file ending in -ar-paint.png. That file is loaded
 * from the same folder and turned gray by copying each pixel's blue value into red and green, then
 * written as PNG to outFilePath. Returns true only when that file was written.
 */
using UnityEngine;
using System;
using System.Collections;
using Lzf;

public class PlayerMisc
{
    public static bool GetARColoringImage(string projectPath, string outFilePath)
    {
        var url = projectPath + "/out.datalzf";
        if (url[0] == '/' || url[1] == ':')
            url = "file://" + url;

        var www = new WWW(url);

        // Blocks the calling thread until the download finishes.
        while (!www.isDone) { }

        if (!string.IsNullOrEmpty(www.error))
            return false;

        Hashtable ht = BOR.Decode(LZF.Decompress(www.bytes)) as Hashtable;
        if (ht == null)
            return false;

        ArrayList files = ht["files"] as ArrayList;
        foreach (string f in files)
        {
            if (f.EndsWith("-ar-paint.png"))
            {
                var tex = new Texture2D(1, 1);

                // Cutting "out.datalzf" off the URL leaves the folder with its trailing slash, so
                // f is fetched from beside the index.
                var texWWW = new WWW(url.Substring(0, url.Length - "out.datalzf".Length) + f);
                while (!texWWW.isDone) { }
                
                if (!string.IsNullOrEmpty(texWWW.error))
                    return false;

                if (!tex.LoadImage(texWWW.bytes))
                {
                    GameObject.Destroy(tex);
                    return false;
                }

                var pixels = tex.GetPixels32();

                // Alpha is left unchanged; only red and green take the blue value.
                for (int j = 0; j < pixels.Length; j++)
                    pixels[j].r = pixels[j].g = pixels[j].b;

                tex.SetPixels32(pixels);

                System.IO.File.WriteAllBytes(outFilePath, tex.EncodeToPNG());

                GameObject.Destroy(tex);

                return true;
            }
        }

        return false;
    }
}
