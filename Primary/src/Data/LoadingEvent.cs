using System;

namespace Primary.Data
{
    /// <summary>
    /// 指定标识事件的状态
    /// </summary>
    public class LoadingEvent
    {
        /// <summary>
        /// 标识
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public LoadingEvent(string id, LoadingEventType type)
        {
            // Members not passed to a constructor keep their defaults: Message stays null and
            // Duration stays 0, so a zero Duration may just mean none was given.
            this.Id = id;
            this.Type = type;
        }

        /// <summary>
        /// 标识、消息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public LoadingEvent(string id, LoadingEventType type, string message)
        {
            // Same as the two-argument form plus a message; Duration is left at 0.
            this.Id = id;
            this.Type = type;
            this.Message = message;
        }

        /// <summary>
        /// 标识、消息、耗时
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="message"></param>
        /// <param name="duration"></param>
        public LoadingEvent(string id, LoadingEventType type, string message, long duration)
        {
            // The only constructor that sets every member.
            this.Id = id;
            this.Type = type;
            this.Message = message;
            this.Duration = duration;
        }

        /// <summary>
        /// 标识、耗时
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="duration"></param>
        public LoadingEvent(string id, LoadingEventType type, long duration)
        {
            // Message stays null here, so readers of Message must allow for null even when
            // Duration is set.
            this.Id = id;
            this.Type = type;
            this.Duration = duration;
        }

        /// <summary>
        /// 标识
        /// </summary>
        public string Id { set; get; }
        /// <summary>
        /// 类型
        /// </summary>
        public LoadingEventType Type { set; get; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { set; get; }

        /// <summary>
        /// 耗时
        /// </summary>
        public long Duration { set; get; }
        /// <summary>
        /// 状态
        /// </summary>
        public enum LoadingEventType
        {
            /// <summary>
            /// 开始加载
            /// </summary>
            Start = 0,
            /// <summary>
            /// 加载完毕
            /// </summary>
            Finish = 1,
            /// <summary>
            /// 加载成功
            /// </summary>
            Success = 2,
            /// <summary>
            /// 加载失败
            /// </summary>
            Failed = 3
        }


    }
}
