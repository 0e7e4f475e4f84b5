/*
 * Caches one Material per shader name, creating it on first request from Shader.Find. Each
 * material is marked DontSave and named after the last path segment of its shader name. Dispose
 * destroys every cached material and empties the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Throws ArgumentException when the shader cannot be found; nothing is cached in that
        /// case, so a later call retries the lookup.
        /// </summary>
        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                {
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));
                }

                // Example: "Hidden/Post FX/Bloom" gives "PostFX - Bloom"; a name with no slash is
                // used whole, because LastIndexOf returns -1.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            var enumerator = m_Materials.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var material = enumerator.Current.Value;
                GraphicsUtils.Destroy(material);
            }

            // With the cache cleared, a later Get builds fresh materials instead of returning
            // destroyed ones.
            m_Materials.Clear();
        }
    }
}
