/*
 * A console tool that uploads, downloads, deletes or lists blobs in an Azure storage container.
 * Main wraps the arguments in BlobCommandLine and calls Run, which validates them and then
 * dispatches on the first argument to one handler per action. Each handler builds a BlobManager
 * from storageName, storageKey and container and maps the outcome to an exit code. Named
 * parameters are found as name/value pairs anywhere in the arguments, or else in app settings. The
 * value Run returns becomes the process exit code.
 */
namespace ELROVAN.Azure.Blob.Api
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;

    public class BlobCommandLine
    {
        public enum BlobCommandLineAction
        {
            Unknown,
            Upload,
            Delete,
            Download,
            Dir,
        }

        /// <summary>
        /// Process exit codes: zero for success and a distinct value from 100 to 104 for each
        /// failure kind.
        /// </summary>
        public const int EXIT_CODE_OK = 0;
        public const int EXIT_CODE_UNKNONW_COMAND = 100;
        public const int EXIT_CODE_FILENAME_NOT_FOUND = 101;
        public const int EXIT_CODE_DOWNLOAD_FAILED = 102;
        public const int EXIT_CODE_INVALID_COMMANDLINE = 103;
        public const int EXIT_CODE_DELETE_FAILED = 104;

        /// <summary>
        /// Raw arguments in order: index 0 is the action, index 1 the local or cloud file name, and
        /// the rest are name/value pairs.
        /// </summary>
        private List<string> _commandLine;

        public BlobCommandLine(List<string> commandLine)
        {
            _commandLine = commandLine;
        }

        /// <summary>
        /// Compares names ignoring case and returns the token after the match. The loop stops one
        /// short of the end, so a name in last position has no value and falls through to the
        /// config lookup. For example, with "upload a.txt container docs", name "Container" yields
        /// "docs".
        /// </summary>
        private string Get(string name)
        {
            for (int index = 0; index + 1 < _commandLine.Count; index++)
            {
                if (_commandLine[index].ToLowerInvariant() == name.ToLowerInvariant())
                {
                    return _commandLine[index + 1];
                }
            }

            return ConfigurationManager.AppSettings[name];
        }

        /// <summary>
        /// Reads index 0 with no count check; Main only builds this class when at least one
        /// argument exists.
        /// </summary>
        private BlobCommandLineAction GetAction()
        {
            switch (_commandLine[0].ToLowerInvariant())
            {
                case "download":
                    return BlobCommandLineAction.Download;
                case "upload":
                    return BlobCommandLineAction.Upload;
                case "delete":
                    return BlobCommandLineAction.Delete;
                case "dir":
                    return BlobCommandLineAction.Dir;
                default:
                    return BlobCommandLineAction.Unknown;
            }
        }

        /// <summary>
        /// Positional, not named: null when only the action was given.
        /// </summary>
        private string GetFileName()
        {
            if (_commandLine.Count < 2)
            {
                return null;
            }

            return _commandLine[1];
        }

        /// <summary>
        /// A parameter counts as missing when neither the arguments nor app settings give it a
        /// non-empty value.
        /// </summary>
        private bool IsInvalidCommandLineParameter(string name)
        {
            return string.IsNullOrEmpty(Get(name));
        }

        /// <summary>
        /// Checks the credentials and container, then the file name, then the action; only download
        /// also needs localPath. Dir needs a second argument too, although Dir never reads it.
        /// </summary>
        public bool ValidateCommandLine()
        {
            if (IsInvalidCommandLineParameter("storageName"))
            {
                return false;
            }

            if (IsInvalidCommandLineParameter("storageKey"))
            {
                return false;
            }

            if (IsInvalidCommandLineParameter("container"))
            {
                return false;
            }

            if (string.IsNullOrEmpty(GetFileName()))
            {
                return false;
            }

            if (GetAction() == BlobCommandLineAction.Unknown)
            {
                return false;
            }

            if (GetAction() == BlobCommandLineAction.Download)
            {
                if (IsInvalidCommandLineParameter("localPath"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Forwards to Console.WriteLine's format overload, so braces in the format string are
        /// placeholders.
        /// </summary>
        public void Write(string format, params object[] defines)
        {
            Console.WriteLine(format, defines);
        }

        /// <summary>
        /// Validation runs first so every handler can assume its parameters are present. The final
        /// return is reached only for Unknown, which validation already rejects.
        /// </summary>
        public int Run()
        {
            if (!ValidateCommandLine())
            {
                Write("Invalid command line");
                return EXIT_CODE_INVALID_COMMANDLINE;
            }

            switch (GetAction())
            {
                case BlobCommandLineAction.Upload:
                    return Upload();
                case BlobCommandLineAction.Download:
                    return Download();
                case BlobCommandLineAction.Delete:
                    return Delete();
                case BlobCommandLineAction.Dir:
                    return Dir();
            }

            return EXIT_CODE_UNKNONW_COMAND;
        }

        private int Dir()
        {
            Write("Dir {0}::{1}", Get("storageName"), Get("Container"));
            var files = new BlobManager(Get("storageName"), Get("storageKey"), Get("Container")).Dir();
            foreach (var file in files)
            {
                Write("{0}", file);
            }

            return EXIT_CODE_OK;
        }

        /// <summary>
        /// The message shows only the name part via Path.GetFileName, but the full path as given is
        /// checked and uploaded. The BlobManager is created before the local existence check.
        /// </summary>
        private int Upload()
        {
            Write("Uploading '{0}' to {1}::{2}", Path.GetFileName(GetFileName()), Get("storageName"), Get("Container"));
            var blobmgr = new BlobManager(Get("storageName"), Get("storageKey"), Get("Container"));
            if (File.Exists(GetFileName()))
            {
                blobmgr.Upload(GetFileName(), true);
                return EXIT_CODE_OK;
            }

            Write("Local file not found '{0}'", GetFileName());
            return EXIT_CODE_FILENAME_NOT_FOUND;
        }

        /// <summary>
        /// Success is judged only by whether the path returned from the download exists locally;
        /// otherwise exit code 102.
        /// </summary>
        private int Download()
        {
            Write("Downloading {0}::{1} '{2}' to '{3}'", Get("storageName"), Get("Container"), GetFileName(), Get("localPath"));
            var blobmgr = new BlobManager(Get("storageName"), Get("storageKey"), Get("Container"));
            var localpath = Get("localPath");
            var fileDownloaded = blobmgr.Download(GetFileName(), localpath, true);
            if (!File.Exists(fileDownloaded))
            {
                return EXIT_CODE_DOWNLOAD_FAILED;
            }

            return EXIT_CODE_OK;
        }

        /// <summary>
        /// A false result from the delete call maps to exit code 104.
        /// </summary>
        private int Delete()
        {
            Write("Deleting {0}::{1} '{2}'", Get("storageName"), Get("Container"), GetFileName());
            var result = new BlobManager(Get("storageName"), Get("storageKey"), Get("Container")).Delete(GetFileName());
            if (!result)
            {
                return EXIT_CODE_DELETE_FAILED;
            }

            return EXIT_CODE_OK;
        }

        /// <summary>
        /// Usage text for the four actions; named parameters may appear in any order after the file
        /// name.
        /// </summary>
        public static string GetCommandLineHelp()
        {
            var help = "\r\nHelp:" +
                       "\r\n    ELROVAN.Azure.Blob.Api.Console upload   localFileName container name                storageName value storageKey value" +
                       "\r\n    ELROVAN.Azure.Blob.Api.Console download cloudFileName container name localpath path storageName value storageKey value" +
                       "\r\n    ELROVAN.Azure.Blob.Api.Console dir      cloudFileName container name                storageName value storageKey value" +
                       "\r\n    ELROVAN.Azure.Blob.Api.Console delete   cloudFileName container name                storageName value storageKey value" +
                       "\r\n" +
                       "\r\nParameters container, storageName, storageKey and localPath can also be defined in config file" +
                       "\r\n";
            return help;
        }
    }

    class Program
    {
        /// <summary>
        /// With no arguments, prints help and returns, so the process ends with code zero.
        /// Otherwise, a non-zero code is printed before Environment.Exit ends the process with it.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("Azure.Blob.Api.Console");
            if (args.Length == 0)
            {
                Console.WriteLine(BlobCommandLine.GetCommandLineHelp());
                return;
            }

            var commandLine = new BlobCommandLine(args.ToList());
            var exitCode = commandLine.Run();
            if (exitCode != BlobCommandLine.EXIT_CODE_OK)
            {
                Console.WriteLine("ExitCode:{0}", exitCode);
            }

            Environment.Exit(exitCode);
        }
    }
}
