/*
 * Start-up dialog that collects a project name and a network adapter, then closes with OK for
 * Connect, Work offline or the login request. The project combo is filled from listProjects and
 * the adapter combo from the local interfaces. mInterfaces is kept in the same order as the
 * adapter combo so the selected index maps back to a definition. accept checks the input, works
 * out the path and whether the project is new or cloud, and sets the public properties the caller
 * reads after ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrinoRex.Projects;
using FensaRa.Uptk;
using USharpShared;

namespace BrinoRex
{
    /// <summary>
    /// First dialog of frmMain: the project (recent, on this PC, on the cloud, or a new name) and
    /// the network adapter, then Connect or Work offline. The cloud login is offered here too,
    /// so that cloud projects can be listed.
    /// </summary>
    public class frmStart : Form
    {
        private readonly ComboBox cbProject;
        private readonly ComboBox cbInterface;
        /// <summary>
        /// Index i here matches item i of cbInterface; accept relies on this.
        /// </summary>
        private readonly List<InterfaceDefinition> mInterfaces;

        public string ProjectPath { get; private set; }
        public bool IsNewProject { get; private set; }
        public bool IsCloudProject { get; private set; }
        public InterfaceDefinition Interface { get; private set; }
        public bool WorkOffline { get; private set; }
        /// <summary>
        /// When true, the dialog closed for a login, and ProjectPath, Interface and the other flags
        /// were not set.
        /// </summary>
        public bool LoginRequested { get; private set; }

        public frmStart()
        {
            Text = T.getText("STR_OPEN_PROJECT");
            ClientSize = new Size(520, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;

            Label lblProject = new Label { Text = T.getText("STR_PROJECT"), Location = new Point(16, 20), AutoSize = true };
            // DropDown style allows a name to be typed, which is how a new project is named.
            cbProject = new ComboBox { Location = new Point(180, 16), Width = 320, DropDownStyle = ComboBoxStyle.DropDown };
            Label lblInterface = new Label { Text = T.getText("STR_NETWORK_ADAPTER"), Location = new Point(16, 62), AutoSize = true };
            cbInterface = new ComboBox { Location = new Point(180, 58), Width = 320, DropDownStyle = ComboBoxStyle.DropDownList };
            Button btnConnect = new Button { Text = T.getText("STR_CONNECT"), Location = new Point(16, 150), Size = new Size(110, 32) };
            Button btnOffline = new Button { Text = T.getText("STR_WORK_OFFLINE"), Location = new Point(136, 150), Size = new Size(110, 32) };
            // Visibility is decided once, at construction, from the global cloud-login flag.
            Button btnLogin = new Button { Text = T.getText("STR_INSTALLER_LOGIN"), Location = new Point(256, 150), Size = new Size(124, 32), Visible = !Global.BelbedexCloudLoggedIn };
            Button btnExit = new Button { Text = T.getText("STR_EXIT"), Location = new Point(390, 150), Size = new Size(110, 32), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { lblProject, cbProject, lblInterface, cbInterface, btnConnect, btnOffline, btnLogin, btnExit });
            CancelButton = btnExit;
            // Enter acts as Connect and Escape as Exit.
            AcceptButton = btnConnect;

            foreach (string name in listProjects())
                cbProject.Items.Add(name);
            if (cbProject.Items.Count > 0)
                cbProject.SelectedIndex = 0;

            mInterfaces = InterfaceDefinition.getLocalInterfaces();
            foreach (InterfaceDefinition i in mInterfaces)
                cbInterface.Items.Add(i.Name + "  " + i.IpAddr + "  " + i.MacAddr);
            if (mInterfaces.Count > 0)
                cbInterface.SelectedIndex = 0;

            btnConnect.Click += (s, e) => accept(false);
            btnOffline.Click += (s, e) => accept(true);
            // This returns OK without any validation, so the caller must check LoginRequested
            // before using ProjectPath, which is still null here.
            btnLogin.Click += (s, e) => { LoginRequested = true; DialogResult = DialogResult.OK; };
        }

        /// <summary>
        /// Recent projects first, then the other projects on this PC (cloud ones included).
        /// </summary>
        public static List<string> listProjects()
        {
            // Only folder names are kept. For example, a recent path ending in "Site1" becomes
            // "Site1".
            List<string> names = Project.getRecentProjects().Select(p => Path.GetFileName(p)).ToList();
            if (Directory.Exists(Project.ProjectsRoot))
                names.AddRange(Directory.GetDirectories(Project.ProjectsRoot).Select(d => Path.GetFileName(d)).OrderBy(n => n));
            names.AddRange(UrmetCloudProjectManager.CloudProjects);
            // Duplicates are removed. For example, recent ["B"], folders ["A","B"] and cloud ["C"]
            // give ["B","A","C"], so a recent project stays at the top.
            return names.Distinct().ToList();
        }

        private void accept(bool offline)
        {
            string name = cbProject.Text.Trim();
            // An empty name, a name with characters not allowed in a file name, or no adapter
            // makes the click do nothing, and the dialog stays open.
            if (name == "" || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || cbInterface.SelectedIndex < 0)
                return;
            // Cloud projects also get a path under the local projects root.
            ProjectPath = Path.Combine(Project.ProjectsRoot, name);
            IsCloudProject = UrmetCloudProjectManager.isCloudProject(name);
            // A project is new only if there is no project.json in its folder and the name is not
            // a known cloud project.
            IsNewProject = !File.Exists(Path.Combine(ProjectPath, "project.json")) && !IsCloudProject;
            // A new project made while the installer is logged in is a cloud project: its commits upload it and list it.
            IsCloudProject |= IsNewProject && Global.BelbedexCloudLoggedIn;
            // Valid because the check above rejected a negative index and mInterfaces parallels
            // the combo items.
            Interface = mInterfaces[cbInterface.SelectedIndex];
            WorkOffline = offline;
            DialogResult = DialogResult.OK;
        }
    }
}
