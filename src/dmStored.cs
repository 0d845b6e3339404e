/*
 * Defines the request and item types that describe a restore, along with two dbBase-backed classes
 * that read search parameters and store per-user preferences. InsertPowerRstSearchPathReq gathers
 * PowerRstSearchItem objects in the order they are added. It can serialize a slice of them as one
 * XML request element, or all of them as separate ResultSet lines. StartPowerRstSearchReq carries
 * the start parameters and a StartRestoreReq that is created on first read, and it renders itself
 * as a single XML element. dmSearchParameter and dmSearchParamPreference copy every key from a
 * given dbBase and pass each query on to sqlSearchParameter.
 */
using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Collections;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;
using System.Collections.Generic;


namespace DM2WebDB
{
	/// <summary>
	/// Holds an ordered list of restore items that callers fill through AddRestoreItem and read
	/// back through RestoreItemCount and the indexer.
	/// </summary>
	public class InsertPowerRstSearchPathReq   
	{
		/// <summary>
		/// Initialises an instance of InsertPowerRstSearchPathReq
		/// </summary>
		public InsertPowerRstSearchPathReq()
		{
            // The list is created here and never replaced, so the members below can use it without
            // a null check.
            powerRstSearchItemList = new ArrayList();
		}
        /// <summary>
        /// Adds the restore item to the request
        /// </summary>
        /// <param name="item"></param>
        public void AddRestoreItem(PowerRstSearchItem item)
        {
            // Only this method adds to the untyped list, so every entry is a PowerRstSearchItem,
            // which the casts in the indexer and the XML methods rely on.
            powerRstSearchItemList.Add(item);
        }
        /// <summary>
        /// Gets the count of restore items in this request
        /// </summary>
        public int RestoreItemCount
        {
            // Zero for a new request; ToXml returns an empty string in that case.
            get { return powerRstSearchItemList.Count; }
        }
		/// <summary>
		/// specifies the PowerRstSearchItem to process
		/// </summary>
        public PowerRstSearchItem this[int index]
        {
            // An index outside zero to RestoreItemCount minus one makes ArrayList throw
            // ArgumentOutOfRangeException.
            get { return ((PowerRstSearchItem)(powerRstSearchItemList[index])); }
        }


		#region Process Methods
        /// <summary>
        /// Xml representation of the request
        /// </summary>
        /// <returns></returns>
        internal string ToXml(uint searchId, int startIndex, int endIndex)
        {
            // The slice is half-open, covering startIndex up to but not including endIndex, and
            // endIndex is clamped to the item count. With 5 items, startIndex 2 and endIndex 10,
            // endIndex becomes 5 and items 2, 3 and 4 are written.
            if (endIndex >= powerRstSearchItemList.Count)
            {
                endIndex = powerRstSearchItemList.Count;
            }
            // An empty or inverted slice returns an empty string rather than an empty element.
            // This happens when startIndex is at or past the clamped end, for example startIndex 5
            // with 5 items.
            if (startIndex >= endIndex)
            {
                return "";
            }

            // The wrapper element carries the searchId, and each item adds one child paths element
            // inside it.
            StringBuilder sb = new StringBuilder("<CVGui_InsertPowerRstSearchPathReq searchId=\"" + searchId.ToString() + "\">");

            for (int i = startIndex; i < endIndex; i++)
            {
                PowerRstSearchItem item = (PowerRstSearchItem)powerRstSearchItemList[i];
                sb.Append(item.ToXml());
            }
            sb.Append("</CVGui_InsertPowerRstSearchPathReq>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes one self-closing ResultSet element per item, each followed by a newline, with no
        /// enclosing root element. An empty list gives an empty string.
        /// </summary>
        public string ToResultSetXml()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < powerRstSearchItemList.Count; i++)
            {
                PowerRstSearchItem item = (PowerRstSearchItem)powerRstSearchItemList[i];
                sb.Append(item.ToXmlBasicInfo());
                sb.Append("\n");
            }
            return sb.ToString();
        }

		#endregion

        #region Private Methods and Fields

        private const string MODULENAME = "DM2WebDB";
        /// <summary>
        /// Untyped list of PowerRstSearchItem objects, kept in the order they were added.
        /// </summary>
        private ArrayList powerRstSearchItemList;

        #endregion PrivateMethods and Fields
	}

    /// <summary>
    /// Restore item record with one backing field per property. ToXml and ToXmlBasicInfo give it
    /// two XML shapes: a full one and a basic one.
    /// </summary>
    public class PowerRstSearchItem
	{
		/// <summary>
		/// Initialises an instance of PowerRstSearchItem
		/// </summary>
		public PowerRstSearchItem()
		{
			// Text fields start as empty strings rather than null, so an item made with this
			// constructor passes non-null text to FormatXMLString in ToXml.
			p_searchPathId = 0;
			p_ccId = 0;
			p_ccNumber = 0;
			p_appType = 0;
			p_appId = 0;
			p_archiveFileId = 0;
			p_archiveFileOffset = 0;
			p_fileName = "";
 			p_exchLinkName = "";
 		}

        /// <summary>
        /// This constructor does not set status, so p_restoreStatus stays at its default of 0 until
        /// the property is assigned.
        /// </summary>
        public PowerRstSearchItem(int searchPathId, int ccId, int ccNumber, int appType, int appId, int archiveFileId, long archiveFileOffset, string fileName, string exchLinkName)
		{
			p_searchPathId = searchPathId;
			p_ccId = ccId;
			p_ccNumber = ccNumber;
			p_appType = appType;
			p_appId = appId;
			p_archiveFileId = archiveFileId;
			p_archiveFileOffset = archiveFileOffset;
			p_fileName = fileName;
 			p_exchLinkName = exchLinkName;
 		}

        #region Process Methods
        /// <summary>
        /// Returns an xml representation of the item
        /// </summary>
        /// <returns></returns>
        internal string ToXml()
        {
            // The escaped text goes to locals that hide the properties, so the fields keep the
            // plain text.
            string fileName = Utilities.FormatXMLString(p_fileName);
            string exchLinkName = Utilities.FormatXMLString(p_exchLinkName);
            // The numbers are written straight from ToString. Only the two text values go through
            // escaping, and status is not part of this form.
            return "<paths searchPathId=\"" + searchPathId.ToString() + "\" ccId=\"" + ccId.ToString() +
                "\" ccNumber=\"" + ccNumber.ToString() + "\" appType=\"" + appType.ToString() +
                "\" appId=\"" + appId.ToString() + "\" archiveFileId=\"" + archiveFileId.ToString() +
                "\" archiveFileOffset=\"" + archiveFileOffset.ToString() +
                "\" fileName=\"" + fileName + "\" exchLinkName=\"" + exchLinkName + "\"></paths>";
        }

        /// <summary>
        /// Writes only numeric attributes, so nothing needs escaping here. Unlike ToXml, it
        /// includes status and leaves out file name, link name and the id fields.
        /// </summary>
        public string ToXmlBasicInfo()
        {
            return "<ResultSet CommCellNumber=\"" + ccNumber.ToString() + "\" aFileID=\"" +
                archiveFileId.ToString() + "\" aFileOffset=\"" + archiveFileOffset.ToString() +
                "\" AppType=\"" + appType.ToString() + "\" Status=\"" + status.ToString() + "\" />";
        }
		#endregion

        #region Private Methods and Fields

        private int p_searchPathId;
        private int p_ccId;
        private int p_ccNumber;
        private int p_appType;
        private int p_appId;
        private int p_archiveFileId;
        private long p_archiveFileOffset;
        private string p_fileName;
        private string p_exchLinkName;
        /// <summary>
        /// Backing field for status, which only ToXmlBasicInfo reads.
        /// </summary>
        private int p_restoreStatus;
        private const string MODULENAME = "DM2WebDB";

        #endregion PrivateMethods and Fields
		#region Properies

		public int searchPathId{ get { return p_searchPathId; } set { p_searchPathId=value; } }

		public int ccId{ get { return p_ccId; } set { p_ccId=value; } }

		public int ccNumber{ get { return p_ccNumber; } set { p_ccNumber=value; } }

		public int appType{ get { return p_appType; } set { p_appType=value; } }

		public int appId{ get { return p_appId; } set { p_appId=value; } }

		public int archiveFileId{ get { return p_archiveFileId; } set { p_archiveFileId=value; } }

        public int status {get{return p_restoreStatus;}set{p_restoreStatus=value;}}

		public long archiveFileOffset{ get { return p_archiveFileOffset; } set { p_archiveFileOffset=value; } }

		public string fileName{ get { return p_fileName; } set { p_fileName=value; } }

		public string exchLinkName{ get { return p_exchLinkName; } set { p_exchLinkName=value; } }
		#endregion
	}

    /// <summary>
    /// Parameters for starting a restore, including the target client and path, user and network
    /// credentials, the expiration of the hold job, and restore options.
    /// </summary>
    public class StartPowerRstSearchReq
    {
	    public StartPowerRstSearchReq()
	    {
	        p_searchId = 0;
	        p_srcClientId = 0;
	        p_destClientId = 0;
	        p_destPath = "";
	        p_extendedOpts = "";
	        p_userName = "";
	        p_netUserName = "";
	        p_netUserPswd = "";
	        p_appType = 0;
	        // backupSetId defaults to -1. The expiration date defaults to DateTime.MinValue.Date,
	        // which ToXml writes as "0".
	        p_backupSetId = -1;
	        p_LHJobExpirationDate = DateTime.MinValue.Date;
	    }

	    /// <summary>
	    /// Initialises an instance with the given values
	    /// </summary>
	    /// <param name="_searchId"></param>
	    /// <param name="_srcClientId"></param>
	    /// <param name="_destClientId"></param>
	    /// <param name="_destPath"></param>
	    /// <param name="_extendedOpts"></param>
	    /// <param name="_userName"></param>
	    /// <param name="_netUserName"></param>
	    /// <param name="_netUserPswd"></param>
	    /// <param name="_appType"></param>
	    /// <param name="_backupSetId"></param>
	    /// <param name="_LHJobExpirationDate"></param>
	    public StartPowerRstSearchReq(uint _searchId, uint _srcClientId,
	        uint _destClientId, string _destPath, string _extendedOpts, string _userName, string _netUserName,
	        string _netUserPswd, int _appType, int _backupSetId, DateTime _LHJobExpirationDate)
	    {
	        p_searchId = _searchId;
	        p_srcClientId = _srcClientId;
	        p_destClientId = _destClientId;
	        p_destPath = _destPath;
	        p_extendedOpts = _extendedOpts;
	        p_userName = _userName;
	        p_netUserName = _netUserName;
	        p_netUserPswd = _netUserPswd;
	        p_appType = _appType;
	        p_backupSetId = _backupSetId;
	        p_LHJobExpirationDate = _LHJobExpirationDate;
	    }

	    #region Process Methods

	    /// <summary>
	    /// Like the item ToXml, this escapes destPath, the user names and the password into locals
	    /// that hide the properties, so the fields keep the plain text.
	    /// </summary>
	    internal string ToXml()
	    {
	        // Each of these locals holds an escaped copy of a string, so the XML carries escaped
	        // text while the backing fields keep the caller's values.
	        string destPath = Utilities.FormatXMLString(p_destPath);
	        string userName = Utilities.FormatXMLString(p_userName);
	        string netUserName = Utilities.FormatXMLString(p_netUserName);
	        string netUserPswd = Utilities.FormatXMLString(p_netUserPswd);

	        // Maps the expiration date to an attribute value as follows. A MinValue date gives
	        // "0", a MaxValue date gives "-1", and any other date gives its en-US text, with month
	        // before day and a midnight time because Date drops the time of day.
	        string lhExpirationDate = String.Empty;

	        // The comparison is on .Date, so any time of day on the minimum or maximum day still
	        // counts as that special case.
	        if (LHJobExpirationDate.Date == DateTime.MinValue.Date)
	        {
	            lhExpirationDate = "0";
	        }
	        else if (LHJobExpirationDate.Date == DateTime.MaxValue.Date)
	        {
	            lhExpirationDate = "-1";
	        }
	        else
	        {
	            // A fixed culture is used so that the text is the same whatever the server's
	            // current culture is.
	            lhExpirationDate = LHJobExpirationDate.Date.ToString(new System.Globalization.CultureInfo("en-US"));
	        }

	        // restoreReq, CopyPrecedence, ConvertToPDF and DownloadOptions are not part of this
	        // XML; it carries only the scalar fields shown here.
	        return "<CVGui_StartPowerRstSearchReq searchId=\"" + searchId.ToString() + "\" JobExpirationDate=\"" +
	            lhExpirationDate + "\" netUserName=\"" + netUserName +
	            "\" netUserPswd=\"" + netUserPswd + "\" appType=\"" + appType.ToString() +
	            "\" backupSetId=\"" + backupSetId.ToString() + "\" srcClientId=\"" + srcClientId.ToString() +
	            "\" destClientId=\"" + destClientId.ToString() + "\" destPath=\"" + destPath + "\" extendedOpts=\"" + extendedOpts +
	            "\" userName=\"" + userName + "\"></CVGui_StartPowerRstSearchReq>";
	    }

	    #endregion

        #region Private Methods and Fields

        private uint p_searchId;
        private uint p_srcClientId;
        private uint p_destClientId;
        private string p_destPath;
        private string p_extendedOpts;
        private string p_userName;
        private string p_netUserName;
        private string p_netUserPswd;
        private int p_appType;
        private int p_backupSetId;
        private DateTime p_LHJobExpirationDate;
        /// <summary>
        /// Stays null until restoreReq is first read, and the getter then creates it.
        /// </summary>
        private StartRestoreReq p_restoreReq;
        /// <summary>
        /// Nullable, so "no copy chosen" can be told apart from a copy number of 0.
        /// </summary>
        private uint? p_copyPrecedence;
        #endregion
		#region Properies

		public uint searchId{ get { return p_searchId; } set { p_searchId=value; } }
		
		public uint srcClientId{ get { return p_srcClientId; } set { p_srcClientId=value; } }

		public uint destClientId{ get { return p_destClientId; } set { p_destClientId=value; } }

		public string destPath{ get { return p_destPath; } set { p_destPath=value; } }

		public string extendedOpts{ get { return p_extendedOpts; } set { p_extendedOpts=value; } }

		public string userName{ get { return p_userName; } set { p_userName=value; } }

		public string netUserName{ get { return p_netUserName; } set { p_netUserName=value; } }

		public string netUserPswd{ get { return p_netUserPswd; } set { p_netUserPswd=value; } }

		public int appType{ get { return p_appType; } set { p_appType=value; } }

		public int backupSetId{ get { return p_backupSetId; } set { p_backupSetId=value; } }

		/// <summary>
		/// Serializable as:
		/// 0 - LH never expires
		/// -1 - LH explicit hold
		/// Datetime - for search results for Search and Recovery feature
		/// </summary>
		public DateTime LHJobExpirationDate{ get { return p_LHJobExpirationDate; } set { p_LHJobExpirationDate=value; } }
		public bool ConvertToPDF { get; set; }
            
        public DM2ContentIndexingDataContract.DownloadOptions DownloadOptions { get; set; }
        /// <summary>
        /// restore related params
        /// </summary>
        /// <remarks>Added as serialize/deserialize to and from
        /// xml does not work unless non-constructor properties
        /// are either explicitly exposed or the class
        /// inherits from a serialiable class!</remarks>
        public StartRestoreReq restoreReq
        { 
            get 
            {
                // Because of this check, the getter never returns null. Setting null and reading
                // again yields a new, empty StartRestoreReq.
                if (p_restoreReq == null)
                {
                    p_restoreReq = new StartRestoreReq();
                }
                return p_restoreReq; 
            } 
            set 
            { 
                p_restoreReq = value; 
            } 
        }

        // Restore copy selection.
        public uint? CopyPrecedence { get { return p_copyPrecedence; } set { p_copyPrecedence = value; } }
		#endregion
	}

    /// <summary>
    /// Restore options. The list getters create their list when it is null, so callers can add to
    /// the list they get back without checking it first.
    /// </summary>
    public class StartRestoreReq
	{
		/// <summary>
        /// initializes an instance of StartRestoreReq
		/// </summary>
		public StartRestoreReq()
		{
            // Four of the five lists are created here. filterItems is the exception and is created
            // by its getter on first read.
            p_SourceItems = new List<string>();
            p_DestinationPath = new List<string>();
            p_BrowseViewNameList = new List<string>();
            p_versionGuids = new List<string>();
            p_inPlaceRestore = false;
		}


        #region Properties
        public Int32 instanceId
        {
            get
            {
                return p_instanceId;
            }
            set
            {
                p_instanceId = value;
            }
        }
        public List<string> sourceItems
        {
            get
            {
                // Guards against a null list assigned through the setter as well as the initial
                // state.
                if (p_SourceItems == null)
                    p_SourceItems = new List<string>();
                return p_SourceItems;
            }
            set
            {
                p_SourceItems = value;
            }
        }
        public List<string> destFilePaths
        {
            get
            {
                if (p_DestinationPath == null)
                    p_DestinationPath = new List<string>();
                return p_DestinationPath;
            }
            set
            {
                p_DestinationPath = value;
            }
        }
        public List<string> filterItems
        {
            get
            {
                // The constructor does not create this list, so it is created here on first read.
                if (p_FilterItems == null)
                    p_FilterItems = new List<string>();
                return p_FilterItems;
            }
            set
            {
                p_FilterItems = value;
            }
        }
       
        public List<string> versionGuids
        {
            get
            {
                if (p_versionGuids == null)
                    p_versionGuids = new List<string>();
                return p_versionGuids;
            }
            set
            {
                p_versionGuids = value;
            }
        }

        public List<string> browseViewNameList
        {
            get
            {
                if (p_BrowseViewNameList == null)
                    p_BrowseViewNameList = new List<string>();
                return p_BrowseViewNameList;
            }
            set
            {
                p_BrowseViewNameList = value;
            }
        }
        

        /// <summary>
        /// Both default to 0 because the constructor never sets them.
        /// </summary>
        public int fromTime { get { return p_fromTime; } set { p_fromTime = value; } }
        public int toTime { get { return p_toTime; } set { p_toTime = value; } }
        /// <summary>
        /// if true inPlace restore
        /// </summary>
        public bool inPlaceRestore { get { return p_inPlaceRestore; } set { p_inPlaceRestore = value; } }
        public bool restoreDataAndACL { get { return p_restoreDataAndACL; } set { p_restoreDataAndACL = value; } }
        public bool restoreOnlyMissingFile { get { return p_restoreOnlyMissingFile; } set { p_restoreOnlyMissingFile = value; } }
        public bool unconditionalOverwrite { get { return p_unconditionalOverwrite; } set { p_unconditionalOverwrite = value; } }
        public bool restoreDeletedFiles { get { return p_restoreDeletedFiles; } set { p_restoreDeletedFiles = value; } }
        #endregion

        #region Private Fields
        private Int32 p_instanceId ;
        private List<string> p_SourceItems;
        /// <summary>
        /// Starts as null, unlike the other lists, until filterItems is first read.
        /// </summary>
        private List<string> p_FilterItems;
        private List<string> p_DestinationPath;
        private List<string> p_BrowseViewNameList;
        private List<string> p_versionGuids;
        private int p_fromTime;
        private int p_toTime;
        private bool p_inPlaceRestore;
        private bool p_restoreDataAndACL;
        private bool p_restoreOnlyMissingFile;
        private bool p_unconditionalOverwrite;
        private bool p_restoreDeletedFiles;
        #endregion
	}
    
    /// <summary>
    /// Reads the search parameter table. The copy constructor takes every key from the given dbBase
    /// so that the query runs with the same common parameters.
    /// </summary>
    public class dmSearchParameter : dbBase
    {
        public dmSearchParameter() { }

        public dmSearchParameter(dbBase v)
        {
            foreach (string key in v.dmKeys())
                this[key] = v[key];
        }
        
        public enum Columns { Id, Name, DataType, Delimiter, PossibleValues, DefaultValue, }
        
        public DataTable GetSearchParameter()
        {
            // A new sqlSearchParameter is built from this object for each call, so each call sees
            // the keys as they are at that moment.
            return new sqlSearchParameter(this).SelectSearchParameter();
        }
    }
    /// <summary>
    /// Reads and stores one user's preferred value for a search parameter, and copies the keys of
    /// the given dbBase in the same way as dmSearchParameter.
    /// </summary>
    public class dmSearchParamPreference     : dbBase
    {
        public dmSearchParamPreference() { }

        public dmSearchParamPreference(dbBase v)
        {
            foreach (string key in v.dmKeys())
                this[key] = v[key];
        }

        /// <summary>
        /// The names of these values are used as column names when reading result rows.
        /// </summary>
        public enum Columns { Name, UserGuid,PreferredValue,};

        public object GetSearchParamPreference( int paramId,string userGuid)
        {
            LogUtil.getLogger().DebugLvl("dmSearchParamPreference::GetSearchParamPreference", 5, "Received Parameters : ParamID[{0}], UserGuid[{1}]", paramId, userGuid);
            sqlSearchParameter SSP = new sqlSearchParameter(this);
            object searchPrefValue = null;
            // A null or empty userGuid skips the query entirely, and the method returns null.
            if (userGuid != null && userGuid.Length > 0)
            {
                // The result is null both when the guid is empty and when no row matches, so
                // callers cannot use the return value alone to tell these cases apart.
                DataTable paramPref = SSP.SelectSearchParamPreference(paramId, userGuid);
                if (paramPref != null && paramPref.Rows != null && paramPref.Rows.Count > 0)
                {
                    // Only the first row is used, read from the column named "PreferredValue". A
                    // database NULL in that column comes back as DBNull.Value rather than null.
                    searchPrefValue = paramPref.Rows[0][Columns.PreferredValue.ToString()];
                }
            }
            return searchPrefValue ;
        }

        public bool SaveParamPreference(string paramName, string userGuid, 
            string preferredValue)
        {
            LogUtil.getLogger().DebugLvl("dmSearchParamPreference::SaveParamPreference", 5, "Received Parameters : ParamName[{0}], UserGuid[{1}], PreferredValue[{2}]", paramName, userGuid, preferredValue);
            sqlSearchParameter SSP = new sqlSearchParameter(this);
           
            // The && chain stops early, so an empty userGuid returns false without calling the
            // save. Otherwise the result is true only when SaveSearchParamPreference returns a
            // non-null object.
            if ( userGuid != null && userGuid.Length > 0 && SSP.SaveSearchParamPreference( paramName, userGuid,preferredValue ) != null  )
                return true;
            return false;

        }
    }
}
