/*
 * Turns a formula such as "a_50;b;c" into one OPObject by placing preset shapes side by side
 * across the object's width. The formula is split on ';', and OPOSegmentContainer parses each
 * segment into an alias, a width share and flags. Segments without a share split the leftover
 * width evenly. Each segment's shape is cloned from the preset, scaled to its share, optionally
 * mirrored or flipped, and shifted into place. Its lines are merged into the result, followed by
 * any start and end shapes from the preset's CommonItem.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PlanViewObjectBuilder
{
    public static OPObject Build(string formula, float _width, float _height, float _shift, float _angle, PlanViewPresetObject preset = null)
    {
        DevDebug.Log($"Try build OPObject by: '{formula}', w: {_width}, h: {_height}");

        string[] segments = formula.Split(';');
        if(segments.Length == 0)
        {
            return null;
        }

        if (preset == null) {
            preset = PlanViewPresetObject.DefaultPreset;
        }

        if (preset == null) {
            Debug.LogError("You must specify a preset or create a default preset(DefaultPreset) in the project Resources folder.");
            return null;
        }

        OPOSegmentContainer[] objectSegmentData = new OPOSegmentContainer[segments.Length];
        // wh sums the explicit width shares; nn counts segments whose share is zero after parsing.
        float wh = 0, nn = 0;
        for (int i = 0; i < segments.Length; i++) {
            objectSegmentData[i] = new OPOSegmentContainer(segments[i]);
            wh += objectSegmentData[i].wKof;
            nn += objectSegmentData[i].wKof.Approximately(0, 1e-6f) ? 1 : 0;
        }
        // Leftover width per unshared segment. For "a_50;b;c", wh = 0.5 and nn = 2, so b and c get
        // 0.25 each. When nn is 0, this value is never assigned, because only zero-share segments
        // receive it.
        float _d = (1 - wh) / nn;
        for (int i = 0; i < objectSegmentData.Length; i++) {
            OPOSegmentContainer osc = objectSegmentData[i];
            if (osc.wKof.Approximately(0, 1e-6f)) {
                // OPOSegmentContainer is a class, so this writes straight into the array entry.
                osc.wKof = _d;
            }
        }

        OPObject ret = ScriptableObject.CreateInstance<OPObject>();
        ret.lines = new List<OPLine>();
        ret.width = _width;
        ret.height = _height;
        ret.shift = _shift;
        ret.angle = _angle;

        OPPoint setSegmentPoints = null;

        // Offsets place each segment's centre as a fraction of the width, with the whole object
        // spanning -0.5 to 0.5. shf measures from the first segment's centre, and dh moves that
        // centre to -0.5 + w0/2. For "a_50;b;c" the offsets are -0.25, 0.125 and 0.375.
        float dh = 0.5f * (1 - objectSegmentData[0].wKof);
        float shf = 0;
        for (int i = 0; i < objectSegmentData.Length; i++) {
            OPOSegmentContainer curOSC = objectSegmentData[i];

            // Half of the share is added before placing the segment and half after, so shf sits at
            // the segment's centre.
            if (i > 0) {
                shf += curOSC.wKof * 0.5f;
            }

            OPObject curOP = preset.GetOPObjectByAlias(curOSC.alias);
            if (curOP == null) {
                continue;
            }
            // Cloned so scaling, flipping and shifting leave the preset asset untouched.
            curOP = curOP.Clone();
            
            // A separator goes in when this alias and the previous one belong to opposite groups.
            // Its lines join curOP before the transforms below, so it is scaled and shifted with
            // this segment.
            if (preset.ItemSeparate != null && i > 0 && preset.ItemSeparate.IsInDiferentAliasGroups(curOSC.alias, objectSegmentData[i-1].alias))
            {
                OPObject separator = preset.ItemSeparate.opObject.Clone();

                if(curOSC.mirror){
                    separator.FlipByX();
                }

                curOP.lines.AddRange(separator.lines);
            }

            curOP.appendAddLines = curOSC.appendAdd;
            curOP.width = _width;
            curOP.height = _height;
            curOP.shift = _shift;
            // Each segment starts at the full object size, then has its width scaled by its share.
            curOP.AddScaleToWidth(curOSC.wKof);

            if (curOSC.mirror) {
                curOP.FlipByX();
            }

            if (curOSC.flip) {
                curOP.FlipByY();
            }

            curOP.AddXShiftByWidthPercentToPoints(shf - dh);
            curOP.Recalc();

            ret.lines.AddRange(curOP.lines);

            if (curOP.appendAddLines && curOP.additionalLines != null) {
                ret.lines.AddRange(curOP.additionalLines);
            }

            // The result keeps the door point of the last segment that has a non-empty one. If any
            // segment flagged '*' has one, the last such segment overrides it after the loop.
            if (curOP.doorPoint != null && !curOP.doorPoint.IsEmprty)
            {
                ret.doorPoint = curOP.doorPoint;
                if (curOSC.setForThisDoorPoint)
                {
                    setSegmentPoints = curOP.doorPoint;
                }
            }

            shf += curOSC.wKof * 0.5f;
        }

        if (setSegmentPoints != null)
        {
            ret.doorPoint = setSegmentPoints;
        }

        // Common lines are added as cloned, without the per-segment scaling or shift, unless the
        // first or last alias is excluded.
        if (preset.CommonObject != null) {
            if (!preset.CommonObject.excludeAlias.Contains(objectSegmentData[0].alias)) {
                ret.lines.AddRange(preset.CommonObject.startObject.Clone().lines);
            }

            if (!preset.CommonObject.excludeAlias.Contains(objectSegmentData[objectSegmentData.Length - 1].alias)) {
                ret.lines.AddRange(preset.CommonObject.endObject.Clone().lines);
            }
        }

        return ret;
    }

    private class OPOSegmentContainer
    {
        public OPOSegmentContainer(string f)
        {
            // A segment is an alias followed by '_'-separated parts. A numeric part is a
            // percentage share ("50" gives 0.5). Any other part is read for flags: 'm' mirror, 'f'
            // flip, 'na' drop additional lines, '*' take this door point. Each non-numeric part
            // sets all four flags afresh, so the last one decides.
            string[] parts = f.Split('_');
            if (parts.Length == 0)
            {
                return;
            }

            alias = parts[0];
            if (parts.Length > 1) {
                for (int j = 1; j < parts.Length; j++) {
                    if (MathsEvaluator.IsNumeric(parts[j])) {
                        wKof = CUtility.ToFloat(parts[j], 100f) / 100f;
                    } else {
                        mirror = parts[j].Contains("m");
                        flip = parts[j].Contains("f");
                        appendAdd = !parts[j].Contains("na");
                        setForThisDoorPoint = parts[j].Contains("*");
                    }
                }
            }
            
        }

        public string alias;
        /// <summary>
        /// Zero until a numeric part sets it or Build fills it from the leftover width.
        /// </summary>
        public float wKof;
        public bool flip = false;
        public bool mirror = false;
        public bool setForThisDoorPoint = false;
        public bool appendAdd = true;
        
    }
}
