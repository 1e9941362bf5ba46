/*
 * Provides two file utilities: placeholder substitution in a list of text lines, and running a
 * named script from the binaries folder while waiting for it to exit.
 */
using System.Diagnostics;

namespace AlreBex.Service.Helpers
{
    public static class FileHelper
    {
        public static void ReplaceLiquidPlaceholders(List<string> usefulLines, Dictionary<string, string> placeholdersToValue)
        {
            // Iterate through the lines and replace placeholders dynamically
            for (int i = 0; i < usefulLines.Count; i++)
            {
                // Replace all placeholders found in the line
                foreach (var pair in placeholdersToValue)
                {
                    // Each pair replaces its @key@ tokens, so key order with value Body turns
                    // WHERE @order@ into WHERE Body. Pairs apply in dictionary order, so a value
                    // that contains another @key@ token may be replaced again by a later pair.
                    usefulLines[i] = usefulLines[i].Replace($"@{pair.Key}@", pair.Value);
                }
            }
        }

        public static async Task RunFileAsync(string command, List<string> parameters)
        {
            string scriptPath = Path.Combine(CONFIGURATIONS.BINARIES_PATH, command);

            // A missing script is logged, and the method returns without throwing or running
            // anything.
            if (!Path.Exists(scriptPath))
            {
                Console.WriteLine("Error: failed to find file: " + scriptPath);
                return;
            }

            // Create a new process
            using Process process = new();

            // Determine the OS and set up the command accordingly
            if (OperatingSystem.IsWindows())
            {
                process.StartInfo.FileName = scriptPath;
            }
            else if (OperatingSystem.IsLinux())
            {
                // On Linux the script runs through bash, after chmod +x has finished. On a system
                // other than Windows or Linux, no FileName is set before Start.
                process.StartInfo.FileName = "bash";
                process.StartInfo.ArgumentList.Add(scriptPath);
                // Set the file permissions to make it executable on Linux
                var chmodStartInfo = new ProcessStartInfo("chmod");
                chmodStartInfo.ArgumentList.Add("+x");
                chmodStartInfo.ArgumentList.Add(scriptPath);
                using var chmod = Process.Start(chmodStartInfo)!;
                await chmod.WaitForExitAsync();
            }

            // Pass parameters as arguments if any are provided
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    // Double quotes are removed from each argument, and a null argument is passed
                    // as empty text.
                    process.StartInfo.ArgumentList.Add(parameter?.Replace("\"", string.Empty) ?? string.Empty);
                }
            }

            // Let standard output and error go to the console
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.RedirectStandardError = false;

            // Start the process
            process.Start();

            // Wait for the process to finish
            await process.WaitForExitAsync();
        }
    }
}
