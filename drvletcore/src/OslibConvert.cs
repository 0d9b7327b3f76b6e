using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace drvletcore
{
    /// <summary>
    /// Conversions: UTF-8 text and PNG images to and from base64, versions, command lines.
    /// </summary>
    public static class OslibConvert
    {
        public static string StringToBase64(in string a_sz)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(a_sz ?? ""));
        }

        /// <summary>
        /// The text of base64 UTF-8, or the default when it is not base64.
        /// </summary>
        public static string StringFromBase64(in string a_sz, in string a_szDefault = "")
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(a_sz ?? ""));
            }
            catch (FormatException)
            {
                return a_szDefault;
            }
        }

        /// <summary>
        /// The image of a base64 image file, or the default when there is none.
        /// </summary>
        public static Image ImageFromBase64(in string a_sz, in Image a_imageDefault = null)
        {
            if (string.IsNullOrEmpty(a_sz))
            {
                return a_imageDefault;
            }
            try
            {
                using (MemoryStream memorystream = new MemoryStream(Convert.FromBase64String(a_sz)))
                {
                    return new Bitmap(Image.FromStream(memorystream));
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException)
            {
                Oslib.LogError("not an image: " + exception.Message);
                return a_imageDefault;
            }
        }

        /// <summary>
        /// The image as base64 PNG; "" for none.
        /// </summary>
        public static string ImageToBase64(Image a_image)
        {
            if (a_image == null)
            {
                return "";
            }
            using (MemoryStream memorystream = new MemoryStream())
            {
                new Bitmap(a_image).Save(memorystream, ImageFormat.Png);
                return Convert.ToBase64String(memorystream.ToArray());
            }
        }

        /// <summary>
        /// An image file, scaled down to fit the size; null when it can't be read.
        /// </summary>
        public static Image ImageFromFile(string a_szFile, int a_iMaxWidth, int a_iMaxHeight)
        {
            try
            {
                using (Image image = Image.FromFile(a_szFile))
                {
                    return ImageScale(new Bitmap(image), a_iMaxWidth, a_iMaxHeight);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is ArgumentException || exception is OutOfMemoryException)
            {
                Oslib.LogError("unable to read image " + a_szFile + ": " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// The image scaled down, keeping its aspect, to fit the size; a smaller one as it is.
        /// </summary>
        public static Image ImageScale(Image a_image, int a_iMaxWidth, int a_iMaxHeight)
        {
            if (a_image == null || (a_image.Width <= a_iMaxWidth && a_image.Height <= a_iMaxHeight))
            {
                return a_image;
            }
            double dScale = Math.Min((double)a_iMaxWidth / a_image.Width, (double)a_iMaxHeight / a_image.Height);
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)(a_image.Width * dScale)), Math.Max(1, (int)(a_image.Height * dScale)));
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.DrawImage(a_image, 0, 0, bitmap.Width, bitmap.Height);
            }
            return bitmap;
        }

        /// <summary>
        /// A version in the form MMmmppee (two digits each of major, minor, patch and build) as
        /// the user reads it, M.m.p.e; any other form stays as it is.
        /// </summary>
        public static string VersionUserFromMMmmppee(in string a_szVersion, in char a_chSeparator = '.')
        {
            string szVersion = (a_szVersion ?? "").Trim();
            if (szVersion.Length != 8 || !ulong.TryParse(szVersion, out _))
            {
                return szVersion;
            }
            List<string> lszParts = new List<string>();
            for (int i = 0; i < 8; i += 2)
            {
                lszParts.Add(int.Parse(szVersion.Substring(i, 2)).ToString());
            }
            return string.Join(a_chSeparator.ToString(), lszParts);
        }

        /// <summary>
        /// The arguments of a command line (from base64 when a_blBase64), split on blanks outside
        /// double quotes; a_blRemoveQuotes drops the quotes.
        /// </summary>
        public static IEnumerable<string> CommandLineGetArguments(string a_szCommandLine, bool a_blBase64, bool a_blRemoveQuotes)
        {
            string szLine = a_blBase64 ? StringFromBase64(a_szCommandLine) : (a_szCommandLine ?? "");
            List<string> lszArgs = new List<string>();
            StringBuilder stringbuilder = new StringBuilder();
            bool blQuoted = false;
            bool blHave = false;
            foreach (char ch in szLine)
            {
                if (ch == '"')
                {
                    blQuoted = !blQuoted;
                    blHave = true;
                    if (!a_blRemoveQuotes)
                    {
                        stringbuilder.Append(ch);
                    }
                }
                else if (char.IsWhiteSpace(ch) && !blQuoted)
                {
                    if (blHave)
                    {
                        lszArgs.Add(stringbuilder.ToString());
                        stringbuilder.Clear();
                        blHave = false;
                    }
                }
                else
                {
                    stringbuilder.Append(ch);
                    blHave = true;
                }
            }
            if (blHave)
            {
                lszArgs.Add(stringbuilder.ToString());
            }
            return lszArgs;
        }
    }
}
