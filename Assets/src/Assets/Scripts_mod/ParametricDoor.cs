/*
 * Builds a parametric door inside a wall opening: the frame mesh, an optional holeborder lining,
 * trim (platband) on one or both sides, and the empty objects that place the leaf. Build is the
 * entry point: it reads the pattern table and lot, derives the leaf size from the opening and
 * frame profile, creates the leaf root and frame mesh, calls UpdatePlatband, and fills
 * cutoutSpline and the holeborder. UpdatePlatband turns the shared sizes into front and back trim
 * contours and, when a platband is requested, calls RebuildPlatbandMesh, which can also be called
 * later to swap the trim mesh in place. Build must run first, since the other two read its sizes
 * and the MaterialSetter it adds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Параметрическое изделие - дверь
/// </summary>
public class ParametricDoor : MonoBehaviour
{
    public float platbandLineWidth
    {
        get { return _platbandLineWidth; }
        // Stores the given width plus half the difference between the platband hole width and the
        // opening width, so the trim sits against the hole; e.g. value 0.065, platbandHoleSize.x
        // 0.872 and holeSize.x 0.9 give 0.065 + (-0.028) * 0.5 = 0.051.
        set
        {
            //корректируем плотно вокруг дырки как при src-бэйклисте платбанда
            _platbandLineWidth = value + (platbandHoleSize.x - holeSize.x) * 0.5f;
        }
    }

    /// <summary>
    /// Sets the stored width directly, without the correction the property setter applies, and logs
    /// the value.
    /// </summary>
    public void SetPlatbandLinWidth(float val)
    {
        Debug.Log(string.Format("SetPlatbandLinWidth({0})", val));
        _platbandLineWidth = val;
    }

    //вертекс-мезка импоста (в пространстве импоста)
    public List<Vector3> cutoutSpline;
    //вертекс-мезка импоста опа (в пространстве импоста)
    public List<Vector3> holeborderSpline;
    //собственно мезка границы
    public GameObject holeborder;
    //корневой объект створки опа
    public GameObject leafRoot;
    //общий объект платбандов
    public GameObject commPlatband;

    //парент объект (рама) относительно локал вертекс-мешки импоста
    private GameObject doorFrame;
    //список вертексов - контура рамы
    private List<Vector3> frameSpline;
    //список штапиков - спереди
    private List<Vector3> platbandFrontSpline;
    //список штапиков - сзади
    private List<Vector3> platbandBackSpline;
    //флаг платбанда
    private bool addPlatband;
    //флаг холлоборда
    private bool addHoleborder;
    //флаг доборного порожка
    private bool addDoorstep;
    //доборная рамка не строится, но необходимо отступить пол
    private bool  disableFrameBuild;
    //сечение платбанда
    private int platbandType;
    //тип профиля
    private int frameProfileType;

    /// <summary>
    /// Leaf size; read from the pattern in Build and, when an opening size is given, recomputed
    /// from it.
    /// </summary>
    private Vector3 polotnoSize = Vector3.zero;

    /// <summary>
    /// Opening size; if Build gets one with magnitude 0.1 or less, it is replaced by the leaf size.
    /// </summary>
    private Vector3 holeSize = Vector3.zero;

    //смещение платбанда
    const float platbandShift = 0.005f;

    //смещение рамы
    const float doorShift = 0.002f;

    //глубина рамки холлоборда
    const float holeborderSize = 0.015f;

    //дополнительное смещение на порожек
    private float doorStepShift;

    /// <summary>
    /// Frame cross-section as x,y pairs separated by '|', parsed by
    /// UFWallsSolid.GetSplineFromString; Build replaces it when frameProfileType is 1.
    /// </summary>
    private string frameProfilString = "-0.003,0.0|-0.00088,-0.00088|0.0,-0.003|0.0,-0.042|0.014,-0.042|0.01612,-0.04288|0.017,-0.045|" +
        "0.017,-0.071|0.01612,-0.07312|0.014,-0.074|-0.047,-0.074|-0.047,0.0";

    /// <summary>
    /// Overwritten by Build from its argument.
    /// </summary>
    private float wallWidth = 0.1f;
    /// <summary>
    /// Gap left under the leaf; Build sets it to 0 when a doorstep is added.
    /// </summary>
    private float ventShift = 0.01f;
    /// <summary>
    /// Side, top and floor inset of the frame; Build sets it from the parsed profile, or to 0 when
    /// frame building is disabled.
    /// </summary>
    private float frameSize = 0.017f;

    //размер нижней фсетки профиля рамы
    public Vector2 frameProfileSize = Vector2.zero;

    // объект-родитель для платбандов
    private GameObject dumPlatbandFront;
    /// <summary>
    /// Created once in UpdatePlatband and kept; RebuildPlatbandMesh destroys their children on each
    /// rebuild.
    /// </summary>
    private GameObject dumPlatbandBack;

    //размер панели
    public Vector2 platbandSize = Vector3.one;
    /// <summary>
    /// Both are set in UpdatePlatband from the leaf size; the platbandLineWidth setter reads
    /// platbandHoleSize, so a width set before UpdatePlatband runs is corrected with (1,1).
    /// </summary>
    public Vector2 platbandHoleSize = Vector3.one;
    public Vector3 LeafSize { get { return polotnoSize; } }
    public Vector3 PladbandHoleSize { get { return platbandHoleSize; } }
    /// <summary>
    /// Stored, already corrected platband width; 0.065 until changed.
    /// </summary>
    float _platbandLineWidth = 0.065f;
    //профиль сечения платбанда
    private string platbandProfile = "";
    /// <summary>
    /// Which sides of the wall get trim; the "platbandLocation" pattern value must match one of
    /// these names for Enum.Parse in Build.
    /// </summary>
    public enum PlatbandLocationType
    {
        BothSide = 1,
        SingleFrontSide = 2,
        SingleBackSide = 3
    }
    ;
    /// <summary>
    /// Kept unchanged when the pattern value fails to parse.
    /// </summary>
    public PlatbandLocationType platbandLocation = PlatbandLocationType.BothSide;

    /// <summary>
    /// Build, UpdatePlatband and RebuildPlatbandMesh all add components or children to doorFrame,
    /// so it must be set here before any of them runs.
    /// </summary>
    void Awake()
    {
        doorFrame = gameObject;
    }

    /// <summary>
    /// Order matters: sizes and flags are read first, then the leaf size is derived, then the leaf
    /// objects and frame mesh are made, and only then does UpdatePlatband run, since it reads all
    /// of these.
    /// </summary>
    public void Build(Hashtable doorPattern, Lot doorLot, float _wallWidth, Vector3 _holeSize)
    {
        wallWidth = _wallWidth;
        holeSize = _holeSize;
        //подключим конфигуратор материала
        MaterialSetter matSetter = doorFrame.AddComponent<MaterialSetter>();
        matSetter.confs = new List<MeshMatConfig>();

        //размер полотна
        polotnoSize = CUtility.TryGetValue(doorPattern, "size", "(0.8,2,0.04)").ToString().ParseVector();
        //локация полотна относительно конутра рамы
        Vector2 pivot2v = CUtility.TryGetValue(doorPattern, "pivot_rot", "(0,0)").ToString().ParseVector2();

        // A value that is not a member name leaves platbandLocation unchanged and logs a warning
        // instead of stopping the build.
        try
        {
            platbandLocation = (PlatbandLocationType)Enum.Parse(typeof(PlatbandLocationType), CUtility.TryGetValue(doorPattern, "platbandLocation", "BothSide").ToString());
        }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("Error convert platbanLocation from {0}, err: {1}", CUtility.TryGetValue(doorPattern, "platbandLocation", "BothSide").ToString(), ex.Message);
        }

        // The holeborder is wanted for BothSide and SingleBackSide; further down it is built only
        // for profile type 0 with the frame enabled.
        addHoleborder = platbandLocation != PlatbandLocationType.SingleFrontSide;
        addDoorstep = CUtility.TryGetBool(doorPattern, "addDoorstep", false);
        // A missing or non-numeric PlatbandType modifier falls back to section 0.
        if (!int.TryParse(doorLot.Get2DModifierValue("PlatbandType", ""), out platbandType)) { platbandType = 0; }
        addPlatband = doorLot.HasModifier("AddPlatband");
        disableFrameBuild = CUtility.TryGetBool(doorPattern, "disableFrameBuild", false);
        frameProfileType = CUtility.TryGetInt(doorPattern, "frameProfileType", 0);
        // Half the difference between lot and leaf size on each axis; e.g. lot (0.9, 2.1) and leaf
        // (0.8, 2.0) give (0.05, 0.05). It is passed by ref to the spline parser below, which may
        // change it.
        frameProfileSize = new Vector2(Mathf.Abs(doorLot.size.x - polotnoSize.x) * 0.5f, Mathf.Abs(doorLot.size.y - polotnoSize.y) * 0.5f);
        //проверка/инициализация профиля
        List<Vector2> profileSplineOpened = null;
        // Without a frame, frameSize 0 sizes the leaf to the opening minus only the small gaps.
        if (disableFrameBuild)
        {
            //отступ пола нулевой
            frameSize = 0;
        }
        else
        {
            if (frameProfileType == 1)
            {
                // Invariant culture keeps '.' as the decimal separator so the ',' and '|'
                // separators still parse; two coordinates take wallWidth - doorShift and
                // wallWidth.
                frameProfilString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "0.0,-0.002|0.0,-0.04|0.002,-0.042|0.0133,-0.042|0.0135,-0.044|0.0135,-{0}|0.0133,-{1}|-0.0315,-{0}|-0.0315,-0.002",
                    wallWidth - doorShift,
                    wallWidth);
            }

            Vector2 from = Vector2.zero;
            Vector2 to = Vector2.zero;
            // The parser fills from and to; the absolute x of from becomes frameSize, the inset
            // used for the frame contour and the leaf size.
            profileSplineOpened = UFWallsSolid.GetSplineFromString(frameProfilString, ref frameProfileSize, ref from, ref to);

            //отступ пола из минимального(любого) от направляющей профиля рамы
            frameSize = Mathf.Abs(from.x);
        }

        // A doorstep raises the frame bottom by frameSize and removes the gap under the leaf.
        if (addDoorstep)
        {
            doorStepShift = frameSize;
            ventShift = 0.0f;
        }

        // An opening of magnitude 0.1 or less counts as absent. Example: opening (0.9, 2.1),
        // frameSize 0.017, doorShift 0.002, ventShift 0.01, no doorstep: width 0.9 - 0.038 =
        // 0.862, height 2.1 - 0.017 - 0.002 - 0.01 = 2.071.
        if (holeSize.magnitude > 0.1f)
        {
            //расчет размера полотна из размера проема и доборов
            polotnoSize.x = holeSize.x - (frameSize + doorShift) * 2.0f;
            // With a doorstep the same opening gives 2.1 - 0.017 - 0.002 - 0 - 0.017 - 0.002 =
            // 2.062, since the step adds its own doorShift gap.
            polotnoSize.y = holeSize.y - frameSize - doorShift - ventShift - doorStepShift - (addDoorstep ? doorShift : 0);
        }
        else
        {
            // holeSize then takes all three leaf components, z included.
            holeSize = polotnoSize;
        }

        //рут полотна
        leafRoot = new GameObject("RootLeaf");
        leafRoot.transform.parent = doorFrame.transform;
        // The child below adds back the same x offset, so with no rotation the leaf centre lands
        // at frame x 0 and leafRoot's origin lies pivot x plus half the leaf width to one side of
        // it.
        leafRoot.transform.localPosition = new Vector3(-(pivot2v.x + polotnoSize.x * 0.5f), 0, pivot2v.y + frameProfileSize.y * 0.5f);

        GameObject leafCenter = new GameObject("dum_leaf");
        leafCenter.transform.parent = leafRoot.transform;
        // Its y is the opening bottom plus the gaps under the leaf; e.g. a 2.1 opening without a
        // doorstep gives -1.05 + 0.01 = -1.04. Its z steps back by pivot y and the leaf thickness.
        leafCenter.transform.localPosition = new Vector3(pivot2v.x + polotnoSize.x * 0.5f, -holeSize.y * 0.5f + ventShift + doorStepShift + (addDoorstep ? doorShift : 0), -pivot2v.y - polotnoSize.z);

        //мешка встройки
        List<List<Vector3>> colors = null;
        Mesh frameMesh = null;
        //если доборная рамка не строится, польностью отступим ее ширину
        float frameD = 0.0f;
        if (!disableFrameBuild)
		{
			// The frame contour lies at half the profile height in z; without a frame frameD stays
			// 0.
			frameD = frameProfileSize.y * 0.5f;
			//вертекс элемент рамы
			frameSpline = new List<Vector3>();
			// Open contour of four points, right bottom, right top, left top, left bottom, inset
			// by frameSize at the sides and top and raised by doorStepShift at the bottom, so no
			// frame runs across the floor.
			frameSpline.Add(new Vector3(holeSize.x * 0.5f - frameSize, -holeSize.y * 0.5f + doorStepShift, frameD));
			frameSpline.Add(new Vector3(holeSize.x * 0.5f - frameSize, holeSize.y * 0.5f - frameSize, frameD));
			frameSpline.Add(new Vector3(-holeSize.x * 0.5f + frameSize, holeSize.y * 0.5f - frameSize, frameD));
			frameSpline.Add(new Vector3(-holeSize.x * 0.5f + frameSize, -holeSize.y * 0.5f + doorStepShift, frameD));

			//генерация мешки элемента
			frameMesh = GUtilities.BuildContourElementByPoints(frameSpline, profileSplineOpened, doorFrame.transform.forward, false, null, ref colors, addDoorstep, false, false, false, true);

			// The frame mesh goes on doorFrame itself, so the door root's renderer is the one
			// registered later as "door_frame".
			doorFrame.AddComponent<MeshFilter>().sharedMesh = frameMesh;
			//материал по умолчанию
			MaterialBrokerStatic.SetSharedMaterialContainer(doorFrame.AddComponent<MeshRenderer>(), MaterialsManager.GenerateMaterialFromProps());
			//добавляем колайдер
			doorFrame.AddComponent<MeshCollider>();
		}
		else
		{
            // Without a frame an empty marker is placed at the leaf centre's world pose instead.
            GameObject dumFrame = new GameObject("dum_frame");
            dumFrame.transform.parent = doorFrame.transform;
            dumFrame.transform.position = leafCenter.transform.position;
            dumFrame.transform.rotation = leafCenter.transform.rotation;
        }
        
        //доустановим хинт
        doorFrame.AddComponent<ShowHintClickMe>();

        //расчет платбанда
        UpdatePlatband();

        //расчитаем отрезки стен сверху от проемов
        frameD = -(wallWidth - frameProfileSize.y) * 0.5f;

        // Full opening rectangle without insets at z = -(wallWidth - frameProfileSize.y) / 2; e.g.
        // wall 0.1 and profile y 0.04 give z -0.03. It is public for use outside this class.
        cutoutSpline = new List<Vector3>();
        cutoutSpline.Add(new Vector3(holeSize.x * 0.5f, -holeSize.y * 0.5f, frameD));
        cutoutSpline.Add(new Vector3(holeSize.x * 0.5f, holeSize.y * 0.5f, frameD));
        cutoutSpline.Add(new Vector3(-holeSize.x * 0.5f, holeSize.y * 0.5f, frameD));
        cutoutSpline.Add(new Vector3(-holeSize.x * 0.5f, -holeSize.y * 0.5f, frameD));

        //если холлоборд, то обработка
        if (addHoleborder && frameProfileType == 0 && !disableFrameBuild)
        {
            //если доборка есть, borderFrame соответсвует ей
            frameD = -frameProfileSize.y * 0.5f;
            //расчет вертексового сплайна
            holeborderSpline = new List<Vector3>();
            // Same inset outline as the frame, but the bottom points stay at the opening bottom
            // even with a doorstep.
            holeborderSpline.Add(new Vector3(holeSize.x * 0.5f - frameSize, -holeSize.y * 0.5f, frameD));
            holeborderSpline.Add(new Vector3(holeSize.x * 0.5f - frameSize, holeSize.y * 0.5f - frameSize, frameD));
            holeborderSpline.Add(new Vector3(-holeSize.x * 0.5f + frameSize, holeSize.y * 0.5f - frameSize, frameD));
            holeborderSpline.Add(new Vector3(-holeSize.x * 0.5f + frameSize, -holeSize.y * 0.5f, frameD));

            // Rectangular section holeborderSize wide and as deep as the wall minus the profile
            // height; e.g. 0.1 - 0.04 = 0.06.
            List<Vector2> holeborderProfileSpline = new List<Vector2>();
            holeborderProfileSpline.Add(new Vector2( -holeborderSize, 0));
            holeborderProfileSpline.Add(new Vector2(0, 0));
            //усправляем согласно расчетного размера зазора рамы
            holeborderProfileSpline.Add(new Vector2(0, -(wallWidth - frameProfileSize.y)));
            holeborderProfileSpline.Add(new Vector2(-holeborderSize, -(wallWidth - frameProfileSize.y)));

            //генерим мешку
            colors = null;
            // colors is reset first because the frame mesh call filled it by ref.
            frameMesh = GUtilities.BuildContourElementByPoints(holeborderSpline, holeborderProfileSpline, doorFrame.transform.forward, false, null, ref colors, false, true);

            //создаем элемент
            holeborder = new GameObject("Holeborder");
            holeborder.transform.parent = doorFrame.transform;
            holeborder.transform.localPosition = Vector3.zero;
            holeborder.AddComponent<MeshFilter>().sharedMesh = frameMesh;
            //материал по умолчанию
            MaterialBrokerStatic.SetSharedMaterialContainer(holeborder.AddComponent<MeshRenderer>(), MaterialsManager.GenerateMaterialFromProps());
            //добавляем колайдер
            holeborder.AddComponent<MeshCollider>();
            //доустановим хинт
            ShowHintClickMe showHintClickMe = holeborder.AddComponent<ShowHintClickMe>();
            // Clicks on the holeborder show the hint for the door root.
            showHintClickMe.forGO = doorFrame;

            // Registers the holeborder renderer with the material setter under id
            // "door_holeborder" as a door surface.
            MeshMatConfig conf = new MeshMatConfig();
            conf.caption = LanguageManager.GetTranslateWord("91_colholeborder");
            conf.id = "door_holeborder";
            conf.subId = conf.id;
            conf.matIndx = 0;
            conf.mr = holeborder.GetComponent<Renderer>() as MeshRenderer;
            conf.typeOfMat = MaterialType.DoorSurface;
            matSetter.confs.Add(conf);
        }

        //добавляем конфигуратору профиль рамы
        MeshMatConfig configF = new MeshMatConfig();
        configF.caption = LanguageManager.GetTranslateWord("Рама");
        configF.id = "door_frame";
        configF.subId = configF.id;
        configF.matIndx = 0;
        configF.mr = doorFrame.GetComponent<Renderer>() as MeshRenderer;
        configF.typeOfMat = MaterialType.DoorSurface;
        matSetter.confs.Add(configF);
    }
    
    /// <summary>
    /// The platbandType parameter hides the field of the same name. Both trim sides use the same
    /// profile string, which the platband manager gets by ref and may rewrite.
    /// </summary>
    public void RebuildPlatbandMesh(int platbandType, string _platbandProfile)
    {
        //если задан новый разрез - ресетнем
        if (!string.IsNullOrEmpty(_platbandProfile))
        {
            // An empty argument keeps the profile stored by an earlier call.
            platbandProfile = _platbandProfile;
        }

        Vector2 platbandProfileParams = Vector2.zero;
        UFWallsSolid.GetSplineFromString(platbandProfile, ref platbandProfileParams);
        // A positive width from the profile goes through the platbandLineWidth setter, so it is
        // stored with the hole correction applied.
        if (platbandProfileParams.x > 0)
            platbandLineWidth = platbandProfileParams.x;

        GameObject frontPlatbandHolder = null;
        // A side is built only if UpdatePlatband made its contour; front trim faces forward, back
        // trim faces -forward.
        if (platbandFrontSpline != null)
        {
            //сгенерили только сетку платбанда
            frontPlatbandHolder = PlatbandManager.CreateDefaultPlatband(platbandFrontSpline, Vector3.zero, Vector3.forward, platbandType, false, ref platbandProfile);
        }

        GameObject backPlatbandHolder = null;
        if (platbandBackSpline != null)
        {
            //сгенерили только сетку платбанда
            backPlatbandHolder = PlatbandManager.CreateDefaultPlatband(platbandBackSpline, Vector3.zero, -Vector3.forward, platbandType, false, ref platbandProfile);
        }

        //если есть платбанды - сомбинируем их в коммон платбанд из двух сиблингов
        List<GameObject> platband = new List<GameObject>();
        if (frontPlatbandHolder != null)
            platband.Add(frontPlatbandHolder);
        if (backPlatbandHolder != null)
            platband.Add(backPlatbandHolder);

        // Skipped when neither side exists, leaving any earlier commPlatband as it is.
        if (platband.Count > 0)
        {
            // The first build creates the combined object at the frame's origin with a collider, a
            // hint and a wall-type material entry; this needs the MaterialSetter that Build adds.
            if (commPlatband == null)
            {
                //делаем commPlatband дочкой doorFrame
                commPlatband = UFWallsSolid.CombineSimpleGOSToFirst(platband, "Platband" + BakeSufixes.ScaleInLightmap(2.0f));
                commPlatband.transform.parent = doorFrame.transform;
                commPlatband.transform.localPosition = Vector3.zero;
                commPlatband.transform.localRotation = Quaternion.identity;

                commPlatband.AddComponent<MeshCollider>();
                //доустановим хинт
                ShowHintClickMe showHintClickMe = commPlatband.AddComponent<ShowHintClickMe>();
                showHintClickMe.forGO = doorFrame;

                MeshMatConfig configPlatband = new MeshMatConfig();
                configPlatband.caption = LanguageManager.GetTranslateWord("90_colplatband");
                configPlatband.id = "platband";
                configPlatband.subId = "platband";
                configPlatband.matIndx = 0;
                configPlatband.mr = commPlatband.GetComponent<Renderer>() as MeshRenderer;
                configPlatband.typeOfMat = MaterialType.MaterialWall;
                doorFrame.GetComponent<MaterialSetter>().confs.Add(configPlatband);

            }
            else
            {
                // Later builds combine into a temporary object and move only its mesh into the
                // existing filter and collider, so the material entry and hint from the first
                // build keep working.
                GameObject combined = UFWallsSolid.CombineSimpleGOSToFirst(platband, "");
                MeshFilter srcMF = combined.GetComponent<MeshFilter>();
                MeshFilter dstMF = commPlatband.GetComponent<MeshFilter>();
                Mesh dstOldMesh = dstMF.sharedMesh;
                dstMF.sharedMesh = srcMF.sharedMesh;
                commPlatband.GetComponent<MeshCollider>().sharedMesh = srcMF.sharedMesh;
                // The replaced mesh and the temporary object are destroyed so rebuilds do not pile
                // them up; Unity defers Destroy to the end of the frame.
                UnityEngine.Object.Destroy(dstOldMesh);
                UnityEngine.Object.Destroy(combined);
            }
        }

        //чистим дамми
        if (dumPlatbandBack != null)
        {
            // Iterating the children while destroying them works because Destroy is deferred.
            foreach (Transform childTransform in dumPlatbandBack.transform)
            {
                UnityEngine.Object.Destroy(childTransform.gameObject);
            }
        }

        if (dumPlatbandFront != null)
        {
            foreach (Transform childTransform in dumPlatbandFront.transform)
            {
                UnityEngine.Object.Destroy(childTransform.gameObject);
            }
        }
    }

    //обновление платбанда
    public void UpdatePlatband()
    {
        // вычисляем размер панели - ВНИМАНИЕ, это должно соответствовать результатам бейкингов
        this.platbandSize = new Vector2(polotnoSize.x + 0.010f, polotnoSize.y);
        // Trim sizes add 0.010 to the leaf width, and to the height only for the hole size; e.g.
        // leaf 0.862 × 2.071 gives panel 0.872 × 2.071 and hole 0.872 × 2.081.
        this.platbandHoleSize = new Vector2(polotnoSize.x + 0.010f, polotnoSize.y + 0.010f);
        //смещение по X глубины отступа
        float shiftX = polotnoSize.x * 0.5f + platbandShift;
        // shiftX is half the leaf width plus platbandShift: 0.431 + 0.005 = 0.436 for that leaf.
        float shiftZ = frameProfileSize.y * 0.5f;

        // The front contour runs left bottom, left top, right top, right bottom at the frame's z;
        // its top is frameSize below the opening top, raised by platbandShift.
        if (platbandLocation != PlatbandLocationType.SingleBackSide)
        {
            platbandFrontSpline = new List<Vector3>();
            platbandFrontSpline.Add(new Vector3(-shiftX, -holeSize.y * 0.5f, shiftZ));
            platbandFrontSpline.Add(new Vector3(-shiftX, holeSize.y * 0.5f - frameSize + platbandShift, shiftZ));
            platbandFrontSpline.Add(new Vector3(shiftX, holeSize.y * 0.5f - frameSize + platbandShift, shiftZ));
            platbandFrontSpline.Add(new Vector3(shiftX, -holeSize.y * 0.5f, shiftZ));
        }

        //vtx-spline
        if (platbandLocation != PlatbandLocationType.SingleFrontSide)
        {
            // The back contour lies at -wallWidth plus half the profile height and runs right to
            // left, mirroring the front order.
            shiftZ = -wallWidth + frameProfileSize.y * 0.5f;
            platbandBackSpline = new List<Vector3>();
            platbandBackSpline.Add(new Vector3(shiftX, -holeSize.y * 0.5f, shiftZ));
            platbandBackSpline.Add(new Vector3(shiftX, holeSize.y * 0.5f - frameSize + platbandShift, shiftZ));
            platbandBackSpline.Add(new Vector3(-shiftX, holeSize.y * 0.5f - frameSize + platbandShift, shiftZ));
            platbandBackSpline.Add(new Vector3(-shiftX, -holeSize.y * 0.5f, shiftZ));
        }

        //строим платбанд
        if (addPlatband)
        {
            // Only with the AddPlatband modifier; otherwise the contours are kept for a later
            // RebuildPlatbandMesh call.
            RebuildPlatbandMesh(platbandType, platbandProfile);
        }

        //корректировка позиций родителя
        if (dumPlatbandFront == null && platbandLocation != PlatbandLocationType.SingleBackSide)
        {
            // Dummies are made once and only for the sides in use; the front one is turned 180°
            // about Y.
            dumPlatbandFront = new GameObject("dum_platband_mz");
            dumPlatbandFront.transform.parent = doorFrame.transform;
            dumPlatbandFront.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
        }
        if (dumPlatbandBack == null && platbandLocation != PlatbandLocationType.SingleFrontSide)
        {
            dumPlatbandBack = new GameObject("dum_platband");
            dumPlatbandBack.transform.parent = doorFrame.transform;
            dumPlatbandBack.transform.localRotation = Quaternion.identity;
        }
        //calculate positions
        if (dumPlatbandBack != null)
        {
            // Both sit at the opening bottom; e.g. wall 0.1, profile y 0.04, opening 2.1: back
            // dummy at (0, -1.05, 0.02), front dummy at (0, -1.05, -0.08).
            dumPlatbandBack.transform.localPosition = new Vector3(0, -holeSize.y * 0.5f, frameProfileSize.y * 0.5f);
        }
        if (dumPlatbandFront != null)
        {
            dumPlatbandFront.transform.localPosition = new Vector3(0, -holeSize.y * 0.5f, -wallWidth + frameProfileSize.y * 0.5f);
        }
    }
}
