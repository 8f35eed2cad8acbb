using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace Com.Obtarix.KUpload.Util.Exif
{
    /// <summary>
    /// The EXIF tags of an image file. Every supported id answers a tag; a tag that the image
    /// lacks has an empty value.
    /// </summary>
    public sealed class ExifTagCollection
    {
        private Hashtable _tags = new Hashtable();

        /// <summary>
        /// Reads the property items of the image at the given path.
        /// </summary>
        public ExifTagCollection(string fileName)
        {
            foreach (ExifTag supported in new SupportedTags().Values)
            {
                ExifTag tag = new ExifTag(supported.Id, supported.FieldName, supported.Description);
                tag.Value = string.Empty;
                _tags[tag.Id] = tag;
            }

            // An id keeps its first item: libgdiplus lists the Interop IFD's ids 1 and 2 after
            // the GPS tags of the same ids.
            Hashtable read = new Hashtable();
            using (Image image = Image.FromFile(fileName))
            {
                foreach (PropertyItem item in image.PropertyItems)
                {
                    if (_tags.ContainsKey(item.Id) && item.Value != null && !read.ContainsKey(item.Id))
                    {
                        read[item.Id] = true;
                        ((ExifTag)_tags[item.Id]).Value = GetValue(item);
                    }
                }
            }
        }

        /// <summary>
        /// The tag of the given id.
        /// </summary>
        public ExifTag this[int id]
        {
            get { return (ExifTag)_tags[id]; }
        }

        // Turns the raw bytes into text by the EXIF type of the item.
        private static string GetValue(PropertyItem item)
        {
            byte[] value = item.Value;
            StringBuilder text = new StringBuilder();

            switch (item.Type)
            {
                case 1: // BYTE
                    for (int i = 0; i < value.Length; i++)
                        text.Append(i == 0 ? "" : ".").Append(value[i]);
                    break;
                case 2: // ASCII
                case 7: // UNDEFINED
                    return Encoding.ASCII.GetString(value).TrimEnd('\0');
                case 3: // SHORT
                    for (int i = 0; i + 2 <= value.Length; i += 2)
                        text.Append(i == 0 ? "" : " ").Append(BitConverter.ToUInt16(value, i));
                    break;
                case 4: // LONG
                    for (int i = 0; i + 4 <= value.Length; i += 4)
                        text.Append(i == 0 ? "" : " ").Append(BitConverter.ToUInt32(value, i));
                    break;
                case 9: // SLONG
                    for (int i = 0; i + 4 <= value.Length; i += 4)
                        text.Append(i == 0 ? "" : " ").Append(BitConverter.ToInt32(value, i));
                    break;
                case 5: // RATIONAL
                case 10: // SRATIONAL
                    // three rationals are a GPS coordinate (degrees, minutes, seconds)
                    if (value.Length == 24)
                        return new GPSRational(value).ToString();
                    for (int i = 0; i + 8 <= value.Length; i += 8)
                    {
                        byte[] part = new byte[8];
                        Array.Copy(value, i, part, 0, 8);
                        text.Append(i == 0 ? "" : " ").Append(item.Type == 5 ? new URational(part).ToString() : new Rational(part).ToString());
                    }
                    break;
            }
            return text.ToString();
        }
    }
}
