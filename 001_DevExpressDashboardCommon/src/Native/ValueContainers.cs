/*
 * Holds the current value of one typed column and fills it from either a database reader or a
 * spreadsheet reader. ReaderValueContainer keeps two delegates, one reading the typed value from
 * an IDataReader and one converting a spreadsheet cell's display text with a culture; each
 * concrete container only supplies that pair for its type. Every Read sets IsNull first and writes
 * Value only for a non-null cell, so after a null cell Value still holds the previous row's value
 * and callers must check IsNull.
 */
using System;
using System.Data;
using System.Globalization;
using DevExpress.SpreadsheetSource;

namespace DevExpress.DashboardCommon.Native {
    /// <summary>
    /// The containers that ValueContainerBase.GetContainer creates, one per column type. A database
    /// reader gives typed values; a spreadsheet cell's text is converted in the reader's culture.
    /// </summary>
    abstract class ReaderValueContainer<T> : ValueContainer<T> {
        readonly Func<IDataReader, int, T> readValue;
        /// <summary>
        /// Receives the cell's display text obtained for the same culture it is then converted
        /// with, so in a culture with a comma decimal separator the text "1,5" parses back to 1.5
        /// for a double.
        /// </summary>
        readonly Func<object, CultureInfo, T> convertText;
        protected ReaderValueContainer(Func<IDataReader, int, T> readValue, Func<object, CultureInfo, T> convertText) {
            this.readValue = readValue;
            this.convertText = convertText;
        }
        public override void Read(IDataReader reader, int colIndex) {
            IsNull = reader.IsDBNull(colIndex);
            if(!IsNull)
                Value = readValue(reader, colIndex);
        }
        /// <summary>
        /// Cells are read as text and parsed, so text that cannot be parsed as T throws from the
        /// Convert call, for example a FormatException for letters in an Int32 column.
        /// </summary>
        public override void Read(ISpreadsheetDataReader reader, CultureInfo culture, int colIndex) {
            IsNull = reader.IsNull(colIndex);
            if(!IsNull)
                Value = convertText(reader.GetDisplayText(colIndex, culture), culture);
        }
    }

    class BoolValueContainer : ReaderValueContainer<bool> { public BoolValueContainer() : base((r, i) => r.GetBoolean(i), (v, c) => Convert.ToBoolean(v, c)) { } }
    class CharValueContainer : ReaderValueContainer<char> { public CharValueContainer() : base((r, i) => r.GetChar(i), (v, c) => Convert.ToChar(v, c)) { } }
    class ByteValueContainer : ReaderValueContainer<byte> { public ByteValueContainer() : base((r, i) => r.GetByte(i), (v, c) => Convert.ToByte(v, c)) { } }
    class Int16ValueContainer : ReaderValueContainer<Int16> { public Int16ValueContainer() : base((r, i) => r.GetInt16(i), (v, c) => Convert.ToInt16(v, c)) { } }
    class Int32ValueContainer : ReaderValueContainer<Int32> { public Int32ValueContainer() : base((r, i) => r.GetInt32(i), (v, c) => Convert.ToInt32(v, c)) { } }
    class Int64ValueContainer : ReaderValueContainer<Int64> { public Int64ValueContainer() : base((r, i) => r.GetInt64(i), (v, c) => Convert.ToInt64(v, c)) { } }
    /// <summary>
    /// IDataRecord has no getters for SByte or the unsigned types, so these four read the boxed
    /// value and convert it; Convert throws OverflowException for an out-of-range value such as -1
    /// for UInt16.
    /// </summary>
    class SByteValueContainer : ReaderValueContainer<SByte> { public SByteValueContainer() : base((r, i) => Convert.ToSByte(r.GetValue(i)), (v, c) => Convert.ToSByte(v, c)) { } }
    class UInt16ValueContainer : ReaderValueContainer<UInt16> { public UInt16ValueContainer() : base((r, i) => Convert.ToUInt16(r.GetValue(i)), (v, c) => Convert.ToUInt16(v, c)) { } }
    class UInt32ValueContainer : ReaderValueContainer<UInt32> { public UInt32ValueContainer() : base((r, i) => Convert.ToUInt32(r.GetValue(i)), (v, c) => Convert.ToUInt32(v, c)) { } }
    class UInt64ValueContainer : ReaderValueContainer<UInt64> { public UInt64ValueContainer() : base((r, i) => Convert.ToUInt64(r.GetValue(i)), (v, c) => Convert.ToUInt64(v, c)) { } }
    class FloatValueContainer : ReaderValueContainer<float> { public FloatValueContainer() : base((r, i) => r.GetFloat(i), (v, c) => Convert.ToSingle(v, c)) { } }
    class DoubleValueContainer : ReaderValueContainer<double> { public DoubleValueContainer() : base((r, i) => r.GetDouble(i), (v, c) => Convert.ToDouble(v, c)) { } }
    class DecimalValueContainer : ReaderValueContainer<decimal> { public DecimalValueContainer() : base((r, i) => r.GetDecimal(i), (v, c) => Convert.ToDecimal(v, c)) { } }
    class StringValueContainer : ReaderValueContainer<string> { public StringValueContainer() : base((r, i) => r.GetString(i), (v, c) => Convert.ToString(v, c)) { } }
    class GuidValueContainer : ReaderValueContainer<Guid> { public GuidValueContainer() : base((r, i) => r.GetGuid(i), (v, c) => new Guid(Convert.ToString(v, c))) { } }
    class DateTimeValueContainer : ValueContainer<DateTime> {
        public override void Read(IDataReader reader, int colIndex) {
            IsNull = reader.IsDBNull(colIndex);
            if(!IsNull)
                Value = reader.GetDateTime(colIndex);
        }
        /// <summary>
        /// Spreadsheet dates come from GetDateTime instead of being parsed from display text, so
        /// the culture argument is not used here.
        /// </summary>
        public override void Read(ISpreadsheetDataReader reader, CultureInfo culture, int colIndex) {
            IsNull = reader.IsNull(colIndex);
            if(!IsNull)
                Value = reader.GetDateTime(colIndex);
        }
    }
}
