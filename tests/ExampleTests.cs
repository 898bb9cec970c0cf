/*
 * Starts the example host as a separate mono process and reads the HTML it prints for
 * Default.aspx. It checks the resource heading, one page of combo items from the server and a
 * filter-box width.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CalvaDor.Common.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// Runs the example's host on its page, as the README does, against the server that
        /// .ci/setup starts.
        /// </summary>
        [Fact]
        public void ThePageShowsTheResourceTextAndTheComboPageFromTheServer()
        {
            // The example folder sits under the directory four levels above the test output
            // folder.
            string example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example"));
            ProcessStartInfo start = new ProcessStartInfo("mono", "bin/Example.exe Default.aspx")
            {
                WorkingDirectory = example,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (Process host = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // host.
                string html = host.StandardOutput.ReadToEnd();
                host.WaitForExit();

                Assert.Contains("<h1>Producten zoeken</h1>", html);
                // Product 10 present, Product 11 absent and a message of 1–10 of 30 mark one page
                // of ten items from thirty rows.
                Assert.Contains("<li value=\"10\">Product 10</li>", html);
                Assert.DoesNotContain("Product 11", html);
                Assert.Contains("Items <b>1</b>-<b>10</b> out of <b>30</b>", html);
                Assert.Contains("width:130px", html);
            }
        }
    }
}
