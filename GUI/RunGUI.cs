/*
 * The GUI plug-in that GuiMethod loads: one window with the update and device versions, a link
 * per Url entry, an Update button that runs the burn off the UI thread, and a progress bar.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GUIControll;

namespace GUI
{
    /// <summary>
    /// The host must set OnBurnStartEvent and OnGetDeviceVersionEvent before StartApplication shows
    /// the window, because both are invoked without a null check.
    /// </summary>
    public class RunGUI : IGuiMethod
    {
        private GuiInfo m_Info;
        /// <summary>
        /// m_Progress stays null until StartApplication builds the window. A SetPersent call before
        /// that does nothing.
        /// </summary>
        private ProgressBar m_Progress = null;

        public OnBurnStartHandler OnBurnStartEvent { get; set; }
        public OnGetDeviceVersionHandler OnGetDeviceVersionEvent { get; set; }
        public OnGetPersentHandler OnGetPersentEvent { get; set; }

        public bool Init(GuiInfo oInfo)
        {
            m_Info = oInfo;
            return true;
        }

        public bool StartApplication()
        {
            Form oForm = new Form() { Text = "Firmware Update", Width = 360, Height = 260 };
            FlowLayoutPanel oPanel = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Label oVersion = new Label() { AutoSize = true };
            Label oResult = new Label() { AutoSize = true };
            Button oUpdate = new Button() { Text = "Update" };
            oPanel.Controls.Add(oVersion);
            foreach (WebUrl oUrl in m_Info.UrlList)
            {
                // Prefers the entry whose culture matches the current UI culture, and otherwise
                // falls back to the first entry through Concat. For example, with en-US and de-DE
                // entries, a de-DE UI gets the de-DE URL and fr-FR gets the en-US URL. An empty
                // ListInfo makes First throw.
                string strUrl = oUrl.ListInfo.Where(x => x.strCulture == CultureInfo.CurrentUICulture.Name).Concat(oUrl.ListInfo).First().strUrl;
                LinkLabel oLink = new LinkLabel() { Text = oUrl.strTag, AutoSize = true };
                oLink.LinkClicked += (s, e) =>
                {
                    // A link that can't be opened is ignored, so a click never brings the window
                    // down.
                    try { Process.Start(strUrl); } catch (Exception) { }
                };
                oPanel.Controls.Add(oLink);
            }
            m_Progress = new ProgressBar() { Width = 300 };
            oPanel.Controls.AddRange(new Control[] { oUpdate, m_Progress, oResult });
            oForm.Controls.Add(oPanel);
            oForm.Shown += (s, e) =>
            {
                string strDeviceVersion = "";
                // This runs on the UI thread once the window is visible, so the window does not
                // respond until the handler returns.
                OnGetDeviceVersionEvent(ref strDeviceVersion);
                oVersion.Text = "Update version: " + m_Info.strUpdateVersion + "\nDevice version: " + strDeviceVersion;
            };
            oUpdate.Click += (s, e) =>
            {
                // The button is never enabled again, so each window starts at most one burn.
                oUpdate.Enabled = false;
                // A separate thread keeps the window responsive while the burn handler blocks. The
                // result goes back through BeginInvoke because controls may only be changed on the
                // UI thread.
                new Thread(() =>
                {
                    bool bIsSuccess = false;
                    OnBurnStartEvent(ref bIsSuccess);
                    oForm.BeginInvoke(new Action(() => oResult.Text = bIsSuccess ? "Update succeeded." : "Update failed."));
                }).Start();
            };
            Application.Run(oForm);
            return true;
        }

        public void SetPersent(int nPersent)
        {
            if (m_Progress != null)
            {
                // Callers may be on other threads, such as Program's timer, so the assignment is
                // queued to the UI thread. ProgressBar.Value throws for values outside 0 to 100,
                // its default range.
                m_Progress.BeginInvoke(new Action(() => m_Progress.Value = nPersent));
            }
        }
    }
}
