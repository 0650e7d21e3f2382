/*
 * Defines the protobuf-net data contracts for a saved project: furniture groups, outer-wall
 * surfaces with their material settings and color sets, nested furniture items, cameras, tour
 * links between cameras, and plan contours. The types nest into each other. POutWalls holds
 * PSurface entries, and each PSurface carries a PLot and a PMatMod. A PMatMod holds PColorSet
 * entries, and each of those wraps a PColor. Every class implements IExtensible through a private
 * extension field, so tags it does not declare are kept across a load and save. Several classes
 * override Equals to compare stored values instead of references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using ModelsEngine;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Video;

namespace MainScene
{
    /// <summary>
    /// группа предметов мебели
    /// </summary>
    [ProtoContract, Serializable]
    public class PGroup : IExtensible
    {
        /// <summary>
        /// Holds stream fields whose tags PGroup does not declare; protobuf-net reaches it through
        /// GetExtensionObject below, so unknown data from a newer layout is written back unchanged
        /// on save. It stays null until such a field is read or an extension is requested.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// Имя
        /// </summary>
        [ProtoMember(1), DefaultValue("")]
        public string name { get; set; } = "";

        /// <summary>
        /// Id лота
        /// </summary>
        [ProtoMember(2), DefaultValue("")]
        public string lotId { get; set; } = "";

        /// <summary>
        /// Опции
        /// </summary>
        [ProtoMember(3), DefaultValue("")]
        public string options { get; set; } = "";

        /// <summary>
        /// Вращение
        /// </summary>
        [ProtoMember(4), DefaultValue(null)]
        public PVector3 rotationEuler { get; set; }

        /// <summary>
        /// ID групп мебели
        /// </summary>
        [ProtoMember(5), DefaultValue("")]
        public string furnIds { get; set; } = "";

        /// <summary>
        /// Id группы
        /// </summary>
        [ProtoMember(6), DefaultValue(0)]
        public int id { get; set; }

        /// <summary>
        /// расположение
        /// </summary>
        [ProtoMember(7), DefaultValue(null)]
        public PVector3 position { get; set; }

        /// <summary>
        /// масштаб группы
        /// </summary>
        [ProtoMember(8), DefaultValue(null)]
        public PVector3 size { get; set; }

        /// <summary>
        /// включать в план
        /// </summary>
        [ProtoMember(9), DefaultValue(true)]
        public bool includeToPlan { get; set; } = true;

        /// <summary>
        /// Implemented explicitly, so the method is only callable through an IExtensible reference
        /// and does not appear on PGroup's public surface.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            // Extensible.GetExtensionObject creates a store in the ref field only when
            // createIfMissing is true; otherwise it returns the current value, which may still be
            // null.
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// внешние стены
    /// </summary>
    [ProtoContract, Serializable]
    public class POutWalls : IExtensible
    {
        /// <summary>
        /// Extension store for unknown tags, handled the same way as in PGroup.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// Starts as an empty list, so a new POutWalls serializes with no wall entries and code can
        /// add surfaces to it straight away.
        /// </summary>
        private List<PSurface> _outWalls = new List<PSurface>();

        /// <summary>
        /// имя контурной группы
        /// </summary>
        [ProtoMember(1), DefaultValue("")]
        public string name { get; set; } = "";

        /// <summary>
        /// внешние стены
        /// </summary>
        [ProtoMember(2)]
        public List<PSurface> outWalls
        {
            // protobuf-net reads a repeated field by fetching this list and appending decoded
            // items to it, so the getter must always hand back a usable list.
            get
            {
                // A null can arrive through the setter; the getter replaces it with a fresh empty
                // list, so reading outWalls never yields null.
                if (_outWalls == null)
                {
                    _outWalls = new List<PSurface>();
                }
                return _outWalls;
            }
            // Stores the given list reference as is, so later changes to the caller's list are
            // seen here, and a null is only replaced on the next get.
            set { _outWalls = value; }
        }

        /// <summary>
        /// Gives protobuf-net access to the unknown-tag store, the same way as in PGroup.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// поверхность
    /// </summary>
    [ProtoContract, Serializable]
    public class PSurface : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PSurface so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// id контейнера
        /// </summary>
        [ProtoMember(1), DefaultValue("")]
        public string containerID { get; set; } = "";

        /// <summary>
        /// лот
        /// </summary>
        [ProtoMember(2), DefaultValue(null)]
        public PLot lot { get; set; }

        /// <summary>
        /// модификация
        /// </summary>
        [ProtoMember(3), DefaultValue(null)]
        public PMatMod matMod { get; set; }

        /// <summary>
        /// индекс модификатора
        /// </summary>
        [ProtoMember(4), DefaultValue(0)]
        public int indxSurface { get; set; }

        /// <summary>
        /// площадь
        /// </summary>
        [ProtoMember(5), DefaultValue(0)]
        public int area { get; set; }

        /// <summary>
        /// Returns the lazily created extension store, as in the other contracts.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// материал модификация
    /// </summary>
    [ProtoContract, Serializable]
    public class PMatMod : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PMatMod so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// Empty from the start, so an unmodified material writes no tag-3 entries at all.
        /// </summary>
        private List<PColorSet> _colorsets = new List<PColorSet>();

        /// <summary>
        /// маппинг
        /// </summary>
        [ProtoMember(1), DefaultValue("")]
        public string props { get; set; } = "";

        /// <summary>
        /// поворот на
        /// </summary>
        [ProtoMember(2), DefaultValue(0)]
        public int mapingRotate { get; set; }

        /// <summary>
        /// список цветов
        /// </summary>
        [ProtoMember(3)]
        public List<PColorSet> colorsets
        {
            // Same null-safe pattern as outWalls, which lets deserialization append color sets
            // even after a null was assigned.
            get
            {
                if (_colorsets == null)
                {
                    // Replaces a null set through the setter with a new empty list, so the list
                    // returned is never null.
                    _colorsets = new List<PColorSet>();
                }
                return _colorsets;
            }
            // Stores the reference without copying, so the list stays shared with the caller.
            set { _colorsets = value; }
        }

        /// <summary>
        /// маштап текстуры
        /// </summary>
        [ProtoMember(4), DefaultValue(null)]
        public PVector2 texScale { get; set; }


        /// <summary>
        /// смещение текстуры
        /// </summary>
        [ProtoMember(5), DefaultValue(null)]
        public PVector2 texOffset { get; set; }


        /// <summary>
        /// использовать текстуру из сэта
        /// </summary>
        [ProtoMember(6), DefaultValue(false)]
        public bool useTextureFromSets { get; set; }

        /// <summary>
        /// Returns the lazily created extension store for PMatMod.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

    /// <summary>
    /// цветовой сет
    /// </summary>
    [ProtoContract, Serializable]
    public class PColorSet : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PColorSet so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// цвет
        /// </summary>
        [ProtoMember(1), DefaultValue(null)]
        public PColor color { get; set; }

        /// <summary>
        /// имя пропса
        /// </summary>
        [ProtoMember(2), DefaultValue("")]
        public string propName { get; set; } = "";

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }

        /// <summary>
        /// Two color sets are equal when their colors match channel by channel through
        /// PColor.Equals and their propName strings are equal by ordinal comparison. For example,
        /// two sets with color (200,10,10,255) and the same property name compare equal even as
        /// separate objects.
        /// </summary>
        public override bool Equals(object res)
        {
            PColorSet a = res as PColorSet;
            // Anything that is not a PColorSet, including null, is unequal; this avoids
            // dereferencing a failed cast.
            if (a == null)
                return false;
            // Calls Equals on this instance's color and string, passing the other set's values as
            // arguments.
            return color.Equals(a.color) && propName.Equals(a.propName);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// цвет
    /// </summary>
    [ProtoContract, Serializable]
    public class PColor : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PColor so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// Channels are plain ints with no range check here; zero is the declared default, so a
        /// zero channel is not written and reads back as zero.
        /// </summary>
        [ProtoMember(1), DefaultValue(0)]
        public int r { get; set; }

        [ProtoMember(2), DefaultValue(0)]
        public int g { get; set; }

        [ProtoMember(3), DefaultValue(0)]
        public int b { get; set; }

        /// <summary>
        /// Alpha is stored like the other channels, so a zero alpha is also left out of the stream.
        /// </summary>
        [ProtoMember(4), DefaultValue(0)]
        public int a { get; set; }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }

        /// <summary>
        /// Compares all four channels by value. For example, (10,20,30,255) and (10,20,30,0) are
        /// unequal because only alpha differs.
        /// </summary>
        public override bool Equals(object res)
        {
            PColor c = res as PColor;
            // A non-PColor argument, or null, gives false before any channel is read.
            if (c == null)
                return false;
            return (r == c.r && g == c.g && b == c.b && a == c.a);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// вложенный предмет
    /// </summary>
    [ProtoContract, Serializable]
    public class PSubFurn : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PSubFurn so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// лот
        /// </summary>
        [ProtoMember(1), DefaultValue(null)]
        public PLot lot { get; set; }

        /// <summary>
        /// Id опции
        /// </summary>
        [ProtoMember(2), DefaultValue("")]
        public string optionanID { get; set; } = "";

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }

        /// <summary>
        /// A nested item matches another when its lot is equal through PLot's own Equals and the
        /// option IDs are equal strings.
        /// </summary>
        public override bool Equals(object res)
        {
            PSubFurn a = res as PSubFurn;
            // The as-cast yields null for other types, and those are reported as unequal.
            if (a == null)
                return false;
            return lot.Equals(a.lot) && optionanID.Equals(a.optionanID);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    /// <summary>
    /// камера
    /// </summary>
    [ProtoContract, Serializable]
    public class PCamera : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PCamera so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// имя камеры
        /// </summary>
        [ProtoMember(4), DefaultValue("")]
        public string name { get; set; } = "";

        /// <summary>
        /// позиция камеры
        /// </summary>
        [ProtoMember(1), DefaultValue(null)]
        public PVector3 position { get; set; }

        /// <summary>
        /// вращение камеры
        /// </summary>
        [ProtoMember(2), DefaultValue(null)]
        public PVector3 euler { get; set; }

        /// <summary>
        /// поле зрения камеры
        /// </summary>
        [ProtoMember(3), DefaultValue(0)]
        public int fov { get; set; }

        /// <summary>
        /// для панорамы
        /// </summary>
        [ProtoMember(5), DefaultValue(false)]
        public bool isForPano { get; set; }

        /// <summary>
        /// id
        /// </summary>
        [ProtoMember(6), DefaultValue(0)]
        public int id { get; set; }

        /// <summary>
        /// тип камеры 
        /// </summary>
        [ProtoMember(7), DefaultValue(0)]
        public int type_of_cam { get; set; }

        /// <summary>
        /// позиция камеры куда она направленна
        /// </summary>
        [ProtoMember(8), DefaultValue(null)]
        public PVector3 target_position { get; set; }

        /// <summary>
        /// включён ли Depth Of Field в камере
        /// </summary>
        [ProtoMember(9), DefaultValue(false)]
        public bool dof_enabled { get; set; }

        /// <summary>
        /// Focus length is stored as text. Its initializer matches DefaultValue("1"), so a camera
        /// with "1" omits tag 10 and still reads back as "1" because the initializer sets it first.
        /// </summary>
        [ProtoMember(10), DefaultValue("1")]
        public string dof_focusLength { get; set; } = "1";

        /// <summary>
        /// The aperture follows the same pattern: "5" is both the initializer and the default, so
        /// it is only written when changed.
        /// </summary>
        [ProtoMember(11), DefaultValue("5")]
        public string dof_aperture { get; set; } = "5";

        /// <summary>
        /// A floorId of zero is the default and is not written to the stream.
        /// </summary>
        [ProtoMember(12), DefaultValue(0)]
        public int floorId { get; set; }

        /// <summary>
        /// The changed flag is persisted as tag 13, so its value survives a save and load.
        /// </summary>
        [ProtoMember(13), DefaultValue(false)]
        public bool changed { get; set; }

        /// <summary>
        /// ID комнаты
        /// </summary>
        [ProtoMember(14), DefaultValue(0)]
        public int roomId { get; set; }

        /// <summary>
        /// камера переход с одного места на другое
        /// </summary>
        [ProtoMember(15), DefaultValue(false)]
        public bool isJump { get; set; }

        /// <summary>
        /// клиппинг зума
        /// </summary>
        [ProtoMember(16), DefaultValue(false)]
        public bool clippingEnabled { get; set; }

        /// <summary>
        /// минимальное приближение
        /// </summary>
        [ProtoMember(17), DefaultValue("0.01")]
        public string nearClip { get; set; } = "0.01";

        /// <summary>
        /// максимальное приближение
        /// </summary>
        [ProtoMember(18), DefaultValue("200")]
        public string farClip { get; set; } = "200";

        /// <summary>
        /// соотношение сторон у камеры экшена ...
        /// </summary>
        [ProtoMember(19), DefaultValue(0)]
        public int ratio { get; set; }

        /// <summary>
        /// соотношение сторон определяется как значения PVector2(одно из значений dafault для эксшон камеры 1 : 1.75)
        /// </summary>
        [ProtoMember(20), DefaultValue(null)]
        public PVector2 aspectRatio { get; set; }

        /// <summary>
        /// обрезать отображение стен
        /// </summary>
        [ProtoMember(21), DefaultValue(false)]
        public bool cutWalls { get; set; }

        /// <summary>
        /// алиас камеры
        /// </summary>
        [ProtoMember(22), DefaultValue("")]
        public string camAlias { get; set; } = "";

        /// <summary>
        /// показывать на карте
        /// </summary>
        [ProtoMember(23), DefaultValue(true)]
        public bool showOnPlan { get; set; } = true;

        /// <summary>
        /// смещение маркерного объекта на карте
        /// </summary>
        [ProtoMember(24), DefaultValue(null)]
        public PVector2 onMapShift { get; set; }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }

        /// <summary>
        /// Equality covers name, euler, position, fov, isForPano, id, type_of_cam, target_position,
        /// dof_enabled and both dof strings. The members with tags 12 to 24 (floor, room, clipping,
        /// ratio, map and alias settings) take no part in it.
        /// </summary>
        public override bool Equals(object res)
        {
            PCamera a = res as PCamera;
            // Non-camera and null arguments are unequal.
            if (a == null)
                return false;
            // object.Equals is used for the vector members, so two null vectors count as equal and
            // a null against a set vector counts as unequal, without calling a method on null.
            return a.name == name && object.Equals(a.euler, euler) && object.Equals(a.position, position)
                && a.fov == fov && a.isForPano == isForPano && a.id == id && type_of_cam == a.type_of_cam
                && object.Equals(target_position, a.target_position) && dof_enabled == a.dof_enabled && dof_focusLength.Equals(a.dof_focusLength)
                && dof_aperture.Equals(a.dof_aperture);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// ссылка на переход которая представляет собой маркер
    /// </summary>
    [ProtoContract, Serializable]
    public class PTourLink : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to PTourLink so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;

        /// <summary>
        /// Id первой камеры(из)
        /// </summary>
        [ProtoMember(1), DefaultValue(0)]
        public int idCam1 { get; set; }

        /// <summary>
        /// Id второй камеры(в)
        /// </summary>
        [ProtoMember(2), DefaultValue(0)]
        public int idCam2 { get; set; }

        /// <summary>
        /// Позиция
        /// </summary>
        [ProtoMember(3), DefaultValue(null)]
        public PVector3 position { get; set; }

        /// <summary>
        /// Id этажа
        /// </summary>
        [ProtoMember(4), DefaultValue(0)]
        public int floorId { get; set; }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }

        /// <summary>
        /// Two links are equal when both camera IDs and the position match; floorId does not take
        /// part in the comparison.
        /// </summary>
        public override bool Equals(object res)
        {
            PTourLink a = res as PTourLink;
            // Anything that is not a PTourLink gives false.
            if (a == null)
                return false;
            // Direction matters: a link with idCam1=3 and idCam2=7 is not equal to one with
            // idCam1=7 and idCam2=3, because each ID is compared with its own counterpart.
            return (a.idCam1 == idCam1 && a.idCam2 == idCam2 && a.position.Equals(position));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    /// <summary>
    /// контур планировки
    /// </summary>
    [ProtoContract, Serializable]
    public class EditorContour : IExtensible
    {
        /// <summary>
        /// Keeps tags unknown to EditorContour so they survive a round trip.
        /// </summary>
        private IExtension extensionObject;
        /// <summary>
        /// The point list starts empty, so a new contour writes no tag-1 entries.
        /// </summary>
        private List<PVector2> _points = new List<PVector2>();

        /// <summary>
        /// набор точек
        /// </summary>
        [ProtoMember(1)]
        public List<PVector2> points
        {
            // Same null-safe getter as the other list properties, so deserialization can append
            // points even after a null was assigned.
            get
            {
                if (_points == null)
                {
                    // Replaces a null list with a new empty one, so points is never null when
                    // read.
                    _points = new List<PVector2>();
                }
                return _points;
            }
            // Keeps the caller's list by reference, without copying.
            set { _points = value; }
        }

        /// <summary>
        /// высота контура(стены)
        /// </summary>
        [ProtoMember(2), DefaultValue(0)]
        public int height { get; set; }

        /// <summary>
        /// ширина панели(стены)
        /// </summary>
        [ProtoMember(3), DefaultValue(0)]
        public int width { get; set; }

        /// <summary>
        /// высота панели(стены)
        /// </summary>
        [ProtoMember(4), DefaultValue(0)]
        public int length { get; set; }

        /// <summary>
        /// Stored as a plain int whose default of zero is omitted from the stream; the values it
        /// can hold are not defined in this class.
        /// </summary>
        [ProtoMember(5), DefaultValue(0)]
        public int type { get; set; }

        /// <summary>
        /// A zero h_orient is treated as the default and is not written.
        /// </summary>
        [ProtoMember(6), DefaultValue(0)]
        public int h_orient { get; set; }

        /// <summary>
        /// A zero v_orient is treated as the default and is not written.
        /// </summary>
        [ProtoMember(7), DefaultValue(0)]
        public int v_orient { get; set; }

        /// <summary>
        /// Returns the lazily created extension store for EditorContour.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
