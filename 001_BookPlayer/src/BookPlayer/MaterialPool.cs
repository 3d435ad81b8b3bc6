/*
 * Shares one Material per shader and texture key, and ties each material's texture loading to the
 * scene or node that uses it. Materials are keyed by the shader's instance ID and the main key,
 * plus the secondary key in the node overload. The first request by an owner for a key registers a
 * texture load through the assets manager, and repeat requests by that owner return the cached
 * material at once. Another owner asking for the same key gets the same material but its own load
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BookPlayer {
    public class MaterialPool : MonoBehaviour {

        public Shader[] shaders;
        public Dictionary<string, Material> materials = new Dictionary<string, Material>();
        /// <summary>
        /// Each entry is the owner's id, a bar, and the material key.
        /// </summary>
        public HashSet<string> registeredNodeMaterials = new HashSet<string>();

        public void RemoveAll()
        {
            foreach (var i in materials)
            {
                if (i.Value != null)
                {
                    Destroy(i.Value);
                }
            }
            materials.Clear();
            registeredNodeMaterials.Clear();
        }

        public Material Register<T>(Scene scene, string shaderName, string mainKey, Action<Material, T> onUpdate, T userData)
        {

            //find shader
            if (string.IsNullOrEmpty(shaderName))
            {
                // In this overload an empty or null name falls back to the shader
                // BookPlayer/Default.
                shaderName = "Default";
            }

            Shader shader = Shader.Find("BookPlayer/" + shaderName);
            if (shader == null)
            {
                Debug.LogError("Shader not found: " + shaderName);
                return null;
            }

            string key = shader.GetInstanceID() + "." + mainKey;

            Material material;
            if (!materials.TryGetValue(key, out material))
            {
                materials[key] = material = new Material(shader);
            }
            else
            if (registeredNodeMaterials.Contains(scene.id + "|" + key))
            {
                return material;
            }

            registeredNodeMaterials.Add(scene.id + "|" + key);

            //load texture
            scene.player.assetsManager.Register<Texture2D>(scene, mainKey, (texture)=> {

                //apply
                if (material != null)
                {
                    material.mainTexture = texture;
                }

                //invoke handler
                if (onUpdate != null)
                {
                    onUpdate(material, userData);
                }

            });
            return material;
        }

        public Material Register<T>(Node node, string shaderName, string mainKey, string secondaryKey, Action<Material, T> onUpdate, T userData)
        {
            // Wraps the typed handler so it receives userData; onUpdate is called without a null
            // check, so it has to be supplied.
            return Register(node, shaderName, mainKey, secondaryKey, (Material material) => {
                onUpdate(material, userData);
            });
        }

        public Material Register(Node node, string shaderName, string mainKey, string secondaryKey = null, Action<Material> onUpdate = null)
        {

			//find shader
			if (shaderName == null)
			{
				shaderName = "Default";
			}

			Shader shader = Shader.Find("BookPlayer/" + shaderName);
            if (shader == null)
            {
                Debug.LogError("Shader not found: " + shaderName);
                return null;
            }

            // Example: shader ID 1234 with the keys "page" and "mask" gives the key
            // 1234.page.mask.
            string key = shader.GetInstanceID() + "." + mainKey + ((secondaryKey != null) ? "." + secondaryKey : "");
            Material material;
            if (!materials.TryGetValue(key, out material))
            {
                materials[key] = material = new Material(shader);
            }
            else
            if (registeredNodeMaterials.Contains(node.id + "|" + key))
            {
                return material;
            }

            registeredNodeMaterials.Add(node.id + "|" + key);

            //load texture
            node.player.assetsManager.Register<Texture2D>(node, mainKey, (texture) => {

                //apply
                if (material != null)
                {
                    material.mainTexture = texture;
                }

                // With no secondary key, the main texture also fills _SecondTex when the shader
                // has that property.
                if (secondaryKey == null && material.HasProperty("_SecondTex"))
                {
                    material.SetTexture("_SecondTex", texture);
                }

                //invoke handler
                if (onUpdate != null)
                {
                    onUpdate(material);
                }

            });

            if (secondaryKey != null)
            {
                // The secondary texture loads separately, so onUpdate runs once for each texture
                // that arrives.
                node.player.assetsManager.Register<Texture2D>(node, secondaryKey, (texture) => {

                    material.SetTexture("_SecondTex", texture);
                    //invoke handler
                    if (onUpdate != null)
                    {
                        onUpdate(material);
                    }
                });
            }

            return material;
        }

    }

}
