using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telromex.ModelsImporter
{
    // Remembers the model's parts as they were when the importer opened it, and tells which of them were changed since,
    // so that the import task can apply the same changes to the source model.
    public class ObserverChangesModel
    {
        class PartState
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            /// <summary>
            /// Material names are joined with ";", and an empty slot becomes an empty name. Adding
            /// or removing a slot therefore also changes the string.
            /// </summary>
            public string materials;
        }

        private readonly GameObject model;
        /// <summary>
        /// Keyed by Transform. Parts destroyed later compare equal to null and are skipped when
        /// changes are collected.
        /// </summary>
        private readonly Dictionary<Transform, PartState> start = new Dictionary<Transform, PartState>();

        public ObserverChangesModel(GameObject model)
        {
            this.model = model;
            // Includes inactive children and the root itself.
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
                start[t] = GetState(t);
        }

        static PartState GetState(Transform t)
        {
            var r = t.GetComponent<Renderer>();
            var names = new List<string>();
            if (r != null)
                foreach (var m in r.sharedMaterials)
                    names.Add(m != null ? m.name : "");
            return new PartState { position = t.localPosition, rotation = t.localRotation, scale = t.localScale, materials = string.Join(";", names) };
        }

        /// <summary>
        /// Builds a path relative to root, without the root's name. Example: Door under Body under
        /// the root gives "Body/Door". Siblings with the same name get the same path.
        /// </summary>
        static string PathOf(Transform t, Transform root)
        {
            string path = t.name;
            while (t != root && t.parent != null && t.parent != root)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Returns an empty table when the model is gone or nothing changed. The "changes" key
        /// appears only when there is at least one change. Each change holds only the fields that
        /// differ, plus "path".
        /// </summary>
        public Hashtable GetImportDataByChanges()
        {
            var changes = new ArrayList();
            if (model == null)
                return new Hashtable();
            foreach (var pair in start)
            {
                if (pair.Key == null)
                    continue;
                var now = GetState(pair.Key);
                var was = pair.Value;
                var change = new Hashtable();
                // Unity's == on Vector3 and Quaternion is approximate, so tiny float drift is not
                // reported as a change.
                if (now.position != was.position) change["position"] = new ArrayList { now.position.x, now.position.y, now.position.z };
                if (now.rotation != was.rotation) change["rotation"] = new ArrayList { now.rotation.x, now.rotation.y, now.rotation.z, now.rotation.w };
                if (now.scale != was.scale) change["scale"] = new ArrayList { now.scale.x, now.scale.y, now.scale.z };
                if (now.materials != was.materials) change["materials"] = new ArrayList(now.materials.Split(';'));
                if (change.Count == 0)
                    continue;
                // The root part is reported with an empty path.
                change["path"] = pair.Key == model.transform ? "" : PathOf(pair.Key, model.transform);
                changes.Add(change);
            }
            var data = new Hashtable();
            if (changes.Count > 0)
                data["changes"] = changes;
            return data;
        }
    }
}
