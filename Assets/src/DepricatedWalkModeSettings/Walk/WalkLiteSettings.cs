/*
 * Edits the walk-through view points of the current floor and the links between them, which are
 * kept as handle objects cloned from two templates. OnEnable subscribes to floor changes and
 * rebuilds the handles by parsing the floor's walkLitePoints string. SaveData writes the handles
 * back into that string after every edit, and OnDisable saves and then destroys them. The Add and
 * Remove buttons start coroutines that disable the main canvas group and wait for a click, which
 * arrives through the clickedPoint and clickedLink fields set by the handles' click events.
 * ExportWalkPoints reads the same string into hashtables without touching the scene, and Update
 * draws every link each frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class WalkLiteSettings : MonoBehaviour
{
	/// <summary>
	/// Read by StartExportIE: while true, the -disableRealMirror flag is added to the import
	/// parameters.
	/// </summary>
	public static bool disableRealMirrors = true;

	public CanvasGroup canvGroupMain;
	public CanvasGroup canGroupEditButtons;

	public InputField ifCamAltitude;
	public InputField ifCamRotate;

	public Text btn2D3DText;
	public string in2DCaption;
	public string in3DCaption;

	public GameObject viewPointSource;
	public GameObject linkPointSource;

	/// <summary>
	/// Created on the first OnEnable and reused; it supplies CurrentFlat and calls OnSwitchFloor
	/// when the floor changes.
	/// </summary>
	private ProjectEventsSubscriber flatSubscriber = null;
	/// <summary>
	/// Rebuilt by BuildWalkPoints; the order of points defines the indices that SaveData writes
	/// into link entries, so it must match between saving and loading.
	/// </summary>
	private List<GameObject> points;
	private List<Link> links;

	/// <summary>
	/// Rooms with a smaller realArea get no generated view point in GeneratePoints.
	/// </summary>
	const float MINIMUM_ROOM_AREA = 0.9f;

	/// <summary>
	/// Pairs a link handle with the two view points it joins; RemovePoint uses the endpoints to
	/// drop the links of a deleted point.
	/// </summary>
	private class Link
	{
		public GameObject point1;
		public GameObject point2;
		public GameObject link;

		public Link() { }

		public Link(GameObject l, GameObject p1, GameObject p2)
		{
			link = l;
			point1 = p1;
			point2 = p2;
		}
	}

	/// <summary>
	/// Runs the full teardown and then setup: handles are saved and destroyed, and the handles for
	/// the current floor are built again.
	/// </summary>
	private void OnSwitchFloor(Floor floor)
	{
		OnDisable();
		OnEnable();
	}

	private void OnEnable()
	{
		// The subscriber is created once; later enables only resubscribe it.
		if (flatSubscriber == null)
			flatSubscriber = new ProjectEventsSubscriber(null, OnSwitchFloor, null, null, null, null);

		flatSubscriber.Subscribe(true);


		// Stays non-interactable until SwitchToPage calls back.
		canvGroupMain.interactable = false;
		HiddenControlPanel.SwitchToPage(flatSubscriber.CurrentFlat, HiddenControlPanel.GUIWidgetPage.WalkLite,
			() => canvGroupMain.interactable = true);

		BuildWalkPoints();
		// The rotation field shows camAnX and the altitude field shows camAnY, matching what
		// SaveData and the Submit methods write back.
		ifCamRotate.text = flatSubscriber.CurrentFlat.wSettings.camAnX;
		ifCamAltitude.text = flatSubscriber.CurrentFlat.wSettings.camAnY;
	}

	/// <summary>
	/// Parses walkLitePoints, which has up to three '*'-separated sections: view points as x|z
	/// pairs, link handle positions as x|z pairs, and link entries "index:p1-p2" separated by '|'.
	/// In an entry, index picks a link position, and p1 and p2 pick view points. For example,
	/// "1.000|2.000|3.000|4.000*2.000|3.000*0:0-1" gives two points and one link at (2, 3) joining
	/// them. Links are read only when all three sections exist.
	/// </summary>
	private void BuildWalkPoints()
	{
		points = new List<GameObject>();
		links = new List<Link>();

		if (!string.IsNullOrEmpty(flatSubscriber.CurrentFlat.currentFloor.walkLitePoints))
		{
			string[] tmpSplttedArray = flatSubscriber.CurrentFlat.currentFloor.walkLitePoints.Split('*');

			if (tmpSplttedArray.Length > 0)
			{
				string[] pnts = tmpSplttedArray[0].Split('|');
				if (pnts.Length >= 2)
				{
					for (int i = 0; i < pnts.Length; i+=2)
					{
						// y stays zero here; AddPoint replaces it with half the floor height.
						float x = 0, y = 0, z = 0;
						if (float.TryParse(pnts[i], out x) &&
							float.TryParse(pnts[i+1], out z))
						{
							// A pair that fails to parse is skipped, so later points move down one
							// index, and link entries then refer to the shifted list.
							AddPoint(new Vector3(x, y, z));
						}
					}
				}
			}

			List<Vector3> tmpPnts = new List<Vector3>();

			if (tmpSplttedArray.Length > 2)
			{
				string[] tmpPnts1 = tmpSplttedArray[1].Split('|');

				if (tmpPnts1.Length > 1)
				{

					for (int i = 0; i < tmpPnts1.Length; i += 2)
					{
						float x = 0, y = 0, z = 0;
						if (
							float.TryParse(tmpPnts1[i], out x) &&
							float.TryParse(tmpPnts1[i + 1], out z))
						{
							tmpPnts.Add(new Vector3(x, y, z));
						}
					}
				}


				tmpPnts1 = tmpSplttedArray[2].Split('|');
				if (tmpPnts1.Length > 0)
				{
					for (int i = 0; i < tmpPnts1.Length; i++)
					{
						// This local array shadows the points field, which is why the view points
						// are reached through this.points below.
						string[] points = tmpPnts1[i].Split(':');
						if (points.Length > 1)
						{
							int indx = -1,
								p1 = -1,
								p2 = -1;

							string[] links = points[1].Split('-');
							if (links.Length > 1)
							{
								int.TryParse(points[0], out indx);
								int.TryParse(links[0], out p1);
								int.TryParse(links[1], out p2);
								// Entries whose indices fall outside the parsed link positions or
								// the built points are dropped, such as the -1 that SaveData
								// writes for an endpoint no longer in the list.
								if (
									indx >= 0 && indx < tmpPnts.Count &&
									p1 >= 0 && p1 < this.points.Count &&
									p2 >= 0 && p2 < this.points.Count)
								{
									AddLink(this.points[p1], this.points[p2], tmpPnts[indx]);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Reads the same walkLitePoints format as BuildWalkPoints without creating objects. It returns
	/// a Hashtable with a "viewPoints" list of {position, id} tables and, when a links section
	/// exists, a "links" list of {viewPoint1ID, viewPoint2ID, position} tables. An empty string
	/// gives an empty Hashtable.
	/// </summary>
	public static System.Collections.Hashtable ExportWalkPoints(Floor floor)
	{
		Hashtable data = new Hashtable();
		if (!string.IsNullOrEmpty(floor.walkLitePoints))
		{
			string[] tmpSplttedArray = floor.walkLitePoints.Split('*');
			System.Collections.ArrayList pointsTable = new System.Collections.ArrayList();
			if (tmpSplttedArray.Length > 0)
			{
				string[] pnts = tmpSplttedArray[0].Split('|');
				if (pnts.Length >= 2)
				{
					int pointsCounter = 0;
					for (int i = 0; i < pnts.Length; i += 2)
					{
						// y is not parsed, so every exported position sits at height 1.4;
						// positions are strings from Vector3.ToString("f3"), such as "(1.000,
						// 1.400, 2.000)".
						float x = 0, y = 1.4f, z = 0;
						if (float.TryParse(pnts[i], out x) &&
							float.TryParse(pnts[i + 1], out z))
						{
							Hashtable tmpPoint = new Hashtable();
							tmpPoint.Add("position", new Vector3(x, y, z).ToString("f3"));
							// ids count only the pairs that parsed, which is the same numbering
							// BuildWalkPoints gives its points list and so the one link entries
							// use.
							tmpPoint.Add("id", pointsCounter);
							pointsTable.Add(tmpPoint);
							pointsCounter++;
						}
					}
					// The key is added only when section 0 has at least two values.
					data.Add("viewPoints", pointsTable);
				}
			}

			List<Vector3> tmpPnts = new List<Vector3>();

			if (tmpSplttedArray.Length > 2)
			{
				string[] tmpPnts1 = tmpSplttedArray[1].Split('|');

				if (tmpPnts1.Length >= 2)
				{
					for (int i = 0; i < tmpPnts1.Length; i += 2)
					{
						float x = 0, y = 1.4f, z = 0;
						if (
							float.TryParse(tmpPnts1[i], out x) &&
							float.TryParse(tmpPnts1[i + 1], out z))
						{
							tmpPnts.Add(new Vector3(x, y, z));
						}
					}
				}

				tmpPnts1 = tmpSplttedArray[2].Split('|');
				if (tmpPnts1.Length > 0)
				{
					System.Collections.ArrayList linksTable = new System.Collections.ArrayList();
					for (int i = 0; i < tmpPnts1.Length; i++)
					{
						string[] points = tmpPnts1[i].Split(':');
						if (points.Length > 1)
						{
							int indx = -1,
								p1 = -1,
								p2 = -1;

							string[] links = points[1].Split('-');
							if (links.Length > 1)
							{
								int.TryParse(points[0], out indx);
								int.TryParse(links[0], out p1);
								int.TryParse(links[1], out p2);
								// Endpoints are checked against the exported view points, the same
								// rule BuildWalkPoints applies to its points list.
								if (
									indx >= 0 && indx < tmpPnts.Count &&
									p1 >= 0 && p1 < pointsTable.Count &&
									p2 >= 0 && p2 < pointsTable.Count)
								{
									Hashtable tmpLink = new Hashtable();
									tmpLink.Add("viewPoint1ID", p1);
									tmpLink.Add("viewPoint2ID", p2);
									tmpLink.Add("position", tmpPnts[indx].ToString("f3"));
									linksTable.Add(tmpLink);
								}
							}
						}
					}
					data.Add("links", linksTable);
				}
			}
		}
		return data;
	}

	/// <summary>
	/// Order matters: unsubscribe, then SaveData while the handles still exist, then destroy them.
	/// </summary>
	private void OnDisable()
	{
		flatSubscriber.Unsubscribe();
		SaveData();
		ClearAllPoints();
	}

	private void ShowPoints(bool show)
	{
		foreach (GameObject p in points)
		{
			p.SetActive(show);
		}
	}

	private void OnEndDragPoint(GameObject point)
	{
		SaveData();
	}

	/// <summary>
	/// Set by the handles' OnClick events and polled by the edit coroutines, which clear them
	/// before waiting so an older click is not taken.
	/// </summary>
	GameObject clickedPoint;
	GameObject clickedLink;
	private void OnClickPoint(GameObject point)
	{
		// Only clicks on tracked view points count; link handle clicks go to OnClickLink.
		if (points != null && points.Contains(point))
		{
			clickedPoint = point;
		}
	}

	/// <summary>
	/// Clones the view point template under the template's parent; the name uses the count before
	/// adding, so the first point is "View point_0".
	/// </summary>
	private void AddPoint(Vector3 pos)
	{
        // The incoming y is always replaced, so every view point sits at half the floor height
        // whatever y was parsed or clicked.
        pos.y = flatSubscriber.CurrentFlat.currentFloor.Height * 0.5f;

        var obj = Instantiate(viewPointSource);
		obj.name = "View point_" + points.Count;
		obj.transform.SetParent(viewPointSource.transform.parent, true);
		obj.transform.position = pos;
		obj.SetActive(true);

		DragablePoint dp = obj.GetComponent<DragablePoint>();
		if (dp != null)
		{
			// Dragging only needs a save, since SaveData reads positions straight from the
			// handles.
			dp.OnEndDrag.AddListener(OnEndDragPoint);
			dp.OnClick.AddListener(OnClickPoint);
		}

		points.Add(obj);
	}

	private void RemovePoint(GameObject point)
	{
		if (points != null && points.Contains(point))
		{
			points.Remove(point);
			Destroy(point);

			if (links != null)
			{
				// Walks backwards so RemoveAt does not skip the entry that moves into the freed
				// slot.
				for (int i = links.Count - 1; i >= 0; i--)
				{
					Link l = links[i];
					if (l.point1 == point || l.point2 == point)
					{
						links.RemoveAt(i);
						Destroy(l.link);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clones the link template at pos, with y replaced by half the floor height, and records a
	/// Link joining the two points.
	/// </summary>
	private void AddLink(GameObject point1, GameObject point2, Vector3 pos)
	{
        pos.y = flatSubscriber.CurrentFlat.currentFloor.Height * 0.5f;

        var obj = Instantiate(linkPointSource);
		obj.name = "Link point_" + links.Count;
		obj.transform.SetParent(linkPointSource.transform.parent, true);
		obj.transform.position = pos;
		obj.SetActive(true);

		DragablePoint dp = obj.GetComponent<DragablePoint>();
		if (dp != null)
		{
			dp.OnEndDrag.AddListener(OnEndDragLink);
			dp.OnClick.AddListener(OnClickLink);
		}

		if (point1 != point2)
		{
			links.Add(new Link(obj, point1, point2));
		}
	}

	private void OnEndDragLink(GameObject link)
	{
		SaveData();
	}

	private void OnClickLink(GameObject link)
	{
		clickedLink = link;
	}

	/// <summary>
	/// Relies on points and links having been allocated by BuildWalkPoints. It does not write the
	/// string, so a caller that wants the cleared state stored must call SaveData, as
	/// OnClearAllPoints does.
	/// </summary>
	public void ClearAllPoints()
	{
		if (points.Count > 0)
		{
			foreach (GameObject point in points)
			{
				Destroy(point);
			}
			points.Clear();
		}

		if (links.Count > 0)
		{
			foreach (Link link in links)
			{
				Destroy(link.link);
			}
			links.Clear();
		}
	}

	public void StartExport(bool preview)
	{
		// The completion callback turns the panel back on however the coroutine ends.
		CommonHelper.RunCoroutine(StartExportIE(preview), () => canvGroupMain.interactable = true);
	}

	private IEnumerator StartExportIE(bool preview)
	{
		Dictionary<string, object> eventValues = new Dictionary<string, object>();
		// With preview true, mirrors disabled and no extra parameters, pdata becomes
		// "addLightToDarkRooms;preview=1;additionalImportParams= -useExrLightmap
		// -convertAllPngToJpg -disableRealMirror ".
		string pdata = string.Format("addLightToDarkRooms{0}", preview ? ";preview=1" : string.Empty);
		string additionalImportParam = " -useExrLightmap -convertAllPngToJpg " + (disableRealMirrors ? "-disableRealMirror " : "") + (HiddenControlPanel.handler.additionalImportParams != null && !string.IsNullOrEmpty(HiddenControlPanel.handler.additionalImportParams.text) ? HiddenControlPanel.handler.additionalImportParams.text : "");
		if (!string.IsNullOrEmpty(additionalImportParam))
			pdata += ";additionalImportParams=" + additionalImportParam;

		eventValues.Add("data", "{\"data\":\"" + pdata + "\"}");
		// Without a walk widget product, nothing is sent.
		if (StoreManager.widgetWalk != null)
		{
			canvGroupMain.interactable = false;
			yield return WWWHelper.CheckSavePayProduct(StoreManager.widgetWalk.id, "exportprojectwebgl", "1", eventValues,
				LanguageManager.GetTranslateWord("pop light cost"),
				string.Format(LanguageManager.GetTranslateWord("goods cost count"),
					1, StoreManager.widgetWalk.caption),
				(resp) =>
				{
					UITHintManager.ShowHintFromTranslation("Task sent to render");
				},
				(err) =>
				{

				}, 0, 2, false);
			canvGroupMain.interactable = true;
		}
	}

	/// <summary>
	/// Replaces all points with one per visible room of at least MINIMUM_ROOM_AREA, then links them
	/// and saves.
	/// </summary>
	public void GeneratePoints()
	{
		ClearAllPoints();
		foreach (Room room in flatSubscriber.CurrentFlat.currentFloor.rooms)
		{
			//ignore hidden room
			 if (room.gameObject.activeSelf &&
				 room.realArea >= MINIMUM_ROOM_AREA)
			 {
				// Candidate positions inside the room; the one nearest the average of the room's
				// corners becomes the view point.
				List<Vector3> pnts = UFWallsSolid.GetLinearPointsInRoom(room, 0.8f);

				//Center of room
				Vector3 pnt = Vector3.zero;
				foreach (SimplePoint sp in room.points)
				{
					pnt += sp.thisTransform.position;
				}

				// Average of the room's corner positions; for example, corners (0,0,0), (4,0,0),
				// (4,0,2) and (0,0,2) give (2,0,1).
				pnt /= room.points.Count;

				float dist = 100000;
				int indx = -1;
				for (int i = 0; i < pnts.Count; i++)
				{
					float dst = (pnts[i] - pnt).sqrMagnitude;
					if (dst < dist)
					{
						dist = dst;
						indx = i;
					}
				}
				// The candidate replaces the average only when its index is above zero; otherwise,
				// including when there are no candidates, the average itself is used.
				if (indx > 0)
				{
					pnt = pnts[indx];
				}
				AddPoint(pnt);
			}
		}

		TryBuildLinksAutomaticly();
		SaveData();
	}

	/// <summary>
	/// Checks every pair i &lt; j once and skips points outside any room. Two points in the same
	/// room get one link at their midpoint. Points in different rooms get one link per position
	/// GetLinkPosesByRooms returns. Three points in one room therefore give three links.
	/// </summary>
	public void TryBuildLinksAutomaticly()
	{
		for (int i = 0; i < points.Count - 1; i++)
		{
			Vector3 pos1 = points[i].transform.position;
			Room r1 = CUtility.GetRoomAtPoint(pos1);
			if (r1 == null)	continue;
			for (int j = i + 1; j < points.Count; j++)
			{
				Vector3 pos2 = points[j].transform.position;
				Room r2 = CUtility.GetRoomAtPoint(pos2);
				if (r2 == null) continue;

				if (r1.id == r2.id)
				{
					AddLink(points[i], points[j], (pos1 + pos2) * 0.5f);
				}
				else
				{
					List<Vector3> poses = PanoManager.GetLinkPosesByRooms(r1, r2);
					if (poses.Count > 0)
					{
						foreach (var p in poses)
						{
							AddLink(points[i], points[j], p);
						}
					}
				}
			}
		}
	}

	public void OnClearAllPoints()
	{
		ClearAllPoints();
		SaveData();
	}

	public void AddPoint()
	{
		canvGroupMain.interactable = false;
		CommonHelper.RunCoroutine(AddPointIE(), () => canvGroupMain.interactable = true);
	}

	/// <summary>
	/// Has no timeout: it waits until a left click places a point at the mouse ray's plane position
	/// or Escape cancels.
	/// </summary>
	private IEnumerator AddPointIE()
	{
		UITHintManager.ShowHint("Click on place!");
		while (true)
		{
			yield return null;
			if (InputVCR.handler.GetMouseButtonDown(0))
			{
				AddPoint(FUtilities.MouseRayToPlanePos);
				SaveData();
				break;
			}
			if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
			{
				UITHintManager.ShowHintFromTranslation("Cancel");
				break;
			}
		}
	}

	public void RemovePoint()
	{
		canvGroupMain.interactable = false;
		CommonHelper.RunCoroutine(RemovePointIE(), () => canvGroupMain.interactable = true);
	}

	/// <summary>
	/// Waits up to 5 seconds for a click on a view point, then asks for confirmation. The timer
	/// stops once a point is clicked, and the coroutine stays until the balloon closes.
	/// </summary>
	private IEnumerator RemovePointIE()
	{
		UITHintManager.ShowHintFromTranslation("click on point to delete");
		clickedPoint = null;
		float time = 0;
		while (true)
		{
			yield return null;
			time += Time.deltaTime;
			if (time >= 5)
			{
				break;
			}
			if (clickedPoint != null)
			{
				bool inBaloon = true;
				ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
					LanguageManager.GetTranslateWord("warning"),
					LanguageManager.GetTranslateWord("confirm delete view point"),
					LanguageManager.GetTranslateWord("217_yes"),
					LanguageManager.GetTranslateWord("218_no"),
					() => inBaloon = false,
					() =>
					{
						inBaloon = false;
						// Runs only from the second callback; the first one just closes the
						// balloon.
						RemovePoint(clickedPoint);
						SaveData();
					},
					true, true);
				while (inBaloon)
				{
					yield return null;
				}
				break;
			}

			if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
			{
				UITHintManager.ShowHintFromTranslation("Cancel");
				break;
			}
		}
		clickedPoint = null;
	}

	public void AddLink()
	{
		canvGroupMain.interactable = false;
		CommonHelper.RunCoroutine(AddLinkIE(), () => canvGroupMain.interactable = true);
	}

	/// <summary>
	/// Both phases share one timer, so both clicks must come within 15 seconds in total; picking
	/// the same point twice adds nothing.
	/// </summary>
	private IEnumerator AddLinkIE()
	{
		GameObject point1 = null, point2 = null;
		UITHintManager.ShowHint("Select first point!");
		var time = 0f;
		clickedPoint = null;
		clickedLink = null;
		while (true)
		{
			if (clickedPoint != null)
			{
				point1 = clickedPoint;
				break;
			}
			time += Time.deltaTime;
			if (time >= 15)
			{
				clickedPoint = null;
				yield break;
			}
			yield return null;
		}
		UITHintManager.ShowHint("Select second point!");
		// Cleared so the first point's click is not reused as the second.
		clickedPoint = null;
		while (true)
		{
			if (clickedPoint != null)
			{
				point2 = clickedPoint;
				break;
			};
			if (point1 != null)
			{
				// While waiting, a green line from the first point to the mouse, at the point's
				// height, is queued every frame; GL.Begin(1) is GL.LINES, so vertices pair into
				// segments.
				GLDrawer.AddDrawer(() =>
				{
					Vector3 pos = point1.transform.position;
					Vector3 pos2 = FUtilities.MouseRayToPlanePos;
					pos2.y = pos.y;
					GL.Begin(1);
					GL.Color(Color.green);
					GL.Vertex(pos);
					GL.Vertex(pos2);
					GL.End();
				});
			}
			time += Time.deltaTime;
			if (time >= 15)
			{
				clickedPoint = null;
				yield break;
			}
			yield return null;
		}
		clickedPoint = null;
		if (point1 != null && point2 != null && point1 != point2)
		{
			AddLink(point1, point2, (point1.transform.position + point2.transform.position) * 0.5f);
			SaveData();
		}
	}

	public void RemoveLink()
	{
		canvGroupMain.interactable = false;
		CommonHelper.RunCoroutine(RemoveLinkIE(), () => canvGroupMain.interactable = true);
	}

	/// <summary>
	/// Works like RemovePointIE but for link handles, with the 5 second limit checked before each
	/// yield.
	/// </summary>
	private IEnumerator RemoveLinkIE()
	{
		UITHintManager.ShowHint("Click on link to delete.");
		clickedLink = null;
		var time = 0f;
		while (true)
		{
			time += Time.deltaTime;
			if (time >= 5)
			{
				break;
			}

			if (clickedLink != null)
			{
				bool inBaloon = true;
				ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
					LanguageManager.GetTranslateWord("warning"),
					LanguageManager.GetTranslateWord("remove link") + "?",
					LanguageManager.GetTranslateWord("217_yes"),
					LanguageManager.GetTranslateWord("218_no"),
					() => inBaloon = false,
					() =>
					{
						inBaloon = false;
						RemoveLink(clickedLink);
						SaveData();
					},
					true, true);
				while (inBaloon)
				{
					yield return null;
				}
				break;
			}
			yield return null;
		}
		clickedLink = null;
	}

	/// <summary>
	/// Returns right after Remove, which keeps the foreach valid once the list has changed; a
	/// handle not in links is not destroyed.
	/// </summary>
	public void RemoveLink(GameObject link)
	{
		if (links != null)
		{
			foreach (Link l in links)
			{
				if (l.link == link)
				{
					links.Remove(l);
					Destroy(link);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Writes the camera fields, then serializes points and links into the format BuildWalkPoints
	/// reads; with no points it stores an empty string, which drops any links.
	/// </summary>
	public void SaveData()
	{
		//Saving camera parameters
		flatSubscriber.CurrentFlat.wSettings.camAnX = ifCamRotate.text;
		flatSubscriber.CurrentFlat.wSettings.camAnY = ifCamAltitude.text;
		if (points != null && points.Count > 0)
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject p in points)
			{
				if (p == null) continue;
				Vector3 pos = p.transform.position;
				// Each point adds "x|z|" with three decimals, and the trailing '|' is cut below,
				// so points (1,2) and (3,4) give "1.000|2.000|3.000|4.000".
				sb.AppendFormat("{0}{2}{1}{2}", pos.x.ToString("f3"), pos.z.ToString("f3"), '|');
			}

			if (sb.Length > 0) sb.Remove(sb.Length - 1, 1); //remove last spellitter

			if (links != null && links.Count > 0)
			{
				StringBuilder ls = new StringBuilder();
				sb.Append('*');
				for (int i = 0; i < links.Count; i++)
				{
					Link l = links[i];
					if (l.link == null)	continue;
					Vector3 pos = l.link.transform.position;
					sb.AppendFormat("{0}{2}{1}{2}", pos.x.ToString("f3"), pos.z.ToString("f3"), '|');

					// Entry i refers to the i-th link position and to endpoint indices in points;
					// an endpoint not in the list is written as -1, which loading rejects.
					ls.AppendFormat("{0}:{1}-{2}|", i, points.IndexOf(l.point1), points.IndexOf(l.point2));
				}
				if (sb.Length > 0) sb.Remove(sb.Length - 1, 1); //remove last spellitter


				sb.Append('*');
				if (ls.Length > 0) ls.Remove(ls.Length - 1, 1);
				sb.Append(ls.ToString());
			}
			flatSubscriber.CurrentFlat.currentFloor.walkLitePoints = sb.ToString();

		}
		else
		{
			flatSubscriber.CurrentFlat.currentFloor.walkLitePoints = string.Empty;
		}
	}

	/// <summary>
	/// Toggles between 2D and 3D. The caption names the opposite view, and the panel stays disabled
	/// until the chained coroutines finish.
	/// </summary>
	public void Switch2D3D()
	{
		canvGroupMain.interactable = false;
		if (URGui.in3D)
		{
			btn2D3DText.text = LanguageManager.GetTranslateWord("goto3d setup cam view");
			CommonHelper.RunCoroutine(URGui.handler.GoTo2D(),
				() => CommonHelper.RunCoroutine(
						CameraControlFunctions.CenterCamera(),
						() =>
						{
							MouseOrbit.handler.enabled = false;
							canvGroupMain.interactable = true;
						}
					)
				);
		}
		else
		{
			btn2D3DText.text = LanguageManager.GetTranslateWord("goto2d setup cam view");
			// Falls back to 320 by 240 when the stored size does not convert.
			float width = CUtility.ToFloat(flatSubscriber.CurrentFlat.wSettings.s3DWidth, 320);
			float height = CUtility.ToFloat(flatSubscriber.CurrentFlat.wSettings.s3DHeight, 240);
			CommonHelper.RunCoroutine(URGui.handler.GoTo3D(),
				() =>
				{
					float rotation = 45;
					float altitude = 45;
					// An unparsable angle falls back to 45; the camera gets 90 minus rotation, so
					// 30 becomes 60.
					if (!float.TryParse(flatSubscriber.CurrentFlat.wSettings.camAnY, out rotation)) rotation = 45;
					if (!float.TryParse(flatSubscriber.CurrentFlat.wSettings.camAnX, out altitude)) altitude = 45;
					HiddenControlPanel.SetupCamToPosition(CCamera.main,
						90 - rotation,
						altitude,
						width, height,
						flatSubscriber.CurrentFlat.wSettings.cut3D
						, true);
					canvGroupMain.interactable = true;
				});
		}
	}

	public void SubmitCamRot()
	{
		flatSubscriber.CurrentFlat.wSettings.camAnX = ifCamRotate.text;

		HiddenControlPanel.UpdateCameraPosition(flatSubscriber.CurrentFlat, HiddenControlPanel.GUIWidgetPage.WalkLite);
	}

	public void SubmitCamAltitude()
	{
		flatSubscriber.CurrentFlat.wSettings.camAnY = ifCamAltitude.text;

		HiddenControlPanel.UpdateCameraPosition(flatSubscriber.CurrentFlat, HiddenControlPanel.GUIWidgetPage.WalkLite);
	}

	void Update()
	{
		//Draw links
		if (links != null)
		{
			foreach (Link l in links)
			{
				if (l.point1 != null && l.point2 != null && l.link != null)
				{
					Vector3 pos1 = l.point1.transform.position;
					Vector3 pos2 = l.point2.transform.position;
					Vector3 pos = l.link.transform.position;
					// Each frame queues two segments per link, from each endpoint to the link
					// handle, all at height 1.4. The positions are copied into loop locals so each
					// closure keeps its own link's values.
					pos.y = pos2.y = pos1.y = 1.4f;
					GLDrawer.AddDrawer(() =>
					{
						GL.Begin(1);
						GL.Color(Color.green);
						GL.Vertex(pos1);
						GL.Vertex(pos);
						GL.Vertex(pos2);
						GL.Vertex(pos);
						GL.End();
					});
				}
			}
		}
	}
}
