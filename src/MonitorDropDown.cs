/*
 * A menu item carrying a zero-based screen index, which DreamManager uses to pick that screen's
 * DreamScape.
 */
namespace DreamScapes {
    using System.Windows.Forms;
    
    public class MonitorDropDown : System.Windows.Forms.ToolStripMenuItem {

        private int monitorId;

        public MonitorDropDown(int monitor) : base() {

            this.monitorId = monitor;
        }

        public int Monitor {
            get { return this.monitorId; }
        }
    }
}
