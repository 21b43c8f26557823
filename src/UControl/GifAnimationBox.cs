/*
 * Plays an animated GIF in WPF. Load decodes the frame pixels with GifBitmapDecoder. It also walks
 * the raw bytes itself to collect each frame's offset, delay and disposal method, the logical
 * screen size and the loop count. Each frame becomes an Image stacked on a canvas, and all of them
 * start hidden except the first. A DispatcherTimer then calls OnTimerTick, which applies the
 * previous frame's disposal, shows the next frame and restarts playback until the loop count runs
 * out. All of this state is per load, and Reset clears it before each new GIF.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace VStart.UControl
{
    class GifAnimationBox : Viewbox
    {
        private const byte ExtensionIntroducer = 0x21;
        private const byte GraphicControlLabel = 0xF9;
        private const byte ImageSeparator = 0x2C;
        private const byte Trailer = 0x3B;
        private const byte BlockTerminator = 0;

        /// <summary>
        /// GIF disposal method values, as taken from bits 2 to 4 of the graphic control extension's
        /// packed byte.
        /// </summary>
        private const int RestoreToBackground = 2;
        private const int RestoreToPrevious = 3;

        Canvas canvas;
        /// <summary>
        /// Filled during parsing in file order, so frames[i] pairs with decoder.Frames[i] in Load.
        /// </summary>
        List<GifFrame> frames;

        int currentFrame = 0;
        int frameCount = 0;

        /// <summary>
        /// -1 means no loop extension was found, and Load turns that into a single play. 0 means
        /// loop forever. A positive value is the total number of plays.
        /// </summary>
        int loopCount = -1;
        int loopsPlayed = 0;

        /// <summary>
        /// Start as the logical screen size and grow to the widest and tallest frame; Load sizes
        /// the canvas from them.
        /// </summary>
        int logicalWidth = 0;
        int logicalHeight = 0;

        System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// An Image that also carries the timing, disposal and placement values parsed for it.
        /// </summary>
        private class GifFrame : System.Windows.Controls.Image
        {
            public int delayTime;
            public int disposalMethod;
            public int left;
            public int top;
            public int frameWidth;
            public int frameHeight;
        }

        /// <summary>
        /// The frame being built. A graphic control extension writes its delay and disposal here,
        /// and the following image descriptor adds placement and appends it to frames. That is why
        /// the extension has to come before its image.
        /// </summary>
        GifFrame currentDescriptor = null;
        public GifAnimationBox()
            : base()
        {
            canvas = new Canvas();
            this.Child = canvas;
        }

        /// <summary>
        /// Stops the old timer so that no tick from the previous GIF runs against the cleared frame
        /// list.
        /// </summary>
        private void Reset()
        {
            if (frames != null) frames.Clear();
            frames = null;
            // The old frame images leave the canvas, so none of them shows over the new GIF.
            canvas.Children.Clear();


            currentFrame = 0;
            frameCount = 0;

            loopCount = -1;
            loopsPlayed = 0;

            logicalWidth = 0;
            logicalHeight = 0;

            if (timer != null)
            {
                timer.Stop();
            }
            timer = null;
        }



        private void ParseFrames(byte[] bytes)
        {
            frames = new List<GifFrame>();
            currentDescriptor = new GifFrame();
            ReadGif(bytes, 0);
        }

        // 如果文件不正确，该方法将引发异常  
        private int ReadBlock(byte[] bytes, int pos)
        {
            #region 处理Frame
            // Dispatches on the first byte of the next block and returns the offset just past it,
            // or -1 at the trailer so that ReadGif stops. Any other byte throws.
            switch (bytes[pos])
            {
                case ExtensionIntroducer:
                    if (bytes[pos + 1] == GraphicControlLabel)
                    {
                        return ReadGraphicControlExtension(bytes, pos);
                    }
                    return ReadExtension(bytes, pos);
                case ImageSeparator:
                    pos = ReadImageDescriptor(bytes, pos);
                    frames.Add(this.currentDescriptor);
                    currentDescriptor = new GifFrame();
                    return pos;
                case Trailer:
                    return -1;
                default:
                    throw new Exception("GIF format incorrect: missing graphic block or special-purpose block. ");
            }
            #endregion
        }




        /// <summary>
        /// pos is at the extension introducer: pos + 1 holds the label, pos + 2 the block size, pos
        /// + 3 the packed byte and pos + 4 the delay.
        /// </summary>
        private int ReadGraphicControlExtension(byte[] bytes, int pos)
        {
            int retPos = pos;


            int blockSize = bytes[pos + 2] ;
            // Skips introducer, label, size byte and the data block, landing on the first
            // sub-block size byte, which is normally the terminator.
            retPos = pos + blockSize + 2 + 1;


            byte Packed = bytes[pos + 3];
            // Mask 28 keeps bits 2 to 4. Example: a packed byte of 0x09 gives (9 & 28) >> 2 = 2,
            // RestoreToBackground.
            currentDescriptor.disposalMethod = (Packed & 28) >> 2;

            // The delay is in hundredths of a second; the timer code multiplies it by 10 to get
            // milliseconds, so a delay of 5 gives 50 ms.
            currentDescriptor.delayTime = System.BitConverter.ToUInt16(bytes, pos + 4);

            // Each sub-block is a count byte followed by that many bytes. The loop hops from count
            // to count until a zero count, and the ++ below steps past that terminator.
            while (bytes[retPos] != BlockTerminator)
            {
                retPos = retPos + bytes[retPos] + 1;
            }
            retPos++;

            return retPos;
        }

        /// <summary>
        /// Called with the offset just after the 6-byte header. Width and height are read as 16-bit
        /// values, the packed flags sit at pos + 4, and the descriptor is 7 bytes long.
        /// </summary>
        private int ReadLogicalScreenDescriptor(byte[] bytes, int pos)
        {
            this.logicalWidth = System.BitConverter.ToUInt16(bytes, pos);

            this.logicalHeight = System.BitConverter.ToUInt16(bytes, pos + 2);

            byte flag = bytes[pos + 4];

            bool hasColorTable = (flag & 128) > 0 ? true : false;

            int retPos = pos + 7;

            if (hasColorTable)
            {
                int n = flag & 7;
                // The colour table has 2^(n+1) entries of 3 bytes each. Example: n = 7 gives 256 *
                // 3 = 768 bytes to skip.
                n = (int)Math.Pow(2, (n + 1)) * 3;
                retPos = retPos + n;
            }

            return retPos;
        }

        /// <summary>
        /// pos is at the image separator; left, top, width and height follow as 16-bit values, and
        /// the packed flags sit at pos + 9.
        /// </summary>
        private int ReadImageDescriptor(byte[] bytes, int pos)
        {
            currentDescriptor.left = System.BitConverter.ToUInt16(bytes, pos + 1);
            currentDescriptor.top = System.BitConverter.ToUInt16(bytes, pos + 3);
            currentDescriptor.frameWidth = System.BitConverter.ToUInt16(bytes, pos + 5);
            currentDescriptor.frameHeight = System.BitConverter.ToUInt16(bytes, pos + 7);

            // Only the frame's size is compared, not left + width, so the canvas grows to the
            // largest frame and not to its offset edge.
            if (currentDescriptor.frameWidth > logicalWidth)
            {
                logicalWidth = currentDescriptor.frameWidth;
            }
            if (currentDescriptor.frameHeight > logicalHeight)
            {
                logicalHeight = currentDescriptor.frameHeight;
            }

            byte flag = bytes[pos + 9];

            bool hasColorTable = (flag & 128) > 0 ? true : false;

            // Starts at the packed byte rather than past it. After any local colour table, the two
            // increments below land on the LZW code size byte and then on the first data sub-block
            // count.
            int retPos = pos + 9;

            if (hasColorTable)
            {
                int n = flag & 7;
                n = (int)Math.Pow(2, (n + 1)) * 3;
                retPos = retPos + n;
            }

            retPos++;//LZWMinimumCodeSize  
            retPos++;//Data SubBlocks Byte Count  
            while (bytes[retPos] != BlockTerminator)
            {
                int n = bytes[retPos];
                retPos = retPos + n;
                retPos++;
            }
            retPos++;
            return retPos;
        }

        /// <summary>
        /// Skips any extension other than the graphic control one. It reads a loop count only from
        /// an application extension (label 255) whose identifier is "NETSCAPE".
        /// </summary>
        private int ReadExtension(byte[] bytes, int pos)
        {
            int retPos = pos;

            int blockSize = bytes[pos + 2];
            retPos = pos + blockSize + 2 + 1;

            // blockSize > 10 means the 8-character identifier fits in the block. In a NETSCAPE block
            // the 16-bit loop count sits at pos + 16.
            if (bytes[pos + 1] == 255 && blockSize > 10)
            {
                string str = System.Text.Encoding.ASCII.GetString(bytes, pos + 3,  8);
                if (str == "NETSCAPE")
                {
                    loopCount = System.BitConverter.ToUInt16(bytes, pos + 16);
                    // Adds the first play to the stored repeat count. Example: a stored 2 becomes
                    // 3, and OnTimerTick restarts after plays 1 and 2 and stops after play 3.
                    if (loopCount > 0)
                    {
                        loopCount++;
                    }
                }
            }
            while (bytes[retPos] != BlockTerminator)
            {
                retPos = retPos + bytes[retPos] + 1;
            }
            retPos++;

            return retPos;
        }



        /// <summary>  
        /// Reads the Header of the GIF file  
        /// </summary>  
        /// <param name="bytes">Byte array containing the GIF file</param>  
        /// <remarks>This function throws an exception if the file is invalid.</remarks>  
        private int ReadHeader(byte[] bytes, int pos)
        {
            // Only the signature is checked. The version bytes that follow are not, and the
            // returned 6 is an absolute offset, which fits because ReadGif always starts at 0.
            string str = System.Text.Encoding.ASCII.GetString(bytes,pos, 3);
            if (str != "GIF")
            {
                throw new Exception("Not a proper GIF file: missing GIF header");
            }
            return 6;
        }



        /// <summary>  
        /// Reads in a Gif file and translates the byte code.  
        /// </summary>  
        /// <param name="bytes">Byte array containing the GIF file</param>  
        /// <remarks>This function, which returns void, throws an exception if the file is invalid.</remarks>  
        private void ReadGif(byte[] bytes, int pos)
        {
            pos = ReadHeader(bytes, pos);
            pos = ReadLogicalScreenDescriptor(bytes, pos);
            // The body is empty: each ReadBlock call returns the next block's offset, and the loop
            // stops when it returns -1 at the trailer.
            for (; pos != -1; pos = ReadBlock(bytes, pos))
            {
            }
        }

        /// <summary>  
        /// Load a Gif image from the memory stream.  
        /// </summary>  
        /// <param name="stream">Memory stream of the gif image.</param>  
        public void Load(MemoryStream stream)
        {
            Reset();

            // GetBuffer returns the stream's whole internal array, which may extend beyond the GIF
            // data; parsing stops at the trailer, so bytes after it are not read.
            byte[] data = stream.GetBuffer();
            var decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            frameCount = decoder.Frames.Count;
            // Any parse error, including an index running past the array, is reported as
            // FileFormatException.
            try
            {
                ParseFrames(data);
            }
            catch
            {
                throw new System.IO.FileFormatException("Unable to parse Gif file format.");
            }
            for (int i = 0; i < decoder.Frames.Count; i++)
            {
                frames[i].Source = decoder.Frames[i];
                frames[i].Visibility = System.Windows.Visibility.Hidden;
                canvas.Children.Add(frames[i]);
                Canvas.SetLeft(frames[i], frames[i].left);
                Canvas.SetTop(frames[i], frames[i].top);
                // Later frames sit above earlier ones, so a frame that is left visible shows
                // through wherever the next frame does not cover it.
                Canvas.SetZIndex(frames[i], i);
            }
            canvas.Height = logicalHeight;
            canvas.Width = logicalWidth;
            frames[0].Visibility = System.Windows.Visibility.Visible;

            for (int i = 0; i < frames.Count; i++)
            {
                Console.WriteLine(frames[i].disposalMethod.ToString() + " " + frames[i].frameWidth.ToString() + " " + frames[i].delayTime.ToString());
            }

            // A single frame gets no timer, so it stays visible and ShowNextFrame does nothing.
            if (frames.Count > 1)
            {
                if (loopCount == -1)
                    loopCount = 1;

                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Tick += new EventHandler(OnTimerTick);
                // The first frame's delay sets the first interval; a delay of 0 gives a zero
                // interval.
                timer.Interval = new TimeSpan(0, 0, 0, 0, frames[0].delayTime * 10);
                timer.Start();
            }
        }

        public void ShowNextFrame()
        {
            // Advances one frame as if the timer had fired. With no timer, before any Load or
            // for a single frame, there is no animation to advance.
            if (timer == null)
                return;
            OnTimerTick(null, null);

        }

        public void OnTimerTick(Object sender, EventArgs e)
        {
            // Stops the timer on every tick. It starts again only when another frame is shown, so
            // it stays stopped once the last loop ends.
            timer.Stop();

            if (frameCount == 0)
                return;

            //对于前一Frame来说  
            if (frames[currentFrame].disposalMethod == RestoreToBackground) //背景图中特定区域  
            {
                frames[currentFrame].Visibility = System.Windows.Visibility.Hidden;
            }
            // Disposal 3 and above are treated like restore-to-background: the frame is simply
            // hidden. Disposal 0 and 1 leave it visible under the next frame.
            if (frames[currentFrame].disposalMethod >= RestoreToPrevious)  //恢复到上一状态  
            {
                frames[currentFrame].Visibility = System.Windows.Visibility.Hidden;
            }


            currentFrame++;  //显示下一幅图



            // frameCount comes from the decoder, while frames comes from the byte parser; the
            // index relies on both having the same length.
            if (currentFrame < frameCount)
            {

                frames[currentFrame].Visibility = System.Windows.Visibility.Visible;

                timer.Interval = new TimeSpan(0, 0, 0, 0, frames[currentFrame].delayTime * 10);
                timer.Start();
            }
            else
            {
                // Counts finished plays only for a finite loop count; with 0 the count stays put
                // and the condition below is always true.
                if (loopCount != 0)
                {
                    loopsPlayed++;
                }
                if (loopsPlayed < loopCount || loopCount == 0)
                {
                    // Hides all frames, including ones left visible by disposal 0 or 1, before
                    // showing the first again. When no loop remains, the last frame stays on
                    // screen.
                    for (int i = 0; i < frames.Count; i++)
                    {
                        frames[i].Visibility = System.Windows.Visibility.Hidden;
                    }
                    currentFrame = 0;
                    frames[currentFrame].Visibility = System.Windows.Visibility.Visible;
                    timer.Interval = new TimeSpan(0, 0, 0, 0, frames[currentFrame].delayTime * 10);
                    timer.Start();
                }
            }
        }
    }
}
