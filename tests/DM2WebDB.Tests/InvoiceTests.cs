/*
 * Tests for the invoices of contractManagement. One test runs the invoice procedure with no
 * server. The others feed synthetic result sets straight into the private getBillingResponse and
 * check how each table becomes a header, summary table or bill section. ContractRows builds the
 * same layout that test relies on: a header table at every tenth index from 6, detail tables
 * elsewhere, and the currency table last. BillFrom has to set the private culture field before
 * calling the builder, because currency text depends on it. A monthly bill reads one block of ten
 * tables, and a quarterly bill reads three blocks, one per month, going back into the previous
 * year when needed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using DM2WebDB.Cloud;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// The invoice tests: contractManagement keeps the currency and culture of a request in
    /// per-thread fields.
    /// </summary>
    public class InvoiceTests
    {
        [Fact]
        public void InvoiceJobLogsItsProcedureAndRethrowsTheFailure()
        {
            // The failure is rethrown as a DbException. The culture argument is not among the
            // logged parameters.
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => contractManagement.getDataForInvoice(910301, 910302, 2, 2024, 0, "en-US", 910303, 1)));
            // Month and year go out together as one DateTime, formatted in the current culture by
            // the interpolated string. User, group, aggregator and detailed flag are sent as
            // given.
            Assert.Contains($"Executing [CM_GenerateInvoice] with @i_UserId:[910301] , @i_GroupId:[910302] , @i_Month:[{new DateTime(2024, 2, 2)}] , @i_IsQuarterly:[0] , @i_AggregatorId:[910303] , @i_DetailedReport:[1]", log);
        }

        [Fact]
        public void MonthlyInvoiceTakesEachPartFromItsTableAndTheCurrencyFromTheFinalRow()
        {
            DataSet ds = ContractRows(11);
            ds.Tables[10].Columns.Add("Use As PO");
            // The final table gets a third column, "Use As PO". Its row gives the currency EUR and
            // a PO text, while its Amount Due of "0" is not the amount shown.
            ds.Tables[10].Rows.Add("EUR", "0", "PO-7");

            WebReportMsg.BillingResp bill = BillFrom(ds, 2, 2024, 0);

            Assert.Equal("Service Provider", bill.header.custNameLabel);
            Assert.Equal("Acme 6", bill.header.custNameValue);
            // The monthly amount due is the header table's 1234.5 with the final row's currency in
            // front, formatted in en-US style as EUR1,234.50.
            Assert.Equal("EUR1,234.50", bill.header.amountDue);
            // The cycle runs from the first to the last day of the month, which for February of a
            // leap year is the 29th.
            Assert.Equal(Cycle(new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)), bill.header.billCycle);
            // The month name follows the thread's current culture, not the en-US value set in
            // BillFrom.
            Assert.Equal(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(2), bill.header.month);
            Assert.Equal("PO-7", bill.useAsPO);
            Assert.Equal(new[] { "Capacity Usage", "Client Usage" }, bill.summaryTables.ConvertAll(t => t.title));
            Assert.Equal(new[] { "Cost by SKUs", "Usage by CommCells", "License Exceptions", "Additional Details" }, bill.billSections.ConvertAll(s => s.sectionTitle));
            // The CommCell id of each table is 250 + its index, shown in hex.
            Assert.Equal(new[] { "FE", "FF" }, bill.summaryTables.ConvertAll(t => t.tableData[0].cellValue[0].value));
            // Tables 2 and 3 (252 and 253) make up Cost by SKUs, and tables 0 and 1 (250 and 251)
            // make up Usage by CommCells.
            Assert.Equal(new[] { "FC", "FD" }, bill.billSections[0].detailTables.ConvertAll(t => t.tableData[0].cellValue[0].value));
            Assert.Equal(new[] { "FA", "FB" }, bill.billSections[1].detailTables.ConvertAll(t => t.tableData[0].cellValue[0].value));
            // License Exceptions holds tables 7 and 8 (257 and 258, hex 101 and 102). Table 9
            // (259, hex 103) is the only one under Additional Details.
            Assert.Equal(new[] { "101", "102" }, bill.billSections[2].detailTables.ConvertAll(t => t.tableData[0].cellValue[0].value));
            Assert.Equal("103", Assert.Single(bill.billSections[3].detailTables).tableData[0].cellValue[0].value);
            var cells = bill.billSections[0].detailTables[0].tableData[0].cellValue;
            // Unit Price gets the currency prefix, a License Limit of -1 becomes "Unlimited", and
            // Usage is shown unformatted.
            Assert.Equal(new[] { "FC", "EUR2.50", "Unlimited", "1234.5" }, cells.ConvertAll(c => c.value));
            Assert.Equal(new[] { "string", "number", "number", "number" }, cells.ConvertAll(c => c.dataType));
        }

        [Fact]
        public void QuarterlyInvoiceCountsItsEarlierMonthsBackIntoThePreviousYear()
        {
            // Thirty-one tables make three ten-table months, with headers at 6, 16 and 26, plus
            // the final currency table at index 30.
            DataSet ds = ContractRows(31);
            ds.Tables[30].Columns.Add("Use As PO");
            ds.Tables[30].Rows.Add("GBP", "5000", "PO-Q");

            WebReportMsg.BillingResp bill = BillFrom(ds, 1, 2024, 1);

            // The quarter's total comes from the final row's Amount Due, 5000, formatted as
            // GBP5,000.00.
            Assert.Equal("GBP5,000.00", bill.quarterAmountDue);
            Assert.Equal("PO-Q", bill.useAsPO);
            // With month 1 and a quarterly bill, the quarter covers the month and the two before
            // it, so it starts in November of the previous year.
            Assert.Equal(Cycle(new DateTime(2023, 11, 1), new DateTime(2024, 1, 31)), bill.quarterBillCycle);
            Assert.Equal(Cycle(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31)), bill.header.billCycle);
            Assert.Equal(Cycle(new DateTime(2023, 12, 1), new DateTime(2023, 12, 31)), bill.header2.billCycle);
            Assert.Equal(Cycle(new DateTime(2023, 11, 1), new DateTime(2023, 11, 30)), bill.header3.billCycle);
            // Each month's header is taken from its own block: header from table 6, header2 from
            // 16, header3 from 26.
            Assert.Equal(new[] { "Acme 6", "Acme 16", "Acme 26" }, new[] { bill.header.custNameValue, bill.header2.custNameValue, bill.header3.custNameValue });
            Assert.Equal("GBP1,234.50", bill.header3.amountDue);
            // The second month's summary tables sit ten places after the first month's, at tables
            // 14 and 15 (ids 264 and 265, hex 108 and 109).
            Assert.Equal(new[] { "108", "109" }, bill.summaryTables2.ConvertAll(t => t.tableData[0].cellValue[0].value));
            // The third month's first section is twenty places on, at tables 22 and 23 (ids 272
            // and 273).
            Assert.Equal(new[] { "110", "111" }, bill.billSections3[0].detailTables.ConvertAll(t => t.tableData[0].cellValue[0].value));
        }

        private static WebReportMsg.BillingResp BillFrom(DataSet ds, int month, int year, int quarter)
        {
            // The rows reach the invoice only through the cloud database, so the private step that
            // formats them is called directly, with the culture that the request sets first.
            typeof(contractManagement).GetField("USER_CULTURE", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "en-US");
            // The builder is private and static, so the first argument to Invoke is null.
            MethodInfo build = typeof(contractManagement).GetMethod("getBillingResponse", BindingFlags.NonPublic | BindingFlags.Static);
            return (WebReportMsg.BillingResp)build.Invoke(null, new object[] { ds, month, year, quarter });
        }

        private static string Cycle(DateTime start, DateTime end)
        {
            // This matches the builder's cycle text: both short dates in the current culture
            // joined by " - ".
            return start.ToShortDateString() + " - " + end.ToShortDateString();
        }

        /// <summary>
        /// The result sets of CM_GenerateInvoice: a header every tenth table from 6, a final table
        /// last, and detail tables whose CommCell id is 250 + the table's index.
        /// </summary>
        private static DataSet ContractRows(int count)
        {
            var ds = new DataSet();
            // Only count - 1 tables are built in the loop, which leaves the last index for the
            // final table.
            for (int i = 0; i < count - 1; i++)
            {
                DataTable dt = ds.Tables.Add();
                // Indices 6, 16, 26 and so on become header tables. Every other index becomes a
                // one-row detail table.
                if (i % 10 == 6)
                {
                    foreach (string name in new[] { "Service Provider", "Total Cost", "Minimum Fee", "Amount Due", "Comment", "Volume Discount Applicable", "Adjusted Amount", "Discount Percentage", "Discounted Amount" })
                    {
                        // Only the name and comment columns are strings. Every amount column is
                        // decimal.
                        dt.Columns.Add(name, name == "Service Provider" || name == "Comment" ? typeof(string) : typeof(decimal));
                    }
                    dt.Rows.Add("Acme " + i, 1300m, 100m, 1234.5m, "", 0m, 0m, 0m, 0m);
                }
                else
                {
                    dt.Columns.Add("CommCell ID", typeof(int));
                    dt.Columns.Add("Unit Price", typeof(decimal));
                    dt.Columns.Add("License Limit", typeof(int));
                    dt.Columns.Add("Usage", typeof(decimal));
                    // A License Limit of -1 is the value the builder shows as "Unlimited".
                    dt.Rows.Add(250 + i, 2.5m, -1, 1234.5m);
                }
            }
            // The final table only gets its Currency and Amount Due columns here. Each test adds
            // its own "Use As PO" column and row.
            DataTable final = ds.Tables.Add();
            final.Columns.Add("Currency");
            final.Columns.Add("Amount Due");
            return ds;
        }
    }
}
