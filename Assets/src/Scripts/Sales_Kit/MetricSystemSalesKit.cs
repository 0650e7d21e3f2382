/*
 * Reports the current project's unit system and converts lengths and labels for it. MetricSystem
 * reads the unit from ProjectsManager.CurrentFlat, falling back to meters when no flat is loaded,
 * and the other members switch on that value or on a passed MetricType to pick a symbol,
 * translated name, square-unit symbol, coefficient or decimal count. Values without a case get the
 * meter settings in each switch. NumEndingHandler exposes the current symbol as an instance
 * property through a lazily created shared object.
 */
using UnityEngine;
using UnityEngine.UI;

public static class MetricSystemManager
    {
        public static MetricType MetricSystem
        {
            get
            {
                if (ProjectsManager.CurrentFlat == null)
                    return MetricType.Meters;
                // Casts the flat's stored value straight to MetricType; a value with no matching
                // case falls to the meter defaults below.
                return (MetricType)ProjectsManager.CurrentFlat.MetricSystem;
            }
        }

        public static string NumEnding
        {
            get
            {
                string ending;
                switch (MetricSystem)
                {
                    case MetricType.Foot:
                        // Feet and inches use the prime ' and double-prime " marks rather than
                        // letters.
                        ending = "'";
                        break;
                    case MetricType.Meters:
                        ending = "m";
                        break;
                    case MetricType.Millimeters:
                        ending = "mm";
                        break;
                    case MetricType.Inch:
                        ending = "\"";
                        break;
                    default:
                        ending = "m";
                        break;
                }
                return ending;
            }
        }
		
		public static string NumEndingString
		{
            get
			{
                string ending;
                switch (MetricSystem)
                {
                    case MetricType.Foot:
                        ending = LanguageManager.GetTranslateWord("foot");
                        break;
                    case MetricType.Meters:
                        // Meters use the translation key 64_meters, as does the default case.
                        ending = LanguageManager.GetTranslateWord("64_meters");
                        break;
                    case MetricType.Millimeters:
                        ending = LanguageManager.GetTranslateWord("millimeters");
                        break;
                    case MetricType.Inch:
                        ending = LanguageManager.GetTranslateWord("inch");
                        break;
                    default:
                        ending = LanguageManager.GetTranslateWord("64_meters");
                        break;
                }
                return ending;
            }
		}

        public static string SquareNumEnding
        {
            get
            {
                string ending;
                switch (MetricSystem)
                {
                    case MetricType.Foot:
                        ending = "ft²";
                        break;
                    case MetricType.Meters:
                        ending = "m²";
                        break;
                    case MetricType.Millimeters:
                        ending = "mm²";
                        break;
                    case MetricType.Inch:
                        ending = "in²";
                        break;
                    default:
                        ending = "m²";
                        break;
                }
                return ending;
            }
        }
        /// <summary>
        /// Recomputed on every read, so it follows a change of flat at once.
        /// </summary>
        public static float MetricCoef
        {
            get { return GetMetricCoef(MetricSystem); }
        }

        /// <summary>
        /// The coefficient is the length of one unit in meters: foot 0.3048, inch 0.0254,
        /// millimeter 0.001, meter 1.
        /// </summary>
        public static float GetMetricCoef(MetricType type)
        {
            float value;
            switch (type)
            {
                case MetricType.Foot:
                    value = 0.3048f;
                    break;
                case MetricType.Meters:
                    value = 1f;
                    break;
                case MetricType.Millimeters:
                    value = 0.001f;
                    break;
                case MetricType.Inch:
                    value = 0.0254f;
                    break;
                default:
                    value = 1f;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Number of decimals used when rounding in ConvertUnitsToMeters: 3 for meters, 2 for feet
        /// and inches, 0 for millimeters.
        /// </summary>
        public static int GetMetricDecimals(MetricType type)
        {
            int retVal;
            switch (type)
            {
                case MetricType.Foot:
                    retVal = 2;
                    break;
                case MetricType.Meters:
                    retVal = 3;
                    break;
                case MetricType.Millimeters:
                    retVal = 0;
                    break;
                case MetricType.Inch:
                    retVal = 2;
                    break;
                default:
                    retVal = 3;
                    break;
            }
            return retVal;
        }
        public static float ConvertUnitsToMeters(float valInUnits)
        {
            // Divides by the coefficient, then rounds with the current system's decimals; in feet
            // 3.0 / 0.3048 = 9.8425, passed to RoundFloatD with 2 decimals.
            return FUtilities.RoundFloatD(valInUnits / MetricCoef, GetMetricDecimals(MetricSystem));
        }

        public static float ConvertMetersToUnits(float valInMeters)
        {
            // Multiplies by the coefficient without rounding; in millimeters 2500 gives 2.5.
            return valInMeters * MetricCoef;
        }


        /// <summary>
        /// Created on first access of NumEndingHandler and reused afterwards.
        /// </summary>
        static NumEndingHandler numEndingHandler_local;
        public static NumEndingHandler NumEndingHandler
        {
            get
            {
                if (numEndingHandler_local == null) {
                    numEndingHandler_local = new NumEndingHandler();
                }
                return numEndingHandler_local;
            }
        }
    }
		
    /// <summary>
    /// Holds no state; each read of NumEnding forwards to MetricSystemManager, so the symbol always
    /// follows the current flat.
    /// </summary>
    public class NumEndingHandler
    {
        public string NumEnding {
            get {
                return MetricSystemManager.NumEnding;
            }
        }
    }
