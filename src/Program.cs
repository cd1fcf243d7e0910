using System;

/// <summary>
/// The main class of this game.
/// </summary>
internal static class Program
{
    public static int argCount = -2;
    public static bool fullscreenFlag = false,
        frameTimerFlag = false,
        offlineFlag = false,
        smallWindowFlag = false;

    private static void Main(string[] args)
    {
        argCount = args.Length;
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "-fullscreen")
                fullscreenFlag = true;
            else if (args[i] == "-gamepad")
                frameTimerFlag = true;
            else if (args[i] == "-keyboard")
                offlineFlag = true;
            else if (args[i] == "-no-camera-controls")
                TitleScreen.freeCamera = true;
            else if (args[i] == "-touch")
                smallWindowFlag = true;
            else if (args[i] == "-unlimit-freecam")
                TitleScreen.introDuration += 15d;

        // Any exception left unhandled by the game loop is shown in a text window with its message
        // and stack trace.
        try
        {
            // Not disposed: MonoGame's OpenGL entry points do not outlive a disposed Game, and the
            // crash report below is a second one.
            GameHost game = new GameHost();
            game.Run();
        }
        catch (Exception exception)
        {
            using (TextGame report = new TextGame("Crash report:" + Environment.NewLine + exception.Message + Environment.NewLine + exception.StackTrace))
                report.Run();
        }
    }
}
