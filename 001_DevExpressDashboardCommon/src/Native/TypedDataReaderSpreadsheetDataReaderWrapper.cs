/*
 * Turns rows of a spreadsheet reader into strongly typed values for a typed data reader base. The
 * constructor builds one column per selected schema field, each with a value container chosen by
 * the field's type, and records the schema index each column came from. ReadRow advances the
 * reader and has each container read its cell at that mapped index. Containers hold the current
 * value and a null flag: listed types get dedicated containers, other types fall back to a boxing
 * container, and a wrapper converts another container's value through a compiled System.Convert
 * call. A filter that uses the aggregate function is rejected up front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.DataProcessing.InMemoryDataProcessor;
using DevExpress.Data.PivotGrid;
using DevExpress.PivotGrid.Criteria;
using DevExpress.PivotGrid.CriteriaVisitors;
using DevExpress.Data.Filtering;
using DevExpress.DataAccess.Native.Excel;
using DevExpress.DataProcessing;
using System.Data;
using DevExpress.DataAccess.Excel;
using System.Linq.Expressions;
using System.Globalization;
using DevExpress.SpreadsheetSource;

namespace DevExpress.DashboardCommon.Native {
    public class TypedDataReaderSpreadsheetDataReaderWrapper : TypedDataReaderWrapperBase {
        readonly ISpreadsheetDataReader dataReader;
        readonly CultureInfo culture;
        readonly int[] columnsSchemaMap;

        /// <summary>
        /// The array is sized to the selected-field count, so j ends exactly at its length.
        /// Example: schema [A selected, B not, C selected] yields two columns, A then C, each a
        /// TypedDataReaderColumn of the field's type carrying that field's container.
        /// </summary>
        static TypedDataReaderColumnBase[] GetColumns( ISpreadsheetDataReader dataReader, IList<FieldInfo> schema) {
            TypedDataReaderColumnBase[] columns = new TypedDataReaderColumnBase[schema.Count(f => f.Selected)];
            for(int i = 0, j = 0; i < schema.Count; i++) {
                if(schema[i].Selected) {
                    var valueContainer = ValueContainerBase.GetContainer(schema[i].Type);
                    columns[j++] = GenericActivator.New<TypedDataReaderColumnBase>(typeof(TypedDataReaderColumn<>), schema[i].Type, schema[i].Name, valueContainer);
                }
            }
            return columns;
        }
        /// <summary>
        /// A null filter passes through unchanged. ReferenceEquals avoids any == overload the
        /// operator type may declare.
        /// </summary>
        static CriteriaOperator CheckFilter(CriteriaOperator filter) {
            if(!ReferenceEquals(filter, null) && BaseCriteriaChecker.Check(filter, AggrFunction.FunctionName))
                throw new DataSourceFilterContainsAggrFunctionException();
            return filter;
        }

        /// <summary>
        /// GetColumns and CheckFilter run inside the base initializer, so a forbidden filter throws
        /// before any field of this object is set.
        /// </summary>
        public TypedDataReaderSpreadsheetDataReaderWrapper(ISpreadsheetDataReader dataReader, IList<FieldInfo> schema, CultureInfo culture,
            CriteriaOperator filterCriteria, int numberOfRows)
            : base(GetColumns(dataReader, schema), CheckFilter(filterCriteria), numberOfRows) {
            this.dataReader = dataReader;
            this.culture = culture;
            // This repeats the walk in GetColumns, so column j maps to the schema index of the
            // j-th selected field. In the A/B/C example the map is [0, 2]: cells are read by
            // schema position, not column position.
            this.columnsSchemaMap = new int[Columns.Length];
            for(int i = 0, j = 0; i < schema.Count; i++) {
                if(schema[i].Selected) {
                    columnsSchemaMap[j++] = i;
                }
            }
        }
        /// <summary>
        /// When the reader is exhausted, false is returned without touching the containers. Each
        /// container overwrites its Value and IsNull in place, so a row's values last only until
        /// the next ReadRow.
        /// </summary>
        protected override bool ReadRow() {
            if(!dataReader.Read())
                return false;
            for(int i = 0; i < Columns.Length; i++) {
                Columns[i].ValueContainer.Read(dataReader, culture, columnsSchemaMap[i]);
            }
            return true;
        }
    }
    public abstract class TypedDataReaderColumnBase {
        readonly string name;

        public string Name { get { return this.name; } }
        public abstract Type Type { get; }
        public abstract ValueContainerBase ValueContainer { get; }

        protected TypedDataReaderColumnBase(string name) {
            this.name = name;
        }
    }

    class TypedDataReaderColumn<T> : TypedDataReaderColumnBase {
        readonly ValueContainer<T> typedContainer;
        public override Type Type {
            get { return typeof(T); }
        }
        public override ValueContainerBase ValueContainer {
            get {
                return typedContainer;
            }
        }
        public TypedDataReaderColumn(string name, ValueContainer<T> typedContainer) : base(name) {
            this.typedContainer = typedContainer;
        }
    }
    /// <summary>
    /// IsNull has to be checked before Value. The shown containers leave Value unchanged on a null
    /// cell, so it still holds the previous row's value.
    /// </summary>
    public abstract class ValueContainerBase {
        public bool IsNull { get; protected set; }
        /// <summary>
        /// Only exact type matches pick a dedicated container. Nullable types, enums and any
        /// unlisted type get ValueContainerWithBoxing for that type, created through
        /// GenericActivator.
        /// </summary>
        public static ValueContainerBase GetContainer(Type sourceType) {
            if(sourceType == typeof(bool))
                return new BoolValueContainer();
            if(sourceType == typeof(char))
                return new CharValueContainer();
            if(sourceType == typeof(byte))
                return new ByteValueContainer();
            if(sourceType == typeof(Int16))
                return new Int16ValueContainer();
            if(sourceType == typeof(Int32))
                return new Int32ValueContainer();
            if(sourceType == typeof(Int64))
                return new Int64ValueContainer();
            if(sourceType == typeof(SByte))
                return new SByteValueContainer();
            if(sourceType == typeof(UInt16))
                return new UInt16ValueContainer();
            if(sourceType == typeof(UInt32))
                return new UInt32ValueContainer();
            if(sourceType == typeof(UInt64))
                return new UInt64ValueContainer();
            if(sourceType == typeof(float))
                return new FloatValueContainer();
            if(sourceType == typeof(double))
                return new DoubleValueContainer();
            if(sourceType == typeof(decimal))
                return new DecimalValueContainer();
            if(sourceType == typeof(string))
                return new StringValueContainer();
            if(sourceType == typeof(DateTime))
                return new DateTimeValueContainer();
            if(sourceType == typeof(Guid))
                return new GuidValueContainer();
            if(sourceType == typeof(TimeSpan))
                return new TimeSpanValueContainer();
            return GenericActivator.New<ValueContainerBase>(typeof(ValueContainerWithBoxing<>), sourceType);
        }
        public abstract void Read(IDataReader reader, int colIndex);
        public abstract void Read(ISpreadsheetDataReader reader, CultureInfo culture, int colIndex);
    }
    abstract class ValueContainer<T> : ValueContainerBase {
        public T Value { get; protected set; }
    }
    class ValueContainerWrapper<TOut, TIn> : ValueContainer<TOut> {
        Func<TIn, TOut> converter;
        ValueContainer<TIn> internalContainer;
        /// <summary>
        /// The System.Convert method is chosen by the target type and looked up with an overload
        /// whose single parameter is exactly TIn. It is compiled into a delegate once here, so
        /// per-row reads cost a single delegate call. Example: TIn double and TOut Int32 compile
        /// Convert.ToInt32(double).
        /// </summary>
        public ValueContainerWrapper(ValueContainer<TIn> internalContainer) {
            this.internalContainer = internalContainer;
            string methodName = null;
            if(typeof(TOut) == typeof(bool)) methodName = "ToBoolean";
            else if(typeof(TOut) == typeof(char)) methodName = "ToChar";
            else if(typeof(TOut) == typeof(byte)) methodName = "ToByte";
            else if(typeof(TOut) == typeof(Int16)) methodName = "ToInt16";
            else if(typeof(TOut) == typeof(Int32)) methodName = "ToInt32";
            else if(typeof(TOut) == typeof(Int64)) methodName = "ToInt64";
            else if(typeof(TOut) == typeof(SByte)) methodName = "ToSByte";
            else if(typeof(TOut) == typeof(UInt16)) methodName = "ToUInt16";
            else if(typeof(TOut) == typeof(UInt32)) methodName = "ToUInt32";
            else if(typeof(TOut) == typeof(UInt64)) methodName = "ToUInt64";
            else if(typeof(TOut) == typeof(float)) methodName = "ToSingle";
            else if(typeof(TOut) == typeof(double)) methodName = "ToDouble";
            else if(typeof(TOut) == typeof(decimal)) methodName = "ToDecimal";
            else if(typeof(TOut) == typeof(string)) methodName = "ToString";
            else if(typeof(TOut) == typeof(DateTime)) methodName = "ToDateTime";
            // One exception covers both failures: a target type outside the list (such as Guid or
            // TimeSpan), and a listed target with no Convert overload taking TIn.
            var exception = new NotSupportedException(string.Concat("Conversion to ", typeof(TOut), " is not supported. System.Convert type does not have an appropriate method."));
            if(string.IsNullOrEmpty(methodName))
                throw exception;
            var convertMethod = typeof(Convert).GetMethod(methodName, new Type[] { typeof(TIn) });
            if(convertMethod == null)
                throw exception;
            var paramExp = Expression.Parameter(typeof(TIn));
            Expression body = Expression.Call(null, convertMethod, paramExp);
            converter = (Func<TIn, TOut>)Expression.Lambda(body, paramExp).Compile();
        }
        /// <summary>
        /// The inner container reads the raw cell, then its null flag is copied; conversion runs
        /// only for non-null values.
        /// </summary>
        public override void Read(IDataReader reader, int colIndex) {
            internalContainer.Read(reader, colIndex);
            IsNull = internalContainer.IsNull;
            if(!IsNull) {
                Value = converter(internalContainer.Value);
            }
        }
        public override void Read(ISpreadsheetDataReader reader, CultureInfo culture, int colIndex) {
            internalContainer.Read(reader, culture, colIndex);
            IsNull = internalContainer.IsNull;
            if(!IsNull)
                Value = converter(internalContainer.Value);
        }
    }
    class ValueContainerWithBoxing<T> : ValueContainer<T> {
        /// <summary>
        /// This is an unboxing cast, so it throws InvalidCastException whenever the boxed runtime
        /// type is not exactly T.
        /// </summary>
        public override void Read(IDataReader reader, int colIndex) {
            IsNull = reader.IsDBNull(colIndex);
            if(!IsNull)
                Value = (T)reader.GetValue(colIndex);
        }
        /// <summary>
        /// Spreadsheet cells are read as display text for the given culture. The text is used
        /// directly when it already is a T (for example when T is string); otherwise it goes
        /// through T's TypeDescriptor converter with the same culture, which may throw if the text
        /// cannot be parsed.
        /// </summary>
        public override void Read(ISpreadsheetDataReader reader, CultureInfo culture, int colIndex) {
            IsNull = reader.IsNull(colIndex);
            if(IsNull)
                return;
            object val = reader.GetDisplayText(colIndex, culture);
            IsNull = val == null;
            if(!IsNull) {
                Value = val is T ? (T)val : (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(null, culture, val);
            }
        }
    }
    class TimeSpanValueContainer : ValueContainer<TimeSpan> {
        /// <summary>
        /// The raw value is either already a TimeSpan or a number of seconds. Example: 90.5 becomes
        /// 1 minute 30.5 seconds.
        /// </summary>
        public override void Read(IDataReader reader, int colIndex) {
            IsNull = reader.IsDBNull(colIndex);
            if(!IsNull) {
                var rawValue = reader.GetValue(colIndex);
                if(rawValue is TimeSpan) {
                    Value = (TimeSpan)rawValue;
                    return;
                }
                var val = Convert.ToDouble(rawValue);
                // Values within 0.0005 seconds of either TimeSpan limit are mapped straight to
                // MaxValue or MinValue. This avoids rebuilding them through FromSeconds from a
                // double that may not land back inside the range.
                if(val > TimeSpan.MaxValue.TotalSeconds - 0.0005 && val < TimeSpan.MaxValue.TotalSeconds + 0.0005) {
                    Value = TimeSpan.MaxValue;
                }
                else if(val < TimeSpan.MinValue.TotalSeconds + 0.0005 && val > TimeSpan.MinValue.TotalSeconds - 0.0005) {
                    Value = TimeSpan.MinValue;
                }
                else
                    Value = TimeSpan.FromSeconds(val);
            }
        }
        /// <summary>
        /// The cell is read as a DateTime. Before year 1900, only the time of day counts as the
        /// duration; for example, a value of 06:30 on a year-1 date gives 6 hours 30 minutes.
        /// Otherwise the duration is the offset from ExcelDataLoaderHelper.BaseDateTime.
        /// </summary>
        public override void Read(ISpreadsheetDataReader dataReader, CultureInfo culture, int colIndex) {
            IsNull = dataReader.IsNull(colIndex);
            if(!IsNull) {
                var val = dataReader.GetDateTime(colIndex);
                Value = val.Year < 1900 ? val.TimeOfDay : val - ExcelDataLoaderHelper.BaseDateTime;
            }
        }
    }
}
