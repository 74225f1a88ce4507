/*
 * Builds SqlClient input parameters for the data layer, either from an explicit type or by
 * matching a value's runtime type to a typed factory. The object overload of CreateParameter does
 * the dispatching: it maps null to DBNull, known types to their DbType or SqlDbType, and anything
 * else to its string form. GetReturnValue reads the parameter named @ReturnValue after a command
 * carrying such a parameter has run.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using Dorvatix.CMS.AiAssistant.Data.Tvp;
using Microsoft.Data.SqlClient;

namespace Dorvatix.CMS.AiAssistant.Data
{
    internal static class SqlParameterHelper
    {
        public static DbParameter CreateParameter(string parameterName, DbType dbType) => new SqlParameter()
        {
            ParameterName = parameterName,
            DbType = dbType,
            Direction = ParameterDirection.Input
        };

        public static int GetReturnValue(DbCommand cmd) => Convert.ToInt32(cmd.Parameters["@ReturnValue"].Value, CultureInfo.InvariantCulture);

        public static DbParameter CreateGuidParameter(string name, Guid value)
        {
            var parameter = CreateParameter(name, DbType.Guid);
            parameter.Value = value;
            return parameter;
        }

        public static DbParameter CreateStringParameter(string name, string value)
        {
            var parameter = CreateParameter(name, DbType.String);
            parameter.Value = value;
            return parameter;
        }

        public static DbParameter CreateIntParameter(string name, int value)
        {
            var parameter = CreateParameter(name, DbType.Int32);
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// Fixed at precision 18 and scale 6, which allows up to 12 digits before the point and 6
        /// after, for example 123456789012.123456.
        /// </summary>
        public static DbParameter CreateDecimalParameter(string name, decimal value) => new SqlParameter()
        {
            ParameterName = name,
            SqlDbType = SqlDbType.Decimal,
            Precision = 18,
            Scale = 6,
            Direction = ParameterDirection.Input,
            Value = value
        };

        public static DbParameter CreateBoolParameter(string name, bool value)
        {
            var parameter = CreateParameter(name, DbType.Boolean);
            parameter.Value = value;
            return parameter;
        }

        public static DbParameter CreateDateTimeOffsetParameter(string name, DateTimeOffset value)
        {
            var parameter = CreateParameter(name, DbType.DateTimeOffset);
            parameter.Value = value;
            return parameter;
        }

        public static DbParameter CreateDateTimeParameter(string name, DateTime value)
        {
            var parameter = CreateParameter(name, DbType.DateTime);
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// No type is set, so the provider infers one from DBNull; the object overload uses this
        /// for null values.
        /// </summary>
        public static DbParameter CreateDbNullParameter(string name) => new SqlParameter()
        {
            ParameterName = name,
            Value = DBNull.Value,
            Direction = ParameterDirection.Input
        };

        /// <summary>
        /// Sends a table-valued parameter: TypeName must name a user-defined table type in the
        /// database, and the DataTable's columns must match that type in order and kind.
        /// </summary>
        public static DbParameter CreateTvpParameter(string name, TvpData tvp)
        {
            return new SqlParameter()
            {
                ParameterName = name,
                SqlDbType = SqlDbType.Structured,
                Direction = ParameterDirection.Input,
                Value = tvp.DataTable,
                TypeName = tvp.TypeName
            };
        }

        /// <summary>
        /// Private, so byte arrays reach it only through the object overload of CreateParameter.
        /// </summary>
        private static DbParameter CreateBinaryParameter(string name, byte[] value)
        {
            return new SqlParameter(name, SqlDbType.VarBinary)
            {
                Value = value
            };
        }

        public static DbParameter CreateParameter(string name, object value)
        {
            // Arms are tested from top to bottom, and null is handled first, so the fallback
            // always receives a non-null value. Example: a long 42 matches no arm and becomes the
            // string parameter "42".
            return value switch
            {
                null => CreateDbNullParameter(name),
                int intValue => CreateIntParameter(name, intValue),
                bool boolValue => CreateBoolParameter(name, boolValue),
                decimal decimalValue => CreateDecimalParameter(name, decimalValue),
                Guid guidValue => CreateGuidParameter(name, guidValue),
                DateTimeOffset dateTimeOffset => CreateDateTimeOffsetParameter(name, dateTimeOffset),
                DateTime dateTime => CreateDateTimeParameter(name, dateTime),
                TvpData tvpData => CreateTvpParameter(name, tvpData),
                byte[] byteArray => CreateBinaryParameter(name, byteArray),
                // Enum columns are stored as int, so enum values go as their number, not their name.
                Enum enumValue => CreateIntParameter(name, Convert.ToInt32(enumValue, CultureInfo.InvariantCulture)),
                _ => CreateStringParameter(name, value?.ToString() ?? string.Empty)
            };
        }
    }
}
