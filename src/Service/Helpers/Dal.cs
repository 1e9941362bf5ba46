/*
 * Reflection helpers that turn model objects into UPDATE text, per-column value lists, a DataTable
 * or a name-to-value dictionary. Column names come from the SQLite ColumnAttribute when it is set
 * and from the property name otherwise. DateOnly values become yyyy-MM-dd text in every helper, so
 * all of them name and format columns alike. Only public instance properties are read.
 */
using SQLite;
using System.Reflection;
using System.Data;
using System.Text;

namespace AlreBex.Service.Helpers
{


    public partial class Dal
    {
        /// <summary>
        /// Async SQLite connection kept per instance and open to derived types.
        /// </summary>
        protected SQLiteAsyncConnection db;


        // Method to build SQL update statement from properties
        protected static string GetUpdateSql(string modelType, IDictionary<string, object> forUpdate)
        {
            // Builds UPDATE text with one ? for each key of forUpdate, in key order, and ends it
            // with a WHERE on the KEY_CONSTRAINT_NAME column. Users with Name and Age gives UPDATE
            // Users SET Name = ?, Age = ? followed by that WHERE. Values must be bound in the same
            // order, with the key value last. An empty dictionary leaves SET followed by nothing.
            string[] columns = forUpdate!.Keys.ToArray();

            // Start building the SQL string
            var sb = new StringBuilder();

            sb.Append($"UPDATE {modelType} SET ");

            // Append each column in the form "ColumnName = ?"
            for (int i = 0; i < columns.Length; i++)
            {
                sb.Append(columns[i]).Append(" = ?");
                if (i < columns.Length - 1) sb.Append(", ");
            }

            sb.Append(@$"  WHERE {KEY_CONSTRAINT_NAME} = ?");

            return sb.ToString();
        }
        /// <summary>
        /// Builds the same text as above from an array of column names, in array order.
        /// </summary>
        protected static string GetUpdateSql(string modelType, string[] columns)
        {
            // Start building the SQL string
            var sb = new StringBuilder();

            sb.Append($"UPDATE {modelType} SET ");

            // Append each column in the form "ColumnName = ?"
            for (int i = 0; i < columns.Length; i++)
            {
                sb.Append(columns[i]).Append(" = ?");
                if (i < columns.Length - 1) sb.Append(", ");
            }

            sb.Append(@$"  WHERE {KEY_CONSTRAINT_NAME} = ?");

            return sb.ToString();
        }

        protected static IDictionary<string, object> ToSqlParameters<TModelType>(IEnumerable<TModelType> items, string primaryKey)
        {
            // Returns one entry per column, each mapping to a list with that column's value for
            // every item, in item order. The primaryKey entry is added first, read from each
            // item's ToDictionary view. For two users with keys 1 and 2 and a Name property, the
            // result is key: [1, 2], Name: [a, b].
            var dict = new Dictionary<string, object>();


            var enumerator = items.GetEnumerator();
            // Looks only at the first element: an empty sequence or a null first item yields an
            // empty dictionary. items is enumerated again later, so it must be re-enumerable.
            var isNull = enumerator.MoveNext() == false || enumerator.Current == null;
            enumerator.Dispose();


            if (isNull)
            {
                return new Dictionary<string, object>();

            }


            // For object-typed sequences, the runtime type of the first item decides which
            // properties are read, so all items should share that type.
            var modelType = (typeof(TModelType) != typeof(object)) ? typeof(TModelType) : items.First()!.GetType();


            var primaryKeyValues = new List<object?>();
            foreach (var item in items)
            {
                var dictItem = ToDictionary(item);
                // The indexer throws KeyNotFoundException when no property or column name equals
                // primaryKey.
                primaryKeyValues.Add(dictItem[primaryKey]);
            }
            dict.Add(primaryKey, primaryKeyValues);

            var properties = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var prop in properties)
            {
                // Get column name from ColumnAttribute or fallback to property name
                var columnName = (prop.GetCustomAttribute(typeof(ColumnAttribute)) as ColumnAttribute)?.Name ?? prop.Name;

                // Check if the attribute is [PrimaryKey], and if it is, use it as the key
                if (prop.GetCustomAttribute(typeof(PrimaryKeyAttribute)) is not null)
                {
                    columnName = columnName ?? prop.Name;
                    // The key column is skipped here only when its property carries [PrimaryKey].
                    // The key property therefore needs that attribute, since dict.Add throws on a
                    // name that was already added.
                    if (primaryKey.Equals(columnName))
                    {
                        continue;
                    }
                }

                var columnData = new List<object?>();

                foreach (var item in items)
                {

                    var value = prop.GetValue(item);
                    // Handle DateOnly type and convert to string in the desired format
                    if (prop.PropertyType == typeof(DateOnly?) || prop.PropertyType == typeof(DateOnly))
                    {
                        if (value is DateOnly dateValue)
                        {
                            // Format DateOnly as "yyyy-MM-dd" (for example)
                            value = dateValue.ToString("yyyy-MM-dd"); // Customize the format as needed
                        }
                    }

                    columnData.Add(value);
                }

                dict.Add(columnName, columnData);
            }

            // Return a DataTable with the built columns and rows
            return dict;
        }

        /// <summary>
        /// Wraps the single item in a one-element array and reuses the sequence overload.
        /// </summary>
        protected static DataTable ToDataTable<TModelType>(TModelType item)
        {
            return ToDataTable(new TModelType[] { item });
        }

        protected static DataTable ToDataTable<TModelType>(IEnumerable<TModelType> items)
        {
            // Create a new DataTable
            var dataTable = new DataTable();


            // Looks at the first element the same way: empty input or a null first item returns a
            // DataTable without columns.
            var enumerator = items.GetEnumerator();
            var isNull = enumerator.MoveNext() == false || enumerator.Current == null;
            enumerator.Dispose();

            if (isNull)
            {
                return dataTable;
            }


            var modelType = (typeof(TModelType) != typeof(object)) ? typeof(TModelType) : items.First()!.GetType();

            var properties = modelType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var prop in properties)
            {
                // Get column name from ColumnAttribute or fallback to property name
                var columnName = (prop.GetCustomAttribute(typeof(ColumnAttribute)) as ColumnAttribute)?.Name ?? prop.Name;

                // Determine the column's data type
                var columnType = prop.PropertyType;

                // Handle DBNull for nullable types (if necessary)
                if (columnType.IsGenericType && columnType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // DataTable columns take the underlying type, so int? becomes an int column,
                    // and nulls are written as DBNull below.
                    columnType = Nullable.GetUnderlyingType(columnType);
                }

                // A DateOnly value is stored as its text (see below)
                if (columnType == typeof(DateOnly))
                {
                    // The column is typed string to match the yyyy-MM-dd text written into it.
                    columnType = typeof(string);
                }

                // Add a column to the DataTable based on the model property
                dataTable.Columns.Add(columnName, columnType);
            }

            // Add rows for each model in the collection
            foreach (var item in items)
            {
                // Rows follow item order, and each property is written under the same column name
                // that was computed when the columns were added.
                var dataRow = dataTable.NewRow(); // Create a new row

                // Iterate through the properties and set values in the row
                foreach (var prop in properties)
                {
                    var value = prop.GetValue(item);
                    var columnName = (prop.GetCustomAttribute(typeof(ColumnAttribute)) as ColumnAttribute)?.Name ?? prop.Name;

                    // Handle DateOnly type and convert to string in the desired format
                    if (prop.PropertyType == typeof(DateOnly?) || prop.PropertyType == typeof(DateOnly))
                    {
                        if (value is DateOnly dateValue)
                        {
                            // Format DateOnly as "yyyy-MM-dd" (for example)
                            value = dateValue.ToString("yyyy-MM-dd"); // Customize the format as needed
                        }
                    }


                    // Nulls become DBNull.Value, which a DataRow accepts for any column type.
                    dataRow[columnName] = value ?? DBNull.Value; // Set property value in the row
                }

                dataTable.Rows.Add(dataRow); // Add the row to the DataTable
            }

            // Return a DataTable with the built columns and rows
            return dataTable;
        }



        // Utility to convert Model to Dictionary
        protected static Dictionary<string, object?> ToDictionary(object? obj, Type? type = null)
        {
            // The result dictionary
            var dictionary = new Dictionary<string, object?>();

            // If the object is null, return empty dictionary
            if (obj is null) return dictionary;

            // Get the type of the object if not explicitly passed
            var objectType = type ?? obj.GetType();

            // Get all public properties of the object
            var properties = objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // Duplicate column names, such as two properties mapped to the same [Column] name,
            // make Add throw.
            foreach (var prop in properties)
            {
                var value = prop.GetValue(obj); // Get value from the object for each property
                var columnName = prop.Name; // Default to property name

                // Check for [Column] attribute and get its name
                if (prop.GetCustomAttribute(typeof(ColumnAttribute)) is ColumnAttribute columnAttribute)
                {
                    columnName = columnAttribute.Name ?? prop.Name; // Use the name from [Column] or default to prop.Name
                }

                // Handle DateOnly type, convert it to string (yyyy-MM-dd) if the value is not null
                if (prop.PropertyType == typeof(DateOnly?) || prop.PropertyType == typeof(DateOnly))
                {
                    if (value is DateOnly dateValue) // If DateOnly, convert
                    {
                        // Format DateOnly as "yyyy-MM-dd"
                        value = dateValue.ToString("yyyy-MM-dd"); // Customize format as needed
                    }
                }

                // Add the property name (or custom name) and its value to the dictionary
                dictionary.Add(columnName, value);
            }

            return dictionary;
        }


    }
}
