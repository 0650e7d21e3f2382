/*
 * Finds where segments and quadratic Bezier curves cross, in 3D and in a 2D plane. The 3D segment
 * test builds one shared, lazily created capsule collider around the first segment, lifted 1000
 * units up, and raycasts along the second. NearIntersectByGlobalAxes runs that test against three
 * world-axis segments through a point. LinesIntersect works on PLines in 2D: it lengthens straight
 * lines by maxDist, sends the pair to a curve–curve, curve–line or line–line solver, and keeps
 * only the first point. It rejects that point when it lies more than maxDist beyond either line's
 * span. The solvers reduce each case to a polynomial whose real roots the nested Polynomial class
 * finds, up to degree four.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Intersections
{
    //https://forum.unity.com/threads/finding-the-nearest-point-on-a-line-translate-into-3d.47578/
    //it does not exist in unity
    public static bool LinesIntersect3D(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, out Vector3 res, float accuracy = 0.0001f)
    {
        // Both segments are shifted by this same offset, so their relative placement is unchanged,
        // and the offset is taken off the hit point again.
        Vector3 pH = Vector3.up * 1000;
        // On a miss res stays p1 and the method returns false.
        res = p1;
        // Unity's overloaded null check also reports a destroyed collider as null, so it is
        // rebuilt then; the collider and mask are shared by every call.
        if (cplSnapLine == null)
        {
            // The capsule sits on the SnapPoint layer so the layer-masked raycasts below can reach
            // it.
            cplSnapLine = new GameObject("SnapLine") { layer = LayerMask.NameToLayer("SnapPoint") }.AddComponent<CapsuleCollider>();
            maskSnapPoint = LayerMask.GetMask("SnapPoint");
        }
        cplSnapLine.transform.position = (p1 + p2) * 0.5f + pH;
        // A capsule's default axis is local Y, so setting transform.up lays it along p1–p2; the
        // height is the segment length and the diameter equals accuracy.
        cplSnapLine.transform.up = (p2 - p1).normalized;
        cplSnapLine.height = (p2 - p1).magnitude;
        cplSnapLine.radius = accuracy * 0.5f;


        // Two rays start at the middle of p3–p4 and run half its length each way, together
        // spanning the segment. Example: p1=(0,0,0), p2=(2,0,0), p3=(1,0,-1), p4=(1,0,3) gives
        // start (1,1000,1), d=(0,0,1), dist=2; the backward ray hits near (1,1000,0.00005) with
        // normal (0,0,1).
        Vector3 pos = (p3 + p4) * 0.5f + pH;
        Vector3 d = (p4 - p3).normalized;
        float dist = (p4 - p3).magnitude * 0.5f;

        RaycastHit hit;

        // The backward ray is cast only when the forward one misses, so a hit ahead of the
        // midpoint wins.
        if (Physics.Raycast(new Ray(pos, d), out hit, dist, maskSnapPoint)
            || Physics.Raycast(new Ray(pos, -d), out hit, dist, maskSnapPoint))
        {
            // Stepping back one radius along the normal moves from the capsule skin to its axis;
            // the example gives (1,1000,0), then (1,0,0) once the lift is removed.
            res = hit.point - hit.normal * cplSnapLine.radius - pH;
            return true;
        }



        return false;


    }

    /// <summary>
    /// Created on first use by LinesIntersect3D and reused; it stays in the scene between calls.
    /// </summary>
    private static CapsuleCollider cplSnapLine = null;

    /// <summary>
    /// Layer mask for SnapPoint, filled in together with the collider.
    /// </summary>
    private static int maskSnapPoint = 0;

    /// <summary>
    /// Tests p1–p2 against segments through orign along world Z, X and Y, in that order, and keeps
    /// the hit with the smallest squared distance to target. minDist starts at 100000 squared,
    /// about 316 units, so a hit farther than that sets found to true while res stays target.
    /// </summary>
    public static bool NearIntersectByGlobalAxes(Vector3 p1, Vector3 p2, Vector3 orign,Vector3 target , out Vector3 res, float accuracy = 0.0001f
        ,float dist = 100f)
    {
        res = target;
        bool found = false;
        float minDist = 100000;

        // Each axis segment runs dist to both sides of orign; accuracy passes through as the
        // capsule diameter.
        if (LinesIntersect3D(p1, p2, orign + Vector3.forward*dist, orign - Vector3.forward * dist, out var intersection, accuracy))
        {
            var d = Vector3.SqrMagnitude(target - intersection);
            if(d < minDist)
            {
                minDist = d;
                res = intersection;
            }
            found = true;

        }
        if (LinesIntersect3D(p1, p2, orign + Vector3.right * dist, orign - Vector3.right * dist, out intersection, accuracy))
        {
            var d = Vector3.SqrMagnitude(target - intersection);
            if (d < minDist)
            {
                minDist = d;
                res = intersection;
            }
            found = true;

        }
        if (LinesIntersect3D(p1, p2, orign + Vector3.up * dist, orign - Vector3.up * dist, out intersection, accuracy))
        {
            var d = Vector3.SqrMagnitude(target - intersection);
            if (d < minDist)
            {
                // The Y test is last, so minDist needs no update here.
                res = intersection;
            }
            found = true;

        }

        return found;

    }


    /// <summary>
    /// Intersects two infinite lines; s is not clamped. Example: point (0,0,0) direction (1,0,0)
    /// and point (2,1,0) direction (0,1,0) give cross (0,0,1), crossVec3and2 (0,0,2), planarFactor
    /// 0, s=2, intersection (2,0,0).
    /// </summary>
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineDirection1, Vector3 linePoint2, Vector3 lineDirection2)
    {

        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineDirection1, lineDirection2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineDirection2);

        // planarFactor is the triple product of the offset and both directions and is zero for
        // coplanar lines; both 0.0001 thresholds act on unnormalized vectors, so they scale with
        // the direction lengths.
        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        //Lines are coplanar and not parallel. Take into account rounding errors.
        if ((Mathf.Abs(planarFactor) < 0.0001f) && (crossVec1and2.sqrMagnitude > 0.0001f))
        {

            float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineDirection1 * s);
            return true;
        }
        else
        {
            // Skew or parallel lines give false with intersection set to zero.
            intersection = Vector3.zero;
            return false;
        }
    }


    /// <summary>
    /// Used by IntersectBezier2Bezier2 to match an x root with a y root.
    /// </summary>
    public static float TOLERANCE = 0.0001f;
    /// <summary>
    /// Used by Polynomial as the zero threshold for leading coefficients and discriminants.
    /// </summary>
    public static float poly_tolerance = 0.00000001f;

    // Find intersection points between two bezier lines
    // @param {Line} l1      First line
    // @param {Line} l2      Second line
    public static bool LinesIntersect(PLine l1, PLine l2, float maxDist, out Vector3 res)
    {
        res = Vector3.zero;
        List<Vector2> interPoints = new List<Vector2>();

        // With a positive maxDist, each straight line is lengthened by maxDist past both ends
        // before solving; curves keep their shape, and their overshoot is measured by GetLengthTo
        // instead.
        if (maxDist > 0)
        {
            if (!l1.curve)
            {
                // p1 moves first, but it moves along the line itself, so the direction used for p3
                // is unchanged.
                l1.p1 += (l1.p1 - l1.p3).normalized * maxDist;
                l1.p3 += (l1.p3 - l1.p1).normalized * maxDist;
            }

            if (!l2.curve)
            {
                l2.p1 += (l2.p1 - l2.p3).normalized * maxDist;
                l2.p3 += (l2.p3 - l2.p1).normalized * maxDist;
            }
        }

        // In the mixed case the curve is always passed first.
        if (l1.curve && l2.curve)
        {
            interPoints = IntersectBezier2Bezier2(l1, l2);
        }
        else if (!l1.curve && !l2.curve)
        {
            interPoints.Add(FUtilities.LineIntersect(l1, l2, false));
        }
        else if (l1.curve)
        {
            interPoints = IntersectBezier2Line(l1, l2);
        }
        else
        {
            interPoints = IntersectBezier2Line(l2, l1);
        }

        // Only the first point is used; any others are dropped.
        if (interPoints.Count == 0) return false;

        // The 2D y coordinate becomes world z, with world y set to 0.
        var res3D = new Vector3(interPoints[0].x, 0, interPoints[0].y);

        // GetLengthTo gives 0 inside a span, so maxDist 0 accepts only points inside both spans,
        // and a negative maxDist rejects every point.
        if (GetLengthTo(l1, interPoints[0]) > maxDist || GetLengthTo(l2, interPoints[0]) > maxDist) return false;

        res = res3D;

        return true;
    }

    #region Intersections

    /// <summary>
    /// Passes the curve's start, control and end points and the line's ends p1 and p3.
    /// </summary>
    static private List<Vector2> IntersectBezier2Line(PLine p1, PLine p2)
    {
        return IntersectBezier2Line(p1.p1, p1.p2, p1.p3, p2.p1, p2.p3);
    }


    static private List<Vector2> IntersectBezier2Bezier2(PLine l1, PLine l2)
    {
        return IntersectBezier2Bezier2(l1.p1, l1.p2, l1.p3, l2.p1, l2.p2, l2.p3);
    }

    /// <summary>
    /// Real-root finder for polynomials up to degree four; higher degrees yield no roots.
    /// </summary>
    class Polynomial
    {

        /// <summary>
        /// coefs[i] holds the coefficient of x^i.
        /// </summary>
        private List<float> coefs;
        /// <summary>
        /// Arguments come highest power first and are stored reversed: new Polynomial(1, -6, 11,
        /// -6) stores [-6, 11, -6, 1].
        /// </summary>
        public Polynomial(params float[] _coefs)
        {
            coefs = new List<float>();
            for (int i = _coefs.Length - 1; i >= 0; i--)
            {
                coefs.Add(_coefs[i]);
            }
        }
        private int GetDegree()
        {
            return coefs.Count - 1;
        }

        /// <summary>
        /// Drops leading coefficients no larger than poly_tolerance; an all-zero polynomial ends
        /// empty with degree -1.
        /// </summary>
        private void Simplify()
        {
            for (int i = GetDegree(); i >= 0; i--)
            {
                if (!(Mathf.Abs(coefs[i]) <= poly_tolerance))
                    break;
                coefs.RemoveAt(coefs.Count - 1);
            }
        }
        /// <summary>
        /// Constants and empty polynomials give no roots; roots are not sorted.
        /// </summary>
        public List<float> GetRoots()
        {
            Simplify();
            List<float> res = new List<float>();
            switch (GetDegree())
            {
                case 0: break; // do nothing
                case 1: res.AddRange(GetLinearRoot()); break;
                case 2: res.AddRange(GetQuadraticRoot()); break;
                case 3: res.AddRange(GetCubicRoots()); break;
                case 4: res.AddRange(GetQuarticRoots()); break;
            }
            return res;
        }

        private List<float> GetLinearRoot()
        {
            List<float> result = new List<float>();
            float a = coefs[1];
            if (a != 0)
            {
                result.Add(-coefs[0] / a);
            }
            return result;
        }

        /// <summary>
        /// Divides by the leading coefficient, then x = (-b ± √d)/2. For x² - 3x + 2: b=-3, c=2,
        /// d=1, roots 2 and 1. A double root is reported only when d is exactly zero.
        /// </summary>
        private List<float> GetQuadraticRoot()
        {
            List<float> result = new List<float>();
            if (GetDegree() == 2)
            {
                float a = coefs[2];
                float b = coefs[1] / a;
                float c = coefs[0] / a;
                float d = b * b - 4 * c;
                if (d > 0)
                {
                    float e = Mathf.Sqrt(d);
                    result.Add(0.5f * (-b + e));
                    result.Add(0.5f * (-b - e));
                }
                else { if (d == 0) result.Add(0.5f * -b); }
            }
            return result;
        }

        /// <summary>
        /// Makes the cubic monic, then substitutes x = t - c2/3 to get t³ + a t + b = 0. A positive
        /// discrim gives one real root by Cardano's formula, a negative one three roots by the
        /// trigonometric form, and zero a single and a double root.
        /// </summary>
        private List<float> GetCubicRoots()
        {
            List<float> result = new List<float>();
            if (GetDegree() == 3)
            {
                float c3 = coefs[3];
                float c2 = coefs[2] / c3;
                float c1 = coefs[1] / c3;
                float c0 = coefs[0] / c3;
                float a = (3 * c1 - c2 * c2) / 3;
                float b = (2 * c2 * c2 * c2 - 9 * c1 * c2 + 27 * c0) / 27;
                float offset = c2 / 3;
                float discrim = b * b / 4 + a * a * a / 27;
                float halfB = b / 2;
                if (Mathf.Abs(discrim) <= poly_tolerance) discrim = 0;
                if (discrim > 0)
                {
                    float e = Mathf.Sqrt(discrim);
                    float tmp;
                    float root;

                    tmp = -halfB + e;
                    // Mathf.Pow returns NaN for a negative base with exponent 1/3, so the sign is
                    // split off to get a real cube root.
                    if (tmp >= 0)
                        root = Mathf.Pow(tmp, 1 / 3f);
                    else
                        root = -Mathf.Pow(-tmp, 1 / 3f);

                    tmp = -halfB - e;
                    if (tmp >= 0)
                        root += Mathf.Pow(tmp, 1 / 3f);
                    else
                        root -= Mathf.Pow(-tmp, 1 / 3f);

                    result.Add(root - offset);
                }
                else if (discrim < 0)
                {
                    // Example: x³ - 6x² + 11x - 6 gives a=-1, b=0, offset=-2, discrim=-1/27,
                    // distance≈0.577, angle=π/6, and results 3, 1 and 2.
                    float distance = Mathf.Sqrt(-a / 3);
                    float angle = Mathf.Atan2(Mathf.Sqrt(-discrim), -halfB) / 3;
                    float cos = Mathf.Cos(angle);
                    float sin = Mathf.Sin(angle);
                    float sqrt3 = Mathf.Sqrt(3);
                    result.Add(2 * distance * cos - offset);
                    result.Add(-distance * (cos + sqrt3 * sin) - offset);
                    result.Add(-distance * (cos - sqrt3 * sin) - offset);
                }
                else
                {
                    // tmp2 is the cube root of -b/2; 2*tmp2 is the single root and -tmp2 the
                    // double one, both shifted back by offset.
                    float tmp2;
                    if (halfB >= 0)
                        tmp2 = -Mathf.Pow(halfB, 1 / 3f);
                    else
                        tmp2 = Mathf.Pow(-halfB, 1 / 3f);
                    result.Add(2 * tmp2 - offset);
                    result.Add(-tmp2 - offset);
                }
            }
            return result;
        }

        /// <summary>
        /// Ferrari's method: a root y of the resolvent cubic makes discrim the square of the term
        /// that splits the quartic into two quadratics. Only the first resolvent root is used.
        /// </summary>
        private List<float> GetQuarticRoots()
        {
            List<float> result = new List<float>();
            if (GetDegree() == 4)
            {
                float c4 = coefs[4];
                float c3 = coefs[3] / c4;
                float c2 = coefs[2] / c4;
                float c1 = coefs[1] / c4;
                float c0 = coefs[0] / c4;
                // Its leading coefficient 1 keeps the degree at 3, so GetCubicRoots needs no
                // Simplify and returns at least one value.
                Polynomial resolveRoots = new Polynomial(1, -c2, c3 * c1 - 4 * c0, -c3 * c3 * c0 + 4 * c2 * c0 - c1 * c1);
                List<float> resolveRootsResult = resolveRoots.GetCubicRoots();
                float y = resolveRootsResult[0];
                float discrim = c3 * c3 / 4 - c2 + y;
                if (Mathf.Abs(discrim) <= poly_tolerance) discrim = 0;
                // The two quadratics have discriminants t1 ± t2; near-zero values snap to 0 so
                // double roots survive. A negative discrim adds no roots.
                if (discrim > 0)
                {
                    float e = Mathf.Sqrt(discrim);
                    float t1 = 3 * c3 * c3 / 4 - e * e - 2 * c2;
                    float t2 = (4 * c3 * c2 - 8 * c1 - c3 * c3 * c3) / (4 * e);
                    float plus = t1 + t2;
                    float minus = t1 - t2;
                    if (Mathf.Abs(plus) <= poly_tolerance) plus = 0;
                    if (Mathf.Abs(minus) <= poly_tolerance) minus = 0;
                    if (plus >= 0)
                    {
                        float f = Mathf.Sqrt(plus);
                        result.Add(-c3 / 4 + (e + f) / 2);
                        result.Add(-c3 / 4 + (e - f) / 2);
                    }
                    if (minus >= 0)
                    {
                        float f = Mathf.Sqrt(minus);
                        result.Add(-c3 / 4 + (f - e) / 2);
                        result.Add(-c3 / 4 - (f + e) / 2);
                    }
                }
                else if (discrim < 0) { }
                else
                {
                    // Zero case: the discriminants become t1 ± 2√(y² - 4c0), with values down to
                    // -poly_tolerance treated as 0.
                    float t2 = y * y - 4 * c0;
                    if (t2 >= -poly_tolerance)
                    {
                        if (t2 < 0) t2 = 0;
                        t2 = 2 * Mathf.Sqrt(t2);
                        float t1 = 3 * c3 * c3 / 4 - 2 * c2;
                        if (t1 + t2 >= poly_tolerance)
                        {
                            float d = Mathf.Sqrt(t1 + t2);
                            result.Add(-c3 / 4 + d / 2);
                            result.Add(-c3 / 4 - d / 2);
                        }
                        if (t1 - t2 >= poly_tolerance)
                        {
                            float d = Mathf.Sqrt(t1 - t2);
                            result.Add(-c3 / 4 + d / 2);
                            result.Add(-c3 / 4 - d / 2);
                        }
                    }
                }
            }
            return result;
        }
    }



    /// <summary>
    /// Returns 0 when _p lies within the span of _l, otherwise a distance beyond it.
    /// </summary>
    static float GetLengthTo(PLine _l, Vector2 _p)
    {
        var res = 0f;

        if (!_l.curve)
        {
            var tt = Mathf.Cos(Vector2.Angle(_l.p3 - _l.p1, _p - _l.p1)) * ((_p - _l.p1).magnitude / (_l.p3 - _l.p1).magnitude);
            if (tt >= 0 && tt <= 1) return res;

            // Past the far end, the distance is measured to p3; before the start, it is measured
            // to p1.
            if (tt > 1) return (_l.p3 - _p).magnitude;

            return (_l.p1 - _p).magnitude;
        }



        float step = 0.01f;

        // t is the projection of _p - p1 onto the chord p1→p3, divided by the squared chord
        // length, so 0 and 1 mark the ends.
        float t = Mathf.Cos(Vector2.Angle(_p - _l.p1, _l.p3 - _l.p1) * Mathf.Deg2Rad) * (_p - _l.p1).magnitude / (_l.p3 - _l.p1).magnitude;

        if (t >= 0 && t <= 1) return res;

        if (t > 1)
        {
            // Walks t back toward 1 in 0.01 steps, summing the distances between
            // BezjeInterp.GetBInterp values at t and t - step; t=1.03 takes about three steps.
            while (t > 1)
            {
                res += (BezjeInterp.GetBInterp(_l, t) - BezjeInterp.GetBInterp(_l, t - step)).magnitude;
                t -= step;
            }

        }

        if (t < 0)
        {

            // The same walk from below 0, stepping up.
            while (t < 0)
            {
                res += (BezjeInterp.GetBInterp(_l, t) - BezjeInterp.GetBInterp(_l, t + step)).magnitude;
                t += step;
            }
        }

        return res;

    }

    // Bezier curve - curve intersection algorithm implementation
    // Receives start, control and end points for both curves in {x, y} format
    // Returns array containing intersection points in {x, y} format, if found
    static List<Vector2> IntersectBezier2Bezier2(Vector2 a1, Vector2 a2, Vector2 a3, Vector2 b1, Vector2 b2, Vector2 b3)
    {
        // Writes each curve in power form: A(t) = c12 t² + c11 t + c10 with c12 = a1 - 2a2 + a3,
        // c11 = 2(a2 - a1), and likewise B(s) from c22, c21, c20.
        Vector2 a;
        a = a2 * -2;
        var c12 = a1 + a + a3;

        a = a1 * -2;
        Vector2 b = a2 * 2;
        var c11 = (a + b);

        var c10 = new Vector2(a1.x, a1.y);

        a = b2 * -2;
        var c22 = (b1 + a + b3);

        a = b1 * -2;
        b = b2 * 2;
        var c21 = (a + b);

        var c20 = new Vector2(b1.x, b1.y);

        // The 2D cross products v0–v6 are combined into a quartic in s; its roots in [0, 1] are
        // candidate parameters on curve b.
        var v0 = c12.x * c11.y - c11.x * c12.y;
        var v1 = c22.x * c11.y - c11.x * c22.y;
        var v2 = c21.x * c11.y - c11.x * c21.y;
        var v3 = c11.x * (c10.y - c20.y) + c11.y * (-c10.x + c20.x);
        var v4 = c22.x * c12.y - c12.x * c22.y;
        var v5 = c21.x * c12.y - c12.x * c21.y;
        var v6 = c12.x * (c10.y - c20.y) + c12.y * (-c10.x + c20.x);

        Polynomial poly = new Polynomial(
            -v4 * v4,
            -2 * v4 * v5,
            v0 * v1 - v5 * v5 - 2 * v4 * v6,
            v0 * v2 - 2 * v5 * v6,
            v0 * v3 - v6 * v6
        );

        List<float> roots = poly.GetRoots();
        List<Vector2> res = new List<Vector2>();
        for (int i = 0; i < roots.Count; i++)
        {
            var s = roots[i];

            if (0 <= s && s <= 1)
            {
                // Solves A(t).x = B(s).x and A(t).y = B(s).y separately, with signs flipped, which
                // does not change the roots. A t in [0, 1] that solves both within TOLERANCE
                // confirms the point.
                Polynomial xRoots = new Polynomial(
                    -c12.x,
                    -c11.x,
                    -c10.x + c20.x + s * c21.x + s * s * c22.x
                );
                List<float> xRootsResult = xRoots.GetRoots();
                Polynomial yRoots = new Polynomial(
                    -c12.y,
                    -c11.y,
                    -c10.y + c20.y + s * c21.y + s * s * c22.y
                );
                List<float> yRootsResult = yRoots.GetRoots();
                if (xRootsResult.Count > 0 && yRootsResult.Count > 0)
                {
                    bool foundT = false;
                    for (int j = 0; j < xRootsResult.Count; j++)
                    {
                        if (foundT) break;
                        var t = xRootsResult[j];
                        if (0 <= t && t <= 1)
                        {
                            for (int k = 0; k < yRootsResult.Count; k++)
                            {
                                if (Mathf.Abs(t - yRootsResult[k]) < TOLERANCE)
                                {
                                    // The point is taken from curve b at s; foundT keeps one point
                                    // per s.
                                    var temp = (c22 * s) * s + c21 * s + c20;
                                    res.Add(temp);
                                    foundT = true;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
        }
        return res;
    }
    // Bezier curve - line intersection algorithm implementation
    // Receives start, control and end points for a curve, and line end points {x, y} pairs
    // Returns array containing intersection points in {x, y} format, if found

    static List<Vector2> IntersectBezier2Line(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 a1, Vector2 a2)
    {

        //minimum and maximum are used to bound the problem space – the range where there may be intersections
        Vector2 min = new Vector2(Mathf.Min(a1.x, a2.x), Mathf.Min(a1.y, a2.y));
        // min and max bound the segment a1–a2, while the quadratic below uses the whole infinite
        // line.
        Vector2 max = new Vector2(Mathf.Max(a1.x, a2.x), Mathf.Max(a1.y, a2.y));
        Vector2 a;
        List<Vector2> res = new List<Vector2>();

        a = p2 * -2;
        // The same power form as above: curve = c2 t² + c1 t + c0.
        Vector2 c2 = p1 + a + p3;
        a = p1 * -2;
        Vector2 b = p2 * 2;
        Vector2 c1 = (a + b);
        Vector2 c0 = new Vector2(p1.x, p1.y);

        // Convert line to normal form: ax + by + c = 0
        // Find normal to line: negative inverse of original line's slope
        Vector2 n = new Vector2(a1.y - a2.y, a2.x - a1.x);
        // Determine new c coefficient
        float cl = a1.x * a2.y - a2.x * a1.y;

        // Substituting the curve into n·P + cl = 0 gives a quadratic in t. Example: curve
        // (0,0),(1,2),(2,0) and line (0,1)–(2,1) give n=(0,2), cl=-2, -8t² + 8t - 2, and the
        // single root t=0.5.
        List<float> roots = new Polynomial(
              Vector2.Dot(n, c2),
              Vector2.Dot(n, c1),
              Vector2.Dot(n, c0) + cl
          ).GetRoots();

        for (int i = 0; i < roots.Count; i++)
        {
            var t = roots[i];
            if (0 <= t && t <= 1)
            {
                // Two rounds of Lerp evaluate the curve at t; the example gives (0.5,1), (1.5,1),
                // then hit (1,1).
                var hit1 = Vector2.Lerp(p1, p2, t);
                var hit2 = Vector2.Lerp(p2, p3, t);
                var hit = Vector2.Lerp(hit1, hit2, t);

                // For a vertical or horizontal line the box has zero width in the fixed
                // coordinate, and a rounded hit could fall just outside it, so only the varying
                // coordinate is checked. In the example the line is horizontal and x=1 lies in [0,
                // 2].
                if (a1.x == a2.x)
                {
                    if (min.y <= hit.y && hit.y <= max.y) { res.Add(hit); }
                }
                else if (a1.y == a2.y)
                {
                    if (min.x <= hit.x && hit.x <= max.x) { res.Add(hit); }

                }
                else if ((hit).GTE(min) && ((hit).LTE(max)))
                {
                    res.Add(hit);
                }

            }
        }

        return res;
    }

    #endregion Intersections



    #region Scene

    /// <summary>
    /// Component-wise: true only if both x and y satisfy it, so (1,3).GTE((2,0)) is false.
    /// </summary>
    public static bool GTE(this Vector2 A, Vector2 B) => A.x >= B.x && A.y >= B.y;
    public static bool LTE(this Vector2 A, Vector2 B) => A.x <= B.x && A.y <= B.y;

    #endregion Scene
}
