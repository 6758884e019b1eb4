/*
 * Client for a FlashAir card reached over HTTP at BaseUrl: it hands out lazily created Command,
 * Thumbnail, Config and Upload helpers and downloads files directly. Each helper is built from
 * BaseUrl on its first access and then cached, while timeOut is copied onto it on every access, so
 * a changed timeout takes effect but a changed BaseUrl does not reach a helper that already
 * exists. File downloads use their own short-lived HttpClient with the same timeout and resolve
 * paths against BaseUrl.
 */
using System;
using System.Net.Http;
using System.IO;

namespace FlashAirClient
{
    public class FlashAir
    {
        /// <summary>
        /// キャッシュ
        /// </summary>
        Command _command;
        Thumbnail _thumbnail;
        Config _config;
        Upload _upload;

        /// <summary>
        /// BaseURLでのタイムアウト時間の取得/設定
        /// </summary>
        public int timeOut { get; set; }
        /// <summary>
        /// FlashAirのアドレスの取得/設定
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// FlashAir Command 機能クラス
        /// </summary>
        public Command Command
        {
            get
            {
                if (_command == null)
                {
                    _command = new Command(BaseUrl);
                }
                _command.timeOut = timeOut;
                return _command;
            }
        }

        /// <summary>
        /// FlashAir サムネール 機能クラス
        /// </summary>
        public Thumbnail Thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    _thumbnail = new Thumbnail(BaseUrl);
                }
                _thumbnail.timeOut = timeOut;
                return _thumbnail;
            }
        }

        /// <summary>
        /// FlashAir Config 機能クラス
        /// </summary>
        public Config Config
        {
            get
            {
                if (_config == null)
                {
                    _config = new Config(BaseUrl);
                }
                _config.timeOut = timeOut;
                return _config;
            }
        }

        /// <summary>
        /// FlashAir アップロード機能クラス
        /// </summary>
        public Upload Upload
        {
            get
            {
                if (_upload == null)
                {
                    _upload = new Upload(BaseUrl);
                }
                _upload.timeOut = timeOut;
                return _upload;
            }
        }

        /// <summary>
        /// 指定のパスのファイルを取得する
        /// </summary>
        /// <param name="path">指定するファイルへのパス</param>
        /// <returns></returns>
        public Stream GetFile(string path)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMilliseconds(timeOut);
                var uri = new Uri(new Uri(BaseUrl), path);
                // Read whole, so the stream stays readable after the client is disposed.
                return new MemoryStream(client.GetByteArrayAsync(uri).Result);
            }
        }

        /// <summary>
        /// 指定したファイル情報を取得する
        /// </summary>
        /// <param name="file">指定するファイルの情報</param>
        /// <returns></returns>
        public Stream GetFile(FileInfo file)
        {
            // Trailing slashes are trimmed from the directory so exactly one separator joins it to
            // the name before the string overload resolves it.
            return GetFile(file.Directory.TrimEnd('/') + "/" + file.Name);
        }

        /// <summary>
        /// 指定ファイルのUrlを取得する
        /// </summary>
        /// <param name="path">ファイルへのパス</param>
        /// <returns>指定したパスに対応したUrl</returns>
        public string GetFileUrl(string path)
        {
            path = path.Replace("\\", "/");
            return BaseUrl + path;
        }

        /// <summary>
        /// 指定したファイルのUrlを取得する
        /// </summary>
        /// <param name="file">ファイルの情報</param>
        /// <returns>指定したパスに対応した</returns>
        public string GetFileUrl(FileInfo file)
        {
            // Joined with a backslash, which the string overload then turns into a forward slash.
            return GetFileUrl(file.Directory + "\\" + file.Name);
        }

        /// <summary>
        /// デフォルトのパスを利用して、FlashAirクラスを初期化します。
        /// </summary>
        public FlashAir()
            : this("http://flashair/")
        {
            // 10000 ms, a ten-second limit for each request made through this instance and its
            // helpers.
            timeOut = 10000;
        }

        /// <summary>
        /// 指定のパスを利用して、FlashAirクラスを初期化します。
        /// </summary>
        /// <param name="urlBase"></param>
        public FlashAir(string urlBase)
        {
            BaseUrl = urlBase;
            // 10000 ms, so every request made through this instance and its helpers waits at most
            // ten seconds unless timeOut is changed.
            timeOut = 10000;
        }
    }
}
