using System;
using System.Collections.Generic;

using System.Threading.Tasks;

using System.IO;
using Dropbox.Api;
using Dropbox.Api.Files;

namespace OTDR_Data_Transporter
{
    /// <summary>
    /// Dropboxに接続しファイルを操作するクラス
    /// </summary>
    public class DropboxFileAccessor : OTDR_Data_Transporter.Accessor
    {
        /// <summary>
        /// DropboxClient型のクラス
        /// </summary>
        private DropboxClient m_client;
        
        /// <summary>
        /// アクセストークンを引数としてDropboxに接続する
        /// アクセストークンはDropoboxのWebサイトにログインしてから
        /// https://www.dropbox.com/developers/apps/create
        /// にアクセスすることで発行される
        /// </summary>
        /// <param name="accessToken">アクセストークン</param>
        public DropboxFileAccessor(string accessToken)
        {
            // One client holds the token for every call made through this accessor.
            m_client = new DropboxClient(accessToken);
        }

        /// <summary>
        /// 指定したファイルを削除する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>削除結果</returns>
        public bool deleteFile(string filePath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 指定したフォルダを削除する
        /// </summary>
        /// <param name="folderPath">フォルダパス</param>
        /// <returns>削除結果</returns>
        public bool deleteFolder(string folderPath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// フォルダ内のの要素リストを取得する
        /// </summary>
        /// <param name="path">指定フォルダのパス</param>
        /// <returns>フォルダ内の要素リスト</returns>
        public Dictionary<string, FileInfomation> getFileList(string path)
        {
            // Only direct children are listed here; GetFileTree expands subfolders. Blocks until
            // the call returns, and fetches the further pages of a long listing.
            ListFolderResult result = m_client.Files.ListFolderAsync(path, false, false, false, false).Result;
            Dictionary<string, FileInfomation> fileInfos = new Dictionary<string, FileInfomation>();
            List<Metadata> entries = new List<Metadata>(result.Entries);
            while (result.HasMore)
            {
                result = m_client.Files.ListFolderContinueAsync(result.Cursor).Result;
                entries.AddRange(result.Entries);
            }
            foreach (Metadata file in entries)
            {
                FileInfomation info = new FileInfomation();
                info.name = file.Name;
                // PathDisplay is stored as the path and is later passed back to the API for
                // recursion and copying.
                info.path = file.PathDisplay;
                info.time = "";
                info.isDir = file.IsFolder;
                fileInfos[file.Name] = info;
            }
            return fileInfos;
        }
        
        /// <summary>
        /// フォルダ内にあるファイル名のリストを取得する
        /// フォルダ内に配下のパスの情報も含まれる
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<FileInfomation> GetFileTree(string path)
        {
            // Same depth-first order as the device accessor: each folder comes before its
            // contents.
            List<FileInfomation> fileInfos = new List<FileInfomation>();
            Dictionary<string, FileInfomation> entries = getFileList(path);
            foreach (string key in entries.Keys)
            {
                FileInfomation info = entries[key];
                fileInfos.Add(info);
                if (info.isDir)
                {
                    fileInfos.AddRange(GetFileTree(info.path));
                }
            }
            return fileInfos;
        }

        /// <summary>
        /// メモリ上にファイルを取得する
        /// 互換性のための実装しているが実質的に利用していない
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] getFileToMemory(string path)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Dropbox上でディレクトリが存在するか判定する
        /// </summary>
        /// <param name="path">指定ファイルのパス</param>
        /// <returns>判定結果</returns>
        public bool getIsFile(string path)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// サーバー上の指定のパスにフォルダを作成する
        /// </summary>
        /// <param name="storagePath">保存先のフォルダのパス</param>
        /// <param name="folderName">作成するフォルダの名前</param>
        /// <returns>作成結果</returns>
        public bool makeFolder(string storagePath, string folderName)
        {
            bool isSuceess = false;
            bool endFlag = false;
            // The loop polls every 100 ms up to 50 times, so it waits about 5 seconds before
            // returning false.
            int TIME_OUT_VAL = 50;
            // For example, "/OTDR" and "run1" give "/OTDR/run1". An empty storagePath gives
            // "/run1", the form the API uses for a root-level path.
            var newPath = storagePath + "/" + folderName;
            // autorename is false, so the folder is not created under a changed name when the path
            // is taken.
            CreateFolderArg arg = new CreateFolderArg(newPath, false);
            m_client.Files.BeginCreateFolder(arg, (sender)=> { endFlag = true; }, null);
            for (int i = 0; i < TIME_OUT_VAL; i++)
            {
                Task.Delay(100).Wait();
                if (endFlag)
                {
                    // True means the completion callback ran within the wait; the loop does not
                    // examine what the call returned.
                    isSuceess = true;
                    break;
                }
            }
            return isSuceess;
        }

        /// <summary>
        /// サーバー上にファイルを作成する
        /// </summary>
        /// <param name="file">保存するファイル(バイト列)</param>
        /// <param name="storagePath">保存先のフォルダのパス</param>
        /// <param name="fileName">作成するファイルの名前</param>
        /// <returns>作成結果</returns>
        public bool saveFile(byte[] file, string storagePath, string fileName)
        {
            bool isSuceess = false;

            bool endFlag = false;
            var newPath = storagePath + "/" + fileName;
            // The stream wraps the array without copying it.
            MemoryStream stream = new MemoryStream(file);
            // With the default write mode and autorename set to true, an upload to a name that
            // already exists is stored under a renamed path instead of replacing the file.
            // EndUpload throws what the server rejected; the wait lasts as long as the upload.
            m_client.Files.BeginUpload(newPath, null, true, null, false, stream, (result) =>
            {
                try
                {
                    m_client.Files.EndUpload(result);
                    isSuceess = true;
                }
                catch
                {
                }
                endFlag = true;
            }, null);
            while (!endFlag)
            {
                Task.Delay(100).Wait();
            }
            return isSuceess;
        }
    }
}
