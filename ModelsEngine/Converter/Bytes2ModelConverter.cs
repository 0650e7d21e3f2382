/*
 * Decodes a binary model blob into a ModelData tree and stores it on a Model. FromBytes hands the
 * byte array to a dedicated thread, which wraps it in a MemoryStream and blocks on ReadModelData;
 * the result or the exception comes back through a TaskCompletionSource. ReadModelData reads a
 * version, a text field and seven count-prefixed sections in fixed order, and each section calls a
 * per-record reader that is built from the primitive readers lower down. Every reader advances the
 * one shared stream position, so fields must be read in exactly the order the writer emitted them.
 * Negative counts or lengths decode to null and zero decodes to empty.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ModelsEngine.Data;
using UnityEngine;

namespace ModelsEngine.Converter
{
    /// <summary>
    /// Stateless extension methods on Model and MemoryStream; separate decodes on separate streams
    /// share nothing.
    /// </summary>
    public static class Bytes2ModelConverter
    {
        /// <summary>
        /// model.Data is replaced only after the whole stream has decoded; if decoding fails, the
        /// exception surfaces here and Data keeps its previous value. The assignment runs wherever
        /// the await resumes, which is the captured synchronization context of a caller on Unity's
        /// main thread.
        /// </summary>
        public static async Task FromBytes(this Model model, byte[] bytes)
        {
            model.Data = await RunOnCustomThreadAsync(bytes);
        }

        // Метод-обертка: запускает тяжелую работу на выделенном потоке,
        // но возвращает awaitable Task, который безопасно возвращается в Unity
        private static Task<ModelData> RunOnCustomThreadAsync(byte[] bytes)
        {
            // Bridges the raw thread to an awaitable task; the worker completes it through one of
            // the two calls below.
            var tcs = new TaskCompletionSource<ModelData>();

            // A new Thread is created for each call instead of using a thread-pool task, so each
            // decode gets its own thread.
            Thread thread = new Thread(() =>
            {
                try
                {
                    ModelData res = default;

                    // The stream is disposed only after Result has returned, so no reader touches
                    // it after disposal.
                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        // Result blocks this worker thread until the async reader finishes. As a
                        // result, any exception arrives wrapped in an AggregateException, and that
                        // wrapper is what SetException stores and what the awaiting caller
                        // receives.
                        res = ms.ReadModelData().Result;
                    }


                    tcs.SetResult(res); // Успешно завершаем
                }
                catch (Exception e)
                {
                    tcs.SetException(e); // Передаем ошибку в Unity
                }
            });

            thread.Start();
            // Returned at once; the caller resumes when the worker calls SetResult or
            // SetException.
            return tcs.Task;
        }


        /// <summary>
        /// Bound check made before an array is allocated: it throws if count elements of at least
        /// elementSize bytes each cannot fit in the bytes left. It divides remaining instead of
        /// multiplying count, so no int overflow can occur. Example: with 100 bytes left and
        /// elementSize 12 the limit is 8, so count 9 throws and count 8 passes. With elementSize 1
        /// the check only assumes one byte per record, a lower bound for records of variable size.
        /// </summary>
        private static void EnsureAvailable(MemoryStream ms, int count, int elementSize)
        {
            long remaining = ms.Length - ms.Position;
            if (remaining < 0 || count > remaining / elementSize)
            {
                throw new EndOfStreamException("Element count exceeds remaining data length.");
            }
        }

        /// <summary>
        /// Sections follow the order version, textData, gameObjects, meshes, materials, textures,
        /// colliders, lodGroups, animations. Each section is an int count followed by that many
        /// records.
        /// </summary>
        public static async Task<ModelData> ReadModelData(this MemoryStream ms)
        {
            ModelData res = default;

            // version
            res.version = await ms.ReadInt();

            // textData
            res.textData = await ms.ReadString();

            int count;

            // gameObjects
            count = await ms.ReadInt();
            // A negative count skips the section and leaves its array at its default null; zero
            // creates an empty array and reads nothing further.
            if (count >= 0)
            {
                // Records here vary in size, so elementSize 1 rejects only counts larger than the
                // number of remaining bytes, and it does so before the array is allocated.
                EnsureAvailable(ms, count, 1);
                res.gameObjects = new GameObjectData[count];
                for (int i = 0; i < count; i++)
                {
                    res.gameObjects[i] = await ms.ReadGameObjectData();
                }
            }

            // meshes
            count = await ms.ReadInt();
            if (count >= 0)
            {
                EnsureAvailable(ms, count, 1);
                res.meshes = new MeshData[count];
                for (int i = 0; i < count; i++)
                {
                    res.meshes[i] = await ms.ReadMeshData();
                }
            }

            // materials
            count = await ms.ReadInt();
            if (count >= 0)
            {
                EnsureAvailable(ms, count, 1);
                res.materials = new MaterialData[count];
                for (int i = 0; i < count; i++)
                {
                    res.materials[i] = await ms.ReadMaterialData();
                }
            }

            // textures
            count = await ms.ReadInt();
            if (count >= 0)
            {
                EnsureAvailable(ms, count, 1);
                res.textures = new TextureData[count];
                for (int i = 0; i < count; i++)
                {
                    res.textures[i] = await ms.ReadTextureData();
                }
            }

            // colliders
            count = await ms.ReadInt();
            if (count >= 0)
            {
                EnsureAvailable(ms, count, 1);
                res.colliders = new ColliderData[count];
                for (int i = 0; i < count; i++)
                {
                    res.colliders[i] = await ms.ReadColliderData();
                }
            }

            // lodGroups
            count = await ms.ReadInt();
            if (count >= 0)
            {
                EnsureAvailable(ms, count, 1);
                res.lodGroups = new LODGroupData[count];
                for (int i = 0; i < count; i++)
                {
                    res.lodGroups[i] = await ms.ReadLODGroupData();
                }
            }

            // animations
            count = await ms.ReadInt();
            if (count >= 0)
            {
                EnsureAvailable(ms, count, 1);
                res.animations = new AnimationData[count];
                for (int i = 0; i < count; i++)
                {
                    res.animations[i] = await ms.ReadAnimationData();
                }
            }

            return res;
        }

        /// <summary>
        /// Layout: id, name, meshId, colliderId, parentId, then position, rotation and scale as
        /// three floats each, then a length-prefixed list of child ids. Links to other records are
        /// plain int ids.
        /// </summary>
        public static async Task<GameObjectData> ReadGameObjectData(this MemoryStream ms)
        {
            GameObjectData res = default;

            res.id = await ms.ReadInt();
            res.name = await ms.ReadString();
            res.meshId = await ms.ReadInt();
            res.colliderId = await ms.ReadInt();
            res.parentId = await ms.ReadInt();
            res.position = await ms.ReadVector3();
            res.rotation = await ms.ReadVector3();
            res.scale = await ms.ReadVector3();
            res.children = await ms.ReadInts();

            return res;
        }

        /// <summary>
        /// Header of ids, name, material id, skin flag and root bone id, followed by ten
        /// length-prefixed arrays in exactly this order. Each array can separately be null
        /// (negative length) or empty, so a mesh without normals or UVs costs only the four-byte
        /// length of each.
        /// </summary>
        public static async Task<MeshData> ReadMeshData(this MemoryStream ms)
        {
            MeshData res = default;

            res.id = await ms.ReadInt();
            res.gameObjectId = await ms.ReadInt();
            res.name = await ms.ReadString();
            res.materialId = await ms.ReadInt();
            res.isSkin = await ms.ReadBool();
            res.rootBoneId = await ms.ReadInt();

            res.vertices = await ms.ReadVectors3();
            res.normals = await ms.ReadVectors3();
            res.tangents = await ms.ReadVectors4();
            res.triangles = await ms.ReadInts();
            res.colors = await ms.ReadColors();
            res.uv = await ms.ReadVectors2();
            res.uv2 = await ms.ReadVectors2();
            res.boneIds = await ms.ReadInts();
            res.boneWeights = await ms.ReadBones();
            res.bindposes = await ms.ReadMatrices();

            return res;
        }

        /// <summary>
        /// Fixed 32 bytes: four int indices followed by four float weights, which matches the
        /// elementSize that ReadBones passes to EnsureAvailable.
        /// </summary>
        public static async Task<BoneWeight> ReadBoneWeight(this MemoryStream ms)
        {
            BoneWeight res = default;

            res.boneIndex0 = await ms.ReadInt();
            res.boneIndex1 = await ms.ReadInt();
            res.boneIndex2 = await ms.ReadInt();
            res.boneIndex3 = await ms.ReadInt();
            res.weight0 = await ms.ReadFloat();
            res.weight1 = await ms.ReadFloat();
            res.weight2 = await ms.ReadFloat();
            res.weight3 = await ms.ReadFloat();

            return res;
        }

        /// <summary>
        /// Color takes 16 bytes, and offset and scale are each read as a 12-byte Vector3 of three
        /// floats. The record ends with an int and a one-byte bool.
        /// </summary>
        public static async Task<MaterialData> ReadMaterialData(this MemoryStream ms)
        {
            MaterialData res = default;

            res.id = await ms.ReadInt();
            res.name = await ms.ReadString();
            res.shaderName = await ms.ReadString();
            res.color = await ms.ReadColor();
            res.mainTextureId = await ms.ReadInt();
            res.mainTextureOffset = await ms.ReadVector3();
            res.mainTextureScale = await ms.ReadVector3();
            res.lightmapTextureId = await ms.ReadInt();
            res.mrEnabled = await ms.ReadBool();

            return res;
        }

        /// <summary>
        /// The texture payload stays as the raw bytes returned by ReadBytes; nothing here decodes
        /// it.
        /// </summary>
        public static async Task<TextureData> ReadTextureData(this MemoryStream ms)
        {
            TextureData res = default;

            res.id = await ms.ReadInt();
            res.name = await ms.ReadString();
            res.bytes = await ms.ReadBytes();

            return res;
        }

        /// <summary>
        /// The type int chooses which shape fields follow: Box has center and size, Capsule has
        /// center, radius, height and direction, Sphere has center and radius, and Mesh has a mesh
        /// id and a convex flag.
        /// </summary>
        public static async Task<ColliderData> ReadColliderData(this MemoryStream ms)
        {
            ColliderData res = default;

            res.id = await ms.ReadInt();
            res.isTrigger = await ms.ReadBool();
            // The cast accepts any int. A value matching none of the four branches reads no
            // further bytes, so the next collider starts right after the type and every shape
            // field stays default.
            res.type = (ColliderType)await ms.ReadInt();

            if (res.type == ColliderType.Box)
            {
                res.center = await ms.ReadVector3();
                res.size = await ms.ReadVector3();
            }
            else if (res.type == ColliderType.Capsule)
            {
                res.center = await ms.ReadVector3();
                res.radius = await ms.ReadFloat();
                res.height = await ms.ReadFloat();
                res.direction = await ms.ReadInt();
            }
            else if (res.type == ColliderType.Sphere)
            {
                res.center = await ms.ReadVector3();
                res.radius = await ms.ReadFloat();
            }
            else if (res.type == ColliderType.Mesh)
            {
                res.meshId = await ms.ReadInt();
                res.convex = await ms.ReadBool();
            }

            return res;
        }

        /// <summary>
        /// One level: two floats followed by a length-prefixed int list, so its size depends on the
        /// list.
        /// </summary>
        public static async Task<LODData> ReadLODData(this MemoryStream ms)
        {
            LODData res = default;

            res.fadeTransitionWidth = await ms.ReadFloat();
            res.screenRelativeTransitionHeight = await ms.ReadFloat();
            res.ids = await ms.ReadInts();

            return res;
        }

        /// <summary>
        /// Header of an int, a one-byte bool and an int, followed by a length-prefixed list of LOD
        /// levels.
        /// </summary>
        public static async Task<LODGroupData> ReadLODGroupData(this MemoryStream ms)
        {
            LODGroupData res = default;

            res.gameObjectId = await ms.ReadInt();
            res.animateCrossFading = await ms.ReadBool();
            res.fadeMode = await ms.ReadInt();

            res.lods = await ms.ReadLODs();

            return res;
        }

        /// <summary>
        /// Eight 4-byte values, 32 bytes in all, which is why ReadKeyFrames checks with elementSize
        /// 32. Ints and floats are interleaved, so this order is part of the format.
        /// </summary>
        public static async Task<KeyFrameData> ReadKeyFrameData(this MemoryStream ms)
        {
            KeyFrameData res = default;

            res.inTangent = await ms.ReadFloat();
            res.inWeight = await ms.ReadFloat();
            res.outTangent = await ms.ReadFloat();
            res.outWeight = await ms.ReadFloat();
            res.tangentMode = await ms.ReadInt();
            res.time = await ms.ReadFloat();
            res.value = await ms.ReadFloat();
            res.weightedMode = await ms.ReadInt();

            return res;
        }

        /// <summary>
        /// Strings and ints are interleaved as path, postWrapMode, preWrapMode, propertyName, type,
        /// and the keyframe list comes last; post is read before pre.
        /// </summary>
        public static async Task<AnimationCurveData> ReadAnimationCurveData(this MemoryStream ms)
        {
            AnimationCurveData res = default;

            res.path = await ms.ReadString();
            res.postWrapMode = await ms.ReadInt();
            res.preWrapMode = await ms.ReadInt();
            res.propertyName = await ms.ReadString();
            res.type = await ms.ReadString();

            res.keys = await ms.ReadKeyFrames();

            return res;
        }

        /// <summary>
        /// Animations nest as AnimationData, then clips, then curves, then keyframes, and each
        /// level has its own length prefix.
        /// </summary>
        public static async Task<AnimationClipData> ReadAnimationClipData(this MemoryStream ms)
        {
            AnimationClipData res = default;

            res.name = await ms.ReadString();
            res.frameRate = await ms.ReadFloat();
            res.legacy = await ms.ReadBool();
            res.localBoundsCenter = await ms.ReadVector3();
            res.localBoundsSize = await ms.ReadVector3();
            res.wrapMode = await ms.ReadInt();

            res.curves = await ms.ReadCurves();

            return res;
        }

        /// <summary>
        /// Field order mixes types: bool, int, int, two Vector3, bool, int, then the clip list.
        /// Reordering any of them shifts every later byte.
        /// </summary>
        public static async Task<AnimationData> ReadAnimationData(this MemoryStream ms)
        {
            AnimationData res = default;

            res.animatePhysics = await ms.ReadBool();
            res.cullingType = await ms.ReadInt();
            res.gameObjectId = await ms.ReadInt();
            res.localBoundsCenter = await ms.ReadVector3();
            res.localBoundsSize = await ms.ReadVector3();
            res.playAutomatically = await ms.ReadBool();
            res.wrapMode = await ms.ReadInt();

            res.clips = await ms.ReadClips();

            return res;
        }

        /// <summary>
        /// Reads 16 bytes as r, g, b, a floats. BitConverter decodes in the host's byte order, so
        /// writer and reader must agree on endianness.
        /// </summary>
        public static async Task<Color> ReadColor(this MemoryStream ms)
        {
            var buff = new byte[4 * 4];
            await ms.ReadAsync(buff, 0, buff.Length);
            return new Color(
                BitConverter.ToSingle(buff, 0),
                BitConverter.ToSingle(buff, 4),
                BitConverter.ToSingle(buff, 8),
                BitConverter.ToSingle(buff, 12));
        }

        /// <summary>
        /// Reads 16 bytes as x, y, z, w.
        /// </summary>
        public static async Task<Vector4> ReadVector4(this MemoryStream ms)
        {
            var buff = new byte[4 * 4];
            await ms.ReadAsync(buff, 0, buff.Length);
            return new Vector4(
                BitConverter.ToSingle(buff, 0),
                BitConverter.ToSingle(buff, 4),
                BitConverter.ToSingle(buff, 8),
                BitConverter.ToSingle(buff, 12));
        }

        /// <summary>
        /// Reads 12 bytes as x, y, z.
        /// </summary>
        public static async Task<Vector3> ReadVector3(this MemoryStream ms)
        {
            var buff = new byte[4 * 3];
            await ms.ReadAsync(buff, 0, buff.Length);
            return new Vector3(
                BitConverter.ToSingle(buff, 0),
                BitConverter.ToSingle(buff, 4),
                BitConverter.ToSingle(buff, 8));
        }

        /// <summary>
        /// Reads 8 bytes as x and y. The Vector2 reaches Task&lt;Vector3&gt; through Unity's
        /// implicit conversion, which sets z to 0.
        /// </summary>
        public static async Task<Vector3> ReadVector2(this MemoryStream ms)
        {
            var buff = new byte[4 * 2];
            await ms.ReadAsync(buff, 0, buff.Length);
            return new Vector2(
                BitConverter.ToSingle(buff, 0),
                BitConverter.ToSingle(buff, 4));
        }

        /// <summary>
        /// Unity's Matrix4x4 constructor takes its four Vector4 arguments as columns, so the stream
        /// holds the matrix column by column, 64 bytes in all, which matches the elementSize in
        /// ReadMatrices.
        /// </summary>
        public static async Task<Matrix4x4> ReadMatrix4x4(this MemoryStream ms)
        {
            var r0 = await ms.ReadVector4();
            var r1 = await ms.ReadVector4();
            var r2 = await ms.ReadVector4();
            var r3 = await ms.ReadVector4();
            return new Matrix4x4(r0, r1, r2, r3);
        }

        /// <summary>
        /// Reads 4 bytes as a single-precision float.
        /// </summary>
        public static async Task<float> ReadFloat(this MemoryStream ms)
        {
            var buff = new byte[4];
            await ms.ReadAsync(buff, 0, buff.Length);
            return BitConverter.ToSingle(buff, 0);
        }
        /// <summary>
        /// Reads 4 bytes as a 32-bit signed int; every count and length prefix in the format passes
        /// through here.
        /// </summary>
        public static async Task<int> ReadInt(this MemoryStream ms)
        {
            var buff = new byte[4];
            await ms.ReadAsync(buff, 0, buff.Length);
            return BitConverter.ToInt32(buff, 0);
        }
        /// <summary>
        /// Reads one byte; any nonzero value is true.
        /// </summary>
        public static async Task<bool> ReadBool(this MemoryStream ms)
        {
            var buff = new byte[1];
            await ms.ReadAsync(buff, 0, buff.Length);
            return BitConverter.ToBoolean(buff, 0);
        }

        /// <summary>
        /// Layout is an int byte count followed by that many UTF-8 bytes. The length counts bytes,
        /// not characters: "é" is stored with length 2.
        /// </summary>
        public static async Task<string> ReadString(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            // A negative length yields null and zero yields an empty string, and neither reads
            // further, so null and empty come back as different values.
            if (len < 0)
            {
                return null;
            }
            if (len == 0)
            {
                return string.Empty;
            }

            EnsureAvailable(ms, len, 1);
            var buff = new byte[len];
            await ms.ReadAsync(buff, 0, buff.Length);
            return Encoding.UTF8.GetString(buff);
        }

        /// <summary>
        /// Reads the whole list into one buffer of len*4 bytes and slices it. Example: len 3 reads
        /// 12 bytes and takes ints at offsets 0, 4 and 8.
        /// </summary>
        public static async Task<int[]> ReadInts(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            // Zero and negative lengths are handled before EnsureAvailable, so an empty or null
            // list is accepted even at the very end of the stream.
            if (len == 0)
            {
                return new int[0];
            }
            if (len < 0)
            {
                return null;
            }

            // After this check len*4 is no larger than the remaining bytes, so the buffer size
            // below cannot overflow.
            EnsureAvailable(ms, len, 4);
            var buff = new byte[len * 4];
            await ms.ReadAsync(buff, 0, buff.Length);
            var res = new int[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = BitConverter.ToInt32(buff, i * 4);
            }

            return res;
        }

        /// <summary>
        /// Same convention as the other list readers: zero gives an empty array, a negative length
        /// gives null, and otherwise len elements follow.
        /// </summary>
        public static async Task<Color[]> ReadColors(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new Color[0];
            }
            if (len < 0)
            {
                return null;
            }

            // Each color has a fixed size of 16 bytes, so this check is exact, unlike the
            // variable-size lists that pass 1.
            EnsureAvailable(ms, len, 16);
            var res = new Color[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadColor();
            }

            return res;
        }

        public static async Task<LODData[]> ReadLODs(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new LODData[0];
            }
            if (len < 0)
            {
                return null;
            }

            // Each LOD level holds a nested int list, so its size varies and only the one-byte
            // lower bound is checked.
            EnsureAvailable(ms, len, 1);
            var res = new LODData[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadLODData();
            }

            return res;
        }

        public static async Task<BoneWeight[]> ReadBones(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new BoneWeight[0];
            }
            if (len < 0)
            {
                return null;
            }

            // Weights have a fixed size of 32 bytes, so 10 weights need at least 320 bytes after
            // the prefix.
            EnsureAvailable(ms, len, 32);
            var res = new BoneWeight[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadBoneWeight();
            }

            return res;
        }

        public static async Task<Matrix4x4[]> ReadMatrices(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new Matrix4x4[0];
            }
            if (len < 0)
            {
                return null;
            }

            // 64 bytes per matrix: four Vector4 columns of 16 bytes.
            EnsureAvailable(ms, len, 64);
            var res = new Matrix4x4[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadMatrix4x4();
            }

            return res;
        }

        public static async Task<KeyFrameData[]> ReadKeyFrames(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new KeyFrameData[0];
            }
            if (len < 0)
            {
                return null;
            }

            // 32 bytes per keyframe, matching the eight 4-byte fields that ReadKeyFrameData reads.
            EnsureAvailable(ms, len, 32);
            var res = new KeyFrameData[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadKeyFrameData();
            }

            return res;
        }

        public static async Task<AnimationCurveData[]> ReadCurves(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new AnimationCurveData[0];
            }
            if (len < 0)
            {
                return null;
            }

            // Curves contain strings and keyframe lists of variable size, so only the one-byte
            // lower bound applies.
            EnsureAvailable(ms, len, 1);
            var res = new AnimationCurveData[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadAnimationCurveData();
            }

            return res;
        }

        public static async Task<AnimationClipData[]> ReadClips(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new AnimationClipData[0];
            }
            if (len < 0)
            {
                return null;
            }

            // Clips nest curves, so they also vary in size and are bounded at one byte each.
            EnsureAvailable(ms, len, 1);
            var res = new AnimationClipData[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadAnimationClipData();
            }

            return res;
        }


        /// <summary>
        /// Same null and empty convention as the other list readers; a non-empty payload is read in
        /// one call into an array of exactly len bytes.
        /// </summary>
        public static async Task<byte[]> ReadBytes(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new byte[0];
            }
            if (len < 0)
            {
                return null;
            }

            // Confirms that len bytes remain in the stream before the array is allocated.
            EnsureAvailable(ms, len, 1);
            var res = new byte[len];
            await ms.ReadAsync(res, 0, len);
            return res;
        }

        /// <summary>
        /// Used for mesh tangents; each element takes 16 bytes.
        /// </summary>
        public static async Task<Vector4[]> ReadVectors4(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new Vector4[0];
            }
            if (len < 0)
            {
                return null;
            }

            EnsureAvailable(ms, len, 16);
            var res = new Vector4[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadVector4();
            }
            return res;
        }

        public static async Task<Vector3[]> ReadVectors3(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new Vector3[0];
            }
            if (len < 0)
            {
                return null;
            }

            // 12 bytes per element: 1000 vertices need at least 12000 bytes after the prefix, or
            // EnsureAvailable throws.
            EnsureAvailable(ms, len, 12);
            var res = new Vector3[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = await ms.ReadVector3();
            }
            return res;
        }

        public static async Task<Vector2[]> ReadVectors2(this MemoryStream ms)
        {
            int len = await ms.ReadInt();
            if (len == 0)
            {
                return new Vector2[0];
            }
            if (len < 0)
            {
                return null;
            }

            // 8 bytes per element, matching the two floats that ReadVector2 reads.
            EnsureAvailable(ms, len, 8);
            var res = new Vector2[len];
            for (int i = 0; i < len; i++)
            {
                // ReadVector2 returns a Vector3, and storing it into the Vector2 array converts it
                // back and drops z.
                res[i] = await ms.ReadVector2();
            }
            return res;
        }
    }

}
