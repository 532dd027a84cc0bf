/*
 * Repeatedly captures a fixed screen rectangle, scales it down, and writes a window of it to a
 * text file as one character per pixel. Main runs the endless frame loop. Grab supplies the
 * full-size bitmap and ResizeBitmap shrinks it. getNearestColor then maps each sampled pixel onto
 * one of sixteen palette entries, whose labels form the text. Each frame fully overwrites the same
 * file before a short sleep.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Collections.Generic;
namespace desktoptocc
{
    /// <summary>
    /// Pairs a single-character label, which is what gets written out, with the RGB value it stands
    /// for.
    /// </summary>
    class NamedColor
    {
        public string name;
        public Color color;

        public NamedColor(string name, Color color)
        {
            this.name = name;
            this.color = color;
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            int tickCount = 0;

            List<NamedColor> colors = new List<NamedColor>();
            colors.Add(new NamedColor("0", Color.FromArgb(240, 240, 240)));
            colors.Add(new NamedColor("1", Color.FromArgb(242, 178, 51)));
            colors.Add(new NamedColor("2", Color.FromArgb(229, 127, 216)));
            colors.Add(new NamedColor("3", Color.FromArgb(153, 178, 242)));
            colors.Add(new NamedColor("4", Color.FromArgb(222, 222, 108)));
            colors.Add(new NamedColor("5", Color.FromArgb(127, 204, 25)));
            colors.Add(new NamedColor("6", Color.FromArgb(242, 178, 204)));
            colors.Add(new NamedColor("7", Color.FromArgb(76, 76, 76)));
            colors.Add(new NamedColor("8", Color.FromArgb(153, 153, 153)));
            colors.Add(new NamedColor("9", Color.FromArgb(76, 153, 178)));
            colors.Add(new NamedColor("a", Color.FromArgb(178, 102, 229)));
            colors.Add(new NamedColor("b", Color.FromArgb(51, 102, 204)));
            colors.Add(new NamedColor("c", Color.FromArgb(127, 102, 76)));
            colors.Add(new NamedColor("d", Color.FromArgb(87, 166, 78)));
            colors.Add(new NamedColor("e", Color.FromArgb(204, 76, 76)));
            colors.Add(new NamedColor("f", Color.FromArgb(17, 17, 17)));
            
            int monX = 0;
            int monY = 0;
            int monW = 1920;
            int monH = 1080;

            // Target size of the scaled image; if either is zero or less, scaling is skipped and
            // sampling reads the full capture directly.
            int imgWidth = 328;
            int imgHeight = 162;

            // The sampled window is columns 164–327 and rows 0–80, the right half of the top half
            // of a 328x162 image; startX+pixelsX and startY+pixelsY must stay within the image or
            // GetPixel throws.
            int pixelsX = 164;
            int startX = 164;

            int pixelsY = 81;
            int startY = 0;
            
            int sleepMs = 16;

            string path = "./frame.txt";

            while (true)
            {
                // Screenshot
                Bitmap screenshot = Grab(monX, monY, monW, monH);
                // Holds the original capture so it can still be disposed after screenshot is
                // reassigned to the scaled copy.
                Bitmap capture = screenshot;

                if (imgWidth > 0 && imgHeight > 0)
                {
                    // The resize allocates a second bitmap every frame; both are disposed once
                    // the frame is written.
                    screenshot = ResizeBitmap(screenshot, new Size(imgWidth, imgHeight));
                }

                string newcontent = "";
                // The title shows the frame counter, which cycles 0–20 because it is reset below.
                Console.Title = tickCount.ToString();

                // A newline goes before every row except the first, so the text has pixelsY lines
                // of pixelsX characters and no trailing newline.
                int lastY = 0;
                for (int y = 0; y < pixelsY; ++y)
                {
                    if (lastY != y)
                    {
                        newcontent += "\n";
                        lastY = y;
                    }
                    for (int x = 0; x < pixelsX; ++x)
                    {
                        Color pixel = screenshot.GetPixel(startX + x, startY + y);
                        NamedColor best = getNearestColor(pixel, colors);
                        newcontent += best.name;
                    }
                }
                
                // The file is replaced wholesale each frame, so a reader only ever sees the latest
                // frame.
                File.WriteAllText(path, newcontent);
                screenshot.Dispose();
                capture.Dispose();
                if (sleepMs > 0) System.Threading.Thread.Sleep(sleepMs);

                tickCount++;

                // Every 21 frames a forced collection runs.
                if (tickCount > 20)
                {
                    tickCount = 0;
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Copies the screen rectangle at (x, y) of size w by h into a new bitmap that the caller
        /// must dispose.
        /// </summary>
        internal static Bitmap Grab(int x, int y, int w, int h)
        {
            Bitmap bitmap = new Bitmap(w, h);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(x, y, 0, 0, bitmap.Size);
            }
            return bitmap;
        }

        /// <summary>
        /// On any exception it returns the input bitmap itself, so the caller may get back the same
        /// instance.
        /// </summary>
        internal static Bitmap ResizeBitmap(Bitmap imgToResize, Size size)
        {
            try
            {
                Bitmap b = new Bitmap(size.Width, size.Height);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                    g.DrawImage(imgToResize, 0, 0, size.Width, size.Height);
                }
                return b;
            }
            catch
            {
                Console.WriteLine("Bitmap could not be resized");
                return imgToResize;
            }
        }

        /// <summary>
        /// Uses squared RGB distance, ignoring alpha; the strict &lt; keeps the earlier entry on
        /// ties. For example, pixel (250,180,50) against "1" (242,178,51) gives 64+4+1 = 69.
        /// </summary>
        internal static NamedColor getNearestColor(Color needle, List<NamedColor> colors)
        {
            // This placeholder is returned only when the list is empty.
            NamedColor best = new NamedColor("TEMP", Color.Transparent);
            double error;
            double best_error = double.MaxValue;
            foreach (NamedColor col in colors)
            {
                error = Math.Pow(needle.R - col.color.R, 2) + Math.Pow(needle.G - col.color.G, 2) + Math.Pow(needle.B - col.color.B, 2);
                if (error < best_error)
                {
                    best_error = error;
                    best = col;
                }
            }
            return best;
        }
    }
}
