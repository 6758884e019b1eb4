/*
 * Keeps browsing state over one Accessor: a root path, the current folder, and the entries of the
 * latest listing. getFileList fetches a folder and orders it as sorted folders then sorted files.
 * It stores both the full entries and a name-to-false map, and makes that folder current. The
 * navigation and lookup methods read this stored state, so getFileList must run before them. Reads
 * and folder creation are forwarded to the accessor, and a local folder tree is packed into
 * transportData.zip with SharpZipLib's FastZip.
 */
using System;
using System.Collections.Generic;

using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using OTDR_Data_Transporter;
namespace OTDR_Data_Transporter
{
    public class FileManager
    {
        /// <summary>
        /// 利用するアクセサー
        /// Dropbox/デバイスのどちらかを利用する
        /// </summary>
        private Accessor accessor;
        /// <summary>
        /// ルートディレクトリのパス
        /// </summary>
        private string rootDir;
        /// <summary>
        /// current及びファイルパスの取得/設定
        /// </summary>
        public string currentDir { get; private set; }
        /// <summary>
        /// ファイルリスト中のファイル/ディレクトリ情報の格納/取得先
        /// </summary>
        public Dictionary<string, FileInfomation> fileInfos;
        /// <summary>
        /// ファイルリスト中のファイル/ディレクトリ名の格納/取得先
        /// </summary>
        public Dictionary<string, bool> fileList { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="accessor">アクセサーのインスタンス</param>
        /// <param name="rootDir">ルートディレクトリのパス</param>
        public FileManager(Accessor accessor, string rootDir)
        {
            this.accessor = accessor;
            this.rootDir = rootDir;
            // Navigation starts at the root, and GetUpDir refuses to move above it by comparing
            // currentDir to rootDir as strings.
            this.currentDir = rootDir;
        }

        /// <summary>
        /// 指定パスのディレクトリのアイテム一覧を取得し、
        /// ディレクトリ、ファイルの順に名前で並べる。
        /// </summary>
        /// <param name="path">ディレクトリのパス</param>
        /// <returns>指定パスのファイル一覧</returns>
        public Dictionary<string, bool> getFileList(string path)
        {
            // Replaces the stored entries, so later lookups by name only see this folder.
            fileInfos = accessor.getFileList(path);
            List<string> dirs = new List<string>();
            List<string> files = new List<string>();
            foreach (string name in fileInfos.Keys)
            {
                if (this.fileInfos[name].isDir)
                {
                    dirs.Add(name);
                }
                else
                {
                    files.Add(name);
                }
            }
            // Each group is sorted with the default string comparer, then the files follow the
            // folders: folders "b" and "a" with file "0" give a, b, 0.
            dirs.Sort();
            files.Sort();
            dirs.AddRange(files);
            // currentDir changes only after the listing succeeded, so an exception from the
            // accessor leaves it as it was.
            this.currentDir = path;
            return this.updateDictionary(dirs);
        }

        /// <summary>
        /// 指定ファイルのパスを取得する
        /// </summary>
        /// <param name="dirName">ディレクトリ名</param>
        /// <returns>指定ファイルの絶対パス</returns>
        public string GetNextDirPath(string dirName)
        {
            string result = "";
            // Returns "" for a name missing from the latest listing, and does not check that the
            // name is a folder. With currentDir "/root" and "a" the result is "/root/a".
            if(fileInfos.ContainsKey(dirName)){
                result = this.currentDir + "/" + dirName;
            }
            return result;
        }
        
        /// <summary>
        /// 現在のディレクトリパスの一つ上のパスを取得する
        /// </summary>
        /// <returns>一つ上のディレクトリパス</returns>
        public string GetUpDir()
        {
            string result = "";
            if (this.currentDir != this.rootDir)
            {
                // The parent is everything before the last slash: "/root/a/b" gives "/root/a", and
                // a path with no slash gives "".
                int slashLastPosition = currentDir.LastIndexOf("/");
                if (slashLastPosition != -1)
                {
                    result = currentDir.Substring(0, slashLastPosition);
                }
            }
            else
            {
                // Thrown instead of returning a path, so callers at the root must catch it.
                throw new Exception("CurrentDir is root.");
            }
            return result;
        }
        /// <summary>
        /// 指定パスがディレクトリか否かを判定する
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool getIsDir(string name)
        {
            // Throws KeyNotFoundException for a name not in the latest listing.
            return fileInfos[name].isDir;
        }

        /// <summary>
        /// 指定アイテムのタイムスタンプを取得する。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string getTimeStamp(string name)
        {
            // Both shown accessors store "" here, so this returns "" for their entries.
            return fileInfos[name].time;
        }

        /// <summary>
        /// 指定パスのファイルをバイナリデータとしてファイルシステムから取得する
        /// </summary>
        /// <param name="path">取得したいファイルのパス</param>
        /// <returns>指定パスのファイル</returns>
        public byte[] getFileToMemory(string path)
        {
            return accessor.getFileToMemory(path);
        }

        /// <summary>
        /// 指定されたディレクトリ配下にフォルダを作る
        /// </summary>
        /// <param name="storagePath">フォルダを作成するディレクトリ</param>
        /// <param name="folderName">作成するフォルダ名</param>
        /// <returns>作成が成功したか</returns>
        public bool MakeFolder(string storagePath, string folderName)
        {
            return accessor.makeFolder(storagePath, folderName);
        }

        /// <summary>
        /// 指定されたディレクトリを基準に、フォルダの相対的な構造を保持した形で、
        /// ZIPファイルを作成する
        /// </summary>
        /// <param name="sourceDirectory">圧縮対象のディレクトリ</param>
        /// <param name="saveFileDirectory">ZIPファイルの保存先に指定するディレクトリ</param>
        /// <returns>作成したZIPファイルのフルパス</returns>
        public string CreateZipFile(string sourceDirectory, string saveFileDirectory)
        {
            // ZIPファイル名の作成
            string zipName = "transportData" + ".zip";

            //===圧縮オプションの作成===
            //フォルダ階層を含める
            bool recurse = true;
            //エントリ（ZIPファイルに含むファイル、フォルダ）を取捨選択するフィルタ
            String fileFilter = null;

            //===圧縮===
            //FastZipオブジェクトを作成する
            FastZip fz = new FastZip();
            //空のフォルダも含める
            fz.CreateEmptyDirectories = true;

            //ZIPファイルのフルパスを取得する
            String zpipFullPath = Path.Combine(saveFileDirectory, zipName);

            //圧縮実行
            fz.CreateZip(zpipFullPath,
            sourceDirectory,
            recurse,
            fileFilter,
            null
            );

            //ZIPファイルのフルパスを戻り値とする
            return zpipFullPath;

        }
        /// <summary>
        /// 指定されたファイルリストを基準に、辞書を作成する
        /// </summary>
        /// <param name="files">ファイルの情報リスト</param>
        /// <returns>ファイルの情報辞書</returns>
        private Dictionary<string, bool> updateDictionary(List<string> files)
        {
            // A new dictionary is built each time, keyed by the ordered names with every value
            // false. No duplicates can arise, as the names come from dictionary keys.
            fileList = new Dictionary<string, bool>();
            foreach (String file in files)
            {
                fileList[file] = false;
            }
            return fileList;
        }
    }
}
