/*
 * Lays out the walls of a room side by side as one flat strip, either as Unity UI objects
 * (CreateScanFor, AddScanFor) or as rectangles for SVG output (CreateScanForSVG, AddScanForSVG).
 * The caller holds wallW, wallH and area and passes them by ref. Each Add call draws one side of a
 * wall starting at x = wallW, then moves wallW past that side and adds the side's area. The Create
 * variants reset state and then call Add, so later Add calls extend the same strip. WallScan
 * measures the chosen side and lists its doors and windows, and GetGroup merges nearby electric
 * items into groups.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScanWallsRoomContainer : MonoBehaviour
{
	public RectTransform mainRect;
	public RectTransform simpleWallRect;
	public Text horSizeText;
	public Text vertSizeRect;
	public Text firstNIndexText;
	public Text nextIndexText;
	public Text areaText;
	public GameObject firstIndexGo;
	public GameObject firstNIndexGo;
	public GameObject nextIndexGo;
	public GameObject lastIndexGo;
	public GameObject doorGo;
	public GameObject windowGo;
	public GameObject powerSocketGo;
	public GameObject freeHSize;
	public GameObject freeVSize;

	public UFWallsPlan _wall;
	[HideInInspector]
	public bool hasElements;
	/// <summary>
	/// Holds every UI object this component creates: holes, sockets and size labels. CreateScanFor
	/// destroys them and ScaleGOSES rescales them.
	/// </summary>
	private List<GameObject> goses;
	/// <summary>
	/// X position where the chain of socket dimension labels currently ends. It is reset by the
	/// Create methods and moved forward by AddScanFor after each wall.
	/// </summary>
	private float rightHorSize;

	/// <summary>
	/// Multiplies each recorded object's width and x position by scw and its height and y position
	/// by sch. Names containing "_lock_h" keep their width and names containing "lock_v" keep their
	/// height, but positions are always scaled. For example, width 40 with scw 0.5 becomes 20, and
	/// position (200,30) with sch 2 becomes (100,60).
	/// </summary>
	public void ScaleGOSES(float sch, float scw)
	{//масштабируем goses
		for (int j = 0; j < goses.Count; j++)
		{
			if (!goses[j].name.Contains("_lock_h"))
			{
				(goses[j].transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((goses[j].transform as RectTransform).rect.width * scw));
			}

			if (!goses[j].name.Contains("lock_v"))
			{
				(goses[j].transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((goses[j].transform as RectTransform).rect.height * sch));
			}

			(goses[j].transform as RectTransform).anchoredPosition = new Vector2((goses[j].transform as RectTransform).anchoredPosition.x * scw, (goses[j].transform as RectTransform).anchoredPosition.y * sch);
		}

		simpleWallRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, simpleWallRect.rect.height * sch);
	}

	/// <summary>
	/// Destroys the previous strip's objects, starts a new list and resets the dimension chain,
	/// then lays out the first wall through AddScanFor.
	/// </summary>
	public void CreateScanFor(UFWallsPlan wall, bool getRight, ref float wallW, ref float wallH, ref float area, int idx, int count)
	{
		if (goses != null)
		{
			for (int i = 0; i < goses.Count; i++)
			{
				Destroy(goses[i]);
			}
		}

		goses = new List<GameObject>();
		rightHorSize = 0f;
		AddScanFor(wall, getRight, ref wallW, ref wallH, ref area,  idx, count);
	}

	/// <summary>
	/// getRight picks the right side (border p1–p4 or rightBorder, area AreaP2) or the left side
	/// (p2–p3 or leftBorder, AreaP1). Holes and sockets are placed at x = wallW + fraction × side
	/// width × 100 and at y = height above the floor × 100.
	/// </summary>
	public void AddScanFor(UFWallsPlan wall, bool getRight, ref float wallW, ref float wallH, ref float area, int idx, int count)
	{
		if (goses == null)
		{
			goses = new List<GameObject>();
		}

		// A null wall changes nothing in wallW, wallH or area. The list is created first so that
		// later calls can still add to it.
		if (wall == null)
		{
			return;
		}
		WallScan ws = new WallScan(wall);


		float additionalWW = 0f;
		// For example, a height of 2.7 gives hWridth 2700, a vertical label of "2700" and wallH
		// 270, which matches the ×100 scale used for holes.
		float hWridth = wall.height * 1000f;
		float area4wall = 0f;
		if(getRight)
		{
			for (int i = 0; i < ws.holes.Count; i++)
			{
				// holeG is assigned only for Door or Window, and Hole.Type has only these two
				// values.
				GameObject holeG = null;
				if (ws.holes[i].type == ScanWallsRoomContainer.Hole.Type.Door)
				{
					holeG = Instantiate<GameObject>(doorGo);
				}
				else if (ws.holes[i].type == ScanWallsRoomContainer.Hole.Type.Window)
				{
					holeG = Instantiate<GameObject>(windowGo);
				}

				holeG.transform.SetParent(transform, false);
				holeG.SetActive(true);

				// For example, wallW 300, kof 0.25 and widthRight 4 give x = 300 + 100 = 400, and
				// overfloor 0.9 gives y = 90.
				Vector2 anchored = new Vector2(wallW + ws.holes[i].kof * ws.widthRight * 100f, ws.holes[i].overfloor * 100f);

				(holeG.transform as RectTransform).anchoredPosition = anchored;
				(holeG.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ws.holes[i].width * 100f);
				(holeG.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ws.holes[i].height * 100f);

				goses.Add(holeG);
			}
            			
			area4wall = wall.AreaP2;
			additionalWW = ws.widthRight * 1000f;
		}
		else
		{
			for (int i = 0; i < ws.holes.Count; i++)
			{
				GameObject holeG = null;
				if (ws.holes[i].type == ScanWallsRoomContainer.Hole.Type.Door)
				{
					holeG = Instantiate<GameObject>(doorGo);
				}
				else if (ws.holes[i].type == ScanWallsRoomContainer.Hole.Type.Window)
				{
					holeG = Instantiate<GameObject>(windowGo);
				}

				holeG.transform.SetParent(transform, false);
				holeG.SetActive(true);

				// On the left side the fraction runs from the other end, so 1 − kof flips it. kof
				// 0.25 with widthLeft 4 gives x = wallW + 300.
				Vector2 anchored = new Vector2(wallW + (1f - ws.holes[i].kof) * ws.widthLeft * 100f, ws.holes[i].overfloor * 100f);

				(holeG.transform as RectTransform).anchoredPosition = anchored;
				(holeG.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ws.holes[i].width * 100f);
				(holeG.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ws.holes[i].height * 100f);

				goses.Add(holeG);
			}
            			
			area4wall = wall.AreaP1;
			additionalWW = ws.widthLeft * 1000f;
		}
        
		List<RectTransform> elGoses = new List<RectTransform>();
		// Only FurnitureElectric items are drawn here. Each one must belong to this wall, matched
		// by id, and lie on the side that getRight selects.
		List<FurnitureControl> furs = wall.myFloor.GetFurnituresByType(CatalogType.FurnitureElectric);
		List<float> rights = new List<float>();
        
		if (furs != null)
		{
			for (int i = 0; i < furs.Count; i++)
			{
				FurnitureControl fContr = furs[i];
				UFWallsPlan fWall = fContr.MyWall;
				if (fWall != null && fWall.id == wall.id && wall.IsPointByRight(fContr.transform.position) == getRight)
				{
					float koef = wall.CoefOnThis(fContr.transform.position);
					// Uses the same mirroring as the holes: width and fraction are taken from the
					// chosen side, and the fraction is flipped on the left.
					float replacedX = ws.widthRight;

					if (!getRight)
					{
						replacedX = ws.widthLeft;
						koef = 1f - koef;
					}
				
					GameObject sockGo = Instantiate<GameObject>(powerSocketGo);
					sockGo.transform.SetParent(transform, false);
					sockGo.SetActive(true);

					Vector2 anchored = new Vector2(wallW + koef * replacedX * 100f, fContr.overFloor * 100f);

					(sockGo.transform as RectTransform).anchoredPosition = anchored;
					(sockGo.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fContr.transform.localScale.x * 100f);
					(sockGo.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, fContr.transform.localScale.y * 100f);

					goses.Add(sockGo);
					elGoses.Add(sockGo.transform as RectTransform);
				}
			}

			// Each pass seeds a group with the first remaining socket, and GetGroup adds every
			// socket chained to it. A vertical size is drawn from y 0 up to the group centre, the
			// centre's x is stored relative to rightHorSize, and the group is removed. A group
			// always contains its seed, so every pass shrinks the list and it resets to 0.
			int it = 0;
			while (elGoses.Count > 0)
			{
				List<RectTransform> group = new List<RectTransform>();
				group.Add(elGoses[it]);
				GetGroup(elGoses[it], elGoses, ref group);

				it++;
                
				if (group != null && group.Count > 0)
				{
					Vector2 ctrPos = GetCenterOfGroup(group);
					rights.Add(ctrPos.x - rightHorSize);
					AddVerticalSize(ctrPos.x, 0f, ctrPos.y);

					for (int i = 0; i < group.Count; i++)
					{
						elGoses.Remove(group[i]);
					}
                    
					it = 0;
				}
			
			}
		}

		if (rights.Count > 0)
		{
			AddLineHorizontalSizes(rights);
			// AddLineHorizontalSizes sorted rights in place, so the last entry is the farthest
			// group. For example, with rightHorSize 0 and groups at x 50 and 120, labels span 0–50
			// and 50–120 and rightHorSize becomes 120. A group at x 300 on the next wall is then
			// stored as 180 and labelled from 120 to 300.
			rightHorSize += rights[rights.Count - 1];
		}

		area += area4wall;

		// Wall 0 shows firstIndexGo and any other wall shows firstNIndexGo with the number idx+1.
		// The last of count walls shows lastIndexGo, and any other wall shows nextIndexGo with the
		// number idx+2.
		if (idx == 0)
		{
			firstIndexGo.SetActive(true);
			firstNIndexGo.SetActive(false);
		}
		else
		{
			firstNIndexGo.SetActive(true);
			firstIndexGo.SetActive(false);
		}

		if (idx == (count - 1))
		{
			nextIndexGo.SetActive(false);
			lastIndexGo.SetActive(true);
		}
		else
		{
			nextIndexGo.SetActive(true);
			lastIndexGo.SetActive(false);
		}

		nextIndexText.text = (idx + 2).ToString();
		firstNIndexText.text = (idx + 1).ToString();

		wallH = hWridth * 0.1f;
		// additionalWW × 0.1 equals the side width × 100, so a width of 4 moves wallW by 400 and
		// the next wall starts right after this one. horSizeText shows the whole strip so far
		// multiplied by 10.
		wallW += additionalWW * 0.1f;
		areaText.text = string.Format("{0} м²", area.ToString("f2"));

		horSizeText.text = (wallW * 10f).ToString("f0");
		vertSizeRect.text = (hWridth).ToString("f0");

		// The x of 0 leaves the width to the anchors. Only the height changes, so the last wall
		// added sets it.
		simpleWallRect.sizeDelta = new Vector2(0f, wallH);
	}




	//SVG********************************************************************************************************************
	public void CreateScanForSVG(UFWallsPlan wall, bool getRight, ref float wallW, ref float wallH, ref float area, int idx, int count, float coef)
	{
		// Starts a new SVG strip with a 320×240 SVGObject. It clears the door, window and group
		// lists and the dimension offset, but creates and destroys no UI objects.
		svgObject = new SVGObject("320", "240");


		rightHorSize = 0f;
		windows = null;
		doors = null;
		elGroups = null;

		AddScanForSVG(wall, getRight, ref wallW, ref wallH, ref area, idx, count, coef);
	}

	private SVGObject svgObject;

	/// <summary>
	/// Rectangles collected from all walls since the last CreateScanForSVG, in coef units with y
	/// measured down from the top of the wall. Each list stays null until its first entry.
	/// </summary>
	public List<Rect> windows;
	public List<Rect> doors;
	public List<ElectricGroup> elGroups;

	/// <summary>
	/// Unlike the UI path, x positions come from wall.LengthFromKoefToPPoint for the chosen side
	/// rather than from a mirrored fraction. Every size is multiplied by coef.
	/// </summary>
	public void AddScanForSVG(UFWallsPlan wall, bool getRight, ref float wallW, ref float wallH, ref float area, int idx, int count, float coef)
	{
		if (wall == null)
		{
			return;
		}
		WallScan ws = new WallScan(wall);


		float additionalWW = 0f;
		float hWridth = wall.height * coef;
		float area4wall = 0f;
		for (int i = 0; i < ws.holes.Count; i++)
		{
			float curRx = wall.LengthFromKoefToPPoint(ws.holes[i].kof, getRight) - ws.holes[i].width * 0.5f;//в сантиметрах
            
			// The y value is the distance from the top of the wall to the top of the opening. For
			// example, height 270, overfloor 90, opening height 120 and coef 0.5 give (270 − 210)
			// × 0.5 = 30. A distance of 150 to the opening with width 90 gives a left edge of 105,
			// or x = wallW + 52.5.
			Vector2 anchored = new Vector2(wallW + curRx * coef, wall.height * coef - (ws.holes[i].overfloor + ws.holes[i].height) * coef);

			if (ws.holes[i].type == ScanWallsRoomContainer.Hole.Type.Door)
			{
				if (doors == null)
				{
					doors = new List<Rect>();
				}
				doors.Add(new Rect(anchored, new Vector2(ws.holes[i].width * coef, ws.holes[i].height * coef)));
			}
			else if (ws.holes[i].type == ScanWallsRoomContainer.Hole.Type.Window)
			{
				if (windows == null)
				{
					windows = new List<Rect>();
				}
				windows.Add(new Rect(anchored, new Vector2(ws.holes[i].width * coef, ws.holes[i].height * coef)));
			}
			hasElements = true;
		}
        
		if (getRight)
		{

			area4wall = wall.AreaP2;
			additionalWW = ws.widthRight * coef;
		}
		else
		{
			area4wall = wall.AreaP1;
			additionalWW = ws.widthLeft * coef;
		}
        
		// Electric and Light items are handled together. When both lists exist, the light items
		// are appended with AddRange to the list returned for electric items.
		List<FurnitureControl> furs = wall.myFloor.GetFurnituresByType(CatalogType.FurnitureElectric);
		List<FurnitureControl> furs2 = wall.myFloor.GetFurnituresByType(CatalogType.Light);

		if (furs2 != null)
		{
			if (furs == null)
			{
				furs = furs2;
			}
			else
			{
				furs.AddRange(furs2);
			}
		}
		if (furs != null)
		{
			List<ElectricElement> elements = new List<ElectricElement>();
			for (int i = 0; i < furs.Count; i++)
			{
				FurnitureControl fContr = furs[i];
				UFWallsPlan fWall = fContr.MyWall;
				if (fWall != null && fWall.id == wall.id && wall.IsPointByRight(fContr.transform.position) == getRight)
				{
					float koef = wall.CoefOnThis(fContr.transform.position);

					float furRx = wall.LengthFromKoefToPPoint(koef, getRight);//в сантиметрах

					Vector2 center = new Vector2(wallW + furRx * coef, fContr.overFloor * coef);
					Vector2 size = new Vector2(fContr.transform.localScale.x * coef, fContr.transform.localScale.y * coef);
					// Converts to top-down coordinates: x is the centre minus half the width, and
					// y is the item's top edge measured from the top of the wall. For example,
					// coef 1, height 270, overFloor 30, size 8×8 and centre x 100 give the rect
					// (96, 232, 8, 8).
					Rect rect = new Rect(center.x - size.x * 0.5f, fWall.height * coef - center.y - size.y, size.x, size.y);

					elements.Add(new ElectricElement(fContr.lot,rect));
					hasElements = true;
				}
			}

			// Each pass seeds a group with the first remaining element. GetGroup adds everything
			// chained to it, UpdateRect sets the bounding box, and the grouped elements are
			// removed until none remain.
			while (elements.Count > 0)
			{
				if (elGroups == null)
				{
					elGroups = new List<ElectricGroup>();
				}
			
				ElectricGroup group = new ElectricGroup();
				group.elements = new List<ElectricElement>();
				group.elements.Add(elements[0]);
				GetGroup(elements[0], elements, ref group);
				group.UpdateRect();

				for (int i = 0; i < group.elements.Count; i++)
				{
					elements.Remove(group.elements[i]);
				}

				elGroups.Add(group);
			}
		}

		area += area4wall;

		// Unlike AddScanFor, wallW and wallH are already in coef units here, so no 0.1 factor is
		// applied.
		wallH = hWridth;
		wallW += additionalWW;
	}

	/// <summary>
	/// Works as a flood fill. An element joins when its rect position lies closer to curr's than
	/// half the sum of the two rect diagonals, and the search then continues from that element, so
	/// chains of nearby items form one group. For example, diagonals of 10 and 10 give a limit of
	/// 10, so positions 8 apart join and 12 apart do not. An element whose rect equals curr's is
	/// skipped.
	/// </summary>
	private void GetGroup(ElectricElement curr, List<ElectricElement> all, ref ElectricGroup group)
	{
		float radCurr = curr.rect.size.magnitude;
		for (int i = 0; i < all.Count; i++)
		{
			if (curr.rect != all[i].rect && !group.elements.Contains(all[i]))
			{
				if ((curr.rect.position - all[i].rect.position).magnitude < (radCurr + all[i].rect.size.magnitude) * 0.5f)
				{
					group.elements.Add(all[i]);
					GetGroup(all[i], all, ref group);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same joining rule with anchoredPosition and the sizeDelta diagonal, and compares
	/// sockets by reference.
	/// </summary>
	private void GetGroup(RectTransform curr, List<RectTransform> all, ref List<RectTransform> group)
	{
		float radCurr = curr.sizeDelta.magnitude;
		for (int i = 0; i < all.Count; i++)
		{
			if (curr != all[i] && !group.Contains(all[i]))
			{
				if ((curr.anchoredPosition - all[i].anchoredPosition).magnitude < (radCurr + all[i].sizeDelta.magnitude) * 0.5f)
				{
					group.Add(all[i]);
					GetGroup(all[i], all, ref group);
				}
			}
		}
	}

	/// <summary>
	/// Sorts the caller's list in place and draws consecutive segments: the first from
	/// rightHorSize, each following one from the previous point.
	/// </summary>
	private void AddLineHorizontalSizes(List<float> points)
	{
		points.Sort();

		float prev = 0f;

		for (int i = 0; i < points.Count; i++)
		{
			AddHorizontalSize(prev + rightHorSize, 0f, points[i] - prev);
			prev = points[i];
		}
	}

	/// <summary>
	/// This is a running pairwise average, not a mean, so later items weigh more. Each point is
	/// lifted by half its item's height. For example, points (0,10), (20,10) and (40,10) give
	/// (10,10), then (25,10), while the true mean x would be 20.
	/// </summary>
	private Vector2 GetCenterOfGroup(List<RectTransform> rect)
	{
		if(rect == null || rect.Count < 1)
		{
			return Vector2.zero;
		}

		Vector2 ctrPos = rect[0].anchoredPosition + Vector2.up * rect[0].sizeDelta.y * 0.5f;
		if (rect.Count > 1)
		{
			for (int i = 1; i < rect.Count; i++)
			{
				ctrPos = (ctrPos + rect[i].anchoredPosition + Vector2.up * rect[i].sizeDelta.y * 0.5f) * 0.5f;
			}

		}
		return ctrPos;
	}

	private void AddFreeSize(List<RectTransform> rect)
	{
		if (rect == null || rect.Count < 1)
		{
			return;
		}
		AddFreeSize(GetCenterOfGroup(rect));
	}



	private void AddFreeSize(RectTransform rect)
	{
		AddFreeSize(rect.anchoredPosition);
	}
    
	/// <summary>
	/// Draws a horizontal size from x 0 to the point at the point's height, and a vertical size
	/// from y 0 up to the point. Each label is the length × 10 with no decimals.
	/// </summary>
	private void AddFreeSize(Vector2 anchoredPosition)
	{
		AddHorizontalSize(0f, anchoredPosition.y, anchoredPosition.x);

		if (freeVSize != null)
		{
			GameObject goS = Instantiate<GameObject>(freeVSize);
			goS.transform.SetParent(freeVSize.transform.parent, false);
			goS.SetActive(true);

			(goS.transform as RectTransform).anchoredPosition = new Vector2(anchoredPosition.x, 0f);
			(goS.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, anchoredPosition.y);

			Text txt = goS.GetComponentInChildren<Text>();
			if (txt != null)
			{
				txt.text = (anchoredPosition.y * 10f).ToString("f0");
			}

			goses.Add(goS);
		}
	}

	/// <summary>
	/// Clones the freeHSize template under the template's own parent rather than this transform,
	/// and sets its left position and width. Its text becomes width × 10, so 70 gives "700". The
	/// clone is recorded in goses so CreateScanFor destroys it, and nothing happens if no template
	/// is set.
	/// </summary>
	private void AddHorizontalSize(float x, float y, float width)
	{
		if (freeHSize != null)
		{
			GameObject goS = Instantiate<GameObject>(freeHSize);
			goS.transform.SetParent(freeHSize.transform.parent, false);
			goS.SetActive(true);

			(goS.transform as RectTransform).anchoredPosition = new Vector2(x, y);
			(goS.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

			Text txt = goS.GetComponentInChildren<Text>();
			if (txt != null)
			{
				txt.text = (width * 10f).ToString("f0");
			}

			goses.Add(goS);
		}
	}

	/// <summary>
	/// The vertical counterpart of AddHorizontalSize: it clones freeVSize and sets its height, and
	/// the label shows height × 10.
	/// </summary>
	private void AddVerticalSize(float x, float y, float height)
	{
		if (freeVSize != null)
		{
			GameObject goS = Instantiate<GameObject>(freeVSize);
			goS.transform.SetParent(freeVSize.transform.parent, false);
			goS.SetActive(true);

			(goS.transform as RectTransform).anchoredPosition = new Vector2(x, y);
			(goS.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

			Text txt = goS.GetComponentInChildren<Text>();
			if (txt != null)
			{
				txt.text = (height * 10f).ToString("f0");
			}

			goses.Add(goS);
		}
	}

	/// <summary>
	/// Measures both sides of one wall and lists its openings. A curved wall uses the total length
	/// of its border polyline. A straight wall uses the distance p1–p4 for the right side and p2–p3
	/// for the left.
	/// </summary>
	private class WallScan
	{
		public float widthLeft;
		public float widthRight;
		public List<Hole> holes;

		public Vector2 minLeft;
		public Vector2 minRight;

		private UFWallsPlan myWall;

		public WallScan() { }

		public WallScan(UFWallsPlan wall)
		{
			myWall = wall;
			if (myWall == null)
			{
				return;
			}


			widthRight = 0f;
			if (myWall.curve)
			{
				Vector3 first = myWall.rightBorder[0];
				Vector3 last = myWall.rightBorder[myWall.rightBorder.Count - 2];
				minRight = new Vector2(Mathf.Min(minRight.x, Mathf.Min(first.x, last.x)), Mathf.Min(minRight.y, Mathf.Min(first.y, last.y)));
				// Adds up the lengths between consecutive border points, so n points give n − 1
				// segments.
				for (int j = 0; j < myWall.rightBorder.Count - 1; j++)
				{
					widthRight += (myWall.rightBorder[j] - myWall.rightBorder[j + 1]).magnitude;
				}
			}
			else
			{
				widthRight = (myWall.p1 - myWall.p4).magnitude;
				minRight = new Vector2(Mathf.Min(minRight.x, Mathf.Min(myWall.p1.x, myWall.p4.x)), Mathf.Min(minRight.y, Mathf.Min(myWall.p1.y, myWall.p4.y)));
			}


			if (myWall.curve)
			{
				Vector3 first = myWall.leftBorder[0];
				Vector3 last = myWall.leftBorder[myWall.leftBorder.Count - 2];
                
				minLeft = new Vector2(Mathf.Min(minLeft.x, Mathf.Min(first.x, last.x)), Mathf.Min(minLeft.y, Mathf.Min(first.y, last.y)));
				for (int j = 0; j < myWall.leftBorder.Count - 1; j++)
				{
					widthLeft += (myWall.leftBorder[j] - myWall.leftBorder[j + 1]).magnitude;
				}
			}
			else
			{
				widthLeft = (myWall.p2 - myWall.p3).magnitude;
				minLeft = new Vector2(Mathf.Min(minLeft.x, Mathf.Min(myWall.p2.x, myWall.p3.x)), Mathf.Min(minLeft.y, Mathf.Min(myWall.p2.y, myWall.p3.y)));
			}




			// Windows are listed first, then doors. Each hole copies the opening's start-point
			// fraction, width, height and height above the floor.
			holes = new List<Hole>();
			if (myWall.Windows != null)
			{
				for (int i = 0; i < myWall.Windows.Count; i++)
				{
					UFWindow window = myWall.Windows[i];
					Hole hole = new Hole();

					hole.type = Hole.Type.Window;
					hole.kof = window.startPointDist;
					hole.width = window.width;
					hole.height = window.height;
					hole.overfloor = window.over_floor;

					Vector3 curCntr = Vector3.Lerp(myWall.StartPointWithShift, myWall.EndPointWithShift, window.startPointDist);
					if (myWall.curve)
					{
						curCntr = BezjeInterp.GetBInterp(myWall, window.startPointDist);
					}

					curCntr += Vector3.up * (window.over_floor + window.height * 0.5f);

					// Maps the lot's native size to the placed opening: x is the transform's scale
					// divided by the lot width, and y is the opening height divided by the lot
					// height.
					Vector3 scl = new Vector3(window.transform.localScale.x / window.lot.size.x,
											  window.height / window.lot.size.y,
											  1f);
					Matrix4x4 m = Matrix4x4.TRS(window.transform.position, window.transform.rotation, scl);
					List<Vector3> points = GetCutout(window.lot, window.over_floor, window.height, m);

					holes.Add(hole);
				}
			}

			if (wall.Doors != null)
			{
				for (int i = 0; i < wall.Doors.Count; i++)
				{
					UFDoor door = wall.Doors[i];
					Hole hole = new Hole();

					hole.type = Hole.Type.Door;
					hole.kof = door.startPointDist;
					hole.width = door.width;
					hole.height = door.height;
					hole.overfloor = door.over_floor;
					Vector3 curCntr = Vector3.Lerp(myWall.StartPointWithShift, myWall.EndPointWithShift, door.startPointDist);
					if (myWall.curve)
					{
						curCntr = BezjeInterp.GetBInterp(myWall, door.startPointDist);
					}

					curCntr += Vector3.up * (door.over_floor + door.height * 0.5f);

					Vector3 scl = new Vector3(door.transform.localScale.x / door.lot.size.x,
											  door.height / door.lot.size.y,
											  1f);
					Matrix4x4 m = Matrix4x4.TRS(door.transform.position, door.transform.rotation, scl);

					List<Vector3> points = GetCutout(door.lot, door.over_floor, door.height, m);

					holes.Add(hole);
				}
			}
		}
        
		/// <summary>
		/// Reads '|'-separated x,y pairs from the lot's CutContourData modifier and keeps only
		/// pairs where both parse. Each point is mapped through currTR and lifted to the opening's
		/// mid-height. Fewer than seven parts give an empty list, and a trailing unpaired value is
		/// ignored.
		/// </summary>
		private List<Vector3> GetCutout(Lot lot, float over_floor, float height, Matrix4x4 currTR)
		{
			List<Vector3> points = new List<Vector3>();

			if (lot.HasModifier("CutContourData"))
			{
				string[] parts = lot.Get2DModifierValue("CutContourData", "").Split('|');

				if (parts.Length > 6)
				{
					for (int i = 0; i + 1 < parts.Length; i += 2)
					{
						float x = 0f;
						float y = 0f;
                		
						if (float.TryParse(parts[i], out x) && float.TryParse(parts[i + 1], out y))
						{
							points.Add(currTR.MultiplyPoint(new Vector3(x, y, 0)) + Vector3.up * (over_floor + height * 0.5f));
						}
					}

				}
			}

			return points;
		}

	}

	/// <summary>
	/// The UI path uses kof as a fraction of the side width. width and height default to 1.
	/// </summary>
	public class Hole
	{
		public float kof;
		public float overfloor;
		public Type type;
		public float width = 1f;
		public float height = 1f;
        
		public enum Type
		{
			Door,
			Window
		}

	}


	/// <summary>
	/// Pairs an item's lot with its rectangle in SVG coordinates.
	/// </summary>
	public struct ElectricElement
	{
		public Lot lot;
		public Rect rect;

		public ElectricElement(Lot _lot, Rect _rect)
		{
			lot = _lot;
			rect = _rect;
		}
        
	}

	public struct ElectricGroup
	{
		public List<ElectricElement> elements;
		public Rect rect;

		public ElectricGroup(List<ElectricElement> _elements)
		{
			elements = _elements;
			rect = new Rect();
			UpdateRect();
		}

		/// <summary>
		/// Grows the first element's rect to the bounding box of all elements, and a null or empty
		/// list gives a zero rect. Because this is a struct, the updated copy must be stored, as
		/// AddScanForSVG does when it adds the group to elGroups.
		/// </summary>
		public void UpdateRect()
		{
			if (elements == null || elements.Count < 1)
			{
				rect = new Rect();
				return;
			}
			rect = elements[0].rect;
			if (elements.Count > 1)
			{
				for (int i = 1; i < elements.Count; i++)
				{
					rect.xMin = Mathf.Min(rect.xMin, elements[i].rect.xMin);
					rect.yMin = Mathf.Min(rect.yMin, elements[i].rect.yMin);

					rect.xMax = Mathf.Max(rect.xMax, elements[i].rect.xMax);
					rect.yMax = Mathf.Max(rect.yMax, elements[i].rect.yMax);
				}
			}
		}

	}
}
