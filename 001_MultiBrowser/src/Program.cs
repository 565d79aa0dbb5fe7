using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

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
                // switch is passed. Each argument is quoted, so one with spaces stays one, and the
                // backslashes at its end are doubled, so they do not escape the closing quote.
                StartInfo =
                {
                    FileName = "RalmeNex.exe",
                    Arguments = string.Join(" ", args.Select(arg => "\"" + Regex.Replace(arg, @"\\+$", "$0$0") + "\"")) + " -multibrowser"
                }
            }.Start();
        }
    }
}
