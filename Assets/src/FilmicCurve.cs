/*
 * Edits and previews a piecewise filmic tone curve driven by seven slider and input-field pairs.
 * Start sets up the x range, loads saved values, and draws reference lines, the curve and two
 * Reinhard lines. Each value change rebuilds the curve through CreateCurve, redraws its polyline
 * and two junction markers, and raises a counter. A once-per-second coroutine reads that counter
 * and re-tones outTexture. FullCurve picks one of three power segments by comparing x with its
 * junctions, and the values are saved as JSON under "curveData" on quit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FilmicCurve : MonoBehaviour
{
    public UILines line;
    public UILines reinhardLine;
    public UILines reinhardLineOur;

    public Slider toeStrengthSlider;
    public Slider toeLengthSlider;
    public Slider shoulderStrengthSlider;
    public Slider shoulderLengthSlider;
    public Slider shoulderAngleSlider;
    public Slider gammaSlider;
    public Slider offsetYSlider;

    public InputField toeStrengthText;
    public InputField toeLengthText;
    public InputField shoulderStrengthText;
    public InputField shoulderLengthText;
    public InputField shoulderAngleText;
    public InputField gammaText;
    public InputField offsetYText;

    public Image p1;
    public Image p2;
    public GameObject verticalLine;

    public Texture2D outTexture;

    public float maxGrX = 4.5f;
    public float maxGrY = 2.25f;
    /// <summary>
    /// Sample count across the range; with a range of 0 to 1, 100 gives a step of 0.01.
    /// </summary>
    public float stepCount = 100f;
    //在display中，0~0.125是第一个条
    public float[] steps = new float[] {
        0f, 0.125f, 0.25f, 0.5f, 0.75f, 1f
    };

    /// <summary>
    /// UI coordinates are graph units times 100, so the default 4.5 becomes 450.
    /// </summary>
    float maxUIX { get { return maxGrX * 100f; } }
    float maxUIY { get { return maxGrY * 100f; } }

    //each steps
    float max = 1f;
    /// <summary>
    /// Start takes min and max from the first and last entries of steps and sets sizeX to their
    /// span; sizeY stays 1.
    /// </summary>
    float min;
    float sizeX = 1f;
    float step = 0.1f;
    float sizeY = 1f;

    void Load()
    {
        // With nothing saved, or undecodable JSON, the sliders keep their existing values.
        if (!LocalPrefs.HasKey("curveData"))
        {
            return;
        }
        Hashtable h = JSON.JsonDecodeH(LocalPrefs.GetString("curveData", "") ?? "");
        if (h == null)
        {
            return;
        }

        toeStrengthSlider.SetValue(CUtility.TryGetFloat(h, "toeStrength", 0.5f));
        toeLengthSlider.SetValue(CUtility.TryGetFloat(h, "toeLength", 0.5f));
        shoulderStrengthSlider.SetValue(CUtility.TryGetFloat(h, "shoulderStrength", 2f));
        shoulderLengthSlider.SetValue(CUtility.TryGetFloat(h, "shoulderLength", 0.5f));
        shoulderAngleSlider.SetValue(CUtility.TryGetFloat(h, "shoulderAngle", 1f));
        gammaSlider.SetValue(CUtility.TryGetFloat(h, "gamma", 1f));
        offsetYSlider.SetValue(CUtility.TryGetFloat(h, "offsetY", 0f));
    }

    void Save()
    {
        Hashtable h = new Hashtable();
        h.Add("toeStrength", toeStrengthSlider.value);
        h.Add("toeLength", toeLengthSlider.value);
        h.Add("shoulderStrength", shoulderStrengthSlider.value);
        h.Add("shoulderLength", shoulderLengthSlider.value);
        h.Add("shoulderAngle", shoulderAngleSlider.value);
        h.Add("gamma", gammaSlider.value);
        h.Add("offsetY", offsetYSlider.value);
        // Uses the same keys that Load reads.
        LocalPrefs.SetString("curveData", JSON.JsonEncodeH(h, true));
    }

    void Start()
    {
        // The defaults give min 0, max 1, sizeX 1 and step 0.01.
        max = steps[steps.Length - 1];
        min = steps[0];
        sizeX = max - min;

        step = sizeX / stepCount;

        // Load must run before OnValuesChange so the first curve uses the saved values, and
        // BuildVerticalLines needs min and sizeX from above.
        Load();
        BuildVerticalLines();
        OnValuesChange();
        BuildReinhard();
        BuildReinhardOur();

        if (outTexture != null)
        {
            // The polling coroutine only starts when an output texture is assigned.
            StartCoroutine(UpdateOutTex());
        }
    }

    /// <summary>
    /// Values are only saved on quit.
    /// </summary>
    void OnApplicationQuit()
    {
        Save();
    }

    int updateCount = 0;
    /// <summary>
    /// The setter only ever increases the count and ignores false; the coroutine resets updateCount
    /// itself, so many edits within a second produce one texture pass.
    /// </summary>
    bool NeedUpdateOutTexture
    {
        get { return updateCount > 0; }
        set
        {
            if (value) { updateCount++; }
        }
    }

    IEnumerator UpdateOutTex()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            if (NeedUpdateOutTexture)
            {
                // The delegate reads the curve field at call time, so the texture uses the latest
                // curve.
                PostImage(delegate (float v) { return curve.Eval(v); }, outTexture);
                updateCount = 0;
            }
        }
    }

    delegate float CalculateFunction(float v);

    void BuildReinhard()
    {
        // Plain Reinhard v/(1+v): 1 maps to 0.5 and 4 maps to 0.8.
        UpdateLinePoints(delegate (float v) { return v / (1f + v); }, reinhardLine);
    }

    void BuildReinhardOur()
    {
        // Reinhard with white point 15: v(1 + v/225)/(1 + v) maps 15 to 15 · 16/15 / 16 = 1.
        UpdateLinePoints(delegate (float v) { return v * (1f + (v / (15 * 15))) / (1f + v); }, reinhardLineOur);
    }

    void BuildVerticalLines()
    {
        // No line is made for the first entry; each other entry is placed at maxUIX · (steps[i] −
        // min)/sizeX, so 0.5 lands at 225. The template object itself is not moved.
        for (int i = 1; i < steps.Length; i++)
        {
            GameObject newObject = GameObject.Instantiate(verticalLine);
            newObject.SetActive(true);
            newObject.transform.SetParent(verticalLine.transform.parent, false);
            newObject.transform.localPosition = new Vector3(maxUIX * (steps[i] - min) / sizeX, newObject.transform.localPosition.y, newObject.transform.localPosition.z);
            newObject.BroadcastMessage("SetText_GES", steps[i].ToString(), SendMessageOptions.DontRequireReceiver);
        }
    }

    void UpdateLinePoints(CalculateFunction func, UILines lin)
    {
        float i = min;
        List<Vector2> ps = new List<Vector2>();
        // Samples start at min and stop before max because the test is strict. x is scaled to
        // graph units by maxGrX/sizeX and y by maxGrY/sizeY, so y = 1 plots at 2.25.
        while (i < max)
        {
            ps.Add(new Vector2(maxGrX * (i - min) / sizeX, maxGrY * func(i) / sizeY));

            i += step;
        }
        lin.points = ps.ToArray();
        lin.Recalc();
    }

    void UpdateLinePoints()
    {
        curve = CreateCurve(toeStrengthSlider.value, toeLengthSlider.value, shoulderStrengthSlider.value, shoulderLengthSlider.value, shoulderAngleSlider.value, gammaSlider.value, offsetYSlider.value);

        UpdateLinePoints(delegate (float v) { return curve.Eval(v); }, line);

        // The markers sit at the two junctions in UI units (×100), with x converted back to source
        // units through Sm_x0 and Sm_x1.
        p1.transform.localPosition = new Vector3(maxGrX * curve.Sm_x0 * 100f / sizeX, maxGrY * curve.Sm_y0 * 100f / sizeY, p1.transform.localPosition.z);
        p2.transform.localPosition = new Vector3(maxGrX * curve.Sm_x1 * 100f / sizeX, maxGrY * curve.Sm_y1 * 100f / sizeY, p2.transform.localPosition.z);
    }

    /// <summary>
    /// Pushes all seven fields into the sliders, then re-echoes the slider values into the fields
    /// through OnValuesChange.
    /// </summary>
    public void OnInputValueChange()
    {
        toeLengthSlider.SetValue(toeLengthText.text.ToFloat(toeLengthSlider.value));
        toeStrengthSlider.SetValue(toeStrengthText.text.ToFloat(toeStrengthSlider.value));
        shoulderAngleSlider.SetValue(shoulderAngleText.text.ToFloat(shoulderAngleSlider.value));
        shoulderLengthSlider.SetValue(shoulderLengthText.text.ToFloat(shoulderLengthSlider.value));
        shoulderStrengthSlider.SetValue(shoulderStrengthText.text.ToFloat(shoulderStrengthSlider.value));
        gammaSlider.SetValue(gammaText.text.ToFloat(gammaSlider.value));
        offsetYSlider.SetValue(offsetYText.text.ToFloat(offsetYSlider.value));

        OnValuesChange();
    }

    public void OnValuesChange()
    {
        // Shown with two decimals: 0.4567 appears as "0.46".
        toeLengthText.SetText(toeLengthSlider.value.ToString("f2"), true);
        toeStrengthText.SetText(toeStrengthSlider.value.ToString("f2"), true);
        shoulderAngleText.SetText(shoulderAngleSlider.value.ToString("f2"), true);
        shoulderLengthText.SetText(shoulderLengthSlider.value.ToString("f2"), true);
        shoulderStrengthText.SetText(shoulderStrengthSlider.value.ToString("f2"), true);
        gammaText.SetText(gammaSlider.value.ToString("f2"), true);
        offsetYText.SetText(offsetYSlider.value.ToString("f2"), true);

        UpdateLinePoints();

        NeedUpdateOutTexture = true;
    }

    /// <summary>
    /// Holds a three-segment curve. Source x is multiplied by m_invW to map [0, W] onto [0, 1], and
    /// the result is compared with the junctions m_x0 and m_x1.
    /// </summary>
    public class FullCurve
    {
        public float m_W;
        public float m_invW;
        public float m_x0;
        public float m_x1;
        public float m_y0;
        public float m_y1;
        /// <summary>
        /// Junctions are given back in source units: an m_x0 of 0.1 with a W of 2 gives 0.2.
        /// </summary>
        public float Sm_x0 { get { return m_x0 / m_invW; } }
        public float Sm_x1 { get { return m_x1 / m_invW; } }
        public float Sm_y0 { get { return Eval(Sm_x0); } }
        public float Sm_y1 { get { return Eval(Sm_x1); } }
        public CurveSegment[] m_segments = new CurveSegment[3];
        public CurveSegment[] m_invSegments = new CurveSegment[3];

        public FullCurve()
        {
            Reset();
        }

        public void Reset()
        {
            m_W = 1f;
            m_invW = 1f;
            m_x0 = 0.25f;
            m_y0 = 0.25f;
            m_x1 = 0.75f;
            m_y1 = 0.75f;
            // Reset leaves all three array slots null, so CreateCurve has to fill every one before
            // Eval is called.
            m_segments = new CurveSegment[3];
            m_invSegments = new CurveSegment[3];
        }

        public float Eval(float srcX)
        {
            float x = srcX * m_invW;

            // Below m_x0 uses segment 0, below m_x1 uses segment 1, and anything else uses segment
            // 2. With junctions 0.03 and 0.14, an x of 0.1 uses segment 1.
            int index = (x < m_x0) ? 0 : (x < m_x1 ? 1 : 2);
            return (m_segments[index].Eval(x));
        }

        public float EvalInv(float y)
        {
            // The segment is chosen by comparing y with m_y0 and m_y1, and the result is scaled
            // back into source units by W.
            int index = (y < m_y0) ? 0 : (y < m_y1 ? 1 : 2);
            return m_segments[index].EvalInv(y) * m_W;
        }
    }
    /// <summary>
    /// Evaluates y = scaleY · A · ((x − offsetX) · scaleX)^B + offsetY, storing ln A so the power
    /// is computed as exp(lnA + B · ln x0). Negative scales mirror the segment on both axes.
    /// </summary>
    public class CurveSegment
    {
        public float m_offsetX;
        public float m_offsetY;
        public float m_scaleX = 1f;
        public float m_scaleY = 1f;
        public float m_lnA;
        public float m_B = 1f;

        public CurveSegment()
        {
            Reset();
        }

        public void Reset()
        {
            m_offsetX = 0f;
            m_offsetY = 0f;
            m_scaleX = 1f;
            m_lnA = 0f;
            m_B = 1f;
        }

        public float Eval(float x)
        {
            float x0 = (x - m_offsetX) * m_scaleX;
            float y0 = 0f;

            // log(0) is undefined but our function should evaluate to 0. There are better ways to handle this,
            // but it's doing it the slow way here for clarity.
            if (x0 > 0)
            {
                y0 = Mathf.Exp(m_lnA + m_B * Mathf.Log(x0));
            }

            // Inputs at or past the offset, in the scaled direction, return just offsetY.
            return (y0 * m_scaleY + m_offsetY);
        }

        public float EvalInv(float y)
        {
            float y0 = (y - m_offsetY) / m_scaleY;
            float x0 = 0f;

            // Inverts the power: with lnA 0 and B 2, y0 = 4 gives x0 = 2.
            if (y0 > 0f)
            {
                x0 = Mathf.Exp((Mathf.Log(y0) - m_lnA) / m_B);
            }

            return x0 / m_scaleX + m_offsetX;
        }
    }

    public FullCurve CreateCurve(float toeStrength = 0.5f, float toeLength = 0.5f, float shoulderStrength = 2.0f, float shoulderLength = 0.5f, float shoulderAngle = 1f, float gamma = 2.2f, float commonOffsetY = 0)
    {
        // toeLength is clamped to [0, 1] and raised to this power, so a slider value of 0.5
        // becomes about 0.218.
        const float kPerceptualGamma = 2.2f;

        // Constraints
        toeLength = Mathf.Pow(Saturate(toeLength), kPerceptualGamma);
        toeStrength = Saturate(toeStrength);
        shoulderAngle = Saturate(shoulderAngle);
        // shoulderLength is kept at 1e-5 or above, and shoulderStrength at 0 or above.
        shoulderLength = Mathf.Max(1e-5f, Saturate(shoulderLength));
        shoulderStrength = Mathf.Max(0.0f, shoulderStrength);

        // Apply base params
        // Toe goes from 0 to 0.5
        float x0 = toeLength * 0.5f;
        // With defaults, x0 = 0.1088 and y0 = 0.0544. From these, remainingY = 0.9456, y1_offset =
        // 0.4728, x1 = 0.5816, y1 = 0.5272, extraW = 2² − 1 = 3 and W ≈ 4.054.
        float y0 = (1.0f - toeStrength) * x0;

        float remainingY = 1.0f - y0;
        float initialW = x0 + remainingY;

        float y1_offset = (1.0f - shoulderLength) * remainingY;
        float x1 = x0 + y1_offset;
        float y1 = y0 + y1_offset;

        // Adjust shoulder strength
        float extraW = Mathf.Pow(2.0f, shoulderStrength) - 1.0f;
        float W = initialW + extraW;

        float dstX0 = x0;
        float dstY0 = y0;
        float dstX1 = x1;
        float dstY1 = y1;

        // After the later division by W, overshootX is 2 · angle · strength (4 with defaults) and
        // overshootY is 1. The shoulder's mirrored origin therefore sits beyond (1, 1).
        float overshootX = W * 2f * shoulderAngle * shoulderStrength;
        float overshootY = 0.5f * shoulderAngle * shoulderStrength;

        FullCurve setup = new FullCurve();
        setup.m_W = W;
        setup.m_invW = 1.0f / W;

        // Normalize for relative lengths
        dstX0 /= W;
        // Only the x values are divided, so the [0, W] domain becomes [0, 1]: dstX0 ≈ 0.0268 and
        // dstX1 ≈ 0.1434.
        dstX1 /= W;
        overshootX /= W;

        float m;
        float b;
        // Line through both junctions. With defaults dy = y1_offset and dx = y1_offset/W, so m ≈
        // 4.054 (equal to W) and b = y0 − x0 = −0.0544.
        AsSlopeIntercept(out m, out b, dstX0, dstX1, dstY0, dstY1);

        // Create a function of form y = (m * x + b)^g
        CurveSegment segmentToe = new CurveSegment();
        // An offset of −b/m makes (x − offsetX) · m equal m·x + b, and with lnA = gamma · ln m and
        // B = gamma the segment becomes (m·x + b)^gamma.
        segmentToe.m_offsetX = -(b / m);
        segmentToe.m_offsetY = 0 + commonOffsetY;
        segmentToe.m_scaleX = 1;
        segmentToe.m_scaleY = 1;
        segmentToe.m_lnA = gamma * Mathf.Log(m);
        segmentToe.m_B = gamma;
        setup.m_segments[1] = segmentToe;

        // Slopes of the middle segment at both junctions, passed on so the outer segments join it
        // without a kink.
        float m0 = EvalDerivativeLinearGamma(m, b, gamma, dstX0);
        float m1 = EvalDerivativeLinearGamma(m, b, gamma, dstX1);

        // Prevent Divide by zero
        dstY0 = Mathf.Max(1e-5f, Mathf.Pow(dstY0, gamma));
        // Junction heights are raised to gamma to match the middle segment's output, then floored
        // at 1e-5 so the log and division in SolveAB stay finite. overshootY becomes (1 + 1)^g − 1
        // the same way.
        dstY1 = Mathf.Max(1e-5f, Mathf.Pow(dstY1, gamma));
        overshootY = Mathf.Pow(1f + overshootY, gamma) - 1;
        setup.m_x0 = dstX0;
        setup.m_x1 = dstX1;
        setup.m_y0 = dstY0;
        setup.m_y1 = dstY1;
        
        CurveSegment segmentMid = new CurveSegment();
        segmentMid.m_offsetX = 0f;
        segmentMid.m_offsetY = 0 + commonOffsetY;
        segmentMid.m_scaleX = 1f;
        segmentMid.m_scaleY = 1f;
        // The toe is A·x^B through the origin, meeting (dstX0, dstY0) with slope m0.
        SolveAB(out segmentMid.m_lnA, out segmentMid.m_B, dstX0, dstY0, m0);
        setup.m_segments[0] = segmentMid;


        CurveSegment segmentShoulder = new CurveSegment();

        // The shoulder is solved as the same origin-based power in mirrored coordinates measured
        // back from (1 + overshootX, 1 + overshootY). These are the distances from that origin to
        // the upper junction, and the −1 scales flip the result back.
        x0 = 1f + overshootX - dstX1;
        y0 = 1f + overshootY - dstY1;
        float lnA = 0f;
        float B = 0f;
        SolveAB(out lnA, out B, x0, y0, m1);
        segmentShoulder.m_offsetX = 1f + overshootX;
        segmentShoulder.m_offsetY = 1f + overshootY + commonOffsetY;
        segmentShoulder.m_scaleX = -1f;
        segmentShoulder.m_scaleY = -1f;
        segmentShoulder.m_lnA = lnA;
        segmentShoulder.m_B = B;
        setup.m_segments[2] = segmentShoulder;
        
        // Normalize so that we reach exactly 1 when evaluating on 1
        float endVal = setup.m_segments[2].Eval(1.0f);
        // Dividing every segment's offset and scale by the shoulder's value at x = 1 makes the
        // curve return exactly 1 there, commonOffsetY included, since it is scaled as well.
        float normScale = 1.0f / endVal;
        
        setup.m_segments[0].m_offsetY *= normScale;
        setup.m_segments[0].m_scaleY *= normScale;

        setup.m_segments[1].m_offsetY *= normScale;
        setup.m_segments[1].m_scaleY *= normScale;

        setup.m_segments[2].m_offsetY *= normScale;
        setup.m_segments[2].m_scaleY *= normScale;

        return setup;
    }


    /// <param name="lnA">ln a</param>
    /// <param name="B">b</param>
    static void SolveAB(out float lnA, out float B, float x0, float y0, float m)
    {
        // For y = A·x^B the slope at x is B·y/x, so matching slope m gives B = m·x/y, and ln A
        // follows from ln y = ln A + B·ln x.
        B = m * x0 / y0;
        lnA = Mathf.Log(y0) - B * Mathf.Log(x0);
    }

    static float EvalDerivativeLinearGamma(float m, float b, float g, float x)
    {
        // Derivative of (m·x + b)^g: g·m·(m·x + b)^(g−1).
        float pow = Mathf.Pow(m * x + b, g - 1);
        return g * m * pow;
    }

    void PostImage(CalculateFunction func, Texture2D tex)
    {
        if (savedColors == null)
        {
            // The original pixels are cached on the first call so every pass starts from the
            // untouched image; GetPixels needs the texture to be readable.
            savedColors = tex.GetPixels();
        }

        Color[] dstPixs = new Color[savedColors.Length];
        for (int i = 0; i < dstPixs.Length; i++)
        {
            Color c = savedColors[i];
            // Luma is the plain average of RGB, and the colour, alpha included, is multiplied by
            // the curve value: grey at 0.5 with a curve value of 0.4 becomes 0.2.
            float luma = (c.r + c.g + c.b) / 3;
            float newLuma = func(luma);
            c *= newLuma;
            dstPixs[i] = c;
        }

        tex.SetPixels(dstPixs);
        tex.Apply();
    }

    Color[] savedColors;

    FullCurve curve;

    static void AsSlopeIntercept(out float m, out float b, float x0, float x1, float y0, float y1)
    {
        //y = m * x + b 上式中， 求b要求根据x0，要事先求m.
        //求m
        float dy = y1 - y0;
        float dx = x1 - x0;
        // For a vertical pair the slope is set to 1 to avoid dividing by zero.
        if (dx == 0f)
        {
            m = 1f;
        }
        else
        {
            m = dy / dx;
        }

        b = y0 - x0 * m;//根据点，y=mx+b中，求b
    }

    static float Saturate(float x)
    {
        // Clamps to [0, 1]: −0.3 gives 0 and 1.7 gives 1.
        return Mathf.Max(0, Mathf.Min(1, x));
    }
}
