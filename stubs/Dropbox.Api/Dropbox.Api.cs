// Replacement of the cloud drive's .NET SDK (not served by NuGet): the members the project calls.
// The drive is a local folder, DROPBOX_STANDIN_ROOT (default ~/.otdr-droid-standin/dropbox); the
// token is kept but not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public class DropboxClient
    {
        public DropboxClient(string oauth2AccessToken)
        {
            Files = new FilesUserRoutes(oauth2AccessToken);
        }

        public FilesUserRoutes Files { get; }
    }
}

namespace Dropbox.Api.Files
{
    public class Metadata
    {
        public string Name { get; set; }
        public string PathDisplay { get; set; }
        public bool IsFolder { get; set; }
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; set; }
        public bool HasMore { get; set; }
        public string Cursor { get; set; }
    }

    public class CreateFolderArg
    {
        public CreateFolderArg(string path, bool autorename = false)
        {
            Path = path;
            Autorename = autorename;
        }

        public string Path { get; }
        public bool Autorename { get; }
    }

    public class WriteMode
    {
    }

    public class FilesUserRoutes
    {
        internal FilesUserRoutes(string token)
        {
            Token = token;
        }

        internal string Token { get; }

        /// <summary>
        /// The drive's root folder on this machine.
        /// </summary>
        public static string Root
        {
            get
            {
                return Environment.GetEnvironmentVariable("DROPBOX_STANDIN_ROOT")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".otdr-droid-standin", "dropbox");
            }
        }

        static string Local(string path)
        {
            return Path.Combine(Root, path.TrimStart('/'));
        }

        // Entries handed out by one listing call; a longer listing goes on through its cursor.
        const int PageSize = 500;

        /// <summary>
        /// Lists a folder's entries ("" is the root), one page a call; a missing folder throws.
        /// </summary>
        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false, bool includeHasExplicitSharedMembers = false)
        {
            return ListPage(path, recursive, 0);
        }

        /// <summary>
        /// The next page of a listing; the cursor is "start|recursive|path".
        /// </summary>
        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            string[] parts = cursor.Split('|', 3);
            return ListPage(parts[2], bool.Parse(parts[1]), int.Parse(parts[0]));
        }

        Task<ListFolderResult> ListPage(string path, bool recursive, int start)
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(Root);
                string dir = Local(path);
                if (!Directory.Exists(dir))
                {
                    throw new IOException("path/not_found: " + path);
                }
                var entries = new DirectoryInfo(dir).EnumerateFileSystemInfos("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Select(e => new Metadata
                    {
                        Name = e.Name,
                        PathDisplay = "/" + Path.GetRelativePath(Root, e.FullName).Replace(Path.DirectorySeparatorChar, '/'),
                        IsFolder = e is DirectoryInfo,
                    });
                var all = entries.OrderBy(e => e.PathDisplay, StringComparer.Ordinal).ToList();
                int next = start + PageSize;
                return new ListFolderResult
                {
                    Entries = all.Skip(start).Take(PageSize).ToList(),
                    HasMore = next < all.Count,
                    Cursor = next + "|" + recursive + "|" + path,
                };
            });
        }

        public IAsyncResult BeginCreateFolder(CreateFolderArg createFolderArg, AsyncCallback callback, object callbackState = null)
        {
            return Run(() =>
            {
                string dir = Local(createFolderArg.Path);
                if (Directory.Exists(dir) || File.Exists(dir))
                {
                    throw new IOException("path/conflict: " + createFolderArg.Path);
                }
                Directory.CreateDirectory(dir);
            }, callback, callbackState);
        }

        /// <summary>
        /// Ends an upload: throws what made it fail (the uploaded file's metadata is not kept).
        /// </summary>
        public void EndUpload(IAsyncResult asyncResult)
        {
            ((Task)asyncResult).GetAwaiter().GetResult();
        }

        public IAsyncResult BeginUpload(string path, WriteMode mode, bool autorename, DateTime? clientModified, bool mute, Stream body, AsyncCallback callback, object callbackState = null)
        {
            return Run(() =>
            {
                string file = Local(path);
                for (int i = 1; autorename && File.Exists(file); i++)
                {
                    file = Path.Combine(Path.GetDirectoryName(Local(path)), Path.GetFileNameWithoutExtension(path) + " (" + i + ")" + Path.GetExtension(path));
                }
                if (!Directory.Exists(Path.GetDirectoryName(file)))
                {
                    throw new IOException("path/not_found: " + path);
                }
                using (var output = File.Create(file))
                {
                    body.CopyTo(output);
                }
            }, callback, callbackState);
        }

        // The work runs off the caller's thread; the callback follows when it ends, failed or not.
        static IAsyncResult Run(Action work, AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ => work(), state);
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }
    }
}
