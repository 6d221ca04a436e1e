using System;
using System.Collections;
using System.IO;
using System.Linq;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.App.InitSteps;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Utils;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>
    /// App tests against the content-server stand-in: the stand-in runs on a free loopback port, the app's services
    /// host setting points at it and the app is started as its first scene starts it (its localisation settings as the
    /// host loads them, a ViewController in the scene, then AppController.Initialize).
    /// </summary>
    public abstract class ContentServerFixture : AppTestBase
    {
        protected const string DemoEmail = "demo@example.com";
        protected const string DemoPassword = "penguin123";

        protected readonly ContentServerStandIn.ContentServer Server;

        protected ContentServerFixture()
        {
            Server = new ContentServerStandIn.ContentServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Server.Start(0);
            SettingsManager.Instance.SetStringSetting("settings_services_host", "127.0.0.1:" + Server.Port);
            SettingsManager.Instance.SetStringSetting("settings_services_protocol", "http");
            SettingsManager.Instance.Save();
            try
            {
                StartApp();
            }
            catch
            {
                Server.Stop();
                throw;
            }
        }

        /// <summary>A new start of the app on the same data folder, against the same server.</summary>
        protected void RestartApp()
        {
            Restart();
            StartApp();
        }

        private void StartApp()
        {
            AppHost.Program.LoadLocalisationSettings();
            new GameObject("ViewController").AddComponent<ViewController>();
            var initialize = AppController.Instance.Initialize();
            RunUntil(() => initialize.IsCompleted);
            Assert.Null(initialize.Exception);
        }

        /// <summary>Starts an app job that reports through a callback and drives frames until it has.</summary>
        protected static T Wait<T>(Action<Action<T>> start)
        {
            bool done = false;
            T result = default(T);
            start(value => { result = value; done = true; });
            RunUntil(() => done);
            return result;
        }

        /// <summary>Runs one of the app's init steps to its end; its error, or null.</summary>
        protected static ServiceException RunStep(IStep step)
        {
            ServiceException error = null;
            Wait<bool>(done =>
            {
                step.OnComplete += () => done(true);
                step.OnError += e => { error = e; done(false); };
                step.Start();
            });
            return error;
        }

        /// <summary>Runs a coroutine of the app on the app's main-thread object to its end.</summary>
        protected static void Run(IEnumerator routine)
        {
            bool done = false;
            UnityThread.ExecuteCoroutine(Then(routine, () => done = true));
            RunUntil(() => done);
        }

        protected static ServiceResult Call(ServiceCall call)
        {
            Run(call.CallService());
            return call.ServiceResult;
        }

        protected static ServiceException LogIn(string email, string password)
        {
            return Wait<ServiceException>(done => UserManager.Instance.LoginUser(email, password, done));
        }

        /// <summary>Refusals are logged as ServiceExceptions; any other exception a script threw fails the test.</summary>
        public override void Dispose()
        {
            Server.Stop();
            var crashes = EngineHost.Exceptions.Where(e => !(e is ServiceException)).ToList();
            base.Dispose();
            Assert.Empty(crashes);
        }
    }
}
