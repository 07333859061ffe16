namespace DreamScapes.Tests {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using MediaFramework.DirectShow;
    using MediaFramework.DirectShow.Renderers;
    using Xunit;

    /// <summary>
    /// Each tray job through a DreamManager built and run as Program.Main does, with the stand-ins
    /// of stubs/ underneath. What the stand-ins print shows what reached the renderer and desktop.
    /// </summary>
    public class DreamManagerTests : IDisposable {

        /// <summary>
        /// Used only by Output to duplicate and swap file descriptor 1, so that native writes to
        /// standard output are captured as well as managed ones.
        /// </summary>
        [DllImport("libc")]
        private static extern int dup(int fd);
        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);
        [DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// A random name per test instance keeps each test's files and stdout capture apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly DreamManager manager = new DreamManager();

        public DreamManagerTests() {
            Directory.CreateDirectory(this.folder);
            // Run happens here, so every test starts with the menu and icon already built.
            this.manager.Run();
        }

        public void Dispose() {
            this.manager.Dispose();
            // Deleting recursively is needed because the folder holds the media files and the
            // stdout capture.
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void StartBuildsAMonitorsEntryPerScreenThenExitAndShowsTheIcon() {
            ContextMenuStrip menu = Field<ContextMenuStrip>(this.manager, "contextMenu");
            ToolStripMenuItem monitors = (ToolStripMenuItem)menu.Items[0];

            Assert.Equal("Monitors", monitors.Text);
            // Monitor entries are labelled from 1, so two screens give "1" and "2".
            Assert.Equal(Screen.AllScreens.Select((s, i) => (i + 1).ToString()), Texts(monitors));
            foreach (ToolStripMenuItem monitor in monitors.DropDownItems) {
                Assert.Equal(new[] { "Play", "Stop", "Select" }, Texts(monitor));
            }
            Assert.Equal("Exit", menu.Items[menu.Items.Count - 1].Text);

            NotifyIcon icon = Field<NotifyIcon>(this.manager, "statusIcon");
            Assert.Same(menu, icon.ContextMenuStrip);
            Assert.True(icon.Visible);
        }

        [Theory]
        [InlineData("picture.jpg", true)]
        [InlineData("clip.mp4", false)]
        public void ChosenFileIsRenderedResizedAndRunOnThatScreen(string name, bool isImage) {
            string file = this.NewFile(name, isImage);

            string output = this.Output(() => this.Choose(0, file));

            Assert.Equal(isImage, Field<bool>(this.Scape(0), "isImage"));
            Assert.Contains("GraphBuilder.RenderFile " + file, output);
            // Both sides use Rectangle's ToString, so the printed bounds match exactly.
            Assert.Contains("VMRRenderer.ResizeVideo " + Screen.AllScreens[0].Bounds, output);
            Assert.Same(this.Graph(0), Field<VMRRenderer>(this.Scape(0), "vmr").CurrentGraph);
            Assert.True(this.Graph(0).IsRunning);
        }

        [Fact]
        public void AFileTheGraphRefusesMakesFileNameThrow() {
            string empty = Path.Combine(this.folder, "empty.mp4");
            File.WriteAllBytes(empty, new byte[0]);

            // The zero-byte file fails the graph's empty-file check, and the test expects that
            // InvalidDataException to come out of the FileName setter.
            Assert.Throws<InvalidDataException>(() => this.Scape(0).FileName = empty);
        }

        [Fact]
        public void StopStopsTheGraphAndClearsTheIconWindowThenPlayRunsItAndItsMonitorAgain() {
            this.Choose(0, this.NewFile("picture.jpg", true));
            Thread monitor = Field<Thread>(this.Scape(0), "monitorThread");
            // Formats the handle as lowercase hex after "0x" to match the printed form, so a
            // handle of 6699 becomes "0x1a2b".
            string iconWindow = "0x" + Field<IntPtr>(this.Scape(0), "_handle").ToString("x");

            string output = this.Output(() => this.Item(0, "Stop").PerformClick());

            Assert.False(this.Graph(0).IsRunning);
            Assert.Contains("user32.InvalidateRect " + iconWindow, output);
            Assert.Contains("user32.UpdateWindow " + iconWindow, output);
            // Waits up to five seconds; false means the monitor thread was still alive after Stop.
            Assert.True(monitor.Join(5000));

            this.Item(0, "Play").PerformClick();

            Assert.True(this.Graph(0).IsRunning);
            Thread replaced = Field<Thread>(this.Scape(0), "monitorThread");
            // A finished Thread cannot be restarted, so Play must store a new thread object.
            Assert.NotSame(monitor, replaced);
            Assert.True(replaced.IsAlive);
        }

        [Fact]
        public void StopAndPlayBeforeAnyFileClearTheIconWindowAndRunNothing() {
            string output = this.Output(() => {
                this.Item(0, "Stop").PerformClick();
                this.Item(0, "Play").PerformClick();
            });

            Assert.Contains("user32.UpdateWindow", output);
            // With no file chosen, neither click should run a graph.
            Assert.DoesNotContain("GraphBuilder.Run", output);
        }

        [Fact]
        public void DisposeStopsAndDisposesEveryScreenLoadedOrNot() {
            // A manager that was never run and holds no file still prints GraphBuilder.Dispose.
            Assert.Contains("GraphBuilder.Dispose", this.Output(() => new DreamManager().Dispose()));
            this.Choose(0, this.NewFile("clip.mp4", false));
            GraphBuilder graph = this.Graph(0);

            string output = this.Output(() => this.manager.Dispose());

            Assert.False(graph.IsRunning);
            Assert.Null(graph.Filters);
            Assert.Null(Field<VMRRenderer>(this.Scape(0), "vmr").CurrentGraph);
            Assert.Contains("user32.InvalidateRect", output);
            Assert.False(Field<NotifyIcon>(this.manager, "statusIcon").Visible);
        }

        private static T Field<T>(object owner, string name) {
            // Reads a private instance field declared on the runtime type; a misspelled name gives
            // a null FieldInfo, and the call then throws.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static string[] Texts(ToolStripMenuItem item) {
            return item.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
        }

        private DreamScape Scape(int screen) {
            return Field<DreamScape[]>(this.manager, "dreamScapes")[screen];
        }

        private GraphBuilder Graph(int screen) {
            return Field<GraphBuilder>(this.Scape(screen), "graphBuilder");
        }

        private ToolStripItem Item(int screen, string text) {
            MonitorDropDown monitor = Field<MonitorDropDown[]>(this.manager, "monitors")[screen];
            return monitor.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// What confirming a file in the dialog of the screen's Select does; the modal dialog
        /// itself would block.
        /// </summary>
        private void Choose(int screen, string file) {
            // Stores the screen's drop-down in selectedMonitor before raising FileOk, which is the
            // state that using that screen's Select would leave.
            typeof(DreamManager).GetField("selectedMonitor", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(this.manager, Field<MonitorDropDown[]>(this.manager, "monitors")[screen]);
            OpenFileDialog ofd = Field<OpenFileDialog>(this.manager, "ofd");
            ofd.FileName = file;
            // OnFileOk is protected on FileDialog, so reflection raises FileOk with an uncancelled
            // CancelEventArgs and the dialog is never shown.
            typeof(FileDialog).GetMethod("OnFileOk", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ofd, new object[] { new CancelEventArgs() });
        }

        private string NewFile(string name, bool picture) {
            string path = Path.Combine(this.folder, name);
            if (picture) {
                // A real 8×8 JPEG gives an image file that is not empty.
                using (Bitmap bitmap = new Bitmap(8, 8)) {
                    bitmap.Save(path, ImageFormat.Jpeg);
                }
            } else {
                // Any non-empty content passes RenderFile's zero-length check.
                File.WriteAllBytes(path, new byte[] { 0, 0, 1, 0xBA });
            }
            return path;
        }

        /// <summary>
        /// Runs the action with standard output, the stand-ins' managed and native lines alike,
        /// sent to a file, and returns what was written.
        /// </summary>
        private string Output(Action action) {
            string path = Path.Combine(this.folder, "stdout");
            // Keeps a copy of the original stdout descriptor so it can be restored afterwards.
            int saved = dup(1);
            using (FileStream file = File.Create(path)) {
                // Points descriptor 1 at the capture file.
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                try {
                    action();
                } finally {
                    // Flushing before the restore makes buffered Console text land in the file
                    // instead of the real stdout.
                    Console.Out.Flush();
                    dup2(saved, 1);
                    // Closing the saved copy after dup2 restores it prevents leaking one
                    // descriptor per call.
                    close(saved);
                }
            }
            // The file is read only after the using block has closed it.
            return File.ReadAllText(path);
        }
    }
}
