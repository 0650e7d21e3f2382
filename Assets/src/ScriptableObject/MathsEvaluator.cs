using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Numbers and arithmetic in the invariant culture: evaluates the formulas of parametric shapes
/// ("0.500 * 1.200 + (2 - 0.1) / 2"), tells whether a string is a number and finds the geometric median of points.
/// </summary>
public static class MathsEvaluator
{
    public static readonly CultureInfo culture = CultureInfo.InvariantCulture;

    public static bool IsNumeric(string s)
    {
        // Null, empty or blank text is not numeric. Exponent forms such as "1e3" pass, and values
        // outside the decimal range fail.
        return !string.IsNullOrEmpty(s) && decimal.TryParse(s.Trim(), NumberStyles.Float, culture, out _);
    }

    /// <summary>Evaluates + - * / with parentheses and unary signs; false (and 0) when the formula is not valid.</summary>
    public static bool TryParse(string expression, out decimal value)
    {
        value = 0;
        if (string.IsNullOrEmpty(expression))
            return false;
        int pos = 0;
        try
        {
            decimal result = ParseSum(expression, ref pos);
            SkipSpaces(expression, ref pos);
            // Text left over after a complete sum makes the whole formula invalid, so "2 3" gives
            // false.
            if (pos != expression.Length)
                return false;
            value = result;
            return true;
        }
        catch (Exception e) when (e is FormatException || e is DivideByZeroException || e is OverflowException)
        {
            // Bad syntax, a dangling operator, division by zero and decimal overflow all give
            // false with value 0. Other exceptions still propagate.
            return false;
        }
    }

    static void SkipSpaces(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
    }

    /// <summary>
    /// Lowest precedence, evaluated left to right: "8 - 2 - 1" gives 5.
    /// </summary>
    static decimal ParseSum(string s, ref int pos)
    {
        decimal value = ParseProduct(s, ref pos);
        while (true)
        {
            SkipSpaces(s, ref pos);
            if (pos >= s.Length || (s[pos] != '+' && s[pos] != '-'))
                return value;
            char op = s[pos++];
            decimal right = ParseProduct(s, ref pos);
            value = op == '+' ? value + right : value - right;
        }
    }

    /// <summary>
    /// Binds tighter than + and -: "0.500 * 1.200 + (2 - 0.1) / 2" gives 0.6 + 0.95 = 1.55.
    /// </summary>
    static decimal ParseProduct(string s, ref int pos)
    {
        decimal value = ParseFactor(s, ref pos);
        while (true)
        {
            SkipSpaces(s, ref pos);
            if (pos >= s.Length || (s[pos] != '*' && s[pos] != '/'))
                return value;
            char op = s[pos++];
            decimal right = ParseFactor(s, ref pos);
            value = op == '*' ? value * right : value / right;
        }
    }

    static decimal ParseFactor(string s, ref int pos)
    {
        SkipSpaces(s, ref pos);
        if (pos >= s.Length)
            throw new FormatException();
        // Unary signs nest and bind tighter than * and /, so "2 - -3" gives 5 and "-2 * 3" gives
        // -6.
        if (s[pos] == '-' || s[pos] == '+')
        {
            char sign = s[pos++];
            decimal v = ParseFactor(s, ref pos);
            return sign == '-' ? -v : v;
        }
        if (s[pos] == '(')
        {
            pos++;
            decimal v = ParseSum(s, ref pos);
            SkipSpaces(s, ref pos);
            if (pos >= s.Length || s[pos] != ')')
                throw new FormatException();
            pos++;
            return v;
        }
        // A number token is digits and dots with an optional exponent. An empty token such as "*2"
        // or "1.2.3" throws FormatException in the parse below.
        int start = pos;
        while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.')) pos++;
        if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
        {
            pos++;
            if (pos < s.Length && (s[pos] == '-' || s[pos] == '+')) pos++;
            while (pos < s.Length && char.IsDigit(s[pos])) pos++;
        }
        return decimal.Parse(s.Substring(start, pos - start), NumberStyles.Float, culture);
    }

    /// <summary>The point with the least sum of distances to the points (Weiszfeld's iterations).</summary>
    public static Vector3 GeometricMedian(List<Vector3> points)
    {
        // Null or empty input yields the origin.
        if (points == null || points.Count == 0)
            return Vector3.zero;
        // Starts from the centroid.
        Vector3 median = Vector3.zero;
        foreach (Vector3 p in points) median += p;
        median /= points.Count;
        // Runs at most 200 Weiszfeld steps and stops early once a step moves less than 1e-5.
        for (int iteration = 0; iteration < 200; iteration++)
        {
            Vector3 sum = Vector3.zero;
            float weights = 0f;
            foreach (Vector3 p in points)
            {
                float d = Vector3.Distance(p, median);
                // Points within 1e-6 of the estimate are skipped, which avoids dividing by a zero
                // distance.
                if (d < 1e-6f)
                    continue;
                sum += p / d;
                weights += 1f / d;
            }
            // If every point coincides with the estimate, the estimate is kept.
            if (weights <= 0f)
                break;
            Vector3 next = sum / weights;
            bool done = Vector3.Distance(next, median) < 1e-5f;
            median = next;
            if (done)
                break;
        }
        return median;
    }
}
