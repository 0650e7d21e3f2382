using ModelsEngine.Converter;
using ModelsEngine.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace ModelsEngine
{
    /// <summary>
    /// Main model class
    /// </summary>
    public class Model
    {
        /// <summary>
        /// ModelData.version refers to this value.
        /// </summary>
        public const int Version = 1;

        /// <summary>
        /// true if model loaded from binaries called from <see cref="Initialize(byte[])"/> or from <see cref="SetModelData(ModelData)"/>
        /// </summary>
        /// <value></value>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Core model data with all model information
        /// </summary>
        /// <param name="md"></param>
        public void SetModelData(ModelData md)
        {
            // Clear runs first so meshes and textures built from the previous data are destroyed
            // before ids from the new data can match stale cache entries.
            Clear();
            Data = md;
            Initialized = true;
        }

        private List<GameObject> instances;

        private Dictionary<int, Mesh> sharedMeshes;
        private Dictionary<int, Texture> sharedTextures;

        /// <summary>
        /// Root <see cref="GameObjectData"/>
        /// </summary>
        /// <value></value>
        public GameObjectData RootGameObjectData
        {
            get
            {
                if (Initialized)
                {
                    for (int i = 0; i < Data.gameObjects.Length; i++)
                    {
                        if (Data.gameObjects[i].IsRoot)
                        {
                            return Data.gameObjects[i];
                        }
                    }
                }

                return new GameObjectData();
            }
        }
        /// <summary>
        /// Model data
        /// </summary>
        /// <value></value>
        public ModelData Data { get; set; }

        /// <summary>
        /// Creating a model from a binary data
        /// </summary>
        /// <param name="data">mod model data</param>
        /// <returns></returns>
        public async Task Initialize(byte[] data)
        {
            // Cleared for the same reason as in SetModelData. Conversion exceptions are logged,
            // not rethrown, and Initialized is set only once FromBytes completes.
            Clear();

            try
            {
                await Bytes2ModelConverter.FromBytes(this, data);
                Initialized = true;
            }
            catch (Exception ex)
            {
                Debug.LogError("Init Model frombytes ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Instantiate the Model at the root GameObject position and rotation
        /// </summary>
        /// <returns>Task with instantiated GameObject</returns>
        public async Task<GameObject> Instantiate()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Model not initialized");
            }

            GameObjectData rootGameObject = Data.RootGameObject;
            // The root's stored Euler angles become a Quaternion. The root transform produced by
            // the converter is then overwritten with these same values.
            return await Instantiate(rootGameObject.position, Quaternion.Euler(rootGameObject.rotation));
        }

        /// <summary>
        /// Instantiate the Model in the on the context position and rotation.
        /// 
        /// markMeshesAsDontDestroy marks all model meshes that you instantiate with that flag(default: false) as dont destroy,
        /// so that they will not be destroyed after destroying the model,
        /// but in the case of using markMeshesAsDontDestroy, the programmer must destroy those meshes himself.
        /// </summary>
        /// <param name="position">model instantiate position</param>
        /// <param name="rotation">model instantiate rotation</param>
        /// <param name="markMeshesAsDontDestroy">mark all model meshes that you instantiate with that flag as dont destroy</param>
        /// <returns></returns>
        public async Task<GameObject> Instantiate(Vector3 position, Quaternion rotation, bool markMeshesAsDontDestroy = false)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Model not initialized");
            }

            if(instances == null)
            {
                instances = new List<GameObject>();
            }

            if (sharedMeshes == null)
            {
                sharedMeshes = new Dictionary<int, Mesh>();
            }

            if (sharedTextures == null)
            {
                sharedTextures = new Dictionary<int, Texture>();
            }

            // The caches are passed by ref so the converter can fill them. Later instances reuse
            // the meshes and textures stored under the same ids instead of building new ones.
            GameObject res = Model2GameObjectConverter.ToGameObject(this, ref sharedMeshes, ref sharedTextures, markMeshesAsDontDestroy);

            res.transform.position = position;
            res.transform.rotation = rotation;

            instances.Add(res);

            // The conversion above already ran synchronously. This yield only makes the method
            // complete asynchronously.
            await Task.Yield();
            return res;
        }

        /// <summary>
        /// Clear instance
        /// </summary>
        public void Clear()
        {
            // Object.Destroy defers destruction until the end of the current frame. Only the
            // shared assets are destroyed; the objects in instances are left as they are.
            if (sharedMeshes != null)
            {
                foreach (KeyValuePair<int, Mesh> kp in sharedMeshes)
                {
                    GameObject.Destroy(kp.Value);
                }
                sharedMeshes.Clear();
            }

            if (sharedTextures != null)
            {
                foreach (KeyValuePair<int, Texture> kp in sharedTextures)
                {
                    GameObject.Destroy(kp.Value);
                }

                sharedTextures.Clear();
            }
        }
    }
}
