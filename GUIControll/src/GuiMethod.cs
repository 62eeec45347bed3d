/*
 * Loads the settings through GuiInfoReader, copies them into the caller's GuiInfo, then loads the
 * named plug-in assembly and creates its GUI.RunGUI type as an IGuiMethod. InitGuiInfo must
 * succeed before the other calls can reach the plug-in. Each call reports failure by returning
 * false rather than throwing.
 */
using System;
using System.Reflection;

namespace GUIControll
{
    public class GuiMethod
    {
        private GuiInfoReader oGuiReader = new GuiInfoReader();

        private GuiInfo CurrentGuiInfo = new GuiInfo();
        Assembly asmb = null;

        private IGuiMethod IGui = null;

        /// <summary>
        /// Info is a struct passed by value, so the copied fields reach the plug-in through Init
        /// but are not seen by the caller afterwards.
        /// </summary>
        public bool InitGuiInfo(GuiInfo Info)
        {
            try
            {
                CurrentGuiInfo = oGuiReader.GetGUIConfig();
                if (string.IsNullOrWhiteSpace(CurrentGuiInfo.strGuiDllName))
                {
                    throw new Exception("Can't find DLL");
                }
                Info.strGuiDllName = CurrentGuiInfo.strGuiDllName;
                Info.strUpdateVersion = CurrentGuiInfo.strUpdateVersion;
                Info.UrlList = CurrentGuiInfo.UrlList;
                asmb = Assembly.LoadFrom(Info.strGuiDllName);
                // If the assembly has no GUI.RunGUI type, CreateInstance gives null, the Init call
                // then fails, and the method returns false.
                IGui = (IGuiMethod)asmb.CreateInstance("GUI.RunGUI");
                IGui.Init(Info);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public bool StartGui()
        {
            try
            {
                IGui.StartApplication();
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public bool SendProgressPersent(int nPersent)
        {
            try
            {
                IGui.SetPersent(nPersent);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null until InitGuiInfo has created the plug-in; the object it returns exposes
        /// the plug-in's callback properties.
        /// </summary>
        public IGuiMethod GetBurnObj()
        {
            return IGui;
        }

        public void SetOnRedectEvent()
        {
        }
    }
}
