using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

using ModelsEngine.Converter;


/// <summary>
/// Каталоговый объект 
/// </summary>
[Serializable]
public class Lot
{    
    #region ISearchedObject implementation

    string myCaptionID = "";
    public string id = string.Empty;

    public string clientsId = string.Empty;
    public string brandsId;

    /// <summary>
    /// Внутренний id. Для справки
    /// </summary>
    public string import_internal_id = string.Empty;

    /// <summary>
    /// Для получения свойств и заполнения полей для поиска. 
    /// </summary>
    public string props = string.Empty;

    /// <summary>
    /// Артикул
    /// </summary>
    public string article;
    /// <summary>
    /// Описание
    /// </summary>
    public string description;

    /// <summary>
    /// Ссылка на внешнюю страницу магазина
    /// </summary>
    public string storeUrl = string.Empty;

    /// <summary>
    /// URL к превью изображению
    /// </summary>
    public string previewImageURL = string.Empty;

    /// <summary>
    /// 3D-модификаторы и URL к файлу 3D-модели
    /// </summary>
    public string modifiers3D = string.Empty;
    public string unity3dURL = string.Empty;
    public string sourceFileURL = string.Empty;
    public string sourceFileURLMd5 = string.Empty;

    // #DS
    public string sourceLotId = string.Empty;
    public string customCategoryId = string.Empty;
    public string fileModel = string.Empty;
    public string fileQuickModel = string.Empty;
    public string fileQuickModelmd5 = string.Empty;

    private string planImageURLPrev;
    private string previewPrev;
    private string unity3dURLPrev;

    public string tags = string.Empty;

    public string ownership;
    public bool showOwnerInfo;

    public long lastModified;

    private string planImUrlLocal = string.Empty;
    public string preview = string.Empty;

    public string unity3dURLmd5 = string.Empty;
    public byte[] unity3dBytes = null;

    #if !UNITY_WEBGL || UNITY_EDITOR
    public MultipartFormFileSection previewForUploadFile = null;
    #endif

    /// <summary>
    /// Используется при сохранении в проект. 
    /// </summary>
    private Hashtable hModifiers;

    public const string MOD_FloorAndWallOffsetSize = "FloorAndWallOffsetSize";
    public const string MOD_PlinthData = "PlinthData";
    public const string MOD_AllowBuildInPlinth = "AllowBuildInPlinth";

    public string importStatus = string.Empty;
    public string importDescription = string.Empty;

    public Action<bool, bool> OnLotChange;
    public Action OnLotDelete;

    /// <summary>
    /// айдишники наборов в случае составного предмета
    /// </summary>
    public string[] unitsIds;

    /// <summary>
    /// "Использовать только наборы"
    /// </summary>
    public bool useOnlySets;

    public bool flipOnPlanByX;
    public bool flipOnPlanByY;

    public float price;

    public int[] replacements;
    public List<string> categories;

    public List<string> filters = new List<string>();
    public CatalogType groupType = CatalogType.Furniture;
    public CatalogType rootType = CatalogType.Object3D;


    public bool shared;
    public bool copied; // origin -> copy
    /// <summary>
    /// Опубликовано / На публикации
    /// </summary>
    public bool shareVerified;
    public int shareRejectedReasonId = 0;

    public PublishType PublishStatus
    {
        get
        {
            if (shared) // моя библка
            {
                if (shareRejectedReasonId > 0) return PublishType.Rejected;
                if (shareVerified) return PublishType.Published;
                return PublishType.InProcess;
            }
            if (shareVerified) return PublishType.UnPublished;
            return PublishType.None;
        }
    }

    public bool setsSetuped;
    public List<SetItem> sets;
    public bool buildAfterWalls;
    public bool isScalable;
    public bool isMyLot = false;

    /// <summary>
    /// Тип лота в каталоге
    /// </summary>
    public CatalogType type
    {
        get
        {
            switch (groupType)
            {
                case CatalogType.Material:
                case CatalogType.MaterialFloor:
                case CatalogType.MaterialWall:
                case CatalogType.MaterialCeil:
                case CatalogType.MaterialRoof:
                case CatalogType.MaterialGround:
                case CatalogType.MaterialFurniture:
                    return CatalogType.Material;
                case CatalogType.Furniture:
                case CatalogType.FurnitureElectric:
                case CatalogType.FurnitureSanitaryEngineering:
                    return CatalogType.Furniture;
                default:
                    return groupType;
            }
        }
        set
        {
            groupType = value;
        }
    }

    public bool CanBeDroped
    {
        get
        {
            if (ImportDoneError) return false;
            if (type == CatalogType.Furniture || type == CatalogType.Material || type == CatalogType.PlanElements || type == CatalogType.Light)
                return true;
            return false;
        }
    }

    public string caption
    {
        get
        {
            return myCaptionID;
        }
        set
        {
            myCaptionID = value;
        }
    }

    public string ArticleFabricatorSufix
    {
        get
        {
            string res = null;
            if (!string.IsNullOrEmpty(article))
            {
                res = article;
                if (!string.IsNullOrEmpty(fabricator?.name))
                    res = $"{res} / {fabricator.name}";
            }
            else
                res = fabricator?.name;
            return res;
        }
    }

    public string SvgUrl
    {
        get
        {
            if (string.IsNullOrEmpty(planImageURL) || !planImageURL.Contains(".svg"))
            {
                if (!unity3dURL.Contains(".svg"))
                    return string.Empty; ;
                return unity3dURL;
            }
            return planImageURL;
        }
    }

    public string SvgUrlMd5
    {
        get
        {
            if (!unity3dURL.Contains(".svg"))
                return string.Empty;
            return unity3dURLmd5;
        }
    }

    public bool IsSvg
    {
        get
        {
            return !string.IsNullOrEmpty(SvgUrl);
        }
    }

    /// <summary>
    /// Подпись статуса импорта
    /// </summary>
    public string ImportStatusCaption
    {
        get
        {
            return ProjectInicializator.LotStatusFromServerImportStatus(importStatus);
        }
        set
        {
            importStatus = value;
        }
    }

    public bool ImportDone
    {
        get
        {
            if (groupType == CatalogType.Favorites)
                return true;
            if (TaskStatus == RenderTaskStatus.None)
                if (!string.IsNullOrEmpty(unity3dURL))
                    return true;
            return TaskStatus == RenderTaskStatus.Complete || TaskStatus == RenderTaskStatus.Fail || TaskStatus == RenderTaskStatus.Reject;
        }
    }

    public bool ImportDoneError
    {
        get
        {
            return TaskStatus == RenderTaskStatus.Fail || TaskStatus == RenderTaskStatus.Reject;
        }
    }

    private bool InQuickImport
    {
        get
        {
            return string.IsNullOrEmpty(fileModel) && !string.IsNullOrEmpty(fileQuickModel);
        }
    }

    public RenderTaskStatus TaskStatus 
    {
        get
        {
            if (InQuickImport)
                return RenderTaskStatus.InQuickImport;

            switch (importStatus)
            {
                case "process":
                    return RenderTaskStatus.InProcess;
                case "cancel":
                    return RenderTaskStatus.Cancel;
                case "reject":
                    return RenderTaskStatus.Reject;
                case "fail":
                    return RenderTaskStatus.Fail;
                case "close":
                case "complete":
                    return RenderTaskStatus.Complete;
                case "queue":
                case "reset":
                case "waiting":
                    return RenderTaskStatus.Waiting;
            }
            return RenderTaskStatus.None;
        }
    }
    public void MarStatusInQueue()
    {
        importStatus = "queue";
        CallChangeCallback();
    }


    public bool IsInProcess
    {
        get
        {
           return TaskStatus==RenderTaskStatus.InProcess || TaskStatus==RenderTaskStatus.Waiting;
        }
    }

    public bool scaleByZin2DView = true;

    public float scaleFactor = 1f;

    /// <summary>
    /// Размер 3D модели
    /// </summary>
    public Vector3 size = Vector3.one;

    public Vector3 GetRealLotGOSize
    {
        get
        {
            return size;
        }
    }

    /// <summary>
    /// Цвет при наложении объекта
    /// </summary>
    public Color color = Color.white;

    public bool InFav
    {
        get
        {
            if (groupType == CatalogType.Favorites && string.IsNullOrEmpty(customCategoryId))
                return true;
            return UGlobalParameters.CurrentUser.Library.HasInFavorites(this);
        }
    }

    public bool viewOnly
    {
        get
        {
            return _viewOnly;
        }
        set
        {
            bool change = _viewOnly != value;
            _viewOnly = value;
            if (change)
            {
                OnLotChange?.Invoke(false, false);
            }
        }
    }

    public bool IsEditableModel
    {
        get
        {
            return isMyLot
                && (type == CatalogType.Furniture )
                && (TaskStatus == RenderTaskStatus.Complete
                || ((TaskStatus == RenderTaskStatus.Fail || TaskStatus == RenderTaskStatus.Cancel || TaskStatus == RenderTaskStatus.None) && !string.IsNullOrEmpty(unity3dURL)));
        }
    }

    private bool _viewOnly = false;

    #endregion //ISearchedObject implementation


    /// <summary>
    /// Spetial for material library
    /// </summary>
    public MaterialType[] surfaces;

    public List<MapChannel> MapChannels { get; private set; } = new List<MapChannel>() {
        new MapChannel() { fieldBase = "SpecularColor", macros = "SPECULARCOLOR" },
        new MapChannel() { fieldBase = "Roughness", macros = "ROUGHNESS" },
        new MapChannel() { fieldBase = "Normalmap", macros = "NORMALMAP", defaultValue = "0" },
        new MapChannel() { fieldBase = "Bump", macros = "BUMP", defaultValue = "0" },
        new MapChannel() { fieldBase = "Displacement", macros = "DISPLACEMENT", defaultValue = "0" },
        new MapChannel() { fieldBase = "ReflectGlossiness", macros = "REFLECTGLOSSINESS", defaultValue = "1" },
        new MapChannel() { fieldBase = "RefractGlossiness", macros = "REFRACTGLOSSINESS", defaultValue = "1" },
        new MapChannel() { fieldBase = "Reflection", macros = "REFLECTION", defaultValue = "AColor(0, 0, 0, 1)" },
        new MapChannel() { fieldBase = "Refraction", macros = "REFRACTION", defaultValue = "AColor(0, 0, 0, 1)" },
        new MapChannel() { fieldBase    = "Opacity", macros = "OPACITY", defaultValue = "1" },
    };
    public string specularImageUrl { get => GetChannelUrl("fileSpecularColor"); }
    public string roughnessImageUrl { get => GetChannelUrl("fileRoughness"); }
    public string normalmapImageUrl { get => GetChannelUrl("fileNormalmap"); }
    public string bumpImageUrl { get => GetChannelUrl("fileBump"); }
    public string displacementImageUrl { get => GetChannelUrl("fileDisplacement"); }

    [HideInInspector]
    public byte[] specularBuff { get => GetChannelData("fileSpecularColor");  }
    public byte[] roughnessBuff { get => GetChannelData("fileRoughness"); }
    public byte[] normalmapBuff { get => GetChannelData("fileNormalmap"); }
    public byte[] bumpBuff { get => GetChannelData("fileBump"); }
    public byte[] displacementBuff { get => GetChannelData("fileDisplacement"); }

    private string GetChannelUrl(string fieldName)
    {
        foreach (var map in MapChannels)
        {
            if (map.fieldFileName.Equals(fieldName))
                return map.url;
        }
        return null;
    }

    private byte[] GetChannelData(string fieldName)
    {
        foreach (var map in MapChannels)
        {
            if (map.fieldFileName.Equals(fieldName))
                return map.data;
        }
        return null;
    }

    #region only recive
    /// <summary>
    /// URL изображения для плана
    /// </summary>
    public string planImageURL
    {
        get
        {
            return planImUrlLocal;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
                planImUrlLocal = FUtilities.GetImageSize(value, 1024, 1024);
            else planImUrlLocal = value;
        }
    }

    public string MaterialTypeOldAlias { get => import_internal_id; }
    public string MaterialTypeAlias { get => id; }

    public Lot SourceLot { get; private set; }
    #endregion
    public Fabricator fabricator { get; set; }
    public PlanObjectType typeOnPlan;
    public string planViewFormula;

    /// <summary>
    /// Источник текстуры.
    /// </summary>
    public Texture previewImage;
    public Texture sourceTexture;


    #region UI
    [NonSerialized] public ModelsEngine.Model sourceGO;
    public GameObject planeGO;

    private Dictionary<int, Texture> previews = new Dictionary<int, Texture>();
    #endregion

    /// <summary>
    /// Смещение превью от поверхности ( для предметов на стенах)
    /// </summary>
    public float offset;

    /// <summary>
    /// Базовый конструктор
    /// </summary>
    public Lot()
    {}

    public Lot(Hashtable hLot)
    {
        UpdateFrom(hLot, false, false);
    }

    public Lot(Lot _l)
    {
        buildAfterWalls = _l.buildAfterWalls;
        filters = _l.filters;
        color = _l.color;
        id = _l.id;
        isMyLot = _l.isMyLot;
        isScalable = _l.isScalable;
        sourceLotId = _l.sourceLotId;
        SetModifiers(_l.hModifiers?.Clone() as Hashtable);
        modifiers3D = _l.modifiers3D;
        myCaptionID = _l.myCaptionID;
        offset = _l.offset;
        planeGO = _l.planeGO;
        previewImage = _l.previewImage;
        previewImageURL = _l.previewImageURL;
        preview = _l.preview;
        props = _l.props;
        scaleByZin2DView = _l.scaleByZin2DView;
        sets = _l.sets;
        size = _l.size;
        sourceGO = _l.sourceGO;
        unity3dURL = _l.unity3dURL;
        unity3dURLmd5 = _l.unity3dURLmd5;
        sourceTexture = _l.sourceTexture;
        planImageURL = _l.planImageURL;

        fileModel = _l.fileModel;

        sourceFileURL = _l.sourceFileURL;
        sourceFileURLMd5 = _l.sourceFileURLMd5;
        renderFileURL = _l.renderFileURL;
        renderFileURLMd5 = _l.renderFileURLMd5;

        surfaces = _l.surfaces;
        tags = _l.tags;
        typeOnPlan = _l.typeOnPlan;

        // #DS_DATABASE
        brandsId = _l.brandsId;
        description = _l.description;
        article = _l.article;
        type = _l.type;
    }

    public override string ToString()
    {
        return string.Format("Lot {0}[{1}] type {2}, size {3}, sets count {4}\nSource tex: {5}\nplan image url: {6}\ncolor: {7}",
            caption, id, type, size.ToString("f3"), sets == null ? "Null": sets.Count.ToString(), sourceTexture, planImageURL, color);
    }

    /// <summary>
    /// Обновит поля
    /// </summary>
    /// <param name="hLot"></param>
    public void UpdateFrom(Hashtable hLot, bool callChangeCallback = true, bool clearPSTextures = false)
    {
        long newLastModified = CUtility.TryGetLong(hLot, "lastModified", 0);
        importStatus = CUtility.TryGetString(hLot, "import_status", "");
        if (newLastModified == lastModified)
        {
            return;
        }

        lastModified = newLastModified;

        if(clearPSTextures)
        {
            ClearPreviews();
            ClearSourceTexture();
        }

        #region parameters 2 view
        id = CUtility.TryGetValue(hLot, "id", "0").ToString();
        ownership = CUtility.TryGetString(hLot, "ownership", "");
        showOwnerInfo = CUtility.TryGetBool(hLot, "showOwnerInfo", false);
        clientsId = CUtility.TryGetValue(hLot, "clients_id", "0").ToString();
        article = CUtility.TryGetValue(hLot, "article", "").ToString();
        importDescription = CUtility.TryGetString(hLot, "import_error", "");
        storeUrl = CUtility.TryGetString(hLot, "storeUrl", "");
        // #DS_DATABASE
        planViewFormula = CUtility.TryGetString(hLot, "formula", "");

        copied = CUtility.TryGetInt(hLot, "parent_id", 0) != 0;
        shareVerified = CUtility.TryGetBool(hLot, "share_verified", false);
        shareRejectedReasonId = CUtility.TryGetInt(hLot, "share_rejected_reason", 0);

        #region for brand names
        if (!string.IsNullOrEmpty(ProfileManager.StoreId))
        {
            Hashtable articles = CUtility.TryGetHash(hLot, "articles");
            if (articles != null)
            {
                if (articles.ContainsKey(ProfileManager.StoreId))
                {
                    article = articles[ProfileManager.StoreId].ToString();
                }
            }
        }
        #endregion

        price = CUtility.TryGetFloat(hLot, "price", 0);

        #region # name 
        caption = description = CUtility.TryGetValue(hLot, "caption", string.Empty).ToString();
        #endregion

        #region Filters
        object objFilters = CUtility.TryGetValue(hLot, "filters");
        if (objFilters != null)
        {
            if (objFilters is ArrayList)
            {
                ArrayList af = objFilters as ArrayList;
                for (int j = 0; j < af.Count; j++)
                    filters.Add(af[j].ToString());
            }
            else if (!string.IsNullOrEmpty(objFilters.ToString()))
            {
                string[] sFilt = objFilters.ToString().Split(',');
                if (sFilt != null)
                {
                    for (int k = 0; k < sFilt.Length; k++)
                    {
                        filters.Add(sFilt[k]);
                    }
                }
            }

            List<string> relatedFilters = FiltersManager.GetRelatedFiltersFor(filters);
            if (relatedFilters != null)
                filters.AddRange(relatedFilters);

        }

        #endregion

        #region replacement
        ArrayList alRepl = CUtility.TryGetArray(hLot, "replacements");
        if (alRepl != null && alRepl.Count > 0)
        {
            List<int> listrRepl = new List<int>();
            for (int j = 0; j < alRepl.Count; j++)
            {
                int itemRepl = 0;
                if (int.TryParse(alRepl[j].ToString(), out itemRepl))
                    listrRepl.Add(itemRepl);
            }
            replacements = listrRepl.ToArray();
        }
        #endregion

        #region category
        ArrayList alCat = CUtility.TryGetArray(hLot, "categories");
        if (alCat != null && alCat.Count > 0)
        {
            categories = new List<string>();
            for (int j = 0; j < alCat.Count; j++)
                categories.Add(alCat[j].ToString());
        }
        #endregion

        #region Type
        string sType = CUtility.TryGetValue(hLot, "type", CatalogType.Object3D.ToString()).ToString();
        if (sType.Equals("object") || sType.Equals("material"))
        {
            if (sType.Equals("object"))
                rootType = CatalogType.Object3D;
            else rootType = CatalogType.Material;

            string strGroupLot = CUtility.TryGetValue(hLot, "lotGroup", CatalogType.Furniture.ToString()).ToString();
            try
            {
                type = (CatalogType)Enum.Parse(typeof(CatalogType), strGroupLot);
            }
            catch (Exception e)
            {
                
                UnityEngine.Debug.LogWarningFormat("lot: {0} err: {1}", id, e.Message);
                type = CatalogType.Furniture;
            }
        }
        else
        {
            try
            {
                if (!string.IsNullOrEmpty(sType))
                    type = (CatalogType)Enum.Parse(typeof(CatalogType), sType);
                else
                {
                    type = CatalogType.None;
                    UnityEngine.Debug.LogWarning("Type of lot is null! " + id);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning(e.Message);
                type = CatalogType.Object3D;
            }
            rootType = CatalogObjectStatic.RootCatalogType(type);
        }

        try
        {
            typeOnPlan = (PlanObjectType)Enum.Parse(typeof(PlanObjectType), CUtility.TryGetValue(hLot, "typeOnPlan", "None") as string);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning(string.Format("TypeOnPlan({1}) parse error: {0}", e.Message, CUtility.TryGetValue(hLot, "typeOnPlan", "None")));
            typeOnPlan = PlanObjectType.None;
        }

        #endregion Type

        tags = (string)hLot["tags"];
        brandsId = CUtility.TryGetValue(hLot, "brandsId", 0f).ToString();
        description = CUtility.TryGetValue(hLot, "description", string.Empty).ToString();
        fabricator = FabricatorManager.GetFabricator(brandsId);
        flipOnPlanByX = CUtility.TryGetBool(hLot, "flipOnPlanByX", false);
        flipOnPlanByY = CUtility.TryGetBool(hLot, "flipOnPlanByY", false);

        #region surfaces
        if (!string.IsNullOrEmpty((string)hLot["surfaces"]))
        {
            string[] surf = ((string)hLot["surfaces"]).Split(';');
            surfaces = new MaterialType[surf.Length];

            for (int j = 0; j < surf.Length; j++)
            {
                surfaces[j] = (MaterialType)Enum.Parse(typeof(MaterialType), surf[j]);
            }
        }
        #endregion

        #region color
        color = ColorHelper.RGBFromHex(CUtility.TryGetValue(hLot, "color", "ffffff") as string);
        float alpha = CUtility.TryGetFloat(hLot, "alpha", 255) / 255f;
        color.a = alpha;
        #endregion
        if (hLot.ContainsKey("allModifiers") && CUtility.TryGetHash(hLot, "allModifiers") != null)
            SetModifiers(CUtility.TryGetHash(hLot, "allModifiers"));
        else
            SetModifiers(CUtility.TryGetString(hLot, "modifiers"));

        modifiers3D = (string)hLot["modifiers3D"];
        #endregion

        #region files
        props = (string)hLot["props"];
        previewImageURL = (string)hLot["previewImageURL"];
        planImageURL = (string)hLot["planImageURL"];
        if (string.IsNullOrEmpty(planImageURL))
            planImageURL = (string)hLot["sourceImageURL"];

        TryAddMaterialMaps(hLot);

        sourceFileURL = ((string)CUtility.TryGetValue(hLot, "fileSource", string.Empty));
        sourceFileURLMd5 = ((string)CUtility.TryGetValue(hLot, "fileSourceMd5", string.Empty));

        // #DS
        fileModel = CUtility.TryGetString(hLot, "fileModel", "");
        fileQuickModel = CUtility.TryGetString(hLot, "fileQuickmodel", "");
        fileQuickModelmd5 = CUtility.TryGetString(hLot, "fileQuickmodelMd5", "");
        
        if (!string.IsNullOrEmpty(fileModel))
        {
            unity3dURL = fileModel;
            unity3dURLmd5 = CUtility.TryGetString(hLot, "fileModelMd5", string.Empty);
        }
        else
        if(!string.IsNullOrEmpty((string)CUtility.TryGetValue(hLot, "fileRender", string.Empty)))
        {
            unity3dURL =      (string)CUtility.TryGetValue(hLot, "fileRender", string.Empty);
            unity3dURLmd5 = (string)CUtility.TryGetValue(hLot, "fileRenderMd5", string.Empty);
        }
        else
        if (!string.IsNullOrEmpty((string)CUtility.TryGetValue(hLot, "unity3dURLv4", string.Empty)))
        {
            unity3dURL = (string)CUtility.TryGetValue(hLot, "unity3dURLv4", string.Empty);
            unity3dURLmd5 = (string)CUtility.TryGetValue(hLot, "unity3dURLv4Md5", string.Empty);
        }
        else
        if (!string.IsNullOrEmpty((string)CUtility.TryGetValue(hLot, "fileWeb", string.Empty)))
        {
            unity3dURL = (string)CUtility.TryGetValue(hLot, "fileWeb", string.Empty);
            unity3dURLmd5 = (string)CUtility.TryGetValue(hLot, "fileWebMd5", string.Empty);
        }
        
        renderFileURL = (string)CUtility.TryGetValue(hLot, "fileRender", string.Empty);
        renderFileURLMd5 = (string)CUtility.TryGetValue(hLot, "fileRenderMd5", string.Empty);

        preview = (string)hLot["preview"];
        if (string.IsNullOrEmpty(preview))
        {
            preview = string.IsNullOrEmpty(previewImageURL) ? planImageURL : previewImageURL;
        }
        size = CUtility.TryGetString(hLot, "size", "(1,1,1)").ParseVector();

        if (!string.IsNullOrEmpty(preview) && preview.Contains(APITelromex.RootDomain))
        {
            if (UGlobalParameters.TypeOfRun == TypeWork.BuildForRender || HiddenControlPanel.useLocalStoregeForLoadLots)
            {
                // #локальное контент серверное
                double lastModifiedLocal = (double)CUtility.TryGetValue(hLot, "lastModified", 0d);
                if (lastModifiedLocal > 0f)
                {
                    try
                    {
                        DateTime epoch = new DateTime(1970, 1, 1);
                        epoch = epoch.ToLocalTime();
                        DateTime dtLastModifity = epoch.AddMilliseconds(lastModifiedLocal);
                        System.TimeSpan dif = DateTime.Now - dtLastModifity;
                        if (dif.TotalHours > 4)
                        {
                            previewImageURL = SetLocalServerForRender(previewImageURL);
                            planImageURL = SetLocalServerForRender(planImageURL);
                            unity3dURL = SetLocalServerForRender(unity3dURL);
                        } 
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogFormat("Error then create date {0}", e.Message);
                    }
                }
            }
        }

        props = (string)CUtility.TryGetValue(hLot, "props", "type=Mate");
        #endregion

        #region setup sets
        ArrayList alSets = CUtility.TryGetValue(hLot, "components") as ArrayList;
        if (alSets != null)
        {
            if (alSets != null)
            {
                sets = new List<SetItem>();
                for(int si = 0; si < alSets.Count; si++)
                {
                    Hashtable _setItem = alSets[si] as Hashtable;
                    if (_setItem != null)
                    {
                        string _setalias = CUtility.TryGetValue(_setItem, "alias", string.Empty).ToString();
                        if (!string.IsNullOrEmpty(_setalias))
                        {
                            SetItem setItem = new SetItem();
                            setItem.caption = CUtility.TryGetValue(_setItem, "caption", string.Empty).ToString();
                            setItem.id = _setalias;
                            setItem.lotids = new List<string>();
                            ArrayList _lots = CUtility.TryGetValue(_setItem, "lots") as ArrayList;
                            if (_lots != null)
                            {
                                for (int j = 0; j < _lots.Count; j++)
                                {
                                    setItem.lotids.Add(_lots[j].ToString());
                                }
                            }
                            setItem.colored = CUtility.TryGetBool(_setItem, "colored", true);

                            Hashtable _mapping = CUtility.TryGetValue(_setItem, "mapping") as Hashtable;
                            if (_mapping == null && _setItem.ContainsKey("mapping"))
                                _mapping = JSON.JsonDecodeH(CUtility.TryGetString(_setItem, "mapping", ""));
                            if (_mapping != null)
                            {
                                setItem.mapping = new ComponentMapping();
                                setItem.mapping.color = ColorHelper.RGBFromHex(CUtility.TryGetValue(_mapping, "color", "FFFFFF").ToString());
                                setItem.mapping.overrideScale = CUtility.TryGetBool(_mapping, "overrideScale", false);
                                Hashtable tTemp = CUtility.TryGetValue(_mapping, "offset") as Hashtable;
                                if (tTemp != null)
                                    setItem.mapping.offset = new Vector2(CUtility.TryGetFloat(tTemp, "x", 0f), CUtility.TryGetFloat(tTemp, "y", 0f));
                                Hashtable tTemp2 = CUtility.TryGetValue(_mapping, "scale") as Hashtable;
                                if (tTemp2 != null)
                                    setItem.mapping.scale = new Vector2(CUtility.TryGetFloat(tTemp2, "x", 0f), CUtility.TryGetFloat(tTemp2, "y", 0f));
                                setItem.mapping.angle = CUtility.TryGetFloat(_mapping, "angle", 0f);
                                setItem.mapping.matProps = CUtility.TryGetString(_mapping, "props", "");
                            }

                            sets.Add(setItem);
                        }
                    }
                }
                sets.Sort((SetItem si1, SetItem si2) => si1.id.CompareTo(si2.id));
            }
        }
        else
        {
            if (hLot.ContainsKey("sets"))
            {
                Hashtable hSets = hLot["sets"] as Hashtable;
                if (hSets != null)
                {
                    sets = new List<SetItem>();
                    foreach (string hS in hSets.Keys)
                    {
                        Hashtable hSet = hSets[hS] as Hashtable;
                        if (hSet != null)
                        {
                            SetItem setItem = new SetItem();
                            setItem.caption = (string)CUtility.TryGetValue(hSet, "name", "0");
                            setItem.id = hS;
                            string[] sColorLots = ((string)CUtility.TryGetValue(hSet, "lots", "0")).Split(',');
                            setItem.lotids = new List<string>();
                            setItem.lotids.AddRange(sColorLots);

                            if (setItem.id != "0")
                            {
                                sets.Add(setItem);
                            }
                        }
                    }
                    sets.Sort((SetItem si1, SetItem si2) => si1.id.CompareTo(si2.id));
                }
            }
        }

        if(type == CatalogType.Windows || type == CatalogType.Doors)
        {
            if(sets != null)
            {
                string key = "win_holeborder_out";
                if (!HasSet(key))
                    sets.Add(new SetItem() { id = key, colored=true, caption = LanguageManager.GetTranslateWord(key), mapping = new ComponentMapping() { color = Color.white } });

                key = "win_holeborder_in";
                if (!HasSet(key))
                    sets.Add(new SetItem() { id = key, colored = true, caption = LanguageManager.GetTranslateWord(key), mapping = new ComponentMapping() { color = Color.white } });

                key = "sill";
                if (!HasSet(key))
                    sets.Add(new SetItem() { id = key, colored = true, caption = LanguageManager.GetTranslateWord(key), mapping = new ComponentMapping() { color = Color.white } });
            }
        }
        #endregion

        #region составные объекты
        string ssUnits = (string)CUtility.TryGetValue(hLot, "units", string.Empty);
        if (!string.IsNullOrEmpty(ssUnits))
        {
            unitsIds = ssUnits.Split(',');
            if (unitsIds.Length != 0)
            {
                isComposite = true;
            }
        }
        #endregion

        useOnlySets = HasModifier("UseOnlySetsForSetupMats") && sets != null;



        if (type == CatalogType.Labels || type == CatalogType.WallPresets)
        {
            CommonHelper.RunCoroutine(LoadObjects(), null);
        }

        scaleFactor = 1;
        float scaleFMod = 0f;
        if (float.TryParse(Get2DModifierValue("ScaleFactor", ""), out scaleFMod))
        {
            scaleFactor = scaleFMod;
        }

        if (string.IsNullOrEmpty(previewPrev))
        {
            previewPrev = preview;
        }
        if (string.IsNullOrEmpty(unity3dURLPrev))
        {
            unity3dURLPrev = unity3dURL;
        }
        if(string.IsNullOrEmpty(planImageURLPrev))
        {
            planImageURLPrev = planImageURL;
        }
        if (callChangeCallback)
        {
            CallChangeCallback();
        }
    }

    private void TryAddMaterialMaps(Hashtable hLot)
    {
        foreach(var map in MapChannels)
        {
            map.url = CUtility.TryGetString(hLot, map.fieldFileName, null);
            map.defaultValue = CUtility.TryGetString(hLot, map.fieldValueName, map.defaultValue);
            map.modifierValue = CUtility.TryGetString(hLot, map.fieldModifierName, map.modifierValue);
        }
    }

    string SetLocalServerForRender(string publicUrl)
    {
        if (string.IsNullOrEmpty(publicUrl))
            return publicUrl;
        publicUrl = WWWHelper.CheckURL(publicUrl);
        return publicUrl;
    }

    public bool HasSet(string _id)
    {
        return GetSetById(_id) != null;
    }

    public SetItem GetSetById(string id)
    {
        if (sets == null)
            return null;
        for (int i = 0; i < sets.Count; i++)
        {
            if(sets[i].id == id)
            {
                return sets[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Функция восстанавливающая сеты из игровых объектов.
    /// </summary>
    public void UpdateSetsByGo(GameObject instanceGO)
    {
        if (instanceGO != null && !setsSetuped)
        {
            if (sets == null)
                sets = new List<SetItem>();

            MaterialSetter setter = instanceGO.GetComponent<MaterialSetter>();

            if (setter != null && setter.confs != null)
            {
                for (int i = 0; i < setter.confs.Count; i++)
                {
                    if (setter.confs[i] != null && setter.confs[i].mr != null)
                        if (setter.confs[i].canBeColored)
                        {
                            if (setter.confs[i].mr != null && setter.confs[i].mr.sharedMaterial != null)
                            {
                                Texture tex = null;

                                List<ModelsEngine.Data.GameObjectData> findedObjects = null;
                                CUtility.CollectObjectByForPOPObject(sourceGO, setter.confs[i].id.ToLower(), ref findedObjects);
                                if(findedObjects != null && findedObjects.Count > 0)
                                {
                                    ModelsEngine.Data.GameObjectData goData = findedObjects[0];
                                    if (goData.id != 0)
                                    {
                                        ModelsEngine.Data.MeshData meshData = sourceGO.Data.GetMeshDataById(goData.meshId);
                                        if (meshData.id != 0)
                                        {
                                            ModelsEngine.Data.MaterialData matData = sourceGO.Data.GetMaterialDataById(meshData.materialId);
                                            if(matData.id != 0)
                                            {
                                                ModelsEngine.Data.TextureData texData = sourceGO.Data.GetTextureDataById(matData.mainTextureId);
                                                if(texData.id != 0)
                                                {
                                                    tex = texData.ToTexture();
                                                }
                                            }
                                        }
                                    }
                                }

                                SetItem setf = GetSetById(setter.confs[i].id);
                                if (setf == null)
                                {
                                        setf = new SetItem();
                                        setf.id = setter.confs[i].id;
                                        setf.caption = setter.confs[i].caption;
                                        setf.lotids = new List<string>();
                                        setf.mapping = new ComponentMapping();
                                        setf.mapping.color = setter.confs[i].mr.SharedMaterialContainer().color;
                                        setf.mapping.sourceTexture = tex;
                                        setf.mapping.matProps = MaterialsManager.GetMaterialProp(setter.confs[i].mr.SharedMaterialContainer());
                                        sets.Add(setf);

                                }
                                else
                                {
                                        if (setf.lotids == null || setf.lotids.Count <= 0)
                                        {
                                            if(setf.mapping == null)
                                                setf.mapping = new ComponentMapping();
                                            if (setf.mapping.color.EqualsAp(Color.white))
                                                setf.mapping.color = setter.confs[i].mr.SharedMaterialContainer().color;
                                            setf.mapping.sourceTexture = tex;
                                        if (string.IsNullOrEmpty(setf.mapping.matProps))
                                            setf.mapping.matProps = MaterialsManager.GetMaterialProp(setter.confs[i].mr.SharedMaterialContainer());
                                    }
                                }
                            }
                        }
                }
                setsSetuped = true;
            }
        }
    }


    /// <summary>
    /// Предварительно подгружает текстуры.
    /// </summary>
    public IEnumerator Preload(bool loadFullSize = false)
    {
        if (!string.IsNullOrEmpty(SvgUrl))
        {
            byte[] dd = null;
            yield return LoadManager.LoadFile(SvgUrl, (byte[] res) => { dd = res; });
            if (dd != null)
            {           
                sourceTexture = SVGLoader.GetTextureFromSVG(dd);
            }
        }
        
        if(sourceTexture == null || previewImage == null)
        {
            #region #DS превью для каталога
            // #DS
            if (!string.IsNullOrEmpty(previewImageURL))
            {
                bool end1 = false;
                CommonHelper.RunCoroutine(LoadManager.LoadTexture(previewImageURL, (Texture tex) =>
                {
                    previewImage = tex;
                    LoadManager.MarkTextureAsGUITexture(tex);
                }, false, true, false), () => { end1 = true; });
                while (!end1)
                {
                    yield return null;
                }
            }
            #endregion

            if (!string.IsNullOrEmpty(planImageURL))
            {
                if (previewImageURL != planImageURL)
                {
                    string urlSourceTex = loadFullSize ? FUtilities.GetImageSize(planImageURL, SystemInfo.maxTextureSize, SystemInfo.maxTextureSize) : planImageURL;

                    bool end = false;
                    if (isMyLot)
                    {
                        CommonHelper.RunCoroutine(LoadManager.LoadTexture(urlSourceTex, (Texture tex) => { 
                            sourceTexture = tex;
                        }, true, TextureFormat.RGB24, true), () => { end = true; });
                    }
                    else
                    {
                        CommonHelper.RunCoroutine(LoadManager.LoadTexture(urlSourceTex, (Texture tex) => { 
                            sourceTexture = tex;
                        }, true, TextureFormat.RGB24, true, false), () => { end = true; });
                    }
                    while (!end)
                    {
                        yield return null;
                    }
                }
                else
                {
                    sourceTexture = previewImage;
                }
            }
            if (previewImage == null)
            {
                previewImage = sourceTexture;
            }
        }


        if (!string.IsNullOrEmpty(unity3dURL))
        {
            if (previewImage != null)
                previewImage.wrapMode = TextureWrapMode.Repeat; // for correct calculate aspect
            if (sourceTexture != null)
                sourceTexture.wrapMode = TextureWrapMode.Repeat; // for correct calculate aspect
        }
    }

    /// <summary>
    /// Загружает текстуру источник.
    /// </summary>
    public IEnumerator LoadMatSource()
    {
        if (sourceTexture != null)
            yield break;
        if (!string.IsNullOrEmpty(planImageURL))
        {
            bool end = false;
            if (isMyLot)
            {
                CommonHelper.RunCoroutine(LoadManager.LoadTexture(planImageURL, (Texture tex) => { sourceTexture = tex; }, true, TextureFormat.RGB24, true), () => { end = true; });
            }
            else
            {
                CommonHelper.RunCoroutine(LoadManager.LoadTexture(planImageURL, (Texture tex) => { sourceTexture = tex; }, true, true), () => { end = true; });
            }
            while (!end)
            {
                yield return null;
            }
        }
    }

    private IEnumerator LoadTextureChannel(string url, Action<byte[]> callback)
    {
        if(!string.IsNullOrEmpty(url))
            yield return LoadManager.LoadFile(url, callback);
        else callback?.Invoke(null);
    }

    private IEnumerator LoadMapChannels()
    {
        foreach(var map in MapChannels)
        {
            yield return map.LoadFile();
        }
    }
    #region only used within LotMaterialsDownloaded object



    public class MapChannel
    {
        public string fieldBase;
        public string url;
        public string macros;
        public string macrosName => "<<" + macros + "_NAME>>";
        public string macrosOn => "<<" + macros + "_ON>>";
        public string macrosValue => "<<" + macros + "_VALUE>>";
        public string macrosNameOrValue => "<<" + macros + "_NAMEORVALUE>>";
        public string macrosFile => "<<BB_" + macros + "_FILE>>";
        public string macrosModifier => "<<" + macros + "_FACTOR>>";
        public string localFilePath;
        public string defaultValue = "";
        public string fieldFileName => "file" + fieldBase;
        public string fieldValueName => "value" + fieldBase;
        public string fieldModifierName => "modifier" + fieldBase;
        public string modifierValue;

        public byte[] data = null;

        public bool IsEmrty => data == null;
        public string Name { get => fieldBase; }

        public IEnumerator LoadFile()
        {
            if (!string.IsNullOrEmpty(url))
                yield return LoadManager.LoadFile(url, (byte[] bts) => { data = bts; });
        }
    }


    /// <summary>
    /// Подгружает текстуру предварительного просмотра
    /// </summary>
    public IEnumerator LoadPreviewTex()
    {
        if (previewImage == null && !string.IsNullOrEmpty(preview))
        {
            bool end = false;
            CommonHelper.RunCoroutine(LoadManager.LoadTexture(preview, (Texture tex) =>
            {
                previewImage = tex;
                LoadManager.MarkTextureAsGUITexture(tex);
                if (previewImage != null)
                    if(type != CatalogType.Material)
                        previewImage.wrapMode = TextureWrapMode.Repeat; // for correct calculate aspect
            }, false, TextureFormat.RGB24, true), () => { end = true; });
            while (!end)
            {
                yield return null;
            }
        }
    }

    public IEnumerator LoadFully()
    {
        yield return null;
    }



    /// <summary>
    /// Есть в кэше предпросмотра для размера?
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    public bool HasPreviewImage(int size)
    {
        return previews.ContainsKey(size) && previews[size] != null;
    }

    /// <summary>
    /// Задать базовый предпросмотр
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="size"></param>
    public void SetPreviewImage(Texture tex, int size)
    {
        if (previews == null)
            previews = new Dictionary<int, Texture>();

        if (previews.ContainsKey(size))
            previews[size] = tex;
        else
            previews.Add(size, tex);
    }

    public Texture GetPreviewImage(int size = 100)
    {
        if (previews.ContainsKey(size))
        {
            return previews[size];
        }
        return null;
    }


    public void ClearPreviews()
    {
        if (previews == null)
            return;
        foreach (int key in previews.Keys)
        {
            UnityEngine.Object.Destroy(previews[key]);
        }
        previews.Clear();
    }

    public void ClearSourceTexture()
    {
        if (sourceTexture == null)
            return;
        UnityEngine.Object.Destroy(sourceTexture);
        sourceTexture = null;
    }

    public void ClearSourceObject()
    {
        if (sourceGO == null)
            return;
        sourceGO.Clear();
        sourceGO = null;
    }

    /// <summary>
    /// Подгружает текстуру предварительного просмотра
    /// </summary>
    public IEnumerator LoadPreviewImage(int size = 100)
    {
        
        if (previews.ContainsKey(size))
            yield break;

        string url = GetUrlPreviewBySize(size);
        bool end = false;
        if (string.IsNullOrEmpty(url))
        {
            yield break;
        }

        CommonHelper.RunCoroutine(LoadManager.LoadGUITexture(url, (Texture tex) => {
            if (tex != null)
                if(type != CatalogType.Material)
                    tex.wrapMode = TextureWrapMode.Repeat; // for correct calculate aspect
            if (!previews.ContainsKey(size))
                previews.Add(size, tex);
        }), () => { end = true; });
        while (!end)
        {
            yield return null;
        }
    }

    public void UnloadPreviewImage(int size = 100)
    {
        if (groupType == CatalogType.Walls) return;
        if (previews.ContainsKey(size))
        {
            LoadManager.UnLoadGUITexture(previews[size]);
            previews.Remove(size);
        }
    }

    private string GetUrlPreviewBySize(int size)
    {
        return FUtilities.GetImageSize(preview, size, size);
    }
    #endregion


    /// <summary>
    /// Функция перезагрузки всех текстур, очистки памяти и перезагрузки информации для предварительного отображения.
    /// </summary>
    public IEnumerator ReloadAllTextures()
    {
        #region Reload source textures
        bool end = false;
        CommonHelper.RunCoroutine(ReloadSourceTex(), () => { end = true; });
        while (!end)
        {
            yield return null;
        }
        #endregion

        #region ReloadPreview images

        if (!string.IsNullOrEmpty(previewImageURL))
        {
            end = false;
            previewImage = null;
            CommonHelper.RunCoroutine(LoadPreviewTex(), () => { end = true; });
            while (!end)
            {
                yield return null;
            }
        }

        if (previews != null)
        {
            foreach (int key in previews.Keys)
            {
                UnityEngine.Object.Destroy(previews[key]);
            }
            previews.Clear();
        }
        #endregion
    }

    /// <summary>
    /// Функция перезагрузки текстуры источника.
    /// </summary>
    public IEnumerator ReloadSourceTex()
    {
        #region Reload source textures
        if (!string.IsNullOrEmpty(planImageURL))
        {
            bool end = false;
            if (isMyLot)
                CommonHelper.RunCoroutine(LoadManager.LoadTexture(planImageURL, (Texture tex) => { sourceTexture = tex; }, true, TextureFormat.RGB24, false), () => { end = true; });
            else
                CommonHelper.RunCoroutine(LoadManager.LoadTexture(planImageURL, (Texture tex) => { sourceTexture = tex; }, true, true), () => { end = true; });
            while (!end)
            {
                yield return null;
            }
        }

        if (!string.IsNullOrEmpty(unity3dURL))
            if (sourceTexture != null)
            {
                sourceTexture.wrapMode = TextureWrapMode.Repeat; // for correct calculate aspect
            }
        #endregion
    }

    /// <summary>
    /// Загружает текстуру источник.
    /// </summary>
    public IEnumerator LoadSourceTex(bool loadFullSize = false)
    {
        if (sourceTexture == null && !string.IsNullOrEmpty(planImageURL))
        {
                string urlSourceTex = loadFullSize ? FUtilities.GetImageSize(planImageURL, SystemInfo.maxTextureSize, SystemInfo.maxTextureSize) : planImageURL;

            if (isMyLot)
                yield return LoadManager.LoadTexture(urlSourceTex, OnLoadSourceTexture, true, TextureFormat.RGB24, true);
            else
                yield return LoadManager.LoadTexture(urlSourceTex, OnLoadSourceTexture, true, true, false);
        }

        if (string.IsNullOrEmpty(unity3dURL))
        {
            if (sourceTexture != null)
            {
                sourceTexture.wrapMode = TextureWrapMode.Clamp;  // for target size calculation
            }
        }

        else
        {
            // #DS for correct calculate aspect
            if (sourceTexture != null)
            {
                sourceTexture.wrapMode = TextureWrapMode.Repeat;
            }
        }
    }


    /// <summary>
    /// Функция загрузки sourceTexure и помечает эту текстуру как не выгружаемую.
    /// </summary>
    public IEnumerator LoadSourceTexAndMarkIndelible()
    {
        yield return LoadSourceTex();
        if(sourceTexture != null)
        {
            LoadManager.MarkTextureAsGUITexture(sourceTexture);
        }
    }


    private void OnLoadSourceTexture(Texture tex)
    {
        sourceTexture = tex;
    }

    /// <summary>
    /// Загружает текстуру источник. с иной маркировкой
    /// </summary>
    public IEnumerator LoadUserSourceTex()
    {
        if (sourceTexture == null && !string.IsNullOrEmpty(planImageURL))
        {
            bool end = false;
            CommonHelper.RunCoroutine(LoadManager.LoadTexture(planImageURL, (Texture tex) => { sourceTexture = tex; }, true, TextureFormat.RGB24, true), () => { end = true; });
            while (!end)
            {
                yield return null;
            }
        }


        if (string.IsNullOrEmpty(unity3dURL))
        {
            if (sourceTexture != null)
            {
                sourceTexture.wrapMode = TextureWrapMode.Clamp;  // for target size calculation
            }
        }

        else
        {
            // #DS for correct calculate aspect
            if (sourceTexture != null)
            {
                sourceTexture.wrapMode = TextureWrapMode.Repeat;
            }
        }
    }

    #region only used within LotMaterialsDownloaded object

    /// <summary>
    /// Выгружает 3D-объект модели из памяти
    /// </summary>
    public void UnloadObjects()
    {
        LoadManager.UnLoadObject(unity3dURL, unity3dURLmd5);
    }

    /// <summary>
    /// Instantiate
    /// </summary>
    /// <param name="callback"></param>
    /// <param name="matSetter"></param>
    public IEnumerator InstantiateGo(Action<GameObject> callback, MaterialSetter matSetter = null)
    {
        yield return LoadObjects(null);
        if (sourceGO == null)
        {
            callback?.Invoke(null);
            yield break;
        }

        Task<GameObject> task = sourceGO.Instantiate();
        yield return task;
        GameObject go = task.Result;

        if (!go.activeSelf)
            go.SetActive(true);

        MaterialsManager.SetupRealShadersByMatName(go);
        
        LoadManager.PrepareObjectToPOP(go, this, matSetter);

        callback?.Invoke(go);
    }

    /// <summary>
    /// Загружает 3D-объект модели 
    /// </summary>
    public IEnumerator LoadObjects()
    {
        yield return LoadObjects(null);
    }

    public IEnumerator LoadObjects(Action<float> progressCallback, Action<string> errorCallback = null)
    {
        if (!string.IsNullOrEmpty(sourceLotId))
        {
            yield return CatalogObjectStatic.GetLotsByIds(new List<string>() { sourceLotId }, (SearchLotsResult sres) =>
            {
                if (sres.lots != null && sres.lots.Count > 0)
                    SourceLot = sres.lots[0];
            });
        }
        else
        if (this.sourceGO == null)
        {
            string url = unity3dURL;
            string md5 = unity3dURLmd5;
            yield return LoadManager.LoadObject(url, md5, (ModelsEngine.Model obj) =>
            {
                sourceGO = obj;
            }, progressCallback, (string err) =>
            {
                errorCallback?.Invoke(err);
                UnityEngine.Debug.LogErrorFormat("Then load object of lot {0} error: {1}", id, err);
            });
        }
        yield return null;
    }

    #endregion

    #region GROUP 
    /// <summary>
    /// Параметры загруженной группы
    /// </summary>
    public GroupLotsParameters GroupData { get; private set; }

    public struct GroupLotsParameters
    {
        public Vector3 center;
        public List<string> lotIds;
        public ArrayList objs;
    }



    public IEnumerator GetGroupLots(Action<List<Lot>> _callback)
    {
        yield return CollectGroupData();
        List<string> lotsIds = GroupData.lotIds;
        yield return CatalogObjectStatic.GetLotsByIds(lotsIds, (SearchLotsResult sres) =>
        {
            _callback?.Invoke(sres.lots);
        }, null);
    }

    /// <summary>
    /// Основной метод сбора данных о группе 
    /// </summary>
    public IEnumerator CollectGroupData(Action<GroupLotsParameters> callback = null)
    {
        if (GroupData.lotIds != null)
        {
            yield break;
        }

        
        string param = Get2DModifierValue("GroupLotsParameters");
        if (string.IsNullOrEmpty(param) && !string.IsNullOrEmpty(fileModel))
        {
            yield return CommonAPI.GetFile(fileModel, (string url, string text) =>
            {
                param = text;
            });
        }
        
        if (string.IsNullOrEmpty(param))
            yield break;

        CollectGroupData(param, callback);
    }

    public void CollectGroupData(string param, Action<GroupLotsParameters> callback = null)
    {
        Vector3 center = Vector3.zero;
        List<string> lotIds = new List<string>();
        ArrayList objs = null;

        #region get params string and collect info to objs, lotIds, lotsR, center
        Hashtable paramHash = JSON.JsonDecodeH(param);
        if (paramHash == null)
            return;
        objs = (ArrayList)CUtility.TryGetValue(paramHash, "objects");
        if (objs == null)
            return;

        bool _centerWasSetedAtLeastOnce = false;
        for (int o = 0; o < objs.Count; o++)
        {
            Hashtable objHash = objs[o] as Hashtable;
            if (objHash == null)
                return;

            string lotId = (string)CUtility.TryGetValue(objHash, "lotId", string.Empty);
            if (string.IsNullOrEmpty(lotId))
                return;

            lotIds.Add(lotId);

            #region colored объекты
            ArrayList colorsArray = CUtility.TryGetArray(objHash, "colors");
            if (colorsArray != null && colorsArray.Count > 0)
            {
                for (int c = 0; c < colorsArray.Count; c++)
                {
                    Hashtable colorData = colorsArray[c] as Hashtable;
                    if (colorData != null)
                    {
                        FSSurface fss = new FSSurface(colorData);
                        if (fss != null)
                        {
                            if (fss.lot != null)
                            {
                                lotIds.Add(fss.lot.id);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Positions

            if (!_centerWasSetedAtLeastOnce)
            {
                center = CUtility.TryGetString(objHash, "position", "(0, 0, 0)").ParseVector();
                _centerWasSetedAtLeastOnce = true;
            }
            else
            {
                center += CUtility.TryGetString(objHash, "position", "(0, 0, 0)").ParseVector();
            }
            #endregion
        }
        center /= objs.Count;
        #endregion

        #region create group info
        GroupData = new GroupLotsParameters()
        {
            lotIds = lotIds,
            center = center,
            objs = objs
        };
        #endregion

        if (callback != null)
            callback(GroupData);
    }


    #endregion

    #region modifiers
    public bool HasModifier(string _name)
    {
        return hModifiers != null && hModifiers.ContainsKey(_name);
    }

    /// <summary>
    /// Создает модификатор и добавляет в GO
    /// </summary>
    /// <param name="go"></param>
    public void ApplyModifiers2D(GameObject go)
    {
        if (hModifiers != null)
        {
            #region apply specifics
            foreach (string mod in hModifiers.Keys)
            {
                ArrayList vals = CUtility.TryGetArray(hModifiers, mod);
                if (vals != null && vals.Count > 0)
                {
                    for (int v = 0; v < vals.Count; v++)
                        AddModifier(go, mod, vals[v].ToString());
                }
                else
                    AddModifier(go, mod, "");             
            }
            #endregion
        }
        CUtility.TryAddComponent<SettingsOption>(go);
    }


    private void AddModifier(GameObject go, string modificator, string value)
    {
        MonoBehaviour addedComponent = go.GetComponent(modificator) as MonoBehaviour;

        if (addedComponent == null)
        {
            Type t = Type.GetType(modificator);
            if (t != null)
            {
                addedComponent = go.AddComponent(t) as MonoBehaviour;
            }
        }

        if (addedComponent != null)
        {
            CUtility.InvokeParams(addedComponent, "SetValue", value);
        }
        else
        {
            if (modificator.Equals("MeshLightIntensity"))
            {
                SurfacedObject so = CUtility.GetPOPObject(go) as SurfacedObject;
                if (so != null)
                {
                    if (value.Contains("{"))
                    {
                        Hashtable _hLightFactorsData = JSON.JsonDecodeH(value);
                        if (_hLightFactorsData != null)
                        {
                            IDictionaryEnumerator enu = _hLightFactorsData.GetEnumerator();
                            while (enu.MoveNext())
                            {
                                so.SetOptionLightCoef(CUtility.ToFloat(enu.Value.ToString(), 1000f), enu.Key.ToString());
                            }
                        }
                    }
                    else
                        so.SetupDefaultMeshLightIntensityForAll(CUtility.ToFloat(value, 1000f));
                }
            }
        }
    }

    /// <summary>
    /// Применяет модификаторы к объекту сцены
    /// </summary>
    /// <param name="go"></param>
    public void ApplyModifiers3D(GameObject go)
    {
        ApplyModifiers(go, modifiers3D);
    }

    /// <summary>
    /// Применяет модификаторы к объекту сцены
    /// </summary>
    /// <param name="go"></param>
    public void ApplyModifiers(GameObject go, string mods)
    {
        if (string.IsNullOrEmpty(mods))
            return;
        string[] ssMods = mods.Split(';');
        for (int j = 0; j < ssMods.Length; j++)
        {
            if (!string.IsNullOrEmpty(ssMods[j]))
            {
                if (ssMods[j].IndexOf('*') >= 0) //создадим компонент сразу с нужным значением параметра
                {
                    string[] ssModVal = ssMods[j].Split('*');
                    if(!ssModVal[0].Equals("SetupNorthDirection"))
                    {
                        MonoBehaviour addedComponent = go.GetComponent(ssModVal[0]) as MonoBehaviour;
                        if (addedComponent == null)
                        {
                            Type t = Type.GetType(ssModVal[0]);
                            if (t != null)
                            {
                                addedComponent = go.AddComponent(t) as MonoBehaviour;
                            }
                        }
                        if (addedComponent != null)
                        {
                            CUtility.InvokeParams(addedComponent, "SetValue", ssModVal[1]);
                        }
                    }
                }
                else
                {
                    Type t = Type.GetType(ssMods[j]);
                    if (t != null)
                    {
                        go.AddComponent(t);
                    }
                }
            }
        }

        CUtility.TryAddComponent<SettingsOption>(go);
    }


    public string Get2DModifierValue(string _modName, string def = "")
    {
        if (hModifiers != null)
        {
            if (hModifiers.ContainsKey(_modName))
            {
                ArrayList vals = CUtility.TryGetArray(hModifiers, _modName);
                if (vals != null && vals.Count > 0)
                {
                    return vals[0].ToString();
                }
                else return def;
            }
            else
                return def;
        }
        return def;
    }

    public List<string> Get2DModifierValues(string _modName)
    {
        List<string> values = new List<string>();
        if (hModifiers != null)
        {
            ArrayList vals = CUtility.TryGetArray(hModifiers, _modName);
            if (vals != null)
            {
                for (int v = 0; v < vals.Count; v++)
                    values.Add(vals[v].ToString());
            }
        }
        return values;
    }

    public Hashtable HModifiers => hModifiers;
    public void SetModifiers(Hashtable mofs)
    {
        hModifiers = mofs;
    }

    public void SetModifiers(string modifiers, char pairSep = ';', char valueSep = '*')
    {
        hModifiers = new Hashtable();
        if (string.IsNullOrEmpty(modifiers))
            return;
        string[] ssMods = modifiers.Split(pairSep);
        for (int j = 0; j < ssMods.Length; j++)
        {
            if (!string.IsNullOrEmpty(ssMods[j]))
            {
                string[] ssModVal = ssMods[j].Split(valueSep);
                string modName = ssModVal[0];
                string modVal = ssModVal.Length > 1 ? ssModVal[1] : null;
                ArrayList vals = CUtility.TryGetArray(hModifiers, modName);
                if (vals == null)
                    vals = new ArrayList();
                if (!string.IsNullOrEmpty(modVal))
                    vals.Add(modVal);
                hModifiers[modName] = vals;
            }
        }
    }

    public void Set2DModifierValues(string modName, List<string> values)
    {
        if (hModifiers == null)
            hModifiers = new Hashtable();

        ArrayList arrVals = new ArrayList();
        if(values != null && values.Count > 0)
        {
            for (int v = 0; v < values.Count; v++)
                arrVals.Add(values[v]);
        }
        CUtility.TrySetValue(hModifiers, modName, arrVals);
    }


    public void Remove2DModifierValues(string modName)
    {
        if (hModifiers == null)
            return;
        if (hModifiers.ContainsKey(modName))
        {
            hModifiers.Remove(modName);
        }
    }

    public List<KeyValuePair<string, object>> GetModifiers()
    {
        List<KeyValuePair<string, object>> mods = new List<KeyValuePair<string, object>>();
        if (hModifiers != null)
        {
            foreach (string mod in hModifiers.Keys)
            {
                ArrayList vals = CUtility.TryGetArray(hModifiers, mod);
                if (vals != null && vals.Count > 0)
                {
                    for (int v = 0; v < vals.Count; v++)
                    {
                        mods.Add(new KeyValuePair<string, object>(mod, vals[v]));
                    }
                }
                else
                    mods.Add(new KeyValuePair<string, object>(mod, ""));
            }
        }
        return mods;
    }
    #endregion

    public void SetSets(List<FSSurface> colors)
    {
        if (colors == null)
            return;
        sets = new List<SetItem>();
        for (int i = 0; i < colors.Count; i++)
            sets.Add(new SetItem(colors[i]));
    }

    public void OpenInStore()
    {
        if (!string.IsNullOrEmpty(storeUrl))
            URGui.OpenURLStatic(storeUrl);
    }
    public bool isComposite;


    // #DS new fields
    public string renderFileURL = string.Empty;
    public string renderFileURLMd5 = string.Empty;

    public bool IsLight { get => type == CatalogType.Light || type == CatalogType.LightSource; }
    #region temp

    public void CallChangeCallback()
    {
        DevDebug.Log("Call Change callback for lot " + id);
        bool modelChanged = false;
        bool imageChanged = false;
        if (planImageURL != planImageURLPrev)
        {
            ClearSourceTexture();
            planImageURLPrev = planImageURL;
            imageChanged = true;
        }
        if (preview != previewPrev)
        {
            ClearPreviews();
            previewPrev = preview;
        }
        if (unity3dURL != unity3dURLPrev)
        {
            ClearSourceObject();
            unity3dURLPrev = unity3dURL;
            modelChanged = true;
        }
        OnLotChange?.Invoke(imageChanged, modelChanged);
    }

    public void CallOnDeleteCallback()
    {
        OnLotDelete?.Invoke();
    }
    #endregion

}
