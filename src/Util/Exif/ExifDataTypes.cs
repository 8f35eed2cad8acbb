/*
 * Decodes EXIF rational values from raw bytes. Rational and URational each read a numerator and a
 * denominator as two 4-byte integers in the machine's byte order. GPSRational reads three
 * back-to-back 8-byte Rationals, printed with degree, minute and second marks. Each type renders
 * its value as a fraction string or as a double rounded to two places.
 */
using System;

namespace Com.Obtarix.KUpload.Util.Exif
{
    // Signed rational type
    internal sealed class Rational
    {

        private int _num;
        private int _denom;

        /// <summary>
        /// Needs at least 8 bytes, with the first 4 as the numerator and the next 4 as the
        /// denominator; on a little-endian machine, 01 00 00 00 02 00 00 00 gives 1/2.
        /// </summary>
        public Rational(byte[] bytes)
        {

            byte[] bytNum = new byte[4];
            byte[] bytDenom = new byte[4];

            Array.Copy(bytes, 0, bytNum, 0, 4);
            Array.Copy(bytes, 4, bytDenom, 0, 4);

            _num = BitConverter.ToInt32(bytNum, 0);
            _denom = BitConverter.ToInt32(bytDenom, 0);
        }

        public double ToDouble()
        {
            // Rounded to two places, so 1/3 gives 0.33; a zero denominator yields infinity or NaN
            // from double division instead of throwing.
            return Math.Round(Convert.ToDouble(_num) / Convert.ToDouble(_denom), 2);
        }

        public override string ToString()
        {
            return ToString("/");
        }

        public string ToString(string separator)
        {
            return _num.ToString() + separator + _denom.ToString();
        }

    }

    // Unsigned rational type
    internal sealed class URational
    {

        private uint _num;
        private uint _denom;

        public URational(byte[] bytes)
        {

            byte[] bytNum = new byte[4];
            byte[] bytDenom = new byte[4];

            Array.Copy(bytes, 0, bytNum, 0, 4);
            Array.Copy(bytes, 4, bytDenom, 0, 4);

            // Unsigned reads keep values above int.MaxValue positive, where Rational would read
            // them as negative.
            _num = BitConverter.ToUInt32(bytNum, 0);
            _denom = BitConverter.ToUInt32(bytDenom, 0);
        }

        public double ToDouble()
        {
            // Same rounding as Rational: 2/3 gives 0.67, and a zero denominator gives infinity or
            // NaN.
            return Math.Round(Convert.ToDouble(_num) / Convert.ToDouble(_denom), 2);
        }

        public override string ToString()
        {
            return ToString("/");
        }

        public string ToString(string separator)
        {
            return _num.ToString() + separator + _denom.ToString();
        }

    }

    // GPS coordinates type
    internal sealed class GPSRational
    {

        private Rational _hours;
        private Rational _minutes;
        private Rational _seconds;

        // Properties
        public Rational Hours
        {
            get { return _hours; }
            set { _hours = value; }
        }

        public Rational Minutes
        {
            get { return _minutes; }
            set { _minutes = value; }
        }

        public Rational Seconds
        {
            get { return _seconds; }
            set { _seconds = value; }
        }

        /// <summary>
        /// Needs 24 bytes: hours at offset 0, minutes at 8 and seconds at 16, each an 8-byte signed
        /// rational.
        /// </summary>
        public GPSRational(byte[] bytes)
        {

            byte[] bytHours = new byte[8];
            byte[] bytMinutes = new byte[8];
            byte[] bytSeconds = new byte[8];

            Array.Copy(bytes, 0, bytHours, 0, 8);
            Array.Copy(bytes, 8, bytMinutes, 0, 8);
            Array.Copy(bytes, 16, bytSeconds, 0, 8);

            _hours = new Rational(bytHours);
            _minutes = new Rational(bytMinutes);
            _seconds = new Rational(bytSeconds);
        }

        public override string ToString()
        {
            // Each part is rounded separately; e.g. 37/1, 30/1 and 1234/100 give 37° 30' 12.34".
            return _hours.ToDouble().ToString() + "° " +
                _minutes.ToDouble().ToString() + "' " +
                _seconds.ToDouble().ToString() + "\"";
        }

        public string ToString(string separator)
        {
            // Same rounded parts without unit marks; with separator ":" the example gives
            // "37:30:12.34".
            return _hours.ToDouble().ToString() + separator +
                _minutes.ToDouble().ToString() + separator +
                _seconds.ToDouble().ToString();
        }

    }
}
