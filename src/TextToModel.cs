/*
 * Tracks server-side text-to-model jobs and mirrors them as items in DownloadManagerController.
 * AddProcess queues a job locally; Update polls every CHECKTIME seconds while the queue is
 * non-empty, and CheckModel merges the server's job list into the queue, maps each job's phase to
 * bar progress and removes finished jobs. Succeeded jobs are fetched as .glb files by DownloadGLB
 * and handed to UserReosurce.UploadAIModel; failed or expired ones are deleted on the server.
 * handledIds keeps removed jobs from being re-added by later polls.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static APISender;
using static UserReosurce;

public class TextToModel : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the most recently awakened instance wins.
	/// </summary>
	public static TextToModel Instance;
	public enum ModelStatus
	{
		PENDING,
		IN_PROGRESS,
		SUCCEEDED,
		FAILED,
		EXPIRED
	}

	public enum TaskStatus
	{
		PENDING,
		PREVIEW,
		REFINE
	}

	/// <summary>
	/// One job: uid is the DownloadManagerController item key, id the server job id, progress the
	/// server value scaled to 0..1.
	/// </summary>
	public class TTMData
	{
		public int uid;
		public string id;
		public string modelName;
		public ModelStatus status;
		public TaskStatus task;
		public string url;
		public float progress;
	}

	public const int CREDIT = 15;
	public const float CHECKTIME = 5.0f;
	public const float MAXQUEUE = 2f;

	private float timer;
	private List<TTMData> tTMProcessQueue;
	/// <summary>
	/// Ids of jobs that left the queue after succeeding, failing or expiring; a poll that still
	/// lists them skips them. Dispose does not clear it.
	/// </summary>
	private HashSet<string> handledIds = new HashSet<string>();

	private void Awake()
	{
		Instance = this;
		timer = 0;
		tTMProcessQueue = new List<TTMData>();
	}

	/// <summary>
	/// The item is created before the server reports anything, so it shows the holding text at zero
	/// progress until a poll matches the id.
	/// </summary>
	public void AddProcess(string _id, string _modelName)
	{
		TTMData tTMData = new TTMData();
		tTMData.uid = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Upload, _modelName, "model", "glb", (uid) =>
		{

		}, "UploadItem/UploadingEstimatedTimeOver");

		tTMData.modelName = _modelName;
		tTMData.id = _id;
		tTMData.status = ModelStatus.PENDING;
		tTMData.task = TaskStatus.PENDING;

		DownloadManagerController.Instance.UpdateItemProgress(tTMData.uid, 0, I2.Loc.LocalizationManager.GetTranslation("TTM/Holding"), "");
		tTMProcessQueue.Add(tTMData);
	}

	void Update()
	{
		timer += Time.deltaTime;
		// Polling only runs while at least one job is queued, so server jobs not added by
		// AddProcess are picked up only once something is queued.
		if (timer >= CHECKTIME)
		{
			timer = 0;
			if (tTMProcessQueue.Count > 0)
			{
				CheckModel();
			}
		}
	}
	
	public async void CheckModel()
	{
		JObject ret = await APISender.Instance.GetGenerateModelStatus();
		JArray models = (JArray)ret["data"]["model_status"];
		// Every job the server returns, except those already handled, is either matched by id and
		// updated, or added to the queue.
		// This picks up jobs that were never registered through AddProcess.
		foreach (JObject obj in models)
		{
			if (handledIds.Contains(obj["id"].ToString()))
			{
				continue;
			}
			bool isFound = false;
			for (int i = 0; i < tTMProcessQueue.Count; i++)
			{
				if (tTMProcessQueue[i].id == obj["id"].ToString())
				{
					isFound = true;
					tTMProcessQueue[i].modelName = obj["model_name"].ToString();
					// Parsing ignores case, so a lowercase server value maps to the matching
					// member; a value matching no member throws.
					tTMProcessQueue[i].status = (ModelStatus)System.Enum.Parse(typeof(ModelStatus), obj["status"].ToString(), true);
					tTMProcessQueue[i].task = (TaskStatus)System.Enum.Parse(typeof(TaskStatus), obj["task"].ToString(), true);
					tTMProcessQueue[i].url = obj["url"].ToString();
					// The server sends a percentage, e.g. 45 becomes 0.45.
					tTMProcessQueue[i].progress = (float)obj["progress"] / 100;

					string wait = "UploadItem/UploadingEstimatedTimeOver";
					if (tTMProcessQueue[i].status == ModelStatus.IN_PROGRESS)
					{
						wait = "UploadItem/UploadingEstimatedTimeLess";
					}

					// Preview fills the first 30% of the bar and refine the remaining 70%: preview
					// at 0.5 shows 0.15, refine at 0.5 shows 0.65. A PENDING task leaves the bar
					// unchanged.
					if (tTMProcessQueue[i].task == TaskStatus.PREVIEW)
					{
						DownloadManagerController.Instance.UpdateItemProgress(tTMProcessQueue[i].uid, tTMProcessQueue[i].progress * 0.3f, I2.Loc.LocalizationManager.GetTranslation("TTM/Generating"), wait);
					}
					else if (tTMProcessQueue[i].task == TaskStatus.REFINE)
					{
						DownloadManagerController.Instance.UpdateItemProgress(tTMProcessQueue[i].uid, 0.3f + tTMProcessQueue[i].progress * 0.7f, I2.Loc.LocalizationManager.GetTranslation("TTM/Generating"), wait);
					}
				}
			}
			if (!isFound)
			{
				// A job the server lists but the queue lacks gets a new download item, filled the
				// same way as a matched job.
				TTMData tTMData = new TTMData();
				tTMData.uid = DownloadManagerController.Instance.AddDownLoadItem(DownloadManagerController.Type.Upload, obj["model_name"].ToString(), "model", "glb", (uid) =>
				{

				}, "");

				tTMData.modelName = obj["model_name"].ToString();
				tTMData.id = obj["id"].ToString();
				tTMData.status = (ModelStatus)System.Enum.Parse(typeof(ModelStatus), obj["status"].ToString(), true);
				tTMData.task = (TaskStatus)System.Enum.Parse(typeof(TaskStatus), obj["task"].ToString(), true);
				tTMData.url = obj["url"].ToString();
				tTMData.progress = (float)obj["progress"] / 100;

				string wait = "UploadItem/UploadingEstimatedTimeOver";
				if (tTMData.status == ModelStatus.IN_PROGRESS)
				{
					wait = "UploadItem/UploadingEstimatedTimeLess";
				}

				if (tTMData.task == TaskStatus.PREVIEW)
				{
					DownloadManagerController.Instance.UpdateItemProgress(tTMData.uid, tTMData.progress * 0.3f, I2.Loc.LocalizationManager.GetTranslation("TTM/Generating"), wait);
				}
				else if (tTMData.task == TaskStatus.REFINE)
				{
					DownloadManagerController.Instance.UpdateItemProgress(tTMData.uid, 0.3f + tTMData.progress * 0.7f, I2.Loc.LocalizationManager.GetTranslation("TTM/Generating"), wait);
				}
				tTMProcessQueue.Add(tTMData);
			}
		}

		List<string> failedIds = new List<string>();
		// Walks backwards so removing an entry does not shift entries not yet visited.
		for (int i = tTMProcessQueue.Count - 1; i >= 0; i--)
		{
			if (tTMProcessQueue[i].status == ModelStatus.SUCCEEDED)
			{
				TTMData data = tTMProcessQueue[i];
				tTMProcessQueue.Remove(data);
				handledIds.Add(data.id);
				// The job leaves the queue before the download starts, so the next poll does not
				// start a second download. Its id is remembered, so a later poll that still
				// lists it does not re-add it.
				StartCoroutine(DownloadGLB(data));
			}
			else if (tTMProcessQueue[i].status == ModelStatus.FAILED || tTMProcessQueue[i].status == ModelStatus.EXPIRED)
			{
				// The local entry is removed first; the server-side delete is awaited after the loop.
				TTMData data = tTMProcessQueue[i];
				tTMProcessQueue.Remove(data);
				handledIds.Add(data.id);
				DownloadManagerController.Instance.RemoveDownLoadItem(data.uid);
				failedIds.Add(data.id);
			}
		}
		// Deletes run one after another, after the queue is already updated.
		foreach (string failedId in failedIds)
		{
			await APISender.Instance.DeleteGenerateModel(failedId);
		}
	}

	IEnumerator DownloadGLB(TTMData data)
	{
		DownloadManagerController.Instance.UpdateItemProgress(data.uid, 0.8f, I2.Loc.LocalizationManager.GetTranslation("TTM/Saving"), "");
		// GetFileName drops any directory part of the model name, so a name like a/b saves as
		// b.glb.
		string initPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.GetFileName(data.modelName) + ".glb");

		using (UnityWebRequest webRequest = UnityWebRequest.Get(data.url))
		{
			yield return webRequest.SendWebRequest();

			// On failure only a warning is logged; the job is already out of the queue and in
			// handledIds, so no later poll retries it.
			if (webRequest.result == UnityWebRequest.Result.Success)
			{
				byte[] fileData = webRequest.downloadHandler.data;
				System.IO.File.WriteAllBytes(initPath, fileData);

				DownloadManagerController.Instance.RemoveDownLoadItem(data.uid);
				// The callback separates a cancel, success (payment data refreshed, then the
				// server job deleted) and any other message, shown as a popup and logged.
				new UserReosurce().UploadAIModel(data.id, initPath, async (errorMsg) =>
				{
					if (errorMsg == "cancel")
					{
						Loading.Instance.Remove();
					}
					else if (string.IsNullOrEmpty(errorMsg))
					{
						await DataHelper.Instance.SetupPaymentData(User.Instance.ID);
						await APISender.Instance.DeleteGenerateModel(data.id);
					}
					else
					{
						PopupView.ShowSimpleAlarmPopup(errorMsg);
						LogFile.Instance.WriteLog(errorMsg, true);
					}
				});
				System.IO.File.Delete(initPath);
			}
			else
			{
				Debug.LogWarning("Failed to download file: " + webRequest.error);
			}
		}
	}

	public int GetCurrentQueueCount()
	{
		return tTMProcessQueue.Count;
	}

	/// <summary>
	/// Resets polling and drops all queued jobs; handledIds is kept, so handled jobs stay skipped.
	/// </summary>
	public void Dispose()
	{
		timer = 0;
		tTMProcessQueue = new List<TTMData>();
	}
}
