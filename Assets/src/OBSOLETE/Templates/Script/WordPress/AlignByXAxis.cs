/*
 * Fills this object's x extent with evenly spaced copies of sourceObject, scaled so together they
 * cover the width. Start and GenerateObject set the lot and then call AlignByX, and Reinstall
 * calls it again. Each run destroys the copies kept in goses before making new ones. OnDestroy
 * removes them as well, and sourceObject is hidden after copying.
 */
using UnityEngine;

//For platbands or other objects
public class AlignByXAxis : MonoBehaviour {

	public GameObject sourceObject;

	[Tooltip("Size of one plane")]
	public Vector3 sizeOfElement = Vector3.one;
	Lot mylot;
	GameObject[] goses;

	private void Start()
	{
		Debug.LogError("Start:GenerateObject");
        POPObject pop = CUtility.GetPOPObject(gameObject);
        if (pop != null)
        {
            mylot = pop.lot;
        }
		AlignByX();
	}
	private void GenerateObject (Lot lot)
	{
		Debug.LogError("GenerateObject");
		mylot = lot;
		AlignByX();
	}

    private void Reinstall()
    {
        AlignByX();
    }
    private void AlignByX () {
		// Without a lot nothing is built, since the copy scale depends on its size.
		if (mylot == null) {
			return;
		}
		//Find size
		float sizeOfTransform = transform.localScale.x;

		// Width 2.5 with element size 1 gives 3 copies, each 0.833 wide.
		int countOfElements = Mathf.CeilToInt(sizeOfTransform / sizeOfElement.x);
		float realSize = sizeOfTransform / countOfElements;

		// Shifts back by half of (width minus one copy) to reach the first copy's centre; for 2.5
		// and 0.833 this is 0.833, so copies sit at -0.833, 0 and 0.833.
		Vector3 startPos = transform.position - transform.right * ((sizeOfTransform - realSize) * 0.5f);

		//Destroy all elements
		DestroyElements();

		
		// The lot's x size is taken as the copy's width at scale 1.
		Vector3 localScale = new Vector3(realSize / mylot.size.x, transform.localScale.y, sourceObject.transform.localScale.z);

		goses = new GameObject[countOfElements];

		for (int i = 0; i < countOfElements; i++) {
			Vector3 p = startPos + transform.right * (float)i * realSize;
			GameObject g = GameObject.Instantiate(sourceObject, p, transform.rotation);
			goses[i] = g;
			g.SetActive(true);
			g.transform.localScale = localScale;
		}

		sourceObject.SetActive(false);
	}

	private void DestroyElements () {
		if (goses == null) {
			return;
		}
		for (int i = 0; i < goses.Length; i++) {
			Destroy(goses[i]);
		}
	}

	private void OnDestroy()
	{
		DestroyElements();
	}
}
