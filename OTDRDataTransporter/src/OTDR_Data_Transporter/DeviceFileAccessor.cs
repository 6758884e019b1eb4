/*
 * Implements Accessor on the local device file system through PCLStorage, turning its async API
 * into blocking calls by waiting on Result or Wait. Folders are listed into FileInfomation entries
 * keyed by name, walked recursively into a flat tree, read whole into byte arrays, and written by
 * creating folders or replacing files under a given parent path. Results come back as a bool for
 * success, though failures outside the guarded steps surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using PCLStorage;

namespace OTDR_Data_Transporter
{
    /// <summary>
    /// Deviceに対するファイルの書き込み、読み込みをラップするクラス
    /// </summary>
    public class DeviceFileAccessor : OTDR_Data_Transporter.Accessor
    {
        /// <summary>
        /// 指定したフォルダを削除する
        /// </summary>
        /// <param name="folderPath">フォルダパス</param>
        /// <returns>削除結果</returns>
        public bool deleteFolder(string folderPath)
        {
            bool isSuccess = true;
            // The folder lookup is outside the try, so its errors are thrown; only a failing
            // delete is reported as false.
            IFolder folder = FileSystem.Current.GetFolderFromPathAsync(folderPath).Result;
            try
            {
                folder.DeleteAsync().Wait();
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// フォルダ内のの要素リストを取得する
        /// </summary>
        /// <param name="path">指定フォルダのパス</param>
        /// <returns>フォルダ内の要素リスト</returns>
        public Dictionary<string, FileInfomation> getFileList(string path)
        {
            IFolder folder = FileSystem.Current.GetFolderFromPathAsync(path).Result;
            IList<IFolder> dirs = folder.GetFoldersAsync().Result;
            Dictionary<string, FileInfomation> fileInfos = new Dictionary<string, FileInfomation>();
            // Folders are added before files, so a file with the same name as a folder overwrites
            // that folder's entry, since both use the name as key.
            foreach (IFolder dir in dirs)
            {
                FileInfomation info = new FileInfomation();
                info.name = dir.Name;
                // This is the full path from PCLStorage, which GetFileTree passes straight back
                // into getFileList.
                info.path = dir.Path;
                // Set to "" in place of the constructor's placeholder, as no timestamp is read
                // here.
                info.time = "";
                info.isDir = true;
                fileInfos[dir.Name] = info;
            }
            foreach (IFile file in folder.GetFilesAsync().Result)
            {
                FileInfomation info = new FileInfomation();
                info.name = file.Name;
                info.path = file.Path;
                info.time = "";
                info.isDir = false;
                fileInfos[file.Name] = info;
            }
            return fileInfos;
        }
        public List<FileInfomation> GetFileTree(string path)
        {
            List<FileInfomation> fileInfos = new List<FileInfomation>();
            Dictionary<string, FileInfomation> entries = getFileList(path);
            foreach (string key in entries.Keys)
            {
                FileInfomation info = entries[key];
                fileInfos.Add(info);
                if (info.isDir)
                {
                    // Depth-first: each folder is followed by all its descendants before the next
                    // sibling, so a folder a holding b.txt gives a, then a/b.txt.
                    fileInfos.AddRange(GetFileTree(info.path));
                }
            }
            return fileInfos;
        }
        public byte[] getFileToMemory(string path)
        {
            IFile file = FileSystem.Current.GetFileFromPathAsync(path).Result;
            using Stream stream = file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).Result;
            MemoryStream memoryStream = new MemoryStream();
            // The buffer is sized to the whole stream, so one read usually suffices, but the loop
            // still continues until Read returns 0. An empty file gives a zero-length buffer, the
            // first read returns 0, and an empty array is returned.
            byte[] buffer = new byte[stream.Length];
            while(true)
            {
                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                if (bytesRead <= 0)
                {
                    break;
                }
                memoryStream.Write(buffer, 0, bytesRead);
            }
            return memoryStream.ToArray();
        }
        public bool getIsFile(string path)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 指定したパスにフォルダを作成する
        /// </summary>
        /// <param name="storagePath">指定フォルダのパス</param>
        /// <param name="folderName">作成するフォルダ名</param>
        /// <returns>作成が成功したか</returns>
        public bool makeFolder(string storagePath, string folderName)
        {
            bool isSuceess = false;
            IFolder parentFolder = FileSystem.Current.GetFolderFromPathAsync(storagePath).Result;
            // OpenIfExists makes an already existing folder count as success.
            IFolder folder = parentFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists).Result;
            if (folder != null)
            {
                isSuceess = true;
            }
            return isSuceess;
        }
        public bool saveFile(byte[] file, string storagePath, string fileName)
        {
            bool isSuceess = false;
            IFolder parentFolder = FileSystem.Current.GetFolderFromPathAsync(storagePath).Result;
            // Errors in locating the folder or opening the file are thrown, not turned into false;
            // only the write itself is inside the try. An existing file is replaced.
            if (parentFolder != null)
            {
                using (BinaryWriter writer = new BinaryWriter(parentFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).Result.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).Result))
                {
                    try
                    {
                        // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix,
                        // so the file holds exactly the given data.
                        writer.Write(file);
                        isSuceess = true;
                    }
                    catch
                    {
                    }
                }
            }
            return isSuceess;
        }
        public bool deleteFile(string filePath)
        {
            throw new NotImplementedException();
        }
    }
}
