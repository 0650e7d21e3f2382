using UnityEngine;

/// <summary>
/// Управляет открытием двери для 3dVCR.
/// Автоматически открывает объект, к котрому добавлен этот скрипт и
/// SphereCollider как тригер, когда в него входит пользователь и
/// закрывается когда он вышел из этой области.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(AudioSource))]
public class DoorTrigger : MonoBehaviour
{
	public	Transform	door;					/// [Полуавтоматически] Объект, избражающий открывающуюся дверь, которая будет открываться автоматически при триггере.
	public Animation	openCloseAnimation;     /// [Полуавтоматически] Объект с CloseDoor&OpenDoor анимациями
	public AudioClip	openDoorSound;			/// [Ручная] Звук открывания двери
	public AudioClip	closeDoorSound;			/// [Ручная] Звук закрывания двери

    private Quaternion closeRotation;			/// [Автоматически] Закрытое положения двери, куда она должна встать после автоматического закрытия                              
	private bool inAnimationStay;				/// [Автоматически] Слежка за тем, чтобы анимация открытия и закрытия двери не накладывалась друг друга

	public float speed = 3f;					/// [Ручная] Скорость закрытия/открытия двери, в градусах за секунду

	//-------------------------------------------------------------
	//	START
	//-------------------------------------------------------------
	void Awake ()
	{
		// The door's rotation at Awake is the closed pose that every later close returns to, so
		// door must already be assigned here.
		closeRotation = door.localRotation;
	}

	//---------------------------------------------------------------
	/// <summary>
	/// Вызывается, когда пользователь входит в триггерную область, и автоматически начинает открывать дверь.
	/// </summary>
	void OnTriggerEnter ()
	{
		StartCoroutine(OpenDoor());
	}

	//---------------------------------------------------------------
	/// <summary>
	/// Вызывается, когда пользователь выходит из триггерной области, и автоматически начинает закрывать дверь.
	/// </summary>
	void OnTriggerExit ()
	{
		StartCoroutine(CloseDoor());
	}

	//---------------------------------------------------------------
	/// <summary>
	/// Плавно открыть дверь.
	/// </summary>
	System.Collections.IEnumerator OpenDoor()
	{
		// Waits for any running open or close to finish. The flag is set before the first yield,
		// so two swings never drive the door at once.
		while (inAnimationStay == true)
		{
			yield return null;
		}
		inAnimationStay = true;

		GetComponent<AudioSource>().PlayOneShot(this.openDoorSound);

		if (this.openCloseAnimation == null)
		{
			// The swing direction follows the parent's X scale. A scale of 1 gives -90 degrees,
			// and a mirrored parent at -1 gives +90.
			Quaternion toRotation = Quaternion.AngleAxis(-90f * this.transform.parent.localScale.x, Vector3.up) * closeRotation;
			float time = 0f;
			while (time < 1f)
			{
				this.door.localRotation = Quaternion.Lerp(closeRotation, toRotation, time);
				yield return null;
				// time advances by speed per second as a fraction of the swing, so speed 3
				// finishes in about a third of a second. The line after the loop snaps to the
				// exact end pose.
				time += Time.deltaTime * this.speed; 
			}
			this.door.localRotation = toRotation;
		}
		else
		{
			this.openCloseAnimation["open_door_anim"].speed = 1;

			this.openCloseAnimation.Play("open_door_anim", PlayMode.StopAll);
			yield return new WaitForSeconds(this.openCloseAnimation["open_door_anim"].length);
		}

		inAnimationStay = false;
	}

	//---------------------------------------------------------------
	/// <summary>
	/// Плавно закрыть дверь.
	/// </summary>
	System.Collections.IEnumerator CloseDoor()
	{
		while (inAnimationStay == true)
		{
			yield return null;
		}
		inAnimationStay = true;

		if (this.openCloseAnimation == null)
		{
			Quaternion fromRotation = this.door.localRotation;
			float time = 0f;
			while (time < 1f)
			{ 
				this.door.localRotation = Quaternion.Lerp(fromRotation, closeRotation, time);
				yield return null;
				time += Time.deltaTime * this.speed; 
			}
			this.door.localRotation = closeRotation;
		} 
		else
		{
			// Closing replays the opening clip backwards from its end. The wait uses the full clip
			// length either way.
			this.openCloseAnimation["open_door_anim"].speed = -1;
			this.openCloseAnimation["open_door_anim"].time = this.openCloseAnimation["open_door_anim"].length;

			this.openCloseAnimation.Play("open_door_anim", PlayMode.StopAll);
			yield return new WaitForSeconds(this.openCloseAnimation["open_door_anim"].length);
		}

		// The close sound plays only after the door has shut, while the open sound plays at the
		// start.
		GetComponent<AudioSource>().PlayOneShot(this.closeDoorSound);

		inAnimationStay = false;
	}
}
