/*
 * Wraps FtpWebRequest for three FTP jobs: looking for a name in a directory listing, creating a
 * subdirectory, and uploading a local file. Every public method builds a fresh binary-mode request
 * with the given credentials through CreateRequest, so no state is kept between calls. Callers
 * pass a directory URL that ends in "/", and the directory or file name is appended to it with no
 * separator added.
 */
using System;
using System.IO;
using System.Net;

namespace ImportAlvorio
{
    /// <summary>
    /// FTP操作
    /// </summary>
    public class FtpHelper
    {
        /// <summary>
        /// 创建FTP请求
        /// </summary>
        private static FtpWebRequest CreateRequest(string user, string password, string url, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Credentials = new NetworkCredential(user, password);
            request.Method = method;
            // Binary mode sends the file bytes unchanged, with no line-ending conversion.
            request.UseBinary = true;
            return request;
        }

        /// <summary>
        /// 检查FTP目录下是否存在某个目录
        /// </summary>
        /// <param name="user">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="ftpUrl">FTP目录，以“/”结尾</param>
        /// <param name="dirName">目录名</param>
        /// <returns></returns>
        public bool CheckDirectoryExist(string user, string password, string ftpUrl, string dirName)
        {
            FtpWebRequest request = CreateRequest(user, password, ftpUrl, WebRequestMethods.Ftp.ListDirectory);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The trailing slash is trimmed and only the last path segment is compared,
                    // case-sensitively, so a listing line "in/data/" matches dirName "data".
                    if (Path.GetFileName(line.TrimEnd('/')) == dirName)
                        return true;
                }
            }
            // Errors from the server are not caught here, so an unreachable or missing ftpUrl
            // throws instead of returning false.
            return false;
        }

        /// <summary>
        /// 在FTP目录下创建目录
        /// </summary>
        /// <param name="user">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="ftpUrl">FTP目录，以“/”结尾</param>
        /// <param name="dirName">目录名</param>
        public void MakeDir(string user, string password, string ftpUrl, string dirName)
        {
            // GetResponse is what sends the command; closing it frees the connection, and a server
            // refusal surfaces as an exception from GetResponse.
            FtpWebRequest request = CreateRequest(user, password, ftpUrl + dirName, WebRequestMethods.Ftp.MakeDirectory);
            request.GetResponse().Close();
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="user">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="localFile">本地文件</param>
        /// <param name="ftpUrl">FTP目录，以“/”结尾</param>
        /// <param name="remoteName">保存的文件名</param>
        /// <returns>是否上传成功</returns>
        public bool Upload(string user, string password, string localFile, string ftpUrl, string remoteName)
        {
            try
            {
                FtpWebRequest request = CreateRequest(user, password, ftpUrl + remoteName, WebRequestMethods.Ftp.UploadFile);
                using (Stream requestStream = request.GetRequestStream())
                using (FileStream fileStream = File.OpenRead(localFile))
                {
                    // The whole file is copied before the request stream is disposed, and
                    // disposing it ends the data transfer.
                    fileStream.CopyTo(requestStream);
                }
                // The server's final reply is read only after the data is sent, so a rejection
                // here also lands in the catch below.
                request.GetResponse().Close();
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a missing local file or bad credentials, becomes false, and
                // the cause is not passed on.
                return false;
            }
        }
    }
}
