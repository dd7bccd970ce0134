/*
 * Checks a remote manifest for a newer client and installs it from the login screen.
 * StartUpdateCheck starts FetchManifest once as a coroutine wrapped by RunSafely. Later calls show
 * the prompt once the check has finished, when a release is pending, the prompt has not yet been
 * shown or is mandatory, and the login screen is showing with no dialog. Menu buttons call perform
 * with codes 1 to 4. DownloadUpdate saves to a partial file, checks size, URL and hash, renames
 * it, then hands off to the APK path or to a PowerShell script, and the game quits. All state
 * lives in static fields shared by these steps.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public sealed class GameUpdater : IActionHandler
{
    /// <summary>
    /// Written to job.json with JsonUtility for the PowerShell script; the field names become the
    /// JSON keys the script receives.
    /// </summary>
    [Serializable]
    private sealed class WindowsJob
    {
        public int pid;
        public string installDir;
        public string package;
        public string Sha256Hash;
        public string executable;
    }
    /// <summary>
    /// Single handler that every MenuButton created here sends its action code to.
    /// </summary>
    private static readonly GameUpdater instance = new GameUpdater();
    #region Manifest và kiểm tra trước khi đăng nhập

    /// <summary>
    /// Set only when the manifest's release for this platform passes validation; while it is null,
    /// no prompt or download can start.
    /// </summary>
    private static ClientUpdateRelease pendingRelease;
    private static bool checkStarted;
    /// <summary>
    /// True from the start of the fetch until FetchManifest finishes or RunSafely catches an
    /// exception.
    /// </summary>
    private static bool checkRunning;
    private static bool promptShown;
    /// <summary>
    /// Blocks repeated update presses and new prompts while a download is in progress.
    /// </summary>
    private static bool updating;
    private static bool cancelRequested;
    /// <summary>
    /// Time of the last progress dialog refresh, used to limit refreshes to one per 0.2 seconds.
    /// </summary>
    private static float lastProgressAt;
    private static string packagePath;
    private static bool IsIos => Application.platform == RuntimePlatform.IPhonePlayer;

    /// <summary>
    /// Asks the validator with the fixed value 389 whether the pending release must be installed.
    /// </summary>
    private static bool IsMandatory => pendingRelease != null && ClientUpdateValidator.RequiresUpdate(pendingRelease, 389) == true;

    public static void StartUpdateCheck()
    {
        // Until the platform, the message box and the login screen exist, the call does nothing,
        // not even start the check.
        if (Platform.main == null || GameMain.MessageBox == null || LoginScreen2.instance == null)
        {
            return;
        }
        // checkStarted is never reset here, so a failed or empty check is not retried.
        if (checkStarted == false)
        {
            checkStarted = true;
            checkRunning = true;
            Platform.main.StartCoroutine(RunSafely(FetchManifest(), true));
        }
        if (updating == false && checkRunning == false && pendingRelease != null && (promptShown == false || IsMandatory == true) && GameMain.CurrentScreen == LoginScreen2.instance && GameMain.ActiveDialog == null)
        {
            ShowUpdatePrompt();
        }
    }

    /// <summary>
    /// Login gate: without a mandatory release, it returns RemoteContent.RequestCore's result;
    /// otherwise it shows the prompt and returns false.
    /// </summary>
    public static bool ProceedIfUpToDate()
    {
        if (IsMandatory == false)
        {
            return RemoteContent.RequestCore();
        }
        ShowUpdatePrompt();
        return false;
    }

    /// <summary>
    /// C# forbids yield return inside a try that has a catch, so only MoveNext sits in the inner
    /// try and the yield stays outside it. An exception clears checkRunning and updating. In quiet
    /// mode only the exception's type name is logged; otherwise FailUpdate shows a message.
    /// </summary>
    private static IEnumerator RunSafely(IEnumerator routine, bool quiet)
    {
        bool next = default(bool);
        bool result;
        try
        {
            while (true)
            {
                try
                {
                    next = routine.MoveNext();
                }
                catch (Exception exception)
                {
                    checkRunning = false;
                    updating = false;
                    if (quiet == true)
                    {
                        UnityEngine.Debug.LogWarning("Update check failed: " + exception.GetType().Name);
                    }
                    else
                    {
                        FailUpdate("Không thể cập nhật. Bản hiện tại vẫn được giữ nguyên.");
                    }
                    yield break;
                }
                result = next;
                if (result)
                {
                    yield return routine.Current;
                    continue;
                }
                break;
            }
        }
        finally
        {
            // Disposing the inner iterator runs its pending finally and using blocks when the
            // wrapper ends early.
            IDisposable disposable = routine as IDisposable;
            if (null != disposable) { disposable.Dispose(); }
        }
    }

    private static IEnumerator FetchManifest()
    {
        using (UnityWebRequest unityWebRequest = UnityWebRequest.Get(GameInfo.UpdateUrl))
        {
            // Besides the request timeout, the loop below gives up after 5 seconds of real time
            // and aborts.
            unityWebRequest.timeout = 5;
            unityWebRequest.SetRequestHeader("Cache-Control", "no-cache");
            unityWebRequest.SendWebRequest();
            float startedAt = Time.realtimeSinceStartup;
            while (unityWebRequest.isDone == false && Time.realtimeSinceStartup - startedAt < 5f)
            {
                yield return null;
            }
            if (unityWebRequest.isDone == false)
            {
                unityWebRequest.Abort();
            }
            // Only a successful response of at most 65536 bytes is parsed.
            if (unityWebRequest.result == UnityWebRequest.Result.Success && unityWebRequest.downloadedBytes <= 65536UL)
            {
                // A leading byte order mark is removed because JsonUtility would fail on it.
                ClientUpdateManifest clientUpdateManifest = JsonUtility.FromJson<ClientUpdateManifest>(unityWebRequest.downloadHandler.text.TrimStart('\uFEFF'));
                if (clientUpdateManifest != null && clientUpdateManifest.schemaVersion == 1)
                {
                    // Any platform other than iOS or Android uses the PC release.
                    ClientUpdateRelease clientUpdateRelease = IsIos ? clientUpdateManifest.IosRelease : (Application.platform == RuntimePlatform.Android ? clientUpdateManifest.android : clientUpdateManifest.PcRelease);
                    if (ClientUpdateValidator.IsValidRelease(clientUpdateRelease, 389, IsIos) == true)
                    {
                        pendingRelease = clientUpdateRelease;
                    }
                }
            }
            // Reached on every path that does not throw, including a rejected or missing manifest.
            checkRunning = false;
        }
    }
    #endregion
    #region Dialog và cài đặt

    private static void ShowUpdatePrompt()
    {
        if (pendingRelease == null || updating == true)
        {
            return;
        }
        // Marked as shown, so a release that is not mandatory is offered only once; a mandatory
        // one is offered again on each eligible StartUpdateCheck call.
        promptShown = true;
        GameMain.ShowConfirm("Đã có phiên bản " + pendingRelease.version + ". Hãy cập nhật để nhận thay đổi mới." + (string.IsNullOrWhiteSpace(pendingRelease.notes) ? "" : "\n" + pendingRelease.notes) + (IsMandatory ? "\nCần cập nhật trước khi đăng nhập." : ""), new MenuButton("Cập nhật", instance, 1, null), new MenuButton(IsMandatory ? "Thoát" : "Để sau", instance, 2, null));
    }

    public void perform(int action, object data)
    {
        if (action == 1)
        {
            // In the editor, the press only shows a message and nothing is downloaded.
            if (Application.isEditor)
            {
                GameMain.ShowMessage("Unity chỉ kiểm tra thông báo. Cài cập nhật chạy trên bản game đã build.");
                return;
            }
            if (IsIos == true)
            {
                // iOS opens the release URL and leaves installing to the system.
                Application.OpenURL(pendingRelease.url);
                GameMain.ClearDialog();
                return;
            }
            // Other platforms get a message; a second press while a download runs is ignored
            // without one.
            if ((Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.Android) || updating == true)
            {
                if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.Android)
                {
                    GameMain.ShowMessage("Bản cập nhật này hỗ trợ Windows và Android.");
                }
                return;
            }
            // Set before the coroutine starts, so a second press in the same frame is already
            // blocked.
            updating = true;
            cancelRequested = false;
            Platform.main.StartCoroutine(RunSafely(DownloadUpdate(), false));
            return;
        }
        if (action == 2)
        {
            GameMain.ClearDialog();
            // Declining a mandatory update quits the game.
            if (IsMandatory == true)
            {
                Application.Quit();
            }
            return;
        }
        if (action == 3)
        {
            // Only raises the flag; DownloadUpdate's loop checks it on its next frame and aborts
            // the request.
            cancelRequested = true;
        }
        else if (action == 4)
        {
            InstallApk();
        }
    }

    private static void ShowProgress(string text, bool cancellable)
    {
        // Reuses the shared message box; the cancel button, which sends action 3, appears only
        // when cancellable is true.
        GameMain.MessageBox.Setup(text, null, null, cancellable == true ? new MenuButton("Hủy", instance, 3, null) : null);
        GameMain.ActiveDialog = GameMain.MessageBox;
    }

    private static void FailUpdate(string message)
    {
        updating = false;
        GameMain.ShowMessage(message);
    }

    private static IEnumerator DownloadUpdate()
    {
        // Files go under the temporary cache. Android saves an .apk, other platforms a .zip, and a
        // leftover partial file is deleted first.
        string cacheDir = Path.Combine(Application.temporaryCachePath, "ptdc-updates");
        Directory.CreateDirectory(cacheDir);
        string downloadPath = Path.Combine(cacheDir, Application.platform == RuntimePlatform.Android ? "update.apk" : "update.zip");
        string partialPath = downloadPath + ".part";
        if (File.Exists(partialPath) == true)
        {
            File.Delete(partialPath);
        }
        bool moved = false;
        try
        {
            using (UnityWebRequest unityWebRequest = UnityWebRequest.Get(pendingRelease.url))
            {
                // Streams to disk rather than memory; an aborted request removes the partial file.
                unityWebRequest.downloadHandler = new DownloadHandlerFile(partialPath)
                {
                    removeFileOnAbort = true
                };
                unityWebRequest.timeout = 180;
                unityWebRequest.SendWebRequest();
                ulong lastBytes = 0uL;
                float lastChangedAt = Time.realtimeSinceStartup;
                while (true)
                {
                    if (unityWebRequest.isDone == true)
                    {
                        break;
                    }
                    if (unityWebRequest.downloadedBytes != lastBytes)
                    {
                        lastBytes = unityWebRequest.downloadedBytes;
                        lastChangedAt = Time.realtimeSinceStartup;
                    }
                    // Aborts on cancel, on more bytes than the manifest size, or when no new bytes
                    // arrive for 45 seconds.
                    if (cancelRequested == true || lastBytes > (ulong)pendingRelease.size || Time.realtimeSinceStartup - lastChangedAt > 45f)
                    {
                        unityWebRequest.Abort();
                        break;
                    }
                    if (Time.realtimeSinceStartup - lastProgressAt > 0.2f)
                    {
                        lastProgressAt = Time.realtimeSinceStartup;
                        // For example, 31457280 of 62914560 bytes shows 50% and "30.0 / 60.0 MB";
                        // the percentage is capped at 100.
                        ShowProgress("Đang tải cập nhật " + Math.Min(100, (int)(lastBytes * 100 / (ulong)pendingRelease.size)) + "%\n" + ((float)lastBytes / 1048576f).ToString("0.0") + " / " + (pendingRelease.size / 1048576f).ToString("0.0") + " MB", true);
                    }
                    yield return null;
                }
                // A cancel closes the dialog with no error message.
                if (cancelRequested == true)
                {
                    updating = false;
                    GameMain.ClearDialog();
                    yield break;
                }
                // The file must be exactly the manifest size and the request URL must pass the
                // HTTPS check.
                if (unityWebRequest.result != UnityWebRequest.Result.Success || (long)unityWebRequest.downloadedBytes != pendingRelease.size || ClientUpdateValidator.IsValidHttpsUrl(unityWebRequest.url) == false)
                {
                    FailUpdate("Tải cập nhật thất bại. Hãy thử lại sau.");
                    yield break;
                }
            }
            ShowProgress("", false);
            // The hash check runs on a worker thread and is polled once per frame so the game
            // keeps drawing.
            Task<bool> verification = Task.Run(() => ClientUpdateValidator.VerifyDownload(partialPath, pendingRelease));
            while (verification.IsCompleted == false)
            {
                yield return null;
            }
            // An exception in the check counts as a mismatch.
            if (verification.IsFaulted || verification.Result == false)
            {
                FailUpdate("File cập nhật không đúng mã kiểm tra. Bản cũ được giữ nguyên.");
                yield break;
            }
            if (File.Exists(downloadPath) == true)
            {
                File.Delete(downloadPath);
            }
            File.Move(partialPath, downloadPath);
            // Stops the finally block from deleting the file after it has been renamed.
            moved = true;
            packagePath = downloadPath;
            // Cleared before the handoff, so an error in the installer step cannot leave updating
            // set.
            updating = false;
            if (Application.platform == RuntimePlatform.Android)
            {
                InstallApk();
            }
            else
            {
                LaunchWindowsInstaller(cacheDir);
            }
        }
        finally
        {
            // On any early exit, including cancel, failure or exception, the partial file is
            // removed.
            if (moved == false && File.Exists(partialPath) == true)
            {
                File.Delete(partialPath);
            }
        }
    }

    private static void InstallApk()
    {
        // Goes through FailUpdate, which clears updating and shows the message.
        FailUpdate("Cài APK chỉ hoạt động trên thiết bị Android.");
        return;
    }

    /// <summary>
    /// Throws IOException on any problem; the exception reaches RunSafely through DownloadUpdate,
    /// and RunSafely calls FailUpdate.
    /// </summary>
    private static void LaunchWindowsInstaller(string workDir)
    {
        TextAsset textAsset = AssetLoader.Load<TextAsset>("PtdcUpdate/ApplyUpdate");
        if (textAsset == null)
        {
            throw new IOException("Missing updater");
        }
        string scriptPath = Path.Combine(workDir, "ApplyUpdate.ps1");
        string jobPath = Path.Combine(workDir, "job.json");
        // The script is written with a byte order mark so Windows PowerShell reads it as UTF-8;
        // job.json is written without one.
        File.WriteAllText(scriptPath, textAsset.text, new UTF8Encoding(true));
        string fileName = Process.GetCurrentProcess().MainModule.FileName;
        // Refuses to run unless the current process's file has the expected executable name.
        if (string.Equals(Path.GetFileName(fileName), "PhaoThuDaiChien.exe", StringComparison.OrdinalIgnoreCase) == false)
        {
            throw new IOException("Unexpected game executable");
        }
        // Gives the script the game's process id, its install directory, the verified package path
        // and the expected hash.
        WindowsJob windowsJob = new WindowsJob
        {
            pid = Process.GetCurrentProcess().Id,
            installDir = Path.GetDirectoryName(fileName),
            package = packagePath,
            Sha256Hash = pendingRelease.sha256,
            executable = "PhaoThuDaiChien.exe"
        };
        File.WriteAllText(jobPath, JsonUtility.ToJson(windowsJob), new UTF8Encoding(false));
        ProcessStartInfo processStartInfo = new ProcessStartInfo();
        // Uses Windows PowerShell from the system folder instead of resolving it from PATH.
        processStartInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell/v1.0/powershell.exe");
        // The Bypass execution policy applies to this run only; both paths are quoted so spaces
        // survive.
        processStartInfo.Arguments = "-NoProfile -ExecutionPolicy Bypass -File \"" + scriptPath + "\" -JobFile \"" + jobPath + "\"";
        processStartInfo.UseShellExecute = false;
        processStartInfo.CreateNoWindow = true;
        processStartInfo.WorkingDirectory = workDir;
        if (Process.Start(processStartInfo) == null)
        {
            throw new IOException("Updater did not start");
        }
        // Quits only after the script process has started.
        Application.Quit();
    }
    #endregion
}
