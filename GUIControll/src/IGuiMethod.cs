/*
 * Declares the data passed from the loader to a plug-in and the contract a plug-in implements.
 * Init receives the settings, StartApplication runs the plug-in, and SetPersent pushes progress to
 * it. Three delegate properties let the plug-in call back.
 */
using System.Collections.Generic;

namespace GUIControll
{
    /// <summary>
    /// The ref parameters let a handler write its result back to the caller, either a success flag
    /// or the device version string.
    /// </summary>
    public delegate void OnBurnStartHandler(ref bool bIsSuccess);
    public delegate void OnGetDeviceVersionHandler(ref string strVersion);
    public delegate void OnGetPersentHandler(int nPersent);
    /// <summary>
    /// GuiInfo, UrlInfo and WebUrl are structs, so assigning one copies its fields, though the
    /// copies still share the same List instances.
    /// </summary>
    public struct GuiInfo
    {
        public string strUpdateVersion;
        public string strDeviceVersion;
        public string strGuiDllName;
        public string strCulture;
        public string strDescription;
        public List<WebUrl> UrlList;
    }

    public enum WebUrlType
    {
        FAQ = 0,
        HOMEPAGE = 1,
        CUSTOMSERVICE = 2,
        OTHER = 3
    }

    public struct UrlInfo
    {
        public string strUrl;
        public string strCulture;
    }
    public struct WebUrl
    {
        public WebUrlType WebType;
        public string strTag;
        public List<UrlInfo> ListInfo;
    }

    public interface IGuiMethod
    {
        OnBurnStartHandler OnBurnStartEvent{get; set;}
        OnGetDeviceVersionHandler OnGetDeviceVersionEvent { get; set; }
        OnGetPersentHandler OnGetPersentEvent { get; set; }
        bool Init(GuiInfo oInfo);
        bool StartApplication();
        void SetPersent(int nPersent);
    }
}
