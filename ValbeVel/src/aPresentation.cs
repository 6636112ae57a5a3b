using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using System.IO;

namespace ValbeVel
{
    public static class aPresentation
    {
        public static Color BUTTON_ENABLED = Color.White;
        public static Color BUTTON_DISABLED = Color.FromRgba(255, 255, 255, 20);

        /// <summary>
        /// Refreshes/redraws the label to ensure the font size fits in a label width/height.
        /// 
        /// Generally this requires an effect on the label to auto size the text.
        /// I then add/remove the effect so the screen is redrawn.
        /// </summary>
        /// <param name="labelToRefresh"></param>
        public static void RefreshFontSize(Label labelToRefresh)
        {
            // Remove and readd the effect.
            Effect e = null;
            foreach (var effect in labelToRefresh.Effects)
            {
                if (effect.ToString().Contains("LabelSizeFontToFitEffect"))
                {
                    e = effect;
                    break;
                }
            }
            labelToRefresh.Effects.Remove(e);
            labelToRefresh.Effects.Add(new LabelSizeFontToFitEffect());
        }

        /// <summary>
        /// Convert base64 to an ImageSource.
        /// </summary>
        /// <param name="base64picture"></param>
        /// <returns></returns>
        public static ImageSource ImageFromBase64(string base64picture)
        {
            try
            {
                var ImageData = Convert.FromBase64String(base64picture);
                return ImageSource.FromStream(() => new MemoryStream(ImageData));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a image stream into ab Base64 string.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static string ImageToBase64(Stream image)
        {
            try
            {
                var memoryStream = new MemoryStream((int)image.Length);
                CopyStream(image, memoryStream);
                memoryStream.Flush();
                memoryStream.Seek(0, SeekOrigin.Begin);
                
                // base64 encode the file
                // Note images of larger size will cause it to bomb out with "An attempt was made to access a socket in a way forbidden by its access permissions"
                // So split it up into smaller chunks.
                return ConvertLargeFile(memoryStream); 
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Copy the input stream passed.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public static void CopyStream(Stream input, Stream output)
        {
            var buffer = new byte[32768];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Convert a memorystream into a Base64 string.
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        private static string ConvertLargeFile(MemoryStream inputStream)
        {
            // base64 encode the file
            // Note images of larger size will cause it to bomb out with "An attempt was made to access a socket in a way forbidden by its access permissions"
            // So split it up into smaller chunks.
            var sb = new StringBuilder();
            var chunk = new byte[3072];            
            var bytesread = inputStream.Read(chunk, 0, chunk.Length);
            while (bytesread > 0)
            {
                var temp = new byte[chunk.Length];
                var tempBytesRead = bytesread;

                Array.Copy(chunk, temp, chunk.Length);
                var isLast = false;
                Array.Clear(chunk, 0, chunk.Length);
                bytesread = inputStream.Read(chunk, 0, chunk.Length);
                if (bytesread == 0)
                {
                    // So the chunk, temp array are actually the same at this point,
                    // So we need to create a new one then copy it over (faster than the original method of redimming chunk each time)
                    isLast = true;
                    chunk = new byte[tempBytesRead];
                    Array.Copy(temp, chunk, chunk.Length);
                }

                sb.Append(Convert.ToBase64String(isLast ? chunk : temp));
            }
            inputStream.Dispose();
            return sb.ToString();
        }
    }
}
