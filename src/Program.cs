/*
 * Launches a server and a client application that sit beside this program, then ties the server's
 * lifetime to the client's. Both executables are found from the launcher's own folder and checked
 * before anything starts. The server starts first, and the client follows after a fixed pause.
 * Output and error lines from both processes are echoed to this console. When the client exits, or
 * anything throws, the server is killed, and each run's progress is appended to a plain-text log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

class Program
{
    static async Task Main(string[] args)
    {
        // BaseDirectory is the folder holding the launcher itself, so both paths resolve the same
        // whatever the working directory is.
        string launcherDirectory = AppDomain.CurrentDomain.BaseDirectory;
        string serverPath = Path.GetFullPath(Path.Combine(launcherDirectory, "server", "PureVoting_Server.exe"));
        string applicationPath = Path.GetFullPath(Path.Combine(launcherDirectory, "application", "purevote.exe"));

        Console.WriteLine("Current Directory: " + launcherDirectory);
        Console.WriteLine("Server Path: " + serverPath);
        Console.WriteLine("Application Path: " + applicationPath);


        // These checks sit before the try, so a missing file ends the run without writing to the
        // log or waiting for a key.
        if (!File.Exists(serverPath))
        {
            Console.WriteLine("Server executable not found at: " + serverPath);
            return;
        }

        if (!File.Exists(applicationPath))
        {
            Console.WriteLine("Application executable not found at: " + applicationPath);
            return;
        }

        // Set once the server runs, so the error path can stop it too.
        Process startedServer = null;
        try
        {
            // The log path is relative, so it lands in the current working directory, which may
            // differ from launcherDirectory.
            File.AppendAllText("purevoting_log.txt", $"Program started at {DateTime.Now}\n");

            // Start the server process
            var serverProcess = new Process();
            serverProcess.StartInfo.FileName = serverPath;
            serverProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; // Hidden window
            serverProcess.StartInfo.RedirectStandardOutput = true;
            serverProcess.StartInfo.RedirectStandardError = true;
            serverProcess.OutputDataReceived += (sender, e) =>
            {
                // At end of stream e.Data is null, which prints an empty line.
                Console.WriteLine(e.Data);
            };
            serverProcess.ErrorDataReceived += (sender, e) =>
            {
                Console.WriteLine(e.Data);
            };
            serverProcess.Start();
            startedServer = serverProcess;
            // Reading can only begin after Start, and must cover both redirected streams.
            serverProcess.BeginOutputReadLine();
            serverProcess.BeginErrorReadLine();

            // Wait a moment for the server to initialize
            await Task.Delay(1000);

            // Start the application process
            var applicationProcess = new Process();
            applicationProcess.StartInfo.FileName = applicationPath;
            applicationProcess.StartInfo.RedirectStandardOutput = true;
            applicationProcess.StartInfo.RedirectStandardError = true;
            applicationProcess.OutputDataReceived += (sender, e) =>
            {
                Console.WriteLine(e.Data);
            };
            applicationProcess.ErrorDataReceived += (sender, e) =>
            {
                Console.WriteLine(e.Data);
            };
            applicationProcess.Start();
            applicationProcess.BeginOutputReadLine();
            applicationProcess.BeginErrorReadLine();

            // Wait for the application to exit
            applicationProcess.WaitForExit();

            // When the application exits, stop the server
            serverProcess.Kill();
            File.AppendAllText("purevoting_log.txt", $"Program ended normally at {DateTime.Now}\n");
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
            Console.WriteLine("Stack Trace: " + ex.StackTrace);

            File.AppendAllText("purevoting_log.txt", $"An error occurred at {DateTime.Now}: {ex.Message}\n{ex.StackTrace}\n");

            // startedServer is still null if the failure came before the server started, so
            // nothing is killed then.
            startedServer?.Kill();

            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
        }

        finally
        {
            // This also runs after the error path, so a failed run logs its error and then this
            // exit line.
            File.AppendAllText("purevoting_log.txt", $"Program exited at {DateTime.Now}\n");
        }


    }
}
