/*
 * Places one screen-space handle per vertex of a bound PolygonalChain and edits the chain through
 * drags. SetLine binds a chain and rebuilds handles on each of its change events, and HideControl
 * unbinds it. Dragging a segment's middle point inserts a vertex there and drags it at once. A
 * drag released onto another handle, or a quick second click, deletes the vertex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PolyLineControlDrawer : MonoBehaviour
{
    public GameObject pointControlPrefab;
    public GameObject middleControlPrefab;
    Dictionary<GameObject, FSPolyLinePoint> controls;
    PolygonalChain myLine;
    bool draggingPoint = false;

    public void SetLine( PolygonalChain _l )
    {
        // Drops the handler from any previously bound chain so it no longer rebuilds handles for
        // that chain.
        UnsubscribeFromChanges();
        myLine = _l;
        myLine.CreateLines();
        gameObject.SetActive( true );
        UpdatePointsControls();
        myLine.OnObjectChange += OnPolylineChange;
    }

    void UnsubscribeFromChanges()
    {
        if ( myLine != null )
        {
            myLine.OnObjectChange -= OnPolylineChange;
        }
    }

    void OnPolylineChange()
    {
        myLine.CreateLines();
        UpdatePointsControls();
    }

    public void UpdatePointsControls()
    {
        // Old handles are destroyed and replaced rather than reused, so each rebuild yields one
        // handle per current vertex, keyed by the handle object.
        if ( controls != null )
        {
            foreach ( GameObject g in controls.Keys )
                Destroy( g );
        }

        controls = new Dictionary<GameObject, FSPolyLinePoint>();
        for ( int i = 0; i < myLine.linePoints.Count; i++ )
        {
            GameObject tControl = Instantiate( pointControlPrefab, pointControlPrefab.transform.parent );
            tControl.SetActive( true );
            controls.Add( tControl, myLine.linePoints[i] );
        }
    }

    public void HideControl( PolygonalChain _l )
    {
        if ( myLine == _l )
        {
            UnsubscribeFromChanges();
            myLine = null;
            gameObject.SetActive( false );
        }
    }

    void LateUpdate()
    {
        if ( myLine == null ) return;
        for ( int i = 0; i < myLine.lines.Count; i++ )
        {
            myLine.lines[i].UpdateMiddlePointPos();
        }

        foreach ( GameObject g in controls.Keys )
        {
            // Vertex positions are local to the chain, and adding LocalPosition gives world space:
            // pos (1,0,2) with LocalPosition (10,0,0) projects the world point (11,0,2).
            g.transform.position = CCamera.current.WorldToScreenPoint( controls[g].pos + myLine.LocalPosition );
        }
    }

    public void OnStartDragMiddlePoint( GameObject _g )
    {
        if ( myLine.lines == null ) return;
        for ( int i = 0; i < myLine.lines.Count; i++ )
        {
            if ( _g == myLine.lines[i].middlePoint )
            {
                myLine.InitURState();
                FSPolyLinePoint tP = new FSPolyLinePoint();
                tP.pos = myLine.lines[i].MiddlePos;
                // Inserting before the segment's p2 puts the new vertex between its ends: for
                // points A,B,C and segment A-B, IndexOf(B) is 1, giving A,M,B,C.
                myLine.linePoints.Insert( myLine.linePoints.IndexOf( myLine.lines[i].p2 ), tP );
                myLine.UpdateParams();
                myLine.CreateLines();
                UpdatePointsControls();

                if ( controls.ContainsValue( tP ) )
                {
                    foreach ( GameObject g in controls.Keys )
                    {
                        if ( controls[g] == tP )
                        {
                            // A zero offset makes the new vertex follow the snap point exactly,
                            // and InitURState already ran above, so it is not called again.
                            OnStartDragPoint( g, false, Vector3.zero );
                        }
                    }
                }
                return;
            }
        }
    }

    public void OnStartDragPoint( GameObject _g )
    {
        OnStartDragPoint( _g, true );
    }

    void OnStartDragPoint( GameObject _g, bool reiniURState, Vector3? startDelta = null )
    {
        // The call is ignored while another drag runs, before any handles exist, for objects that
        // are not handles, or while the right mouse button is held.
        if ( draggingPoint || controls == null || !controls.ContainsKey( _g ) || Input.GetMouseButton( 1 ) )
            return;

        if ( reiniURState )
            myLine.InitURState();

        CommonHelper.RunCoroutine( DragPoint( _g, startDelta ), () =>
        {
            myLine?.CheckAddUR();
        } );
    }

    IEnumerator DragPoint( GameObject _g, Vector3? startDelta = null )
    {
        draggingPoint = true;
        FSPolyLinePoint p = controls[_g];
        SnapsManager.CreateSnaps( myLine.myFloor, PolygonalChain.GetOtherChainPoints( myLine, p, myLine.myFloor ) );

        // Keeps the grab offset so the vertex does not jump to the cursor.
        startDelta = startDelta ?? ( p.pos - FUtilities.MouseRayToPlanePos );

        while ( InputVCR.handler.GetMouseButton( 0 ) )
        {
            Vector3 snapPoint = SnapsManager.GetSnapPoint();
            // Positions outside the limit are skipped, leaving the vertex at its last accepted
            // place.
            if ( !SpaceLimiter.OutOfLimit( snapPoint ) )
            {
                p.pos = snapPoint + startDelta.Value;
                myLine.UpdateParams();
            }
            yield return null;
        }

        SnapsManager.ClearSnaps();
        // Handle positions come from the last LateUpdate, and releasing on top of another handle
        // merges the two by deleting the dragged vertex.
        foreach ( GameObject g in controls.Keys )
        {
            if ( g != _g && g.transform.position.EqualsAp( _g.transform.position ) )
            {

                myLine.DeletePoint( p );
                UpdatePointsControls();
                draggingPoint = false;
                yield break;
            }
        }

        // A second left click within 0.25 s after release deletes the vertex, and the wait ends
        // early if the line is hidden meanwhile.
        float doubleClickTime = 0.25f;
        while ( doubleClickTime > 0 )
        {
            if ( myLine == null ) break;
            doubleClickTime -= Time.deltaTime;
            if ( Input.GetMouseButtonDown( 0 ) )
            {
                myLine.DeletePoint( p );
                UpdatePointsControls();
                break;
            }
            yield return null;
        }

        draggingPoint = false;
    }
}
