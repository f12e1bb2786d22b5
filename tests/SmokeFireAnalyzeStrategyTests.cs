/*
 * Tests the strategy created by name, as a host would create it. The test thread feeds one frame
 * over and over while SyncAnalyzeStrategy runs on another thread. The static fed counter is shared
 * by the feeding loop and the fake detector, which records how many frames had been input at each
 * analysis. xUnit runs the tests of one class one after another, so they do not race on fed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Tests
{
    public class SmokeFireAnalyzeStrategyTests
    {
        static int fed; //本次任务已输入的帧数

        //测试用识别算法：在第2、4……2*Alarms次分析时报警，并记下每次分析时已输入的帧数
        class EvenFramesAnalyze : IAnalyze.IAnalyze
        {
            /// <summary>
            /// Holds one entry per Analyze call, so its Count is the number of that call.
            /// </summary>
            public readonly List<int> FedAt = new List<int>();
            public int Alarms;

            public void Reset() { }

            public bool Analyze(Bitmap image, out Rectangle[] region, out int[] regionType)
            {
                FedAt.Add(fed);
                region = new Rectangle[0];
                regionType = new int[0];
                // With Alarms=3, the calls numbered 2, 4 and 6 report an alarm and call 8 does
                // not.
                return FedAt.Count % 2 == 0 && FedAt.Count <= 2 * Alarms;
            }
        }

        //像宿主一样按名称创建分析策略
        static IAnalyze.IAnalyzeStrategy Create(IAnalyze.IAnalyze analyze)
        {
            IAnalyze.IAnalyzeStrategy strategy = (IAnalyze.IAnalyzeStrategy)Activator.CreateInstance("SmokeFireAnalyze", "SmokeFireAnalyze.SmokeFireAnalyzeStrategy").Unwrap();
            // Passing null leaves the strategy without a detector.
            if (analyze != null) strategy.Analyze = analyze;
            return strategy;
        }

        //在独立线程中同步分析，并像摄像机一样输入帧，直到其返回
        static void RunTask(IAnalyze.IAnalyzeStrategy strategy, IntPtr frame, int width, int height)
        {
            // A background thread cannot keep the test process alive if the strategy never
            // returns.
            Thread task = new Thread(strategy.SyncAnalyzeStrategy) { IsBackground = true };
            task.Start();
            DateTime deadline = DateTime.UtcNow.AddSeconds(30);
            // The 30-second deadline bounds the loop, and fed counts the frames input so far in
            // this task.
            for (fed = 0; task.IsAlive && DateTime.UtcNow < deadline; fed++)
                strategy.InputVideoStream(frame, width, height);
            Assert.True(task.Join(1000), "SyncAnalyzeStrategy did not return");
        }

        [Fact]
        public void HostRunsATaskOnAVideoStream()
        {
            IAnalyze.IAnalyzeStrategy strategy = Create(new SmokeFireAnalyze.SmokeFireAnalyze());
            List<EventArgs> events = new List<EventArgs>();
            strategy.AnalyzeBegin += (s, e) => events.Add(e);
            strategy.AnalyzeAlarm += (s, e) => events.Add(e);
            strategy.AnalyzeEnd += (s, e) => events.Add(e);
            IntPtr frame = Frames.Make(352, 288);

            RunTask(strategy, frame, 352, 288);

            // The first event must be a begin, the last must be an end with the same group, and
            // Cast throws if any event in between is not an alarm.
            Guid group = Assert.IsType<IAnalyze.EventArgsAnalyzeBegin>(events.First()).GroupID;
            Assert.Equal(group, Assert.IsType<IAnalyze.EventArgsAnalyzeEnd>(events.Last()).GroupID);
            List<IAnalyze.EventArgsAnalyzeAlarm> alarms = events.Skip(1).Take(events.Count - 2).Cast<IAnalyze.EventArgsAnalyzeAlarm>().ToList();
            // The real detector may find nothing, but any alarms released must number at least
            // FrameAlarmThreshold.
            Assert.True(alarms.Count == 0 || alarms.Count >= strategy.FrameAlarmThreshold);
            foreach (IAnalyze.EventArgsAnalyzeAlarm alarm in alarms)
            {
                Assert.Equal(group, alarm.GroupID);
                Assert.Equal(new Size(352, 288), alarm.AlarmFrame.Size);
                // Each alarm frame must be the grey decoding of the input frame.
                Frames.AssertGrey(alarm.AlarmFrame);
                alarm.AlarmFrame.Dispose();
            }
            Marshal.FreeHGlobal(frame);
        }

        [Fact]
        public void AlarmsAreHeldUntilTheThresholdThenReleasedInOrderAndEachTaskHoldsFromZero()
        {
            EvenFramesAnalyze detector = new EvenFramesAnalyze();
            IAnalyze.IAnalyzeStrategy strategy = Create(detector);
            int threshold = strategy.FrameAlarmThreshold;
            List<Tuple<int, int>> alarms = new List<Tuple<int, int>>(); //（帧索引，报警时的分析次数）
            int ends = 0;
            strategy.AnalyzeAlarm += (s, e) => alarms.Add(Tuple.Create(e.FrameIndex, detector.FedAt.Count));
            strategy.AnalyzeEnd += (s, e) => ends++;
            IntPtr frame = Frames.Make(4, 2);

            // Runs three tasks on one strategy, below, above and below the threshold. The third
            // task checks that the held-alarm count starts again from zero and does not carry over
            // from the second.
            foreach (int count in new[] { threshold - 1, threshold + 1, threshold - 1 })
            {
                detector.Alarms = count;
                detector.FedAt.Clear();
                alarms.Clear();
                RunTask(strategy, frame, 4, 2);
                if (count < threshold)
                    Assert.Empty(alarms);
                else
                    Assert.Equal(Enumerable.Range(1, count).Select(i => Tuple.Create(2 * i, 2 * Math.Max(i, threshold))), alarms);
            }
            // Each task ends with exactly one end event.
            Assert.Equal(3, ends);
            Marshal.FreeHGlobal(frame);
        }

        [Fact]
        public void TaskAnalysesOneFrameInFrameSkipRateFrameAnalyzeCountTimesThenEnds()
        {
            EvenFramesAnalyze detector = new EvenFramesAnalyze();
            IAnalyze.IAnalyzeStrategy strategy = Create(detector);
            int endAt = -1;
            strategy.AnalyzeEnd += (s, e) => endAt = fed;
            IntPtr frame = Frames.Make(4, 2);

            RunTask(strategy, frame, 4, 2);

            // Expects FrameAnalyzeCount analyses spaced FrameSkipRate input frames apart. For
            // example, with a skip rate of 5 and the last analysis at fed=20, the end must come at
            // fed=25.
            Assert.Equal(strategy.FrameAnalyzeCount, detector.FedAt.Count);
            for (int i = 1; i < detector.FedAt.Count; i++)
                Assert.Equal(strategy.FrameSkipRate, detector.FedAt[i] - detector.FedAt[i - 1]);
            Assert.Equal(detector.FedAt.Last() + strategy.FrameSkipRate, endAt);
            Marshal.FreeHGlobal(frame);
        }

        [Fact]
        public void WithoutADetectorSyncReturnsAtOnceAndFramesAreIgnored()
        {
            IAnalyze.IAnalyzeStrategy strategy = Create(null);
            int events = 0;
            strategy.AnalyzeBegin += (s, e) => events++;
            strategy.AnalyzeEnd += (s, e) => events++;
            IntPtr frame = Frames.Make(4, 2);

            RunTask(strategy, frame, 4, 2);
            // Two more skip periods of frames after the task has returned must still raise no
            // event.
            for (int i = 0; i < 2 * strategy.FrameSkipRate; i++)
                strategy.InputVideoStream(frame, 4, 2);

            Assert.Equal(0, events);
            Marshal.FreeHGlobal(frame);
        }
    }
}
