/*
 * Saves a project's serialized state locally and uploads it to the server. A per-frame loop
 * watches the serializer's timestamp and calls SaveLastSerializedStateNow when it moves. The save
 * serializes the snapshot to bytes, skips work when their MD5 matches the last saved checksum,
 * writes a local save and a temporary backup, then posts a multipart form. _lastSaveProjectStatus
 * moves between SuccessfullyLocal and Successfully. While only the local copy exists, the pending
 * bytes stay in _temporarySaveBts and the loop retries the upload when connected. Dispose only
 * sets a flag that ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class ProjectSaver : IDisposable
{
	private bool _disposed;

	/// <summary>
	/// Serializer timestamp already handled; the loop compares it with LastSerializeTimeStamp to
	/// detect a new snapshot.
	/// </summary>
	private long prevLastSerializeTimeStamp;

	/// <summary>
	/// Filled from the server's lastModified reply and reset to 0 when the user chooses to
	/// overwrite a project open elsewhere.
	/// </summary>
	private double lastModified;

	private readonly ProjectSerializer _flatSerializer;

	private readonly Project _project;

	private readonly UserObject _userObject;

	private readonly TeamObject _teamObject;

	private SaveProjectStatus _lastSaveProjectStatus;

	private readonly Action<SaveProjectStatus> _onProjectSaved;

	private Flat _flat => _project?.Flat;

	public bool SaveInProcess { get; private set; }

	public long LastSaveTimeStump { get; private set; }

	private byte[] lastSaveThumbData { get; set; }

	/// <summary>
	/// MD5 of the bytes last recorded as saved. When empty or null, HasUnsavedData treats any bytes
	/// as unsaved.
	/// </summary>
	private string checksumOfLastSave { get; set; } = "";

	private const string LastModifiedKey = "lastModified";

	/// <summary>
	/// Bytes and checksum waiting for upload. They are kept until a sync ends with Successfully, so
	/// later loop passes can retry them.
	/// </summary>
	private byte[] _temporarySaveBts;

	private string _temporarySaveChecksum;

	public ProjectSaver(Project project, ProjectSerializer flatSerializer, UserObject userObject, TeamObject teamObject = null, Action<SaveProjectStatus> onProjectSaved = null)
	{
		_project = project;
		_flatSerializer = flatSerializer;
		_teamObject = teamObject;
		_userObject = userObject;
		_onProjectSaved = onProjectSaved;
		prevLastSerializeTimeStamp = flatSerializer.LastSerializeTimeStamp;
		LastSaveTimeStump = PostUtility.TimeStampMilliSeconds;
		// Baseline checksum taken from the serializer's starting state, so an untouched project is
		// not uploaded on the first pass.
		UpdateHashLastSavedData(ProjectSaverStatic.SerializeProject(_flatSerializer.LastSerializedState, ProjectSaverStatic.FileFormat));
		UpdateLastSerializedStateCycle();
	}

	/// <summary>
	/// Yields every frame. A changed serializer timestamp starts a save unless one is running.
	/// Otherwise, while the status is SuccessfullyLocal, it retries the pending upload when
	/// connected and then waits 10 seconds if the status is still not Successfully.
	/// </summary>
	private async void UpdateLastSerializedStateCycle()
	{
		while (!_disposed)
		{
			await Task.Yield();
			if (prevLastSerializeTimeStamp != _flatSerializer.LastSerializeTimeStamp)
			{
				if (_disposed)
				{
					break;
				}
				if (!SaveInProcess)
				{
					await SaveLastSerializedStateNow();
				}
			}
			else
			{
				if (_lastSaveProjectStatus != SaveProjectStatus.SuccessfullyLocal)
				{
					continue;
				}
				if (ConnectToServerChecker.Connected)
				{
					await SyncTemporaryLocalSave();
				}
				if (_lastSaveProjectStatus != SaveProjectStatus.Successfully)
				{
					await Task.Delay(10000);
				}
			}
		}
	}

	public async Task SaveLastSerializedStateNow()
	{
		if (_project.ViewOnly)
		{
			// A view-only project is saved only to recover from a license error: last status
			// ErrorLicense, project active, and team present, active and current. Clearing the
			// checksum forces the next comparison to report changes, and the project is announced
			// again as editable.
			if (_lastSaveProjectStatus != SaveProjectStatus.ErrorLicense || !_project.IsActive || !(_teamObject != null) || !_teamObject.IsActive || !_teamObject.IsCurrent)
			{
				return;
			}
			checksumOfLastSave = null;
			_lastSaveProjectStatus = SaveProjectStatus.SuccessfullyLocal;
			_project.ViewOnly = false;
			ProjectsManager.CallOnCurrentProjectChange(_project);
		}
		SaveInProcess = true;
		Log("need save");
		byte[] bts = null;
		bool done = false;
		// Serialization reports through a callback. The wait allows 60 seconds counted in frame
		// deltaTime. On timeout bts stays null, so HasUnsavedData returns false and the save ends
		// without writing anything.
		ProjectSaverStatic.SerializeProjectAsync(_flatSerializer.LastSerializedState, ProjectSaverStatic.FileFormat, delegate(byte[] bbs)
		{
			done = true;
			bts = bbs;
		});
		float twait = 60f;
		while (!done)
		{
			await Task.Yield();
			twait -= Time.deltaTime;
			if (twait <= 0f)
			{
				UITHintManager.ShowHintFromTranslation("project saved error");
				Debug.LogError("NSPS: Project serialization timed out");
				break;
			}
		}
		Log("serialize done");
		if (!HasUnsavedData(bts, out var checksum))
		{
			// Marks this snapshot as handled so the loop does not retrigger a save for unchanged
			// content.
			prevLastSerializeTimeStamp = _flatSerializer.LastSerializeTimeStamp;
			SaveInProcess = false;
			Log("no changes in the project");
			return;
		}
		if (_project.IsActive)
		{
			// The 400×226 JPEG thumbnail is refreshed only for the active project; otherwise the
			// previous thumbnail bytes are reused in the upload.
			lastSaveThumbData = ThumbManager.CreateThumb(400, 226).EncodeToJPG();
		}
		if (ProjectsLocalStorage.AddLocalSave(_project.ProjectId, _userObject?.Id, bts, lastSaveThumbData))
		{
			_lastSaveProjectStatus = SaveProjectStatus.SuccessfullyLocal;
			Log("save project local successfuly");
		}
		else if (_lastSaveProjectStatus == SaveProjectStatus.Successfully)
		{
			_lastSaveProjectStatus = SaveProjectStatus.SuccessfullyLocal;
		}
		ProjectSaverStatic.AddTemporaryProjectBackup(_project.ProjectId, bts, showDialog: false);
		ProjectSaverStatic.TryGetTemporaryProject(_project.ProjectId, out var _, out var timeStump);
		// The NTP delta shifts the backup timestamp only for the log line below.
		timeStump += (int)NTPClient.DeltaTimeInSeconds;
		Debug.Log($"Project {_project.ProjectId} saved to temp at {timeStump}, delta sync {NTPClient.DeltaTimeInSeconds} sec");
		_temporarySaveChecksum = checksum;
		_temporarySaveBts = bts;
		await SyncTemporaryLocalSave();
		// The temporary backup is deleted only once the server accepted the upload; otherwise it
		// remains for recovery.
		if (_lastSaveProjectStatus == SaveProjectStatus.Successfully)
		{
			ProjectSaverStatic.RemoveTemporaryProjectBackup(_project.ProjectId);
		}
		SaveInProcess = false;
	}

	/// <summary>
	/// Does nothing without pending bytes and a checksum. The finally block runs even if the upload
	/// throws: it marks the snapshot handled, records the save time, reports the current status,
	/// and clears the pending data only on Successfully.
	/// </summary>
	private async Task SyncTemporaryLocalSave()
	{
		if (_temporarySaveBts != null && !string.IsNullOrEmpty(_temporarySaveChecksum))
		{
			try
			{
				await SyncProjectToServer(_project, _flatSerializer.LastSerializedState, _temporarySaveBts, 0.0, _temporarySaveChecksum);
			}
			catch (Exception ex)
			{
				Debug.Log("On sync project state to server ex: " + ex.Message);
			}
			finally
			{
				prevLastSerializeTimeStamp = _flatSerializer.LastSerializeTimeStamp;
				LastSaveTimeStump = PostUtility.TimeStampMilliSeconds;
				_onProjectSaved?.Invoke(_lastSaveProjectStatus);
				Log("sync project to server finally");
				if (_lastSaveProjectStatus == SaveProjectStatus.Successfully)
				{
					_temporarySaveBts = null;
					_temporarySaveChecksum = null;
				}
			}
		}
	}

	public void Dispose()
	{
		_disposed = true;
	}

	/// <summary>
	/// Fills in a missing checksum with the MD5 of bts. A non-current team skips the upload and
	/// leaves the status at SuccessfullyLocal. With auto-export enabled, it waits up to 60 seconds
	/// for the estimate export while the zero-pay window flag is off; the flag is restored in the
	/// export's completion callback.
	/// </summary>
	private async Task SyncProjectToServer(Project project, FSFlat conf, byte[] bts, double lastModified, string checkSum = null)
	{
		if (string.IsNullOrEmpty(checkSum))
		{
			checkSum = CEncrypt.Md5Sum(bts);
		}
		if (_teamObject != null && !_teamObject.IsCurrent)
		{
			Debug.Log("Project saving break, team " + _teamObject.name + " is not current.");
			_lastSaveProjectStatus = SaveProjectStatus.SuccessfullyLocal;
			return;
		}
		if (UGlobalParameters.clientConfig.autoexportEstimateOnSave)
		{
			bool sb = UGlobalParameters.clientConfig.showApllyZeroPayWindow;
			UGlobalParameters.clientConfig.showApllyZeroPayWindow = false;
			bool wait = true;
			CommonHelper.RunCoroutine(HiddenControlPanel.ExportEstimateIE(project.Flat, false, null, null), delegate
			{
				UGlobalParameters.clientConfig.showApllyZeroPayWindow = sb;
				wait = false;
			});
			float twait = 60f;
			while (wait)
			{
				await Task.Yield();
				twait -= Time.deltaTime;
				if (twait <= 0f)
				{
					break;
				}
			}
		}
		Dictionary<string, object> save = new Dictionary<string, object>
		{
			{
				"file",
				new MultipartFormFileSection("file", bts, "file.u3d", "multipart/form-data")
			},
			{
				"state",
				JSON.JsonEncodeH(project.Flat.projectState, useToJson: true)
			},
			{
				"floorsOrder",
				project.Flat.FloorsOrder
			},
			{
				"groundLevel",
				0
			},
			{
				"version",
				FSFlat.CurrentFileVersion
			},
			{ "checksum", checkSum }
		};
		if (lastSaveThumbData != null)
		{
			save.Add("thumb", new MultipartFormFileSection("thumb", lastSaveThumbData, "thumb.jpg", "image/jpeg"));
		}
		if (!string.IsNullOrEmpty(UGlobalParameters.sourceString))
		{
			save.Add("source", UGlobalParameters.sourceString);
		}
		// Project ID "0" marks a project not yet on the server, so the name is sent instead of an
		// id. SendSaveRequest then adopts the id the server returns.
		if (project.ProjectId != "0")
		{
			save.Add("id", project.ProjectId);
		}
		if (project.ProjectId == "0")
		{
			save.Add("name", project.ProjectName);
		}
		WWWHelper.AddCommonPartToRequest(save);
		string specSting = JSON.JsonEncode(SpecificationManager.CalculateSpecification(project.Flat.currentFloor, conf));
		if (!string.IsNullOrEmpty(specSting))
		{
			save.Add("specification", specSting);
		}
		string detailsString = DetailsManager.CalculateForFlat(project.Flat, _userObject?.CatalogObject);
		if (!string.IsNullOrEmpty(detailsString))
		{
			save.Add("details", detailsString);
		}
		if (HiddenControlPanel.AdministaratorModeEnabled)
		{
			Debug.LogFormat("Specification: {0}", specSting);
		}
		TimeExpiredCalculator.TimeExpiredValue timeExpired = TimeExpiredCalculator.TimeExpired;
		save.Add("time_expired", timeExpired.timeExpiredTotal.ToString());
		save.Add("time_expired_exportwidget", timeExpired.timeExpiredWidget.ToString());
		// Planning time is total minus widget time clamped to [0, 1000000000]; for example, total
		// 500 and widget 700 gives 0.
		save.Add("time_expired_planing", Mathf.Clamp(timeExpired.timeExpiredTotal - timeExpired.timeExpiredWidget, 0, 1000000000).ToString());
		// This is the method's lastModified parameter, which shadows the field;
		// SyncTemporaryLocalSave passes 0.0.
		if (lastModified != 0.0 && project.ProjectId != "0")
		{
			save.Add("lastModified", lastModified.ToString());
		}
		string lotsStat = AnalyticsManager.GetLotsUsedInProjectForStat(project.Flat);
		if (!string.IsNullOrEmpty(lotsStat))
		{
			save.Add("lots", lotsStat);
		}
		await SendSaveRequest(save, project.ProjectId, 0);
		// Records these bytes as the last saved state, so HasUnsavedData compares future snapshots
		// against them.
		UpdateHashLastSavedData(bts);
	}

	/// <summary>
	/// Posts the form through a coroutine and polls until it ends. Retries recurse with retryCount
	/// + 1, and a count above 5 returns without sending. Only a response accepted by
	/// ServerErrorAnalizer sets Successfully; other outcomes keep the previous status unless a
	/// branch below sets one.
	/// </summary>
	private async Task SendSaveRequest(Dictionary<string, object> wForm, string projectID, int retryCount = 0)
	{
		Log("Start save project " + projectID);
		if (retryCount > 5)
		{
			return;
		}
		bool notSaved = true;
		string responce = "";
		string strError = string.Empty;
		bool end = false;
		CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/save/", wForm, delegate(string resp)
		{
			responce = resp;
		}, delegate(string err)
		{
			strError = err;
		}, false, true, false), delegate
		{
			end = true;
		});
		while (!end)
		{
			await Task.Yield();
		}
		Log("Save res: " + responce + ", err: " + strError);
		if (string.IsNullOrEmpty(strError))
		{
			if (ServerErrorAnalizer.AnalizeResponse(JSON.JsonDecodeH(responce), out var dictionaryElem, out strError, showHint: false))
			{
				// Stays "0" when the reply carries no element, and the project id is reset only
				// for a new project that received a real id.
				string newId = "0";
				if (dictionaryElem != null)
				{
					newId = dictionaryElem.TryGetString("projectId");
					lastModified = dictionaryElem.TryGetLong("lastModified", (long)lastModified);
					dictionaryElem.TryGetString("pathFile");
				}
				if (projectID == "0" && newId != "0")
				{
					_project.ResetProjectId(newId);
				}
				notSaved = false;
			}
			else
			{
				notSaved = true;
				Debug.LogWarning("Save project error: " + strError);
				if (strError.Contains("Out of limit"))
				{
					ProjectSaverStatic.ShowBaloonCreateRenderLate(JSON.JsonDecodeH(responce), LanguageManager.GetTranslateWord("206_project_limit"));
				}
				else if (strError.Contains("Cannot verify checksums"))
				{
					UITHintManager.ShowHintFromTranslation("error saving selected to project");
				}
				else if (strError.Contains("Checksums not match"))
				{
					UITHintManager.ShowHintFromTranslation("error saving selected to project");
				}
				else if (strError.Contains("Access denied"))
				{
					UITHintManager.ShowHintFromTranslation("save project access denied");
				}
				else if (strError.Contains("Not enough disk space"))
				{
					UITHintManager.ShowHintFromTranslation("Not enough disk space");
				}
				else
				{
					if (strError.Contains("Project is open in another editor"))
					{
						// Cancel marks the save Canceled. Overwrite sets lastModified to 0 in the
						// form and resends. Either way the return skips the status update at the
						// end.
						bool waitForAnswer = true;
						bool doSave = false;
						ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"), LanguageManager.GetTranslateWord("proj_open_in_another"), LanguageManager.GetTranslateWord("overwrite"), LanguageManager.GetTranslateWord("dont_save"), delegate
						{
							waitForAnswer = false;
							_lastSaveProjectStatus = SaveProjectStatus.Canceled;
						}, delegate
						{
							waitForAnswer = false;
							doSave = true;
							lastModified = 0.0;
							if (wForm.ContainsKey("lastModified"))
							{
								wForm["lastModified"] = lastModified;
							}
							else
							{
								wForm.Add("lastModified", lastModified);
							}
						}, _invokeCancel: true);
						while (waitForAnswer)
						{
							await Task.Yield();
						}
						if (doSave)
						{
							await SendSaveRequest(wForm, projectID, retryCount + 1);
						}
						return;
					}
					// Asks the team to issue a license. If the team is still inactive, the status
					// becomes ErrorLicense, which later lets SaveLastSerializedStateNow re-enable
					// a view-only project. Otherwise it refreshes the license fields and resends.
					if (strError.Contains("Invalid license") && _teamObject != null && (_teamObject.IsActive || _project.IsActive) && _teamObject.IsCurrent)
					{
						end = false;
						CommonHelper.RunCoroutine(_teamObject.IssueLicense(), delegate
						{
							end = true;
						});
						while (!end)
						{
							await Task.Yield();
						}
						if (!_teamObject.IsActive)
						{
							UITHintManager.ShowHintFromTranslation("Invalid license");
							UIAPI.CallUI("shortageTeamLicense");
							_lastSaveProjectStatus = SaveProjectStatus.ErrorLicense;
							return;
						}
						WWWHelper.UpdateLicenseIn(wForm);
						await SendSaveRequest(wForm, projectID, retryCount + 1);
						return;
					}
				}
			}
		}
		else
		{
			Debug.LogError("Save project error: " + strError);
			notSaved = true;
		}
		if (!notSaved)
		{
			_lastSaveProjectStatus = SaveProjectStatus.Successfully;
		}
	}

	private void UpdateHashLastSavedData(byte[] bts)
	{
		checksumOfLastSave = ((bts != null) ? CEncrypt.Md5Sum(bts) : "");
	}

	/// <summary>
	/// Null bytes mean nothing to save and return false, and an empty baseline means everything is
	/// unsaved. Otherwise the result is whether the new MD5 differs from the last saved one.
	/// </summary>
	private bool HasUnsavedData(byte[] bytes, out string checksum)
	{
		checksum = null;
		if (bytes == null)
		{
			return false;
		}
		checksum = CEncrypt.Md5Sum(bytes);
		if (string.IsNullOrEmpty(checksumOfLastSave))
		{
			return true;
		}
		Log("Check for changes in project current hash: " + checksum + "\nlast saved hash: " + checksumOfLastSave);
		return !checksum.Equals(checksumOfLastSave);
	}

	private void Log(string mess)
	{
		Debug.Log(_flat.MyProject.ProjectId + ": NSPS: " + mess);
	}
}
