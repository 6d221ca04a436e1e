using System;
using System.IO;
using ContentServerStandIn;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.Startup.TermsConditionsView;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    public class AppStartTests : AppTestBase
    {
        [Fact]
        public void TheStartRunsTheInitChainToItsEndWithAppInfoUserAndCatalogAndRunsOnWithoutAScriptException()
        {
            ContentServer server = new ContentServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            int port = server.Start(0);
            try
            {
                View opened = AppHost.Program.Run("127.0.0.1:" + port, DataFolder, 60);
                EngineHost.RunUntil(() => false, 3);

                // The server's terms are not accepted yet on a new installation: their view opens first.
                Assert.IsType<TermsConditionsView>(opened);
                Assert.True(AppInitChain.InitComplete);
                Assert.Equal(XXXApp.State.Running, XXXApp.Instance.CurrentState);
                Assert.Equal("127.0.0.1:" + port, AppController.Instance.ApplicationInfo.WapitiHost);
                Assert.True(UserManager.Instance.CurrentUser.IsDefaultUser);
                Assert.NotEmpty(CatalogManager.Instance.CatalogItems);
                Assert.Empty(AppHost.Program.ScriptExceptions());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
