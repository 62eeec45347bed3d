/*
 * Reads verinfo.xml into a GuiInfo: the version attribute of BurnInConfig, the Name attribute of
 * GuiInfo, and the Url entries under UrlInfo, each holding links per culture. GetGUIConfig loads
 * the document and passes each child of the FWUPdate root to a private helper. A missing attribute
 * yields an empty string rather than an error, and a Url entry with no non-blank link is dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace GUIControll
{
    public class GuiInfoReader
    {
        /// <summary>
        /// Replaced by a fresh GuiInfo on every GetGUIConfig call, so values from an earlier read
        /// never carry into the next one.
        /// </summary>
        private GuiInfo oGuiInfo = new GuiInfo();

        public GuiInfo GetGUIConfig()
        {
            oGuiInfo = new GuiInfo();
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreComments = true;
            readerSettings.IgnoreProcessingInstructions = true;
            readerSettings.IgnoreWhitespace = true;
            XmlDocument oDoc = new XmlDocument();
            // A relative path, resolved against the process's current directory rather than the
            // executable's folder.
            string strXmlFileName = "verinfo.xml";
            if (!File.Exists(strXmlFileName))
            {
                throw new Exception("Can't find Info.txt");
            }
            using (XmlReader reader = XmlReader.Create(strXmlFileName, readerSettings))
            {
                // Positions the reader on the root element, past the declaration and any leading
                // nodes, before the document is built from it.
                reader.MoveToContent();
                oDoc.Load(reader);
                // XPath names are case-sensitive, so only a root element spelled exactly
                // FWUPdate matches.
                XmlNode ElementNode = oDoc.SelectSingleNode("FWUPdate");
                oGuiInfo.strUpdateVersion = GetConfigVersion(ElementNode.SelectSingleNode("BurnInConfig"));
                oGuiInfo.strGuiDllName = GetGuiDllName(ElementNode.SelectSingleNode("GuiInfo"));
                oGuiInfo.UrlList = GetUrlList(ElementNode.SelectSingleNode("UrlInfo"));
            }
            return oGuiInfo;
        }

        /// <summary>
        /// Gives the node's version attribute, or an empty string when it is absent; GetGuiDllName
        /// does the same for the Name attribute.
        /// </summary>
        private string GetConfigVersion(XmlNode ElementNode)
        {
            string strVersion = "";
            XmlAttribute AttributeVersion = ElementNode.Attributes["version"];
            if (AttributeVersion != null)
            {
                strVersion = AttributeVersion.Value;
            }
            return strVersion;
        }

        private string GetGuiDllName(XmlNode ElementNode)
        {
            string strGuiDllName = "";
            XmlAttribute AttributeName = ElementNode.Attributes["Name"];
            if (AttributeName != null)
            {
                strGuiDllName = AttributeName.Value;
            }
            return strGuiDllName;
        }

        /// <summary>
        /// Builds one WebUrl per Url child. The type attribute is lower-cased before matching, so
        /// "FAQ" and "faq" both give FAQ, and any other value gives OTHER. When type is absent,
        /// WebType keeps the struct default 0, which is FAQ. If reading fails partway, the entries
        /// added so far are returned.
        /// </summary>
        private List<WebUrl> GetUrlList(XmlNode ElementNode)
        {
            List<WebUrl> listWeb = new List<WebUrl>();
            try
            {
                XmlNodeList UrlNodeList = ElementNode.SelectNodes("Url");
                foreach (XmlNode urlnode in UrlNodeList)
                {
                    WebUrl url = new WebUrl();
                    XmlAttribute AttributeRecod = urlnode.Attributes["type"];
                    if (AttributeRecod != null)
                    {
                        switch (AttributeRecod.Value.ToLower())
                        {
                            case "faq":
                                url.WebType = WebUrlType.FAQ;
                                break;
                            case "customservice":
                                url.WebType = WebUrlType.CUSTOMSERVICE;
                                break;
                            case "homepage":
                                url.WebType = WebUrlType.HOMEPAGE;
                                break;
                            default:
                                url.WebType = WebUrlType.OTHER;
                                break;
                        }

                    }
                    AttributeRecod = urlnode.Attributes["Tag"];
                    if (AttributeRecod != null)
                    {
                        url.strTag = AttributeRecod.Value;
                    }
                    url.ListInfo = new  List<UrlInfo>();
                    XmlNodeList InfoNodeList = urlnode.SelectNodes("Info");
                    foreach (XmlNode infonode in InfoNodeList)
                    {
                        UrlInfo ui = new UrlInfo();
                        AttributeRecod = infonode.Attributes["Culture"];
                        if (AttributeRecod != null)
                        {
                            ui.strCulture = AttributeRecod.Value;
                        }
                        AttributeRecod = infonode.Attributes["value"];
                        if (AttributeRecod != null)
                        {
                            ui.strUrl = AttributeRecod.Value;
                        }
                        // An Info entry whose value is missing or only whitespace is skipped, and
                        // a Url left with no entries is not added to the result.
                        if (!string.IsNullOrWhiteSpace(ui.strUrl))
                        {
                            url.ListInfo.Add(ui);
                        }
                    }
                    if (url.ListInfo.Count > 0)
                    {
                        listWeb.Add(url);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return listWeb;
        }
    }
}
