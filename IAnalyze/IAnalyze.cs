/*
 * Defines the contract between a host, a detection algorithm and an analysis strategy. The host
 * injects an IAnalyze into a strategy, pushes raw frames through InputVideoStream and runs
 * SyncAnalyzeStrategy, which raises begin, alarm and end events. The begin event args create the
 * GroupID, and the alarm and end args take it as a constructor argument so that handlers can match
 * every event of one task.
 */
using System;
using System.Drawing;

namespace IAnalyze
{
    //识别算法
    public interface IAnalyze
    {
        void Reset();
        /// <summary>
        /// Returns whether anything was detected in the image, with the found rectangles in region
        /// and a type for each in regionType.
        /// </summary>
        bool Analyze(Bitmap image, out Rectangle[] region, out int[] regionType);
    }

    //分析策略：宿主注入识别算法，输入视频流，接收分析事件
    public interface IAnalyzeStrategy
    {
        event EventHandler<EventArgsAnalyzeBegin> AnalyzeBegin;
        event EventHandler<EventArgsAnalyzeAlarm> AnalyzeAlarm;
        event EventHandler<EventArgsAnalyzeEnd> AnalyzeEnd;

        int FrameSkipRate { get; }
        int FrameAnalyzeCount { get; }
        int FrameAlarmThreshold { get; }
        int Width { get; }
        int Height { get; }

        IAnalyze Analyze { set; }

        /// <summary>
        /// The callers shown pass a pointer to one YV12 frame of width*height*3/2 bytes.
        /// </summary>
        void InputVideoStream(IntPtr stream, int width, int height);
        /// <summary>
        /// Blocks until the task ends, so callers run it on its own thread and feed frames from
        /// another.
        /// </summary>
        void SyncAnalyzeStrategy();
    }

    public class EventArgsAnalyzeBegin : EventArgs
    {
        public EventArgsAnalyzeBegin(int frameAnalyzeCount)
        {
            GroupID = Guid.NewGuid(); //每个任务一个新的分组
            FrameAnalyzeCount = frameAnalyzeCount;
        }

        public Guid GroupID { get; }
        public int FrameAnalyzeCount { get; }
    }

    //报警帧归处理者所有，由其释放
    public class EventArgsAnalyzeAlarm : EventArgs
    {
        public EventArgsAnalyzeAlarm(Guid groupID, int frameIndex, Bitmap alarmFrame, DateTime time, Rectangle[] region, int[] regionType)
        {
            GroupID = groupID;
            FrameIndex = frameIndex;
            AlarmFrame = alarmFrame;
            Time = time;
            Region = region;
            RegionType = regionType;
        }

        public Guid GroupID { get; }
        public int FrameIndex { get; }
        public Bitmap AlarmFrame { get; }
        public DateTime Time { get; }
        public Rectangle[] Region { get; }
        public int[] RegionType { get; }
    }

    public class EventArgsAnalyzeEnd : EventArgs
    {
        public EventArgsAnalyzeEnd(Guid groupID)
        {
            GroupID = groupID;
        }

        public Guid GroupID { get; }
    }
}
