using System.Net;
using System.IO;

namespace VStart.Net
{
    /// <summary>
    /// 保存一次http请求的状态
    /// </summary>
    internal class HttpRequestState
    {
        /// <summary>
        /// 发出的网络请求
        /// </summary>
        public WebRequest Request;
        /// <summary>
        /// 收集返回数据的内存流
        /// </summary>
        public MemoryStream ResponseData;
        /// <summary>
        /// 网络请求返回的数据流
        /// </summary>
        public Stream ResponseStream;
        /// <summary>
        /// 读取返回数据时使用的缓冲块
        /// </summary>
        public byte[] ReadBuffer;
    }
}
