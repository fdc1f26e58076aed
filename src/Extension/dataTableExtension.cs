using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;

namespace ClsDatabase.Extension
{
    /// <summary>
    /// datatable 扩展方法
    /// </summary>
    public static class DataTableExtension
    {
        /// <summary>
        /// 获取列数据
        /// <code>
        ///     var data = dataTable.Columns["column_name"].GetColumnData();
        /// </code>
        /// </summary>
        /// <param name="column">列</param>
        /// <returns>返回列数据</returns>
        public static IEnumerable<string> GetColumnData(this DataColumn column)
        {
            // The query is lazy, so rows are read each time it is enumerated and reflect the table
            // at that moment; a DBNull cell yields an empty string.
            return column.Table.Rows.Cast<DataRow>().Select(row => row[column.ColumnName].ToString());
        }

        /// <summary>
        /// dataTable转指定class list对象（根据datatable建设动态类型）
        /// <code>
        ///     var data = table.ToList&lt;T&gt;();
        /// </code>
        /// </summary>
        /// <typeparam name="T">acclass type</typeparam>
        /// <param name="dt">datatable对象</param>
        /// <returns>返回指定对象的列表</returns>
        public static List<T> ToList<T>(this DataTable dt)
        {
            // Column names are matched to property names exactly, case included, so a column
            // "User_ID" does not fill a property "user_id".
            List<string> columnNames = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            PropertyInfo[] objectProperties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            return dt.AsEnumerable().Select(dataRow =>
            {
                // T needs a public parameterless constructor, or creation fails at run time.
                var returnObject = Activator.CreateInstance<T>();
                // A property with no matching column, or whose cell is DBNull, keeps its default
                // value.
                foreach (var property in objectProperties.Where(property => columnNames.Contains(property.Name) && dataRow[property.Name] != DBNull.Value))
                {
                    // The cell is assigned without conversion, so the column type must be
                    // assignable to the property type; an int column into a string property
                    // throws.
                    property.SetValue(returnObject, dataRow[property.Name], null);
                }
                return returnObject;
            }).ToList();
        }

        /// <summary>
        /// datatable转xml
        /// <code>string xml = dataTable.ToXml ( "<see cref="rootName"/>" );</code>
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <param name="rootName">描述 xml 的 type 属性值定义节点名称 table时,如需将数据列名称作为节点名称,赋值为空即可</param>
        /// <returns>返回 xml xdocument</returns>
        public static XDocument ToXml(this DataTable dataTable, string rootName)
        {
            XDocument xml = new XDocument { Declaration = new XDeclaration("1.0", "utf-8", "") };
            // An empty root name takes "DocumentElement", the root DataTable.WriteXml gives a table.
            xml.Add(new XElement(string.IsNullOrEmpty(rootName) ? "DocumentElement" : rootName));
            foreach (DataRow row in dataTable.Rows)
            {
                // Each row becomes one element named after the table, so the table needs a valid
                // XML name.
                XElement xElement = new XElement(dataTable.TableName);
                foreach (DataColumn column in dataTable.Columns)
                {
                    // Only space characters are trimmed, not tabs or newlines; a DBNull cell
                    // becomes an empty element.
                    xElement.Add(new XElement(column.ColumnName, row[column].ToString().Trim(' ')));
                }
                // Root was added just above, so this check always passes here.
                if (xml.Root != null) xml.Root.Add(xElement);
            }
            return xml;
        }
    }
}
