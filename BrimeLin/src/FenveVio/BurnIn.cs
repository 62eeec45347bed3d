/*
 * Runs an external burn tool against a firmware image and reports progress. Init copies the tool
 * folder named in BurnToolInfo into a BurnInTool folder under the common application data
 * directory and loads optional test settings from verinfo.xml. StartBurn then finds the tool and
 * the image in that copy and writes F1 into byte 1 of UVC extension unit 11 on each device. It
 * runs the tool with an isp argument, turns its output into a 0–100 progress value, writes F2, and
 * deletes the copy. GetVersion runs the same tool from the source folder with a ver argument.
 * Text-file logging happens only when verinfo.xml enables it.
 */
using PriveZo.UVCExtension;
using BrimeLin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace FenveVio
{
    public class BurnIn : IBurnMethod
    {
        /// <summary>
        /// Settings read from verinfo.xml by GetFWBurnTestInfo; bExist is false when the file or
        /// any TestInfo element is missing or unreadable, and that turns logging off.
        /// </summary>
        private struct BurnTestInfo
        {
            public bool bExist;
            public string strDllName;
            public int nTimes;
            public bool bWriteLog;
            public int nDelaySec;
        }

        /// <summary>
        /// Field-by-field copy of the caller's BurnToolInfo made in Init; StartBurn and GetVersion
        /// read the folder, tool and image name patterns from it, so Init must run first.
        /// </summary>
        BurnToolInfo m_DLLInfo = new BurnToolInfo();

        /// <summary>
        /// Progress from 0 to 100 exposed through nProcessPersent; StartBurn caps the packet
        /// estimate at 95 and sets 100 only on a success line.
        /// </summary>
        private double m_nProcessPersent = 0;
        /// <summary>
        /// Controls LogFile; reloaded by Init and again at the start of each StartBurn, so edits to
        /// verinfo.xml take effect on the next call.
        /// </summary>
        private BurnTestInfo m_BurnTestInfo = new BurnTestInfo();
        /// <summary>
        /// Working copy of the tool folder, rebuilt by Init; the path is recomputed on every
        /// access.
        /// </summary>
        private string strTempFolderPath
        {
            get { return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\BurnInTool"; }
        }

        public double nProcessPersent
        {
            get { return m_nProcessPersent; }
        }

        /// <summary>
        /// Returns (int)BurnInState for the run, or -1 when a UVC extension write fails before or
        /// after the tool runs; in both -1 cases the working folder is left in place.
        /// </summary>
        public int StartBurn()
        {
            m_BurnTestInfo = GetFWBurnTestInfo();
            BurnInState nResult = BurnInState.FAIL;
            Process oExecuteProgram = null;

            try
            {
                m_nProcessPersent = 0;
                
                // Check if the directory exist.
                if (!Directory.Exists(strTempFolderPath))
                {
                    nResult = BurnInState.FAIL;
                    throw new Exception("Wrong directory input.");
                }
                // Directory.GetFiles returns full paths, so this case-insensitive Contains also
                // matches against the folder part; when several files qualify the first one is
                // used.
                var strBin = Directory.GetFiles(strTempFolderPath).Where(x => x.ToLower().Contains(m_DLLInfo.strBurnBin.ToLower()));
                if (strBin.Count() <= 0) throw new Exception("Error: Bin count == 0");
                var strExe = Directory.GetFiles(strTempFolderPath).Where(x => x.ToLower().Contains(m_DLLInfo.strBurnExe.ToLower()));
                if (strExe.Count() <= 0) throw new Exception("Error: Exe count == 0");

                var oFile = GetFileInfo(strExe.First());
                var oBin = GetFileInfo(strBin.First());

                if (oFile == null) throw new Exception("Error: oExecuteProgram == null");
                
                // Ends any running process with the tool's name before a new one is started.
                KillProcess(oFile.Name);
                // A failure here returns -1 before the tool is started and before any cleanup.
                if (!SetUVCExtension(true))
                    return -1;
                
                // The image path is quoted so a path with spaces reaches the tool as one argument.
                oExecuteProgram = CreateProcess(oFile, "isp \"" + oBin.FullName + "\" ");
                if (oExecuteProgram == null) throw new Exception("Null process.");

                LogFile("Start to burn NUC100. =========================================");
                // Image size in bytes, used as the denominator for progress.
                var nTotalPacketes = oBin.Length;
                double nAlreadyBurn = 0;

                // Lines are lowercased before matching, so the checks ignore case; when a line
                // holds several keywords the earlier branch wins, and blank lines skip the 20 ms
                // pause.
                while (!oExecuteProgram.StandardOutput.EndOfStream)
                {
                    if (m_nProcessPersent >= 100) m_nProcessPersent = 100;
                    string strReadLine = oExecuteProgram.StandardOutput.ReadLine();
                   
                    if (string.IsNullOrWhiteSpace(strReadLine))
                        continue;
                    // Do a simple check on this message.
                    strReadLine = strReadLine.ToLower();
                    DEBUGVIEW.DebugView(strReadLine);
                    LogFile(strReadLine);
                    // A success line sets the result but does not leave the loop; a later line
                    // containing fail still throws and turns the result back to FAIL.
                    if (strReadLine.Contains("success"))
                    {
                        m_nProcessPersent = 100;
                        nResult = BurnInState.SUCESS;
                        Thread.Sleep(1000);
                    }
                    else if (strReadLine.Contains("fail") || strReadLine.Contains("faield"))
                    {
                        throw new Exception("NUC100 burn failed.");
                    }
                    else if (strReadLine.Contains("wr pkt="))
                    {
                        // Each packet line counts as 24 bytes: with a 4800-byte image, ten lines
                        // give 240 / 4800 * 95 = 4.75 percent, and the value stops at 95 until a
                        // success line.
                        nAlreadyBurn += 24;
                        var nProcessPersent = nAlreadyBurn / nTotalPacketes * 95;
                        if (nProcessPersent >= 95)
                            nProcessPersent = 95;

                        m_nProcessPersent = nProcessPersent;
                        LogFile("Current=>" + m_nProcessPersent + "%");
                    }
                    // Check device exist.
                    else if (strReadLine.Contains("cannot find device"))
                    {
                        throw new Exception("NUC100 burn failed, because there is no device.");
                    }

                    Thread.Sleep(20);
                }
                
            }
            catch (Exception oError)
            {
                // Every failure, including the throws above, lands here and forces FAIL; process
                // cleanup below still runs.
                DEBUGVIEW.DebugView(oError.Message);
                LogFile(oError.Message);
                nResult = BurnInState.FAIL;
            }

            if (oExecuteProgram != null)
            {
                // Waits at most five seconds for the tool to exit, then releases the handle
                // without killing a process that is still running.
                oExecuteProgram.WaitForExit(5000);
                oExecuteProgram.Dispose();
            }

            // A failure here returns -1 without deleting the working folder or writing the final
            // log line.
            if (!SetUVCExtension(false))
                return -1;

            // Removes the working copy, first stopping processes named after files in it whose
            // path contains exe.
            DeleteTempFile();

            LogFile("Finished. Result:" + (nResult == BurnInState.SUCESS ? "Success" : "Fail") + "=================================");
            return (int)nResult;
        }

        /// <summary>
        /// Tries up to six times, because nCount is checked after the increment (the first try plus
        /// five retries). Each try enumerates devices afresh, writes F1 or F2, disposes the wrapper
        /// and waits 500 ms. Returns false after the last failed try or on any exception.
        /// </summary>
        private bool SetUVCExtension(bool bBeforeBurn = true)
        {
            try
            {
                int nCount = 0;
                bool bResult = false;
                do
                {
                    nCount++;
                    UVCExtensionMethod oMethod = new UVCExtensionMethod();
                    if (oMethod.Init())
                        bResult = oMethod.SetLedControll2Nuc100(bBeforeBurn);
                    oMethod.Dispose();
                    Thread.Sleep(500);
                }
                while (!bResult && nCount <= 5); // Retry 5 times max.

                if (!bResult)
                {
                    DEBUGVIEW.DebugView("One of devices fail at UVCExtension Setting.");
                    return false;
                }

                Thread.Sleep(500);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public int BurnSerialNumber()
        {
            throw new NotSupportedException("Serial number burning is not supported.");
        }

        /// <summary>
        /// Copies each settings field, then rebuilds the working folder; returns -1 if that fails
        /// and 1 otherwise.
        /// </summary>
        public int Init(BurnToolInfo oInfo)
        {
            m_nProcessPersent = 0;
            m_DLLInfo.bIsNeedBurn = oInfo.bIsNeedBurn;
            m_DLLInfo.bIsSerialBurn = oInfo.bIsSerialBurn;
            m_DLLInfo.bIsVersionTool = oInfo.bIsVersionTool;
            m_DLLInfo.nDurationSec = oInfo.nDurationSec;
            m_DLLInfo.strBinSource = oInfo.strBinSource;
            m_DLLInfo.strBurnBin = oInfo.strBurnBin;
            m_DLLInfo.strBurnExe = oInfo.strBurnExe;
            m_DLLInfo.strDllName = oInfo.strDllName;
            m_DLLInfo.strSerialConfig = oInfo.strSerialConfig;
            m_DLLInfo.strSerialExe = oInfo.strSerialExe;
            m_DLLInfo.strSerialNumber = oInfo.strSerialNumber;
            if (!CreateAndMove())
            {
                return -1;
            }

            m_BurnTestInfo = GetFWBurnTestInfo();
            // Creates an empty log file in the current working directory when logging is enabled,
            // so LogFile later appends to it.
            if (m_BurnTestInfo.bExist && m_BurnTestInfo.bWriteLog && !File.Exists("Test_" + m_BurnTestInfo.strDllName + "_NUC100.txt"))
            {
                using (TextWriter tw = new StreamWriter("Test_" + m_BurnTestInfo.strDllName + "_NUC100.txt")) { }
            }

            return 1;
        }

        /// <summary>
        /// Returns the version digits the tool prints, or an empty string when no UVC device is
        /// counted or anything fails; errors here are neither logged nor thrown.
        /// </summary>
        public string GetVersion()
        {
            Process oExecuteProgram = null;
            String current_version = "";

            //Check whether the device exist.
            using (var objUVCExtension = new UVCExtensionMethod())
            {
                // The count query needs no Init, and the wrapper is disposed before the tool
                // starts.
                if (!objUVCExtension.bIsAnyDeviceExist())
                {
                    return current_version;
                }
            }

            try
            {
                m_nProcessPersent = 0;

                // Check if the directory exist.
                if (!Directory.Exists(m_DLLInfo.strBinSource))
                {
                    m_DLLInfo.strBinSource = Directory.GetCurrentDirectory() + "\\" + m_DLLInfo.strBinSource;
                }

                // Reads from the source folder rather than from the working copy.
                var strExe = Directory.GetFiles(m_DLLInfo.strBinSource).Where(x => x.ToLower().Contains(m_DLLInfo.strBurnExe.ToLower()));
                if (strExe.Count() <= 0) throw new Exception("Error: Exe count == 0");
                var oExe = GetFileInfo(strExe.First());
                KillProcess(oExe.Name);

                oExecuteProgram = CreateProcess(oExe, "ver");

                while (!oExecuteProgram.StandardOutput.EndOfStream)
                {
                    string strReadLine = oExecuteProgram.StandardOutput.ReadLine();
                   
                    if (string.IsNullOrWhiteSpace(strReadLine))
                        continue;
                    // Do a simple check on this message.
                    strReadLine = strReadLine.ToLower();
                    if (strReadLine.Contains("success"))
                    {
                        Thread.Sleep(1000);
                    }
                    else if (strReadLine.Contains("current version:"))
                    {
                        // Takes the first run of digits on the line: 'current version: 1203' gives
                        // '1203', while 'current version: 1.2' gives only '1'. A later matching
                        // line overwrites an earlier one.
                        current_version = Regex.Match(strReadLine, @"\d+").Value;
                    }
                    // Check device exist.
                    else if (strReadLine.Contains("cannot find device"))
                    {
                        throw new Exception("NUC100 get version failed, because there is no device.");
                    }

                    Thread.Sleep(50);
                }
                
            }
            catch (Exception)
            {
                //Ignore error.
            }

            if (oExecuteProgram != null)
            {
                oExecuteProgram.WaitForExit(5000);
                oExecuteProgram.Dispose();
            }

            return current_version;
        }

        #region File Control

        /// <summary>
        /// Clears any earlier working copy, then copies the source tree into it; false if either
        /// step fails or throws.
        /// </summary>
        private bool CreateAndMove()
        {
            try
            {
                if (!DeleteTempFile())
                {
                    return false;
                }
                if (!CopyDirectory(m_DLLInfo.strBinSource, strTempFolderPath))
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies files with overwrite, then recurses into subdirectories; the first failure
        /// returns false and leaves a partial copy behind.
        /// </summary>
        private bool CopyDirectory(string strSource, string strDestination)
        {
            if (!Directory.Exists(strDestination))
            {
                Directory.CreateDirectory(strDestination);
            }

            DirectoryInfo diSource = new DirectoryInfo(strSource);
            FileInfo[] aFiles = diSource.GetFiles();
            foreach (FileInfo oFile in aFiles)
            {
                try
                {
                    // KillProcess drops the extension, so copying a file named tool.dll also ends
                    // processes named tool.
                    KillProcess(oFile.Name);
                    oFile.CopyTo(Path.Combine(strDestination, oFile.Name), true);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            DirectoryInfo[] oArray = diSource.GetDirectories();
            foreach (var oDirectoryInfo in oArray)
            {
                try
                {
                    if (!CopyDirectory(Path.Combine(strSource, oDirectoryInfo.Name), Path.Combine(strDestination, oDirectoryInfo.Name)))
                        return false;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the folder is absent or was deleted; false when deletion throws, for example
        /// on a file still in use.
        /// </summary>
        private bool DeleteTempFile()
        {
            try
            {
                if (!Directory.Exists(strTempFolderPath))
                {
                    return true;
                }

                // Case-sensitive Contains on the full path; each match stops processes of that
                // name so the folder can be deleted.
                var strExe = Directory.GetFiles(strTempFolderPath).Where(x => x.Contains("exe"));
                foreach (var item in strExe)
                {
                    KillProcess(item);
                }

                Directory.Delete(strTempFolderPath, true);
                return true;
            }
            catch (System.Exception)
            {
                // Do nothing at here.
            }
            return false;
        }

        /// <summary>
        /// Throws for an empty or whitespace path or a missing file; callers rely on the exception
        /// to reach their catch blocks.
        /// </summary>
        private FileInfo GetFileInfo(string strPath)
        {
            if (string.IsNullOrWhiteSpace(strPath))
                throw new Exception("Path is null or empty.");
            FileInfo oFileInfo = new FileInfo(strPath);
            if (oFileInfo == null)
                throw new Exception("FileInfo is null.");
            if (!oFileInfo.Exists)
                throw new Exception("File is not exists.");
            return oFileInfo;
        }

        /// <summary>
        /// Takes a path or a file name and looks up processes by the name without extension. It
        /// kills each match except the current process, and traces and skips any that fails.
        /// </summary>
        private void KillProcess(string ProcessName)
        {
            FileInfo oInfo = new FileInfo(ProcessName);
            ProcessName = Path.GetFileNameWithoutExtension(oInfo.Name);
            Process current = Process.GetCurrentProcess();
            Process[] pProcess = Process.GetProcessesByName(ProcessName);
            for (int i = 0; i < pProcess.Length; ++i)
            {
                try
                {
                    if (pProcess[i].Id != current.Id)
                        pProcess[i].Kill();
                }
                catch (System.Exception ex)
                {
                    DEBUGVIEW.DebugView("ProcessName :" + pProcess[i].ProcessName + ", Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// UseShellExecute must be false for standard output to be redirected, which the read loops
        /// need; the tool runs hidden with its own folder as working directory. With bIsTest the
        /// settings are only logged and null is returned.
        /// </summary>
        private Process CreateProcess(FileInfo oFileInfo, String strArguments,bool bIsTest = false)
        {
            Process oProcess = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = oFileInfo.FullName,
                    WorkingDirectory = oFileInfo.DirectoryName,
                    Arguments = strArguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            LogFile("CreateProcess [FileName]: " + oProcess.StartInfo.FileName);
            LogFile("CreateProcess [WorkingDirectory]: " + oProcess.StartInfo.WorkingDirectory);
            LogFile("CreateProcess [Arguments]: " + oProcess.StartInfo.Arguments);
            LogFile("CreateProcess [UseShellExecute]: " + oProcess.StartInfo.UseShellExecute);
            LogFile("CreateProcess [RedirectStandardOutput]: " + oProcess.StartInfo.RedirectStandardOutput);
            LogFile("CreateProcess [CreateNoWindow]: " + oProcess.StartInfo.CreateNoWindow);
            
            // Just a test, don't start process.
            if (!bIsTest)
            {
                oProcess.Start();
            }
            else
            {
                return null;
            }
            return oProcess;
        }

        #endregion

        #region Test Zone

        /// <summary>
        /// Reads verinfo.xml from the current directory, root FWUPdate with TestInfo children. Each
        /// TestInfo overwrites the previous attribute values, so the last element wins for
        /// attributes it has and earlier values stay for those it lacks.
        /// </summary>
        private BurnTestInfo GetFWBurnTestInfo()
        {
            BurnTestInfo oInfo = new BurnTestInfo();
            oInfo.bExist = true;

            try
            {
                string strVersionInfo = "verinfo.xml";
                if (!File.Exists(strVersionInfo))
                {
                    throw new Exception("Can't find Version Info");
                }

                XmlReaderSettings oSettings = new XmlReaderSettings();
                oSettings.IgnoreComments = true;
                oSettings.IgnoreProcessingInstructions = true;
                oSettings.IgnoreWhitespace = true;
                XmlDocument oDocument = new XmlDocument();

                using (var reader = XmlReader.Create(strVersionInfo, oSettings))
                {
                    reader.MoveToContent();
                    oDocument.Load(reader);
                }

                XmlNode oMainNode = oDocument.SelectSingleNode("FWUPdate");
                // A missing FWUPdate root makes oMainNode null; the resulting exception is caught
                // below and clears bExist.
                XmlNodeList oNodeList = oMainNode.SelectNodes("TestInfo");
                if (oNodeList.Count == 0)
                {
                    oInfo.bExist = false;
                    return oInfo;
                }

                foreach (XmlNode oNode in oNodeList)
                {
                    // Get Times.
                    XmlAttribute oTimesAttributes = oNode.Attributes["Times"];
                    if (oTimesAttributes != null)
                    {
                        string strTimes = oTimesAttributes.Value;
                        // TryParse writes 0 on failure, so 'abc' becomes 0 and is raised to 1, as
                        // is any negative count.
                        int.TryParse(strTimes, out oInfo.nTimes);
                        if (oInfo.nTimes <= 0)
                            oInfo.nTimes = 1;
                    }
                    // Dalay Sec
                    XmlAttribute oSecAttributes = oNode.Attributes["DelaySec"];
                    if (oSecAttributes != null)
                    {
                        string strDelay = oSecAttributes.Value;
                        // An unparsable DelaySec leaves 0.
                        int.TryParse(strDelay, out oInfo.nDelaySec);
                    }
                    // Name
                    XmlAttribute oNameAttributes = oNode.Attributes["Name"];
                    if (oNameAttributes != null)
                    {
                        oInfo.strDllName = oNameAttributes.Value;
                    }
                    // Log
                    XmlAttribute oLogAttributes = oNode.Attributes["Log"];
                    if (oLogAttributes != null)
                    {
                        String strLog = oLogAttributes.Value;
                        // Accepts 'true' or 'false' in any case; any other text leaves logging
                        // off.
                        bool.TryParse(strLog, out oInfo.bWriteLog);
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing at here.
                oInfo.bExist = false;
            }

            return oInfo;
        }

        /// <summary>
        /// Writes only when verinfo.xml enabled logging, to a file named from the TestInfo Name
        /// attribute in the current working directory. Each call opens and closes the file, and
        /// every I/O error is swallowed.
        /// </summary>
        private void LogFile(String strLog,bool bIsWriteLine = true)
        {
            try
            {
                if (m_BurnTestInfo.bExist && m_BurnTestInfo.bWriteLog)
                {
                    if (!File.Exists("Test_" + m_BurnTestInfo.strDllName + "_NUC100.txt"))
                    {
                        using (TextWriter tw = new StreamWriter("Test_" + m_BurnTestInfo.strDllName + "_NUC100.txt"))
                        {
                            if (bIsWriteLine)
                            {
                                // Prefix is a 12-hour time with the current culture's AM/PM
                                // designator and no date.
                                tw.WriteLine(DateTime.Now.ToString("h:mm:ss tt") + ": " + strLog);
                            }
                            else
                            {
                                // Without bIsWriteLine the text is written as is, with no
                                // timestamp or line break.
                                tw.Write(strLog);
                            }
                        }
                    }
                    else
                    {
                        using (StreamWriter tw = File.AppendText("Test_" + m_BurnTestInfo.strDllName + "_NUC100.txt"))
                        {
                            if (bIsWriteLine)
                            {
                                tw.WriteLine(DateTime.Now.ToString("h:mm:ss tt") + ": " + strLog);
                            }
                            else
                            {
                                tw.Write(strLog);
                            }
                        }
                    }
                }
             }
            catch (System.Exception)
            {
            }
        }
        #endregion
    }
}
