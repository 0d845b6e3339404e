/*
 * Writes text lines for a user into a file under that user's subfolder of the configured restore
 * folder. The constructor fixes the folder and a random GUID-based .txt file name. After that,
 * initialize creates the folder and opens the writer, setValuesOnFile appends lines, close closes
 * the writer, and dispose deletes the file and resets the state. Every step after the constructor
 * does nothing unless initialize has run, which isInit records.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Linq;
using System.IO;

namespace DM2WebDB
{
    public class dmBulkInsert
    {
        private string _fileNameWithPath;
        private EvDebugDM2Wrapper _debug;
        private string _loggedInUserGUID;
        private string _restorePathWithUserGUID;
        private string _fileName;
        private TextFileWriter _txtWriterObj;
        private bool isInit;
        private bool hasException;

        /// <summary>
        /// Constructor Initilizes the init values.
        /// </summary>
        /// <param name="UserGUID"></param>
        public dmBulkInsert(string UserGUID)
        {
            string methodName = "dmBulkInsert:Constructor";
            _debug = LogUtil.getLogger();
  
            // A null or empty user GUID is rejected with a DM2Exception, so any constructed
            // instance has both a folder path and a file name.
            if (!string.IsNullOrEmpty(UserGUID))
            {
                _loggedInUserGUID = UserGUID;

                if (_restorePathWithUserGUID == null)
                {
                    _restorePathWithUserGUID = Path.Combine(dmConf.getRestoreFolderPath(), _loggedInUserGUID);
                }

                if (_fileName == null)
                {
                    _fileName = Guid.NewGuid().ToString() + ".txt";
                }

                // Reading FileNameWithPath here computes the full path and caches it for later log
                // messages.
                _debug.DebugLvl(methodName, 5, "Intializing...FileNameWithPath:[{0}]", FileNameWithPath);
            }
            else
            {
                hasException = true;
                throw new DM2WebLib.DM2Exception();
                
            }
        }

        /// <summary>
        /// Intializes the values for Write input in file.
        /// </summary>
        /// <returns>bool</returns>
        public bool initialize()
        {
            if (hasException){ return false;}
            
            // Creates the user folder when it is missing, so the writer has a place for its file.
            if (!String.IsNullOrEmpty(_restorePathWithUserGUID) && !Directory.Exists(_restorePathWithUserGUID))
            {
                Directory.CreateDirectory(_restorePathWithUserGUID);
            }
            
            // The writer is created only once; a second initialize reuses the same writer and file
            // name.
            if (_txtWriterObj == null)
            { _txtWriterObj = new DM2WebLib.TextFileWriter(_restorePathWithUserGUID, _fileName); }
            
            // isInit is set before opening, so it stays true even when openFile reports failure;
            // the return value carries that result.
            isInit = true;
            return _txtWriterObj.openFile(true);
        }

        /// <summary>
        /// Write input in file.
        /// </summary>
        /// <param name="eachLine"></param>
        /// <returns>bool</returns>
        public bool setValuesOnFile(string eachLine)
        {
            string methodName = "dmBulkInsert:setValuesOnFile";

            if (isInit)
            {
                _debug.DebugLvl(methodName, 5, "writing to file [{0}], eachLine: [{1}]", FileNameWithPath, eachLine);
                return _txtWriterObj.write(eachLine);
            }
            else
            {
                // Returns false here, because isInit is false on this branch.
                _debug.DebugLvl(methodName, 1, "DMBulkInsert not intialized correctly, hence returning from here{0}.", string.Empty);
                return isInit;
            }
        }

        /// <summary>
        /// Close the stream.
        /// </summary>
        public void close()
        {
            if (isInit)
            {
                _txtWriterObj.close();
            }
        }

        /// <summary>
        /// Dispose used objects and intialize the vars to Null.
        /// </summary>
        public void dispose()
        {
            // Deletes the written file through the writer, then clears every field, including the
            // logger; without a prior initialize nothing happens.
            if (isInit)
            {
                _txtWriterObj.delete();
                _fileNameWithPath = null;
                _debug = null;
                _loggedInUserGUID  = null;
                _restorePathWithUserGUID = null;
                _fileName = null;
                _txtWriterObj = null;
                isInit = false;
                hasException = false;
            }
        }

        /// <summary>
        /// Built on first read from the restore folder, user GUID and file name, then cached; the
        /// setter ignores any assigned value.
        /// </summary>
        public string FileNameWithPath
        {
            get
            {
                if (_fileNameWithPath == null)
                {
                    _fileNameWithPath = Path.Combine(dmConf.getRestoreFolderPath(), _loggedInUserGUID, _fileName);
                } 
                return _fileNameWithPath;
            }
            set { }
        }
    }
}
