/*
 * Builds one standalone wall between two given points on a floor, optionally flanked by two side
 * walls and given a hole. It renders the floor in 3D and groups the main wall's solid parts under
 * a new root, which it exposes as BuildResult. The order matters: plan points and walls, then the
 * optional preview material, then the hole, then the 3D build. The lower wall part can only be
 * disabled, and the parts reparented, once the 3D objects exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WallBuilder : SceneBuilder
{
    Lot _wallLot;
    Vector3 _ps, _pe;
    float _height, _width;
    Lot _hole;
    bool _addSideWalls;

    public WallBuilder(Lot wallLot, Vector3 ps, Vector3 pe, float height, float width, Lot hole = null, bool addSideWalls = false)
    {
        _wallLot = wallLot;
        _ps = ps;
        _pe = pe;
        _height = height;
        _width = width;

        _hole = hole;
        _addSideWalls = addSideWalls;
    }


    protected override IEnumerator BuildScene(Floor floor)
    {
        if (_wallLot == null) yield break;
        
            
        SimplePoint p1 = PlanManager.CreateNewPoint(_ps, floor);
        SimplePoint p2 = PlanManager.CreateNewPoint(_pe, floor);

        // With the BuiltInTop modifier, each wall is shortened by the lot's own height. For
        // example, a height of 2.7 with size.y 0.4 gives 2.3.
        bool buildInTop = _wallLot != null && _wallLot.HasModifier("BuiltInTop");

        UFWallsPlan wall = PlanManager.CreateWallBetweenTwoPoints(p1, p2, _width);
        wall.lot = _wallLot;
        wall.height = buildInTop ? _height - _wallLot.size.y : _height;

        UFWallsPlan wall1 = null;
        UFWallsPlan wall2 = null;

        if (_addSideWalls)
        {
            // Mirrors the wall vector past each end. For example, ps (0,0,0) and pe (2,0,0) give
            // (-2,0,0) and (4,0,0), so each side wall is as long as the main one.
            SimplePoint pf = PlanManager.CreateNewPoint(_ps + (_ps - _pe), floor);
            SimplePoint pl = PlanManager.CreateNewPoint(_pe + (_pe - _ps), floor);

            wall1 = PlanManager.CreateWallBetweenTwoPoints(pf, p1, _width);
            wall1.lot = _wallLot;
            wall1.height = buildInTop ? _height - _wallLot.size.y : _height;

            wall2 = PlanManager.CreateWallBetweenTwoPoints(p2, pl, _width);
            wall2.lot = _wallLot;
            wall2.height = buildInTop ? _height - _wallLot.size.y : _height;
        }

        // An empty option value skips the material step entirely. The lot must be fetched before
        // FindLotById can return it.
        string wallMatLotId = UGlobalParameters.CurrentUser.CatalogObject.Options.GetOption("wall.wallspreviewLotID", "");
        if (!string.IsNullOrEmpty(wallMatLotId))
        {
            yield return CatalogObjectStatic.GetLotsByIds(new List<string> { wallMatLotId });
            Lot wallMatLot = CatalogObjectStatic.FindLotById(wallMatLotId);
            if (wallMatLot != null)
            {
                SetupMatToWallPart(wallMatLot, wall);
                if (wall1 != null) SetupMatToWallPart(wallMatLot, wall1);
                if (wall2 != null) SetupMatToWallPart(wallMatLot, wall2);
            }
        }

        AddHole(wall, _hole, Vector3.zero);

        yield return floor.myFlat.MyProject.Flat3DBuilder.Build3D();

        // DisableDownWall runs only when the wall is neither built in at the top nor holed.
        if (!buildInTop && _hole == null)
        {
            DisableDownWall(wall);
            DisableDownWall(wall1);
            DisableDownWall(wall2);
        }

        // The root sits at the wall's midpoint. Only the main wall's three parts are moved under
        // it; the side walls stay where Build3D placed them.
        GameObject wr = new GameObject("WallObjectRoot");
        wr.transform.position = (_ps + _pe) * 0.5f;

        if (wall.solidWallPart1 != null) wall.solidWallPart1.transform.SetParent(wr.transform);
        if (wall.solidWallPart2 != null) wall.solidWallPart2.transform.SetParent(wr.transform);
        if (wall.solidWallCommonPart != null) wall.solidWallCommonPart.transform.SetParent(wr.transform);

        wr.transform.SetParent(wall.myFloor.root3DObject.transform);
        BuildResult = wr;
    }
}
