/*
 * Keeps a fixed set of local files in step with copies at a remote raw-file address, then launches
 * the main executable. For each file, Main compares the local MD5 with the MD5 of freshly fetched
 * remote bytes. A missing local file hashes to null, so it counts as a new install. Files whose
 * remote fetch fails are left untouched.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Diagnostics;

namespace updater
{
    class Updater
    {
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Read once when the class is initialised, so later changes to the variable have no
        /// effect.
        /// </summary>
        private static readonly string rawUrl = Environment.GetEnvironmentVariable("UPDATER_RAW_URL") ?? "https://raw.githubusercontent.com";

        static async Task Main()
        {
            string repoOwner = "RalroMex";
            string repoName = "AdminBinderGta5RP";
            string branch = "main";
            string exeFile = "AdminBinder5RP.exe";
            // Relative paths, so all reads and writes resolve against the current working
            // directory.
            string[] filesToCheck = { exeFile, "Newtonsoft.Json.dll", "WindowsInput.dll", "binder.json" };

            foreach (var file in filesToCheck)
            {
                string localHash = ComputeMD5(file);
                string remoteHash = await GetGitHubFileHash(repoOwner, repoName, branch, file);

                // A null remote hash means the fetch failed, so the file is skipped. A null local
                // hash never equals a real hash, so missing files get downloaded.
                if (remoteHash != null && localHash != remoteHash)
                {
                    Console.WriteLine($"{(localHash == null ? "Установка" : "Обновление")} {file}...");
                    await DownloadFileFromGitHub(repoOwner, repoName, branch, file, localHash == null);
                }
                else if (remoteHash != null)
                {
                    Console.WriteLine($"{file} — актуален.");
                }
            }

            // Checked after the loop so that a failed first install is reported instead of
            // launching nothing.
            if (File.Exists(exeFile))
            {
                Console.WriteLine($"Запуск {exeFile}...");
                Process.Start(new ProcessStartInfo(exeFile) { UseShellExecute = true });
            }
            else
            {
                Console.WriteLine($"Ошибка: {exeFile} не найден.");
            }
        }

        private static async Task<string> GetGitHubFileHash(string owner, string repo, string branch, string filePath)
        {
            // Only network errors and timeouts are caught here; other exceptions propagate out
            // through Main.
            try
            {
                string url = $"{rawUrl}/{owner}/{repo}/{branch}/{filePath}";
                byte[] fileBytes = await client.GetByteArrayAsync(url);
                return ComputeMD5(fileBytes);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                Console.WriteLine($"Не удалось получить {filePath} с GitHub.");
                return null;
            }
        }

        private static async Task DownloadFileFromGitHub(string owner, string repo, string branch, string filePath, bool isNewInstall)
        {
            try
            {
                string url = $"{rawUrl}/{owner}/{repo}/{branch}/{filePath}";
                byte[] fileBytes = await client.GetByteArrayAsync(url);
                // Replaces any existing file completely; on a write error the message is printed
                // and the loop moves on.
                File.WriteAllBytes(filePath, fileBytes);
                Console.WriteLine($"{filePath} {(isNewInstall ? "установлен" : "обновлён")}.");
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Console.WriteLine($"Ошибка загрузки {filePath}: {ex.Message}");
            }
        }

        private static string ComputeMD5(string filePath)
        {
            // This null return is what Main uses to choose install over update.
            if (!File.Exists(filePath)) return null;
            using (var stream = File.OpenRead(filePath))
            using (var md5 = MD5.Create())
            {
                // Both overloads format the hash the same way, so Main can compare them as
                // strings; for example, bytes 0xAB 0x01 become "ab01".
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }

        private static string ComputeMD5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
        }
    }
}
