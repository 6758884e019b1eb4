/*
 * Contract for a file store: listing a path as a string-keyed dictionary or as a tree, reading a
 * file into bytes, and creating or deleting folders and files with bool results.
 */
using FlashAirClient;
using System.Collections.Generic;

namespace OTDR_Data_Transporter
{
    public interface Accessor
    {
        Dictionary<string, FileInfomation> getFileList(string path);
        List<FileInfomation> GetFileTree(string path);
        byte[] getFileToMemory(string path);
        bool makeFolder(string storagePath, string folderName);
        bool deleteFolder(string folderPath);
        bool saveFile(byte[] file, string storagePath, string fileName);
        bool deleteFile(string filePath);
    }

}
