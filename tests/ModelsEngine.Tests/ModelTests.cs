using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ModelsEngine.Converter;
using UnityEngine;
using Xunit;

namespace ModelsEngine.Tests
{
    /// <summary>
    /// Keeps only what SetParameters receives, except angle and lightmap; the single setters do
    /// nothing, so the asserts read what SetParameters was given.
    /// </summary>
    public class TestBroker : MonoBehaviour, IMaterialBroker
    {
        public string Name;
        public Texture MainTexture;
        public Color Color;
        public Vector2 Scale, Offset;
        public void SetParameters(string name, Texture mainTexture, Color color, float angle, Vector2 mainTextureScale, Vector2 mainTextureOffset, Texture lightmap)
        {
            Name = name; MainTexture = mainTexture; Color = color; Scale = mainTextureScale; Offset = mainTextureOffset;
        }
        public void SetName(string name) { }
        public void SetMainTexture(Texture mainTexture) { }
        public void SetColor(Color color) { }
        public void SetAngle(float angle) { }
        public void SetMainTextureScale(Vector2 mainTextureScale) { }
        public void SetMainTextureOffset(Vector2 mainTextureOffset) { }
        public void SetLightmap(Texture lightmap) { }
    }

    public class ModelTests
    {
        // 2x1 RGBA PNG: a red pixel, then a half transparent blue one
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAADklEQVR4nGP4z8AAQg0AD3oDfnfpf5cAAAAASUVORK5CYII=");

        // a root ("Chair") with one child ("Seat") carrying a quad mesh, a textured material, a box collider, an LOD group and an animation
        static byte[] ChairPab(out long pngOffset)
        {
            var w = new PabWriter();
            // The fields are written in the order Model reads them; one field out of place shifts
            // every later read.
            w.Int(Model.Version).Str("test chair");
            // game objects
            w.Int(2);
            // Ids tie records together: the seat names mesh 10 and collider 30, which those
            // records carry below, and the chair lists 2, the seat's id.
            w.Int(1).Str("Chair").Int(0).Int(0).Int(0).V3(1, 0, 2).V3(0, 90, 0).V3(1, 1, 1).Ints(2);
            w.Int(2).Str("Seat").Int(10).Int(30).Int(1).V3(0, 0.5f, 0).V3(0, 0, 0).V3(2, 1, 1).Ints();
            // meshes: a quad of two triangles
            w.Int(1);
            // Mesh 10 refers to material 20.
            w.Int(10).Int(2).Str("SeatMesh").Int(20).Bool(false).Int(0);
            w.Int(4).V3(0, 0, 0).V3(0, 1, 0).V3(1, 1, 0).V3(1, 0, 0);        // vertices
            w.Int(4).V3(0, 0, -1).V3(0, 0, -1).V3(0, 0, -1).V3(0, 0, -1);    // normals
            w.Empty();                                                        // tangents
            w.Ints(0, 1, 2, 0, 2, 3);                                         // triangles
            w.Empty();                                                        // colors
            w.Int(4).V2(0, 0).V2(0, 1).V2(1, 1).V2(1, 0);                     // uv
            w.Empty().Empty().Empty().Empty();                                // uv2, boneIds, boneWeights, bindposes
            // materials
            w.Int(1);
            // Material 20 refers to texture 40.
            w.Int(20).Str("Oak").Str("Standard").V4(0.5f, 0.25f, 1f, 1f).Int(40).V3(0.1f, 0.2f, 0).V3(3f, 4f, 1).Int(0).Bool(true);
            // textures
            w.Int(1);
            w.Int(40).Str("oak.png");
            // The offset 4 bytes past the writer's position, where the PNG's own bytes begin; the
            // cut test ends the file halfway through them.
            pngOffset = w.Position + 4;
            w.Bytes(Png);
            // colliders: a box (ColliderType.Box == 1)
            w.Int(1);
            w.Int(30).Bool(false).Int(1).V3(0.5f, 0.5f, 0).V3(1, 1, 0.1f);
            // LOD groups
            w.Int(1);
            w.Int(1).Bool(true).Int(1).Int(1).Float(0.1f).Float(0.25f).Ints(2);
            // animations
            w.Int(1);
            w.Bool(false).Int(0).Int(1).V3(0, 0, 0).V3(1, 1, 1).Bool(true).Int(2);
            w.Int(1).Str("lift").Float(30f).Bool(true).V3(0, 0, 0).V3(1, 1, 1).Int(2);
            // The curve drives Seat's local y, found by the path "Seat" under the chair.
            w.Int(1).Str("Seat").Int(8).Int(8).Str("m_LocalPosition.y").Str("UnityEngine.Transform, UnityEngine.CoreModule, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
            w.Int(2);
            // Keys at times 0 and 1 with values 0.5 and 1.5, so the clip is 1 s long and sampling
            // it at 1 gives y 1.5.
            w.Float(0).Float(0).Float(0).Float(0).Int(0).Float(0f).Float(0.5f).Int(0);
            w.Float(0).Float(0).Float(0).Float(0).Int(0).Float(1f).Float(1.5f).Int(0);
            return w.ToArray();
        }

        [Fact]
        public async Task Initialize_then_Instantiate_builds_the_described_objects()
        {
            // Static: the converter adds a broker of this type to what it builds, and the setting
            // stays for later tests.
            Model2GameObjectConverter.MaterialBrokerType = typeof(TestBroker);
            var model = new Model();
            await model.Initialize(ChairPab(out _));
            Assert.True(model.Initialized);

            GameObject chair = await model.Instantiate();

            Assert.Equal("Chair", chair.name);
            Assert.Equal(new Vector3(1, 0, 2), chair.transform.position);
            Assert.Equal(90f, chair.transform.eulerAngles.y, 3);
            Assert.Equal(1, chair.transform.childCount);
            var seat = chair.transform.GetChild(0).gameObject;
            Assert.Equal("Seat", seat.name);
            Assert.Equal(new Vector3(0, 0.5f, 0), seat.transform.localPosition);
            Assert.Equal(new Vector3(2, 1, 1), seat.transform.localScale);
            Assert.Equal(2, seat.GetMEInstanceID());

            var mesh = seat.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal("SeatMesh", mesh.name);
            Assert.Equal(4, mesh.vertexCount);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
            Assert.Equal(new Vector2(1, 1), mesh.uv[2]);

            var renderer = seat.GetComponent<MeshRenderer>();
            Assert.True(renderer.enabled);
            var mat = renderer.sharedMaterial;
            Assert.Equal("Oak", mat.name);
            Assert.Equal(new Color(0.5f, 0.25f, 1f, 1f), mat.color);
            Assert.Equal(new Vector2(0.1f, 0.2f), mat.mainTextureOffset);
            Assert.Equal(new Vector2(3f, 4f), mat.mainTextureScale);
            var tex = Assert.IsType<Texture2D>(mat.mainTexture);
            Assert.Equal("oak.png", tex.name);
            Assert.Equal(2, tex.width);
            Assert.Equal(1, tex.height);
            Assert.Equal(new Color32(255, 0, 0, 255), (Color32)tex.GetPixel(0, 0));
            Assert.Equal(new Color32(0, 0, 255, 128), (Color32)tex.GetPixel(1, 0));

            var broker = seat.GetComponent<TestBroker>();
            Assert.NotNull(broker);
            Assert.Equal("Oak", broker.Name);
            Assert.Same(tex, broker.MainTexture);
            Assert.Equal(new Vector2(3f, 4f), broker.Scale);
            Assert.Equal(new Vector2(0.1f, 0.2f), broker.Offset);

            var box = seat.GetComponent<BoxCollider>();
            Assert.NotNull(box);
            Assert.Equal(new Vector3(0.5f, 0.5f, 0), box.center);
            Assert.Equal(new Vector3(1, 1, 0.1f), box.size);

            var lods = chair.GetComponent<LODGroup>().GetLODs();
            Assert.Single(lods);
            Assert.Equal(0.25f, lods[0].screenRelativeTransitionHeight);
            Assert.Same(renderer, lods[0].renderers.Single());

            var anim = chair.GetComponent<Animation>();
            Assert.True(anim.playAutomatically);
            var clip = anim.GetClip("lift");
            Assert.NotNull(clip);
            Assert.Equal(1f, clip.length);
            clip.SampleAnimation(chair, 1f);
            Assert.Equal(1.5f, seat.transform.localPosition.y, 4);

            // a second instance shares the mesh and texture of the first and stands where it is put
            GameObject second = await model.Instantiate(new Vector3(5, 0, 0), Quaternion.identity);
            Assert.Equal(new Vector3(5, 0, 0), second.transform.position);
            var seat2 = second.transform.GetChild(0);
            Assert.Same(mesh, seat2.GetComponent<MeshFilter>().sharedMesh);
            Assert.Same(tex, seat2.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        }

        [Fact]
        public async Task A_cut_off_file_leaves_the_model_uninitialized()
        {
            byte[] whole = ChairPab(out long pngOffset);
            // All records before the texture read whole; the texture's bytes end halfway through.
            byte[] cut = whole.Take((int)pngOffset + Png.Length / 2).ToArray();
            var errors = new List<string>();
            var previous = UnityEngine.Debug.LogSink;
            // The sink is global, so it is restored in finally. The list is locked because the
            // error may be logged off the test's thread.
            UnityEngine.Debug.LogSink = (type, text) => { if (type == LogType.Error) lock (errors) errors.Add(text); };
            try
            {
                var model = new Model();
                await model.Initialize(cut);
                Assert.False(model.Initialized);
                Assert.Contains(errors, e => e.Contains("Init Model frombytes"));
                // An uninitialized model refuses to instantiate instead of building part of an
                // object.
                await Assert.ThrowsAsync<InvalidOperationException>(() => model.Instantiate());
            }
            finally { UnityEngine.Debug.LogSink = previous; }
        }
    }
}
