/*
 * Checks that DataTableToJsonHelper turns a DataTable into a JSON array with one object per row,
 * keyed by column name. It tests both the text form and the Newtonsoft JArray form.
 */
using System;
using System.Data;
using JobPingTaiWork;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JobPingTaiWork.Tests
{
    public class DataTableToJsonHelperTests
    {
        private static DataTable Bills()
        {
            var table = new DataTable();
            table.Columns.Add("MBLNO", typeof(string));
            table.Columns.Add("ISMAIN", typeof(int));
            table.Rows.Add("提单1", 1);
            // This DBNull cell is expected to come out as a JSON null, not as an empty string.
            table.Rows.Add(DBNull.Value, 0);
            return table;
        }

        [Fact]
        public void ConvertToStringWritesEveryRowAsAnObjectInColumnOrder()
        {
            Assert.Equal("[{\"MBLNO\":\"提单1\",\"ISMAIN\":1},{\"MBLNO\":null,\"ISMAIN\":0}]",
                DataTableToJsonHelper.ConvertToString(Bills()));
            // A table with no columns and no rows still gives an empty array, not null or an empty
            // string.
            Assert.Equal("[]", DataTableToJsonHelper.ConvertToString(new DataTable()));
        }

        [Fact]
        public void ConvertToJsonGivesTheSameRowsAsAJArray()
        {
            JArray array = DataTableToJsonHelper.ConvertToJson(Bills());

            Assert.Equal(2, array.Count);
            Assert.Equal("提单1", (string)array[0]["MBLNO"]);
            Assert.Equal(1, (int)array[0]["ISMAIN"]);
            Assert.Equal(JTokenType.Null, array[1]["MBLNO"].Type);
        }
    }
}
