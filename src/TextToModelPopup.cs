/*
 * Sends a text-to-model request. Setup shows the user's combined plan and user points. Generate
 * checks inputs and limits, turns the selected style toggle into a style string and calls the API.
 * A successful reply queues the returned job id in TextToModel under the model name and deducts 15
 * points locally.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using System.Threading;
using I2.Loc;

public class TextToModelPopup : BasicUI
{
    /// <summary>
    /// Values line up with positions in styleToggleGroups; Auto and Realistic both send
    /// "realistic".
    /// </summary>
    private enum ArtStyle
    {
        Auto,
        Realistic,
        Cartoon,
        Sculpture,
        LowPoly,
        PBR
    }
    public Button closeBtn;

    public InputFieldPlus modelName;
    public List<Toggle> styleToggleGroups;
    public InputFieldPlus prompt;
    public InputFieldPlus negativePrompt;

    public Button purchaseUsage;
    public Button generate;

    public LocalizationParamsManager localizationParamsManager;

    private CancellationTokenSource cancellationTokenSource;

    private SettingData CurrentSettingData
    {
        get
        {
            return DataStorage.Instance.SettingData.GetAllData()[0] as SettingData;
        }
    }

    public void Setup()
    {
        localizationParamsManager.SetParameterValue("value", (User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining())
                                                             .ToString());
        AddListener();
    }


    private void AddListener()
    {
        closeBtn.onClick.AddListener(OnClose);
        generate.onClick.AddListener(Generate);
        purchaseUsage.onClick.AddListener(() => { Application.OpenURL(CurrentSettingData.PURCHASE_POINT_URL); });
    }

    private async void Generate()
    {
        // Checks run in order and stop at the first failure: name and prompt must be non-empty,
        // both prompts at most 500 characters, storage used below the maximum, fewer than 2 queued
        // jobs and at least 15 points in total. A 500-character prompt passes; 501 is rejected.
        if (string.IsNullOrEmpty(modelName.text))
        {
            PopupView.ShowSimpleAlarmPopup("TTM/PleaseEnterModelName");
            return;
        }
        if (string.IsNullOrEmpty(prompt.text))
        {
            PopupView.ShowSimpleAlarmPopup("TTM/PleaseEnterPrompt");
            return;
        }
        if (prompt.text.Length > 500)
        {
            PopupView.ShowSimpleAlarmPopup("TTM/PromptLengthTooLong");
            return;
        }
        if (negativePrompt.text.Length > 500)
        {
            PopupView.ShowSimpleAlarmPopup("TTM/NegativePromptLengthTooLong");
            return;
        }

        long resourceSize = User.Instance.GetUsedStorageSize();
        long resourceMaxSize = User.Instance.GetMaxStorageSize();

        if (resourceSize >= resourceMaxSize)
        {
            PopupView.ShowSimpleAlarmPopup("Resource/Insufficient");
            return;
        }

        else if (TextToModel.Instance.GetCurrentQueueCount() >= 2)
        {
            // The translation's {value} placeholder is filled with the same limit of 2.
            PopupView.ShowSimpleAlarmPopup(LocalizationManager.GetTranslation("TTM/OverMaxQueue", false).Replace("{value}", "2"));
            return;
        }
        else if (User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining() < 15)
        {
            PopupView.ShowSimpleAlarmPopup("TTM/InsufficientPoint");
            return;
        }


        // The first toggle that is on picks the style; if none is on, type stays 0 and Auto's
        // "realistic" is sent. With toggle 4 on, "low-poly" is sent.
        int type = 0;
        foreach (Toggle toggle in styleToggleGroups)
        {
            if (toggle.isOn)
            {
                type = styleToggleGroups.IndexOf(toggle);
                break;
            }
        }
        string art_style = "realistic";

        switch (type)
        {
            case (int)ArtStyle.Auto:
                art_style = "realistic";
                break;
            case (int)ArtStyle.Realistic:
                art_style = "realistic";
                break;
            case (int)ArtStyle.Cartoon:
                art_style = "cartoon";
                break;
            case (int)ArtStyle.Sculpture:
                art_style = "sculpture";
                break;
            case (int)ArtStyle.LowPoly:
                art_style = "low-poly";
                break;
            case (int)ArtStyle.PBR:
                art_style = "pbr";
                break;
            default:
                art_style = "realistic";
                break;
        }

        try
        {
            JObject jsonObject = await APISender.Instance.GenerateModelFromText(modelName.text, prompt.text, art_style, negativePrompt.text);

            // A success response carries an empty "error" key or none at all.
            if (string.IsNullOrEmpty(jsonObject["error"]?.ToString()))
            {
                // If the reply has no data.id, the exception lands in the catch below and the
                // generic error is shown.
                TextToModel.Instance.AddProcess(jsonObject["data"]["id"].ToString(), modelName.text);
                // Points are also deducted on the client, and the label is refreshed from the new
                // totals.
                User.Instance.DecreasePointRemaining(15);

                localizationParamsManager.SetParameterValue("value", (User.Instance.GetPlanPointRemaining() + User.Instance.GetUserPointRemaining()).ToString());

                PopupView.ShowSimpleAlarmPopup("TTM/GeneratingPleaseWait", "Generic/TitleNormal");
            }
            else
            {
                // Only this exact server message maps to the insufficient-points alert; any other
                // error text gets the generic request failure.
                if (jsonObject["error"].ToString() == "Insufficient user points")
                {
                    PopupView.ShowSimpleAlarmPopup("TTM/InsufficientPoint");
                }
                else
                {
                    PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorRequestResultFalse");

                }
            }
        }
        catch (System.Exception e)
        {
            // Network or parsing exceptions are logged and shown as the same generic failure.
            Debug.LogException(e);
            PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorRequestResultFalse");
        }
    }

    private void OnDestroy()
    {
        if (cancellationTokenSource != null)
            cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Any pending token source is cancelled before disposal; OnDestroy does the same when the
    /// popup is destroyed another way.
    /// </summary>
    private void OnClose()
    {
        if (cancellationTokenSource != null)
            cancellationTokenSource.Cancel();

        Dispose();
    }
}
