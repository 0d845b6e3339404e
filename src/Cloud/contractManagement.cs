/*
 * Builds the invoice response for a user's billing month or quarter. getDataForInvoice runs one
 * stored procedure, and getBillingResponse reads that procedure's tables at fixed positions in the
 * returned DataSet, ten per month. It turns them into headers, summary tables and titled sections
 * of string cells. getTableCell formats each value by keywords in its column name, using the
 * culture and currency code held in two thread-static fields. getDataForInvoice sets the culture
 * and getBillingResponse sets the currency before anything is formatted, so those assignments must
 * stay ahead of every formatting call. Failures are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace DM2WebDB.Cloud
{
    public class contractManagement
    {
        /// <summary>
        /// Per-thread state set per request, so each request formats with its own currency and
        /// culture.
        /// </summary>
        [ThreadStatic]
        private static string CURRENCY_CODE = "USD";
        /// <summary>
        /// Read by every currency and number formatter. getDataForInvoice overwrites it from the
        /// caller's culture name, which must be a name GetCultureInfo accepts, or formatting throws
        /// CultureNotFoundException.
        /// </summary>
        [ThreadStatic]
        private static String USER_CULTURE = "en-US";
        /// <summary>
        /// Counting-type codes passed to getTableTitle; any other value, such as the -1 used for
        /// additional details, yields an empty title.
        /// </summary>
        private const int CAPACITY_TYPE = 1;
        private const int CAL_TYPE = 0;
        private const int CAPACITY_TABLE = 0;
        private const int CAL_TABLE = 1;
        private const int FIRST_MONTH_IN_QUARTER = 1;
        private const int SECOND_MONTH_IN_QUARTER = 2;
        private const int THIRD_MONTH_IN_QUARTER = 3;
        /// <summary>
        /// Added to the first day of the last quarter month to reach the quarter's first month,
        /// e.g. month 6 gives month 4.
        /// </summary>
        private const int SUB_MONTH_FOR_QUARTER = -2;
        private const int START_DATE = 1;
        /// <summary>
        /// Used with MONTHS_TO_ADD to turn a month's first day into its last: day 1 of month 4,
        /// plus one month, minus one day, is day 30 of month 4.
        /// </summary>
        private const int END_DATE = -1;
        private const int MONTHS_TO_ADD = 1;

        //MONTH -1
        //CM_GenerateInvoice usp sends each of these reports as datset 
        //change according add/remove of reports in usp
        private const int HEADER_TABLE_FOR_FIRST_MONTH = 6;
        /// <summary>
        /// Each month's ten tables are consecutive: usage 0-1, pricing 2-3, summaries 4-5, header
        /// 6, exceptions 7-8 and additional details 9, with capacity before client in every pair.
        /// The second and third months repeat this layout at +10 and +20.
        /// </summary>
        private const int CAPACITY_SUMMARY_TABLE_FOR_FIRST_MONTH = 4;
        private const int CAL_SUMMARY_TABLE_FOR_FIRST_MONTH = 5;
        private const int CAPACITY_PRICING_TABLE_FOR_FIRST_MONTH = 2;
        private const int CAL_PRICING_TABLE_FOR_FIRST_MONTH = 3;
        private const int CAPACITY_USAGE_TABLE_FOR_FIRST_MONTH = 0;
        private const int CAL_USAGE_TABLE_FOR_FIRST_MONTH = 1;
        private const int CAPACITY_EXCEPTION_TABLE_FOR_FIRST_MONTH = 7;
        private const int CAL_EXCEPTION_TABLE_FOR_FIRST_MONTH = 8;
        private const int ADDITIONAL_DETAILS_TABLE_FOR_FIRST_MONTH = 9;

        //MONTH -2 incase of quarterly bill
        private const int HEADER_TABLE_FOR_SECOND_MONTH = 16;
        private const int CAPACITY_SUMMARY_TABLE_FOR_SECOND_MONTH = 14;
        private const int CAL_SUMMARY_TABLE_FOR_SECOND_MONTH = 15;
        private const int CAPACITY_PRICING_TABLE_FOR_SECOND_MONTH = 12;
        private const int CAL_PRICING_TABLE_FOR_SECOND_MONTH = 13;
        private const int CAPACITY_USAGE_TABLE_FOR_SECOND_MONTH = 10;
        private const int CAL_USAGE_TABLE_FOR_SECOND_MONTH = 11;
        private const int CAPACITY_EXCEPTION_TABLE_FOR_SECOND_MONTH = 17;
        private const int CAL_EXCEPTION_TABLE_FOR_SECOND_MONTH = 18;
        private const int ADDITIONAL_DETAILS_TABLE_FOR_SECOND_MONTH = 19;

        //MONTH -3 incase of quarterly bill
        private const int HEADER_TABLE_FOR_THIRD_MONTH = 26;
        private const int CAPACITY_SUMMARY_TABLE_FOR_THIRD_MONTH = 24;
        private const int CAL_SUMMARY_TABLE_FOR_THIRD_MONTH = 25;
        private const int CAPACITY_PRICING_TABLE_FOR_THIRD_MONTH = 22;
        private const int CAL_PRICING_TABLE_FOR_THIRD_MONTH = 23;
        private const int CAPACITY_USAGE_TABLE_FOR_THIRD_MONTH = 20;
        private const int CAL_USAGE_TABLE_FOR_THIRD_MONTH = 21;
        private const int CAPACITY_EXCEPTION_TABLE_FOR_THIRD_MONTH = 27;
        private const int CAL_EXCEPTION_TABLE_FOR_THIRD_MONTH = 28;
        private const int ADDITIONAL_DETAILS_TABLE_FOR_THIRD_MONTH = 29;
        
        private const string COMMCELL_GROUP_NAME = "Service Provider";
        private const string TOTAL_COST = "Total Cost";
        private const string MINIMUM_FEE = "Minimum Fee";
        private const string AMOUNT_DUE = "Amount Due";
        private const string COMMENT = "Comment";
        private const string USE_AS_PO = "Use As PO";
        private const string HAS_VOLUME_DISCOUNT = "Volume Discount Applicable";
        private const string ADJUSTED_AMOUNT = "Adjusted Amount";
        private const string DISCOUNT_PERCENTAGE = "Discount Percentage";
        private const string DISCOUNTED_AMOUNT = "Discounted Amount";
        private const string CAPACITY_TITLE = "Capacity Usage";
        private const string CAL_TITLE = "Client Usage";
        private const string PRICING_SECTION_TITLE = "Cost by SKUs";
        private const string USAGE_SECTION_TITLE = "Usage by CommCells";
        private const string EXCEPTION_SECTION_TITLE = "License Exceptions";
        private const string ADDITIONAL_SECTION_TITLE = "Additional Details";

        //data of table for month1 used for final report
        private const int FINAL_TABLE_FOR_MONTH = 10;
        /// <summary>
        /// In a monthly result, index 10 is the totals row. In a quarterly result that index is the
        /// second month's capacity usage table, so totals are read from 30. Both are read for
        /// Currency and Use As PO, and the quarterly one also for Amount Due.
        /// </summary>
        private const int FINAL_TABLE_FOR_QUARTER = 30; //the quarter data is present here, not as a separate table in dataset
        private const string CURRENCY = "Currency";
        /// <summary>
        /// Sets the thread's culture, runs CM_GenerateInvoice and passes the whole DataSet, with
        /// the same month, year and quarter flag, to getBillingResponse. iMonth and iYear must form
        /// a valid date: with the default zeros the DateTime constructor throws
        /// ArgumentOutOfRangeException before any query runs. A null culture throws at Trim.
        /// </summary>
        public static WebReportMsg.BillingResp getDataForInvoice(int iUserId, int iClientGroupId = 0, int iMonth = 0, int iYear = 0, int iQuarter = 0, String iCutlure = "en-US", int iAggregatorId= 0, int iDetailedReport = 0)
        {
           DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("contractManagement::getDataForInvoice", 5, "Received params: iUserId[{0}],iClientGroupId[{1}],iMonth[{2}],iYear[{3}],iQuarter[{4}],iCutlure[{5}],iAggregatorId[{6}],iDetailedReport[{7}]", iUserId, iClientGroupId, iMonth, iYear, iQuarter, iCutlure, iAggregatorId, iDetailedReport);
            WebReportMsg.BillingResp billingResp = new WebReportMsg.BillingResp();
            try
            {
                USER_CULTURE = iCutlure.Trim();

                // The procedure receives a DateTime on day 2 of the billing month, not a bare
                // month number.
                DateTime date = new DateTime(iYear, iMonth, 2);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "CM_GenerateInvoice";
                cmd.Parameters.AddWithValue("@i_UserId", iUserId);
                cmd.Parameters.AddWithValue("@i_GroupId", iClientGroupId);
                cmd.Parameters.AddWithValue("@i_Month", date);
                // Sent unchanged; getBillingResponse builds the quarterly parts only when this
                // value is 1.
                cmd.Parameters.AddWithValue("@i_IsQuarterly", iQuarter);
                cmd.Parameters.AddWithValue("@i_AggregatorId", iAggregatorId);
                cmd.Parameters.AddWithValue("@i_DetailedReport", iDetailedReport);

                DBLayer oDB = new DBLayer();
                billingResp = getBillingResponse(oDB.doSelectSet(cmd), iMonth, iYear, iQuarter);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return billingResp;
        }

        /// <summary>
        /// Turns a decimal integer id into uppercase hex, e.g. "255" becomes "FF" and "-1" becomes
        /// "FFFFFFFF". Text that is not an int, including an empty string, comes back unchanged.
        /// </summary>
        private static string getCommCellIdInHex(string commcellId)
        {
            try
            {
                int n = 0;
                if (Int32.TryParse(commcellId, out n))
                {
                    commcellId = n.ToString("X").ToUpper();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return commcellId;
        }

        /// <summary>
        /// Classifies a column by substrings of its lowercased name, e.g. "Total Cost" and "Usage
        /// (TB)" are "number" and "Client Name" is "string". A limit column stays "number" even
        /// when getLimitString has replaced its value with "Unlimited".
        /// </summary>
        private static string getDataType(string columnName)
        {
            string dataType = "string";
            try
            {
                if (columnName.ToLower().Contains("usage")
                            || columnName.ToLower().Contains("limit")
                            || columnName.ToLower().Contains("price")
                            || columnName.ToLower().Contains("cost")
                            || columnName.ToLower().Contains("baseline")
                            || columnName.ToLower().Contains("job id")
                            || columnName.ToLower().Contains("size (mb)")
                            )
                {
                    dataType = "number";
                }
                else
                {
                    dataType = "string";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dataType;
        }

        /// <summary>
        /// Formats a decimal string with the user culture's currency pattern, but with the ISO code
        /// as symbol, e.g. "1234.5" under en-US with EUR gives "EUR1,234.50". Parsing uses the
        /// thread's current culture, not USER_CULTURE. Text that does not parse, such as an empty
        /// string, is returned unchanged.
        /// </summary>
        private static string getAmountInCurrencyFormat(string amount)
        {
            try
            {
                Decimal n = 0;
                if (Decimal.TryParse(amount, out n))
                {
                    // GetCultureInfo returns a read-only culture, so its NumberFormat must be
                    // cloned before CurrencySymbol can be set.
                    NumberFormatInfo nfi = (NumberFormatInfo)System.Globalization.CultureInfo.GetCultureInfo(USER_CULTURE).NumberFormat.Clone();
                    nfi.CurrencySymbol = CURRENCY_CODE;
                    amount = n.ToString("C", nfi);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return amount;
        }

        /// <summary>
        /// Reformats a decimal with the user culture's separators in the default general format,
        /// without grouping, e.g. "1234.5" under de-DE becomes "1234,5". Text that does not parse
        /// is returned unchanged.
        /// </summary>
        private static string getNumberFormat(string value)
        {
            try
            {
                Decimal n = 0;
                if (Decimal.TryParse(value, out n))
                {
                    NumberFormatInfo nfi = (NumberFormatInfo)System.Globalization.CultureInfo.GetCultureInfo(USER_CULTURE).NumberFormat.Clone();
                           value =  n.ToString(nfi);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return value;
        }

        /// <summary>
        /// Only an integer -1 is shown as "Unlimited"; every other value, numeric or not, passes
        /// through.
        /// </summary>
        private static string getLimitString(string limit)
        {
            try
            {
                int n = 0;
                if (Int32.TryParse(limit, out n))
                {
                    if (n == -1)
                    {
                        limit = "Unlimited";
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return limit;
        }

        /// <summary>
        /// Fills the month header from a header table that must hold exactly one row. With zero or
        /// several rows every text field stays empty, and totalCost, minimumFee and billDate are
        /// left unset. Amounts go through the currency formatter, so CURRENCY_CODE must already be
        /// set.
        /// </summary>
        private static WebReportMsg.BillHeader getBillHeader(DataTable dt, int iMonth = 0, int iYear = 0, int iQuarter = 0)
        {
            WebReportMsg.BillHeader header = new WebReportMsg.BillHeader();
            try
            {
                header.custNameLabel = "";
                header.custNameValue = "";
                header.billCycle = "";
                header.amountDue = "";
                header.dueDate = "";
                header.comment = "";
                header.month = "";
                header.hasVolumeDiscount = "";
                header.adjustedAmount = "";
                header.discountPercentage = "";
                header.discountedAmount = "";
                
                // For quarters, getBillingResponse passes iMonth-1 and iMonth-2, which reach 0 or
                // -1 early in the year. Through these constants' values, 0 becomes month 12 and -1
                // becomes month 11, each of the previous year. E.g. iMonth 1 in year Y with offset
                // -2 gives month 11 of year Y-1.
                if (iMonth == 0)
                {
                    iMonth = CAPACITY_PRICING_TABLE_FOR_SECOND_MONTH;
                    iYear -= 1;
                }
                if (iMonth == -1)
                {
                    iMonth = CAL_USAGE_TABLE_FOR_SECOND_MONTH;
                    iYear -= 1;
                }

                if (dt.Rows.Count == 1)
                {
                    header.custNameLabel = dt.Columns[COMMCELL_GROUP_NAME].ColumnName;
                    header.custNameValue = dt.Rows[0][COMMCELL_GROUP_NAME].ToString();
                    header.totalCost = getAmountInCurrencyFormat(dt.Rows[0][TOTAL_COST].ToString());
                    header.minimumFee = getAmountInCurrencyFormat(dt.Rows[0][MINIMUM_FEE].ToString());
                    header.amountDue = getAmountInCurrencyFormat(dt.Rows[0][AMOUNT_DUE].ToString());
                    // The cycle runs from the first to the last day of the month, e.g. month 4
                    // gives day 1 to day 30. The short dates and the month name follow the
                    // thread's current culture, not USER_CULTURE.
                    DateTime billStartDate = new DateTime(iYear, iMonth, 1);
                    DateTime billEndDate = billStartDate.AddMonths(MONTHS_TO_ADD).AddDays(END_DATE);
                    header.billCycle = billStartDate.ToShortDateString() + " - " + billEndDate.ToShortDateString();
                    header.dueDate = "";
                    header.billDate = "";
                    header.comment =  dt.Rows[0][COMMENT].ToString();
                    header.month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(iMonth);
                    header.hasVolumeDiscount = dt.Rows[0][HAS_VOLUME_DISCOUNT].ToString();
                    header.adjustedAmount = getAmountInCurrencyFormat(dt.Rows[0][ADJUSTED_AMOUNT].ToString());
                    header.discountPercentage = dt.Rows[0][DISCOUNT_PERCENTAGE].ToString();
                    header.discountedAmount = getAmountInCurrencyFormat(dt.Rows[0][DISCOUNTED_AMOUNT].ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return header;
        }
        
        /// <summary>
        /// Produces one header cell per column, in column order, each holding the column name and
        /// the dataType that getDataType gives it.
        /// </summary>
        private static WebReportMsg.BillRow getTableHeader(DataTable dt)
        {
            WebReportMsg.BillRow tableHeader = new WebReportMsg.BillRow();
            try
            {
                List<WebReportMsg.TableCell> table = new List<WebReportMsg.TableCell>();
                foreach (DataColumn column in dt.Columns)
                {
                    WebReportMsg.TableCell cell = getTableCell(column.ColumnName, "", "header");
                    table.Add(cell);
                }            
                tableHeader.cellValue = table;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return tableHeader;
        }

        /// <summary>
        /// A "header" cell shows the column name. A "data" cell passes its value through every
        /// formatter whose keyword matches the lowercased column name, in the order hex id,
        /// currency, limit, number, so one name can trigger several. Any other type leaves value
        /// unset, but dataType is always set from the name alone.
        /// </summary>
        private static WebReportMsg.TableCell getTableCell(string columnName, string columnValue, string type = "data")
        {
            WebReportMsg.TableCell cell = new WebReportMsg.TableCell();
            try
            {
                if (type.Equals("header", StringComparison.OrdinalIgnoreCase))
                {
                    cell.value = columnName;
                }
                else
                if (type.Equals("data", StringComparison.OrdinalIgnoreCase))
                {
                    if (columnName.ToLower().Contains("commcell id"))
                    {
                        columnValue = getCommCellIdInHex(columnValue);
                    }
                    if (columnName.ToLower().Contains("price") || columnName.ToLower().Contains("cost"))
                    {
                        columnValue = getAmountInCurrencyFormat(columnValue);
                    }
                    if (columnName.ToLower().Contains("limit"))
                    {
                        columnValue = getLimitString(columnValue);
                    }
                    // Unlike getDataType, plain usage columns match only by exact name, so e.g.
                    // "Usage Limit" gets the limit check but no number formatting.
                    if(columnName.ToLower().Equals("usage") || columnName.ToLower().Equals("usage (tb)") || columnName.ToLower().Equals("job id") || columnName.ToLower().Contains("size (mb)"))
                    {
                        columnValue = getNumberFormat(columnValue);
                    }
                    
                    cell.value = columnValue;
                }
                cell.dataType = getDataType(columnName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return cell;
        }

        /// <summary>
        /// Counting type 1 maps to the capacity title and 0 to the client title; any other value
        /// returns an empty string.
        /// </summary>
        private static string getTableTitle(int countingType)
        {
            string tableTitle = "";
            try
            {
                if (countingType == CAPACITY_TYPE)
                {
                    tableTitle = CAPACITY_TITLE;
                }
                else if (countingType == CAL_TYPE)
                {
                    tableTitle = CAL_TITLE;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return tableTitle;
        }

        /// <summary>
        /// Builds one BillRow per DataRow, with cells in the same column order as getTableHeader so
        /// headers and data line up. An empty table yields an empty list.
        /// </summary>
        private static List<WebReportMsg.BillRow> getTableData(DataTable dt)
        {
            List<WebReportMsg.BillRow> tableData = new List<WebReportMsg.BillRow>();
            try
            {
                foreach (DataRow row in dt.Rows)
                {
                    WebReportMsg.BillRow tableRow = new WebReportMsg.BillRow();
                    List<WebReportMsg.TableCell> table = new List<WebReportMsg.TableCell>();
                    foreach (DataColumn column in dt.Columns)
                    {
                        WebReportMsg.TableCell cell = getTableCell(column.ColumnName, row[column].ToString(), "data");
                        table.Add(cell);
                    }
                    tableRow.cellValue = table;
                    tableData.Add(tableRow);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return tableData;
        }

        /// <summary>
        /// Combines the header row, the title and the data rows of one DataTable into a single
        /// display table.
        /// </summary>
        private static WebReportMsg.BillTable getBillTable(DataTable dt, int countingType)
        {
            WebReportMsg.BillTable detailTable = new WebReportMsg.BillTable();
            try
            {
                detailTable.tableHeaders = getTableHeader(dt);
                detailTable.title = getTableTitle(countingType);
                detailTable.tableData = getTableData(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return detailTable;
        }

        /// <summary>
        /// Wraps only the first table, with type -1 and so with no title. An empty list throws
        /// ArgumentOutOfRangeException, which happens when getAdditionalSection gets a month
        /// outside 1 to 3.
        /// </summary>
        private static List<WebReportMsg.BillTable> getAdditionalDetailsTable(List<DataTable> dtList)
        {
            List<WebReportMsg.BillTable> detailTables = new List<WebReportMsg.BillTable>();
            
            try
            {
                detailTables.Add(getBillTable(dtList[0], -1));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return detailTables;
        }

        /// <summary>
        /// Expects the capacity table at index 0 and the client table at index 1. A shorter list
        /// throws ArgumentOutOfRangeException, which is what the section builders pass for a month
        /// outside 1 to 3.
        /// </summary>
        private static List<WebReportMsg.BillTable> getDetailTables(List<DataTable> dtList)
        {
            List<WebReportMsg.BillTable> detailTables = new List<WebReportMsg.BillTable>();
            try
            {
                detailTables.Add(getBillTable(dtList[0], CAPACITY_TYPE));
                detailTables.Add(getBillTable(dtList[1], CAL_TYPE));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return detailTables;
        }

        /// <summary>
        /// First-month summaries are always built and then replaced for month 2 or 3, so any other
        /// month value falls back to the first month.
        /// </summary>
        private static List<WebReportMsg.BillTable> getSummaryTables(DataSet ds, int month = 1)
        {
            List<WebReportMsg.BillTable> summaryTables = new List<WebReportMsg.BillTable>();
            
            try
            {
                summaryTables = getDetailTables(new List<DataTable>(){ ds.Tables[CAPACITY_SUMMARY_TABLE_FOR_FIRST_MONTH],
                                                    ds.Tables[CAL_SUMMARY_TABLE_FOR_FIRST_MONTH]});

                if(month == 2)
                {
                    summaryTables = getDetailTables(new List<DataTable>(){ds.Tables[CAPACITY_SUMMARY_TABLE_FOR_SECOND_MONTH],
                                                    ds.Tables[CAL_SUMMARY_TABLE_FOR_SECOND_MONTH]});
                }
                if (month == 3)
                {
                    summaryTables = getDetailTables(new List<DataTable>(){ds.Tables[CAPACITY_SUMMARY_TABLE_FOR_THIRD_MONTH],
                                                    ds.Tables[CAL_SUMMARY_TABLE_FOR_THIRD_MONTH]});
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return summaryTables;

        }

        /// <summary>
        /// Picks the capacity and client pricing tables of month 1, 2 or 3; the usage and exception
        /// sections below follow the same pattern with their own indices.
        /// </summary>
        private static WebReportMsg.BillSections getPricingSection(DataSet ds, int month = 1)
        {
            WebReportMsg.BillSections section = new WebReportMsg.BillSections();
            try
            {
                section.sectionTitle = PRICING_SECTION_TITLE;
                List<DataTable> list = new List<DataTable>();
                
                if (month == 1)
                {
                    list.Add(ds.Tables[CAPACITY_PRICING_TABLE_FOR_FIRST_MONTH]);
                    list.Add(ds.Tables[CAL_PRICING_TABLE_FOR_FIRST_MONTH]);
                }else if (month == 2)
                {
                    list.Add(ds.Tables[CAPACITY_PRICING_TABLE_FOR_SECOND_MONTH]);
                    list.Add(ds.Tables[CAL_PRICING_TABLE_FOR_SECOND_MONTH]);
                }else if (month == 3)
                {
                    list.Add(ds.Tables[CAPACITY_PRICING_TABLE_FOR_THIRD_MONTH]);
                    list.Add(ds.Tables[CAL_PRICING_TABLE_FOR_THIRD_MONTH]);
                }
                section.detailTables = getDetailTables(list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return section;
        }

        private static WebReportMsg.BillSections getUsageSection(DataSet ds, int month = 1)
        {
            WebReportMsg.BillSections section = new WebReportMsg.BillSections();
            try
            {
                section.sectionTitle = USAGE_SECTION_TITLE;
                List<DataTable> list = new List<DataTable>();

                if (month == 1)
                {
                    list.Add(ds.Tables[CAPACITY_USAGE_TABLE_FOR_FIRST_MONTH]);
                    list.Add(ds.Tables[CAL_USAGE_TABLE_FOR_FIRST_MONTH]);
                }
                else if (month == 2)
                {
                    list.Add(ds.Tables[CAPACITY_USAGE_TABLE_FOR_SECOND_MONTH]);
                    list.Add(ds.Tables[CAL_USAGE_TABLE_FOR_SECOND_MONTH]);
                }
                else if (month == 3)
                {
                    list.Add(ds.Tables[CAPACITY_USAGE_TABLE_FOR_THIRD_MONTH]);
                    list.Add(ds.Tables[CAL_USAGE_TABLE_FOR_THIRD_MONTH]);
                }
                section.detailTables = getDetailTables(list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return section;
        }

        private static WebReportMsg.BillSections getExceptionSection(DataSet ds, int month = 1)
        {
            WebReportMsg.BillSections section = new WebReportMsg.BillSections();
            try
            {
                section.sectionTitle = EXCEPTION_SECTION_TITLE;
                List<DataTable> list = new List<DataTable>();

                if (month == 1)
                {
                    list.Add(ds.Tables[CAPACITY_EXCEPTION_TABLE_FOR_FIRST_MONTH]);
                    list.Add(ds.Tables[CAL_EXCEPTION_TABLE_FOR_FIRST_MONTH]);
                }
                else if (month == 2)
                {
                    list.Add(ds.Tables[CAPACITY_EXCEPTION_TABLE_FOR_SECOND_MONTH]);
                    list.Add(ds.Tables[CAL_EXCEPTION_TABLE_FOR_SECOND_MONTH]);
                }
                else if (month == 3)
                {
                    list.Add(ds.Tables[CAPACITY_EXCEPTION_TABLE_FOR_THIRD_MONTH]);
                    list.Add(ds.Tables[CAL_EXCEPTION_TABLE_FOR_THIRD_MONTH]);
                }
                section.detailTables = getDetailTables(list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return section;
        }

        /// <summary>
        /// Unlike the other sections, this one holds a single untitled table.
        /// </summary>
        private static WebReportMsg.BillSections getAdditionalSection(DataSet ds, int month = 1)
        {
            WebReportMsg.BillSections section = new WebReportMsg.BillSections();
            try
            {
                section.sectionTitle = ADDITIONAL_SECTION_TITLE;
                List<DataTable> list = new List<DataTable>();

                if (month == 1)
                {
                    list.Add(ds.Tables[ADDITIONAL_DETAILS_TABLE_FOR_FIRST_MONTH]);
                }
                else if (month == 2)
                {
                    list.Add(ds.Tables[ADDITIONAL_DETAILS_TABLE_FOR_SECOND_MONTH]);
                }
                else if (month == 3)
                {
                    list.Add(ds.Tables[ADDITIONAL_DETAILS_TABLE_FOR_THIRD_MONTH]);
                }
                section.detailTables = getAdditionalDetailsTable(list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return section;
        }

        /// <summary>
        /// Sections always come in the order pricing, usage, exceptions, additional details, each
        /// built from the chosen month's tables.
        /// </summary>
        private static List<WebReportMsg.BillSections> getBillSections(DataSet ds, int month = 1)
        {
            List<WebReportMsg.BillSections> sections = new List<WebReportMsg.BillSections>();
            try
            {
                sections.Add(getPricingSection(ds, month));
                sections.Add(getUsageSection(ds, month));
                sections.Add(getExceptionSection(ds, month));
                sections.Add(getAdditionalSection(ds, month));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sections;
        }

        /// <summary>
        /// Reads the currency and PO flag from the totals table before any amount is formatted.
        /// iQuarter 0 fills only the first-month parts. iQuarter 1 also fills the parts for the two
        /// preceding months and the quarter totals. Any other value fills the first-month parts in
        /// USD with an empty PO flag.
        /// </summary>
        private static WebReportMsg.BillingResp getBillingResponse(DataSet ds, int iMonth = 0, int iYear = 0, int iQuarter = 0)
        {
            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("contractManagement::getBillingResponse", 5, "Getting BillingResponse");
            WebReportMsg.BillingResp billingRes = new WebReportMsg.BillingResp();
            try
            {
                String usePO = "";
                // The thread-static field keeps its value across calls on the same thread, so it
                // is reset here to keep an earlier request's currency out when no totals row is
                // found.
                CURRENCY_CODE = "USD";
                // Table 10 is read only in monthly mode; if it has other than one row, the
                // currency stays USD and the PO flag stays empty.
                if (iQuarter == 0 && ds.Tables[FINAL_TABLE_FOR_MONTH].Rows.Count == 1)
                {
                    CURRENCY_CODE = ds.Tables[FINAL_TABLE_FOR_MONTH].Rows[0][CURRENCY].ToString();
                    usePO = ds.Tables[FINAL_TABLE_FOR_MONTH].Rows[0][USE_AS_PO].ToString();
                }
                else if (iQuarter == 1)
                {
                     // A formatted zero in USD, overwritten below once the quarter currency is
                     // known.
                     billingRes.quarterAmountDue = getAmountInCurrencyFormat("0");
                    Decimal quarterAmountDue = 0;
                    Decimal tmpAmountDue = 0;

                    if (ds.Tables[FINAL_TABLE_FOR_QUARTER].Rows.Count == 1)
                    {
                        CURRENCY_CODE = ds.Tables[FINAL_TABLE_FOR_QUARTER].Rows[0][CURRENCY].ToString();
                        // An Amount Due that fails to parse leaves the quarter total at zero.
                        if (Decimal.TryParse(ds.Tables[FINAL_TABLE_FOR_QUARTER].Rows[0][AMOUNT_DUE].ToString(), out tmpAmountDue))
                        {
                            quarterAmountDue = tmpAmountDue;
                        }
                        
                        usePO = ds.Tables[FINAL_TABLE_FOR_QUARTER].Rows[0][USE_AS_PO].ToString();
                    }

                    billingRes.quarterAmountDue = getAmountInCurrencyFormat(quarterAmountDue.ToString());
                    // header2 and header3 cover the two months before iMonth; getBillHeader maps
                    // offsets below 1 into the previous year.
                    billingRes.header2 = getBillHeader(ds.Tables[HEADER_TABLE_FOR_SECOND_MONTH], iMonth-1, iYear, iQuarter);
                    billingRes.summaryTables2 = getSummaryTables(ds, 2);
                    billingRes.billSections2 = getBillSections(ds, 2);

                    billingRes.header3 = getBillHeader(ds.Tables[HEADER_TABLE_FOR_THIRD_MONTH], iMonth-2, iYear, iQuarter);
                    billingRes.summaryTables3 = getSummaryTables(ds, 3);
                    billingRes.billSections3 = getBillSections(ds, 3);
                    // The quarter runs from the first day two months before iMonth to iMonth's
                    // last day, e.g. iMonth 6 gives month 4 day 1 to month 6 day 30. AddMonths
                    // crosses the year, so iMonth 2 starts in month 12 of the previous year.
                    DateTime billStartDate = new DateTime(iYear, iMonth, 1);
                    DateTime billEndDate = billStartDate.AddMonths(MONTHS_TO_ADD).AddDays(END_DATE);
                    billStartDate = billStartDate.AddMonths(SUB_MONTH_FOR_QUARTER);
                    billingRes.quarterBillCycle = billStartDate.ToShortDateString() + " - " + billEndDate.ToShortDateString();
                }

                // Built after the currency branch, so its amounts use the currency read above.
                billingRes.header = getBillHeader(ds.Tables[HEADER_TABLE_FOR_FIRST_MONTH], iMonth, iYear, iQuarter);

                billingRes.summaryTables = getSummaryTables(ds);
                billingRes.billSections = getBillSections(ds);
                billingRes.useAsPO = usePO;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return billingRes;
        }
    }
}
