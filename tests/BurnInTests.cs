/*
 * Drives BurnIn against ISPTool.exe in a fresh temp folder. InitBurnIn writes verinfo.xml with a
 * TestInfo entry, a camera list named by UVC_DEVICES, and a FW folder holding ISPTool.exe and
 * fw.bin, then requires Init to return 1. The first two tests check burn results, progress,
 * version, the camera list and the log. The third checks DEBUGVIEW output through a Trace
 * listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrimeLin;
using FenveVio;
using Xunit;

namespace Tests
{
    public class BurnInTests
    {
        private static BurnIn InitBurnIn(string strCameras)
        {
            string strFolder = GUIControllTests.EnterTempFolder("<FWUPdate><TestInfo Name=\"Cam\" Log=\"true\"/></FWUPdate>");
            File.WriteAllText("cameras.txt", strCameras);
            // The path is absolute because ISPTool.exe reads the list from UVC_DEVICES and keeps
            // the burned image next to it as cameras.txt.img.
            Environment.SetEnvironmentVariable("UVC_DEVICES", Path.Combine(strFolder, "cameras.txt"));
            Directory.CreateDirectory("FW");
            // The fresh folder ensures the target doesn't exist yet, since File.Copy throws when
            // it does.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ISPTool.exe"), "FW/ISPTool.exe");
            // ISPTool reports the version from the image's first four bytes, which is why
            // GetVersion later returns "7". The 30 bytes are written as two 24-byte packets.
            File.WriteAllBytes("FW/fw.bin", new byte[] { 7, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26 });
            BurnIn oBurnIn = new BurnIn();
            Assert.Equal(1, oBurnIn.Init(new BurnToolInfo() { strBinSource = "FW", strBurnBin = "fw.bin", strBurnExe = "ISPTool.exe" }));
            return oBurnIn;
        }

        [Fact]
        public void StartBurnBurnsEveryCameraAndLogs()
        {
            BurnIn oBurnIn = InitBurnIn("Camera A=01 F2 00 10\nCamera B=02 F2 00 20\n");
            Assert.True(File.Exists("Test_Cam_NUC100.txt"));
            // Before any burn there is no cameras.txt.img, so ISPTool's ver prints 0.
            Assert.Equal("0", oBurnIn.GetVersion());

            Assert.Equal((int)BurnInState.SUCESS, oBurnIn.StartBurn());
            Assert.Equal(100, oBurnIn.nProcessPersent);
            // Both cameras list F2 as their second byte, which ISPTool alone rejects. This checks
            // that BurnIn leaves the list as it found it after the burn.
            Assert.Equal(new[] { "Camera A=01 F2 00 10", "Camera B=02 F2 00 20" }, File.ReadAllLines("cameras.txt"));
            Assert.Equal("7", oBurnIn.GetVersion());
            Assert.Contains("Start to burn NUC100.", File.ReadAllText("Test_Cam_NUC100.txt"));
        }

        [Fact]
        public void NoCameraFailsBurnAndVersion()
        {
            BurnIn oBurnIn = InitBurnIn("");
            // With no camera lines, ISPTool prints "cannot find device" even for ver.
            Assert.NotEqual((int)BurnInState.SUCESS, oBurnIn.StartBurn());
            Assert.Equal("", oBurnIn.GetVersion());
        }

        [Fact]
        public void DebugViewWritesTheFormattedLine()
        {
            StringWriter oWriter = new StringWriter();
            Trace.Listeners.Add(new TextWriterTraceListener(oWriter));
            DEBUGVIEW.DebugView("[BurnIn] Found {0} devices.", 2);
            // The listener is registered globally and never removed. Flushing first ensures the
            // StringWriter holds all the output before it is read.
            Trace.Flush();
            Assert.Contains("[BurnIn] Found 2 devices.", oWriter.ToString());
        }
    }
}
