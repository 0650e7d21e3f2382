/*
 * Mirrors a POP object and records undo. If the object belongs to a selection of more than one 2D
 * object, all of them are flipped together about the centre of their combined bounds along the x
 * axis and stored as one undo entry; otherwise only the object is mirrored and recorded.
 */
using System.Collections.Generic;
using UnityEngine;

public static class POPObjectUtils
{
    public static void MirrorObject(POPObject pobj)
    {
        if (pobj != null)
        {
            if (MultiselectManager.HasSelected && MultiselectManager.SelectedContains(pobj.gameObject))
            {
	            var selectedObjectsList2D = MultiselectManager.selectedObjectsList2D;
	            if (selectedObjectsList2D.Count > 1)
	            {
		            
		            for ( int i = 0; i < selectedObjectsList2D.Count; i++ )
		            {
			            // State is captured on each object before the flip so that GetUR below can
			            // build a command covering the flip.
			            selectedObjectsList2D[i].InitURState();
		            }

		            Bounds bounds = FUtilities.GetTrullyBoundsOfGameObjects( selectedObjectsList2D );

		            HiddenControlPanel.FlipFurnitures( selectedObjectsList2D, bounds.center, Vector3.right, false );

		            List<ICommand> urList = new List<ICommand>();
		            for (int i = 0; i < selectedObjectsList2D.Count; i++)
		            {
			            urList.AddIfNotNull( selectedObjectsList2D[i].GetUR() );
		            }

		            // No undo entry is added when no object returned a command.
		            if ( urList.Count > 0 )
		            {
			            UndoRedo.InsertIntoUndoRedo( new URList( urList, false ) );
		            }

		            // Redraws option controls on the clicked object after the group flip.
		            pobj.gameObject.BroadcastMessage( "DrawOptionControl", SendMessageOptions.DontRequireReceiver );
	            }
	            else
	            {
		            pobj.MirrorObject();

		            UndoRedo.InsertIntoUndoRedo( new URMirrorPOPObj( pobj ) );
	            }
            }
            else
            {
                pobj.MirrorObject();

                UndoRedo.InsertIntoUndoRedo(new URMirrorPOPObj(pobj));
            }
        }
    }
}
