using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalUserAuth : MonoBehaviour
{
	public UserObject user;
	public string lang = "en";

	public bool useTestServer;

	public int teamIdForActivate = -1;

	/// <summary>
	/// Runs in Awake so the server choice is in place before Start sends the login request.
	/// </summary>
	private void Awake()
	{
		//запускаем инициализацию сетевого слоя сценария разработки
		WWWHelper.useTestServer = useTestServer;
	}

	private IEnumerator Start()
	{
		float timeStart = Time.realtimeSinceStartup;

		//Инициализируем переменную языка которая является глобальной в приложении
		UGlobalParameters.lang = lang;
		//инициализируем переменную пользователем, которая так же глобальная в приложении
		UGlobalParameters.CurrentUser = user;

		//запускаем логин пользователя и инициализацию каталога
		yield return user.AuthorizeAndInitialize();

		Debug.Log($"TTT====> Login and init for {Time.realtimeSinceStartup - timeStart} sec");
		Debug.Log($"TTT====> User {user.Id} {user.name}");

		// The default of -1 skips team activation.
		if (teamIdForActivate > 0)
		{
			// Teams load in a separate coroutine started during init, so the lookup has to wait
			// for that flag.
			yield return new WaitUntil(() => { return user.TeamsInitialized; });

			Debug.Log($"TTT====> Teams init for {Time.realtimeSinceStartup - timeStart} sec");

			TeamObject activeTeam = user.GetTeam(teamIdForActivate);
			if (activeTeam != null)
			{
				yield return activeTeam.Initialize();

				yield return activeTeam.Activate(true);

				Debug.Log($"TTT====> Team {activeTeam.Id} is {(activeTeam.IsActive ? "active" : "inactive")} for {Time.realtimeSinceStartup - timeStart} sec");
			}
		}
	}
}
