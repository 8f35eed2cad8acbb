/*
 * Holds one image's metadata as plain text, with a separate string property for each tag name,
 * covering image size, camera settings, timestamps and GPS fields. Every property is a bare
 * get/set pair over a private field, and every field starts as String.Empty, so a freshly built
 * instance reads as empty strings rather than nulls. The class has no methods, conversions or
 * cross-checks. Whatever fills it assigns properties by name, and readers get back exactly the
 * text that was stored. Values are never parsed here, so numeric, rational and coded tags stay
 * strings until a consumer converts them.
 */
using System;

namespace Com.Obtarix.KUpload.Util.Exif
{
    /// <summary>
    /// 결과 매핑 엔티티
    /// </summary>
    public class ExifEntity
    {
        #region 속성 Property

        /// <summary>
        /// Width is kept as text, so comparing two instances with string ordering gives wrong
        /// answers for numbers: ordinally "800" sorts after "4032" because '8' is greater than '4'.
        /// Parse to an integer first. int.TryParse on the initial empty string returns false rather
        /// than throwing, which lets a caller tell an unset width from a real one.
        /// </summary>
        public String ImageWidth
        {
            get { return _ImageWidth; }
            set { _ImageWidth = value;}
        }

        /// <summary>
        /// Height and width are independent fields with no link between them, so setting one never
        /// updates the other. A consumer computing an aspect ratio must check that both are
        /// non-empty before dividing; for "3024" and "4032" the ratio is 4032 / 3024, about 1.33.
        /// </summary>
        public String ImageHeight
        {
            get { return _ImageHeight; }
            set { _ImageHeight = value; }
        }

        /// <summary>
        /// The setter stores its argument unchanged, with no null check, trimming or format test. A
        /// new instance returns "" here, but after null is assigned it returns null, so
        /// String.IsNullOrEmpty is the check that covers both the untouched and the cleared state,
        /// here and in the other properties.
        /// </summary>
        public String GPSVersionID
        {
            get { return _GPSVersionID; }
            set { _GPSVersionID = value; }
        }

        /// <summary>
        /// The altitude reference is held apart from GPSAltitude, and nothing here combines them.
        /// Under the EXIF standard the reference decides whether the altitude lies above or below
        /// sea level, so a reader producing a signed height has to read both properties.
        /// </summary>
        public String GPSAltitudeRef
        {
            get { return _GPSAltitudeRef; }
            set { _GPSAltitudeRef = value; }
        }

        /// <summary>
        /// Strip layout values may be lists in a TIFF image, but this field holds a single string.
        /// Any list therefore arrives as one piece of text in whatever joined form the assigning
        /// code chose, and callers must split it themselves.
        /// </summary>
        public String StripOffsets
        {
            get { return _StripOffsets; }
            set { _StripOffsets = value; }
        }

        public String RowsPerStrip
        {
            get { return _RowsPerStrip; }
            set { _RowsPerStrip = value; }
        }

        public String StripByteCounts
        {
            get { return _StripByteCounts; }
            set { _StripByteCounts = value; }
        }

        /// <summary>
        /// PixelXDimension and PixelYDimension sit alongside ImageWidth and ImageHeight as separate
        /// stores. The class neither copies one pair into the other nor prefers either, so code
        /// wanting a size should decide which pair to read and fall back to the other when it is
        /// empty.
        /// </summary>
        public String PixelXDimension
        {
            get { return _PixelXDimension; }
            set { _PixelXDimension = value; }
        }

        public String PixelYDimension
        {
            get { return _PixelYDimension; }
            set { _PixelYDimension = value; }
        }

        public String BitsPerSample
        {
            get { return _BitsPerSample; }
            set { _BitsPerSample = value; }
        }

        public String Compression
        {
            get { return _Compression; }
            set { _Compression = value; }
        }

        public String PhotometricInterpretation
        {
            get { return _PhotometricInterpretation; }
            set { _PhotometricInterpretation = value; }
        }

        /// <summary>
        /// Orientation comes back as text, so rotating an image means converting it first.
        /// int.Parse("6") yields 6, while int.Parse on the default "" throws FormatException, so a
        /// TryParse or an emptiness check belongs before any conversion.
        /// </summary>
        public String Orientation
        {
            get { return _Orientation; }
            set { _Orientation = value; }
        }

        public String SamplesPerPixel
        {
            get { return _SamplesPerPixel; }
            set { _SamplesPerPixel = value; }
        }

        public String PlanarConfiguration
        {
            get { return _PlanarConfiguration; }
            set { _PlanarConfiguration = value; }
        }

        public String YCbCrSubSampling
        {
            get { return _YCbCrSubSampling; }
            set { _YCbCrSubSampling = value; }
        }

        public String YCbCrPositioning
        {
            get { return _YCbCrPositioning; }
            set { _YCbCrPositioning = value; }
        }

        public String ResolutionUnit
        {
            get { return _ResolutionUnit; }
            set { _ResolutionUnit = value; }
        }

        public String TransferFunction
        {
            get { return _TransferFunction; }
            set { _TransferFunction = value; }
        }

        public String ColorSpace
        {
            get { return _ColorSpace; }
            set { _ColorSpace = value; }
        }

        public String ExposureProgram
        {
            get { return _ExposureProgram; }
            set { _ExposureProgram = value; }
        }

        /// <summary>
        /// ISO speed stays text, so code that groups photos by ISO should parse it first. As
        /// strings, "1600" sorts before "200" because '1' is less than '2'.
        /// </summary>
        public String ISOSpeedRatings
        {
            get { return _ISOSpeedRatings; }
            set { _ISOSpeedRatings = value; }
        }

        public String MeteringMode
        {
            get { return _MeteringMode; }
            set { _MeteringMode = value; }
        }

        public String LightSource
        {
            get { return _LightSource; }
            set { _LightSource = value; }
        }

        /// <summary>
        /// Flash is stored as text rather than as its numeric code, so bit tests against it require
        /// parsing first. For example, "16" parses to 16, and 16 &amp; 1 is 0, so the lowest bit is
        /// clear.
        /// </summary>
        public String Flash
        {
            get { return _Flash; }
            set { _Flash = value; }
        }

        public String SubjectArea
        {
            get { return _SubjectArea; }
            set { _SubjectArea = value; }
        }

        public String FocalPlaneResolutionUnit
        {
            get { return _FocalPlaneResolutionUnit; }
            set { _FocalPlaneResolutionUnit = value; }
        }

        public String SubjectLocation
        {
            get { return _SubjectLocation; }
            set { _SubjectLocation = value; }
        }

        public String SensingMethod
        {
            get { return _SensingMethod; }
            set { _SensingMethod = value; }
        }

        public String CustomRendered
        {
            get { return _CustomRendered; }
            set { _CustomRendered = value; }
        }

        public String ExposureMode
        {
            get { return _ExposureMode; }
            set { _ExposureMode = value; }
        }

        public String WhiteBalance
        {
            get { return _WhiteBalance; }
            set { _WhiteBalance = value; }
        }

        public String FocalLengthIn35mmFilm
        {
            get { return _FocalLengthIn35mmFilm; }
            set { _FocalLengthIn35mmFilm = value; }
        }

        public String SceneCaptureType
        {
            get { return _SceneCaptureType; }
            set { _SceneCaptureType = value; }
        }

        public String Contrast
        {
            get { return _Contrast; }
            set { _Contrast = value; }
        }

        public String Saturation
        {
            get { return _Saturation; }
            set { _Saturation = value; }
        }

        public String Sharpness
        {
            get { return _Sharpness; }
            set { _Sharpness = value; }
        }

        public String SubjectDistanceRange
        {
            get { return _SubjectDistanceRange; }
            set { _SubjectDistanceRange = value; }
        }

        public String GPSDifferential
        {
            get { return _GPSDifferential; }
            set { _GPSDifferential = value; }
        }

        /// <summary>
        /// Shutter speed, brightness and exposure bias are kept as given. Whether the text is a
        /// fraction like "1/3" or a decimal like "0.33" depends only on what was assigned, since no
        /// arithmetic happens here.
        /// </summary>
        public String ShutterSpeedValue
        {
            get { return _ShutterSpeedValue; }
            set { _ShutterSpeedValue = value; }
        }

        public String BrightnessValue
        {
            get { return _BrightnessValue; }
            set { _BrightnessValue = value; }
        }

        public String ExposureBiasValue
        {
            get { return _ExposureBiasValue; }
            set { _ExposureBiasValue = value; }
        }

        /// <summary>
        /// The thumbnail offset and length are two separate strings. Using them to slice image
        /// bytes means parsing both and checking that offset plus length stays inside the data; for
        /// example, offset "1024" with length "8000" needs at least 9024 bytes.
        /// </summary>
        public String JPEGInterchangeFormat
        {
            get { return _JPEGInterchangeFormat; }
            set { _JPEGInterchangeFormat = value; }
        }

        public String JPEGInterchangeFormatLength
        {
            get { return _JPEGInterchangeFormatLength; }
            set { _JPEGInterchangeFormatLength = value; }
        }

        /// <summary>
        /// Resolution values are stored as text without their unit. ResolutionUnit holds the unit
        /// separately, so "72" here only has meaning together with that field.
        /// </summary>
        public String XResolution
        {
            get { return _XResolution; }
            set { _XResolution = value; }
        }

        public String YResolution
        {
            get { return _YResolution; }
            set { _YResolution = value; }
        }

        /// <summary>
        /// White point, primaries, coefficients and reference black/white are multi-value rationals
        /// in the EXIF standard, yet each occupies one string here. Their separator and number
        /// format are therefore set by whoever assigns them.
        /// </summary>
        public String WhitePoint
        {
            get { return _WhitePoint; }
            set { _WhitePoint = value; }
        }

        public String PrimaryChromaticities
        {
            get { return _PrimaryChromaticities; }
            set { _PrimaryChromaticities = value; }
        }

        public String YCbCrCoefficients
        {
            get { return _YCbCrCoefficients; }
            set { _YCbCrCoefficients = value; }
        }

        public String ReferenceBlackWhite
        {
            get { return _ReferenceBlackWhite; }
            set { _ReferenceBlackWhite = value; }
        }

        public String CompressedBitsPerPixel
        {
            get { return _CompressedBitsPerPixel; }
            set { _CompressedBitsPerPixel = value; }
        }

        /// <summary>
        /// Exposure time and the rational fields after it keep whatever textual form they were
        /// given. "1/125" and "0.008" describe the same exposure but compare unequal as strings, so
        /// normalize them before comparing.
        /// </summary>
        public String ExposureTime
        {
            get { return _ExposureTime; }
            set { _ExposureTime = value; }
        }

        /// <summary>
        /// FNumber and ApertureValue are independent, and the class does not derive one from the
        /// other. Either can be filled while the other stays empty.
        /// </summary>
        public String FNumber
        {
            get { return _FNumber; }
            set { _FNumber = value; }
        }

        public String ApertureValue
        {
            get { return _ApertureValue; }
            set { _ApertureValue = value; }
        }

        public String MaxApertureValue
        {
            get { return _MaxApertureValue; }
            set { _MaxApertureValue = value; }
        }

        public String SubjectDistance
        {
            get { return _SubjectDistance; }
            set { _SubjectDistance = value; }
        }

        public String FocalLength
        {
            get { return _FocalLength; }
            set { _FocalLength = value; }
        }

        public String FlashEnergy
        {
            get { return _FlashEnergy; }
            set { _FlashEnergy = value; }
        }

        /// <summary>
        /// Focal plane resolutions depend on FocalPlaneResolutionUnit for their meaning. A value of
        /// "4000" says nothing about pixel density until it is paired with that unit.
        /// </summary>
        public String FocalPlaneXResolution
        {
            get { return _FocalPlaneXResolution; }
            set { _FocalPlaneXResolution = value; }
        }

        public String FocalPlaneYResolution
        {
            get { return _FocalPlaneYResolution; }
            set { _FocalPlaneYResolution = value; }
        }

        public String ExposureIndex
        {
            get { return _ExposureIndex; }
            set { _ExposureIndex = value; }
        }

        public String DigitalZoomRatio
        {
            get { return _DigitalZoomRatio; }
            set { _DigitalZoomRatio = value; }
        }

        public String GainControl
        {
            get { return _GainControl; }
            set { _GainControl = value; }
        }

        /// <summary>
        /// Latitude and longitude are held without their hemisphere, which lives in GPSLatitudeRef
        /// and GPSLongitudeRef. A signed coordinate needs both, so a latitude of 37.5 with
        /// reference "S" becomes -37.5 only in the consuming code.
        /// </summary>
        public String GPSLatitude
        {
            get { return _GPSLatitude; }
            set { _GPSLatitude = value; }
        }

        public String GPSLongitude
        {
            get { return _GPSLongitude; }
            set { _GPSLongitude = value; }
        }

        public String GPSAltitude
        {
            get { return _GPSAltitude; }
            set { _GPSAltitude = value; }
        }

        /// <summary>
        /// GPS time and GPSDateStamp are separate strings, so building one instant from them is
        /// left to the reader. Either may be empty while the other is set.
        /// </summary>
        public String GPSTimeStamp
        {
            get { return _GPSTimeStamp; }
            set { _GPSTimeStamp = value; }
        }

        public String GPSDOP
        {
            get { return _GPSDOP; }
            set { _GPSDOP = value; }
        }

        public String GPSSpeed
        {
            get { return _GPSSpeed; }
            set { _GPSSpeed = value; }
        }

        public String GPSTrack
        {
            get { return _GPSTrack; }
            set { _GPSTrack = value; }
        }

        public String GPSImgDirection
        {
            get { return _GPSImgDirection; }
            set { _GPSImgDirection = value; }
        }

        public String GPSDestLatitude
        {
            get { return _GPSDestLatitude; }
            set { _GPSDestLatitude = value; }
        }

        public String GPSDestLongitude
        {
            get { return _GPSDestLongitude; }
            set { _GPSDestLongitude = value; }
        }

        public String GPSDestBearing
        {
            get { return _GPSDestBearing; }
            set { _GPSDestBearing = value; }
        }

        public String GPSDestDistance
        {
            get { return _GPSDestDistance; }
            set { _GPSDestDistance = value; }
        }

        /// <summary>
        /// Because this property is named DateTime and typed String, the simple name DateTime
        /// inside this class resolves to the property, not to System.DateTime. New code here
        /// calling DateTime.Now would fail to compile unless written as System.DateTime.Now.
        /// </summary>
        public String DateTime
        {
            get { return _DateTime; }
            set { _DateTime = value; }
        }

        public String ImageDescription
        {
            get { return _ImageDescription; }
            set { _ImageDescription = value; }
        }

        /// <summary>
        /// Text fields such as Make and Model are kept verbatim, including any trailing spaces or
        /// padding in the assigned text, so trim them before matching camera names.
        /// </summary>
        public String Make
        {
            get { return _Make; }
            set { _Make = value; }
        }

        public String Model
        {
            get { return _Model; }
            set { _Model = value; }
        }

        public String Software
        {
            get { return _Software; }
            set { _Software = value; }
        }

        public String Artist
        {
            get { return _Artist; }
            set { _Artist = value; }
        }

        public String Copyright
        {
            get { return _Copyright; }
            set { _Copyright = value; }
        }

        public String RelatedSoundFile
        {
            get { return _RelatedSoundFile; }
            set { _RelatedSoundFile = value; }
        }

        /// <summary>
        /// The original, digitized and general timestamps are three distinct strings, and none is
        /// filled from another. A reader wanting a capture time must choose an order of preference
        /// and skip the empty ones.
        /// </summary>
        public String DateTimeOriginal
        {
            get { return _DateTimeOriginal; }
            set { _DateTimeOriginal = value; }
        }

        public String DateTimeDigitized
        {
            get { return _DateTimeDigitized; }
            set { _DateTimeDigitized = value; }
        }

        /// <summary>
        /// Sub-second values are stored apart from the timestamps they refine. A full-precision
        /// time needs DateTimeOriginal joined with SubSecTimeOriginal, and likewise for the
        /// digitized pair.
        /// </summary>
        public String SubSecTime
        {
            get { return _SubSecTime; }
            set { _SubSecTime = value; }
        }

        public String SubSecTimeOriginal
        {
            get { return _SubSecTimeOriginal; }
            set { _SubSecTimeOriginal = value; }
        }

        public String SubSecTimeDigitized
        {
            get { return _SubSecTimeDigitized; }
            set { _SubSecTimeDigitized = value; }
        }

        public String ImageUniqueID
        {
            get { return _ImageUniqueID; }
            set { _ImageUniqueID = value; }
        }

        public String SpectralSensitivity
        {
            get { return _SpectralSensitivity; }
            set { _SpectralSensitivity = value; }
        }

        /// <summary>
        /// Reference fields from here on hold the code that qualifies a matching measurement above,
        /// such as GPSLatitude or GPSSpeed. The class keeps each pair unlinked, so setting one half
        /// never checks or clears the other.
        /// </summary>
        public String GPSLatitudeRef
        {
            get { return _GPSLatitudeRef; }
            set { _GPSLatitudeRef = value; }
        }

        public String GPSLongitudeRef
        {
            get { return _GPSLongitudeRef; }
            set { _GPSLongitudeRef = value; }
        }

        public String GPSSatellites
        {
            get { return _GPSSatellites; }
            set { _GPSSatellites = value; }
        }

        public String GPSStatus
        {
            get { return _GPSStatus; }
            set { _GPSStatus = value; }
        }

        public String GPSMeasureMode
        {
            get { return _GPSMeasureMode; }
            set { _GPSMeasureMode = value; }
        }

        public String GPSSpeedRef
        {
            get { return _GPSSpeedRef; }
            set { _GPSSpeedRef = value; }
        }

        public String GPSTrackRef
        {
            get { return _GPSTrackRef; }
            set { _GPSTrackRef = value; }
        }

        public String GPSImgDirectionRef
        {
            get { return _GPSImgDirectionRef; }
            set { _GPSImgDirectionRef = value; }
        }

        public String GPSMapDatum
        {
            get { return _GPSMapDatum; }
            set { _GPSMapDatum = value; }
        }

        public String GPSDestLatitudeRef
        {
            get { return _GPSDestLatitudeRef; }
            set { _GPSDestLatitudeRef = value; }
        }

        public String GPSDestLongitudeRef
        {
            get { return _GPSDestLongitudeRef; }
            set { _GPSDestLongitudeRef = value; }
        }

        public String GPSDestBearingRef
        {
            get { return _GPSDestBearingRef; }
            set { _GPSDestBearingRef = value; }
        }

        public String GPSDestDistanceRef
        {
            get { return _GPSDestDistanceRef; }
            set { _GPSDestDistanceRef = value; }
        }

        public String GPSDateStamp
        {
            get { return _GPSDateStamp; }
            set { _GPSDateStamp = value; }
        }

        public String OECF
        {
            get { return _OECF; }
            set { _OECF = value; }
        }

        public String SpatialFrequencyResponse
        {
            get { return _SpatialFrequencyResponse; }
            set { _SpatialFrequencyResponse = value; }
        }

        public String FileSource
        {
            get { return _FileSource; }
            set { _FileSource = value; }
        }

        public String SceneType
        {
            get { return _SceneType; }
            set { _SceneType = value; }
        }

        public String CFAPattern
        {
            get { return _CFAPattern; }
            set { _CFAPattern = value; }
        }

        public String DeviceSettingDescription
        {
            get { return _DeviceSettingDescription; }
            set { _DeviceSettingDescription = value; }
        }

        /// <summary>
        /// Version tags are kept as text, so comparing versions needs parsing. Ordinal string
        /// comparison only gives the right order while both sides have the same length and layout.
        /// </summary>
        public String ExifVersion
        {
            get { return _ExifVersion; }
            set { _ExifVersion = value; }
        }

        public String FlashpixVersion
        {
            get { return _FlashpixVersion; }
            set { _FlashpixVersion = value; }
        }

        public String ComponentsConfiguration
        {
            get { return _ComponentsConfiguration; }
            set { _ComponentsConfiguration = value; }
        }

        /// <summary>
        /// MakerNote and UserComment are typed String, so any binary content they came from must
        /// already have been turned into text before assignment. The class stores no raw bytes and
        /// cannot recover them.
        /// </summary>
        public String MakerNote
        {
            get { return _MakerNote; }
            set { _MakerNote = value; }
        }

        public String UserComment
        {
            get { return _UserComment; }
            set { _UserComment = value; }
        }

        public String GPSProcessingMethod
        {
            get { return _GPSProcessingMethod; }
            set { _GPSProcessingMethod = value; }
        }

        public String GPSAreaInformation
        {
            get { return _GPSAreaInformation; }
            set { _GPSAreaInformation = value; }
        }

        #endregion Property

        #region 멤버변수 Private Fields

        /*EXIF*/

        private String _ImageWidth          = String.Empty;
        /// <summary>
        /// Each backing field is initialized inline, so the implicit parameterless constructor
        /// leaves no property null until a caller assigns null.
        /// </summary>
        private String _ImageHeight         = String.Empty;
        private String _GPSVersionID        = String.Empty;
        private String _GPSAltitudeRef      = String.Empty;

        private String _StripOffsets        = String.Empty;
        private String _RowsPerStrip        = String.Empty;
        private String _StripByteCounts     = String.Empty;
        private String _PixelXDimension     = String.Empty;
        private String _PixelYDimension     = String.Empty;
        private String _BitsPerSample       = String.Empty;
        private String _Compression         = String.Empty;
        private String _PhotometricInterpretation = String.Empty;
        private String _Orientation         = String.Empty;
        private String _SamplesPerPixel     = String.Empty;
        private String _PlanarConfiguration = String.Empty;
        private String _YCbCrSubSampling    = String.Empty;
        private String _YCbCrPositioning    = String.Empty;
        private String _ResolutionUnit      = String.Empty;
        private String _TransferFunction    = String.Empty;
        private String _ColorSpace          = String.Empty;
        private String _ExposureProgram     = String.Empty;
        private String _ISOSpeedRatings     = String.Empty;
        private String _MeteringMode        = String.Empty;
        private String _LightSource         = String.Empty;
        private String _Flash               = String.Empty;
        private String _SubjectArea         = String.Empty;
        private String _FocalPlaneResolutionUnit = String.Empty;
        private String _SubjectLocation     = String.Empty;
        private String _SensingMethod       = String.Empty;
        private String _CustomRendered      = String.Empty;
        private String _ExposureMode        = String.Empty;
        private String _WhiteBalance        = String.Empty;
        private String _FocalLengthIn35mmFilm = String.Empty;
        private String _SceneCaptureType    = String.Empty;
        private String _Contrast            = String.Empty;
        private String _Saturation          = String.Empty;
        private String _Sharpness           = String.Empty;
        private String _SubjectDistanceRange    = String.Empty;
        private String _GPSDifferential     = String.Empty;
        private String _ShutterSpeedValue   = String.Empty;
        private String _BrightnessValue     = String.Empty;
        private String _ExposureBiasValue   = String.Empty;
        private String _JPEGInterchangeFormat       = String.Empty;
        private String _JPEGInterchangeFormatLength = String.Empty;
        private String _XResolution         = String.Empty;
        private String _YResolution         = String.Empty;
        private String _WhitePoint          = String.Empty;
        private String _PrimaryChromaticities = String.Empty;
        private String _YCbCrCoefficients   = String.Empty;
        private String _ReferenceBlackWhite = String.Empty;
        private String _CompressedBitsPerPixel  = String.Empty;
        private String _ExposureTime        = String.Empty;
        private String _FNumber             = String.Empty;
        private String _ApertureValue       = String.Empty;
        private String _MaxApertureValue    = String.Empty;
        private String _SubjectDistance     = String.Empty;
        private String _FocalLength         = String.Empty;
        private String _FlashEnergy         = String.Empty;
        private String _FocalPlaneXResolution   = String.Empty;
        private String _FocalPlaneYResolution   = String.Empty;
        private String _ExposureIndex       = String.Empty;
        private String _DigitalZoomRatio    = String.Empty;
        private String _GainControl         = String.Empty;
        private String _GPSLatitude         = String.Empty;
        private String _GPSLongitude        = String.Empty;
        private String _GPSAltitude         = String.Empty;
        private String _GPSTimeStamp        = String.Empty;
        private String _GPSDOP              = String.Empty;
        private String _GPSSpeed            = String.Empty;
        private String _GPSTrack            = String.Empty;
        private String _GPSImgDirection     = String.Empty;
        private String _GPSDestLatitude     = String.Empty;
        private String _GPSDestLongitude    = String.Empty;
        private String _GPSDestBearing      = String.Empty;
        private String _GPSDestDistance     = String.Empty;
        private String _DateTime            = String.Empty;
        private String _ImageDescription    = String.Empty;
        private String _Make                = String.Empty;
        private String _Model               = String.Empty;
        private String _Software            = String.Empty;
        private String _Artist              = String.Empty;
        private String _Copyright           = String.Empty;
        private String _RelatedSoundFile    = String.Empty;
        private String _DateTimeOriginal    = String.Empty;
        private String _DateTimeDigitized   = String.Empty;
        private String _SubSecTime          = String.Empty;
        private String _SubSecTimeOriginal  = String.Empty;
        private String _SubSecTimeDigitized = String.Empty;
        private String _ImageUniqueID       = String.Empty;
        private String _SpectralSensitivity = String.Empty;
        private String _GPSLatitudeRef      = String.Empty;
        private String _GPSLongitudeRef     = String.Empty;
        private String _GPSSatellites       = String.Empty;
        private String _GPSStatus           = String.Empty;
        private String _GPSMeasureMode      = String.Empty;
        private String _GPSSpeedRef         = String.Empty;
        private String _GPSTrackRef         = String.Empty;
        private String _GPSImgDirectionRef  = String.Empty;
        private String _GPSMapDatum         = String.Empty;
        private String _GPSDestLatitudeRef  = String.Empty;
        private String _GPSDestLongitudeRef = String.Empty;
        private String _GPSDestBearingRef   = String.Empty;
        private String _GPSDestDistanceRef  = String.Empty;
        private String _GPSDateStamp        = String.Empty;
        private String _OECF                = String.Empty;
        private String _SpatialFrequencyResponse = String.Empty;
        private String _FileSource          = String.Empty;
        private String _SceneType           = String.Empty;
        private String _CFAPattern          = String.Empty;
        private String _DeviceSettingDescription    = String.Empty;
        private String _ExifVersion         = String.Empty;
        private String _FlashpixVersion     = String.Empty;
        private String _ComponentsConfiguration = String.Empty;
        private String _MakerNote           = String.Empty;
        private String _UserComment         = String.Empty;
        private String _GPSProcessingMethod = String.Empty;
        /// <summary>
        /// Adding a tag takes a field initialized to String.Empty plus a matching property above.
        /// Leaving out the initializer would make that one property return null on a fresh instance
        /// while all others return "".
        /// </summary>
        private String _GPSAreaInformation  = String.Empty;

        #endregion Private Fields
    }
}
