/*
 * Keeps a range filter. min and max are fixed bounds, while currentMin and currentMax hold the
 * chosen range, fed from both the text fields and the DoubleSliderGUI. Typed values are parsed and
 * then pushed to the slider; slider drags update the texts live and commit on release.
 */
using UnityEngine;
using UnityEngine.UI;

public class SizeFilterGUI : MonoBehaviour
{
    public InputField minInput;
    public InputField maxInput;

    public DoubleSliderGUI dSlider;

    float min;
    float max;

    public float currentMin;
    public float currentMax;

    public void SetupExtreme(float _min, float _max, float _minS, float _maxS)
    {
        // The chosen range and the bounds both start as the full range, even though the slider
        // handles are placed at _minS and _maxS.
        min = currentMin = _min;
        max = currentMax = _max;

        if (dSlider != null)
        {
            dSlider.min = min;
            dSlider.max = max;
            dSlider.onEndDragMin = OnMinSubmit;
            dSlider.onEndDragMax = OnMaxSubmit;
            dSlider.onMaxChange = OnMaxChange;
            dSlider.onMinChange = OnMinChange;
            dSlider.ShowGUI();
            dSlider.SetValue(_minS, _maxS);
        }

        minInput.text = FUtilities.FloatToString(min, "f2", true, "#0.###");
        maxInput.text = FUtilities.FloatToString(max, "f2", true, "#0.###");
    }

    public void OnMinSubmit(float _val)
    {
        // Values outside the bounds are rejected and the text is reset: with bounds 0..10,
        // entering -1 shows the lower bound again and leaves currentMin unchanged.
        if (_val < min || _val > max)
        {
            minInput.text = FUtilities.FloatToString(min, "f2", true, "#0.###");
            return;
        }
        currentMin = _val;
    }

    public void OnMaxSubmit(float _val)
    {
        if (_val < min || _val > max)
        {
            maxInput.text = FUtilities.FloatToString(max, "f2", true, "#0.###");
            return;
        }
        currentMax = _val;
    }

    public void OnMinSubmit(string _val)
    {
        float final = 0;

        if (FUtilities.TryStringToFloat(ref _val, out final, true))
        {
            OnMinSubmit(final);

            if (dSlider != null)
                dSlider.RecountPositions(currentMin, currentMax);
        }
    }

    public void OnMaxSubmit(string _val)
    {
        float final = 0;

        if (FUtilities.TryStringToFloat(ref _val, out final, true))
        {
            OnMaxSubmit(final);

            if (dSlider != null)
                dSlider.RecountPositions(currentMin, currentMax);
        }
    }

    public void OnMinChange(float _v)
    {
        // Live drag values are shown unformatted; only a submit applies them.
        minInput.text = _v.ToString();
    }

    public void OnMaxChange(float _v)
    {
        maxInput.text = _v.ToString();
    }
}
