/*
 * Turns a DataTable into a JSON array with one object per row, whose properties are the table's
 * column names in column order. ConvertToString streams that array into a string through a
 * JsonTextWriter, while ConvertToJson builds the same shape as a JArray.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.IO;

namespace JobPingTaiWork
{
    /// <summary> 
    /// DataTable转换成Json格式 
    /// </summary> 
    public static class DataTableToJsonHelper
    {

        /// <summary> 
        /// DataTable转化为json(使用Newtonsoft系列DLL) 
        /// </summary> 
        /// <param name="table"> </param> 
        /// <returns></returns> 
        public static string ConvertToString(DataTable table)
        {
            //创建一个StringWriter 
            StringWriter sw = new StringWriter();
            //创建一个JsonTextWriter,并将StringWriter绑定到JsonTextWriter上 
            JsonWriter jw = new JsonTextWriter(sw);
            //开始写json,将外部对象写为json数组 
            jw.WriteStartArray();
            // A table with no rows yields an empty array, "[]" as text.
            foreach (DataRow row in table.Rows)
            {
                //开始写json,写入的时候是内部对象，对应为单个json对象 
                jw.WriteStartObject();
                foreach (DataColumn column in table.Columns)
                {
                    //写入属性名和值（对应到JsonTextWriter中就是自动添加Property和对应的值） 
                    jw.WritePropertyName(column.ColumnName);
                    // Each value is looked up by column name and handed to WriteValue(object),
                    // which picks the JSON token from the value's runtime type, so numbers stay
                    // numbers.
                    jw.WriteValue(row[column.ColumnName]);
                }
                //结束Json对象的输出 
                jw.WriteEndObject();
            }
            //结束Json数组的输出 
            jw.WriteEndArray();
            return sw.ToString();
        }
        /// <summary> 
        /// DataTable转化为json(使用Newtonsoft系列DLL) 
        /// </summary> 
        /// <param name="table"> </param> 
        /// <returns></returns> 
        public static JArray ConvertToJson(DataTable table)
        {
            // Unlike ConvertToString, the result stays a token tree that the caller can still edit
            // or query before serializing it.
            JArray ja_array = new JArray();
            foreach (DataRow row in table.Rows)
            {
                JObject jo_obj = new JObject();
                foreach (DataColumn column in table.Columns)
                {
                    jo_obj.Add(column.ColumnName, new JValue(row[column.ColumnName]));
                }
                ja_array.Add(jo_obj);
            }
            return ja_array;
        }

    }
}
