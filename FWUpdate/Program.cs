/*
 * Starts the update: loads the GUI plug-in named in verinfo.xml, prepares the burn from the
 * BurnInConfig attributes, wires the plug-in's events to BurnIn and opens the window.
 */
using System;
using System.Threading;
using System.Xml;
using BrimeLin;
using FenveVio;
using GUIControll;

namespace FWUpdate
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            GuiMethod oGuiMethod = new GuiMethod();
            // If the plug-in named in verinfo.xml can't be loaded, Main exits with code 1 before
            // reading any burn settings.
            if (!oGuiMethod.InitGuiInfo(new GuiInfo()))
            {
                Console.Error.WriteLine("Can't load the GUI named in verinfo.xml.");
                return 1;
            }

            XmlDocument oDoc = new XmlDocument();
            oDoc.Load("verinfo.xml");
            // XmlElement.GetAttribute yields an empty string for an attribute that is absent, so a
            // missing setting reaches Init as "".
            XmlElement oConfig = (XmlElement)oDoc.SelectSingleNode("FWUPdate/BurnInConfig");
            BurnIn oBurnIn = new BurnIn();
            oBurnIn.Init(new BurnToolInfo()
            {
                strBinSource = oConfig.GetAttribute("BinSource"),
                strBurnBin = oConfig.GetAttribute("BurnBin"),
                strBurnExe = oConfig.GetAttribute("BurnExe")
            });

            IGuiMethod oGui = oGuiMethod.GetBurnObj();
            // The window calls these handlers, which write their results through the ref
            // parameters.
            oGui.OnGetDeviceVersionEvent = delegate (ref string strVersion)
            {
                strVersion = oBurnIn.GetVersion();
            };
            oGui.OnBurnStartEvent = delegate (ref bool bIsSuccess)
            {
                // The timer fires at once and then every 200 ms on a pool thread, pushing progress
                // while StartBurn blocks this thread. Disposing it stops further ticks.
                using (new Timer(o => oGuiMethod.SendProgressPersent((int)oBurnIn.nProcessPersent), null, 0, 200))
                {
                    bIsSuccess = oBurnIn.StartBurn() == (int)BurnInState.SUCESS;
                }
                // A last push after the burn, so the bar shows the final value rather than the
                // last tick, e.g. 100 after a successful burn.
                oGuiMethod.SendProgressPersent((int)oBurnIn.nProcessPersent);
            };
            oGuiMethod.StartGui();
            return 0;
        }
    }
}
