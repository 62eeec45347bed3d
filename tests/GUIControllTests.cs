/*
 * Tests GuiInfoReader's parsing of verinfo.xml and GuiMethod's plug-in loading. Parallel runs are
 * turned off for the assembly because these tests and BurnInTests change the process-wide current
 * directory and UVC_DEVICES. EnterTempFolder is shared with BurnInTests.
 */
using System;
using System.IO;
using GUIControll;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class GUIControllTests
    {
        // Each test runs in a folder of its own: the code reads verinfo.xml from the current directory.
        public static string EnterTempFolder(string strVerInfo)
        {
            // A GUID name gives a new, empty folder on every call, so files left by earlier tests
            // are never seen. The folders are not deleted.
            string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(strFolder);
            Directory.SetCurrentDirectory(strFolder);
            // Passing null leaves out verinfo.xml so a test can check the missing-file case.
            if (strVerInfo != null)
                File.WriteAllText("verinfo.xml", strVerInfo);
            return strFolder;
        }

        [Fact]
        public void GetGUIConfigReadsVersionDllAndUrls()
        {
            // The second Url has an unknown type and a blank en-US value. The assertions expect it
            // to map to OTHER and to keep only its de-DE entry.
            EnterTempFolder("<FWUPdate><BurnInConfig version=\"5\"/><GuiInfo Name=\"GUI.dll\"/><UrlInfo>"
                + "<Url type=\"FAQ\" Tag=\"Help\"><Info Culture=\"en-US\" value=\"http://localhost/faq\"/></Url>"
                + "<Url type=\"Shop\" Tag=\"Shop\"><Info Culture=\"en-US\" value=\" \"/><Info Culture=\"de-DE\" value=\"http://localhost/de\"/></Url>"
                + "</UrlInfo></FWUPdate>");
            GuiInfo oInfo = new GuiInfoReader().GetGUIConfig();

            Assert.Equal("5", oInfo.strUpdateVersion);
            Assert.Equal("GUI.dll", oInfo.strGuiDllName);
            Assert.Equal(2, oInfo.UrlList.Count);
            Assert.Equal(WebUrlType.FAQ, oInfo.UrlList[0].WebType);
            Assert.Equal("http://localhost/faq", oInfo.UrlList[0].ListInfo[0].strUrl);
            Assert.Equal(WebUrlType.OTHER, oInfo.UrlList[1].WebType);
            Assert.Equal("Shop", oInfo.UrlList[1].strTag);
            Assert.Equal("de-DE", Assert.Single(oInfo.UrlList[1].ListInfo).strCulture);

            EnterTempFolder(null);
            // Assert.Throws requires exactly Exception, not a derived type, when verinfo.xml is
            // absent.
            Assert.Throws<Exception>(() => new GuiInfoReader().GetGUIConfig());
        }

        [Fact]
        public void InitGuiInfoLoadsThePlugIn()
        {
            // The test output folder must hold a verinfo.xml that names a loadable GUI plug-in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            GuiMethod oGuiMethod = new GuiMethod();
            Assert.True(oGuiMethod.InitGuiInfo(new GuiInfo()));
            Assert.NotNull(oGuiMethod.GetBurnObj());
            Assert.True(oGuiMethod.SendProgressPersent(50));

            EnterTempFolder("<FWUPdate><BurnInConfig version=\"5\"/><GuiInfo Name=\"verinfo.xml\"/><UrlInfo/></FWUPdate>");
            // Naming verinfo.xml as the plug-in makes loading fail. InitGuiInfo must report that
            // with false rather than throw.
            Assert.False(new GuiMethod().InitGuiInfo(new GuiInfo()));
        }
    }
}
