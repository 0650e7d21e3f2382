namespace ModelsEngine.Data
{
    /// <summary>
    /// Full data of model
    /// </summary>
    public struct ModelData
    {
        /// <summary>
        /// <see cref="Model.Version"/>
        /// </summary>
        public int version;

        /// <summary>
        /// For Debuging
        /// </summary>
        public string textData;

        /// <summary>
        /// <see cref="GameObjectData"/> array
        /// </summary>
        public GameObjectData[] gameObjects;

        /// <summary>
        /// <see cref="MeshData"/> array
        /// </summary>
        public MeshData[] meshes;

        /// <summary>
        /// <see cref="MaterialData"/> array
        /// </summary>
        public MaterialData[] materials;

        /// <summary>
        /// <see cref="TextureData"/> array
        /// </summary>
        public TextureData[] textures;

        /// <summary>
        /// <see cref="ColliderData"/> array
        /// </summary>
        public ColliderData[] colliders;

        /// <summary>
        /// <see cref="LODGroupData"/> array
        /// </summary>
        public LODGroupData[] lodGroups;

        /// <summary>
        /// <see cref="AnimationData"/> array
        /// </summary>
        public AnimationData[] animations;

        /// <summary>
        /// Root GameObject of model <see cref="GameObjectData"/> array
        /// </summary>
        /// <value></value>
        public GameObjectData RootGameObject
        {
            // Returns the first root in array order when several objects have parentId 0. A null
            // array or no root yields a default GameObjectData. That default itself reports IsRoot
            // and has zero position and rotation.
            get
            {
                if (gameObjects != null)
                {
                    for (int i = 0; i < gameObjects.Length; i++)
                    {
                        if (gameObjects[i].IsRoot)
                        {
                            return gameObjects[i];
                        }
                    }
                }

                return new GameObjectData();
            }
        }

        /// <summary>
        /// Descover <see cref="GameObjectData"/> by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GameObjectData GetGameObjectDataById(int id)
        {
            // Linear search, and the first match wins when ids repeat. gameObjects must be set,
            // because there is no null check here as there is in RootGameObject. A miss returns a
            // default with id 0, so it cannot be told apart from an entry whose id is 0.
            for (int i = 0; i < gameObjects.Length; i++)
            {
                if (gameObjects[i].id == id)
                {
                    return gameObjects[i];
                }
            }
            return new GameObjectData();
        }

        /// <summary>
        /// Descover <see cref="MeshData"/> by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MeshData GetMeshDataById(int id)
        {
            // Same search as GetGameObjectDataById: the first match wins and a miss returns a
            // default MeshData. meshes must be non-null.
            for (int i = 0; i < meshes.Length; i++)
            {
                if (meshes[i].id == id)
                {
                    return meshes[i];
                }

            }
            return new MeshData();
        }

        /// <summary>
        /// Descover <see cref="MaterialData"/> by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MaterialData GetMaterialDataById(int id)
        {
            // Same search: the first match wins and a miss returns a default MaterialData.
            // materials must be non-null.
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].id == id)
                {
                    return materials[i];
                }
            }
            return new MaterialData();
        }

        /// <summary>
        /// Descover <see cref="TextureData"/> by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TextureData GetTextureDataById(int id)
        {
            // Same search: the first match wins and a miss returns a default TextureData. textures
            // must be non-null.
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i].id == id)
                {
                    return textures[i];
                }
            }
            return new TextureData();
        }

        /// <summary>
        /// Descover <see cref="ColliderData"/> by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ColliderData GetColliderDataById(int id)
        {
            // Same search: the first match wins and a miss returns a default ColliderData.
            // colliders must be non-null.
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].id == id)
                {
                    return colliders[i];
                }
            }
            return new ColliderData();
        }

        public override bool Equals(object obj)
        {
            ModelData other = (ModelData)obj;
            // Models with different version values never compare equal, even when all the arrays
            // match.
            if (!version.Equals(other.version))
            {
                return false;
            }
            // textData takes part in equality, so debug text alone can make otherwise identical
            // models unequal.
            if (!Comparer.EqualsStrings(textData, other.textData))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(gameObjects, other.gameObjects))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(meshes, other.meshes))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(materials, other.materials))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(textures, other.textures))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(colliders, other.colliders))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(lodGroups, other.lodGroups))
            {
                return false;
            }
            if (!Comparer.EqualsIEnumerable(animations, other.animations))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

}
