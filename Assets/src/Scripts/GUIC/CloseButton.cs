/*
 * OnClose destroys the GameObject set in the inspector field goForDestroy.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour {

    #region Inspector Variables
    [SerializeField]
    private GameObject goForDestroy;
    #endregion

    #region Public Methods
    //  Destroy Component
    public void OnClose()
    {
        GameObject.Destroy(goForDestroy);
    }
    #endregion
}
