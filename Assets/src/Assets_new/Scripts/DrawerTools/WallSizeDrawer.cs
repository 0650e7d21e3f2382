/*
 * Keeps a static registry of per-wall dimension labels and merges runs of them into one combined
 * label. A run is a chain of labels that touch end to end and face the same way.
 * CreateWallSizeDrawer builds and registers each label. CheckForCombine tears down every
 * WallSizesCombine and rebuilds them all, so it has to run again after labels are added, removed
 * or moved. Each combination reads its end points live from its first and last member. The
 * component's Update lets each combination switch between the merged label and the separate ones
 * whenever its members stop lying along one line.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class WallSizesManager : MonoBehaviour
{
    /// <summary>
    /// Combinations made by the last CheckForCombine; null until that first runs.
    /// </summary>
    public static List<WallSizesCombine> combinedSizes;
    /// <summary>
    /// Every label created with registry true, across all floors; labels leave it only through
    /// RemoveWallSize.
    /// </summary>
    static List<WallSizeDrawer> wallsSizes;
    /// <summary>
    /// The label is parented under the floor's sizes root at local zero and put on the WallSizes
    /// layer. Passing registry false keeps it out of combining, which is how WallSizesCombine makes
    /// its merged label without that label being chained into another combination.
    /// </summary>
    public static WallSizeDrawer CreateWallSizeDrawer(Floor floor,string name, UFWallsPlan wall = null, bool registry = true)
    {
        floor.CreateWallSizesRoot();
       
        GameObject go = Instantiate(UGlobalParameters.handler.simpleLabel);
        go.GetComponent<Renderer>().material.SetColor("_Color", Color.white);

        go.transform.SetParent(floor.sizes3DObjects.transform);
        go.transform.localPosition = Vector3.zero;
		go.layer = LayerMask.NameToLayer("WallSizes");

		WallSizeDrawer wd = go.AddComponent<WallSizeDrawer>();
        wd.wall = wall;
        wd.myFloor = floor;
        go.name = name; 
        if (registry)
        {
            if (wallsSizes == null)
                wallsSizes = new List<WallSizeDrawer>();

            wallsSizes.Add(wd);
        }

        return wd;
    }

    public static void CheckForCombine(Flat flat)
    {
        if (wallsSizes == null)
        {
            return;
        }
        // Works on a copy so labels can be taken out as they are chained or rejected without
        // touching the registry.
        List<WallSizeDrawer> _wds = new List<WallSizeDrawer>(wallsSizes);

        if (combinedSizes == null)
        {
            combinedSizes = new List<WallSizesCombine>();
        }
        else
        {
			// Old combinations are torn down first, which unlinks their members and destroys their
			// merged labels, because every chain is rebuilt below.
			for (int i = 0; i < combinedSizes.Count; i++)
			{
                combinedSizes[i].OnDestroy();
			}
            combinedSizes.Clear();
        }


        while (_wds.Count > 0)
        {
            WallSizeDrawer primary = _wds[0];
            List<WallSizeDrawer> toCombine = new List<WallSizeDrawer>() { _wds[0] };
            _wds.RemoveAt(0);
            // A seed is used only when it is an inner label, or an outer label whose flat draws
            // outer sizes, and only on the flat's current floor. Otherwise it is dropped and the
            // next label is tried.
            if (!primary.IsOutRoom || primary.wall.myFlat.DrawOuterSizes)
            {
				if (primary.wall.myFloor.id != flat.CurrentFloorID)
				{
					continue;
				}
			}
			else
			{   
				continue;
			}


            bool contin;

            // Grows the chain by one label per pass: a candidate touching the head or the tail is
            // inserted, and the scan restarts from the beginning because the ends have changed.
            // The loop ends on a pass that adds nothing.
            do
            {
                contin = false;
                for (int i = 0; i < _wds.Count; i++)
                {
                    primary = _wds[i];
                    // Candidates whose kind of size the flat hides are removed for good, so they
                    // can neither join this chain nor seed a later one.
                    if (primary.IsOutRoom && !primary.wall.myFlat.DrawOuterSizes)
                    {
						_wds.RemoveAt(i--);
						continue;
					}
					else if (!primary.IsOutRoom && !primary.wall.myFlat.DrawInnerSizes)
					{
                        _wds.RemoveAt(i--);
                        continue;
					}

                    
					if (InSameDir(toCombine[0], primary, out bool first))
					{
						if (first)
						{
							toCombine.Insert(0, primary);
						}
						else
						{
							toCombine.Add(primary);
						}
						_wds.RemoveAt(i);
						contin = true;
						break;
					}
					if (InSameDir(toCombine[toCombine.Count - 1], primary, out first))
					{
						if (first)
						{
							toCombine.Insert(0, primary);
						}
						else
						{
							toCombine.Add(primary);
						}
						_wds.RemoveAt(i);
						contin = true;
						break;
					}					

                }
            } while (contin);

            // A lone label stays as it is. The hash of a new chain is compared with the existing
            // ones; a duplicate is destroyed again, which also clears the combo link it just set
            // on its members.
            if( toCombine.Count > 1 )
            {
                WallSizesCombine wsc = new WallSizesCombine(toCombine);
                bool hasAlready = false;
                for( int i = 0; i < combinedSizes.Count; i++)
                {
                    if( combinedSizes[i].hash.Equals(wsc.hash))
                    {
                        hasAlready = true;
                        break;
                    }
                }
                if (!hasAlready)
                    combinedSizes.Add(wsc);
                else
                    wsc.OnDestroy();
            }

            
        }
    }

    public static void RemoveWallSize(WallSizeDrawer wd)
    {
        if(wallsSizes == null)
        {
            return;
        }
        wallsSizes.Remove(wd);
    }

    /// <summary>
    /// Two labels match when their normals point the same way, meaning a dot product within 1e-06
    /// of 1, and any end of one lies within accuracy of any end of the other. addToStart is true
    /// when the match is at w1's p1, so w2 belongs before w1, and false when it is at w1's p2.
    /// Example: w1 from (0,0,0) to (1,0,0) and w2 from (1,0,0) to (2,0,0) with equal normals give
    /// true with addToStart false.
    /// </summary>
    static bool InSameDir(WallSizeDrawer w1, WallSizeDrawer w2, out bool addToStart)
    {
        return InSameDir(w1.p1, w1.p2, w2.p1, w2.p2, w1.NormalC, w2.NormalC, out addToStart);
    }

    public static bool InSameDir(Vector3 w1_p1, Vector3 w1_p2, Vector3 w2_p1, Vector3 w2_p2, Vector3 n1, Vector3 n2, out bool addToStart, float accuracy = 0.0004f)
    {
        addToStart = true;

        if (!Vector3.Dot(n1, n2).Approximately(1, 1E-06f))
            return false;

        if (w1_p1.EqualsAp(w2_p1, accuracy))
            return true;
        if (w1_p1.EqualsAp(w2_p2, accuracy))
        { 
            return true;
        }
        if (w1_p2.EqualsAp(w2_p1, accuracy))
        {
            addToStart = false;
            return true;
        }
        if (w1_p2.EqualsAp(w2_p2, accuracy))
        {
            addToStart = false;
            return true;
        }
        return false;
    }

    public static void UpdateNumericText()
    {
        if (combinedSizes == null)
            return;
        for( int i = 0; i < combinedSizes.Count; i++)
        {
            combinedSizes[i].UpdateNumericText();
        }
    }

    public static void ShowSizes(bool show)
    {
        if (combinedSizes != null)
        {
            for (int i = 0; i < combinedSizes.Count; i++)
            {
                combinedSizes[i].wdCom.Show(show);
            }
        }
    }

    /// <summary>
    /// Runs once per frame for all combinations so that each one can notice its members going out
    /// of line.
    /// </summary>
    void Update()
    {
        if (combinedSizes == null || combinedSizes.Count <= 0)
        {
            return;
        }
        for (int i = 0; i < combinedSizes.Count; i++)
        {
            combinedSizes[i].Update();
        }
    }

   
}

/// <summary>
/// One merged dimension over a chain of at least two labels, ordered from one free end to the
/// other. It owns the merged label wdCom and sets itself as combo on each member. Its OnDestroy is
/// not a Unity message, since the class is not a MonoBehaviour, so the manager has to call it.
/// </summary>
public class WallSizesCombine
{
    public WallSizeDrawer wdCom;
    public List<WallSizeDrawer> sizes;
    /// <summary>
    /// True while the members are out of line; while it is true the merged label is hidden.
    /// </summary>
    public bool drawSeparate = false;
    Floor myFloor;
    /// <summary>
    /// Identity the manager uses to skip duplicate chains: Coef with three decimals followed by the
    /// sorted wall ids, joined by underscores. For example, walls 7 and 3 with Coef 1 give
    /// 1.000_3_7.
    /// </summary>
    public string hash = "";
    public float Coef
    {
        get;
        private set;
    }
    /// <summary>
    /// Direction of the merged span at construction; later member directions are compared with it.
    /// </summary>
    Vector3 startDir = Vector3.one;
    Vector3 CurrDir
    {
        get
        {
            return (p2 - p1).normalized;
        }
    }
    /// <summary>
    /// Delegates that read the free end of the first and the last member on each call, so the
    /// merged span follows those labels as they move.
    /// </summary>
    System.Func<Vector3> fp1, fp2;
    public Vector3 p1
    {
        get
        {
            if (fp1 == null)
            {
                return Vector3.zero;
            }
            return fp1();
        }
    }
    public Vector3 p2
    {
        get
        {
            if (fp2 == null)
            {
                return Vector3.zero;
            }
            return fp2();
        }
    }

    float Length
    {
        get
        {
            return Vector3.Magnitude(p2 - p1);
        }
    }
    float Width
    {
        get; set;
    }

    public Vector3 Normal
    {
        get { return Vector3.Cross(Vector3.Normalize(p2 - p1), Vector3.up); }
    }

    public WallSizesCombine(List<WallSizeDrawer> _sizes)
    {
        sizes = _sizes;
        myFloor = sizes[0].wall.myFloor;
        // The first member's free end is the one not shared with the second member. The same test
        // on the last and the next-to-last member picks the far free end. This requires at least
        // two members.
        if (GetP1FromFirst(sizes[0], sizes[1]))
        {
            fp1 = () => { return sizes[0].p1; };
        }
        else
        {
            fp1 = () => { return sizes[0].p2; };
        }

        if (GetP1FromFirst(sizes[sizes.Count - 1], sizes[sizes.Count - 2]))
        {
            fp2 = () => { return sizes[sizes.Count - 1].p1; };
        }
        else
        {
            fp2 = () => { return sizes[sizes.Count - 1].p2; };
        }

        // Coef keeps the first member's value when the merged normal faces the same way as that
        // member's normal, and is negated otherwise. This expresses the sign relative to the
        // merged span's own normal.
        Coef = Vector3.Dot(Normal, _sizes[0].Normal).Approximately(1, 1E-06f) ? _sizes[0].Coef : -_sizes[0].Coef;
        startDir = CurrDir;
        List<string> hashes = new List<string>();
        for (int i = 0; i < _sizes.Count; i++)
        {
            hashes.Add(_sizes[i].wall.id.ToString());
            _sizes[i].combo = this;
        }
        hashes.Sort();
        hashes.Insert(0, Coef.ToString("f3"));
        hash = string.Join("_", hashes);

        
        // Made with registry false so the merged label is not itself picked up by the next
        // CheckForCombine.
        wdCom = WallSizesManager.CreateWallSizeDrawer(myFloor, "SizeCombo", null,false);
        UpdateSizesVisible();

    }

    bool GetP1FromFirst(WallSizeDrawer w1, WallSizeDrawer w2)
    {
        // Returns false when w1's p1 is the joint with w2, meaning p2 is w1's free end.
        if (w1.p1.EqualsAp(w2.p1, 1e-06f) || w1.p1.EqualsAp(w2.p2, 1e-06f))
        {
            return false;
        }

        return true;
    }

    bool AllSegmentsInSameDirection()
    {
        if (sizes == null)
        {
            return false;
        }

        for (int i = 0; i < sizes.Count; i++)
        {
            // Uses the absolute dot product, so a member running in the reverse direction still
            // counts as in line.
            if (!Mathf.Abs(Vector3.Dot(startDir, (sizes[i].p2 - sizes[i].p1).normalized)).Approximately(1, 1E-06f))
                return false;
        }

        return true;
    }

    public void Update()
    {
        // Visibility is refreshed only when the state flips, not every frame.
        bool drawSeparate = !AllSegmentsInSameDirection();
        if (drawSeparate != this.drawSeparate)
        {
            this.drawSeparate = drawSeparate;
            UpdateSizesVisible();
        }
    }

    public void UpdateNumericText()
    {
        if (wdCom == null)
        {
            return;
        }
        // The length is recomputed from the live end points on each call, so this has to run again
        // after members move; the manager's UpdateNumericText does that for all combinations.
        wdCom.CountLengthDrawer(Coef, (FUtilities.FloatToString(Vector3.Magnitude(p2 - p1), "0.00", true, "f2")), p1, p2, Width, true);
    }

    public void UpdateSizesVisible()
    {       
        if (wdCom != null)
        {
            UpdateNumericText();
            wdCom.GetComponent<Renderer>().enabled = !drawSeparate;
        }
        for (int i = 0; i < sizes.Count; i++)
        {
            sizes[i].UpdateSelfVisible();
        }

        
    }
    /// <summary>
    /// The manager calls this, not Unity. Members are unlinked before their visibility is refreshed
    /// so they can show their own labels again.
    /// </summary>
    public void OnDestroy()
    {
		for (int i = 0; i < sizes.Count; i++)
		{
            sizes[i].combo = null;
            sizes[i].UpdateSelfVisible();
        }

        if (wdCom != null)
            GameObject.Destroy(wdCom.gameObject);

    }
}
