using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Класс точек комнат. Реализует интерфейс IPoolable для возможности редиспользования
/// через пул объектов
/// </summary>
public class SimplePoint : MonoBehaviour, IPoolable {
	/// <summary>
	/// Состояния ручных настроек цвета
	/// </summary>
    public enum OverrideNormalColor {
        None = 0,
        AsStart = 1,
        AsEnd = 2
    }

    /// <summary>
    /// This is shared by all points. Null or empty means no wall is ignored.
    /// </summary>
    public static List<int> GlobalIgnoredWalls = null;

    
    private static Color
        colAsStart = ColorHelper.RGBFromHex("ff473f"), // Цвет стартовой точки
        colAsEnd = ColorHelper.RGBFromHex("0057ff"); // Цвет конечной точки

    private OverrideNormalColor _normalColorStatus; // Ручная настройка цвета

    /// <summary>
    /// Ручное управление цветом
    /// </summary>
    public OverrideNormalColor NormalColorStatus {
        get { return _normalColorStatus; }
        set {
            _normalColorStatus = value;
            // Setting the override recolours the point at once.
            ChooseColor();
        }
    }

    /// <summary>
    /// Изменить фиктивный размер коллайдера для приоритета выбора
    /// </summary>
    public bool SetSelectPrioritize {
        set {
            BoxCollider _bc = GetComponent<BoxCollider>();
            if (_bc == null)
                return;
            if (value)
                _bc.center = Vector3.up * 0.01f;
            else
                _bc.center = Vector3.zero;
        }
    }

    /// <summary>
    /// Возвращает усредненную позицию точки с учетом сдвигов налагающихся стен
    /// </summary>
    /// <returns>Усредненная позиция точки с учетом сдвигов налагающихся стен</returns>
    public Vector3 MeanPositionWithShift {
        get {
            Vector3 _m = thisTransform.position;
            if (walls == null) {
                return _m;
            }
            bool b = false;
            for (int i = 0; i < walls.Count; i++) {
                if (walls[i] == null)
                    continue;
                if (!b) {
                    // Each wall gives its shifted start or end, depending on which end this point
                    // is.
                    _m = (this == walls[i].pointStart ? walls[i].StartPointWithShift : walls[i].EndPointWithShift);
                    b = true;
                } else {
                    _m += (this == walls[i].pointStart ? walls[i].StartPointWithShift : walls[i].EndPointWithShift);
                }
            }
            return _m / walls.Count;
        }
    }

    public List<UFWallsPlan> wIWalls { // Ignored Walls
        get {
            // With nothing ignored, the live walls list itself is returned, so changing the result
            // changes this point. Otherwise a new filtered list is built.
            if(GlobalIgnoredWalls == null || GlobalIgnoredWalls.Count <= 0) {
                return walls;
            }
            List<UFWallsPlan> newWalls = new List<UFWallsPlan>();
            for(int i = 0; i < walls.Count; i++) {
                if (!GlobalIgnoredWalls.Contains(walls[i].id))
                    newWalls.Add(walls[i]);
            }
            return newWalls;
        }
    }

    /// <summary>
    /// Остановить наблюдение за общим масштабом модели
    /// </summary>
    /// <param name="setScale">Заменить текущее значение</param>
    public static void StopWatchScale(float setScale) {
        // The flag is set before scaling, so Update does not overwrite the new value. Inactive
        // points are included.
        stopWatchScale = true;
        SimplePoint[] m = GameObject.FindObjectsByType<SimplePoint>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (SimplePoint p in m) {
            p.SetScale(setScale);
		}
    }

	/// <summary>
	/// Возобновить наблюдение за общим масштабом модели 
	/// </summary>
	public static void ResumeWatchScale() => stopWatchScale = false;

    // Обновить комнату, которая находится под этой точкой
    public void SetUnderRoomDirty() {
        Room _r = myFloor.GetRoomBySphereCast(Position, myFloor.id, 0.01f);
        if (_r != null)
            _r.SetDitry();
    }

    // Обновить все комнаты, которым принадлежит эта точка
    public void SetMyRoomsDirty() {
        List<Room> _m = MyRooms;
        if (_m == null)
            return;
        for (int i = 0; i < _m.Count; i++) {
            _m[i].SetDitry();
        }
    }

    /// <summary>
    /// Все комнаты, которым принадлежит эта точка
    /// </summary>
    public List<Room> MyRooms {
        get {
            List<Room> a = new List<Room>();
            if (walls != null) {
                for (int i = 0; i < walls.Count; i++) {
                    if (walls[i].roomForPart1 != null)
                        a.AddIfNotContains(walls[i].roomForPart1);
                    if (walls[i].roomForPart2 != null)
                        a.AddIfNotContains(walls[i].roomForPart2);
                }
            }
            return a;
        }
    }

    // id точки
    private int _id;

    // id точки
    public int id {
        get { return _id; }
        set {
            _id = value;
            // Ids assigned by hand push the counter past them, so later AllocateId reads do not
            // hand the same value out again.
            AllocateId = value; // Синхронизация счетчика созданных объектов с ручной установкой id
        }
    }

    private static int _idNum = 0; // Счетчик выданных id

    /// <summary>
    /// Запрошенный id при создании
    /// </summary>
    public static int AllocateId {
        // Every read hands out a new id, so a read just for inspection uses one up. With the
        // counter at 5, a read returns 6.
        get { return ++_idNum; }
        // The counter only ever rises. Setting 10 at counter 5 makes the next id 11; setting 3
        // leaves it at 5.
        private set { _idNum = Mathf.Max(_idNum, value); }
    }
    private static float size_local = 0.15f; // Размер модели точки

    /// <summary>
    /// Владелец точки (элемент плана) 
    /// </summary>
    public virtual Flat myFlat {
        get {
            if (myFloor != null) {
                return myFloor.myFlat;
            }
            return null;
        }
    }

    public bool mouseOver; // Точка наведения мышью?
    public UFDrawPoint dragger; // Компонент для перемещения

    public Floor myFloor; // Принадлежность этажу

    public bool unlinkable; // "Отвязуемая" точка?

    private Transform _thisTransform;

    /// <summary>
    /// Трансформ компонент
    /// </summary>
    public Transform thisTransform {
        get { return _thisTransform; }
    }

    /// <summary>
    /// Позиция (локальная)
    /// </summary>
    public Vector3 Position {
        get {
            if (thisTransform != null) {
                return thisTransform.localPosition;
            } else {
                return Vector3.zero;
            }
        }
    }

	/// <summary>
	/// Высота принадлежности (этаж)
	/// </summary>
    public float height {
        get {
            if (myFloor != null) {
                return myFloor.Height;
            }
            return 2.8f;
        }
        set { }
    }

    // Рендер модели
    private Renderer thisRenderer;

    // Зависимость размера при максимальном отдалении
    public static float PointScale {
        // For example, the default 0.15 with an orthographic size of 10 gives 0.15 * 10 * 0.25 =
        // 0.375.
        get { return size_local * CCamera.current.orthographicSize * 0.25f; }
    }

    /// <summary>
    /// Размер модели (пользовательский)
    /// </summary>
    public float size {
        get { return size_local; }
        set {
            // size_local is static, so setting it on any point changes the size of every point and
            // of PointScale. Zero is ignored.
            if (value != 0)
                size_local = value;
        }
    }

    public static bool stopWatchScale = false; // Возобновление наблюдения за масштабом отменено?

    private void Awake() {
        _thisTransform = transform;
        thisRenderer = GetComponentInChildren<Renderer>(true);
        walls = new List<UFWallsPlan>();
        ChooseColor();
    }

    private void Start() {
        // Points always lie on the ground plane, with Y equal to 0.
        this.transform.position = new Vector3(this.transform.position.x, 0, this.transform.position.z);
    }

    /// <summary>
    /// Присоединить стену к точке
    /// </summary>
    /// <param name="_wall">Стена</param>
    public void AddWall(UFWallsPlan _wall) {
        if (walls == null) {
            walls = new List<UFWallsPlan>();
        }
        if (HasWall(_wall.id)) {
            return;
        }
        walls.Add(_wall);
    }

	/// <summary>
	/// Точка является перегородкой?
	/// </summary>
    public bool HasPeregorodka {
	    get {
		    // This is true only when exactly one wall is attached and that wall is unlinkable.
		    if (walls == null || walls.Count <= 0 || walls.Count > 1)
			    return false;
		    return walls[0].unlinkable;
	    }
    }

    public PoolableObjectsHelper Helper { get; set; } // Ссылка на помощника поиска по пулу объектов

    /// <summary>
    /// Есть ли общая стена с заданной точкой?
    /// </summary>
    /// <param name="_p">Искомая точка</param>
    /// <returns>Есть ли общая стена с заданной точкой?</returns>
    public bool HasCommonWall(SimplePoint _p) {
        if (_p == null)
            return false;
        return GetCommonWall(_p) != null;
    }

	/// <summary>
	/// Возвращает общую стену с заданной точкой 
	/// </summary>
	/// <param name="otherPoint">Искомая точка</param>
	/// <returns>Общая стена</returns>
    public UFWallsPlan GetCommonWall(SimplePoint otherPoint) {
        if (otherPoint == null)
            return null;
        // Points are matched by id, not by reference.
        for (int i = 0; i < walls.Count; i++) {
            SimplePoint _tP = walls[i].GetOtherPoint(this);
            if (_tP != null && _tP.id == otherPoint.id)
                return walls[i];
        }
        return null;
    }

    /// <summary>
    /// Возвращает количество присоединенных стен, высота которых больше 0 см
    /// </summary>
    /// <returns>Количество присоединенных стен, высота которых больше 0 см</returns>
    public int NonZeroWallCount() {
        if (walls == null)
            return 0;
        if (walls.Count == 0)
            return 0;
        int _c = 0;
        for (int i = 0; i < walls.Count; i++) {
            if (walls[i].height > 0)
                _c++;
        }
        return _c;
    }

	/// <summary>
	/// Удаляет указанную стену из точки
	/// </summary>
	/// <param name="_wall">Стена на удаление</param>
    public void RemoveWall(UFWallsPlan _wall) {
        RemoveWall(_wall.id);
    }

	/// <summary>
	/// Удаляет стену из точки по id стены
	/// </summary>
	/// <param name="_id">id стены на удаление</param>
    public void RemoveWall(int _id) {
        // Only the first wall with this id is removed.
        for (int i = walls.Count, j = 0; j < i; j++) {
            if (walls[j].id == _id) {
                walls.RemoveAt(j);
                return;
            }
        }
    }

    /// <summary>
    /// На какую-то стену наложилась точка?
    /// </summary>
    /// <returns>На какую-то стену наложилась точка?</returns>
    public bool WallCollided() {
        if (walls == null || walls.Count == 0)
            return false;
        for (int i = 0; i < walls.Count; i++) {
            if (walls[i].collided)
                return true;
        }
        return false;
    }

	/// <summary>
	/// На саму точку или на стену была наложена точка?
	/// </summary>
	/// <returns>На саму точку или на стену была наложена точка?</returns>
    public bool HasCollided() {
        return commonWall != null || commonPoint != null;
    }

	/// <summary>
	/// Возвращает смещенную позицию точки
	/// </summary>
	/// <param name="_wall">Стена, для которой умножается смещение</param>
	/// <returns>Смещенная позиция точки</returns>
    public Vector3 GetShiftPos(UFWallsPlan _wall) {
        if (walls == null || thisTransform == null)
            return Vector3.zero;
        for (int i = 0; i < walls.Count; i++) {
            if (walls[i].id == _wall.id) {
                if (walls[i].pointStart.id == id) {
                    return thisTransform.localPosition + walls[i].startShift;
                } else {
                    return thisTransform.localPosition + walls[i].endShift;
                }
            }
        }
        return thisTransform.localPosition;
    }

	/// <summary>
	/// Есть ли определенная стена в точке?
	/// </summary>
	/// <param name="_t">Трансформ, на котором сидит компонент UFWallsPlan</param>
	/// <returns>Есть ли определенная стена в точке?</returns>
    public bool HasWall(Transform _t) {
        UFWallsPlan _w = _t.GetComponent<UFWallsPlan>();
        if (_w == null)
            return false;
        return HasWall(_w.id);
    }

	/// <summary>
	/// Есть ли определенная стена в точке?
	/// </summary>
	/// <param name="_wall">Стена заданная ручным указанием</param>
	/// <returns>Есть ли определенная стена в точке?</returns>
    public bool HasWall(UFWallsPlan _wall) {
        return HasWall(_wall.id);
    }

	/// <summary>
	/// Есть ли определенная стена в точке?
	/// </summary>
	/// <param name="_wallID">id стены</param>
	/// <returns>Есть ли определенная стена в точке?</returns>
    private bool HasWall(long _wallID) {
        if (walls == null)
            return false;
        if (walls.Count == 0)
            return false;
        for (int i = 0; i < walls.Count; i++) {
            if (walls[i].id == _wallID) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// При наведении мыши обычным способом.
    /// - Таргет "перетаскиватель" не назначен
    /// - Инструменты плана активны
    /// - GUI активен
    /// - и так далее условно секьюрити
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnMouseEnter() {
        if (MouseModeManager.currentMode == MouseMode.MoveCam || MouseModeManager.currentMode == MouseMode.Ruler)
            yield break;
        if (dragger != null || !PlanManager.isActive || !GLobalUI.enableGlobalUI ||
            UGlobalParameters.DisableEditWalls ||
            MouseControl.dPoint != null ||
            FUtilities.IsPointOnInterface() || MultiselectManager.InSelectProgress)
            yield break;

        if (SpaceLimiter.OutOfLimit(thisTransform.localPosition))
            yield break;

        // Hover is taken only when nothing is being dragged.
        if (PlanManager.draggedObject == null) {
            PlanManager.hoveredPoint = this;
            mouseOver = true;
            ChooseColor();
        }

        // Hover is kept while mouseOver stays true. A button release over the interface drops it,
        // since no exit event comes then.
        while (mouseOver) {
            if (InputVCR.handler.GetMouseButtonUp(0)) {
                if (FUtilities.IsPointOnInterface()) {
                    UnHover();
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// При отводе мыши от точки
    /// Не на что не должна влиять, необходимо для смены цвета и одноразового выполнения скрипта при наведении
    /// </summary>
    private void OnMouseExit() {
        if (dragger != null || !PlanManager.isActive || MouseControl.dPoint == this || MouseModeManager.currentMode == MouseMode.MoveCam)
            return;
        // A point being dragged keeps its hover while the cursor leaves it.
        if (mouseOver && !DraggingMe()) {
            UnHover();
        }
    }

	/// <summary>
	///Прекращение наведения на точку, выполняется во избежания возможных ошибок состочний выполнения скрипта OnMouseEnter 
	/// - Обнуление флага наведения мышью
	/// - Изммение цвета
	/// - Сброс точки наведения плана, если она совпадает с точкой
	/// </summary>
    private void UnHover() {
        mouseOver = false;
        ChooseColor();
        if (PlanManager.hoveredPoint == this) {
            PlanManager.hoveredPoint = null;
        }
    }
    
    /// <summary>
    /// Ожидает отпускания кнопки мыши и ухода курсора с точки, затем снимает наведение
    /// </summary>
    private IEnumerator OnMouseDown() {
        // The coroutine waits for the button to be released. It then waits while the mouse ray
        // still hits this collider, and unhovers once the ray hits something else or nothing.
        while (InputVCR.handler.GetMouseButton(0)) {
            yield return null;
        }
        int _m = FUtilities.GetMaskForLayers(gameObject.layer);
        while (Physics.Raycast(FUtilities.MouseRay, out RaycastHit _t, 1000f, _m)) {
            if (_t.collider != GetComponent<Collider>())
                break;
            yield return null;
        }
        UnHover();
    }
    /// <summary>
    /// В режиме администратора назначает команду командной строки для установки высоты точки
    /// и выводит в командную строку текущую высоту, затем снимает наведение
    /// </summary>
    private void OnMouseUp() {
        if (HiddenControlPanel.AdministaratorModeEnabled) {
            // The handler captures this point. A destroyed Unity object compares equal to null,
            // and in that case the handler removes itself.
            CommandLine.LastCommandFunction = (val) => {
                Debug.LogFormat("Set height for point {0}", id);
                if(this == null) {
                    CommandLine.LastCommandFunction = null;
                    return;
                }
                height = val;
            };
            CommandLine.SetOutValue = height.ToString();
        }
        UnHover();
    }

    /// <summary>
    /// Удаляет эту точку и опирающиеся на нее стены
    /// </summary>
    private void DestroyThisMan() {
        URFloorConstructChange floorChange = new URFloorConstructChange(myFloor);
        DestroyPoint(false);
        floorChange.UpdateNewState();
        UndoRedo.InsertIntoUndoRedo(floorChange);
    }

	/// <summary>
	/// Удалить точку
	/// </summary>
	/// <param name="recalc">Пересчитать все точки и стены этого этажа после удаления?</param>
	/// <param name="addUR">Сохранить состояние для возможного отмены действия?</param>
    public void DestroyPoint(bool recalc, bool addUR = true) {
	    // With more than two walls, every wall is destroyed and the point itself is left in place.
	    // Going from the end keeps the loop valid if a destroyed wall removes itself from this
	    // list.
	    if (walls.Count > 2) {
		    for (int i = walls.Count - 1; i >= 0; i--) {
			    if (walls[i] == null)
			        continue;
			    walls[i].DestroyThis(recalc);
		    }
		    return;
	    } 
	    
	    if (walls.Count == 1) {
		    walls[0].DestroyThis();
		    return;
	    }
	        
	    UFWallsPlan w1 = walls[0];
	    UFWallsPlan w2 = walls[1];
	    SimplePoint p2 = w2.GetOtherPoint(this);
	    SimplePoint p1 = w1.GetOtherPoint(this);
	    // Both far ends already share a wall, so merging would make a second wall between them.
	    // Both walls are removed instead.
	    if (p2.HasCommonWall(p1)) {
		    w1.DestroyThis(recalc);
		    w2.DestroyThis(recalc);
		    return;
	    }
	    
	    // The undo record is made before w1 is re-attached and w2 is destroyed, so it holds the
	    // state before the merge.
	    if (addUR)
		    UndoRedo.InsertIntoUndoRedo(new ReplacePointWalls(this, w2.GetOtherPoint(this), thisTransform.localPosition));
	        
	    // w1 takes over w2's far end, so the two walls become one wall that skips this point.
	    if (w1.pointEnd == this) {
		    w1.pointEnd = w2.GetOtherPoint(this);
		    w1.pointEnd.AddWall(w1);
	    } else {
		    w1.pointStart = w2.GetOtherPoint(this);
		    w1.pointStart.AddWall(w1);
	    }
						
	    // Doors and windows move to the merged wall only when the walls are exactly collinear
	    // (|dot| equal to 1, no tolerance). On a bent merge they are removed.
	    if (Mathf.Abs(Vector3.Dot(w1.thisTransform.right, w2.thisTransform.right)) == 1f) {
		    for (int i = 0; i < w2.Doors.Count; i++) {
			    w2.Doors[i].ChangeMyWall(w1);
		    }
		    for (int j = 0; j < w1.Doors.Count; j++) {
			    w1.Doors[j].CalculateStartDist();
			    w1.Doors[j].CalculateVerts();
		    }
		    for (int i = 0; i < w2.Windows.Count; i++) {
			    w2.Windows[i].ChangeMyWall(w1);
		    }
		    for (int j = 0; j < w1.Windows.Count; j++) {
			    w1.Windows[j].CalculateStartDist();
			    w1.Windows[j].CalculateVerts();
		    }
	    } else {
		    w1.RemoveAllDoors();
		    w1.RemoveAllWindows();
	    }
	    w1.CalculateVerts();
	    w2.DestroyThis(recalc);
	    DestroyThis();
	}

    /// <summary>
    /// Перезапустить все стены
    /// </summary>
    public void DrawMyWalls() {
        commonPoint = null;
        commonWall = null;
        for (int i = 0; i < walls.Count; i++) {
            BezjeInterp.DrawWall(walls[i]);
        }
    }

    /// <summary>
    /// Остановить перерисовку всех стен
    /// </summary>
    public void StopDrawMyWalls() {
        for (int i = 0; i < walls.Count; i++) {
            BezjeInterp.StopDrawWall(walls[i]);
            walls[i].UpdateMyObjsPos();
        }
    }

    /// <summary>
    /// Обновить позиции всех объектов на всех стенах
    /// </summary>
    public void UpdateMyWallsObjs() {
        for (int i = 0; i < walls.Count; i++) {
            walls[i].UpdateMyObjsPos(this);
        }
    }

    /// <summary>
    /// Поменять цвет точки по интерактивному статусу
    /// </summary>
    public void ChooseColor() {
        if (thisRenderer == null)
            return;
        // sharedMaterial is changed, so every renderer using the same material changes colour. The
        // order is lock (transparent), then hover, then the manual override, then the default
        // colour.
        if (URGui.ConstructLockStatus) {
            thisRenderer.sharedMaterial.SetColor("_Color", new Color(1, 1, 1, 0));
            return;
        }

        if (mouseOver) {
            thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.hoverColor);
            return;
        }

        switch (_normalColorStatus) {
            case OverrideNormalColor.AsStart:
            thisRenderer.sharedMaterial.SetColor("_Color", colAsStart);
            return;
            case OverrideNormalColor.AsEnd:
            thisRenderer.sharedMaterial.SetColor("_Color", colAsEnd);
            return;
        }

        thisRenderer.sharedMaterial.SetColor("_Color", UGlobalParameters.handler.pointColor);
    }

    private void Update() {
        WatchScale();
    }

    /// <summary>
    /// Поменять масштаб точки при изменении масштаба всей модели до какого-нить размера
    /// </summary>
    private void WatchScale() {
        if (stopWatchScale)
            return;
        // Rescaling happens only in the 2D view, and only when the camera size differs from
        // lastCamSize.
        if (!URGui.in2D || CCamera.current.orthographicSize == lastCamSize)
            return;
        SetScale(PointScale);
    }

    /// <summary>
    /// Установить определенные масштаб точки
    /// </summary>
    /// <param name="val">Величина масштаба</param>
    public void SetScale(float val) {
        // Only X and Z follow the scale. The height of the model stays at 0.2.
        thisTransform.localScale = new Vector3(val, 0.2f, val);
    }

    /// <summary>
    /// Сравнивает данный DraggedObject на соответствие с этой точкой
    /// </summary>
    /// <param name="_obj">Данный объект перетаскивателя</param>
    /// <returns>Данный объект перетаскивателя соответствует этой точке?</returns>
    private bool DraggingMe(DraggedObject _obj) {
        if (_obj == null)
            return false;
        if (_obj.type != DraggedObjectType.UFPoint)
            return false;
        if (_obj.id != id)
            return false;
        return true;
    }

    /// <summary>
    /// Соответствует ли объект перетаскивания этой точке?
    /// </summary>
    /// <returns>Соответствует ли объект перетаскивания этой точке?</returns>
    private bool DraggingMe() {
        return DraggingMe(PlanManager.draggedObject);
    }

    /// <summary>
    /// Добавить компонент "перетативатель" к этой точке
    /// </summary>
    public void AddDragger() {
        if (dragger == null) {
            dragger = gameObject.AddComponent<UFDrawPoint>();
            DrawMyWalls();
        }
        // The plan is marked unsaved and the dragged object is set on every call, even when a
        // dragger already exists.
        PlanManager.saved = false;
        PlanManager.draggedObject = new DraggedObject(this);
    }

    /// <summary>
    /// Отлепить компонент "перетаскиватель" от этой точки
    /// </summary>
    public void RemoveDragger() {
        thisTransform.position = new Vector3(thisTransform.position.x, 0, thisTransform.position.z);
        if (dragger != null) {
            Destroy(dragger);
            for (int i = 0; i < walls.Count; i++) {
                // Once the drag ends, neighbouring points are recalculated without a collision
                // check.
                walls[i].GetOtherPoint(this).RecalculateAllWalls(false);
            }
            dragger = null;
        }
    }

    /// <summary>
    /// Все стены перетаскиваются в данный момент
    /// </summary>
    public bool AllWallDraggin {
        get {
            if (walls == null)
                return false;
            foreach (UFWallsPlan w in walls) {
                if (!w.draggingMe)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Заменить текущую точку на общую точку с другой стеной
    /// </summary>
    private void ReplacePoint() {
        if (commonPoint == null)
            return;
        PlanManager.ReplacePointWalls(this, commonPoint, true);
        commonPoint.RecalculateAllWalls();
        PlanManager.ContinuePoints(commonPoint);

    }

    public void DestroyWall(long _wallID) {
        if (walls == null)
            return;
        for (int i = 0; i < walls.Count; i++) {
            if (walls[i].id == _wallID) {
                walls[i].DestroyThis();
            }
        }
    }

    /// <summary>
    /// Освобождает ссылки и возвращает точку в пул
    /// </summary>
    public void ReleaseData() {
        // References are cleared before the point goes back to the pool, so a reused point starts
        // with no floor, walls or snap targets.
        myFloor = null;
        if (walls != null)
            walls.Clear();
        commonPoint = null;
        commonWall = null;
        ObjectsPool.ReturnObject(this);
    }

    /// <summary>
    /// Уничтожить данный объект
    /// </summary>
    public void DestroyThis() {
        // OnDestroy must run before ReleaseData, because ReleaseData clears myFloor, which
        // OnDestroy needs to detach the point. The GameObject is pooled, not destroyed.
        OnDestroy();
        ReleaseData();
    }

    [NonSerialized]
    public UFWallsPlan commonWall;
    public GameObject common2DDoom;
    [NonSerialized]
    public SimplePoint commonPoint;
    public float minWallLen;
    public float minWallWidth;
    public int n;
    private float lastCamSize;
    public List<UFWallsPlan> walls = new List<UFWallsPlan>();
    public List<UFWallsPlan> pWals;
    public List<UFWallsPlan> unsortedWalls;

    private void OnTriggerEnter(Collider other) {
        if (other == null || other.gameObject == null || !other.gameObject.activeSelf) {
            return;
        }
        if (other.gameObject.layer == LayerMask.NameToLayer("2DDoom")) {
            common2DDoom = other.gameObject;
            return;
        } else if (other.gameObject.CompareTag("UFPoint")) {
            SimplePoint p = other.GetComponent<SimplePoint>();
            // Snapping to another point needs the same floor and at least one of its walls not
            // being dragged.
            if (p != null && p.myFloor != null && p.myFloor.id == this.myFloor.id && !p.AllWallDraggin)
                commonPoint = p;
        }
        if (other.gameObject.CompareTag("UFWall")) {
            UFWallsPlan w = other.gameObject.GetComponent<UFWallsPlan>();
            // Snapping to a wall needs the same floor, a wall not already attached here, and a
            // wall that is not being dragged.
            if (w != null && w.myFloor != null && w.myFloor.id == myFloor.id && !HasWall(w) && !w.draggingMe)
                commonWall = w;
        }
    }

    private void OnTriggerExit(Collider other) {
        if (!other.gameObject.activeSelf)
            return;
        if (other.gameObject.layer == LayerMask.NameToLayer("2DDoom")) {
            common2DDoom = null;
            return;
        } else if (other.gameObject.CompareTag("UFPoint")) {
            commonPoint = null;
        }
        if (other.gameObject.CompareTag("UFWall")) {
            if (commonWall == null)
                return;
            UFWallsPlan w = other.gameObject.GetComponent<UFWallsPlan>();
            if (w != null && commonWall == w)
                commonWall = null;
        }
    }

    /// <summary>
    /// Уничтожение объекта из памяти
    /// </summary>
    void OnDestroy() {
        if (myFloor != null) {
            myFloor.RemovePoint(this);
            myFloor.RemovePointFromRooms(this);
        }
        RemoveDragger();
        if (PlanManager.draggedObject != null && DraggingMe()) {
            PlanManager.draggedObject = null;
        }
    }

    /// <summary>
    /// Пересчитать все стены, опирающиеся на эту точку.
    /// </summary>
    /// <param name="checkCollisions">Выполнить проверку столкновений?</param>
    public void ReCalculateConnectedWalls(bool checkCollisions = false) {
        if (walls == null || walls.Count == 0)
            return;
        // Neighbouring points are recalculated first, then this point.
        for (int i = 0; i < walls.Count; i++) {
            walls[i].GetOtherPoint(this).RecalculateAllWalls(checkCollisions);
        }
        RecalculateAllWalls(checkCollisions);
    }

    /// <summary>
    /// Пересчитывает все свои стены
    /// </summary>
    /// <param name="checkCollisions">Осуществить проверку столкновений?</param>
    public void RecalculateAllWalls(bool checkCollisions = false) {
        if (walls == null || walls.Count == 0)
            return;
        if (checkCollisions) {
            // The point is merged into commonPoint only when snaps are on, this is not a partition
            // end, and a linkable commonWall is also present.
            if (commonPoint != null && EditSettings.MoveSnaps && !HasPeregorodka) {
                if (commonWall != null && !commonWall.unlinkable && thisTransform != null)
                    PlanManager.ReplacePointWalls(this, commonPoint, true);
            }
            if (commonWall != null && !commonWall.unlinkable && !unlinkable && !HasPeregorodka) {
                // Both new wall ids are taken before the split. commonWall is then cleared so the
                // split is not repeated.
                int w1ID = FUtilities.NewWallId;
                int w2ID = FUtilities.NewWallId;
                PlanManager.SplitWallByPoint(this, commonWall, w1ID, w2ID);
                commonWall = null;
            }
        }
        UpdateMinWalues();
        // This is off by default. In that case each wall recomputes its own vertices.
        if (usePointPPPointsFind)
            FindPoints();
        else {
            for (int i = 0; i < walls.Count; i++) {
                walls[i].CalculateVerts();
            }
        }
    }

    public void UpdateMinWalues() {
        if (walls == null || walls.Count == 0)
            return;
        // minWallLen is seeded only when the first wall has both end points. Otherwise its
        // previous value takes part in the minimum.
        if (walls[0].pointEnd != null && walls[0].pointStart != null)
            minWallLen = (walls[0].pointEnd.thisTransform.position - walls[0].pointStart.thisTransform.position).magnitude;
        minWallWidth = walls[0].width;
        for (int i = 0; i < walls.Count; i++) {
            minWallWidth = Mathf.Min(minWallWidth, walls[i].width);
            if (walls[i].pointEnd != null && walls[i].pointStart != null)
                minWallLen = Mathf.Min(minWallLen, (walls[i].pointEnd.thisTransform.position - walls[i].pointStart.thisTransform.position).magnitude);
        }
        // minWallWidth finishes as the larger of the smallest width and the shortest wall length.
        // With widths 0.1 and 0.2 and lengths 3 and 4, it becomes max(0.1, 3) = 3.
        minWallWidth = Mathf.Max(minWallWidth, minWallLen);
    }

    public static bool usePointPPPointsFind = false;

    /// <summary>
    /// Пересчитывает опорные точки всех присоединенных стен
    /// </summary>
    public void CalculateWallsPPoints() {
        if (usePointPPPointsFind) {
            for (int i = 0; i < walls.Count; i++) {
                walls[i].GetOtherPoint(this).FindPoints();
            }
            FindPoints();
        } else {
            for (int i = 0; i < walls.Count; i++) {
                walls[i].CalculatePPoints();
            }
        }
    }

    public void SetAllWallsDragged() {
        if (walls == null) {
            return;
        }
        for (int i = 0; i < walls.Count; i++) {
            walls[i].drawedFlag = false;
        }
    }

    /// <summary>
    /// Сортировать стены по углам, полезно для корректного отображения
    /// </summary>
    /// <param name="unsortedWalls">Складывает сюда стены, высота которых больше 0 см, но находятся на этажах (лотах) ниже и ignoreOtherHeightWall - true,
    /// а также отдает списком стен, высота которых равна 0 см</param>
    /// <param name="ignoreOtherHeightWall">Игнорировать стены, лежащие не на этаже (лоте), а просто на поверхности Земли, например кирпич или Лоджию?</param>
    /// <returns></returns>
    public List<UFWallsPlan> SortWallsByAngle(out List<UFWallsPlan> unsortedWalls, bool ignoreOtherHeightWall = true) {
        List<UFWallsPlan> sortedWalls = new List<UFWallsPlan>();
        unsortedWalls = new List<UFWallsPlan>();
        float myFloorHeight = myFloor == null ? 2.8f : myFloor.Height;
        for (int i = 0; i < wIWalls.Count; i++) {
            UFWallsPlan w = wIWalls[i];
            if (w.height <= 0) { // это прозрачные стены, просто попадают на отдельную отрисовку
                unsortedWalls.Add(w);
                continue;
            }
            // && binds tighter than ||. A wall is unsorted if it is on a lot, or if it is lower
            // than the floor while ignoreOtherHeightWall is set.
            if (w.lot != null || w.height < myFloorHeight && ignoreOtherHeightWall) {
                unsortedWalls.Add(w);
            } else
                sortedWalls.Add(w);
        }
        Vector3 mDir = Vector3.forward;
        sortedWalls.Sort(delegate (UFWallsPlan x, UFWallsPlan y) {
            SimplePoint wOP0 = x.GetOtherPoint(this);
            SimplePoint wOP1 = y.GetOtherPoint(this);
            if (wOP0 == null || wOP0.thisTransform == null || wOP1 == null || wOP1.thisTransform == null)
                return 0;
            if (wOP0 == wOP1)
                return 0;
            Vector3 sDir = wOP0.thisTransform.position - thisTransform.position;
            Vector3 fDir = wOP1.thisTransform.position - thisTransform.position;
            // This is the signed angle from mDir around Y, mapped into [0, 360). Seen from
            // forward, +x gives 90 and −x gives −90, which becomes 270. Mathf.Sign(0) is 1, so a
            // direction straight behind stays at 180.
            float wA0 = Vector3.Angle(mDir, sDir) * Mathf.Sign(Vector3.Cross(mDir, sDir).y);
            if (wA0 < 0)
                wA0 = 360f + wA0;
            float wA1 = Vector3.Angle(mDir, fDir) * Mathf.Sign(Vector3.Cross(mDir, fDir).y);
            if (wA1 < 0)
                wA1 = 360f + wA1;
            // The arguments are swapped, so walls are sorted by descending angle. A wall whose
            // other point or transform is missing compares as equal to every other wall.
            return wA1.CompareTo(wA0);
        });
        return sortedWalls;
    }

    /// <summary>
    /// Сортирует стены по углам
    /// </summary>
    /// <param name="w">Опорная стена, относительно которой будут сортироваться остальные,
    /// помимо всего прочего, отдает список отсортированных стен, включая опорную, те могут думать что их 1 больше </param>
    /// <param name="ignoreOtherHeightWall">Игнорировать стены, лежащие не на этаже (лоте), а просто на поверхности Земли, например кирпич или Лоджию?</param>
    /// <returns></returns>
    public List<UFWallsPlan> SortWallsByAngle(UFWallsPlan w, bool ignoreOtherHeightWall = true) {
        Stopwatch sw = Stopwatch.StartNew();
        List<UFWallsPlan> sortedWalls = new List<UFWallsPlan>();
        float myFloorHeight = w.myFloor == null ? 2.8f : w.myFloor.Height;
        for (int i = 0; i < wIWalls.Count; i++) {
            UFWallsPlan cw = wIWalls[i];
            if (cw.height <= 0)
                continue;
            if (cw == w)
                continue;
            // A wall is kept only if it is not on a lot. When ignoreOtherHeightWall is set, its
            // height must also match the floor height within 1e-6, so a 2.7 wall on a 2.8 floor is
            // dropped.
            if (cw.lot == null && !(!Extensions.Approximately(cw.height, myFloorHeight, 0.000001f) && ignoreOtherHeightWall))
                sortedWalls.Add(cw);
        }
        // Angles here are measured from the reference wall w. Walls sharing its direction get 0.
        Vector3 mDir = (w.GetOtherPoint(this).thisTransform.position - thisTransform.position).normalized;
        sortedWalls.Sort(delegate (UFWallsPlan x, UFWallsPlan y) {
            SimplePoint wOP0 = x.GetOtherPoint(this);
            SimplePoint wOP1 = y.GetOtherPoint(this);
            if (wOP0 == null || wOP0.thisTransform == null || wOP1 == null || wOP1.thisTransform == null)
                return 0;
            if (wOP0 == wOP1)
                return 0;
            Vector3 sDir = (wOP0.thisTransform.position - thisTransform.position).normalized;
            Vector3 fDir = (wOP1.thisTransform.position - thisTransform.position).normalized;
            float wA0 = Vector3.Angle(mDir, sDir) * Mathf.Sign(Vector3.Cross(mDir, sDir).y);
            if (wA0 < 0)
                wA0 = 360f + wA0;
            float wA1 = Vector3.Angle(mDir, fDir) * Mathf.Sign(Vector3.Cross(mDir, fDir).y);
            if (wA1 < 0)
                wA1 = 360f + wA1;
            return wA1.CompareTo(wA0);
        });
        // The reference wall is put first only if it passes this check. With ignoreOtherHeightWall
        // it must equal the floor height exactly (no tolerance); otherwise it only needs a height
        // above 0. The result may therefore not contain w.
        if (ignoreOtherHeightWall) {
            if (w.height == myFloorHeight)
                sortedWalls.Insert(0, w);
        } else
        if (w.height > 0)
            sortedWalls.Insert(0, w);
        return sortedWalls;
    }

    public bool IsStart(UFWallsPlan w) {
        return w.pointStart.id == id;
    }

    public void FindPoints() {
        Debug.Log("Find points by " + name);
        SimplePoint p = this;
        if (p.walls == null || p.walls.Count <= 0)
            return;

        // This overwrites the pWals and unsortedWalls fields. The single-wall branch below then
        // appends to that same unsortedWalls list.
        pWals = p.SortWallsByAngle(out unsortedWalls);
        if (p == null) {
            Debug.Log("P is NULL!");
            return;
        }

        if (pWals == null || pWals.Count <= 0) {
            Debug.Log("pWals is NULL!");
            return;
        }

        // If any sorted wall lacks an end point or transform, the whole pass stops, and no wall's
        // joint points are changed.
        for (int i = 0; i < pWals.Count; i++) {
            if (pWals[i].pointStart == null || pWals[i].pointEnd == null || pWals[i].pointStart.thisTransform == null || pWals[i].pointEnd.thisTransform == null) {
                return;
            }
        }

        p.UpdateMinWalues();
	    UFWallsPlan w = pWals[0];
        // There is only one full-height wall, so this is a free end. That wall and every unsorted
        // wall get a square cap of ±half width across the wall, for example ±0.1 for width 0.2.
        if (pWals.Count == 1) {
            unsortedWalls.Add(w);
            for (int j = 0; j < unsortedWalls.Count; j++) {
                w = unsortedWalls[j];
                Vector3 sh;
                Vector3 normSh;
                if (!w.curve) {
                    // Crossing the wall direction with up gives a horizontal perpendicular. For a
                    // curved wall the direction runs toward splinePoint instead of the far point.
                    sh = Vector3.Cross(w.GetOtherPoint(this).GetShiftPos(w) - p.GetShiftPos(w), Vector3.up);
                    normSh = sh.normalized * w.width * 0.5f;
                } else {
                    sh = Vector3.Cross(w.splinePoint - p.GetShiftPos(w), Vector3.up);
                    normSh = sh.normalized * w.width * 0.5f;
                }
                if (p.IsStart(w)) {
                    w.p1x = w.p1 = sh = w.StartPointWithShift - normSh;
                    w.p2x = w.p2 = sh = w.StartPointWithShift + normSh;
                    w.b1 = w.b2 = true;
                } else {
                    w.p4x = w.p3 = sh = w.EndPointWithShift - normSh;
                    w.p3x = w.p4 = sh = w.EndPointWithShift + normSh;
                    w.b3 = w.b4 = true;
                }
                w.CalculateAdditionalPPoints();
            }
        } else {
            for (int i = 0; i < pWals.Count; i++) {
                w = pWals[i];
                // Each wall is joined with the next one in angle order. The joint between them is
                // computed once per pair.
                UFWallsPlan wallNext = pWals[TriangulatorD.GetCircleIndex(i + 1, pWals.Count)];

                // This point's end flags on both walls are cleared first. After that, only the
                // branches below can set them back to true.
                if (w.pointStart == p) {
                    w.b2 = false;
                } else {
                    w.b4 = false;
                }
                if (p == wallNext.pointStart) {
                    wallNext.b1 = false;
                } else {
                    wallNext.b3 = false;
                }

                Vector3 sh, np0, np1, cp;
                Vector3 wallPoint, interPos, nextPoint; // Итоговые точки стыка для текущей стены, пересечения и следующей стены

                float limitNP = UFWallsSolid.eDrawLimit;

                Vector3 ow0p = w.GetOtherPoint(p).thisTransform.position;
                Vector3 ow1p = wallNext.GetOtherPoint(p).thisTransform.position;
                Vector3 ow0sp = w.GetOtherPoint(p).GetShiftPos(w);
                Vector3 ow1sp = wallNext.GetOtherPoint(p).GetShiftPos(wallNext);

                if (w.curve) {
                    ow0p = w.splinePoint;
                    ow0sp = w.splinePoint;
                }
                if (wallNext.curve) {
                    ow1p = wallNext.splinePoint;
                    ow1sp = wallNext.splinePoint;
                }

                sh = ow0p - p.thisTransform.position;
                // (z, 0, −x) turns the wall direction 90° in XZ; for example (1,0,0) becomes
                // (0,0,−1). np1 takes the opposite sign, so wallNext's edge is offset toward the
                // side facing w's edge.
                Vector3 perp0 = new Vector3(sh.z, 0, -sh.x);
                np0 = perp0.normalized * w.width / 2f;

                sh = ow1p - p.thisTransform.position;
                Vector3 perp1 = new Vector3(sh.z, 0, -sh.x);
                np1 = -perp1.normalized * wallNext.width / 2f;

                Vector3 line0Start = p.GetShiftPos(w) - np0;
                Vector3 line0End = ow0sp - np0;
                Vector3 line1Start = p.GetShiftPos(wallNext) - np1;
                Vector3 line1End = ow1sp - np1;
                float eqErrVal = 0.00001f;
                // When any endpoints of the two offset edges coincide within 1e-5, no crossing is
                // computed. All three joint points become w's offset start.
                if (line0Start.EqualsAp(line1Start, eqErrVal) || line0Start.EqualsAp(line1End, eqErrVal) || line0End.EqualsAp(line1Start, eqErrVal) || line0End.EqualsAp(line1End, eqErrVal)) {
                    sh = p.GetShiftPos(w) - np0;
                    wallPoint = sh;
                    interPos = sh;
                    nextPoint = sh;
                } else {
                    cp = UFWallsSolid.LineIntersect(line0Start.x, line0Start.z, line0End.x, line0End.z, line1Start.x, line1Start.z, line1End.x, line1End.z);
                    sh = new Vector3(cp.x, 0, cp.y);
                    interPos = sh;

                    limitNP = UFWallsSolid.eDrawLimit;
                    float angleBetweenWalls = Vector3.Angle(ow0sp - p.GetShiftPos(w), ow1sp - p.GetShiftPos(wallNext));

                    // For near-right angles, between 85° and 95°, the cut-back limit is 0.95 of
                    // minWallWidth. For any other angle it is UFWallsSolid.eDrawLimit.
                    if (angleBetweenWalls < 95f && angleBetweenWalls > 85f)
                        limitNP = 0.95f;

                    bool wEqual = w.width == wallNext.width;

                    // A coordinate at or beyond ±11000 is taken to mean the two offset edges have
                    // no usable crossing, for example when they are near parallel. Each wall then
                    // ends at its own offset edge instead of at a shared corner.
                    if (cp.x <= -11000f || cp.x >= 11000f) {
                        interPos = wallPoint = p.GetShiftPos(w) - np0;
                        nextPoint = p.GetShiftPos(wallNext) - np1;
                        // The flags are set unless both walls have the same width and the angle is
                        // within about 0.57° of 0° or 180°, where sin is 0.01 or less.
                        if (!wEqual || Mathf.Abs(Mathf.Sin(angleBetweenWalls * Mathf.Deg2Rad)) > 0.01f){
                            if (p == w.pointStart) {
                                w.b2 = true;
                            } else {
                                w.b4 = true;
                            }
                            if (p == wallNext.pointStart) {
                                wallNext.b1 = true;
                            } else {
                                wallNext.b3 = true;
                            }
                        }
                        if (wEqual) {
                            if (p == w.pointStart) {
                                sh = w.startShift;
                                if (sh.sqrMagnitude > 0f) {
                                    w.b2 = true;
                                }
                            } else {
                                sh = w.endShift;
                                if (sh.sqrMagnitude > 0f) {
                                    w.b4 = true;
                                }
                            }
                            if (p == wallNext.pointStart) {
                                wallNext.b1 = true;
                            } else {
                                wallNext.b3 = true;
                            }
                        }
                    } else {
                        nextPoint = new Vector3(cp.x, 0, cp.y);
                        wallPoint = nextPoint;
                        // The crossing lies beyond the far end of w or of wallNext, so the miter
                        // would overshoot a wall. If wallNext is shorter than half of w's width,
                        // the crossing is computed again against lines offset by np0. Otherwise
                        // both walls end square.
                        if ((p.GetShiftPos(w) - ow0sp).magnitude < (wallPoint - p.GetShiftPos(w)).magnitude || (p.GetShiftPos(w) - ow1sp).magnitude < (wallPoint - p.GetShiftPos(w)).magnitude) {
                            if ((wallNext.pointEnd.Position - wallNext.pointStart.Position).magnitude < w.width * 0.5f) {
                                cp = UFWallsSolid.LineIntersect(
                                             (ow1sp + np0).x, (ow1sp + np0).z,
                                             (ow1sp - np0).x, (ow1p - np0).z,
                                             (p.GetShiftPos(w) - np0).x, (p.GetShiftPos(w) - np0).z,
                                             (ow0sp - np0).x, (ow0sp - np0).z);
                                wallPoint = new Vector3(cp.x, 0, cp.y);
                                interPos = wallPoint;
                            } else {
                                interPos = wallPoint = p.GetShiftPos(w) - np0;
                                nextPoint = p.GetShiftPos(wallNext) - np1;

                                if (p == w.pointStart) {
                                    w.b2 = true;
                                } else {
                                    w.b4 = true;
                                }
                                if (p == wallNext.pointStart) {
                                    wallNext.b1 = true;
                                } else {
                                    wallNext.b3 = true;
                                }
                            }
                        }
                    }

                    // If the corner lies farther from the shifted point than minWallWidth *
                    // limitNP, the miter is replaced by plain offset ends. For example,
                    // minWallWidth 0.2 with limit 0.95 gives 0.19, so a corner 0.3 away is cut
                    // back.
                    float minLength = p.minWallWidth * limitNP;

                    if (minLength < (p.GetShiftPos(w) - wallPoint).magnitude) {
                        wallPoint = interPos = p.GetShiftPos(w) - np0;
                        nextPoint = p.GetShiftPos(wallNext) - np1;
                        if (p == w.pointStart) {
                            w.b2 = true;
                        } else {
                            w.b4 = true;
                        }
                    }
                }

                // && binds before ||. The ends are flagged when the wall types differ, or when w
                // is not BalkonSimple and the two heights differ.
                if (w.type != wallNext.type || w.type != WallType.BalkonSimple && wallNext.height != w.height) {
                    if (p == w.pointStart) {
                        w.b2 = true;
                    } else {
                        w.b4 = true;
                    }

                    if (p == wallNext.pointStart) {
                        wallNext.b1 = true;
                    } else {
                        wallNext.b3 = wallNext.b4 = true;
                    }
                }

                // wallPoint and interPos differ only where the miter was cut back. The start end
                // of a wall is written to p1/p2 and the end end to p3/p4.
                if (p == w.pointStart) {
                    w.p2 = wallPoint;
                    w.p2x = interPos;
                } else {
                    w.p4 = wallPoint;
                    w.p4x = interPos;
                }
                if (p == wallNext.pointStart) {
                    wallNext.p1 = nextPoint;
                    wallNext.p1x = interPos;
                } else {
                    wallNext.p3 = nextPoint;
                    wallNext.p3x = interPos;
                }
                w.CalculateAdditionalPPoints();
                wallNext.CalculateAdditionalPPoints();
            }
        }
    }
}
