/*
 * Checks the ImageManage drawing helpers against real GDI+ output: each test writes solid-colour
 * JPEGs or a PNG into its own temporary folder, calls one helper, then reloads the written file
 * and checks its size and a few chosen pixels. Pixels are compared through Near because JPEG
 * shifts colours, and files are reloaded through Load so that no test keeps a handle on an output
 * it later overwrites or reopens.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace imagesize.Tests
{
    public class ImageManageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder named
        /// from a new GUID; nothing here deletes it afterwards.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "imagesize-" + Guid.NewGuid().ToString("N"));

        public ImageManageTests() { Directory.CreateDirectory(dir); }

        string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Image.FromFile keeps the file open until the image is disposed, so the picture is copied
        /// into a new Bitmap and the loaded image is disposed at once, which leaves the file free
        /// to be overwritten later.
        /// </summary>
        static Bitmap Load(string file)
        {
            using (Image img = Image.FromFile(file)) return new Bitmap(img);
        }

        // JPEG blurs colours a little, so a pixel is compared with a tolerance.
        static void Near(Color expected, Color actual)
        {
            // Each channel may differ by up to 39; a wrong colour, such as white where red is
            // expected, differs by 255 in at least one channel and fails.
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40,
                "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void GetPicThumbnailPadsOrReturnsTheScaledSize()
        {
            // A 1200x800 red source scaled into a 400x400 box is 400 by 266.67 high, so the padded
            // output must be exactly 400x400, white at row 20 above the picture and red in the
            // middle.
            string src = Write("src.jpg", JobTests.Jpeg(1200, 800, Color.Red));
            Assert.True(ImageManage.GetPicThumbnail(src, Path.Combine(dir, "box.jpg"), 400, 400, 90));
            using (Bitmap box = Load(Path.Combine(dir, "box.jpg")))
            {
                Assert.Equal(new Size(400, 400), box.Size);
                Near(Color.White, box.GetPixel(200, 20));
                Near(Color.Red, box.GetPixel(200, 200));
            }
            // With the extra true argument no padding is added, and the output keeps the scaled
            // 400x266 size.
            Assert.True(ImageManage.GetPicThumbnail(src, Path.Combine(dir, "min.jpg"), 400, 400, 90, true));
            using (Bitmap min = Load(Path.Combine(dir, "min.jpg")))
                Assert.Equal(new Size(400, 266), min.Size);
            // Saving into a folder that does not exist must make the call return false rather than
            // throw.
            Assert.False(ImageManage.GetPicThumbnail(src, Path.Combine(dir, "no", "such.jpg"), 400, 400, 90));
        }

        [Fact]
        public void CombinImagePutsTheSmallImageAtTheCornerOrAtItsPosition()
        {
            // The small image's left half is transparent, so the black block shows there.
            string small = Path.Combine(dir, "small.png");
            // The 40x30 PNG keeps its alpha channel, so x 0 to 19 stay fully transparent and x 20
            // to 39 are solid red.
            using (var bmp = new Bitmap(40, 30, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.FillRectangle(Brushes.Red, 20, 0, 20, 30);
                }
                bmp.Save(small, ImageFormat.Png);
            }
            string back = Write("back.jpg", JobTests.Jpeg(200, 150, Color.Blue));
            string saved = Path.Combine(dir, "corner.jpg");
            // At row 125 the checks below expect x 155 on the transparent half, x 180 on the red
            // half and x 140 to the left of the small image, while row 145 lies below it.
            Assert.True(ImageManage.CombinImage(back, small, saved, 100, 10));
            // An unwritable path with the same inputs returns false, and the output saved just
            // before stays in place for the checks that follow.
            Assert.False(ImageManage.CombinImage(back, small, Path.Combine(dir, "no", "such.jpg"), 100, 10));
            using (Bitmap corner = Load(saved))
            {
                Assert.Equal(new Size(200, 150), corner.Size);
                Near(Color.Black, corner.GetPixel(155, 125));
                Near(Color.Red, corner.GetPixel(180, 125));
                Near(Color.Blue, corner.GetPixel(140, 125));
                Near(Color.Blue, corner.GetPixel(180, 145));
            }

            string placed = Path.Combine(dir, "placed.jpg");
            // This overload takes Image objects and a position, so the small image covers x 20 to
            // 59 and y 30 to 59: (25,45) shows blue through the transparent half, (50,45) is red
            // and (70,45) is past its right edge.
            ImageManage.CombinImage(Image.FromFile(back), Image.FromFile(small), placed, 100, 20, 30);
            using (Bitmap at = Load(placed))
            {
                Near(Color.Blue, at.GetPixel(25, 45));
                Near(Color.Red, at.GetPixel(50, 45));
                Near(Color.Blue, at.GetPixel(70, 45));
            }
        }

        [Fact]
        public void DrawStringWordAlignsRight()
        {
            using (var bmp = new Bitmap(400, 60))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // With align: 2 the text must end up against the right edge: the scan counts dark
                // pixels and requires none in x 0 to 199 and some in x 200 to 399.
                int width = ImageManage.DrawStringWord(g, 0, 0, "Hello", 400, 60, 20, Color.Black, align: 2);
                Assert.True(width > 0);
                int left = 0, right = 0;
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).R < 128) { if (x < 200) left++; else right++; }
                Assert.Equal(0, left);
                Assert.True(right > 0);
            }
        }

        [Fact]
        public void ZoomAutoFitsTheTargetAndWatermarksAnImageInsideIt()
        {
            string outFile = Path.Combine(dir, "out", "z.jpg");
            // A 1000x500 source in a 300x300 target is bound by width: 300/1000 gives 300x150.
            ImageManage.ZoomAuto(Write("wide.jpg", JobTests.Jpeg(1000, 500, Color.Red)), outFile, 300, 300, "", "");
            using (Bitmap z = Load(outFile)) Assert.Equal(new Size(300, 150), z.Size);
            // 500x400 into 600x300 is bound by height: 300/400 = 0.75 gives 375x300.
            ImageManage.ZoomAuto(Write("tall.jpg", JobTests.Jpeg(500, 400, Color.Red)), outFile, 600, 300, "", "");
            using (Bitmap z = Load(outFile)) Assert.Equal(new Size(375, 300), z.Size);
            // 400x300 into 300x100 is bound by height: 100/300 scales the width to 133.3, which
            // comes out as 133.
            ImageManage.ZoomAuto(Write("high.jpg", JobTests.Jpeg(400, 300, Color.Red)), outFile, 300, 100, "", "");
            using (Bitmap z = Load(outFile)) Assert.Equal(new Size(133, 100), z.Size);
            // 150x200 into 100x300 is bound by width: 100/150 scales the height to 133.3, which
            // comes out as 133.
            ImageManage.ZoomAuto(Write("portrait.jpg", JobTests.Jpeg(150, 200, Color.Red)), outFile, 100, 300, "", "");
            using (Bitmap z = Load(outFile)) Assert.Equal(new Size(100, 133), z.Size);
            // The source is released once the call returns.
            File.Open(Path.Combine(dir, "portrait.jpg"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // A 20x10 blue JPEG is passed as the last argument, for a 200x100 white source that
            // already fits the 300x300 target.
            string mark = Write("mark.jpg", JobTests.Jpeg(20, 10, Color.Blue));
            ImageManage.ZoomAuto(Write("inside.jpg", JobTests.Jpeg(200, 100, Color.White)), outFile, 300, 300, "", mark);
            using (Bitmap z = Load(outFile))
            {
                // A source smaller than the target is not enlarged, so the output stays 200x100.
                Assert.Equal(new Size(200, 100), z.Size);
                // libgdiplus does not blend the half-transparent watermark as GDI+ does, so only
                // its blue at the corner is checked.
                Color c = z.GetPixel(190, 95);
                Assert.True(c.B > c.R + 60 && c.B > c.G + 60, "no watermark at the corner: " + c);
                // At x 170, outside a 20-pixel-wide mark in the corner, the picture must still be
                // white.
                Near(Color.White, z.GetPixel(170, 95));
            }
            // Opening the source with FileShare.None fails if ZoomAuto still holds it, here after
            // a run that drew a watermark.
            File.Open(Path.Combine(dir, "inside.jpg"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
