/*
 * Builds the list of entries to copy from a source folder and copies one entry at a time between
 * two Accessor implementations. CreateFileTree turns the names chosen in a folder into
 * FileInfomation entries and expands each chosen folder into its whole subtree. ExecuteSaveFile
 * then recreates a folder or reads and writes a file at the destination, and reports success as a
 * bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OTDR_Data_Transporter
{
    public class CFileTransfer
    {
        public CFileTransfer()
        {
        }
        /// <summary>
        /// ディレクトリをまたぐファイル操作時のファイル情報を保存する
        /// ファイルAをCドライブからDドライブにコピーする場合
        /// 「D:/work/folder1/folder2/fileA」
        /// というパスの情報を生成する
        /// </summary>
        /// <param name="accessor"></param>
        /// <param name="transportFilesDir"></param>
        /// <param name="transportFileList"></param>
        /// <returns></returns>
        public List<FileInfomation> CreateFileTree(Accessor accessor, string transportFilesDir, List<string> transportFileList)
        {
            List<FileInfomation> fileList = new List<FileInfomation>();
            Dictionary<string, FileInfomation> list = accessor.getFileList(transportFilesDir);
            // An empty folder listing yields an empty result, even when names were chosen.
            if (list.Count != 0)
            {
                foreach (string key in transportFileList)
                {
                    FileInfomation info = new FileInfomation();
                    // Each chosen name must appear in the listing, or the indexer throws
                    // KeyNotFoundException.
                    if (list[key].isDir)
                    {
                        info.path = transportFilesDir + "/" + key;
                        info.name = key;
                        info.isDir = true;
                        fileList.Add(info);
                        // The folder's own entry goes in before its descendants, so with the shown
                        // accessors each folder precedes its contents in the list.
                        fileList.AddRange(accessor.GetFileTree(transportFilesDir + "/" + key));
                    }
                    else
                    {
                        info.path = transportFilesDir + "/" + key;
                        info.name = key;
                        info.isDir = false;
                        fileList.Add(info);
                    }
                }
                Array.Sort<FileInfomation>(fileList.ToArray(), delegate(FileInfomation a, FileInfomation b)
                {
                    return (a.path.Length - b.path.Length);
                });
            }
            return fileList;
        }
        /// <summary>
        /// ディレクトリをまたぐファイル計算時の保存処理
        /// バイト列から指定のフォルダパスを取得し、指定フォルダに保存する
        /// </summary>
        /// <param name="sourceAccessor"></param>
        /// <param name="destinationAccessor"></param>
        /// <param name="storagePath"></param>
        /// <param name="fileInfo"></param>
        /// <returns>保存に成功したか</returns>
        public bool ExecuteSaveFile(Accessor sourceAccessor, Accessor destinationAccessor, string storagePath, FileInfomation fileInfo)
        {
            bool resultFlag = false;
            if (fileInfo.isDir)
            {
                // Only the entry's name is used at the destination, so the caller picks
                // storagePath for nested entries.
                if (destinationAccessor.makeFolder(storagePath, fileInfo.name))
                {
                    resultFlag = true;
                }
            }
            else
            {
                byte[] fileData = sourceAccessor.getFileToMemory(fileInfo.path);
                // A null read counts as failure, and nothing is written.
                if (fileData != null)
                {
                    if (destinationAccessor.saveFile(fileData, storagePath, fileInfo.name))
                    {
                        resultFlag = true;
                    }
                }
            }
            return resultFlag;
        }
    }
}
