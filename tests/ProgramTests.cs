/*
 * Tests the screen-to-text program end to end and two of its helpers. The first test paints a
 * known two-colour layout on screen. It then runs the built assembly under mono in a fresh temp
 * directory and polls the frame.txt written there until it matches or 20 seconds pass. The other
 * tests call getNearestColor and ResizeBitmap directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace desktoptocc
{
    public class ProgramTests
    {
        [Fact]
        public void StreamsTopRightQuarterOfScreenToFrameFile()
        {
            // Palette "e" fills the top-right quarter of the screen, palette "5" the rest.
            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(0, 0, 1920, 1080);
            form.BackColor = Color.FromArgb(127, 204, 25);
            Panel quarter = new Panel();
            quarter.Bounds = new Rectangle(960, 0, 960, 540);
            quarter.BackColor = Color.FromArgb(204, 76, 76);
            form.Controls.Add(quarter);
            form.Show();

            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string frame = Path.Combine(dir, "frame.txt");
            // The expected frame is 81 newline-joined rows of 164 'e' characters, so only the
            // panel's colour may appear.
            string expected = string.Join("\n", Enumerable.Repeat(new string('e', 164), 81));
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"");
            start.UseShellExecute = false;
            start.WorkingDirectory = dir;
            Process process = Process.Start(start);
            string content = null;
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // After 20 seconds the last content read, possibly still null, goes to the
                // assertion.
                while (content != expected && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    // Pumps messages so the form stays painted while this thread sleeps.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                    try
                    {
                        // A missing or in-use file throws IOException, which is ignored until the
                        // next pass.
                        content = File.ReadAllText(frame);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            finally
            {
                // Runs even on timeout so the child process and window do not outlive the test.
                process.Kill();
                form.Close();
            }
            Assert.Equal(expected, content);
        }

        [Fact]
        public void NearestColorWinsAndEarlierEntryWinsTie()
        {
            NamedColor dark = new NamedColor("f", Color.FromArgb(0, 0, 0));
            NamedColor light = new NamedColor("0", Color.FromArgb(200, 200, 200));
            List<NamedColor> colors = new List<NamedColor> { dark, light };

            // Gray 150 is 50 per channel from light but 150 from dark. Gray 100 is 100 from both,
            // so the tie goes to the first entry, dark.
            Assert.Same(light, Program.getNearestColor(Color.FromArgb(150, 150, 150), colors));
            Assert.Same(dark, Program.getNearestColor(Color.FromArgb(100, 100, 100), colors));
            colors.Reverse();
            // Reversed, light comes first and wins the same tie.
            Assert.Same(light, Program.getNearestColor(Color.FromArgb(100, 100, 100), colors));
        }

        [Fact]
        public void ResizeBitmapGivesRequestedSizeOrOriginalOnFailure()
        {
            Bitmap original = new Bitmap(1920, 1080);

            Assert.Equal(new Size(328, 162), Program.ResizeBitmap(original, new Size(328, 162)).Size);
            // A zero size yields the same instance, not a new bitmap.
            Assert.Same(original, Program.ResizeBitmap(original, new Size(0, 0)));
        }
    }
}
