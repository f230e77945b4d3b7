/*
 * Connects the init screen's view and model. The constructor creates the model, refreshes its
 * preferences and subscribes it to deep-link activations. CheckUpdate runs two requests and passes
 * both results to the model's popup. Dispose removes that subscription and then disposes the
 * model.
 */
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class InitMediator : BasicMediator
{
    private readonly InitView view;
    private readonly InitModel model;

    public InitMediator(InitView _view)
    {
        view = _view;
        model = new InitModel();

        model.UpdatePreference();

        InitDeepLink();
    }

    void InitDeepLink()
    {
        ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.LinkActivated += model.ReceiveDeepLinkParam;
    }

    public async void CheckUpdate()
    {
        try
        {
            JObject checkJSON = await model.CheckUpdate();
            // The what's-new request needs the recommend_version returned by the first request, so
            // these awaits must stay in this order.
            JObject whatsNewJSON = await model.CheckWhatsNew(checkJSON["recommend_version"].ToString());
            view.SwitchLoadingIcon(false);

            model.CreateCheckVersionPopup(checkJSON["need_update"].ToString(), whatsNewJSON);
        }
        catch (System.Exception e)
        {
            // The loading icon is hidden on failure as well, so the screen is not left showing it
            // after an exception.
            view.SwitchLoadingIcon(false);
            Debug.LogException(e);
        }
    }

    public override void Dispose()
    {
        ImaginationOverflow.UniversalDeepLinking.DeepLinkManager.Instance.LinkActivated -= model.ReceiveDeepLinkParam;
        model.Dispose();
    }
}
