/*
 * Stands in for a host: it reads a raw YV12 clip from disk, runs the smoke/fire strategy on it and
 * prints each event. Alarm frames can also be saved as PNG files. The main thread replays the clip
 * frame by frame until the analysis thread returns.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Example
{
    //示例：代替宿主加载插件，注入识别算法，像摄像机一样输入YV12视频流
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- <clip.yuv> <width> <height> [folder]");
                return 1;
            }
            byte[] clip = File.ReadAllBytes(args[0]);
            int width = int.Parse(args[1]);
            int height = int.Parse(args[2]);
            string folder = args.Length > 3 ? args[3] : null;
            if (folder != null) Directory.CreateDirectory(folder);
            // YV12 takes 1.5 bytes per pixel, so a 352x288 frame is 152064 bytes.
            int frameSize = width * height * 3 / 2;
            // Integer division drops any trailing partial frame.
            int frameCount = clip.Length / frameSize;

            //宿主按名称创建分析策略
            IAnalyze.IAnalyzeStrategy strategy = (IAnalyze.IAnalyzeStrategy)Activator.CreateInstance("SmokeFireAnalyze", "SmokeFireAnalyze.SmokeFireAnalyzeStrategy").Unwrap();
            strategy.Analyze = new SmokeFireAnalyze.SmokeFireAnalyze();
            strategy.AnalyzeBegin += (s, e) => Console.WriteLine("begin {0} frames {1}", e.GroupID, e.FrameAnalyzeCount);
            strategy.AnalyzeAlarm += (s, e) =>
            {
                Console.WriteLine("alarm frame {0} regions {1} types {2}", e.FrameIndex, string.Join(" ", e.Region), string.Join(" ", e.RegionType));
                if (folder != null) e.AlarmFrame.Save(Path.Combine(folder, e.FrameIndex + ".png"), ImageFormat.Png);
                // The handler disposes each alarm frame after using it, because it owns that
                // frame.
                e.AlarmFrame.Dispose();
            };
            strategy.AnalyzeEnd += (s, e) => Console.WriteLine("end {0}", e.GroupID);

            // SyncAnalyzeStrategy blocks, so it runs on a second thread while this thread feeds
            // frames.
            Thread task = new Thread(strategy.SyncAnalyzeStrategy);
            task.Start();
            // The clip is copied once into unmanaged memory, so each frame can be passed as an
            // offset pointer. It is freed only after the task thread has finished.
            IntPtr frames = Marshal.AllocHGlobal(clip.Length);
            Marshal.Copy(clip, 0, frames, clip.Length);
            // The index wraps back to frame 0, so the clip repeats until the task ends.
            for (int i = 0; task.IsAlive; i = (i + 1) % frameCount)
                strategy.InputVideoStream(frames + i * frameSize, width, height);
            Marshal.FreeHGlobal(frames);
            return 0;
        }
    }
}
