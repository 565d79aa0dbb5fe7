using System.Diagnostics;

namespace MultiBrowser
{
    class Program
    {
        static void Main(string[] args)
        {
            // The child process is started without waiting, so this launcher exits immediately.
            new Process
            {
                // The switch always follows the forwarded arguments; with no arguments, only the
                // switch is passed.
                StartInfo =
                {
                    FileName = "RalmeNex.exe",
                    Arguments = string.Join(" ", args) + " -multibrowser"
                }
            }.Start();
        }
    }
}
