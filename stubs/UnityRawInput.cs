// Stand-in for UnityRawInput (a Windows keyboard hook): not the library; the host starts the hook
// when it loads the scene, and KeyInputScript stops it on quit.
namespace UnityRawInput {
  public static class RawKeyInput {
    public static bool IsRunning { get; private set; }

    public static void Start() { IsRunning = true; }
    public static void Stop() { IsRunning = false; }
  }
}
