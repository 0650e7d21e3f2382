using UnityEngine;

// Hides a UI panel placed in the 3D scene while a collider stands between the camera and the panel
// (or the point given by EnableUseFakePosition): its CanvasGroup goes transparent and lets clicks through.
public class HideableBehindCollider : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private LayerMask hidingLayers = ~0;

    private bool useFakePosition = false;
    private Vector3 fakePosition;

    void Awake()
    {
        if (!canvasGroup)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
    }

    // checks the given point instead of the panel's own position
    public void EnableUseFakePosition(Vector3 position)
    {
        useFakePosition = true;
        fakePosition = position;
    }

    void OnDisable()
    {
        // Restores the panel so it is not left transparent and click-through while this component
        // is off.
        SetHidden(false);
    }

    void LateUpdate()
    {
        Camera cam = CCamera.current;
        if (cam == null)
        {
            return;
        }
        Vector3 target = useFakePosition ? fakePosition : transform.position;
        Vector3 from = cam.transform.position;
        Vector3 dir = target - from;
        float distance = dir.magnitude;
        // A camera sitting on the target gives a zero direction, so distances up to 0.001 count as
        // visible rather than dividing by zero. The ray stops 0.01 short, so a collider right at
        // the target does not hide it.
        bool hidden = distance > 0.001f && Physics.Raycast(from, dir / distance, distance - 0.01f, hidingLayers);
        SetHidden(hidden);
    }

    private void SetHidden(bool hidden)
    {
        if (!canvasGroup)
        {
            return;
        }
        canvasGroup.alpha = hidden ? 0f : 1f;
        canvasGroup.blocksRaycasts = !hidden;
    }
}
