/*
 * Plays one file on the desktop for one screen, using a DirectShow graph drawn by a VMRRenderer
 * clipped to the desktop icon window. Setting FileName tests whether the file loads as an Image,
 * tears down the old graph after stopping the monitor thread, and renders the file into a fresh
 * GraphBuilder. Show scales output to the screen bounds, runs the graph and starts the monitor
 * thread, which sets a stopped video's position back to 0. Hide and Dispose stop the graph and
 * repaint the icon window.
 */
namespace DreamScapes {
	using System;
	using System.Windows.Forms;
	using MediaFramework.DirectShow;
	using MediaFramework.DirectShow.Renderers;
	using System.Drawing;
	using System.Threading;
	using MediaFramework.Native;
	
	public class DreamScape {

		private VMRRenderer vmr;
        private GraphBuilder graphBuilder;
		
		private string fileName;
		private bool isImage;
        private Thread monitorThread;
        
        private IntPtr _handle;
        private Screen dreamScreen;

		public DreamScape(Screen dreamScreen) {

            this.graphBuilder = new GraphBuilder();

            // Same lookup as DesktopWindow, but if the list view is missing it falls back to the
            // Progman window instead of throwing.
            this._handle = DesktopWindow.FindWindowA("Progman", IntPtr.Zero);
            if (this._handle == IntPtr.Zero) {
                this._handle = DesktopWindow.GetDesktopWindow();
            }

            this._handle = DesktopWindow.FindWindowExA(this._handle, IntPtr.Zero, "SHELLDLL_DefView", IntPtr.Zero);
            this._handle = DesktopWindow.FindWindowExA(this._handle, IntPtr.Zero, "SysListView32", IntPtr.Zero);
            if (this._handle == IntPtr.Zero) {
                this._handle = DesktopWindow.FindWindowA("Progman", IntPtr.Zero);
            }

            this.vmr = new VMRRenderer();
            this.vmr.ClippingWindow = this._handle;
            // Created unstarted; Show starts it.
            this.monitorThread = new Thread(this.Monitor);
            this.dreamScreen = dreamScreen;
		}

        /// <summary>
        /// The loop has no exit condition, so the thread ends only when FileName or Hide aborts it.
        /// </summary>
        internal void Monitor() {
            
            while (true) {

                // Pacing: one second without filters, one second for an image, and half a second
                // while the graph runs.
                if (this.graphBuilder.Filters == null) {
                    Thread.Sleep(1000);
                }

                if (this.isImage) {
                    Thread.Sleep(1000);
                }

                if (this.graphBuilder.IsRunning) {
                    Thread.Sleep(500);

                }
                
                // A video graph that holds filters but is not running has its position set back to
                // the start.
                if (!this.graphBuilder.IsRunning) {
                    if (this.graphBuilder.Filters != null) {
                        if (this.graphBuilder.Filters.Count > 0) {

                            if (!this.isImage) {
                                this.graphBuilder.GetImplementation<IPlaybackController>().CurrentPosition = 0;
                            }
                        }
                    }
                }
            }
        }

		public string FileName {

			get { return this.fileName; }
			set {
				
				this.fileName = value;
				Image i = null;
				
				try {
					// The image/video test is whether Image.FromFile succeeds, and any exception
					// counts as video. The Image is disposed at once, releasing its hold on the
					// file.
					i = Image.FromFile(this.fileName);
					this.isImage = true;
					i.Dispose();
				} catch (Exception) {
					this.isImage = false;
				}

                // The renderer is detached and the graph stopped before the thread is aborted and
                // the builder disposed.
                this.vmr.CurrentGraph = null;
                this.graphBuilder.Stop();
				

                // A live thread, sleeping or not, is aborted and waited for here, so it never uses
                // the disposed graph and Show replaces it once it is Aborted or Stopped.
                if (this.monitorThread != null && this.monitorThread.IsAlive) {
                    this.monitorThread.Abort();
                    this.monitorThread.Join();
                }
                
                this.graphBuilder.Dispose();
                // Each file gets a fresh builder. If RenderFile throws, fileName and isImage are
                // already updated and the renderer has no graph attached.
                this.graphBuilder = new GraphBuilder();

                this.graphBuilder.RenderFile(value);
                this.vmr.CurrentGraph = this.graphBuilder;
			}
		}
		
		public void Show() {

            

            // Output is scaled to this screen's bounds before the graph runs. Until a file is
            // rendered the renderer holds no graph, and there is nothing to run.
            this.vmr.ResizeVideo(this.dreamScreen.Bounds);
            
            this.vmr.CurrentGraph?.Run();

            // A thread in the Aborted or Stopped state cannot be restarted, so it is replaced. An
            // Unstarted thread is then started, and a running one is left alone.
            if ((this.monitorThread.ThreadState & System.Threading.ThreadState.Aborted) != 0 ||
                (this.monitorThread.ThreadState & System.Threading.ThreadState.Stopped) != 0) {

                this.monitorThread = new Thread(this.Monitor);
            }
            if (this.monitorThread.ThreadState == System.Threading.ThreadState.Unstarted) {
                this.monitorThread.Start();
            }            
		}

        public void Hide() {
            
            // After stopping any graph the renderer holds, the icon window is invalidated with
            // erase and painted at once, clearing the last frame.
            this.vmr.CurrentGraph?.Stop();
            this.monitorThread.Abort();
            DesktopWindow.InvalidateRect(this._handle, IntPtr.Zero, true);
            DesktopWindow.UpdateWindow(this._handle);
        }
		
		/// <summary>
		/// Unlike Hide, this also detaches the graph and disposes the builder. DreamManager.Dispose
		/// calls Hide first, which aborts the monitor thread.
		/// </summary>
		public void Dispose() {

            this.vmr.CurrentGraph?.Stop();
            this.vmr.CurrentGraph = null;
			DesktopWindow.InvalidateRect(this._handle, IntPtr.Zero, true);
            DesktopWindow.UpdateWindow(this._handle);

            this.graphBuilder.Dispose();
		}
	}
}
