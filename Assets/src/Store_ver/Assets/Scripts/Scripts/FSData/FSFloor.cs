using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MainScene;
using System.Collections.Concurrent;
using System;
using System.Linq;
#if UNITY_EDITOR
using UnityEditor;
#endif


[System.Serializable]
public class FSFloor
{
	public int id;
	public string name;
    public List<FSPoint> points;
    public List<FSWall> walls;
    public List<FSFurniture> furnitures;
    public List<FSLightSource> lightSources;
    public List<FSGroup> groups;
    public List<FSLabel> labels;
    public List<FSRoom> rooms;
    public List<FSSSize> sizes;
    public List<FSContourElement> contours;
    public List<FSAdvancedContour> advContours;
    public List<FSRoof> roofs;
    public List<FSPolyLine> polyLines;
    public List<FSDrawedTable> tables;
    public List<FSDimensionLine> dimensionLines;
    public List<FSNoteObject> noteObjects;
    public List<FSFigure2D> figures;
    public List<FSPolygonalChain> polygonalChains;
    public List<FSWallsPlans> wallsPlans;

    public FSSubstrate substrate;
    public FSOutWalls outwalls;
    public FSLot sSizeLot;

    public Vector3 startWalkPosition;
    public Vector3 startWalkRotation;

    public Hashtable options;

    public Bounds GetBounds()
    {
        Bounds b = new Bounds();
        bool f = false;
        if(points != null)
        {
            foreach(FSPoint p in points)
            {
                if (!f)
                {
                    f = true;
                    b = new Bounds(p.Position, Vector3.zero);
                }
                else
                {
                    b.Encapsulate(p.Position);
                }
            }
        }

        if (furnitures != null)
        {
            foreach (FSFurniture p in furnitures)
            {
                if (!f)
                {
                    f = true;
                    b = new Bounds(p.position, Vector3.zero);
                }
                else
                {
                    b.Encapsulate(p.position);
                }
            }
        }

        return b;
    }

    public MainScene.PFloor GetPFloor()
    {
        PFloor result = new PFloor();
        result.id = id;
        result.name = name;
        if (options != null)
        {
            result.options = JSON.JsonEncodeH(options, true);
        }

        if(outwalls != null)
        {
            result.outWalls = outwalls.GetPoutWalls();
        }

        if (points != null)
        {
            result.points = new List<PPoint>();
            for (int i = 0; i < points.Count; i++)
            {
                result.points.Add(points[i].CreatePPoint());
            }
        }

        if (walls != null)
        {
            result.walls = new List<PWall>();
            for (int i = 0; i < walls.Count; i++)
            {
                result.walls.Add(walls[i].CreatePWall());
            }
        }

        if (furnitures != null)
        {
            result.furn = new List<PFurniture>();
            for (int i = 0; i < furnitures.Count; i++)
            {
                result.furn.Add(furnitures[i].GetPFurniture());
            }
        }

        if (lightSources != null)
        {
            result.lightSources = new List<PLightSource>();
            for (int i = 0; i < lightSources.Count; i++)
            {
                result.lightSources.Add(lightSources[i].GetPLightSource());
            }
        }

        if (groups != null)
        {
            result.groups = new List<PGroup>();
            for (int i = 0; i < groups.Count; i++)
            {
                result.groups.Add(groups[i].GetPGroup());
            }
        }

        if (labels != null)
        {
            result.labels = new List<PLabel>();
            for (int i = 0; i < labels.Count; i++)
            {
                result.labels.Add(labels[i].GetPLabel());
            }
        }

        if (rooms != null)
        {
            result.rooms = new List<PRoom>();
            for (int i = 0; i < rooms.Count; i++)
            {
                result.rooms.Add(rooms[i].GetPRoom());
            }
        }

        if (substrate != null)
        {
            result.substrate = substrate.GetPSubstrate();
        }

        if (sizes != null)
        {
            result.sizes = new List<PSSize>();
            for (int i = 0; i < sizes.Count; i++)
            {
                result.sizes.Add(sizes[i].GetPSSize());
            }
        }

        if (contours != null)
        {
            result.contours = new List<PContour>();
            for (int i = 0; i < contours.Count; i++)
            {
                result.contours.Add(contours[i].CreatePCont());
            }
        }

        if (advContours != null)
        {
            result.advContours = new List<PAdvancedContour>();
            for (int i = 0; i < advContours.Count; i++)
            {
                result.advContours.Add(advContours[i].GetPAdvancedContour());
            }
        }

        if (roofs != null)
        {
            result.roofs = new List<PRoof>();
            for (int i = 0; i < roofs.Count; i++)
            {
                result.roofs.Add(roofs[i].GetPRoof());
            }
        }

        if (polyLines != null)
        {
            result.polyLines = new List<PPolyLine>();
            for (int i = 0; i < polyLines.Count; i++)
            {
                result.polyLines.Add(polyLines[i].GetPPolyLine());
            }
        }

        if (dimensionLines != null)
        {
            result.dimensionLines = new List<PDimensionLine>();
            for (int i = 0; i < dimensionLines.Count; i++)
            {
                result.dimensionLines.Add(dimensionLines[i].CreatePDimLine());
            }
        }

        if(noteObjects != null)
        {
            result.noteObjects = new List<PNoteObject>();
            for (int i = 0; i < noteObjects.Count; i++)
            {
                result.noteObjects.Add(noteObjects[i].CreatePNoteObject());
            }
        }

        if (figures != null)
        {
            result.figures = new List<PFigure2D>();
            for (int i = 0; i < figures.Count; i++)
            {
                result.figures.Add(figures[i].CreatePFigure2D());
            }
        }

        if (polygonalChains != null)
        {
            result.polygonalChains = new List<PPolygonalChain>();
            for (int i = 0; i < polygonalChains.Count; i++)
            {
                result.polygonalChains.Add(polygonalChains[i].CreatePPolygonalChain());
            }
        }

        if (tables != null)
        {
            result.tables = new List<PDrawedTable>();
            for (int i = 0; i < tables.Count; i++)
            {
                result.tables.Add(tables[i].CreatePDrawedTable());
            }
        }

        if (wallsPlans != null)
        {
            result.wallsPlans = new List<PWallsPlans>();
            for (int i = 0; i < wallsPlans.Count; i++)
            {
                result.wallsPlans.Add(wallsPlans[i].GetPWallsPlans());
            }
        }

        if(sSizeLot != null)
        {
            result.sizeLot = sSizeLot.CreatePlot();
        }

        result.height = CUtility.FloatToInt(height);
        result.floorThickness = CUtility.FloatToInt(floorThickness);

        result.startWalkPosition = FUtilities.CreatePVector3(startWalkPosition);
        result.startWalkRotation = FUtilities.CreatePVector3(startWalkRotation);

        result.walkLitePoints = walkLitePoints;

        return result;
    }

    public float height = 2.8f;
    public float floorThickness = 0.1f;

    public string walkLitePoints = string.Empty;

    public FSFloor()
	{

	}

    public FSFloor(PFloor _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
	{
		id = _p.id;
		name = _p.name;
        if(_p.outWalls != null)
        {
            outwalls = new FSOutWalls(_p.outWalls);
        }

        if(!string.IsNullOrEmpty(_p.options))
        {
            options = JSON.JsonDecodeH(_p.options);
        }

        height = CUtility.IntToFloat(_p.height);
        floorThickness = CUtility.IntToFloat(_p.floorThickness);

        if(_p.substrate != null)
        {
            substrate = new FSSubstrate(_p.substrate);
        }


		if(_p.points != null)
		{
			points = new List<FSPoint>();
			for(int i = 0; i < _p.points.Count;i++)
			{
				points.Add(new FSPoint(_p.points[i]));
			}
		}

		if (_p.walls != null)
		{
			walls = new List<FSWall>();
			for (int i = 0; i < _p.walls.Count; i++)
			{
                FSWall wallItem = new FSWall(_p.walls[i], ref usedObjLots, ref usedMatLots);
				walls.Add(wallItem);
                FSFlat.CollectLotsFromOptions(wallItem.options, ref usedMatLots);
            }
		}

		if(_p.furn != null)
		{
			furnitures = new List<FSFurniture>();
			for (int i = 0; i < _p.furn.Count; i++)
			{
				furnitures.Add(new FSFurniture(_p.furn[i], ref usedObjLots, ref usedMatLots));
			}
		}

		if(_p.lightSources != null)
		{
			lightSources = new List<FSLightSource>();
			for (int i = 0; i < _p.lightSources.Count; i++)
			{
			    lightSources.Add(new FSLightSource(_p.lightSources[i], ref usedObjLots, ref usedMatLots));
			}
		}

		if(_p.groups != null)
		{
			groups = new List<FSGroup>();
			for (int i = 0; i < _p.groups.Count; i++)
			{
				groups.Add(new FSGroup(_p.groups[i], ref usedObjLots));
			}
		}

		if(_p.labels != null)
		{
			labels = new List<FSLabel>();
			for (int i = 0; i < _p.labels.Count; i++)
			{
				labels.Add(new FSLabel(_p.labels[i]));
                FUtilities.AddIfNotContains(usedObjLots, _p.labels[i].lotid);
            }
		}

		if(_p.rooms != null)
		{
			rooms = new List<FSRoom>();
			for (int i = 0; i < _p.rooms.Count; i++)
			{
                FSRoom roomItem =new FSRoom(_p.rooms[i], ref usedObjLots, ref usedMatLots);
				rooms.Add(roomItem);
                FSFlat.CollectLotsFromOptions(roomItem.options, ref usedMatLots);
            }
		}

		if(_p.sizes != null)
		{
			sizes = new List<FSSSize>();
			for (int i = 0; i < _p.sizes.Count; i++)
			{
				sizes.Add(new FSSSize(_p.sizes[i]));
            }
            if(_p.sizeLot != null)
            {
                FUtilities.AddIfNotContains(usedObjLots, _p.sizeLot.id);
            }
		}



		if(_p.contours != null)
		{
			contours = new List<FSContourElement>();
			for (int i = 0; i < _p.contours.Count; i++)
			{
				contours.Add(new FSContourElement(_p.contours[i], ref usedObjLots, ref usedMatLots));
                FUtilities.AddIfNotContains(usedObjLots, _p.contours[i].lotid);
            }
		}

		if(_p.advContours != null)
		{
			advContours = new List<FSAdvancedContour>();
			for (int i = 0; i < _p.advContours.Count; i++)
			{
				advContours.Add(new FSAdvancedContour(_p.advContours[i], ref usedMatLots));
                FUtilities.AddIfNotContains(usedObjLots, advContours[i].lotId);
            }
		}

		if(_p.roofs != null)
		{
			roofs = new List<FSRoof>();
			for (int i = 0; i < _p.roofs.Count; i++)
			{
				roofs.Add(new FSRoof(_p.roofs[i], ref usedMatLots));
                FUtilities.AddIfNotContains(usedObjLots, roofs[i].lotid);
            }
		}

		if(_p.polyLines != null)
		{
			polyLines = new List<FSPolyLine>();
			for (int i = 0; i < _p.polyLines.Count; i++)
			{
				polyLines.Add(new FSPolyLine(_p.polyLines[i], ref usedMatLots));
			}
		}



        if(_p.dimensionLines != null)
        {
            dimensionLines = new List<FSDimensionLine>();
            for (int i = 0; i < _p.dimensionLines.Count; i++)
            {
                dimensionLines.Add(new FSDimensionLine(_p.dimensionLines[i]));
            }
        }

        if(_p.noteObjects != null)
        {
            noteObjects = new List<FSNoteObject>();
            for (int i = 0; i < _p.noteObjects.Count; i++)
            {
                noteObjects.Add(new FSNoteObject(_p.noteObjects[i]));
            }
        }

        if(_p.figures != null)
        {
            figures = new List<FSFigure2D>();
            for (int i = 0; i < _p.figures.Count; i++)
            {
                figures.Add(new FSFigure2D(_p.figures[i]));
            }
        }

        if(_p.polygonalChains != null)
        {
            polygonalChains = new List<FSPolygonalChain>();
            for (int i = 0; i < _p.polygonalChains.Count; i++)
            {
                polygonalChains.Add(new FSPolygonalChain(_p.polygonalChains[i]));
            }
        }

        if (_p.tables != null)
        {
            tables = new List<FSDrawedTable>();
            for (int i = 0; i < _p.tables.Count; i++)
            {
                tables.Add(new FSDrawedTable(_p.tables[i], ref usedObjLots));
            }
        }

        if (_p.wallsPlans != null)
        {
            wallsPlans = new List<FSWallsPlans>();
            for (int i = 0; i < _p.wallsPlans.Count; i++)
            {
                wallsPlans.Add(new FSWallsPlans(_p.wallsPlans[i], ref usedObjLots, ref usedMatLots));
            }
        }

        if(_p.sizeLot != null)
        {
            sSizeLot = new FSLot(_p.sizeLot);
        }

        startWalkPosition = FUtilities.CreateV3(_p.startWalkPosition);
        startWalkRotation = FUtilities.CreateV3(_p.startWalkRotation);

        walkLitePoints = _p.walkLitePoints;
	}

    public FSFloor(Hashtable _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        id = CUtility.TryGetInt(_p, "id", 0);
        name = CUtility.TryGetString(_p, "name", "");

        options = CUtility.TryGetHash(_p, "options");

        Hashtable outWallsHash = CUtility.TryGetHash(_p, "outWalls");
        if (outWallsHash != null)
        {
            outwalls = new FSOutWalls(outWallsHash);
        }

        height = CUtility.TryGetFloat(_p, "height", 2.8f);
        floorThickness = CUtility.TryGetFloat(_p, "floorThickness", 0.1f);

        Hashtable substrateHash = CUtility.TryGetHash(_p, "substrate");
        if (substrateHash != null)
        {
            substrate = new FSSubstrate(substrateHash);
        }


        ArrayList _pointsList = CUtility.TryGetArray(_p, "points");
        if (_pointsList != null)
        {
            points = new List<FSPoint>();
            for (int i = 0; i < _pointsList.Count; i++)
            {
                points.Add(new FSPoint(_pointsList[i] as Hashtable));
            }
        }

        ArrayList _wallsList = CUtility.TryGetArray(_p, "walls");
        if (_wallsList != null)
        {
            walls = new List<FSWall>();
            for (int i = 0; i < _wallsList.Count; i++)
            {
                walls.Add(new FSWall(_wallsList[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        ArrayList _furnList = CUtility.TryGetArray(_p, "furn");
        if (_furnList != null)
        {
            furnitures = new List<FSFurniture>();
            for (int i = 0; i < _furnList.Count; i++)
            {
                furnitures.Add(new FSFurniture(_furnList[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        ArrayList _lightSourcesList = CUtility.TryGetArray(_p, "lightSources");
        if (_lightSourcesList != null)
        {
            lightSources = new List<FSLightSource>();
            for (int i = 0; i < _lightSourcesList.Count; i++)
            {
                lightSources.Add(new FSLightSource(_lightSourcesList[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        ArrayList _groupsList = CUtility.TryGetArray(_p, "groups");
        if (_groupsList != null)
        {
            groups = new List<FSGroup>();
            for (int i = 0; i < _groupsList.Count; i++)
            {
                groups.Add(new FSGroup(_groupsList[i] as Hashtable, ref usedObjLots));
            }
        }

        ArrayList _labelsList = CUtility.TryGetArray(_p, "labels");
        if (_labelsList != null)
        {
            labels = new List<FSLabel>();
            for (int i = 0; i < _labelsList.Count; i++)
            {
                labels.Add(new FSLabel(_labelsList[i] as Hashtable));
                FUtilities.AddIfNotContains(usedObjLots, labels[i].lotId);
            }
        }

        ArrayList _roomsList = CUtility.TryGetArray(_p, "rooms");
        if (_roomsList != null)
        {
            rooms = new List<FSRoom>();
            for (int i = 0; i < _roomsList.Count; i++)
            {
                rooms.Add(new FSRoom(_roomsList[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        ArrayList _sizesList = CUtility.TryGetArray(_p, "sizes");
        if (_sizesList != null)
        {
            sizes = new List<FSSSize>();
            for (int i = 0; i < _sizesList.Count; i++)
            {
                sizes.Add(new FSSSize(_sizesList[i] as Hashtable));
            }
            Hashtable _sizeLot = CUtility.TryGetHash(_p, "sizeLot");
            if(_sizeLot != null)
            {
                FUtilities.AddIfNotContains(usedObjLots, CUtility.TryGetString(_sizeLot, "id", ""));
            }
        }

        ArrayList _contoursList = CUtility.TryGetArray(_p, "contours");
        if (_contoursList != null)
        {
            contours = new List<FSContourElement>();
            for (int i = 0; i < _contoursList.Count; i++)
            {
                contours.Add(new FSContourElement(_contoursList[i] as Hashtable, ref usedObjLots, ref usedMatLots));
                FUtilities.AddIfNotContains(usedObjLots, contours[i].lotid);
            }
        }

        ArrayList _advContoursList = CUtility.TryGetArray(_p, "advContours");
        if (_advContoursList != null)
        {
            advContours = new List<FSAdvancedContour>();
            for (int i = 0; i < _advContoursList.Count; i++)
            {
                advContours.Add(new FSAdvancedContour(_advContoursList[i] as Hashtable, ref usedMatLots));
                FUtilities.AddIfNotContains(usedObjLots, advContours[i].lotId);
            }
        }

        ArrayList _roofsList = CUtility.TryGetArray(_p, "roofs");
        if (_roofsList != null)
        {
            roofs = new List<FSRoof>();
            for (int i = 0; i < _roofsList.Count; i++)
            {
                roofs.Add(new FSRoof(_roofsList[i] as Hashtable, ref usedMatLots));
                FUtilities.AddIfNotContains(usedObjLots, roofs[i].lotid);
            }
        }

        ArrayList _polyLinesList = CUtility.TryGetArray(_p, "polyLines");
        if (_polyLinesList != null)
        {
            polyLines = new List<FSPolyLine>();
            for (int i = 0; i < _polyLinesList.Count; i++)
            {
                polyLines.Add(new FSPolyLine(_polyLinesList[i] as Hashtable, ref usedMatLots));
            }
        }



        ArrayList _dimensionLinesList = CUtility.TryGetArray(_p, "dimensionLines");
        if (_dimensionLinesList != null)
        {
            dimensionLines = new List<FSDimensionLine>();
            for (int i = 0; i < _dimensionLinesList.Count; i++)
            {
                dimensionLines.Add(new FSDimensionLine(_dimensionLinesList[i] as Hashtable));
            }
        }

        ArrayList _noteObjectsList = CUtility.TryGetArray(_p, "noteObjects");
        if (_noteObjectsList != null)
        {
            noteObjects = new List<FSNoteObject>();
            for (int i = 0; i < _noteObjectsList.Count; i++)
            {
                noteObjects.Add(new FSNoteObject(_noteObjectsList[i] as Hashtable));
            }
        }

        ArrayList _figuresList = CUtility.TryGetArray(_p, "figures");
        if (_figuresList != null)
        {
            figures = new List<FSFigure2D>();
            for (int i = 0; i < _figuresList.Count; i++)
            {
                figures.Add(new FSFigure2D(_figuresList[i] as Hashtable));
            }
        }

        ArrayList _polygonalChainsList = CUtility.TryGetArray(_p, "polygonalChains");
        if (_polygonalChainsList != null)
        {
            polygonalChains = new List<FSPolygonalChain>();
            for (int i = 0; i < _polygonalChainsList.Count; i++)
            {
                polygonalChains.Add(new FSPolygonalChain(_polygonalChainsList[i] as Hashtable));
            }
        }

        ArrayList _tablesList = CUtility.TryGetArray(_p, "tables");
        if(_tablesList != null)
        {
            tables = new List<FSDrawedTable>();
            for (int i = 0; i < _tablesList.Count; i++)
            {
                tables.Add(new FSDrawedTable(_tablesList[i] as Hashtable, ref usedObjLots));
            }
        }

        ArrayList _wallPlansList = CUtility.TryGetArray(_p, "wallsPlans");
        if(_wallPlansList != null)
        {
            wallsPlans = new List<FSWallsPlans>();
            for (int i = 0; i < _wallPlansList.Count; i++)
            {
                wallsPlans.Add(new FSWallsPlans(_wallPlansList[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        if(_p.ContainsKey("sizeLot"))
        {
            sSizeLot = new FSLot(CUtility.TryGetHash(_p, "sizeLot"));
        }

        startWalkPosition = FUtilities.CreateV3(CUtility.TryGetHash(_p, "startWalkPosition"));
        startWalkRotation = FUtilities.CreateV3(CUtility.TryGetHash(_p, "startWalkRotation"));

        walkLitePoints = CUtility.TryGetString(_p, "walkLitePoints", "");
    }

    public Hashtable GetHFloor()
    {
        Hashtable result = new Hashtable();
        result.Add("id", id);
        result.Add("name", name);

        if(outwalls != null)
        {
            result.Add("outWalls", outwalls.GetHOutWalls());
        }

        if(options != null)
        {
            result.Add("options", options);
        }

        if (points != null)
        {
            var _points = new ArrayList();
            for (int i = 0; i < points.Count; i++)
            {
                _points.Add(points[i].CreateHPoint());
            }

            result.Add("points", _points);
        }

        if (walls != null)
        {
            var _walls = new ArrayList();
            for (int i = 0; i < walls.Count; i++)
            {
                _walls.Add(walls[i].CreateHWall());
            }

            result.Add("walls", _walls);
        }

        if (furnitures != null)
        {
            var _furnitures = new ArrayList();
            for (int i = 0; i < furnitures.Count; i++)
            {
                _furnitures.Add(furnitures[i].GetHFurniture());
            }

            result.Add("furn", _furnitures);
        }

        if (lightSources != null)
        {
            var _lightSources = new ArrayList();
            for (int i = 0; i < lightSources.Count; i++)
            {
                _lightSources.Add(lightSources[i].GetHLightSource());
            }

            result.Add("lightSources", _lightSources);
        }

        if (groups != null)
        {
            var _groups = new ArrayList();
            for (int i = 0; i < groups.Count; i++)
            {
                _groups.Add(groups[i].GetHGroup());
            }

            result.Add("groups", _groups);
        }

        if (labels != null)
        {
            var _labels = new ArrayList();
            for (int i = 0; i < labels.Count; i++)
            {
                _labels.Add(labels[i].GetHLabel());
            }

            result.Add("labels", _labels);
        }

        if (rooms != null)
        {
            var _rooms = new ArrayList();
            for (int i = 0; i < rooms.Count; i++)
            {
                _rooms.Add(rooms[i].GetHRoom());
            }
            result.Add("rooms", _rooms);
        }

        if (substrate != null)
        {
            result.Add("substrate", substrate.GetHSubstrate());
        }

        if (sizes != null)
        {
            var _sizes = new ArrayList();
            for (int i = 0; i < sizes.Count; i++)
            {
                _sizes.Add(sizes[i].GetHSSize());
            }
            result.Add("sizes", _sizes);
        }

        if (contours != null)
        {
            var _contours = new ArrayList();
            for (int i = 0; i < contours.Count; i++)
            {
                _contours.Add(contours[i].CreateHCont());
            }
            result.Add("contours", _contours);
        }

        if (advContours != null)
        {
            var _advContours = new ArrayList();
            for (int i = 0; i < advContours.Count; i++)
            {
                _advContours.Add(advContours[i].GetHAdvancedContour());
            }
            result.Add("advContours", _advContours);
        }

        if (roofs != null)
        {
            var _roofs = new ArrayList();
            foreach (FSRoof r in roofs)
            {
                _roofs.Add(r.GetHRoof());
            }
            result.Add("roofs", _roofs);
        }

        if (polyLines != null)
        {
            var _polyLines = new ArrayList();
            for (int i = 0; i < polyLines.Count; i++)
            {
                _polyLines.Add(polyLines[i].GetHPolyLine());
            }
            result.Add("polyLines", _polyLines);
        }

        if (dimensionLines != null)
        {
            var _dimensionLines = new ArrayList();
            for (int i = 0; i < dimensionLines.Count; i++)
            {
                _dimensionLines.Add(dimensionLines[i].CreateHDimLine());
            }
            result.Add("dimensionLines", _dimensionLines);
        }

        if(noteObjects != null)
        {
            var _noteObjects = new ArrayList();
            for (int i = 0; i < noteObjects.Count; i++)
            {
                _noteObjects.Add(noteObjects[i].CreateHNoteObject());
            }
            result.Add("noteObjects", _noteObjects);
        }

        if (figures != null)
        {
            var _figures = new ArrayList();
            for (int i = 0; i < figures.Count; i++)
            {
                _figures.Add(figures[i].CreateHFigure2D());
            }
            result.Add("figures", _figures);
        }

        if (polygonalChains != null)
        {
            var _polygonalChains = new ArrayList();
            for (int i = 0; i < polygonalChains.Count; i++)
            {
                _polygonalChains.Add(polygonalChains[i].CreateHPolygonalChain());
            }
            result.Add("polygonalChains", _polygonalChains);
        }

        if (tables != null)
        {
            var _tables = new ArrayList();
            for (int i = 0; i < tables.Count; i++)
            {
                _tables.Add(tables[i].CreateHDrawedTable());
            }
            result.Add("tables", _tables);
        }

        if (wallsPlans != null)
        {
            var _wallsPlans = new ArrayList();
            for (int i = 0; i < wallsPlans.Count; i++)
            {
                _wallsPlans.Add(wallsPlans[i].GetHWallsPlans());
            }
            result.Add("wallsPlans", _wallsPlans);
        }

        if (sSizeLot != null)
        {
            result.Add("sizeLot", sSizeLot.CreateHlot());
        }

        result.Add("height", height);
        result.Add("floorThickness", floorThickness);

        result.Add("startWalkPosition", FUtilities.CreateHVector3(startWalkPosition));
        result.Add("startWalkRotation", FUtilities.CreateHVector3(startWalkRotation));

        result.Add("walkLitePoints", walkLitePoints);

        return result;
    }

    public FSPoint GetPointById(int id)
    {
        if (points == null) return null;

        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].id == id)
            {
                return points[i];
            }
        }

        return null;
    }

    public void AddShiftToAllIds(int shift = 10000, Vector3 posShift = default)
    {
        if (points != null)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i].id += shift;
                points[i].Position += posShift;
            }
        }

        if (walls != null)
        {
            for (int i = 0; i < walls.Count; i++)
            {
                string wallIdSearch = string.Format("_{0}_", walls[i].id);
                walls[i].id += shift;
                string wallIdReplace = string.Format("_{0}_", walls[i].id);
                walls[i].pointEnd += shift;
                walls[i].pointStart += shift;
                walls[i].splinePOint += posShift;

                foreach(FSSurface s in walls[i].myMats)
                {
                    s.containerId = s.containerId.Replace(wallIdSearch, wallIdReplace);
                }
            }
        }

        if (furnitures != null)
        {
            for (int i = 0; i < furnitures.Count; i++)
            {
                furnitures[i].id += shift;
                furnitures[i].position += posShift;
            }
        }

        if (lightSources != null)
        {
            for (int i = 0; i < lightSources.Count; i++)
            {
                lightSources[i].id += shift;
                lightSources[i].position += posShift;
            }
        }

        if (groups != null)
        {

            for (int i = 0; i < groups.Count; i++)
            {
                groups[i].id += shift;

                if (!string.IsNullOrEmpty(groups[i].furnIds))
                {
                    string[] furn_ids = groups[i].furnIds.Split(',');
                    for (int j = 0; j < furn_ids.Length; j++)
                    {
                        furn_ids[j] = (CUtility.ToInt(furn_ids[j], 0) + shift).ToString();
                    }
                    groups[i].furnIds = string.Join(',', furn_ids);
                }
            }
        }

        if (labels != null)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                labels[i].id += shift;
                labels[i].position += posShift;
            }
        }

        if (rooms != null)
        {
            for (int i = 0; i < rooms.Count; i++)
            {
                rooms[i].id += shift;
                for (int j = 0; j < rooms[i].pointsIds.Count; j++)
                {
                    rooms[i].pointsIds[j] += shift;
                }
            }
        }
        
        if (sizes != null)
        {
            for (int i = 0; i < sizes.Count; i++)
            {
                sizes[i].id += shift;
                sizes[i].p1 += posShift;
                sizes[i].p2 += posShift;
            }
        }

        if (contours != null)
        {
            for (int i = 0; i < contours.Count; i++)
            {
                contours[i].controlId += shift;
                contours[i].ccPos += posShift;
                if (contours[i].wallId >= 0) contours[i].wallId += shift;
            }
        }
        
        if(advContours != null)
        {
            for (int i = 0; i < advContours.Count; i++)
            {
                advContours[i].id += shift;
                advContours[i].pos += posShift;
            }
        }
        
        if(roofs != null)
        {
            for (int i = 0; i < roofs.Count; i++)
            {
                roofs[i].id += shift;
                roofs[i].pos += posShift;
            }
        }
        
        if(polyLines != null)
        {
            for (int i = 0; i < polyLines.Count; i++)
            {
                polyLines[i].id += shift;
                if(polyLines[i].points != null)
                {
                    foreach(FSPolyLinePoint p in polyLines[i].points)
                    {
                        p.pos += posShift;
                    }
                }
            }
        }

        if (dimensionLines != null)
        {
            for (int i = 0; i < dimensionLines.Count; i++)
            {
                dimensionLines[i].id += shift;
                dimensionLines[i].p1.pos += posShift;
                dimensionLines[i].p2.pos += posShift;
            }
        }

        if(noteObjects != null)
        {
            for (int i = 0; i < noteObjects.Count; i++)
            {
                noteObjects[i].id += shift;
                noteObjects[i].p1.pos += posShift;
                noteObjects[i].p2.pos += posShift;
            }
        }
        
        if(figures != null)
        {
            for (int i = 0; i < figures.Count; i++)
            {
                figures[i].id += shift;
                figures[i].position += posShift;
            }
        }
        
        if(polygonalChains != null)
        {
            for (int i = 0; i < polygonalChains.Count; i++)
            {
                polygonalChains[i].id += shift;
                if (polygonalChains[i].points != null)
                {
                    foreach (FSPolyLinePoint p in polygonalChains[i].points)
                    {
                        p.pos += posShift;
                    }
                }
            }
        }

        if(tables != null)
        {
            for (int i = 0; i < tables.Count; i++)
            {
                tables[i].id += shift;
                tables[i].pos += posShift;
            }
        }

        if(wallsPlans != null)
        {
            for (int i = 0; i < wallsPlans.Count; i++)
            {
                wallsPlans[i].forPobjId += shift;
                wallsPlans[i].id += shift;

                if(wallsPlans[i].dimensionLines != null)
                {
                    for (int j = 0; j < wallsPlans[i].dimensionLines.Count; j++)
                    {
                        wallsPlans[i].dimensionLines[j].id += shift;
                    }
                }

                if(wallsPlans[i].notes != null)
                {
                    for (int j = 0; j < wallsPlans[i].notes.Count; j++)
                    {
                        wallsPlans[i].notes[j].id += shift;
                    }
                }

                if(wallsPlans[i].figures != null)
                {
                    for (int j = 0; j < wallsPlans[i].figures.Count; j++)
                    {
                        wallsPlans[i].figures[j].id += shift;
                    }
                }

                if(wallsPlans[i].polygonalChains != null)
                {
                    for (int j = 0; j < wallsPlans[i].polygonalChains.Count; j++)
                    {
                        wallsPlans[i].polygonalChains[j].id += shift;
                    }
                }

                if(wallsPlans[i].tables != null)
                {
                    for (int j = 0; j < wallsPlans[i].tables.Count; j++)
                    {
                        wallsPlans[i].tables[j].id += shift;
                    }
                }
            }
        }
    }
}
