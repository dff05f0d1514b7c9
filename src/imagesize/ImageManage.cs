/*
 * Resizes, overlays and watermarks images with System.Drawing, and saves most results as JPEG. The
 * file-based entry points load images and pass them to Image-based overloads. Three of the merge
 * overloads draw a foreground onto the background's own surface and then hand the background to
 * GetPicThumbnail. GetPicThumbnail fits the image into a box through ChageImgWidthHeight, then
 * looks up the JPEG encoder and a quality parameter, and the saving overload disposes the source
 * it was given. DrawStringWord renders styled text onto a caller's Graphics, and ZoomAuto
 * separately shrinks a file to a bounding box, stamps text and image watermarks, and saves it as
 * JPEG.
 */
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System;
using System.IO;

namespace imagesize
{
    /// <summary>
    /// Every member is static and no field holds state, so calls are independent of each other
    /// apart from the images the caller passes in.
    /// </summary>
    public class ImageManage
    {
        /// <summary>
        ///图片合并宽度
        /// </summary>
        public static int Image_POP_width
        {
            get
            {
                // A constant getter, so every read gives 760 with no other input involved.
                return 760;
            }
        }

        /// <summary>
        /// 合并水印图
        /// </summary>
        /// <param name="fromFileName_back">背景图片</param>
        /// <param name="subFileName">小图片</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="quality">保存图片质量</param>
        /// <param name="position">与小图之间的距离</param>
        /// <returns></returns>
        public static bool CombinImage(string fromFileName_back, string subFileName, string savePath, int quality, int position = 0)
        {
            // Image.FromFile keeps the file locked until the image is disposed. The background is
            // released by the save path below, and the small image is disposed here.
            Image imgBack = System.Drawing.Image.FromFile(fromFileName_back);

            Image img = System.Drawing.Image.FromFile(subFileName);

            // Load failures surface as exceptions, while a failed save returns false.
            bool saved = CombinImage(imgBack, img, savePath, quality, position);
            // The merge only reads from the small image, so it can be released once the merged
            // result has been written.
            img.Dispose();

            return saved;
        }

        /// <summary>
        /// 图形叠加
        /// </summary>
        /// <param name="imgBack">背景图</param>
        /// <param name="img">小图</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="quality">保存图片质量</param>
        /// <param name="position">与小图之前之间的间距</param>
        /// <returns></returns>
        public static bool CombinImage(Image imgBack, Image img, string savePath, int quality, int position = 0)
        {
            // The Graphics draws straight into imgBack, so the caller's background image is
            // changed in place rather than copied.
            Graphics g = Graphics.FromImage(imgBack);
            //单图
            int x = imgBack.Width - img.Width - position;
            // The small image is anchored to the bottom-right corner, inset by position on both
            // axes. For example, a 760x500 back, a 100x40 small image and position 10 give x=650,
            // y=450. The black block filled next covers the same rectangle, so transparent pixels
            // of the small image show black instead of the background.
            int y = imgBack.Height - img.Height - position;
            //-----------底部黑色色块Start--------------------
            g.FillRectangle(System.Drawing.Brushes.Black, x, y, img.Width, img.Height);
            //-----------底部黑色色块End--------------------

            g.DrawImage(img, x, y, img.Width, img.Height);
            g.Dispose();
            // Forces a full collection after every merge, which is costly under load.
            GC.Collect();

            // Height and width are passed in that order, matching the method's (dHeight, dWidth)
            // signature. Keeping the back's own size means no scaling happens, only a JPEG
            // re-encode. This call also disposes imgBack, and returns false if the save fails.
            return GetPicThumbnail(imgBack, savePath, imgBack.Height, imgBack.Width, quality, false);
        }

        /// <summary>
        /// 图形叠加
        /// </summary>
        /// <param name="imgBack">背景图</param>
        /// <param name="img">小图</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="quality">保存图片质量</param>
        /// <param name="startX">小图X位置</param>
        /// <param name="startY">小图Y位置</param>
        /// <returns></returns>
        public static bool CombinImage(Image imgBack, Image img, string savePath, int quality, int startX, int startY)
        {
            // Unlike the position overload, no black block is drawn first, and the small image is
            // placed at its natural size with its top-left at (startX, startY). Parts that fall
            // outside the back are clipped.
            Graphics g = Graphics.FromImage(imgBack);
            g.DrawImage(img, startX, startY, img.Width, img.Height);
            g.Dispose();
            GC.Collect();

            // As in the overload above, the back's own size is passed, so the image is only
            // re-encoded as JPEG, and imgBack is disposed by this call.
            return GetPicThumbnail(imgBack, savePath, imgBack.Height, imgBack.Width, quality, false);
        }

        /// <summary>
        /// 图片合并
        /// </summary>
        /// <param name="imgBack">图片背景</param>
        /// <param name="img">合并前景图</param>
        /// <param name="quality">透明度设置</param>
        /// <param name="startX">起点X</param>
        /// <param name="startY">起点Y</param>
        /// <param name="jpegICIinfo">图片编码器输出属性</param>
        /// <param name="ep">图片编码器</param>
        /// <returns>返回Bitmap对象</returns>
        public static System.Drawing.Bitmap CombinImage(Image imgBack, Image img, int quality, int startX, int startY, ref ImageCodecInfo jpegICIinfo, ref EncoderParameters ep)
        {
            // Instead of saving, this overload returns the resized bitmap and fills jpegICIinfo
            // and ep through ref, so the caller can later save it with those settings.
            Graphics g = Graphics.FromImage(imgBack);
            g.DrawImage(img, startX, startY, img.Width, img.Height);
            g.Dispose();
            GC.Collect();
            // The returned Bitmap is a new canvas redrawn from imgBack. imgBack itself is not
            // disposed here, so the caller owns both images. quality only goes into ep and does
            // not change pixels.
            return GetPicThumbnail(imgBack, imgBack.Height, imgBack.Width, quality, ref jpegICIinfo, ref ep, false);
        }
        /// <summary>
        /// 图片合并
        /// </summary>
        /// <param name="imgBack">图片背景</param>
        /// <param name="img">合并前景图</param>
        /// <param name="startX">起点X</param>
        /// <param name="startY">起点Y</param>
        /// <returns>返回Bitmap对象</returns>
        public static System.Drawing.Image CombinImage(Image imgBack, Image img, int startX, int startY)
        {
            // Draws at (startX, startY) at natural size, with no resizing or encoding.
            Graphics g = Graphics.FromImage(imgBack);
            g.DrawImage(img, startX, startY, img.Width, img.Height);
            g.Dispose();
            GC.Collect();
            // Returns the same object that was passed in, now modified, and not a copy.
            return imgBack;
        }

        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="sFile">原图地址</param>
        /// <param name="dFile">另存为的图片地址</param>
        /// <param name="dHeight">高度</param>
        /// <param name="dWidth">宽度</param>
        /// <param name="quality">输出图片质量</param>
        /// <param name="returnMin">返回最小化的图片，若是原图小于定宽高则按原图输出，不补白处理</param>
        /// <returns></returns>
        public static bool GetPicThumbnail(string sFile, string dFile, int dHeight, int dWidth, int quality, bool returnMin = false)
        {
            // The overload below disposes iSource in its finally block, which releases the source
            // file even when saving fails.
            System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
            return GetPicThumbnail(iSource, dFile, dHeight, dWidth, quality, returnMin);
        }
        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="iSource">原图地址</param>
        /// <param name="dFile">另存为的图片地址</param>
        /// <param name="dHeight">高度</param>
        /// <param name="dWidth">宽度</param>
        /// <param name="quality">输出图片质量</param>
        /// <param name="returnMin">返回最小化的图片，若是原图小于定宽高则按原图输出，不补白处理</param>
        /// <returns></returns>
        public static bool GetPicThumbnail(Image iSource, string dFile, int dHeight, int dWidth, int quality, bool returnMin = false)
        {
            // Read before anything disposes the source. It is used only as the fallback format
            // when no JPEG encoder is found.
            ImageFormat tFormat = iSource.RawFormat;//图片格式
            ImageCodecInfo jpegICIinfo = null;    //输出图片时指定压缩
            EncoderParameters ep = null;          //设置一个EncoderParameters对象数组，其长度为1
            // Produces a new bitmap that is dWidth x dHeight, or the fitted size when returnMin is
            // set, and sets jpegICIinfo and ep through ref.
            System.Drawing.Bitmap outBmp = GetPicThumbnail(iSource, dHeight, dWidth, quality, ref jpegICIinfo, ref ep, returnMin);
            try
            {
                //以下代码为保存图片时，设置压缩质量
                if (jpegICIinfo != null)
                {
                    // The bytes are JPEG at the requested quality whatever extension dFile has.
                    outBmp.Save(dFile, jpegICIinfo, ep); //dFile是压缩后的新路径
                }
                else
                {
                    // Fallback when no encoder matched: the source's original format is used and
                    // quality is ignored.
                    outBmp.Save(dFile, tFormat);
                }

                return true;
            }
            catch
            {
                // Any exception from Save, such as a path that cannot be written, is reported only
                // as false.
                return false;
            }
            finally
            {
                // Both images are released on success and on failure alike, so a caller that
                // passed in its own Image must not use it after this call.
                iSource.Dispose();
                outBmp.Dispose();
            }
        }
        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="iSource">原图地址</param>
        /// <param name="dHeight">高度</param>
        /// <param name="dWidth">宽度</param>
        /// <param name="quality">输出图片质量</param>
        /// <param name="jpegICIinfo">生成图片的格式(Jpeg)</param>
        ///  <param name="ep">指定压缩，保存图片</param>
        /// <returns></returns>
        public static System.Drawing.Bitmap GetPicThumbnail(Image iSource, int dHeight, int dWidth, int quality, ref ImageCodecInfo jpegICIinfo, ref EncoderParameters ep, bool returnMin = false)
        {
            // Resizing happens first. The encoder settings below only prepare a later Save and do
            // not affect this bitmap.
            System.Drawing.Bitmap outBmp = ChageImgWidthHeight(iSource, dHeight, dWidth, returnMin);

            //-------------Start-图片压缩 ---------------
            ep = new EncoderParameters();
            // EncoderParameter for Encoder.Quality takes long values. For JPEG, GDI+ reads quality
            // on a 0 to 100 scale, where higher means less compression.
            long[] longs = new long[1];
            longs[0] = quality;
            EncoderParameter longParameter = new EncoderParameter(Encoder.Quality, longs);
            ep.Param[0] = longParameter;
            //-------------End-图片压缩 ---------------

            try
            {
                //设置压缩的格式
                ImageCodecInfo[] arrImageEncoders = ImageCodecInfo.GetImageEncoders();
                for (int x = 0; x < arrImageEncoders.Length; x++)
                {
                    // The encoder is matched on its FormatDescription text. If none matches,
                    // jpegICIinfo keeps whatever value the caller passed in, which is null from
                    // the saving overload, and that leads to the fallback save.
                    if (arrImageEncoders[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrImageEncoders[x];//设置压缩的格式信息。
                        break;
                    }
                }

                // The bitmap is returned whether or not a JPEG encoder was found.
                return outBmp;
            }
            catch
            {
                // Only an exception while listing encoders gets here, and then the caller receives
                // null instead of the bitmap.
                return null;
            }
        }
        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="iSource">原图地址</param>
        /// <param name="dHeight">高度</param>
        /// <param name="dWidth">宽度</param>
        /// <param name="returnMin">返回最小化的图片，若是原图小于定高宽则按原图输出，不补白处理</param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ChageImgWidthHeight(Image iSource, int dHeight, int dWidth, bool returnMin = false)
        {
            int iheight = 0;
            int iwidth = 0;
            // Fits the source into dWidth x dHeight while keeping its aspect ratio. Sources that
            // already fit keep their own size, so nothing is scaled up.
            System.Drawing.Size size = new System.Drawing.Size(iSource.Width, iSource.Height);
            // Scaling starts when either side is too big, even if the other side is small.
            if (size.Height > dHeight || size.Width > dWidth)
            {
                // Compares aspect ratios by cross-multiplying instead of dividing. A true result
                // means the source is relatively wider than the box, so width is the limit. For
                // example, 1600x900 into 760x760 gives 1600*760 > 900*760, so iwidth=760 and
                // iheight=760*900/1600=427, with integer division dropping the .5.
                if ((size.Width * dHeight) > (size.Height * dWidth))
                {
                    iwidth = dWidth;
                    iheight = (dWidth * size.Height) / size.Width;
                }
                else
                {
                    // Height is the limit here. For example, 600x1200 into 760x760 gives
                    // iheight=760 and iwidth=600*760/1200=380.
                    iheight = dHeight;
                    iwidth = (size.Width * dHeight) / size.Height;
                }
            }
            else
            {
                iwidth = size.Width;
                iheight = size.Height;
            }
            System.Drawing.Bitmap outBmp;
            // Without returnMin the canvas is always exactly dWidth x dHeight, and the fitted
            // image is padded. With returnMin the canvas is just the fitted size.
            if (!returnMin)
                outBmp = new Bitmap(dWidth, dHeight);
            else
                outBmp = new Bitmap(iwidth, iheight);

            Graphics g = Graphics.FromImage(outBmp);

            // White is the padding colour seen around a centred image, and it also shows through
            // any transparent pixels in the source.
            g.Clear(System.Drawing.Color.White);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // Centres the fitted image on the fixed canvas. For example, 760x427 on 760x760 is
            // drawn at (0, (760-427)/2) = (0, 166).
            if (!returnMin)
                g.DrawImage(iSource,
                    new System.Drawing.Rectangle((dWidth - iwidth) / 2, (dHeight - iheight) / 2, iwidth, iheight),
                    0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel
                    );
            else
                g.DrawImage(iSource,
                    new System.Drawing.Rectangle(0, 0, iwidth, iheight),
                    0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel
                    );

            g.Dispose();

            return outBmp;
        }

        /// <summary>
        ///在画布上绘制文字
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="pointX">文字的起始位置X</param>
        /// <param name="pointY">文字的起始位置Y</param>
        /// <param name="word">图片的文字</param>
        /// <param name="textWidth">图片文字区域的宽度</param>
        /// <param name="textHeight">图片文字区域的高度</param>
        /// <param name="fontSize">文字的字体大小</param>
        /// <param name="color">文字的颜色</param>
        /// <param name="Strikeout">文字是否有删除线</param>
        /// <param name="fontTypeName">文字的字体名称</param>
        /// <param name="Italic">文字是否用斜体样式</param>
        /// <param name="Bold">文字是否是粗体</param>
        /// <param name="align">对齐方式</param>
        /// <returns></returns>
        public static int DrawStringWord(Graphics g, int pointX, int pointY, string word, int textWidth, int textHeight, int fontSize, System.Drawing.Color color, bool Strikeout = false, string fontTypeName = "黑体", bool Italic = false, bool Bold = false, int align = 0)
        {
            // Each flag that is set is OR-ed in, so any mix of strikeout, italic and bold can
            // apply at once.
            FontStyle fsytle = FontStyle.Regular;
            if (Strikeout)
                fsytle |= FontStyle.Strikeout;
            if (Italic)
                fsytle |= FontStyle.Italic;
            if (Bold)
                fsytle |= FontStyle.Bold;
            // With no unit given, fontSize is in points. If fontTypeName is not installed, GDI+
            // substitutes another font.
            System.Drawing.Font font = new System.Drawing.Font(fontTypeName, fontSize, fsytle);

            // DrawString with this layout rectangle wraps the text inside it and does not draw
            // beyond it.
            RectangleF rect = new RectangleF(pointX, pointY, textWidth, textHeight);

            Brush bush = new SolidBrush(color);

            // The rendering hint is set on the caller's Graphics and stays set after this method
            // returns.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // Measured with no width limit, so this is the single-line width of the whole text.
            // For long text it can be larger than textWidth even though the drawn text wraps.
            SizeF textSize = g.MeasureString(word, font);

            StringFormat StrFormat = new StringFormat();
            // Only 0, 1 and 2 are recognised. Any other value keeps StringFormat's default
            // alignment, which is Near.
            if (align == 0)
            {
                StrFormat.Alignment = StringAlignment.Near;
            }
            else if (align == 1)
            {
                StrFormat.Alignment = StringAlignment.Center;
            }
            else if (align == 2)
            {
                StrFormat.Alignment = StringAlignment.Far;
            }
            g.DrawString(word, font, bush, rect, StrFormat);
            font.Dispose();
            bush.Dispose();
            StrFormat.Dispose();

            // Convert.ToInt32 rounds to the nearest integer and sends ties to even, so 122.5
            // becomes 122 and 123.5 becomes 124.
            return Convert.ToInt32(textSize.Width);
        }

        /// <summary>
        /// Shrinks a file to fit targetWidth x targetHeight only when it is larger, optionally adds
        /// a text watermark and a half-transparent image watermark, and always writes JPEG to
        /// savePath. An empty string turns off the matching watermark.
        /// </summary>
        public static void ZoomAuto(string fromFileName, string savePath, double targetWidth, double targetHeight, string watermarkText, string watermarkImage)
        {
            FileStream fs = File.OpenRead(fromFileName);
            string dirpath = Path.GetDirectoryName(savePath);
            // Creates the output folder first. A savePath with no directory part gives an empty
            // dirpath, which is the working folder and needs no creating.
            if (dirpath != "" && !Directory.Exists(dirpath)) Directory.CreateDirectory(dirpath);
            // The stream must stay open for the image's lifetime, and it is closed at the end.
            Image fromimg = Image.FromStream(fs, true);


            // Images that already fit are drawn on directly and keep their size. A single
            // oversized side sends the image to the scaling branch.
            if ((fromimg.Width <= targetWidth) && (fromimg.Height <= targetHeight))
            {
                if (watermarkText != "")
                {
                    using (Graphics gWater = Graphics.FromImage(fromimg))
                    {
                        // Text is drawn in white at 10 points, 10 pixels from the top-left corner.
                        Font fontWater = new Font("黑体", 10);
                        Brush bWater = new SolidBrush(Color.White);
                        gWater.DrawString(watermarkText, fontWater, bWater, 10, 10);
                        gWater.Dispose();
                    }
                }
                if (watermarkImage != "")
                {
                    if (File.Exists(watermarkImage))
                    {
                        using (Image wrImage = Image.FromFile(watermarkImage))
                        {
                            // An image watermark larger than the photo in either dimension is
                            // skipped without any error.
                            if (fromimg.Width >= wrImage.Width && fromimg.Height >= wrImage.Height)
                            {
                                Graphics gWater = Graphics.FromImage(fromimg);
                                ImageAttributes imgAttributes = new ImageAttributes();
                                ColorMap colorMap = new ColorMap();
                                // Fully opaque pure green pixels in the watermark are remapped to
                                // fully transparent, so that colour acts as a cut-out key.
                                colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                                colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
                                ColorMap[] remapTable = { colorMap };
                                imgAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                                // This is an identity matrix except that alpha is multiplied by
                                // 0.5, so the watermark is drawn at half its own opacity.
                                float[][] colorMatrixElements = {
                                                                new float[]{1.0f,  0.0f,  0.0f,  0.0f, 0.0f},
                                                                new float[]{0.0f,  1.0f,  0.0f,  0.0f,  0.0f},
                                                                new float[]{0.0f,  0.0f,  1.0f,  0.0f, 0.0f},
                                                                new float[]{0.0f,  0.0f,  0.0f,  0.5f ,0.0f},
                                                                new float[]{0.0f,  0.0f,  0.0f,  0.0f,  1.0f}
                                                                };
                                ColorMatrix wmColorMatrix = new ColorMatrix(colorMatrixElements);
                                imgAttributes.SetColorMatrix(wmColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                                // Draws the watermark flush with the bottom-right corner at its
                                // natural size, applying the green key and the half alpha.
                                gWater.DrawImage(wrImage, new Rectangle(fromimg.Width - wrImage.Width, fromimg.Height - wrImage.Height, wrImage.Width, wrImage.Height), 0, 0, wrImage.Width, wrImage.Height, GraphicsUnit.Pixel, imgAttributes);
                                gWater.Dispose();
                            }
                            wrImage.Dispose();
                        }
                    }
                }
                // Even an unchanged image is re-encoded, so the output is JPEG whatever the input
                // format was.
                fromimg.Save(savePath, ImageFormat.Jpeg);
                fromimg.Dispose();
            }
            else
            {
                double newwidth = fromimg.Width;
                double newheight = fromimg.Height;

                // Landscape or square: fit the height if the image is relatively taller than the
                // target, otherwise fit the width. For example, 1000x500 into 300x300 gives
                // 300x150, and 500x400 into 600x300 gives 375x300.
                if (fromimg.Width > fromimg.Height || fromimg.Width == fromimg.Height)
                {
                    if (fromimg.Width * targetHeight <= fromimg.Height * targetWidth)
                    {
                        newheight = targetHeight;
                        newwidth = fromimg.Width * (targetHeight / fromimg.Height);
                    }
                    else
                    {
                        newwidth = targetWidth;
                        newheight = fromimg.Height * (targetWidth / fromimg.Width);
                    }
                }
                else
                {
                    // Portrait: the same rule, so a portrait that is too wide but not too tall
                    // is fitted to the width.
                    if (fromimg.Width * targetHeight <= fromimg.Height * targetWidth)
                    {
                        newheight = targetHeight;
                        newwidth = fromimg.Width * (targetHeight / fromimg.Height);
                    }
                    else
                    {
                        newwidth = targetWidth;
                        newheight = fromimg.Height * (targetWidth / fromimg.Width);
                    }
                }

                // The sizes are truncated to whole pixels, so 333.33 becomes 333. For example,
                // 1000x600 into 500x500 takes the width branch and gives 500x300.
                Image bitmap = new Bitmap((int)newwidth, (int)newheight);

                Graphics g = Graphics.FromImage(bitmap);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                // The canvas is filled white before drawing, so transparent areas of the source
                // come out white in the JPEG.
                g.Clear(Color.White);
                // The whole source rectangle is scaled into the whole new bitmap, so nothing is
                // cropped and no padding is added.
                g.DrawImage(fromimg, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, fromimg.Width, fromimg.Height), GraphicsUnit.Pixel);

                if (watermarkText != "")
                {
                    using (Graphics gWater = Graphics.FromImage(bitmap))
                    {
                        // The watermark font here differs from the one used in the branch for
                        // images that already fit, so the text can look different depending on
                        // whether the image was scaled.
                        Font fontWater = new Font("宋体", 10);
                        Brush bWater = new SolidBrush(Color.White);
                        gWater.DrawString(watermarkText, fontWater, bWater, 10, 10);
                        gWater.Dispose();
                    }
                }
                if (watermarkImage != "")
                {
                    if (File.Exists(watermarkImage))
                    {
                        using (Image wrImage = Image.FromFile(watermarkImage))
                        {
                            // As in the other branch, the fit test uses the scaled bitmap's size,
                            // so a watermark can be skipped after shrinking even though it would
                            // fit the original.
                            if (bitmap.Width >= wrImage.Width && bitmap.Height >= wrImage.Height)
                            {
                                Graphics gWater = Graphics.FromImage(bitmap);
                                ImageAttributes imgAttributes = new ImageAttributes();
                                ColorMap colorMap = new ColorMap();
                                colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                                colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
                                ColorMap[] remapTable = { colorMap };
                                imgAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                                float[][] colorMatrixElements = {
                                                                new float[]{1.0f,  0.0f,  0.0f,  0.0f, 0.0f},
                                                                new float[]{0.0f,  1.0f,  0.0f,  0.0f,  0.0f},
                                                                new float[]{0.0f,  0.0f,  1.0f,  0.0f, 0.0f},
                                                                new float[]{0.0f,  0.0f,  0.0f,  0.5f ,0.0f},
                                                                new float[]{0.0f,  0.0f,  0.0f,  0.0f,  1.0f}
                                                                };
                                ColorMatrix wmColorMatrix = new ColorMatrix(colorMatrixElements);
                                imgAttributes.SetColorMatrix(wmColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                                gWater.DrawImage(wrImage, new Rectangle(bitmap.Width - wrImage.Width, bitmap.Height - wrImage.Height, wrImage.Width, wrImage.Height), 0, 0, wrImage.Width, wrImage.Height, GraphicsUnit.Pixel, imgAttributes);
                                gWater.Dispose();
                            }
                            wrImage.Dispose();
                        }
                    }
                }

                // Saved before the Graphics and the images are released. The source stays alive
                // until after this point because it was loaded from the still-open stream.
                bitmap.Save(savePath, ImageFormat.Jpeg);
                g.Dispose();
                bitmap.Dispose();
                fromimg.Dispose();
            }
            // The stream is closed only after every image made from it has been disposed, at the
            // end of either branch.
            fs.Close();
        }
    }
}
