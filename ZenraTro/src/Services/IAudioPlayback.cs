using System;
using System.Threading.Tasks;

namespace ZenraTro.Services
{
    /// <summary>
    /// 音频录音回放器
    /// </summary>
    public interface IAudioPlayback
    {
        /// <summary>
        /// 是否设备支持
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// 是否正在播放中
        /// </summary>

        bool IsPlaying { get; }

        /// <summary>
        /// 回放总时长（单位：ms）
        /// </summary>
        int PlaybackDuration { get; }

        /// <summary>
        /// 当前回放位置（单位：ms）
        /// </summary>
        int PlaybackPosition { get; }

        /// <summary>
        /// 初始化回放
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        Task<bool> InitPlaybackAsync(string filePath);

        /// <summary>
        /// 开始播放
        /// </summary>
        /// <returns></returns>
        bool StartPlayback();

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <returns></returns>
        bool StopPlayback();

        /// <summary>
        /// 暂停播放
        /// </summary>
        /// <returns></returns>
        bool PausePlayback();

        /// <summary>
        /// 关闭播放
        /// </summary>
        /// <returns></returns>
        bool ClosePlayback();

        /// <summary>
        /// 准备就绪事件
        /// </summary>
        event EventHandler PlaybackReady;

        /// <summary>
        /// 开始播放事件
        /// </summary>
        event EventHandler PlaybackStarted;

        /// <summary>
        /// 播放完成事件
        /// </summary>
        event EventHandler PlaybackFinished;

        /// <summary>
        /// 播放位置更新事件
        /// </summary>
        event EventHandler<PlaybackPositionUpdatedEventArgs> PlaybackPositionUpdated;
    }
}
