// Stand-in for the WebReportMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace WebReportMsg
{
    public partial class BillHeader
    {
        public string custNameLabel { get; set; }
        public string custNameValue { get; set; }
        public string billCycle { get; set; }
        public string amountDue { get; set; }
        public string dueDate { get; set; }
        public string comment { get; set; }
        public string month { get; set; }
        public string hasVolumeDiscount { get; set; }
        public string adjustedAmount { get; set; }
        public string discountPercentage { get; set; }
        public string discountedAmount { get; set; }
        public string totalCost { get; set; }
        public string minimumFee { get; set; }
        public string billDate { get; set; }
    }

    public partial class BillRow
    {
        public List<WebReportMsg.TableCell> cellValue { get; set; } = new List<WebReportMsg.TableCell>();
    }

    public partial class BillSections
    {
        public string sectionTitle { get; set; }
        public List<WebReportMsg.BillTable> detailTables { get; set; } = new List<WebReportMsg.BillTable>();
    }

    public partial class BillTable
    {
        public WebReportMsg.BillRow tableHeaders { get; set; }
        public string title { get; set; }
        public List<WebReportMsg.BillRow> tableData { get; set; } = new List<WebReportMsg.BillRow>();
    }

    public partial class BillingResp
    {
        public string quarterAmountDue { get; set; }
        public WebReportMsg.BillHeader header2 { get; set; }
        public List<WebReportMsg.BillTable> summaryTables2 { get; set; } = new List<WebReportMsg.BillTable>();
        public List<WebReportMsg.BillSections> billSections2 { get; set; } = new List<WebReportMsg.BillSections>();
        public WebReportMsg.BillHeader header3 { get; set; }
        public List<WebReportMsg.BillTable> summaryTables3 { get; set; } = new List<WebReportMsg.BillTable>();
        public List<WebReportMsg.BillSections> billSections3 { get; set; } = new List<WebReportMsg.BillSections>();
        public string quarterBillCycle { get; set; }
        public WebReportMsg.BillHeader header { get; set; }
        public List<WebReportMsg.BillTable> summaryTables { get; set; } = new List<WebReportMsg.BillTable>();
        public List<WebReportMsg.BillSections> billSections { get; set; } = new List<WebReportMsg.BillSections>();
        public string useAsPO { get; set; }
    }

    public partial class GetCommcellProfileReq
    {
    }

    public partial class TableCell
    {
        public string value { get; set; }
        public string dataType { get; set; }
    }
}
