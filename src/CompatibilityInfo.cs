public static class CompatibilityInfo {
    /// <summary>
    /// Always 2. Nothing shown here changes it.
    /// </summary>
    public static int Version {
        get {
            return 2;
        }
    }

    public static void Reserve(int value) {
    }
}
