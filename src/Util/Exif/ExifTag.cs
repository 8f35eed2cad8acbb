namespace Com.Obtarix.KUpload.Util.Exif
{
    /// <summary>
    /// Informs information of Exif tags.
    /// </summary>
    public sealed class ExifTag
    {
        /// <summary>
        /// The id is fixed by the constructor and has no setter. Nothing in this class prevents two
        /// tags from sharing an id.
        /// </summary>
        int _id;
        string _description;
        string _fieldName;
        /// <summary>
        /// The value stays null until the Value setter is called, because the constructor does not
        /// assign it.
        /// </summary>
        string _value;
        /// <summary>
        /// Id of the tag.
        /// </summary>
        public int Id
        {
            get
            {
                return _id;
            }
        }
        /// <summary>
        /// Description of the tag.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }
        /// <summary>
        /// Title of the tag.
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
        }
        /// <summary>
        /// Value of the tag.
        /// </summary>
        public string Value
        {
            // Returns null for a tag whose value was never set.
            get { return _value; }
            set { _value = value; }
        }
        /// <summary>
        /// Initializes a new instance of the ExifTag class.
        /// </summary>
        /// <param name="id">Id of the tag</param>
        /// <param name="fieldName">Title of the tag.</param>
        /// <param name="description">Description of the tag.</param>
        public ExifTag(int id, string fieldName, string description)
        {
            _id = id;
            _description = description;
            _fieldName = fieldName;
        }
        /// <summary>
        /// Returns a string that represents the tag
        /// </summary>
        /// <returns>A string that represents the tag</returns>
        public override string ToString()
        {
            // A null Value or Description formats as empty text. An unset tag therefore prints as
            // "desc (name) = " with nothing after the equals sign.
            return string.Format("{0} ({1}) = {2}", Description, FieldName, Value);
        }
    }
}
