/*
 * Keeps the enabled state plus the type and view indices for an upper and a lower light. These are
 * parsed from, and saved back to, a six-field comma-separated string in the same order, so the
 * output of GetStateForSave can be fed back into the constructor. It also builds translated
 * captions for the two type choices and two view choices, and switches the renderers and light
 * components under a named child object on or off.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class fo_LightSetup {

	public bool bUpLightEnable;
  public bool bDownLightEnable;

	public GUIContent[] captionsType;

  public bool showViewUpList      = false;
  public bool showViewDownList    = false;
  public bool showTypeUpList      = false;
	public bool showTypeDownList    = false;
	public int   iUpLightTypeIdx    = 0;
	public int   iDownLightTypeIdx  = 0;

  public int   iUpLightViewIdx     = 0;
  public int   iDownLightViewIdx   = 0;
	public GUIContent[] captionsView;
    public fo_LightSetup(string data){
		// Fields are read in this order: up enabled, up type, up view, down enabled, down type,
		// down view. Fewer than six fields leaves both lights off with index 0, any fields past
		// the sixth are ignored, and a malformed field makes bool.Parse or int.Parse throw.
		string[] datas = data.Split(',');
		if (datas.Length >=6){
			bUpLightEnable      = bool.Parse(datas[0]);
			iUpLightTypeIdx     = int.Parse (datas[1]);
			iUpLightViewIdx     = int.Parse (datas[2]);

			bDownLightEnable    = bool.Parse(datas[3]);
			iDownLightTypeIdx   = int.Parse (datas[4]);
			iDownLightViewIdx   = int.Parse (datas[5]);
		}
		else
		{
			bUpLightEnable      = false;
			bDownLightEnable    = false;

			iUpLightTypeIdx     = 0;
			iUpLightViewIdx     = 0;

			iDownLightTypeIdx   = 0;
			iDownLightViewIdx   = 0;
		}

		captionsType    = new GUIContent[2];
		captionsType[0] = new GUIContent(LanguageManager.GetTranslateWord("ev.light.type.vrez"));
		captionsType[1] = new GUIContent(LanguageManager.GetTranslateWord("ev.light.type.nacl"));

		captionsView    = new GUIContent[2];
		captionsView[0] = new GUIContent(LanguageManager.GetTranslateWord("ev.light.view.circle"));
		captionsView[1] = new GUIContent(LanguageManager.GetTranslateWord("ev.light.view.square"));
    }

	/// <summary>
	/// Uses the same field order the constructor reads; for example, an enabled upper light of type
	/// 1 gives "True,1,0,False,0,0".
	/// </summary>
	public string GetStateForSave(){
    return System.String.Format("{0},{1},{2},{3},{4},{5}", bUpLightEnable, iUpLightTypeIdx, iUpLightViewIdx, bDownLightEnable, iDownLightTypeIdx, iDownLightViewIdx ); 
	}

  public void EnableDownLight(GameObject forGO){
    EnableLight(forGO, "dum_lightbot", bDownLightEnable);
  }
  public void EnableUpLight(GameObject forGO){
    EnableLight(forGO, "dum_lighttop", bUpLightEnable);
  }

  public void EnableLight(GameObject forGO, string dummName, bool enable){
   	// If no child has that name, nothing changes. Otherwise mesh renderers, both VR light kinds
   	// and Unity lights below it all get the same enabled state. Only components on active objects
   	// are found, because includeInactive is not passed.
   	GameObject dLight = CUtility.GetObjectByName(forGO, dummName);
		if (dLight != null){
			
			MeshRenderer[] mrs = dLight.GetComponentsInChildren<MeshRenderer>();
			for (int i=0; i < mrs.Length; i++){
				mrs[i].enabled = enable;
			}
			
			VRLightRectangle[] vrlr  = dLight.GetComponentsInChildren<VRLightRectangle>();
			for (int i=0; i < vrlr.Length; i++){
				vrlr[i].enabled = enable;
			}

      VRLightSphere[] vrls = dLight.GetComponentsInChildren<VRLightSphere>();
      for (int i = 0; i < vrls.Length; i++) {
        vrls[i].enabled = enable;
      }

      Light[] lights = dLight.GetComponentsInChildren<Light>();
			for (int i=0; i < lights.Length; i++){
				lights[i].enabled = enable;;
			}
		}
   }
 
}
