/*
 * Builds a composite furniture object by placing each component's loaded model under matching
 * "dum_" dummy objects in its hierarchy. StartBuild places the components one at a time, rebuilds
 * the material configs from the dummies, drops components queued for removal, then applies the
 * optional light, socle, notes and tabletop settings. SetUnitsGroup turns a group's units into
 * components keyed by dummy name and records them per group in prevGroupSetups; with rebuild on,
 * it calls Rebuild, which clears dummy children and reruns StartBuild. ReplaceComponentIE swaps
 * one component's model, rescales it and resyncs materials with a MaterialSetter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ModelsEngine;
using System;

public class FurnitureBuilder : MonoBehaviour {
	/// <summary>
	/// One dummy slot: the element to load, its model, and the instances placed under each matching
	/// dummy. When isUpdated is false, a dummy whose name contains "_rem" removes the component
	/// instead of placing it.
	/// </summary>
	[Serializable]
	public class FurnitureComponent{
		public string 				dummyName;
		public Model 				component;
		public List<GameObject>		instanceGO;
		public Element 				unit;
		public bool                  isUpdated;
	}

	public List<FurnitureComponent>  components;
	
	public Vector3 rootSize = Vector3.one;
	public Vector3 rootLotSize = Vector3.one;


	public Dictionary<string,Element>    		groups;
	public Dictionary<string, List<string>> 	prevGroupSetups;

	public List<MeshMatConfig>  		confs;
	
	
	public fo_LightSetup		lightSetupObj; 		///:relation(lightSetupCmps^0..1)
	public fo_SocleHeight		socleHeightObj;		///:relation(socleHeightCmps^0..1)
	public fo_SpecialNotes		specialNotesObj;	///:relation(specialNotesCmps^0..1)
	public fo_ShiftPaz			shiftPazObj; 		///:relation(shiftPazCmps^0..1)
	public fo_TabletopHeight	tabletopHeightObj;	///:relation(tabletopHeightCmps^0..1)
	public fo_BoxSize 			boxWidth;			///:relation(boxWidthCmps^0..1)
	public fo_BoxSize 			boxHeight;			///:relation(boxHeightCmps^0..1)
	public fo_BoxSize 			boxDepth;			///:relation(boxDepthCmps^0..1)
	
	public FurnitureControl furnitureControl;
	//extend compositer variables
	private List<GameObject> 			dummyGos;
	/// <summary>
	/// Components found on "_rem" dummies during placement. They are removed from components only
	/// after every placement has finished.
	/// </summary>
	private List<FurnitureComponent>	toDelete;
	/// <summary>
	/// Running number for default material captions. StartBuild resets it to 1, and each added
	/// config increments it.
	/// </summary>
	private int							idxMat;

	public IEnumerator StartBuild(){
		dummyGos = new List<GameObject>();
		toDelete = new List<FurnitureComponent>();
		idxMat = 1;
		for(int i=0; i<components.Count;i++){
			// Each component finishes loading and instantiating before the next one starts.
			yield return StartCoroutine ( SetComponentToPlace(components[i]) );
		}
		UpdateMatsConfigs();
		while( toDelete.Count>0 ){
			components.Remove(toDelete[0]);
			toDelete.RemoveAt(0);
		}


		yield return null; 
		// The one-frame yields around this message separate it from the placement frames. A
		// missing receiver is allowed.
		gameObject.SendMessage("InitRootSize",this, SendMessageOptions.DontRequireReceiver);
		yield return null; 
		if(lightSetupObj!=null){
			lightSetupObj.EnableUpLight(gameObject);
			lightSetupObj.EnableDownLight(gameObject);
		}
		if(socleHeightObj!=null){
			socleHeightObj.ApplyHeight(gameObject,false);
		}
		if(specialNotesObj!=null){
			specialNotesObj.AppliNotes(gameObject);
		}
		if(tabletopHeightObj!=null){
			tabletopHeightObj.ApplyHeight(gameObject, true, false);
		}

	}

	private IEnumerator SetComponentToPlace(FurnitureComponent fComponent){
		// The following code reads the last two characters, so names that are too short are
		// skipped.
		if(fComponent.dummyName.Length<3 ) {
			Debug.LogWarning("Dummy name: "+fComponent.dummyName+" is so short!");
			yield break;
		}

		//ищет dummy-шки по короткому имени
		List<GameObject> dummys = CUtility.GetObjectsByName(gameObject,"dum_" + fComponent.dummyName);
		string idNameRefiner = "";
		// Example: dummyName "shelf01" gives suffix "01"; if no dummy matches, a unit alias
		// "set_door" leads to a search for "dum_door01".
		string lastnumeric2 = fComponent.dummyName.Substring(fComponent.dummyName.Length - 2, 2);
		if(MathsEvaluator.IsNumeric(lastnumeric2 )){
			idNameRefiner = lastnumeric2;
		}

		//если не находит, ищет по старому имени
		if (dummys==null || dummys.Count<=0 ){
			dummys =  CUtility.GetObjectsByName(gameObject,"dum_" + fComponent.unit.alias.Split('_')[1] + idNameRefiner);
		}

		if(dummys == null){
			Debug.LogWarning ("Dummy not found "+fComponent.dummyName);
			yield break;
		}
		yield return StartCoroutine ( fComponent.unit.LoadObject());
		fComponent.component =  fComponent.unit.sourceGO;

		fComponent.instanceGO = new List<GameObject>  ();

		for(int i = 0;i<dummys.Count;i++){

			// The component's model is nulled, so the null check below also skips any later
			// dummies for it, and it is queued for removal.
			if (!fComponent.isUpdated && dummys[i].name.Contains ("_rem")) {
				fComponent.component = null;
				toDelete.Add (fComponent);
				continue;
			}

			if(fComponent.component!=null){

				FUtilities.AddIfNotContains(dummyGos,dummys[i]);
				// Instantiate returns a task that is yielded until its Result is ready.
				var task = fComponent.component.Instantiate();
				yield return task;
				GameObject instanceGO = task.Result;
				instanceGO.transform.position = dummys[i].transform.position;
				instanceGO.transform.rotation = dummys[i].transform.rotation;

				// World position and rotation are copied first, so parenting keeps the dummy's
				// placement. Resetting local scale to one makes the instance inherit the dummy's
				// scale.
				instanceGO.transform.parent = dummys[i].transform;
				instanceGO.transform.localScale = Vector3.one;
				LoadManager.PrepareElementToPOP(instanceGO); 
				MaterialsManager.SetupRealShadersByMatName(instanceGO, false);
				fComponent.instanceGO.Add(instanceGO);
				yield return null;  
				// Every script in the instance is told its root object and the name of the dummy
				// it hangs on.
				instanceGO.BroadcastMessage ("UpdateRoot",gameObject, SendMessageOptions.DontRequireReceiver);
				instanceGO.BroadcastMessage ("SetLinkDummy",dummys[i].name, SendMessageOptions.DontRequireReceiver);

				// A mesh collider is added only when the instance root has a MeshFilter.
				if(instanceGO.GetComponent<MeshFilter>()!=null){
					instanceGO.AddComponent<MeshCollider>();
				}
				instanceGO.AddComponent<ShowHintClickMe>().forGO = gameObject;
				
			}
		}
	}
	/// <summary>
	/// Prefixes "colored_" once to the shared material name of each colorable config. Because the
	/// material is shared, every renderer using it shows the new name.
	/// </summary>
	void UPDMATS(){
		for(int i=0; i<confs.Count;i++){
			if(confs[i].canBeColored && !confs[i].mr.sharedMaterial.name.Contains("colored_")){
				confs[i].mr.sharedMaterial.name = "colored_"+confs[i].mr.sharedMaterial.name;
			}
		}
	}

	/// <summary>
	/// Exact match on dummyName; a null list yields false.
	/// </summary>
	public bool ContainsComponent(string _id){
		if (components == null)
			return false;
		Debug.Log ("tr1 ");
		for(int i=0; i<components.Count; i++){
			Debug.Log (components[i].dummyName+" = "+_id);
			if(components[i].dummyName==_id)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Discards the old list and collects at most one config per object found by the "dum" name
	/// search.
	/// </summary>
	private void UpdateMatsConfigs(){
		confs = new List<MeshMatConfig>();
		var objectsByName = CUtility.GetObjectsByName(gameObject,  "dum");
		foreach(var go in objectsByName){
			AddMatsToConfs(go, go.name);
		}
	}
	/// <summary>
	/// Example: "dum_door_id-7" first gives "door", but the "id-" token overrides it, giving "7".
	/// Without it, "dum_door01" gives "door01".
	/// </summary>
	private string GetConfId(string dummName){
		string id = dummName.Split('_')[1];

		if(dummName.Contains("_id-")){
			var splitted = dummName.Split('_');
			for (int i = 0; i < splitted.Length; i++) {
				if (splitted[i].IndexOf("id-") == 0) {
					id = splitted[i].Split('-')[1];
					break;
				}
			}
		}
		return id;
	}
	private void AddMatsToConfs(GameObject component, string dummName){
		MeshRenderer[] mrs = component.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer mr in mrs){
			// Only direct children count. LastIndexOf equal to 0 means the name starts with
			// "colored" and contains no later "colored".
			if( (mr.transform.parent == component.transform) && (mr.sharedMaterial.name.LastIndexOf("colored")==0) ){
				MeshMatConfig mmc = new MeshMatConfig();
				// The default caption "material N" is replaced by the caption of any lot set whose
				// id equals the config id; the last match wins.
				mmc.caption = LanguageManager.GetTranslateWord("material") + " "+idxMat;
				string cpId = GetConfId(dummName);
			    if(furnitureControl!=null)
				{
					if (furnitureControl.lot.sets != null) {
						for (int i = 0; i < furnitureControl.lot.sets.Count; i++) {
							if (furnitureControl.lot.sets [i].id == cpId) {
								mmc.caption = LanguageManager.GetTranslateWord((furnitureControl.lot.sets [i]).caption);
							}
						}
					}
				}
				mmc.id = cpId;
				mmc.subId = cpId;
				mmc.matIndx = 0;
				mmc.mr = mr;
				confs.Add(mmc);
				idxMat ++;
				break;
			}
		}
	}


	public IEnumerator SetUnitsGroup(Element group) {
		yield return StartCoroutine (SetUnitsGroup (group, true));
	}

	/// <summary>
	/// With rebuid false, only the group's dummy names are recorded in prevGroupSetups; components
	/// are left as they are.
	/// </summary>
	public IEnumerator SetUnitsGroup(Element group, bool rebuid){
		List<Element> units = FabricatorManager.GetElementsByIds(group.elementsIds);
		List<FurnitureComponent> comps = new List<FurnitureComponent> ();
		var buildName = group.alias.Split('_')[1];
		List<string> prevGroupSetup = null;
		if (prevGroupSetups != null && prevGroupSetups.ContainsKey (buildName)) {
			prevGroupSetup = prevGroupSetups [buildName];
		}
		/// set new
		for (int i = 0; i < units.Count;i++)
		{
			Element currSet = units[i];
			string[] unitTokens = currSet.alias.Split('_');
			// The unit alias's second token is a comma list of dummy names. Example:
			// "unit_a01,b01" makes two components that share one loaded element.
			string[] dumms 		= unitTokens[1].Split(',');
			yield return StartCoroutine (currSet.LoadObject());

			for (var dummIdx = 0; dummIdx < dumms.Length; dummIdx++) {
				FurnitureComponent fc = new FurnitureComponent ();
				fc.dummyName = dumms [dummIdx];
				fc.component = currSet.sourceGO;
				fc.unit = currSet;
				comps.Add (fc);
			}
		}

		// Pieces recorded for other groups are marked as updated, so their "_rem" dummies do not
		// remove them during the rebuild.
		if (prevGroupSetups != null & rebuid) {
			/// if build similar composite -> mark prev pieces as an actial
			foreach (string key in prevGroupSetups.Keys) {
				if (key != buildName) {
					foreach (string prevSetupGroup in prevGroupSetups [key]) {
						for (int i = 0; i < components.Count; i++) {
							if (prevSetupGroup == components [i].dummyName) {
								components [i].isUpdated = true;
							}
						}
					}
				}
			}	
		}
		/// start build
		prevGroupSetup = new List<string> ();
		// Every component with the same dummy name is replaced by the new piece; if none matches,
		// the piece is appended.
		foreach (FurnitureComponent piece in comps) {
			if (rebuid) {
				bool superVstavkaIsExists = false;
				for (int i = 0; i < components.Count; i++) {
					if (piece.dummyName == components [i].dummyName) {
						components [i] = piece;
						components [i].isUpdated = true;
						superVstavkaIsExists = true;
					}
				}
				if (!superVstavkaIsExists) {
					piece.isUpdated = true;
					components.Add (piece);
				}
			}
			prevGroupSetup.Add (piece.dummyName);
		}
		if (prevGroupSetups == null) {
			prevGroupSetups = new Dictionary<string, List<string>> ();
		}
		if (prevGroupSetups.ContainsKey (buildName)) {
			prevGroupSetups [buildName] = prevGroupSetup;
		} else {
			prevGroupSetups.Add (buildName, prevGroupSetup);
		}

		if (rebuid) {
			yield return StartCoroutine (Rebuild ());
			if (furnitureControl != null) {
				furnitureControl.CompositeObjectRebuilded ();
			}
		}
	}
	
	/// <summary>
	/// The old instance list is saved in tGO before SetComponentToPlace replaces it. The old
	/// instances are destroyed only after the new ones are scaled.
	/// </summary>
	public IEnumerator ReplaceComponentIE(Element el, string compName){
		yield return StartCoroutine(el.LoadObject());
		if(el.sourceGO == null){
			Debug.LogWarning( string.Format("Error then load element {0}(url: {1})",el.id,el.url));
			yield break;
		}
		Debug.Log (string.Format("replace to {0}({2}), at id {1}",el.id, compName, el.sourceGO.Data.RootGameObject.name));
		bool remBycompname = false;
		
		
		List<string> dummysNames = new List<string>();
		
		for(int i=0; i< components.Count; i++){
			if(components[i].dummyName.Equals(compName)){
				
				List<GameObject> tGO = components[i].instanceGO;
				components[i].component = el.sourceGO ;
				components[i].unit = el;
				components[i].isUpdated = true;
				yield return StartCoroutine(SetComponentToPlace(components[i]));
				
				Vector3 oSize = rootSize;
				
				if(components[i].instanceGO!=null){
					foreach(GameObject cIGO in components[i].instanceGO){
						foreach(FurnitureScaler fs in cIGO.GetComponentsInChildren<FurnitureScaler>()){
							
							// SetScale is invoked by name with rootSize and rootLotSize, so the
							// new instance takes on the current dimensions.
							CUtility.InvokeParams(fs, "SetScale", new object[]{ new FurnitureScaler.SS(oSize, rootLotSize) });
						}
						// Collects the distinct dummy names under each instance's parent dummy;
						// their config ids drive the material re-setup below.
						List<GameObject> dgos = CUtility.GetObjectsByName(cIGO.transform.parent.gameObject,"dum");
						for(int jk=0; jk<dgos.Count; jk++){
							if(dummysNames.Contains( dgos[jk].name ))
								continue;
							dummysNames.Add ( dgos[jk].name );
						}
					}
				}
				foreach(GameObject cIGO in tGO){
					GameObject.Destroy(cIGO);
				}
			}
		}
		
		if(remBycompname){
			List<GameObject> lgo = CUtility.GetObjectsByName(gameObject,"dum_");
			foreach(GameObject go in lgo){
				if(go.name.Contains("rem"+compName)){
					foreach(Transform t in go.transform ){
						Destroy(t.gameObject);
					}
				}
			}
		}
		yield return null; 
		if(furnitureControl!=null){
			furnitureControl.CompositeObjectRebuilded();
		}
		
		yield return null; 
		// Order matters: rebuild the configs, merge them into the MaterialSetter, request a
		// re-setup for each config id, then rename the colorable materials.
		UpdateMatsConfigs();
		yield return null; 
		SyncMRMats();
		for(int i=0; i< dummysNames.Count; i++){
			gameObject.SendMessage("ResetupMatByIdFrom3D",GetConfId(dummysNames[i]));
		}
		
		yield return null;
		UPDMATS();
		yield return null;
	}
	
	/// <summary>
	/// Matches each config to a MaterialSetter config by id. An empty renderer is filled in, and
	/// the same renderer counts as found. Otherwise the config is appended, so one id can end up
	/// with several renderers.
	/// </summary>
	private void SyncMRMats(){
		MaterialSetter ms = gameObject.GetComponent<MaterialSetter>();
		if( (ms==null) || ms.confs==null || confs==null)
			return;
		for(int i=0; i<confs.Count; i++){
			MeshMatConfig confTocheck =  confs[i];
			bool searched = false;
			for(int j=0; j<ms.confs.Count; j++){
				MeshMatConfig confWere = ms.confs[j];
				if(confTocheck.id == confWere.id){
					if(confWere.mr == null){
						confWere.mr = confTocheck.mr;
						searched = true;
						break;
					}else if(confWere.mr == confTocheck.mr){
						searched = true;
						break;
					}
				}
			}
			if(!searched){
				ms.confs.Add(confTocheck);
			}
		}
		
	}

	/// <summary>
	/// Empties only direct-child dummies not named "_unrem". Destroy takes effect at the end of the
	/// frame, and the yield lets that happen before StartBuild places new instances.
	/// </summary>
	public IEnumerator Rebuild(){
		List<GameObject> lgo = CUtility.GetObjectsByName(gameObject,"dum_");
		foreach(GameObject go in lgo){
			if(go.transform.parent != transform || go.name.Contains("_unrem")){
				continue;
			}
			foreach(Transform t in go.transform ){
				Destroy(t.gameObject);
			}
		}
		
		gameObject.SendMessage("InitInitSize", SendMessageOptions.DontRequireReceiver); //should update root size
		
		yield return null;
		
		yield return StartCoroutine(StartBuild ());
		if (MaterialSetterGUI.handler != null) {
			MaterialSetterGUI.handler.Invoke ("ResetColors", 0f);
		}
	}
   

}
