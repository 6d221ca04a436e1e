/*
 * Sends a support request. Send starts a coroutine on AppController's CoroutineSlave, which builds
 * a plain-text report of the app, the user, active subscriptions, the device and settings. It
 * submits the report with the given email and body through ServiceManager, then calls exactly one
 * of the two callbacks, either of which may be null.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using System;
using System.Collections;
using System.Text;
using UnityEngine;


public class Support
{
    /// <summary>
    /// Returns at once. The outcome arrives later through onComplete or onFail, and
    /// AppController.Instance must already exist to host the coroutine.
    /// </summary>
    static public void Send(string email, string body, Action onComplete, Action<ServiceException> onFail)
    {
        AppController.Instance.CoroutineSlave.StartCoroutine(InternalSend(email, body, onComplete, onFail));
    }

    static private IEnumerator InternalSend(string email, string body, Action complete, Action<ServiceException> fail)
    {
        // The report is built before the call, so it reflects the state at the moment of sending.
        var deviceInformation = BuildInfo();

        var serviceCall = ServiceManager.CreateSupportRequest(email, body, deviceInformation);

        // Waits until the service call finishes before its result is read.
        yield return serviceCall.CallService();

        // A non-null ServiceException means failure. The yield break keeps complete from also
        // being invoked.
        if (serviceCall.ServiceResult.ServiceException != null)
        {
            fail?.Invoke(serviceCall.ServiceResult.ServiceException);
            yield break;
        }

        complete?.Invoke();
    }

    static private string BuildInfo()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine("[------ APP------]");
        stringBuilder.AppendLine("Application key: YOUR_APP_KEY");
        stringBuilder.AppendLine($"App Version: {AppController.Instance.AppVersion}");
        stringBuilder.AppendLine($"Installation key: {AppDataManager.Instance.InstallationKey}");
        stringBuilder.AppendLine();

        stringBuilder.AppendLine("[------ USER------]");
        // A default user means nobody is signed in. Only a real account adds its display name,
        // email, account type and key.
        if (UserManager.Instance.CurrentUser.IsDefaultUser)
        {
            stringBuilder.AppendLine("Not logged in.");
        }
        else
        {
            UserManager.Instance.CurrentUser.GetDisplayNameAndEmail(out var displayName, out var email);
            stringBuilder.AppendLine($"Logged in as: {displayName} ({email})");
            stringBuilder.AppendLine($"Is selmerex account: {UserManager.Instance.HasSelmerexAccount()}");
            stringBuilder.AppendLine($"User key: {UserManager.Instance.CurrentUser.Key}");
        }
        stringBuilder.AppendLine();

        stringBuilder.AppendLine("[------ SUBSCRIPTION------]");
        // Picture and Avi subscriptions are looked up separately. Each is reported either as yes
        // with its organisation type and id, or as none.
        var pictureActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture, null);
        var aviActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi, null);
        
        if (pictureActivation != null)
        {
            var organizationType = pictureActivation.License.GetMetaProperty("organisation_type");
            var organizationId = pictureActivation.License.GetMetaProperty("organisation_id");
            // Missing licence meta properties print as 'unknown' instead of an empty value.
            stringBuilder.AppendLine($"Picture subscription: yes (type = '{organizationType ?? "unknown"}', id = '{organizationId ?? "unknown"}')");
        }
        else
        {
            stringBuilder.AppendLine($"Picture subscription: none");
        }

        if (aviActivation != null)
        {
            var organizationType = aviActivation.License.GetMetaProperty("organisation_type");
            var organizationId = aviActivation.License.GetMetaProperty("organisation_id");
            stringBuilder.AppendLine($"Avi subscription: yes (type = '{organizationType ?? "unknown"}', id = '{organizationId ?? "unknown"}')");
        }
        else
        {
            stringBuilder.AppendLine($"Avi subscription: none");
        }

        stringBuilder.AppendLine("[------ SYSTEM ------]");
        // Device details and the settings dump come from their own helpers and are appended as
        // returned.
        stringBuilder.AppendLine(DeviceInformation.GetDeviceDescription());
        stringBuilder.AppendLine();

        stringBuilder.AppendLine("[------ SETTINGS ------]");
        stringBuilder.AppendLine(SettingsManager.Instance.ToLog());

        return stringBuilder.ToString();
    }
}
