/*
 * Checks the month table name helpers and the DataTable extensions ToList, ToXml and
 * GetColumnData. These tests use no database and carry no collection attribute.
 */
using System;
using System.Data;
using System.Linq;
using ClsDatabase;
using ClsDatabase.Extension;
using Xunit;

namespace ClsDatabase.Tests
{
    public class HelperTests
    {
        [Fact]
        public void TableNamesCarryThisAndLastMonth()
        {
            string month = DateTime.Today.ToString("yyyyMM");
            // The month before January is December of the year before.
            DateTime today = DateTime.Today;
            // Two-digit padding keeps single-digit months in the yyyyMM shape, so month 3 becomes
            // 03.
            string prev = today.Month == 1 ? (today.Year - 1) + "12" : today.Year + (today.Month - 1).ToString("00");
            Assert.Equal("money_order_" + month, CTableName.money_order());
            Assert.Equal("lottery_bet_" + month, CTableName.GetlotteryBetTableName());
            Assert.Equal("money_order_" + prev, CTableName.money_order_prev_month());
            Assert.Equal("lottery_bet_" + prev, CTableName.GetlotteryBet_Prev_Month_TableName());
        }

        /// <summary>
        /// missing has no matching column and is expected to stay null.
        /// </summary>
        public class Row
        {
            public string name { get; set; }
            public int age { get; set; }
            public string missing { get; set; }
        }

        private static DataTable People()
        {
            DataTable dt = new DataTable("person");
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("age", typeof(int));
            // A padded name and a DBNull cell test how each helper handles spaces and nulls.
            dt.Rows.Add(" Ann ", 30);
            dt.Rows.Add(DBNull.Value, 40);
            return dt;
        }

        [Fact]
        public void DataTableHelpersReadColumnsObjectsAndXml()
        {
            DataTable dt = People();
            // GetColumnData keeps the spaces and turns DBNull into an empty string.
            Assert.Equal(new[] { " Ann ", "" }, dt.Columns["name"].GetColumnData().ToArray());

            // ToList copies by column name: spaces stay, DBNull becomes null and the int column
            // fills age.
            var rows = dt.ToList<Row>();
            Assert.Equal(2, rows.Count);
            Assert.Equal(" Ann ", rows[0].name);
            Assert.Null(rows[1].name);
            Assert.Equal(40, rows[1].age);
            Assert.Null(rows[0].missing);

            var xml = dt.ToXml("root");
            var people = xml.Root.Elements("person").ToList();
            Assert.Equal("root", xml.Root.Name.LocalName);
            Assert.Equal(2, people.Count);
            // Unlike ToList, ToXml trims the name and writes DBNull as an empty element. Each row
            // becomes an element named after the table.
            Assert.Equal("Ann", people[0].Element("name").Value);
            Assert.Equal("", people[1].Element("name").Value);
            Assert.Equal("40", people[1].Element("age").Value);
            // An empty root name still gives a document of the rows.
            Assert.Equal(2, dt.ToXml("").Root.Elements("person").Count());
        }

        [Fact]
        public void ToListThrowsWhenAColumnTypeDoesNotFitTheProperty()
        {
            DataTable dt = new DataTable("t");
            dt.Columns.Add("name", typeof(int));
            dt.Rows.Add(1);
            // An int column mapped to the string property name makes ToList throw an
            // ArgumentException or a subclass of it.
            Assert.ThrowsAny<ArgumentException>(() => dt.ToList<Row>());
        }
    }
}
