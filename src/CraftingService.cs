/// <summary>
/// Reports a fixed version number, 2; Reserve ignores its argument.
/// </summary>
public static class CraftingService {
    private static Reply preview;
    private static Reply result;
    private static bool pending;
    private static bool executing;
    private static bool awaitingResult;
    /// <summary>
    /// Goes up on each recipe or execute request, on ClearSelection and on a recipe timeout, so a
    /// reply carrying an older number is dropped.
    /// </summary>
    private static int requestCounter;
    /// <summary>
    /// Value of realtimeSinceStartup 15 seconds after the last send; only compared while Pending.
    /// </summary>
    private static float deadline;
    private static int cancelRequestId;
    /// <summary>
    /// Counts downward from 0, so cancel ids are -1, -2, … and stay apart from the positive ids
    /// requestCounter hands out.
    /// </summary>
    private static int cancelCounter;
    private static bool cancelPending;

    public static Reply Preview {
        get {
            return preview;
        }

        private set {
            preview = value;
        }
    }

    public static Reply Result {
        get {
            return result;
        }

        private set {
            result = value;
        }
    }

    public static bool Pending {
        get {
            return pending;
        }

        private set {
            pending = value;
        }
    }

    public static bool Executing {
        get {
            return executing;
        }

        private set {
            executing = value;
        }
    }

    public static bool AwaitingResult {
        get {
            return awaitingResult;
        }

        private set {
            awaitingResult = value;
        }
    }

    public static bool HasResult {
        get {
            return Result != null;
        }
    }

    public static bool Succeeded {
        get {
            return Result != null && Result.success;
        }
    }

    /// <summary>
    /// Forgets any outstanding cancel reply; request flags, Preview, Result and StatusMessage are
    /// left as they are.
    /// </summary>
    public static void Reset() {
        cancelPending = false;
        cancelRequestId = 0;
        WeaponTiers.ResetDefaults();
    }

    /// <summary>
    /// Send failures are not reported here, so the status text and flags stay unchanged; a matching
    /// reply is handled at the start of HandleReply.
    /// </summary>
    public static void CancelQuery() {
        var request = new CancelRequest {
            request = --cancelCounter
        };
        cancelRequestId = request.request;
        cancelPending = true;
        SendRequest(request.WriteCancel, false);
    }

    public static void ClearSelection() {
        // Bumping the counter makes HandleReply ignore any reply still in flight for the old
        // selection.
        requestCounter++;
        Result = null;
        Preview = null;
        StatusMessage = "Chọn trang bị để xem công thức.";
        AwaitingResult = false;
        Executing = false;
        Pending = false;
    }

    /// <summary>
    /// Must be called regularly. A timed-out craft moves to AwaitingResult instead of being
    /// dropped: its id is still current, so a late result can still be accepted, and new requests
    /// are blocked until it arrives.
    /// </summary>
    public static void CheckTimeout() {
        if (!Pending || UnityEngine.Time.realtimeSinceStartup <= deadline) {
            return;
        }
        Pending = false;
        Preview = null;
        if (Executing) {
            Executing = false;
            AwaitingResult = true;
            StatusMessage = "Chưa nhận kết quả. Kiểm tra túi đồ trước khi thử lại.";
            return;
        }
        requestCounter++;
        StatusMessage = "Chưa nhận công thức. Hãy chọn lại trang bị.";
    }

    /// <summary>
    /// The callback fills the payload, and Flush in finally runs whether sending succeeded or
    /// threw. On failure with reportFailure, Pending and Executing are cleared, but AwaitingResult
    /// is left as it was.
    /// </summary>
    private static bool SendRequest(System.Action<ByteWriter> write, bool reportFailure = true) {
        var message = new ColorBlock(-87);
        try {
            write(message.GetWriter());
            ServerMessenger.GetInstance().Link.SendMessage(message);
            return true;
        } catch (System.Exception) {
            if (reportFailure) {
                StatusMessage = "Không gửi được yêu cầu. Kiểm tra kết nối.";
                Executing = false;
                Pending = false;
            }
            return false;
        } finally {
            message.Flush();
        }
    }

    public static void RequestRecipe(int mode, int source, int target, bool protect, bool keepPreview = false) {
        var request = new RecipeRequest {
            mode = mode,
            source = source,
            target = target,
            protect = protect
        };
        // The request object is built first, but nothing is sent while a craft is running or its
        // result is outstanding.
        if (Executing || AwaitingResult) {
            return;
        }
        // keepPreview lets the old preview stay visible while a refreshed one is fetched.
        if (!keepPreview) {
            Preview = null;
        }
        Result = null;
        StatusMessage = "Đang lấy công thức…";
        Pending = true;
        deadline = UnityEngine.Time.realtimeSinceStartup + 15f;
        request.request = requestCounter = requestCounter + 1;
        SendRequest(request.WriteRecipe, true);
    }

    public static void ExecuteCraft() {
        var request = new ExecuteRequest();
        // Only a complete preview with enough materials and a nonce can be executed, and never
        // while another request is pending.
        if (Pending || AwaitingResult || Preview == null || !Preview.enough || string.IsNullOrEmpty(Preview.nonce)) {
            return;
        }
        request.nonce = Preview.nonce;
        Result = null;
        // Clearing Preview means the same nonce can't be sent twice before a new preview arrives.
        Preview = null;
        Executing = true;
        Pending = true;
        deadline = UnityEngine.Time.realtimeSinceStartup + 15f;
        StatusMessage = "Đang thực hiện…";
        request.request = requestCounter = requestCounter + 1;
        SendRequest(request.WriteExecute, true);
    }

    public static void HandleReply(string json) {
        Reply reply;
        try {
            reply = UnityEngine.JsonUtility.FromJson<Reply>(json);
        } catch (System.Exception) {
            return;
        }
        // Cancel replies are matched by cancelRequestId, not requestCounter. Operation 2 applies
        // the carried rules and display, while -1 just ends the wait.
        if (reply != null && reply.request == cancelRequestId && cancelPending && (reply.operation == 2 || reply.operation == -1)) {
            cancelPending = false;
            if (reply.operation == 2) {
                WeaponTiers.TryLoadConfiguration(reply.rules);
                WeaponTiers.TrySetPresentation(reply.display);
            }
            return;
        }
        // Example: requestCounter is 5 and a reply for request 4 arrives late; it is dropped here.
        if (reply == null || reply.request != requestCounter || !Pending && !AwaitingResult) {
            return;
        }
        var expectsResult = Executing || AwaitingResult;
        // A preview (0) is rejected while a craft result is expected, and a result (1) is rejected
        // while only a preview is expected; -1 passes in either state.
        if ((expectsResult && reply.operation == 0) || (!expectsResult && reply.operation == 1)) {
            return;
        }
        if (reply.operation != 0 && reply.operation != 1 && reply.operation != -1) {
            return;
        }
        WeaponTiers.TryLoadConfiguration(reply.rules);
        WeaponTiers.TrySetPresentation(reply.display);
        AwaitingResult = false;
        Executing = false;
        Pending = false;
        if (reply.operation == 0) {
            Preview = reply;
            StatusMessage = reply.enough ? "Đã đủ nguyên liệu." : "Chưa đủ nguyên liệu hoặc vàng.";
            return;
        }
        Preview = null;
        // Operation -1 leaves Result null, which picks the generic failure text below unless the
        // server sent its own message.
        Result = reply.operation == 1 ? reply : null;
        StatusMessage = reply.message ?? (Result == null ? "Không thực hiện được thao tác." : (reply.success ? "Thao tác thành công." : "Thao tác thất bại."));
    }

    /// <summary>
    /// Public, mutable field; it starts with the same text ClearSelection sets.
    /// </summary>
    public static string StatusMessage = "Chọn trang bị để xem công thức.";

    [System.Serializable]
    public class Material {
        public int id;
        public int icon;
        public int need;
        public int have;
        public string name;
        public bool keepOnFailure;
    }

    [System.Serializable]
    public class Stat {
        public string name;
        public long before;
        public long after;
    }

    [System.Serializable]
    public class Reply {
        public int request;
        public int operation;
        public int gold;
        public int chance;
        public int luck;
        public int failureLevel;
        public int source;
        public int target;
        public int mode;
        public int afterId;
        public int afterLevel;
        public bool protection;
        public bool enough;
        public bool success;
        public string nonce;
        public string before;
        public string after;
        public string other;
        public string message;
        public Material[] materials;
        public Stat[] stats;
        public WeaponTiers.Configuration rules;
        public WeaponTiers.Presentation display;
    }

    private sealed class CancelRequest {
        public int request;

        internal void WriteCancel(ByteWriter writer) {
            writer.WriteSByteValue(1);
            writer.WriteInt(request);
            // The byte after the id is 2 here, 0 in WriteRecipe and 1 in WriteExecute, matching
            // the reply operation HandleReply expects for each.
            writer.WriteSByteValue(2);
        }
    }

    private sealed class RecipeRequest {
        public int request;
        public int mode;
        public int source;
        public int target;
        public bool protect;

        internal void WriteRecipe(ByteWriter writer) {
            writer.WriteSByteValue(1);
            writer.WriteInt(request);
            writer.WriteSByteValue(0);
            writer.WriteSByteValue(mode);
            // source and target are written as shorts.
            writer.WriteShortFromInt(source);
            writer.WriteShortFromInt(target);
            writer.WriteBool(protect);
        }
    }

    private sealed class ExecuteRequest {
        public int request;
        public string nonce;

        internal void WriteExecute(ByteWriter writer) {
            writer.WriteSByteValue(1);
            writer.WriteInt(request);
            writer.WriteSByteValue(1);
            writer.WriteUtf8String(nonce);
        }
    }
}
