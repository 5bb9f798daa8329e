// The device stand-in (the Android host's part): a console program that starts the app as Android does
// and lets a person use it. It prints the screen after each change and reads one command a line from
// stdin until quit or the end of input (commands: see DeviceScreen).
using System;

namespace AndroidDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var screen = new DeviceScreen();
            try
            {
                StartApp(screen);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app did not start: " + e);
                return 1;
            }
            Show(screen);

            string line;
            while (!screen.IsClosed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    Show(screen);
                    continue;
                }
                screen.Do(line).GetAwaiter().GetResult();
                Show(screen);
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                    break;
            }
            if (!screen.IsClosed)
                screen.Do("quit").GetAwaiter().GetResult();
            return 0;
        }

        /// <summary>
        /// Starts the app's launcher activity.
        /// </summary>
        private static void StartApp(DeviceScreen screen)
        {
            screen.Start(DeviceScreen.LauncherActivityName);
        }

        private static void Show(DeviceScreen screen)
        {
            string message = screen.Message;
            if (message.Length > 0)
                Console.WriteLine("! " + message.Replace("\n", "\n! "));
            Console.Write(screen.Render());
            Console.WriteLine("> ");
        }
    }
}
