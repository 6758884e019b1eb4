/*
 * Lists and downloads files on a FlashAir card. Listing goes through the FlashAirClient command
 * interface: getFileList builds name-keyed entries for one folder, and GetFileTree walks
 * sub-folders recursively by feeding each entry's path back into getFileList. Downloading skips
 * that interface and uses a plain HttpClient GET. The base URL stored at construction decides
 * whether the file path is appended directly or passed as a query value to filedownload.cgi.
 */
using System;
using System.Collections.Generic;
using FlashAirClient;
using System.IO;

namespace OTDR_Data_Transporter
{
    public class FlashAirAccessor : Accessor
    {
        private FlashAir flashAir;
        private Dictionary<string, FileInfomation> fileInfos;
        string m_url;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FlashAirAccessor()
        {
            flashAir = new FlashAir();
            flashAir.timeOut = 30000;
            fileInfos = new Dictionary<string, FileInfomation>();

            // This exact string makes getFileToMemory take its direct-path branch.
            m_url = "http://flashair/";
        }

        public FlashAirAccessor(string url)
        {
            flashAir = new FlashAir(url);
            flashAir.timeOut = 30000;
            fileInfos = new Dictionary<string, FileInfomation>();
            m_url = url;
        }

        /// <summary>
        /// ファイルリストを取得
        /// </summary>
        /// <param name="path">取得するフォルダのパス</param>
        /// <returns>ファイルリスト</returns>
        public Dictionary<string, FileInfomation> getFileList(string path)
        {
            // An empty path is treated as the card root.
            if (path == "")
            {
                path = "/";
            }

            string folderPath = path;

            Dictionary<string, FileInfomation> files = new Dictionary<string, FileInfomation>();

            foreach (FlashAirClient.FileInfo f in flashAir.Command.FileList(folderPath))
            {
                FileInfomation fileInfo = new FileInfomation();
                fileInfo.name = f.Name;
                // The root "/" gives "/name". GetFileTree feeds this path back into getFileList.
                fileInfo.path = folderPath.TrimEnd('/') + "/" + f.Name;   /* relative path*/
                fileInfo.time = f.Time.ToString();
                fileInfo.isDir = (f.Attributes & FileAttribute.Directory) == FileAttribute.Directory;

                // For a volume-label entry, the first character is dropped from the name and the
                // entry is treated as a directory. The path was already built from the untrimmed
                // name.
                if ((f.Attributes & FileAttribute.Volume) == FileAttribute.Volume)
                {
                    fileInfo.name = fileInfo.name.Substring(1);
                    fileInfo.isDir = true;
                }
                // Entries are keyed by name, so a duplicate name overwrites the earlier one and
                // the last one wins.
                files[fileInfo.name] = fileInfo;
            }
            return files;
        }

        /// <summary>
        /// Returns a depth-first, pre-order list: each entry comes before the contents of its
        /// folder, in the dictionary's enumeration order.
        /// </summary>
        public List<FileInfomation> GetFileTree(string path)
        {
            List<FileInfomation> ret = new List<FileInfomation>();
            var result = getFileList(path);
            foreach (string key in result.Keys)
            {
                FileInfomation fileInfo = result[key];
                ret.Add(fileInfo);
                if (fileInfo.isDir)
                {
                    ret.AddRange(GetFileTree(fileInfo.path));
                }
            }

            return ret;
        }

        /// <summary>
        /// カードからデータを取得する
        /// </summary>
        /// <param name="path">取得するファイルのパス</param>
        /// <returns>ファイルの中身</returns>
        public byte[] getFileToMemory(string path)
        {
            // A new client is made per call with a 5000 ms timeout, separate from the 30000
            // timeOut set on flashAir.
            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromMilliseconds(5000);
                 
                string url = "http://flashair/";
                Uri uri;
                if (m_url.Equals(url))
                {
                    uri = new Uri(new Uri(url), path);
                }
                else
                {
                    // Any other base URL goes through filedownload.cgi, with the path escaped as a
                    // query value.
                    uri = new Uri(new Uri(m_url), "filedownload.cgi?file=" + Uri.EscapeDataString(path));
                }

                /* HTTP get */
                byte[] result=null;
                try
                {
                    // .Result blocks until the download ends. A timeout or non-success status
                    // arrives wrapped in AggregateException.
                    result = client.GetByteArrayAsync(uri).Result;
                    
                }
                catch (AggregateException e)
                {
                    // Callers must treat null as a failed download.
                    return null;
                }

               
                return result;
            }
        }

        public bool makeFolder(string storagePath, string folderName)
        {
            throw new NotImplementedException();
        }

        public bool deleteFolder(string folderPath)
        {
            throw new NotImplementedException();
        }

        public bool saveFile(byte[] file, string storagePath, string fileName)
        {
            throw new NotImplementedException();
        }

        public bool deleteFile(string filePath)
        {
            throw new NotImplementedException();
        }
    }
}
