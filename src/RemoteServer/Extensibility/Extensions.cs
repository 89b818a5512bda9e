/*
 * String helpers that compare, search and replace ignoring case by ordinal rules. Image helpers
 * turn image files or system icons into PNG bytes, and one helper finds a child window by class.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace RemoteServer.Extensibility
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string s, string other)
        {
            // The static string.Equals accepts nulls: two nulls are equal, and null against a
            // string is not. The other two helpers throw when s is null.
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string s, string part)
        {
            return s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string ReplaceIgnoreCase(this string s, string oldValue, string newValue)
        {
            int index = 0;
            while ((index = s.IndexOf(oldValue, index, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                s = s.Substring(0, index) + newValue + s.Substring(index + oldValue.Length);
                // Skipping past the inserted text keeps a replacement that contains oldValue from
                // being replaced again. For example, "aA" with "a" replaced by "xa" gives "xaxa"
                // rather than looping.
                index += newValue.Length;
            }
            return s;
        }
    }

    public static class Utility
    {
        /// <summary>
        /// The bytes of an image file as PNG, or null when there is no such image.
        /// </summary>
        public static byte[] GetImageBytes(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    // Disposing the image once the PNG is written releases the lock Image.FromFile
                    // keeps on the file.
                    using (var image = Image.FromFile(file))
                    {
                        return ImageToByteArray(image);
                    }
                }
            }
            catch
            {
            }
            // Any failure to load or encode, such as a missing file or one that is not an image,
            // yields null instead of an exception.
            return null;
        }

        /// <summary>
        /// The bytes of a System.Drawing.SystemIcons icon by name (e.g. "Information"), or null.
        /// </summary>
        public static byte[] GetIconImageBytes(string name)
        {
            try
            {
                // GetProperty is case-sensitive, so "information" finds nothing and the method
                // returns null. The static getter is read with a null target.
                var property = typeof(SystemIcons).GetProperty(name);
                if (property != null)
                {
                    return GetImageBytes((Icon)property.GetValue(null, null));
                }
            }
            catch
            {
            }
            return null;
        }

        public static byte[] GetImageBytes(Icon icon)
        {
            using (var bitmap = icon.ToBitmap())
            {
                return ImageToByteArray(bitmap);
            }
        }

        /// <summary>
        /// The first child window of a class (IntPtr.Zero when there is none).
        /// </summary>
        public static IntPtr FindWindowByClassName(IntPtr parent, string windowClass)
        {
            // A null window name matches any title, and a zero parent searches the top-level
            // windows.
            return RemoteServer.Extensibility.Actions.Native.FindWindowEx(parent, IntPtr.Zero, windowClass, null);
        }

        public static byte[] ImageToByteArray(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
