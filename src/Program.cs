/*
 * Builds the DreamManager, shows its tray icon and runs a message loop with no main form. If
 * construction fails, the error is shown and Main returns.
 */
namespace DreamScapes {
	using System;
	using System.Windows.Forms;
	using System.Drawing.Imaging;

	using MediaFramework;
	using MediaFramework.DirectShow;
	using MediaFramework.DirectShow.Renderers;
	using MediaFramework.Native;

	public class Program {

		static DreamManager m_Manager;

		[STAThread]
		public static void Main(string[] args) {

			try {
				m_Manager = new DreamManager();
			} catch (Exception e) {
				
				MessageBox.Show(e.ToString());
				return;
			}

			try {
				m_Manager.Run();
			} catch (Exception e) {
				
				MessageBox.Show(e.ToString());
			}

			// Dispose is called from ApplicationExit and again after Application.Run returns, each
			// call wrapped so exceptions are ignored.
			Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
			Application.Run();
			
			try {
				m_Manager.Dispose();
			} catch (Exception) { }
		}

		static void Application_ApplicationExit(object sender, EventArgs e) {
			
			try {
				m_Manager.Dispose();
			} catch (Exception) { }
		}
	}
}
