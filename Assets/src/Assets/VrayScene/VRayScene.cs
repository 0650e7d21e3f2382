/*
 * Describes a ray-tracing renderer's scene as plain data classes: materials, textures, mesh
 * geometry, lights, cameras and renderer settings. Nearly every parameter is stored as a string,
 * so numbers are kept as text such as "0.8", and colors and vectors as constructor-style text such
 * as "AColor(0, 0, 0, 0)" or "Vector(0, 1, 0)". Objects link to each other either by direct
 * reference (TexBitmap to BitMapBuffer, GeomStaticMesh to MapChannel) or by plain text fields.
 * Several material and texture classes override Equals to compare a chosen subset of fields as
 * text, and every Clone method copies all of its class's fields into a new instance. Because the
 * copied fields are immutable strings, a clone can be edited without affecting the original.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Rendering;

namespace VrayScene
{
    /// <summary>
    /// Glossy glass material parameters with text defaults, for example ior "1.55" and exit colors
    /// as four-component AColor text. There is no Equals override, so two instances are equal only
    /// when they are the same object.
    /// </summary>
    public class BRDFGlassGlossy
    {
        public string name;
        public string color;
        public string color_tex;
        public string volume;
        public string glossiness_tex;
        public string ior = "1.55";
        public string cutoff = "0.01";
        public string affect_shadows = "0";
        public string affect_alpha = "0";
        public string trace_reflections = "1";
        public string trace_refractions = "1";
        public string trace_depth = "5";
        public string reflect_exit_color = "AColor(0, 0, 0, 0)";
        public string refract_exit_color = "AColor(0, 0, 0, 0)";
        public string glossiness = "0.8";
        public string subdivs = "8";
    }

    /// <summary>
    /// Blinn material parameters. transparency is a vColor object while the other parameters are
    /// text. Equals is overridden so that two instances with matching shading values count as the
    /// same material.
    /// </summary>
    public class BRDFBlinn
    {
        public string name;
        public vColor transparency;
        public string reflectionGlossiness = "0.8";
        public string hilightGlossiness = "0.8";
        public string subdivs = "8";
        public string back_side = "0";
        public string cutoff = "0.01";
        public string trace_reflections = "1";
        public string affect_alpha = "0";
        public string transparency_tex = "";
        public string transparency_tex_mult = "1.0";
        public string reflectionGlossiness_tex = "0.8";
        public string anisotropy;
        public string anisotropy_rotation;

        /// <summary>
        /// Checks fields one by one and returns false at the first mismatch. Strings are compared
        /// as exact text, so "0.8" and "0.80" count as different values. name, anisotropy,
        /// anisotropy_rotation and reflectionGlossiness_tex are not compared, so two materials that
        /// differ only in these fields are equal.
        /// </summary>
        public override bool Equals(object res)
        {
            BRDFBlinn blinn = res as BRDFBlinn;
            // Transparency equality is left to vColor's own Equals; the rule for that comparison
            // belongs to that type.
            if (!this.transparency.Equals(blinn.transparency))
                return false;
            if (this.reflectionGlossiness != blinn.reflectionGlossiness)
                return false;
            if (this.hilightGlossiness != blinn.hilightGlossiness)
                return false;
            if (this.subdivs != blinn.subdivs)
                return false;
            if (this.back_side != blinn.back_side)
                return false;
            if (this.cutoff != blinn.cutoff)
                return false;
            if (this.trace_reflections != blinn.trace_reflections)
                return false;
            if (this.affect_alpha != blinn.affect_alpha)
                return false;
            // Null and empty transparency_tex count as the same value. If this side is null and
            // the other is "", the else branch sees IsNullOrEmpty("") as true and does not return
            // false. Only when this side has text must both sides match exactly, for example
            // "a.png" against null returns false.
            if (!string.IsNullOrEmpty(this.transparency_tex))
            {
                if (!this.transparency_tex.Equals(blinn.transparency_tex))
                    return false;
            }
            else
            {
                if (!string.IsNullOrEmpty(blinn.transparency_tex))
                    return false;
            }
            // The multiplier is compared with string.Equals, an ordinal text match, so "1.0" and
            // "1" are unequal even though the numbers are the same.
            if (!this.transparency_tex_mult.Equals(blinn.transparency_tex_mult))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Ward material parameters. reflect_exit_color is a vAColor object; everything else is text,
    /// including numeric defaults such as "0.85" for both glossiness values.
    /// </summary>
    public class BRDFWard
    {
        public string name;
        public string cutoff = "0.01";
        public string back_side = "0";
        public string trace_reflections = "1";
        public string trace_depth = "5";
        public string reflect_dim_distance = "100";
        public string reflect_dim_distance_on = "0";
        public string reflect_dim_distance_falloff = "0";
        public string hilightGlossiness = "0.85";
        public string reflectionGlossiness = "0.85";
        public string subdivs = "8";
        public string soft_edge = "0";
        public string anisotropy = "0";
        public string anisotropy_rotation = "0";
        public string transparency_tex;
        public vAColor reflect_exit_color;

        /// <summary>
        /// Equality uses only the two glossiness values, subdivs, back_side, cutoff,
        /// trace_reflections and transparency_tex. name, trace_depth, the reflect_dim fields,
        /// soft_edge, anisotropy, anisotropy_rotation and reflect_exit_color do not take part, so
        /// instances that differ only in these are equal.
        /// </summary>
        public override bool Equals(object res)
        {
            BRDFWard ward = res as BRDFWard;
            if (this.reflectionGlossiness != ward.reflectionGlossiness)
                return false;
            if (this.hilightGlossiness != ward.hilightGlossiness)
                return false;
            if (this.subdivs != ward.subdivs)
                return false;
            if (this.back_side != ward.back_side)
                return false;
            if (this.cutoff != ward.cutoff)
                return false;
            if (this.trace_reflections != ward.trace_reflections)
                return false;
            // transparency_tex follows the same rule as in BRDFBlinn. Null on this side and "" on
            // the other side are equal, while "t.png" on this side and null on the other make
            // Equals return false.
            if (!string.IsNullOrEmpty(this.transparency_tex))
            {
                if (!this.transparency_tex.Equals(ward.transparency_tex))
                    return false;
            }
            else
            {
                if (!string.IsNullOrEmpty(ward.transparency_tex))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Diffuse material parameters. color and transparency are plain text here rather than color
    /// objects, and color_tex and color_tex_nult start as "" instead of null.
    /// </summary>
    public class BRDFDiffuse
    {
        public string name;
        public string color;
        public string color_tex = "";
        public string color_tex_nult = "";
        public string transparency;
        public string transparency_tex;
        public string use_irradiance_map = "1";
        public string roughness = "0";

        /// <summary>
        /// Unlike the Blinn and Ward comparisons, this one includes name and compares the texture
        /// fields with ==, with no null-or-empty folding. For example, a default color_tex of ""
        /// and a color_tex set to null are not equal.
        /// </summary>
        public override bool Equals(object res)
        {
            BRDFDiffuse diffuse = res as BRDFDiffuse;
            // name, color and transparency are compared by calling Equals on this instance's
            // strings, so these three must hold values on this side before Equals is called.
            if (!this.name.Equals(diffuse.name))
                return false;
            if (!this.color.Equals(diffuse.color))
                return false;
            if (!this.transparency.Equals(diffuse.transparency))
                return false;
            if (this.color_tex != diffuse.color_tex)
                return false;
            if (this.color_tex_nult != diffuse.color_tex_nult)
                return false;
            if (this.transparency_tex != diffuse.transparency_tex)
                return false;
            if (this.roughness != diffuse.roughness)
                return false;
            if (this.use_irradiance_map != diffuse.use_irradiance_map)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Emissive material parameters; name defaults to "VRIllumination" rather than null.
    /// </summary>
    public class BRDFLight
    {
        public string name = "VRIllumination";
        public string color;
        public string transparency;
        public string colorMultiplier = "1";
        public string emitOnBackSide = "0";
        public string compensateExposure = "0";

        /// <summary>
        /// Only color and transparency decide equality. For example, two lights with the same color
        /// and transparency but colorMultiplier "1" and "2" compare equal, and so do lights that
        /// differ only in name or in the emit and exposure flags.
        /// </summary>
        public override bool Equals(object res)
        {
            BRDFLight light = res as BRDFLight;
            if (!this.color.Equals(light.color))
                return false;
            if (!this.transparency.Equals(light.transparency))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// A three-component vector whose coordinates are kept as text, so its precision is whatever
    /// the code that fills it wrote.
    /// </summary>
    public class vVector
    {
        public string x;
        public string y;
        public string z;

        /// <summary>
        /// With x "1", y "0.5" and z "-2" this returns "Vector(1,0.5,-2)", with no spaces after the
        /// commas. A null coordinate is formatted as empty text, so all-null fields give
        /// "Vector(,,)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Vector({0},{1},{2})", x, y, z);
        }
    }

    /// <summary>
    /// Takes three float components as text and an invert flag that defaults to "1".
    /// </summary>
    public class Float3ToAColor
    {
        public string name;
        public string float1; //0-1
        public string float2; //0-1
        public string float3; //0-1
        public string invert = "1";
    }

    /// <summary>
    /// Static mesh data. Positions and normals are lists of vVector, while faces, faceNormals and
    /// face_mtlIDs are lists of text entries. map_channels holds per-channel data as MapChannel
    /// objects. No list has an initializer, so each stays null until it is assigned.
    /// </summary>
    public class GeomStaticMesh
    {
        public string name;
        public List<vVector> vertices;
        public List<string> faces;
        public List<string> faceNormals;
        public List<vVector> normals;
        public List<MapChannel> map_channels;
        public List<string> face_mtlIDs;
        public string dynamic_geometry;
        public string primary_visibility = "1";
    }

    /// <summary>
    /// Data for one mapping channel: a list of vVector values, an index list named indeces, and the
    /// channel's own index as text. Both lists are null until assigned.
    /// </summary>
    public class MapChannel
    {
        public List<vVector> vectors;
        public string index;
        public List<string> indeces;
    }

    /// <summary>
    /// An image source that can be given as a file path in file or as raw bytes in tex_in_bytes.
    /// textureWrited is a bool that starts false, and extension defaults to ".png".
    /// </summary>
    public class BitMapBuffer
    {
        public string name;
        public string file;
        public string filter_type = "1"; //    0 - none,    1 - box,    2 - Area,
        public byte[] tex_in_bytes;
        public bool textureWrited;
        public string extension = ".png";
    }

    /// <summary>
    /// Mapping-coordinate generator settings: a channel number as text, a vTransform, and crop,
    /// wrap and scale values as text. All of them are null unless set.
    /// </summary>
    public class UVWGenChannel
    {
        public string name;
        public string uvw_channel;
        public vTransform uvw_transform;

        public string crop_u;
        public string wrap_u;
        public string crop_v;
        public string wrap_v;
        public string wrap_mode;
        public string duvw_scale;
    }

    /// <summary>
    /// Falloff texture parameters with two vColor endpoints. The class has no name field, unlike
    /// most texture classes here.
    /// </summary>
    public class TexFalloff
    {
        public string type = "1";
        public string direction_type = "0"; // Camera Z axis
        public vColor color1;
        public vColor color2;
        public string fresnel_ior = "1.6"; // IOR
        public string dist_extrapolate = "0";
        public string dist_near = "0.0";
        public string dist_far = "100.0";
    }
    /// <summary>
    /// Dirt texture parameters. Its two colors default to AColor text and radius defaults to "200".
    /// There is no Equals override, so instances compare by reference.
    /// </summary>
    public class TexDirt
    {
        public string name = "VRayDirt1";
        public string white_color = "AColor(0.4352941, 0.8235294, 0.454902, 1)";
        public string black_color = "AColor(0.2196078, 0.4117647, 0.227451, 1)";
        public string radius = "200";
        public string distribution = "1";
        public string falloff = "1";
        public string subdivs = "32";
        public string bias_x = "0";
        public string bias_y = "0";
        public string bias_z = "0";
        public string ignore_for_gi = "1";
        public string consider_same_object_only = "0";
        public string invert_normal = "0";
        public string double_sided = "0";
        public string work_with_transparency = "0";
        public string ignore_self_occlusion = "0";
        public string affect_result_nodes_inclusive = "1";
        public string mode = "0";
        public string environment_occlusion = "0";
        public string affect_reflection_elements = "0";
        public string glossiness = "1";
    }
    /// <summary>
    /// RGB multiply texture parameters. The class holds a TexBitmap object in tbm alongside its
    /// text fields.
    /// </summary>
    public class TexRGBMultiplyMax
    {
        public string name;
        public string color_a;
        public string color_b;
        public string alpha_mode = "2";
        public TexBitmap tbm;
        public string gamma;
        public string vr3Gamma;

        /// <summary>
        /// Only color_a, color_b and alpha_mode are compared. tbm, gamma, vr3Gamma and name are
        /// ignored, so two instances that wrap different bitmaps but share these three values are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TexRGBMultiplyMax max = obj as TexRGBMultiplyMax;
            if (this.color_a != max.color_a)
                return false;
            if (this.color_b != max.color_b)
                return false;
            if (this.alpha_mode != max.alpha_mode)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Fresnel texture parameters; both IOR values default to text ("1.8" and "1.6").
    /// </summary>
    public class TexFresnel
    {
        public string name;
        public string black_color;
        public string white_color;
        public string fresnel_ior = "1.8";
        public string refract_ior = "1.6";

        /// <summary>
        /// black_color is compared by calling Equals on the other instance's string, and the two
        /// IOR strings are compared with ==. white_color and name do not take part. For example,
        /// refract_ior "1.6" against "1.60" returns false even when everything else matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            TexFresnel fresnel = obj as TexFresnel;
            if (!fresnel.black_color.Equals(this.black_color))
                return false;
            if (this.fresnel_ior != fresnel.fresnel_ior)
                return false;
            if (this.refract_ior != fresnel.refract_ior)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    public class TexInvert
    {
        public string name;
        public string texture;
    }
    /// <summary>
    /// Bitmap texture parameters. It refers to its image and mapping generator twice: by text in
    /// bitmap and uvwgen, and by object in bitMapBuffer and uvwGenChannel. Nothing in this class
    /// keeps the text fields and the objects in step.
    /// </summary>
    public class TexBitmap
    {
        public string name;
        public string bitmap;
        public string uvwgen;
        public vAColor nouvw_color;
        public string tile = "1";

        public BitMapBuffer bitMapBuffer;
        public UVWGenChannel uvwGenChannel;

        /// <summary>
        /// Equality depends on the bitmap and uvwgen text and on nouvw_color. tile, name and the
        /// two object references are ignored, so instances pointing at different BitMapBuffer
        /// objects are equal if their text fields match.
        /// </summary>
        public override bool Equals(object obj)
        {
            TexBitmap texBitmap = obj as TexBitmap;
            if (this.bitmap != texBitmap.bitmap)
                return false;
            if (this.uvwgen != texBitmap.uvwgen)
                return false;
            // The fallback color is compared with vAColor's own Equals.
            if (!this.nouvw_color.Equals(texBitmap.nouvw_color))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Color operation texture parameters; mult_a defaults to "0.5".
    /// </summary>
    public class TexAColorOp
    {
        public string name;
        public string color_a;
        public string result_alpha;
        public string mult_a = "0.5";
    }
    /// <summary>
    /// Layered texture parameters. textures and blend_modes are lists that stay null until
    /// assigned. invert and invert_alpha are real bools rather than text, with defaults false and
    /// true.
    /// </summary>
    public class TexLayered
    {
        public string name;

        public bool invert;
        public string color_mult;
        public string color_offset;
        public string alpha_mult;
        public string alpha_offset;
        public string nouvw_color;
        public string color;
        public string out_transparency;
        public string out_alpha;
        public string out_intensity;
        public string alpha;
        public string alpha_from_intensity;
        public List<string> textures;
        public List<string> blend_modes;
        public string compatibility_with = "0";
        public bool invert_alpha = true;
    }
    /// <summary>
    /// Render-channel settings. Like the other settings classes, it carries a fixed default name.
    /// </summary>
    public class SettingsRenderChannels
    {
        public string name = "vraySettingsRenderChannels";
        public string unfiltered_fragment_method = "0";
    }
    /// <summary>
    /// Region generator settings, all text; xc and yc both default to "32".
    /// </summary>
    public class SettingsRegionsGenerator
    {
        public string xc = "32";
        public string yc = "32";
        public string xymeans = "0"; //Cell sixe
        public string seqtype = "5"; //Spiral
        public string reverse = "0";
        /// <summary>
        /// Copies all five fields into a new instance. Because strings are immutable, changing a
        /// field on the clone leaves the original unchanged.
        /// </summary>
        public SettingsRegionsGenerator Clone()
        {
            return new SettingsRegionsGenerator
            {
                xc = this.xc,
                yc = this.yc,
                xymeans = this.xymeans,
                seqtype = this.seqtype,
                reverse = this.reverse
            };
        }
    }
    /// <summary>
    /// Motion blur settings. on defaults to "0" and the other values are text, for example
    /// interval_center "0.5".
    /// </summary>
    public class SettingsMotionBlur
    {
        public string name = "vraySettingsMotionBlur";
        public string on = "0";
        public string geom_samples = "2";
        public string duration = "1";
        public string subdivs = "6";
        public string bias = "0";
        public string interval_center = "0.5";
        public string low_samples = "1";
    }
    /// <summary>
    /// Color mapping settings. gamma defaults to "2.2" and exposure is Color text.
    /// </summary>
    public class SettingsColorMapping
    {
        public string name = "vraySettingsColorMapping";
        public string type = "1"; //Exponential
        public string affect_background = "1";
        public string dark_mult = "1";
        public string bright_mult = "1";
        public string gamma = "2.2";
        public string subpixel_mapping = "1";
        public string clamp_output = "0";
        public string clamp_level = "1";
        public string adaptation_only = "0";
        public string linearWorkflow = "1";
        public string exposure = "Color(1, 1, 1)";
        /// <summary>
        /// Copies all twelve fields, including name, so the clone carries the same default or
        /// changed name as the source.
        /// </summary>
        public SettingsColorMapping Clone()
        {
            return new SettingsColorMapping
            {
                name = this.name,
                type = this.type,
                affect_background = this.affect_background,
                dark_mult = this.dark_mult,
                bright_mult = this.bright_mult,
                gamma = this.gamma,
                subpixel_mapping = this.subpixel_mapping,
                clamp_output = this.clamp_output,
                clamp_level = this.clamp_level,
                adaptation_only = this.adaptation_only,
                linearWorkflow = this.linearWorkflow,
                exposure = this.exposure,
            };
        }
    }

    /// <summary>
    /// Holds a single filter size as text, defaulting to "1.5".
    /// </summary>
    public class FilterArea
    {
        public string size = "1.5";
    }

    /// <summary>
    /// Raycaster settings, all kept as text.
    /// </summary>
    public class SettingsRaycaster
    {
        public string maxLevels = "80";
        public string minLeafSize = "0";
        public string faceLevelCoef = "1";
        public string dynMemLimit = "5000";
        public string optLevel = "0";
        public string embreeUse = "1";
        public string embreeUseMB = "1";
        public string embreeHair = "1";
        public string embreeLowMemory = "0";
    }
    /// <summary>
    /// Environment settings. generic_gi_tex is a bool defaulting to true. The background, GI and
    /// volume fields start null, while the reflect and refract textures default to AColor(0, 0, 0,
    /// 1) text.
    /// </summary>
    public class SettingsEnvironment
    {
        public bool generic_gi_tex = true;
        public string bg_color;
        public string bg_tex;
        public string gi_tex;
        public string gi_color;
        public string reflect_tex = "AColor(0, 0, 0, 1)";
        public string refract_tex = "AColor(0, 0, 0, 1)";
        public string environment_volume;
        public string num_environment_objects = "0";
        public string secondary_matte_color = "Color(0, 0, 0)";
        public string secondary_matte_tex;
        public string global_light_level = "Color(1, 1, 1)";
    }

    /// <summary>
    /// Caustics settings. The on flag defaults to "0", and file and auto_save_file start as empty
    /// text rather than null.
    /// </summary>
    public class SettingsCaustics
    {
        public string on = "0";
        public string search_distance = "5";
        public string max_photons = "60";
        public string multiplier = "1";
        public string max_density = "0";
        public string mode = "0";
        public string file = "";
        public string dont_delete = "1";
        public string auto_save = "0";
        public string auto_save_file = "";
    }
    /// <summary>
    /// Color correction parameters. The rewire fields default to "0" through "3" in red, green,
    /// blue and alpha order, and the adv_rgb fields are Color text.
    /// </summary>
    public class ColorCorrection
    {
        public string texture_map;
        public string name;
        public string rewire_red = "0";
        public string rewire_green = "1";
        public string rewire_blue = "2";
        public string rewire_alpha = "3";
        public string hue_shift = "0";
        public string saturation = "0";
        public string hue_tint = "AColor(0, 0, 0, 1)";
        public string tint_strength = "0";
        public string brightness = "0";
        public string contrast = "1";
        public string lightness_mode = "1";
        public string adv_exposure_mode = "0";
        public string adv_brightness = "1";
        public string adv_contrast = "1";
        public string adv_base = "1";
        public string adv_offset = "0";
        public string adv_use_red = "1";
        public string adv_use_green = "0";
        public string adv_use_blue = "1";
        public string adv_rgb_brightness = "Color(1, 1, 1)";
        public string adv_rgb_contrast = "Color(1, 1, 1)";
        public string adv_rgb_base = "Color(1, 1, 1)";
        public string adv_rgb_offset = "Color(0, 0, 0)";
        public string adv_printer_lights_per = "5";
    }
    /// <summary>
    /// Photon map settings. As in the caustics settings, file and auto_save_file default to empty
    /// text.
    /// </summary>
    public class SettingsPhotonMap
    {
        public string bounces = "10";
        public string search_distance = "20";
        public string auto_search_distance = "1";
        public string max_photons = "30";
        public string prefilter = "0";
        public string prefilter_samples = "10";
        public string multiplier = "1";
        public string convex_hull_estimate = "0";
        public string store_direct_light = "1";
        public string retrace_corners = "0";
        public string retrace_bounces = "10";
        public string max_density = "0";
        public string mode = "0";
        public string file = "";
        public string dont_delete = "1";
        public string auto_save = "0";
        public string auto_save_file = "";
        public string show_calc_phase = "0";
    }
    /// <summary>
    /// Irradiance map settings. min_rate and max_rate hold signed text ("-3" and "-1"), and
    /// interp_frames and multiple_views have no default, so they start null.
    /// </summary>
    public class SettingsIrradianceMap
    {
        public string name = "vraySettingsIrradianceMap";
        public string min_rate = "-3";
        public string max_rate = "-1";
        public string subdivs = "50";
        public string interp_samples = "55";
        public string calc_interp_samples = "15";
        public string color_threshold = "0.4";
        public string normal_threshold = "0.2";
        public string distance_threshold = "0.1";
        public string detail_enhancement = "0";
        public string detail_radius = "10";
        public string detail_subdivs_mult = "0.6";
        public string detail_scale = "0";
        public string randomize_samples = "1";
        public string interpolation_mode = "1";
        public string lookup_mode = "3";
        public string mode = "0";
        public string dont_delete = "1";
        public string file = "";
        public string show_samples = "0";
        public string show_calc_phase = "1";
        public string show_direct_light = "0";
        public string multipass = "1";
        public string check_sample_visibility = "0";
        public string auto_save = "0";
        public string auto_save_file = "";
        public string interp_frames;
        public string multiple_views;
    }

    /// <summary>
    /// Deterministic sampler settings kept as text, such as adaptive_amount "0.85".
    /// </summary>
    public class SettingsDMCSampler
    {
        public string adaptive_amount = "0.85";
        public string adaptive_threshold = "0.01";
        public string adaptive_min_samples = "8";
        public string subdivs_mult = "1";
        public string path_sampler_type = "2";
        public string div_shade_subdivs = "1";
        public string random_seed = "0";
        public string use_local_subdivs = "0";
        public string time_dependent = "1";
    }
    /// <summary>
    /// Light cache settings, with 24 text fields.
    /// </summary>
    public class SettingsLightCache
    {
        public string subdivs = "500";
        public string sample_size = "0.02";
        public string filter_type = "2";
        public string filter_samples = "20";
        public string filter_size = "0.1";
        public string prefilter = "1";
        public string prefilter_samples = "20";
        public string show_calc_phase = "1";
        public string store_direct_light = "1";
        public string world_scale = "0";
        public string mode = "0";
        public string file = "";
        public string dont_delete = "1";
        public string auto_save = "0";
        public string auto_save_file = "";
        public string num_passes = "8";
        public string use_for_glossy_rays = "0";
        public string depth = "100";
        public string adaptive_sampling = "0";
        public string multiple_views = "0";
        public string retrace_enabled = "0";
        public string retrace_threshold = "1";
        public string premultiplied = "1";
        public string retrace_leak_prevention = "0.08";
        /// <summary>
        /// Copies all 24 fields into a new instance; the doubled semicolon after the initializer is
        /// an empty statement with no effect.
        /// </summary>
        public SettingsLightCache Clone()
        {
            return new SettingsLightCache
            {
                subdivs = this.subdivs,
                sample_size = this.sample_size,
                filter_type = this.filter_type,
                filter_samples = this.filter_samples,
                filter_size = this.filter_size,
                prefilter = this.prefilter,
                prefilter_samples = this.prefilter_samples,
                show_calc_phase = this.show_calc_phase,
                store_direct_light = this.store_direct_light,
                world_scale = this.world_scale,
                mode = this.mode,
                file = this.file,
                dont_delete = this.dont_delete,
                auto_save = this.auto_save,
                auto_save_file = this.auto_save_file,
                num_passes = this.num_passes,
                use_for_glossy_rays = this.use_for_glossy_rays,
                depth = this.depth,
                adaptive_sampling = this.adaptive_sampling,
                multiple_views = this.multiple_views,
                retrace_enabled = this.retrace_enabled,
                retrace_threshold = this.retrace_threshold,
                premultiplied = this.premultiplied,
                retrace_leak_prevention = this.retrace_leak_prevention,
            }; ;
        }
    }
    /// <summary>
    /// Two GI settings as text: subdivs "32" and depth "5".
    /// </summary>
    public class SettingsDMCGI
    {
        public string subdivs = "32";
        public string depth = "5";
    }
    /// <summary>
    /// Depth-of-field settings. on defaults to "0", and the aperture and focus values are text.
    /// </summary>
    public class SettingsCameraDof
    {
        public string name = "vraySettingsCameraDof";
        public string on = "0";
        public string aperture = "5";
        public string center_bias = "0";
        public string focal_dist = "200";
        public string sides_on = "0";
        public string sides_num = "5";
        public string rotation = "0";
        public string anisotropy = "0";
        public string subdivs = "8";
    }
    /// <summary>
    /// Camera settings with seven text fields.
    /// </summary>
    public class SettingsCamera
    {
        public string name = "vraySettingsCamera";
        public string type = "0"; //Normal
        public string height = "400";
        public string dist = "2";
        public string fov = "1";
        public string auto_fit = "1";
        public string curve = "1";
        /// <summary>
        /// Copies all seven fields, including name.
        /// </summary>
        public SettingsCamera Clone()
        {
            return new SettingsCamera
            {
                name = this.name,
                type = this.type,
                height = this.height,
                dist = this.dist,
                fov = this.fov,
                auto_fit = this.auto_fit,
                curve = this.curve,
            };
        }
    }

    /// <summary>
    /// Image sampler settings. Fields are grouped by prefix: dmc_, subdivision_, progressive_ and
    /// render_mask_. render_mask_object_ids and render_mask_texture start null.
    /// </summary>
    public class SettingsImageSampler
    {
        public string name = "vraySettingsImageSampler";
        public string type = "1";
        public string fixed_subdivs = "1";
        public string dmc_minSubdivs = "2";
        public string dmc_maxSubdivs = "100";
        public string dmc_threshold = "0.01";
        public string subdivision_minRate = "-1";
        public string subdivision_maxRate = "2";
        public string subdivision_threshold = "0.1";
        public string subdivision_jitter = "1";
        public string subdivision_edges = "0";
        public string subdivision_normals = "0";
        public string subdivision_normals_threshold = "0.05";
        public string min_shade_rate = "32";
        public string dmc_adaptive_method = "1";
        public string progressive_minSubdivs = "1";
        public string progressive_maxSubdivs = "100";
        public string progressive_threshold = "0.015";
        public string progressive_maxTime = "0";
        public string progressive_bundleSize = "128";
        public string progressive_showMask = "0";
        public string progressive_progNoiseThreshold = "80";
        public string progressive_effectsUpdate = "10";

        public string render_mask_mode = "0";
        public string render_mask_object_ids;
        public string render_mask_texture;
        public string render_mask_clear = "0";
        /// <summary>
        /// Copies all 27 fields. Fields that are null in the source stay null in the clone.
        /// </summary>
        public SettingsImageSampler Clone()
        {
            return new SettingsImageSampler
            {
                name = this.name,
                type = this.type,
                fixed_subdivs = this.fixed_subdivs,
                dmc_minSubdivs = this.dmc_minSubdivs,
                dmc_maxSubdivs = this.dmc_maxSubdivs,
                dmc_threshold = this.dmc_threshold,
                subdivision_minRate = this.subdivision_minRate,
                subdivision_maxRate = this.subdivision_maxRate,
                subdivision_threshold = this.subdivision_threshold,
                subdivision_jitter = this.subdivision_jitter,
                subdivision_edges = this.subdivision_edges,
                subdivision_normals = this.subdivision_normals,
                subdivision_normals_threshold = this.subdivision_normals_threshold,
                min_shade_rate = this.min_shade_rate,
                dmc_adaptive_method = this.dmc_adaptive_method,
                progressive_minSubdivs = this.progressive_minSubdivs,
                progressive_maxSubdivs = this.progressive_maxSubdivs,
                progressive_threshold = this.progressive_threshold,
                progressive_maxTime = this.progressive_maxTime,
                progressive_bundleSize = this.progressive_bundleSize,
                progressive_showMask = this.progressive_showMask,
                progressive_progNoiseThreshold = this.progressive_progNoiseThreshold,
                progressive_effectsUpdate = this.progressive_effectsUpdate,
                render_mask_mode = this.render_mask_mode,
                render_mask_texture = this.render_mask_texture,
                render_mask_object_ids = this.render_mask_object_ids,
                render_mask_clear = this.render_mask_clear,
            };
        }
    }
    /// <summary>
    /// Global illumination settings. The engine choices and multipliers are text, as are the
    /// ambient-occlusion values.
    /// </summary>
    public class SettingsGI
    {
        public string name = "vraySettingsGI";
        public string on = "1";
        public string refract_caustics = "1";
        public string reflect_caustics = "0";
        public string saturation = "1";
        public string contrast = "1";
        public string contrast_base = "0.5";
        public string primary_engine = "0"; //irradiance map
        public string primary_multiplier = "1";
        public string secondary_engine = "3";//light cache
        public string secondary_multiplier = "1";
        public string ray_distance_on = "0";
        public string ray_distance = "100";
        public string ao_on = "0";
        public string ao_amount = "0.8";
        public string ao_radius = "10";
        public string ao_subdivs = "8";
        /// <summary>
        /// Builds the copy with separate assignments instead of an object initializer. The result
        /// is the same: all 17 fields, including name, are copied.
        /// </summary>
        public SettingsGI Clone()
        {
            SettingsGI sg = new SettingsGI();
            sg.name = name;
            sg.on = on;
            sg.refract_caustics = refract_caustics;
            sg.reflect_caustics = reflect_caustics;
            sg.saturation = saturation;
            sg.contrast = contrast;
            sg.contrast_base = contrast_base;
            sg.primary_engine = primary_engine;
            sg.primary_multiplier = primary_multiplier;
            sg.secondary_engine = secondary_engine;
            sg.secondary_multiplier = secondary_multiplier;
            sg.ray_distance_on = ray_distance_on;
            sg.ray_distance = ray_distance;
            sg.ao_on = ao_on;
            sg.ao_amount = ao_amount;
            sg.ao_radius = ao_radius;
            sg.ao_subdivs = ao_subdivs;
            return sg;
        }
    }

    /// <summary>
    /// Unit settings. scene_upDir is Vector text with spaces after the commas, so it does not match
    /// the spacing that vVector.ToString produces.
    /// </summary>
    public class SettingsUnitsInfo
    {
        public string name = "vraySettingsUnitsInfo";
        public string meters_scale = "1";
        public string photometric_scale = "0.0020944";
        public string scene_upDir = "Vector(0, 1, 0)";
        public string seconds_scale = "0.0333333";
        public string frames_scale = "30";
        public string rgb_color_space = "1";
    }

    /// <summary>
    /// Renderer option flags and limits, all as text; most flags default to "1" or "0".
    /// </summary>
    public class SettingsOptions
    {
        public string name = "vraySettingsOptions";
        public string geom_displacement = "1";
        public string geom_doHidden = "1";
        public string light_doLights = "1";
        public string light_doDefaultLights = "1";
        public string light_doHiddenLights = "1";
        public string light_doShadows = "1";
        public string light_onlyGI = "0";
        public string gi_dontRenderImage = "0";
        public string mtl_reflectionRefraction = "1";
        public string mtl_limitDepth = "0";
        public string mtl_maxDepth = "5";
        public string mtl_doMaps = "1";
        public string mtl_filterMaps = "1";
        public string mtl_transpMaxLevels = "50";
        public string mtl_transpCutoff = "0.001";
        public string mtl_override_on = "0";
        public string mtl_glossy = "1";
        public string geom_backfaceCull = "0";
        public string ray_bias = "0";
        public string misc_lowThreadPriority = "0";
        public string mtl_filterMapsForSecondaryRays = "1";
        public string gi_texFilteringMultiplier = "5";
        public string misc_transferAssets = "1";
        public string misc_useCachedAssets = "1";
        public string dr_assetsCacheLimitType = "2";
        public string dr_assetsCacheLimitValue = "100";
        public string dr_overwriteLocalCacheSettings = "1";
        public string ray_max_intensity_on = "1";
        public string ray_max_intensity = "20";
        public string probabilistic_lights_on = "2";
        public string num_probabilistic_lights = "8";
    }

    /// <summary>
    /// Output image and animation settings. frames is the only field without a default, so it
    /// starts null.
    /// </summary>
    public class SettingsOutput
    {
        public string img_width = "640";
        public string img_height = "480";
        public string img_pixelAspect = "1";
        public string frames_per_second = "1";
        public string anim_start = "0";
        public string anim_end = "100";
        public string frame_start = "0";
        public string frames;
        public string img_file_needFrameNumber = "0";
        public string img_rawFile = "";
        public string img_rawFileVFB = "";
        /// <summary>
        /// Copies all eleven fields into a new instance.
        /// </summary>
        public SettingsOutput Clone()
        {
            return new SettingsOutput
            {
                img_width = this.img_width,
                img_height = this.img_height,
                img_pixelAspect = this.img_pixelAspect,
                frames_per_second = this.frames_per_second,
                anim_start = this.anim_start,
                anim_end = this.anim_end,
                frame_start = this.frame_start,
                frames = this.frames,
                img_file_needFrameNumber = this.img_file_needFrameNumber,
                img_rawFile = this.img_rawFile,
                img_rawFileVFB = this.img_rawFileVFB,
            };
        }
    }
    /// <summary>
    /// View settings. transform is a single text field here, not a vTransform object.
    /// </summary>
    public class RenderView
    {
        public string transform;
        public string fov = "0.785398";
        public string name = "renderView";
        public string frame_samples = "2";
        public string clipping = "0";
        public string clipping_near = "0.1";
        public string clipping_far = "10000";
        public string zoom = "1";
        public string orthographic = "0";
        public string orthographicWidth = "10";
        /// <summary>
        /// Copies all ten fields, including transform text and name.
        /// </summary>
        public RenderView Clone()
        {
            return new RenderView
            {
                transform = transform,
                fov = fov,
                name = name,
                frame_samples = frame_samples,
                clipping = clipping,
                clipping_near = clipping_near,
                clipping_far = clipping_far,
                zoom = zoom,
                orthographic = orthographic,
                orthographicWidth = orthographicWidth
            };
        }
    }

    /// <summary>
    /// A transform made of a list of row vectors plus a separate offset vector. Both start null.
    /// </summary>
    public class vTransform
    {
        //0 - row1, 1 - row2, 2 - row3;
        public List<vVector> Matrix;
        public vVector offset;

        /// <summary>
        /// Produces text such as "offset: Vector(1,2,3); Matrix: (1, 0, 0);(0, 1, 0);(0, 0, 1);".
        /// The offset goes through vVector.ToString with no spaces, while matrix rows are written
        /// with ", " between components. A null offset leaves nothing after "offset: ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("offset: {0}", offset));
            sb.Append("; Matrix: ");
            // The else belongs to this if, so "Null" is written only when Matrix itself is null.
            // An empty list writes nothing after "Matrix: ".
            if (Matrix != null)
                foreach (vVector v in Matrix)
                {
                    sb.Append("(" + v.x + ", " + v.y + ", " + v.z + ");");
                }
            else
                sb.Append("Null");
            return sb.ToString();
        }
    }
    /// <summary>
    /// Sky texture parameters. transform and target_transform are vTransform objects, filter_color
    /// is a vColor and up_vector is a vVector. sky_model is an int defaulting to 0 and invisible is
    /// a bool, unlike the text forms of these values in SunLight.
    /// </summary>
    public class TexSky
    {
        public string name;
        public string sun;
        public vTransform transform;
        public vTransform target_transform;
        public vColor filter_color;
        public vVector up_vector;
        public bool invisible;
        public string turbidity = "3";
        public string ozone = "0.35";
        public string water_vapour = "2";
        public string intensity_multiplier = "1";
        public int sky_model;
        public string size_multiplier = "1";
        public string horiz_illum = "25000";
    }
    /// <summary>
    /// Sun light parameters. Apart from the two vTransform fields, every value is text, including
    /// filter_color, up_vector and sky_model, which TexSky stores as objects or numbers.
    /// </summary>
    public class SunLight
    {
        public string name;
        public vTransform transform;
        public vTransform target_trunsform;
        public string channels;
        public string channels_raw;
        public string channels_diffuse;
        public string channels_specular;
        public string turbidity = "2.5";
        public string ozone = "0.35";
        public string water_vapour = "2";
        public string intensity_multiplier = "1";
        public string filter_color = "Color(1, 1, 1)";
        public string up_vector = "Vector(0, 1, 0)";
        public string invisible = "0";
        public string size_multiplier = "2.2";
        public string horiz_illum = "25000";
        public string sky_model = "3";
        public string shadows = "1";
        public string atmos_shadows = "1";
        public string shadowBias = "0";
        public string shadow_subdivs = "8";
        public string shadow_color = "Color(0, 0, 0)";
        public string shadow_color_tex = "AColor(0, 0, 0, 1)";
        public string photon_radius = "5";
        public string photonSubdivs = "500";
        public string causticSubdivs = "1000";
        public string diffuseMult = "1";
        public string causticMult = "1";
        public string enabled = "1";
        public string affectDiffuse = "1";
        public string affectSpecular = "1";
        public string diffuse_contribution = "1";
        public string specular_contribution = "1";
        public string ground_albedo = "Color(0.8039216, 0.8039216, 0.8039216)";
        public string blend_angle = "5.739171";
        public string horizon_offset = "0";
        public string color_mode = "0";
    }
    /// <summary>
    /// Pairs a vLightType tag with an object typed as object. Nothing here ties the runtime type of
    /// obj to type, so code reading obj must cast it.
    /// </summary>
    public class vLight
    {
        public vLightType type;
        public object obj;
    }

    /// <summary>
    /// Rectangle light parameters. color has no default and starts null. affectReflections is an
    /// int defaulting to 0, whereas LightSphere stores the same setting as text "1".
    /// </summary>
    public class LightRectangle
    {
        public string u_size = "1.0";
        public string v_size = "1.0";
        public string subdivs = "16";
        public string lightPortal = "0";
        public string noDecay = "1";
        public string invisible = "1";
        public string shadowBias = "0.001";
        public string units = "1"; //Luminous power (lm)
        public string intensity = "20";
        public string cutoffThreshold = "0.001";
        public string shadows = "1";
        public string doubleSided = "0";
        public string name = "Light_001";
        public string affectDiffuse = "1";
        public string affectSpecular = "1";
        public string storeWithIrradianceMap = "0";
        public string ignoreLightNormals = "1";
        public vTransform transform;
        public string color;   //Color
        public string diffuse_contribution = "1";
        public string specular_contribution = "1";
        public string enabled = "1";
        public int affectReflections;
        public string isDisc = "0";
    }

    /// <summary>
    /// Sphere light parameters. All fields except transform are text, including invisible "1" and
    /// radius "0.03".
    /// </summary>
    public class LightSphere
    {
        public vTransform transform;
        public string color;
        public string shadowColor;
        public string enabled = "1";
        public string shadows = "1";
        public string shadowBias = "0.001";
        public string photonSubdivs = "500";
        public string causticSubdivs = "1000";
        public string diffuseMult = "1";
        public string causticMult = "1";
        public string cutoffThreshold = "0.001";
        public string affectDiffuse = "1";
        public string affectSpecular = "1";
        public string bumped_below_surface_check = "1";
        public string nsamples = "1";
        public string diffuse_contribution = "1";
        public string specular_contribution = "1";
        public string units = "0";
        public string intensity = "600";
        public string subdivs = "8";
        public string storeWithIrradianceMap = "0";
        public string invisible = "1"; // true
        public string affectReflections = "1";
        public string noDecay = "0";
        public string radius = "0.03";
        public string sphere_segments = "10";
        public string name = "VRayLightSphereShape1";
    }
    /// <summary>
    /// Physical camera parameters, all as text. name has no default and starts null.
    /// </summary>
    public class CameraPhysical
    {
        public string name;
        public string type = "0";
        public string film_width = "36";
        public string focal_length = "22.04667";
        public string zoom_factor = "1";
        public string distortion = "0";
        public string distortion_type = "0";
        public string f_number = "2.8";
        public string lens_shift = "0";
        public string shutter_speed = "100";
        public string shutter_angle = "180";
        public string shutter_offset = "0";
        public string latency = "0";
        public string ISO = "100";
        public string specify_focus = "0";
        public string focus_distance = "200";
        public string target_distance = "402.9233";
        public string exposure = "1";
        public string white_balance = "Color(1, 1, 1)";
        public string vignetting = "1";
        public string blades_enable = "0";
        public string blades_num = "5";
        public string blades_rotation = "0";
        public string center_bias = "0";
        public string anisotropy = "0";
        public string use_dof = "0";
        public string use_moblur = "0";
        public string subdivs = "6";
        public string lens_file = "";
        public string specify_fov = "1";
        public string fov = "1.36401";
    }
}
