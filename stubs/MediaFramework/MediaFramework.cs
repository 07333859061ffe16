// Stand-in for the DirectShow media library that DreamScapes uses. DirectShow is Windows' video
// renderer and is not rebuilt here: this plain stand-in keeps the graph's state and writes one
// line to standard output for each call that changes it, so a run shows what reached the renderer.
namespace MediaFramework.DirectShow {
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Playback position of a rendered graph.
    /// </summary>
    public interface IPlaybackController {
        double CurrentPosition { get; set; }
    }

    /// <summary>
    /// A filter graph: null Filters until a file is rendered, then one source filter for it.
    /// </summary>
    public class GraphBuilder : IPlaybackController, IDisposable {

        public List<string> Filters { get; private set; }

        public bool IsRunning { get; private set; }

        public double CurrentPosition { get; set; }

        /// <summary>
        /// Refuses, by throwing, a file that is missing or holds no data.
        /// </summary>
        public void RenderFile(string fileName) {
            if (!File.Exists(fileName)) {
                throw new FileNotFoundException("Cannot render a missing file.", fileName);
            }
            if (new FileInfo(fileName).Length == 0) {
                throw new InvalidDataException("Cannot render an empty file: " + fileName);
            }
            this.Filters = new List<string> { fileName };
            Console.WriteLine("GraphBuilder.RenderFile " + fileName);
        }

        public void Run() {
            this.IsRunning = true;
            Console.WriteLine("GraphBuilder.Run");
        }

        public void Stop() {
            this.IsRunning = false;
            Console.WriteLine("GraphBuilder.Stop");
        }

        public T GetImplementation<T>() where T : class {
            return this as T;
        }

        public void Dispose() {
            this.IsRunning = false;
            this.Filters = null;
            Console.WriteLine("GraphBuilder.Dispose");
        }
    }
}

namespace MediaFramework.DirectShow.Renderers {
    using System;
    using System.Drawing;

    /// <summary>
    /// Video renderer that draws the current graph into the clipping window.
    /// </summary>
    public class VMRRenderer {

        public IntPtr ClippingWindow { get; set; }

        public GraphBuilder CurrentGraph { get; set; }

        public void ResizeVideo(Rectangle bounds) {
            Console.WriteLine("VMRRenderer.ResizeVideo " + bounds);
        }
    }
}

namespace MediaFramework.Native {
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
