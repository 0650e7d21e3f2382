/*
 * Builds a grid of CreateMalding calls across the wall section that was under the mouse when the
 * panel opened. ShowUI stores that section in mySection and shows the panel, so CreateNet needs a
 * successful ShowUI first. CreateNet casts evenly spaced downward and rightward rays against the
 * 2DWalls layer. For each ray it places an item halfway between the first two hits that belong to
 * the section. The whole batch runs between InitURState and CheckAddUR on the shared handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateMaldingNetUI : MonoBehaviour
{
    public InputField vertInput;
    public InputField horInput;
    /// <summary>
    /// Set by ShowUI and read by every ray in CreateNet; it stays null when the cursor was over no
    /// section.
    /// </summary>
    WESection mySection;
    public void ShowUI()
    {
        mySection = WECommonGUI.SectionUnderMouse();
        if (mySection == null)
        {
            UITHintManager.ShowHintFromTranslation("no section under cursos");
            return;
        }
        gameObject.SetActive(true);
        // Both counts are reset to 4 each time the panel opens.
        vertInput.SetText("4");
        horInput.SetText("4");
    }
    public void CreateNet()
    {
        int hor, vert;
        // Non-numeric input returns before InitURState, so the panel stays open and nothing
        // changes.
        if (!int.TryParse(horInput.text, out hor) || !int.TryParse(vertInput.text, out vert))
            return;
        WECommonGUI.handler.InitURState();
        // Dividing by count+1 leaves equal gaps at both ends: a width of 3 with hor 4 gives
        // stepHor 0.6, so the rays sit at -0.9, -0.3, 0.3 and 0.9 from the center.
        float stepHor = mySection.bounds.size.x/(hor+1);
        float stepVert = mySection.bounds.size.y/(vert+1);
         
        for (int i=1; i<=hor; i++)
        {
            // Only the center goes through TransformPoint, and the offsets are added along world
            // axes. Each ray starts 0.6 of the height above the center and runs 1.2 of the height
            // down, so it passes both edges by a tenth of the height.
            RaycastHit[] rhs = Physics.RaycastAll(new Ray(WECommonGUI.handler.objectsGo.transform.TransformPoint(mySection.bounds.center) 
                                                + Vector3.right*(-mySection.bounds.size.x*0.5f+stepHor*i)
                                                + Vector3.up*mySection.bounds.size.y * 0.6f,
                                                -Vector3.up),
                                                mySection.bounds.size.y*1.2f,1<<LayerMask.NameToLayer("2DWalls"));
            WELine r1 = null;
            WELine r2 = null;
            RaycastHit rp1=new RaycastHit();
            RaycastHit rp2 = new RaycastHit();
            for (int j = 0; j < rhs.Length; j++)
            {
                WELine l = rhs[j].transform.GetComponent<WELine>();
                // Hits on lines outside mySection are skipped, and the first two remaining hits in
                // array order form the pair.
                if (l!=null && mySection.HasLine(l))
                {
                    if (r1==null)
                    {
                        r1 = l;
                        rp1 = rhs[j];
                    }
                    else
                    {
                        r2 = l; 
                        rp2 = rhs[j];
                    }
                }
                if (r1!=null && r2!=null)
                {
                    // The second argument is 0 for this downward pass and 1 for the rightward
                    // pass.
                    WECommonGUI.handler.CreateMalding(Vector3.Lerp(rp1.point,rp2.point,0.5f), 0);
                    break;
                }
            }
        }
        for (int i = 1; i <= vert; i++)
        {
            RaycastHit[] rhs = Physics.RaycastAll(new Ray(WECommonGUI.handler.objectsGo.transform.TransformPoint(mySection.bounds.center)
                                                - Vector3.right* (mySection.bounds.size.x * 0.6f)
                                                + Vector3.up * (- mySection.bounds.size.y * 0.5f + stepVert*i),
                                                Vector3.right),
                                                mySection.bounds.size.x*1.2f, 1 << LayerMask.NameToLayer("2DWalls"));
            WELine r1 = null;
            WELine r2 = null;
            RaycastHit rp1 = new RaycastHit();
            RaycastHit rp2 = new RaycastHit();
            for (int j = 0; j < rhs.Length; j++)
            {
                WELine l = rhs[j].transform.GetComponent<WELine>();
                if (l != null && mySection.HasLine(l))
                {
                    if (r1 == null)
                    {
                        r1 = l;
                        rp1 = rhs[j];
                    }
                    else
                    {
                        r2 = l;
                        rp2 = rhs[j];
                    }
                }
                if (r1 != null && r2 != null)
                {
                    WECommonGUI.handler.CreateMalding(Vector3.Lerp(rp1.point, rp2.point, 0.5f), 1);
                    break;
                }
            }
        }
        gameObject.SetActive(false);
        WECommonGUI.handler.CheckAddUR();
    }
}
