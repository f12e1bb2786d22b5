/*
 * Runs timed analysis tasks over a pushed video stream and turns an injected analyzer's hits into
 * events. SyncAnalyzeStrategy arms a task and blocks on analyzeLock until InputVideoStream has
 * analyzed frameAnalyzeCount sampled frames and signals the end. Only every frameSkipRate-th frame
 * is decoded to grey and analyzed. Hits are buffered until frameAlarmThreshold of them exist, then
 * raised together; later hits in the same task are raised at once. Begin and end events bracket
 * each task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Drawing;
using System.Threading;
using System.Runtime.CompilerServices;
using ImageProcessing;

namespace SmokeFireAnalyze
{
    //烟火分析策略实现
    class SmokeFireAnalyzeStrategy : IAnalyze.IAnalyzeStrategy
    {
        #region 事件
        private EventHandler<IAnalyze.EventArgsAnalyzeBegin> onAnalyzeBegin;
        public event EventHandler<IAnalyze.EventArgsAnalyzeBegin> AnalyzeBegin
        {
            // Synchronized locks on the instance, so subscribe and unsubscribe calls from several
            // threads are serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onAnalyzeBegin += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove  {  onAnalyzeBegin -= value; }
        }

        private EventHandler<IAnalyze.EventArgsAnalyzeAlarm> onAnalyzeAlarm;
        public event EventHandler<IAnalyze.EventArgsAnalyzeAlarm> AnalyzeAlarm
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onAnalyzeAlarm += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onAnalyzeAlarm -= value; }
        }

        private EventHandler< IAnalyze.EventArgsAnalyzeEnd> onAnalyzeEnd;
        public event EventHandler<IAnalyze.EventArgsAnalyzeEnd> AnalyzeEnd
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onAnalyzeEnd += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onAnalyzeEnd -= value; }
        }
        #endregion


        #region 用到的变量
        /// <summary>
        /// These defaults are overwritten by the dimensions of each newly allocated frame bitmap.
        /// </summary>
        private int width = 352; //视频宽度。未指定，则为默认值
        private int height = 288;//视频高度。默认值
        private int frameSkipRate = 5; //帧跳转率
        /// <summary>
        /// Counted in sampled frames: with a skip rate of 5, 200 analyzed frames span 1000 input
        /// frames, and the task closes on the next sampled frame.
        /// </summary>
        private int frameAnalyzeCount = 200; //任务持续帧数
        private int frameAnalyzeIndex = 0;  //任务当前帧索引
        private int frameAlarmThreshold = 5;   //报警阈值
        private int frameAlarmCount = 0; //报警计数

        public int FrameSkipRate
        {
            get { return frameSkipRate; }
        }

        public int FrameAnalyzeCount
        {
            get { return frameAnalyzeCount; }
        }

        public int FrameAlarmThreshold
        {
            get { return frameAlarmThreshold; }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        private bool isAnalyzing = false;   //识别状态
        private int tick = 0; //帧跳转计数

        /// <summary>
        /// Reused for every frame without a hit; after a hit its ownership passes to the alarm
        /// arguments.
        /// </summary>
        private Bitmap frameAlarm = null; //用于报警的帧图像

        /// <summary>
        /// Starts unsignaled, so SyncAnalyzeStrategy waits until InputVideoStream sets it at task
        /// end.
        /// </summary>
        private AutoResetEvent analyzeLock = new AutoResetEvent(false);
        private List<IAnalyze.EventArgsAnalyzeAlarm> frameAlarms = new List<IAnalyze.EventArgsAnalyzeAlarm>();  //报警图像列表

        private IAnalyze.EventArgsAnalyzeBegin analyzeBegin = null; //分析内容
        #endregion

        //输入视频流，对视频流进行分析
        public void InputVideoStream(IntPtr stream, int width, int height)
        {
           // Frames arriving outside a task are dropped before tick is touched.
           if(isAnalyzing==false)  return; //未处于分析状态

            // With a skip rate of 5, ticks 5, 10, 15 and so on pass. The reset keeps tick from
            // growing.
            if (++tick % frameSkipRate != 0)
                return; //帧跳转
            tick = 0; //清空跳转计数
            
            //初始化
            if (frameAlarm == null)
            {
                // This also runs after every hit, since frameAlarm is then null, so the next
                // bitmap takes the current frame's size.
                this.width = width;
                this.height = height;
                frameAlarm = new Bitmap(this.width, this.height);
            }
            
            //1、当前分析任务结束
            if (frameAnalyzeIndex >= frameAnalyzeCount)
            {
                isAnalyzing = false;
                frameAnalyzeIndex = 0;
                frameAlarmCount = 0;
                frameAlarm.Dispose();
                frameAlarm = null;

                //未达到报警条件
                if (frameAlarms.Count < frameAlarmThreshold)
                {
                    foreach (IAnalyze.EventArgsAnalyzeAlarm alarm in frameAlarms)
                        alarm.AlarmFrame.Dispose();
                    frameAlarms.Clear();
                }
                //分析结束事件被触发
                if (onAnalyzeEnd!=null&&analyzeBegin!=null) 
                    onAnalyzeEnd(this, new IAnalyze.EventArgsAnalyzeEnd(analyzeBegin.GroupID));
                // Releases the caller blocked in SyncAnalyzeStrategy.
                analyzeLock.Set();
                return;
            }

            //2、分析任务第一帧，激发开始分析事件
            if (frameAnalyzeIndex == 0)
            {
                analyzeBegin = new IAnalyze.EventArgsAnalyzeBegin( frameAnalyzeCount);
                if (onAnalyzeBegin != null) onAnalyzeBegin(this, analyzeBegin);
            }

            //3、分析实现
            frameAnalyzeIndex++; //推动分析任务

            {//分离视频数据报值图像
                YV12.DecodeYV12ToGrey(stream, frameAlarm);                
            }
            Rectangle[] region;
            int[] regionType;
            if (analyze.Analyze(frameAlarm,out region,out regionType) == true)
            {//当前帧中发现报警图像
                IAnalyze.EventArgsAnalyzeAlarm analyzeAlarm = new IAnalyze.EventArgsAnalyzeAlarm(analyzeBegin.GroupID, frameAnalyzeIndex, frameAlarm, DateTime.Now,region,regionType);
                //累计达到报警阈值
                if (frameAlarmCount >= frameAlarmThreshold)
                { //直接报警
                    if (onAnalyzeAlarm != null) onAnalyzeAlarm(this, analyzeAlarm);
                    // Dropping the reference forces a new bitmap for the next frame, so the one
                    // handed to listeners is not overwritten.
                    frameAlarm = null; //不保存
                    frameAlarmCount++; //累计报警计数
                }
                else  //累计未达到报警阈值
                { 
                    //1、先保存报警图像
                    frameAlarms.Add(analyzeAlarm);
                    frameAlarm = null; //防止阈值处理时被释放
                    frameAlarmCount++; //累计报警计数
                    //2、再处理报警图像
                    if (frameAlarmCount == frameAlarmThreshold) 
                    {
                        foreach (IAnalyze.EventArgsAnalyzeAlarm alarm in frameAlarms)
                            if (onAnalyzeAlarm != null) onAnalyzeAlarm(this, alarm);
                        frameAlarms.Clear();
                    }
                }
            }
        }

        #region 分析启动

        //建立分析策略向识别算法的注入
        IAnalyze.IAnalyze analyze;
        /// <summary>
        /// Write-only explicit implementation: the analyzer is reachable only through the
        /// interface.
        /// </summary>
        IAnalyze.IAnalyze IAnalyze.IAnalyzeStrategy.Analyze
        {
            set
            {
                analyze = value;
            }
        }

        //同步分析策略
        public void SyncAnalyzeStrategy()
        {
            //任务启动条件：用户选中 && 任务结束
            if (analyze == null) return;
            // Prevents re-arming while a task runs, which would otherwise reset the analyzer
            // mid-task.
            if (isAnalyzing == true) return;

            isAnalyzing = true;
            analyze.Reset(); //识别算法重置
            // Returns only after the task's closing frame, so InputVideoStream must be driven from
            // another thread.
            analyzeLock.WaitOne();
            // Clears any leftover signal so the next task waits again.
            analyzeLock.Reset();
        }
        #endregion
    }

}
