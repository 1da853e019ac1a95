/*
 * Lets the player set a one-character signature and sends it through the mailman whenever the
 * setting changes. The input widget is limited to one character. UpdateSignature sends only values
 * of length one that differ from the signature recorded in the user status. That recorded copy is
 * updated only after a successful reply, and an error reply shows a message instead.
 */
#region

using SoldeLia;
using UnityEngine;

#endregion

public class SettingsModuleSignature : SettingsModuleBase
{
    [SerializeField] public string _signature;

    public string signature
    {
        get => _signature;
        set
        {
            _signature = value;
            ChangeMade();
        }
    }


    private void Start()
    {
        // Nothing is sent at start; only later changes trigger an update.
        OnChange += UpdateSignature;
    }

    public override void OnFieldInstantiated(string displayName, SettingWidgetString widget)
    {
        if (displayName == "Signature")
            widget.input.characterLimit = 1;
    }

    private void UpdateSignature()
    {
        // Comparing with the recorded user status skips the request when the value is unchanged,
        // including after an earlier request has already succeeded.
        if (signature != GameManager.instance.mailman.userStatus.signature)
            if (signature.Length == 1)
            {
                // Handed to the callback so it stores the value that was sent, even if signature
                // changes before the reply.
                string pendingSignature = signature;
                GameManager.instance.mailman.UpdateSignature(signature, result => OnSignatureUpdated(result, pendingSignature));
            }
    }

    private void OnSignatureUpdated(SoldeLia.RequestResult result, string pendingSignature)
    {
        if (result.status != "error")
        {
            GameManager.instance.mailman.userStatus.signature = pendingSignature;
            Debug.Log("Signature updated!");
        }
        else
            GameManager.instance.error.Run(new[] {"Sorry, something went wrong trying to update your signature."}, AfterError);
    }

    private void AfterError()
    {
    }

    protected override void Awake()
    {
        base.Awake();

        UIConfigs.Add(new UIConfig("header",        "Player",      UIConfig.FIELD_TYPE.HEADER));
        UIConfigs.Add(new UIConfig("signature",     "Signature",   UIConfig.FIELD_TYPE.STRING));

    }


}
