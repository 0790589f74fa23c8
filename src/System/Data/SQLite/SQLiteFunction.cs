using System;

namespace System.Data.SQLite
{
    #region CollationTypeEnum
    /// <summary>
    /// Valid collation types for the COLLATE parameter of the CreateCollation method.
    /// Custom CollationTypes for use with CreateCollation must be >= 100.
    /// </summary>
    public enum CollationTypeEnum
    {
        /// <summary>
        /// Compares string data using memcmp(), regardless of text encoding.
        /// </summary>
        Binary = 1,
        /// <summary>
        /// The same as binary, except the 26 upper case characters of ASCII are folded to their lower case equivalents before the comparison is performed. Note that only ASCII characters are case folded. SQLite does not attempt to do full UTF case folding due to the size of the tables required.
        /// </summary>
        NoCase = 2,
        /// <summary>
        /// The same as binary, except the string is reversed before the comparison is performed.
        /// </summary>
        Reverse = 3,
        /// <summary>
        /// A custom Collation type. Type must be >= 100
        /// </summary>
        Custom = 0,
    }
    #endregion

    #region CollationEncodingEnum
    /// <summary>
    /// Valid text encodings that a collation method may expect/convert
    /// </summary>
    public enum CollationEncodingEnum
    {
        /// <summary>
        /// Collation method expects UTF-8 text
        /// </summary>
        UTF8 = 1,
        /// <summary>
        /// Collation method expects UTF-16 little-endian text
        /// </summary>
        UTF16LE = 2,
        /// <summary>
        /// Collation method expects UTF-16 big-endian text
        /// </summary>
        UTF16BE = 3,
    }
    #endregion

    #region Function Types
    /// <summary>
    /// Creates custom scalar or aggregate functions.
    /// </summary>
    public enum FunctionType
    {
        /// <summary>
        /// Simple scalar types (Integer, String, etc) are available.
        /// A scalar base class is passed to represent the results. Scalar functions can be aggregates in the case of the MAX and MIN() functions, and an optional finalizer can be overridden to consolidate data when multiple resultsets are pooled together.
        /// </summary>
        Scalar = 0,
        /// <summary>
        /// Aggregate types perform operations against result sets.
        /// The SQLiteFunction base class will contain a pointer to a user-defined class instance, created every time a unique resultset is being built - this is where the caller can tabulate his data.
        /// </summary>
        Aggregate = 1,
        /// <summary>
        /// Collation sequences are used to compare string data.
        /// A collation sequence receives two strings, their lengths, and an allocated blob if UserData was set. The resultant value should be -1, 0, or 1 depending on whether the first string is less-than, equal to, or greater-than the second string. The blob userdata is the same object used when creating the collation sequence.
        /// </summary>
        Collation = 2

    }
    #endregion

}
