/*
 * A tray-icon controller with one MonitorDropDown and one DreamScape per screen, both indexed by
 * position in Screen.AllScreens, so a drop-down's Monitor number picks its DreamScape. Menu clicks
 * find their screen through the clicked item's OwnerItem. Select stores that drop-down in
 * selectedMonitor and opens the file dialog, and the dialog's FileOk handler assigns the chosen
 * file to that screen and shows it. Run and Stop only toggle the tray icon, and Dispose hides and
 * disposes every DreamScape.
 */
namespace DreamScapes {
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Drawing;

    public class DreamManager {
        
        private NotifyIcon statusIcon;

        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Parallel to dreamScapes: monitors[i] and dreamScapes[i] both stand for
        /// Screen.AllScreens[i].
        /// </summary>
        private MonitorDropDown[] monitors;
        private DreamScape[] dreamScapes;

        private ToolStripMenuItem monitorsItem;
        private ToolStripMenuItem playItem;
        private ToolStripMenuItem stopItem;
        private ToolStripMenuItem selectItem;
        private ToolStripMenuItem exitItem;

        private OpenFileDialog ofd;

        /// <summary>
        /// Set by selectItem_Click just before the dialog opens and read by ofd_FileOk, so it names
        /// the screen the current dialog was opened for.
        /// </summary>
        private MonitorDropDown selectedMonitor;

        public DreamManager() {
            
            this.Initialize();
        }

        private void Initialize() {
            
            this.statusIcon = new NotifyIcon();
            this.contextMenu = new ContextMenuStrip();

            this.monitors = new MonitorDropDown[Screen.AllScreens.Length];
            for (int i = 0; i < Screen.AllScreens.Length; i++) {
                this.monitors[i] = new MonitorDropDown(i);
            }

            this.dreamScapes = new DreamScape[Screen.AllScreens.Length];
            for (int i = 0; i < Screen.AllScreens.Length; i++) {
                this.dreamScapes[i] = new DreamScape(Screen.AllScreens[i]);
            }

            this.playItem = new ToolStripMenuItem();
            this.stopItem = new ToolStripMenuItem();
            this.selectItem = new ToolStripMenuItem();
            this.exitItem = new ToolStripMenuItem();
            this.monitorsItem = new ToolStripMenuItem();
            this.ofd = new OpenFileDialog();

            this.exitItem.Text = "Exit";
            this.exitItem.Click += new EventHandler(this.exitItem_Click);

            this.playItem.Text = "Play";
            this.playItem.Click += new EventHandler(playItem_Click);
            this.stopItem.Text = "Stop";
            this.stopItem.Click += new EventHandler(stopItem_Click);
            this.selectItem.Text = "Select";
            this.selectItem.Click += new EventHandler(this.selectItem_Click);

            this.monitorsItem.Text = "Monitors";

            // Each drop-down gets its own new Play, Stop and Select items, because a ToolStripItem
            // has only one owner. After the loop the fields refer to the last screen's items.
            foreach (MonitorDropDown d in this.monitors) {

                this.playItem = new ToolStripMenuItem();
                this.stopItem = new ToolStripMenuItem();
                this.selectItem = new ToolStripMenuItem();

                this.playItem.Text = "Play";
                this.playItem.Click += new EventHandler(playItem_Click);
                this.stopItem.Text = "Stop";
                this.stopItem.Click += new EventHandler(stopItem_Click);
                this.selectItem.Text = "Select";
                this.selectItem.Click += new EventHandler(this.selectItem_Click);

                // Labels are one-based: monitor 0 shows as "1".
                d.Text = (d.Monitor + 1).ToString();
                d.DropDownItems.AddRange(new ToolStripItem[] { 
                    playItem,stopItem, selectItem
                });

                // Builds the menu shape Monitors > screen number > Play, Stop, Select.
                monitorsItem.DropDownItems.Add(d);
            }

            // The context menu's top level holds Monitors, a separator and Exit.
            this.contextMenu.Items.AddRange(new ToolStripItem[] { 
                monitorsItem, new ToolStripSeparator(), exitItem
            });

            // Two filter entries, images and videos. DreamScape decides between them by whether
            // the file loads as an Image, not by this filter.
            this.ofd.Filter = "Image Files|*.jpg;*.jpeg;*.bmp;*.gif;*.dib;*.emf;*.wmf;*.tif;*.tiff|" +
                               "Video Files|*.wmv;*.mp4;*.avi;*.mpg;*.wtv;*.dvr-ms;*.flv";
            this.ofd.FileOk += new System.ComponentModel.CancelEventHandler(ofd_FileOk);

            // The tray icon is made from the DreamScapes resource bitmap through its icon handle.
            this.statusIcon.Icon = Icon.FromHandle(Resources.DreamScapes.GetHicon());
            this.statusIcon.Text = "DreamScapes";
            this.statusIcon.ContextMenuStrip = this.contextMenu;
        }

        /// <summary>
        /// Runs while the dialog is still open. Any exception from loading or showing is reported
        /// with its full text, and because e.Cancel stays false the dialog still closes.
        /// </summary>
        private void ofd_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
            
            try {
                // Setting FileName rebuilds that screen's graph before Show runs it.
                this.dreamScapes[selectedMonitor.Monitor].FileName = this.ofd.FileName;
                this.dreamScapes[selectedMonitor.Monitor].Show();
            } catch (Exception ex) {

                MessageBox.Show(ex.ToString(), "Error");
            }
        }

        /// <summary>
        /// Kill ends the process at once, so Application.Run never returns and the Dispose in Main
        /// is not reached. That is why Dispose hides and disposes the screens here first.
        /// </summary>
        private void exitItem_Click(object sender, EventArgs e) {

            this.Dispose();

			Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Makes only the tray icon visible. The message loop that serves its menu runs in
        /// Program.Main.
        /// </summary>
        public void Run() {

            this.statusIcon.Visible = true;
        }
        
        public void Stop() {

            this.statusIcon.Visible = false;
        }

        /// <summary>
        /// Stops the icon, then hides and disposes each screen. Any exception is swallowed, and one
        /// thrown partway leaves the remaining screens as they are.
        /// </summary>
        public void Dispose() {
            
            try {
                this.Stop();

                foreach (DreamScape d in this.dreamScapes) {

                    d.Hide();
                    d.Dispose();
                }
                
            } catch (Exception) { }
        }

        private void selectItem_Click(object sender, EventArgs e) {

            // The sender is a Play, Stop or Select item, and its OwnerItem is the MonitorDropDown
            // it was added to, which gives the screen index.
            this.selectedMonitor = (MonitorDropDown)((ToolStripMenuItem)sender).OwnerItem;
            
            this.ofd.ShowDialog();
        }

        private void stopItem_Click(object sender, EventArgs e) {

            // Hiding stops the screen's graph and its monitor thread, and clears the drawn frame.
            MonitorDropDown item = (MonitorDropDown)((ToolStripMenuItem)sender).OwnerItem;
            this.dreamScapes[item.Monitor].Hide();
        }
        
        private void playItem_Click(object sender, EventArgs e) {

            // Play on a screen with no file yet only resizes, since the renderer has no graph to
            // run.
            MonitorDropDown item = (MonitorDropDown)((ToolStripMenuItem)sender).OwnerItem;
            this.dreamScapes[item.Monitor].Show();
        }
    }
}
