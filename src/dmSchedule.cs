using System;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Text;
using System.IO;
using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;




namespace DM2WebDB
{
	/// <summary>
	/// Summary description for dmSchedule.
	/// </summary>
	public class dmSchedule : dbBase, DM2WebDB.dmInterface.IdmSchedule
	{
		/// <summary>
		/// Cached once per process and shared by every instance, so a change to the
		/// DMBulkInsert_Delim setting after the first bulk line is written is not seen until
		/// restart.
		/// </summary>
		private static string separator;

		/// <summary>
		/// Parameterless form used by instance(); the copy constructor below copies common
		/// parameter data from another dbBase.
		/// </summary>
		public dmSchedule() { }

	    /// <summary>
	    /// Constructor - initialize this object to values in the input.
	    /// </summary>
	    /// <param name="v"></param>
	    public dmSchedule(dbBase v)
	    {
	      // Copies every key so this object reaches the same database context as the source
	      // object.
	      foreach (string key in v.dmKeys())
		this[key] = v[key];
	    }

		/// <summary>
		/// Factory method to return an instace of this object.
		/// </summary>
		/// <returns>A dmSchedule instance.</returns>
		public static DM2WebDB.dmInterface.IdmSchedule instance() { return new dmSchedule() ; }

		/// <summary>
		/// Factory method to return an instance of this object, given a dbBase - which contains common parameter data.
		/// </summary>
		/// <param name="v"></param>
		/// <returns>A dmSchedule instance</returns>
		public static DM2WebDB.dmInterface.IdmSchedule instance (dbBase v){ return new dmSchedule(v) ; }

		/// <summary>
		/// Submits the restore to the scheduler and saves the restore items for the returned job.
		/// </summary>
		/// <param name="userGUID"></param>
		/// <param name="rstRequest"></param>
		/// <param name="finalMessage"></param>
		/// <param name="jobId"></param>
		/// <param name="lhJobId"></param>
		/// <param name="shouldStartRestore"></param>
		/// <returns></returns>
        public bool SubmitRestoreToScheduler(string userGUID, InsertPowerRstSearchPathReq rstRequest, StartPowerRstSearchReq finalMessage, ref int jobId,ref int lhJobId, bool shouldStartRestore)
		{
		    // Submits a restore through csSchedule and, on success, records the restore items
		    // against the returned job id in the database. PST destinations are submitted but
		    // their items are not recorded. The return value is the scheduler result; jobId and
		    // lhJobId are filled by the scheduler call.
		    EvDebugDM2Wrapper l = LogUtil.getLogger();
			bool result = false;
			// This list is what goes to the bulk update, not rstRequest itself.
			CVGuiMsg.InsertPowerRstSearchPathReq powerRstSearchPathReq = new CVGuiMsg.InsertPowerRstSearchPathReq();
			powerRstSearchPathReq.paths = new System.Collections.Generic.List<CVGuiMsg.PowerRstSearchItem>();
			csSchedule objcsSchedule =new csSchedule(this);
			result = objcsSchedule.SubmitRestoreToScheduler(rstRequest, finalMessage, ref jobId, ref lhJobId, shouldStartRestore);
		    // Logs the user name from finalMessage when present, otherwise the user GUID, so the
		    // line names the submitter either way.
		    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(1)", 2, "Power Restore JobId [{0}], from user [{1}].", jobId, finalMessage != null ? finalMessage.userName : userGUID);
		    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(1)", 2, "Power Restore submission returned [{0}], for JobId [{1}].", result, jobId);
			// Items are recorded only when the scheduler reports success and gives a positive job
			// id; a zero or negative id means nothing is written.
			if (result == true && jobId > 0)
			{
                // Do not store restore items in database for PST restore.
                if (finalMessage != null && finalMessage.destPath.StartsWith("PST:"))
                {
                    // The check is case-sensitive on the "PST:" prefix. It dereferences destPath,
                    // so a non-null finalMessage must carry a non-null destPath.
                    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(1)", 2, "Power Restore submission returned and this has been detected as a PST restore as destPath [{0}].", finalMessage.destPath);
                }
                else
                {
                    // Every restore item is recorded. With zero items the list stays empty but
                    // the bulk update still runs.
                    for (int index = 0; index < rstRequest.RestoreItemCount; index++)
                    {
                        // turboguid is always blank here, since the DM2WebDB item type has no
                        // such field.
                        powerRstSearchPathReq.paths.Add(new CVGuiMsg.PowerRstSearchItem()
                        {
                            ccNumber = rstRequest[index].ccNumber,
                            archiveFileId = rstRequest[index].archiveFileId,
                            archiveFileOffset = rstRequest[index].archiveFileOffset,
                            fileName = rstRequest[index].fileName,
                            turboguid = string.Empty,
                            appType = rstRequest[index].appType
                        });
                    }
                    // Runs on every non-PST success.
                    sqlResultSet objSQLResultSet = new sqlResultSet(this);
                    objSQLResultSet.BulkUpdateRestoreJobID(userGUID, jobId, powerRstSearchPathReq);                    
                }
			}
			return result;
		}

		/// <summary>
		/// Modified for having BulkInsert
		/// </summary>
		/// <param name="rstRequest"></param>
		/// <param name="userGuid"></param>
		/// <param name="powerRestoreLimit"></param>
		/// <param name="restoreType"></param>
		/// <returns></returns>
        public int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq rstRequest, string userGuid, int powerRestoreLimit, int restoreType)
		{
		    // Submits a CVGuiMsg path request and returns the search id from the scheduler; zero
		    // or less means the submission failed and nothing is written.
		    EvDebugDM2Wrapper l = LogUtil.getLogger();
		    // The format has a placeholder but no argument, so the literal "{0}" may be logged.
		    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(2)", 2, "Power Restore SearchId [{0}].");
			csSchedule sched =new csSchedule(this);
			CVGuiMsg.InsertPowerRstSearchPathReq taskRequest = new CVGuiMsg.InsertPowerRstSearchPathReq();
			taskRequest.paths = new System.Collections.Generic.List<CVGuiMsg.PowerRstSearchItem>(); ;
			// Stays null unless the request is persisted below.
			sqlResultSet objSQLResultSet = null;

			// The scheduler call runs before the null check on rstRequest, so a null request
			// reaches csSchedule.
			int searchId = sched.SubmitRestoreToScheduler(rstRequest);
			
			if(searchId > 0)
			{
				// Restore types 1, 3 and 4 return right after submission and record nothing. Any
				// other type, or a null request, goes on to the bulk update.
				if (rstRequest != null && (restoreType == 1 ||
					restoreType == 3 ||
					restoreType == 4))
				{
                    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(2)", 2, "Power Restore submission has been done :RestoreType[{0}].", restoreType);
					return searchId;
				}
               
                {
                    // With a null rstRequest and another restore type, the access to
                    // rstRequest.paths below dereferences null.
                    int counter = 0;
				    for (int index=0; index < rstRequest.paths.Count; index++)
				    {
					   // Incremented before the check, so counter is index + 1; this loop is
					   // one-based, unlike the loop in the first overload.
					   counter = counter + 1;	
                       // Picks the last item when counter is within powerRestoreLimit, or the item
                       // whose counter hits the limit. With limit 2 and 5 paths, only index 1 is
                       // picked.
                       if( (index == rstRequest.paths.Count-1 && counter <= powerRestoreLimit) || (counter == powerRestoreLimit) )
					   {					
						taskRequest.paths.Add(rstRequest.paths[index]);
				       }
				    }
                    
                    objSQLResultSet= new sqlResultSet(this);
                    // The whole rstRequest goes to the bulk update; taskRequest is used only for
                    // the count in the log line below.
                    objSQLResultSet.BulkUpdateRestoreJobID(userGuid, searchId, rstRequest);
				    // "saved" reports the loop counter, which equals the total path count, and
				    // "out of" reports the picked count.
				    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(2)", 2, "successfully saved [{0}] out of [{1}] items.", counter, taskRequest.paths.Count);
				
                }
			}

		    // Returned whether or not items were persisted.
		    return searchId;
		}		

		/// <summary>
		/// New method for SubmitRestoreToScheduler
		/// </summary>
		/// <param name="finalMessage"></param>
		/// <param name="lhRestoreReq"></param>
		/// <param name="isComplianceRestore"></param>
		/// <param name="userGuid"></param>
		/// <param name="isFolderRestore"></param>
		public DM2ContentIndexingMsg.ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq finalMessage, 
			DM2ContentIndexingMsg.StartLegalHoldRestoreReq lhRestoreReq, bool isComplianceRestore, string userGuid, bool isFolderRestore )
		{
            // Passes restore type 0, which selects the default path in csSchedule.
            return SubmitRestoreToScheduler(finalMessage, lhRestoreReq, isComplianceRestore, userGuid, isFolderRestore, 0);
        }

        public DM2ContentIndexingMsg.ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq finalMessage,
          DM2ContentIndexingMsg.StartLegalHoldRestoreReq lhRestoreReq, bool isComplianceRestore, string userGuid, bool isFolderRestore, int restoreType)
        {
            // Submits a copy-precedence restore and returns the scheduler response, or null when
            // none came back. No restore items are written here, PST or not.
            EvDebugDM2Wrapper l = LogUtil.getLogger();
            DM2ContentIndexingMsg.ComplianceDirectorResp cdResp = null;
            int jobId = 0;
            csSchedule objcsSchedule = new csSchedule(this);
            // cdResp is filled by the scheduler as an out argument; it may be null on failure,
            // which the branches below handle.
            if (objcsSchedule.SubmitRestoreToScheduler(finalMessage, lhRestoreReq, out cdResp, TMMsgMsg.TaskOperationType.RESTORE_COPYPRECEDENCE, TMMsgMsg.SubTaskType.RESTORE, null, isComplianceRestore, userGuid, isFolderRestore, restoreType))
            {
                // Narrows the scheduler job id to int for logging.
                jobId = (int)cdResp.jobId;
                l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(3)", 2, "Power Restore JobId [{0}].", jobId);
                // Do not store restore items in database for PST restore.
                if (finalMessage != null && finalMessage.destPath.StartsWith("PST:"))
                {
                    // Logged only; this overload records nothing in either case.
                    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(3)", 2, "Power Restore submission returned and this has been detected as a PST restore as destPath [{0}].", finalMessage.destPath);
                }
            }
            else if (cdResp != null)
            {
                // A response with an error string means the scheduler answered but refused the
                // job.
                l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(3)", 2, "Power Restore submission failed with the error message [{0}].", cdResp.errorString);
            }
            else
            {
                // No response object at all, so no error text is available.
                l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(3)", 2, "Power Restore failed with unknown error");
            }
            // Null when the scheduler gave no response; callers must check before reading jobId.
            return cdResp;
        }
        
        /// <summary>
		/// New SubmitRestoreToScheduler for Power Reslt Set stuff.. 
		/// </summary>
		/// <param name="finalMessage"></param>
		/// <param name="userGuid"></param>
		/// <returns></returns>
		public DM2ContentIndexingMsg.ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq finalMessage, string userGuid)
		{
            // Submits a result-preview restore with no legal-hold request, no compliance or folder
            // flag and restore type 0.
            EvDebugDM2Wrapper l = LogUtil.getLogger();
			DM2ContentIndexingMsg.ComplianceDirectorResp cdResp = null;			
			csSchedule objcsSchedule =new csSchedule(this);
			if(objcsSchedule.SubmitRestoreToScheduler(finalMessage, null, out cdResp, TMMsgMsg.TaskOperationType.RESTORE_RESULT_PREVIEW, TMMsgMsg.SubTaskType.RESTORE, null, false, userGuid, false,0))
			{
                // Guards against a null response even on success, logging 0 then.
                l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(4)", 2, "Restore JobId [{0}].", cdResp!=null?(uint)cdResp.jobId:0);
			}else{
			    l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(4)", 2, "Restore to scheduler failed ");
			}

			return cdResp;
		}

        /// <summary>
        /// Submits the path request only and returns the search id from the scheduler; nothing is
        /// persisted here.
        /// </summary>
        public int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq rstRequest)
        {
            EvDebugDM2Wrapper l = LogUtil.getLogger();
            int searchId = 0;
            csSchedule objcsSchedule = new csSchedule(this);
            searchId = objcsSchedule.SubmitRestoreToScheduler(rstRequest);
            l.DebugLvl("dmSchedule::SubmitRestoreToScheduler(5)", 2, "Returned SearchId [{0}].", searchId);
            return searchId;
        }


		/// <summary>
		/// This method creates a File in the specific location , opens it for writing and returns a 
		/// TextFileWriter object 
		/// THE CALLER SHOULD CLOSE THE FILE. CALL THE WRITER.CLOSEFILE() METHOD
		/// </summary>
		/// <returns></returns>
		private TextFileWriter createNewFileWriter()
		{
		    // Creates the restore folder on first use so TextFileWriter has a directory to open
		    // in.
		    if (!Directory.Exists(dmConf.getRestoreFolderPath()))
		    {
		        Directory.CreateDirectory(dmConf.getRestoreFolderPath());
		    }
            string folderPath = dmConf.getRestoreFolderPath();
            // A GUID name gives each writer its own file, so concurrent restores do not share one.
            string fileName = System.Guid.NewGuid().ToString();
            string filePath = folderPath + "\\" + fileName;
            TextFileWriter txtWriter = new TextFileWriter(folderPath, fileName);
            // Returns null when the file cannot be opened; the caller owns the returned writer and
            // must close it.
            if (txtWriter.openFile(true) == true)
            {
                return txtWriter;
            }

            return null;
		}

        /// <summary>
        /// Same as the parameterless form, but takes a file name; a null or empty name falls back
        /// to a new GUID.
        /// </summary>
        private TextFileWriter createNewFileWriter(string fileName)
		{
		    if (!Directory.Exists(dmConf.getRestoreFolderPath()))
		    {
		        Directory.CreateDirectory(dmConf.getRestoreFolderPath());
		    }
            string folderPath = dmConf.getRestoreFolderPath();
            if (string.IsNullOrEmpty(fileName))
                fileName = System.Guid.NewGuid().ToString();
            string filePath = folderPath + "\\" + fileName;
            TextFileWriter txtWriter = new TextFileWriter(folderPath, fileName);
            if (txtWriter.openFile(true) == true)
            {
                return txtWriter;
            }

            return null;
		}

        /// <summary>
        /// This method sets the values on the File Writer object for the specified Power restore Item
        /// </summary>
		/// <param name="powerRstSearchItem"></param>
		/// <param name="txtWriter"></param>
        private void setValuesOnFileForBulkOperation(CVGuiMsg.PowerRstSearchItem powerRstSearchItem, TextFileWriter txtWriter)
        {
            // Writes one delimited line for a CVGuiMsg item in this field order: ccNumber,
            // archiveFileId, archiveFileOffset, turboguid, appType, fileName. The reader must
            // expect the same order and separator.
            StringBuilder sbBuffer = new StringBuilder();
            // Falls back to the built-in delimiter when the setting is absent.
            if (separator == null)
                separator = new dmSetting(this).GetSetting("DMBulkInsert_Delim") == null ? "CV0X12" : new dmSetting(this).GetSetting("DMBulkInsert_Delim").ToString();
            sbBuffer.Append(powerRstSearchItem.ccNumber);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.archiveFileId);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.archiveFileOffset);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.turboguid);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.appType);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.fileName);
            // fileName comes last, so any separator inside a file name would add extra fields.
            txtWriter.write(sbBuffer.ToString(), false, true);
        }

        /// <summary>
        /// This method sets the values on the File Writer object for the specified Power restore Item
        /// </summary>
		/// <param name="powerRstSearchItem"></param>
		/// <param name="txtWriter"></param>
        private void setValuesOnFileForBulkOperation(PowerRstSearchItem powerRstSearchItem, TextFileWriter txtWriter)
        {
            // Writes only three fields: ccNumber, archiveFileId and archiveFileOffset. The line
            // layout differs from the CVGuiMsg overload above.
            StringBuilder sbBuffer = new StringBuilder();
            if (separator == null)
                separator = new dmSetting(this).GetSetting("DMBulkInsert_Delim") == null ? "CV0X12" : new dmSetting(this).GetSetting("DMBulkInsert_Delim").ToString();

            sbBuffer.Append(powerRstSearchItem.ccNumber);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.archiveFileId);
            sbBuffer.Append(separator);
            sbBuffer.Append(powerRstSearchItem.archiveFileOffset);
            txtWriter.write(sbBuffer.ToString(), false, true);
        }

	}
}
