using System.Threading;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Util;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    public class CoreRulesTests : AppTestBase
    {
        [Fact]
        public void ASavedSettingSurvivesANewStartAndAnUnsavedOneDoesNot()
        {
            SettingsManager.Instance.SetStringSetting("settings_services_host", "127.0.0.1:5000");
            SettingsManager.Instance.SetIntSetting("settings_volume", 7);
            SettingsManager.Instance.SetBooleanSetting("settings_settings_allow_purchase", false);
            SettingsManager.Instance.Save();
            SettingsManager.Instance.SetIntSetting("settings_volume", 9);

            Restart();

            Assert.Equal("127.0.0.1:5000", SettingsManager.Instance.GetStringSetting("settings_services_host", "x"));
            Assert.Equal(7, SettingsManager.Instance.GetIntSetting("settings_volume", 0));
            Assert.False(SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_purchase"));
            Assert.Equal("fallback", SettingsManager.Instance.GetStringSetting("settings_unknown", "fallback"));
        }

        [Fact]
        public void WorkQueuedFromAnotherThreadRunsOnTheMainThreadInTheNextFrame()
        {
            UnityThread.InitUnityThread();
            int ranOn = -1;
            Thread worker = new Thread(() => UnityThread.ExecuteInUpdate(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            worker.Start();
            worker.Join();
            Assert.Equal(-1, ranOn);

            EngineHost.Step();

            Assert.Equal(EngineHost.MainThreadId, ranOn);
        }

        [Fact]
        public void JsonRoundTripsNestedObjectsArraysAndEscapes()
        {
            string text = "{\"name\":\"a \\\"quoted\\\" \\u00e9\",\"items\":[1,2.5,true,null,{\"k\":[]}],\"empty\":{}}";

            JSONObject parsed = new JSONObject(text);
            JSONObject again = new JSONObject(parsed.ToString());

            Assert.Equal("a \"quoted\" \u00e9", again["name"].str);
            Assert.Equal(5, again["items"].Count);
            Assert.Equal(2.5, again["items"][1].n);
            Assert.True(again["items"][2].b);
            Assert.True(again["items"][4]["k"].IsArray);
            Assert.Equal(parsed.ToString(), again.ToString());
        }
    }
}
