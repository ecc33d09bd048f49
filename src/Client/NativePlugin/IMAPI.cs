/*
 * Declares the result codes and conversation kinds used by an instant-messaging backend, together
 * with the abstract IMInterface that such a backend implements. Sending a message, setting the
 * message callback and reading the version are abstract. Login, logout, init and uninit default to
 * returning TIM_SUCC, and OnMessage and TIMRemoveMsgCallback default to doing nothing.
 */
using System;

namespace Client.NativePlugin
{
    public enum TIMResult
    {

        /// <summary>
        /// Zero is the only success value. The error codes are not contiguous: they fall in the
        /// 6000s, at 7005, in the 8000s and at 10013, with -1 as the only negative.
        /// </summary>
        TIM_SUCC = 0,
        TIM_ERR_INVALID_SDK_OBJECT = 6000,
        /**
        * 接口调用失败，请检查传入的参数是否合法，或者对应的变量是否已被释放
        */
        TIM_ERR_INVALID_PARAMETERS = 6001,
        /**
        * 没有登录
        */
        TIM_ERR_NOT_LOGINED = 6002,
        /**
        * 关键资源没有被初始化，请检查是否有先调用初始化接口或者设置关键存储路径
        */
        TIM_ERR_SDK_NOT_INITIALIZED = 6004,
        /**
        * 脏数据，内存数据和 Sqlite 数据不一致
        */
        TIM_ERR_DIRTY_DATA = 7005,
        /**
        * 协议解包失败
        */
        TIM_ERR_UNPROTOCK_ERROR = 6006,
        /**
        * SDK 初始化/加载 srv 错误时的错误码
        */
        TIM_ERR_INIT_SRV_FAIL = 6007,
        /**
        * SDK 尚未初始化
        */
        TIM_ERR_IS_NOT_INITIALIZED = 6008,

        TIM_ERR_MULTIPLE = 6010,

        TIM_ERR_STORAGE_SHORTAGE = 6018,
        /**
        * 基础组件初始化/加载 错误时的错误码
        */
        TIM_ERR_INIT_BASELIB_FAIL = 6021,
        /**
        * 传入 JSON 的值非法，详细参见具体接口的错误描述
        */
        TIM_ERR_JSON_VALUE_INVALID = 8001,

        /**
        * 解析 JSON 失败
        */
        TIM_ERR_JSON_PARSE_FAILED = 8002,

        /**
        * 序列化 JSON失败
        */
        TIM_ERR_JSON_SERIALIZE_FAILED = 8003,

        /**
        * 当前用户的群已加入数量达到指定数量，限制加群时会触发该错误码
        */
        TIM_ERR_JOIN_NUM_LIMIT = 10013,
        TIM_ERR_UNDEF = -1,
    }

    public enum TIMConvType
    {
        TIM_C2C = 1,        /**< 会话类型：C2C   会话 */
        TIM_GROUP = 2,      /**< 会话类型：群组  会话 */
        TIM_SYSTEM = 3,     /**< 会话类型：系统  会话 */
    }

    /// <summary>
    /// A subclass that overrides only the abstract members will report success for login, logout,
    /// init and uninit without doing any work.
    /// </summary>
    public abstract class IMInterface
    {

        public abstract TIMResult SendMessage(string convId, TIMConvType convType, string jsonParam);

        public virtual void TIMRemoveMsgCallback() { }

        /// <summary>
        /// The default neither runs nor stores the action and returns TIM_SUCC.
        /// </summary>
        public virtual TIMResult TimLogin(string userId, string userSig, Action action) { return TIMResult.TIM_SUCC; }

        public virtual TIMResult TimLogout() { return TIMResult.TIM_SUCC; }

        public virtual TIMResult TimInit(int appId, string sdkConfig) { return TIMResult.TIM_SUCC; }

        public virtual TIMResult TimUnInit() { return TIMResult.TIM_SUCC; }

        public virtual void OnMessage(string msg) { }

        public abstract void SetMessageCallback(Action<string> message);

        /// <summary>
        /// Returns a TIMResult, not a version string.
        /// </summary>
        public abstract TIMResult TIMGetVersion();
    }


}
