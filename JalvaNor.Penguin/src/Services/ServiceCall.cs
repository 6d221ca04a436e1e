/*
 * Runs one request through ServiceInvoker as a Unity coroutine, padding it with a wait so it lasts
 * at least minimumDuration seconds. The constructor records the name, arguments and instance in
 * static fields shared by all instances, so the latest constructed call overwrites them.
 * CallService sets the static instance reference to null when it finishes. ServiceResult is only
 * assigned after the invoker's coroutine completes, so read it once CallService has ended.
 * AreArgumentsSame compares two argument dictionaries key by key and value by value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace JalvaNor.Penguin.Services
{
  public class ServiceCall
  {
    private static ServiceCall lastServiceCall;
    private static string lastServiceName;
    private static Dictionary<string, string> lastArguments;
    string host;
    string protocol;
    string version;
    private ServiceInvoker invoker;
    string serviceName;
    Dictionary<string, string> args;
    ServiceResult serviceResult;

    /// <summary>
    /// Measured in seconds; zero or less disables the padding.
    /// </summary>
    float minimumDuration;

    public ServiceCall(string host, string protocol, string version, string serviceName, Dictionary<string, string> args, float minimumDuration = 0)
    {
      lastServiceName = serviceName;
      lastArguments = args;
      lastServiceCall = this;

      this.host = host;
      this.protocol = protocol;
      this.version = version;
      this.serviceName = serviceName;
      this.args = args;

      this.minimumDuration = minimumDuration;
    }

    public IEnumerator CallService()
    {
      invoker = new ServiceInvoker(host, protocol, version);

      var startTime = DateTime.Now;

      yield return invoker.InvokeService(serviceName, args);
      serviceResult = invoker.ServiceResult;

      if (minimumDuration > 0)
      {
        // Example: with a minimum of 2 s and a call that took 0.5 s, the coroutine waits a further
        // 1.5 s.
        var ellapsedTime = (float)(DateTime.Now - startTime).TotalSeconds;
        if (ellapsedTime < minimumDuration)
        {
          yield return new WaitForSeconds((minimumDuration - ellapsedTime));
        }
      }

      lastServiceCall = null;
    }

    public ServiceResult ServiceResult { get { return serviceResult; } }

    private static bool AreArgumentsSame(Dictionary<string, string> args1, Dictionary<string, string> args2)
    {
      // null checks
      if (args1 == null || args2 == null)
      {
        // Null on either side counts as different, even when both are null.
        return false;
      }

      // same number of keys
      if (args1.Keys.Count != args2.Keys.Count)
      {
        return false;
      }

      // name and values should be the same.
      foreach (var key in args1.Keys)
      {
        if (!args2.ContainsKey(key))
        {
          return false;
        }

        // String != compares contents, so equal values held in different string instances still
        // match.
        if (args1[key] != args2[key])
        {
          return false;
        }
      }

      return true;
    }
  }
}
