using System;
using System.Net;
using System.IO;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace VStart.Controller
{
    /// <summary>
    /// Static helpers for fetching pages and downloading files over HTTP.
    /// </summary>
    public static class NetHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHtml(string url)
        {
            WebRequest request = WebRequest.Create(url);
            using WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetHtmlAsync(string url, AsyncCallback callback)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                // The request is passed as AsyncState so GetHtmlAsyncResult can call EndGetResponse
                // on it. Errors while starting the request are swallowed, and then the callback
                // never runs.
                request.BeginGetResponse(callback, request);//BeginGetResponse异步方法  
            }
            catch
            {
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHtmlAsyncResult(IAsyncResult ar)
        {
            try
            {
                WebRequest request = (WebRequest)ar.AsyncState;
                using WebResponse response = request.EndGetResponse(ar);//End方法返回值  
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            catch
            {
            }
            // An empty string stands for any failure in ending the request or reading the body.
            return "";
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHtml2(string url)
        {
            using WebClient wc = new WebClient();
            using Stream stream = wc.OpenRead(url);
            StreamReader read = new StreamReader(stream);
            //下面将html读取到
            string html = read.ReadToEnd();
            read.Close();
            stream.Close();
            return html;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Download(string uri, string savePath)
        {
            WebClient client = new WebClient();
            client.DownloadFile(uri, savePath);
        }
        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="savePath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Download(string uri, string savePath, BackgroundWorker worker)
        {
            HttpWebRequest hwrWeb = WebRequest.Create(uri) as HttpWebRequest;
            using HttpWebResponse hwrWebResponse = (HttpWebResponse)hwrWeb.GetResponse();
            long fileLength = hwrWebResponse.ContentLength;//文件大小
            Stream smRespStream = hwrWebResponse.GetResponseStream();
            // FileMode.Create overwrites any existing file at savePath.
            using Stream fileStream = new FileStream(savePath, FileMode.Create);
            long curLength = 0;
            // Copies in 1024-byte chunks until Read returns 0.
            byte[] read = new byte[1024];
            int bytesSize = smRespStream.Read(read, 0, read.Length);
            while (bytesSize > 0)
            {
                curLength += bytesSize;
                fileStream.Write(read, 0, bytesSize);
                // Integer percentage, e.g. 512 of 2048 bytes gives 51200 / 2048 = 25. With no
                // length to divide by there is no percentage.
                int progress = fileLength > 0 ? (int)((curLength * 100) / fileLength) : 0;
                // Only values below 100 are reported from inside the loop. A null worker, or a
                // length the server does not give (-1 or 0), turns reporting off.
                if (progress < 100 && worker != null && fileLength > 0)
                {
                    worker.ReportProgress(progress);
                }
                bytesSize = smRespStream.Read(read, 0, read.Length);
            }
            fileStream.Close();
            smRespStream.Close();
        }
    }
}
