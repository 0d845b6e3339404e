/*
 * Database access for events, groups, mail content, notifications, profiles, suggestions and SMTP
 * settings. Request objects are serialized with XMLHelper.encode and passed to stored procedures
 * or parameterized SQL. Replies come back either as a first row with ReturnCode, ReturnMessage and
 * ReturnId, or as XML that XMLDecoder.ReadXml decodes into a CvEventResp. Event saves, event
 * responses, event deletes and group deletes each run one item per TransactionScope, which is
 * completed only when that item succeeded. Errors are gathered in a GenericResp and attached as
 * errorDetail only when the list is non-empty. SaveEvent calls InsertEventDetails, then
 * InsertEventOptions for each question, then SearchEvents to read the results back; EditEvent and
 * CloneEvent both end in SaveEvent.
 */
using AppMsg;
using SelreTix;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Transactions;
using XmlManagedMsg;
namespace DM2WebDB.DorneNia.CvEvents
{
    /// <summary>
    /// Every method builds its own SqlCommand and runs it through doSelectCommand, doCommand or
    /// readXMLFromCommand, which this class inherits from csBase. The class holds no instance
    /// state, so calls are independent of each other and need no set order. Stored procedures
    /// report their outcome in the first result row; a NULL ReturnCode is read as 0, which every
    /// caller here treats as success.
    /// </summary>
    internal class sqlCvEvent : csBase
    {
        private const int NOT_SPECIFIED = 100;
        private const int CAT_EVENTS_ORGANIZER = 138;

        private const string SUCCESS = "success";

        internal sqlCvEvent()
        {
        }

        /// <summary>
        /// Request to save an event/event to database
        /// </summary>
        /// <param name="eventReq">Contains the list of events to be saved</param>        
        /// <param name="isInviteMore">Defines whether the request is add attendees flow</param>        
        internal CvEventResp SaveEvent(CvEventReq eventReq, bool isInviteMore)
        {
            // Delegates with getMailContent set to false, so the search that reads the saved
            // events back does not ask the procedure for mail content.
            return SaveEvent(eventReq, isInviteMore, false);
        }

        /// <summary>
        /// Request to save an event/event to database
        /// </summary>
        /// <param name="eventReq">Contains the list of events to be saved</param>        
        /// <param name="isInviteMore">Defines whether the request is add attendees flow</param>        
        internal CvEventResp SaveEvent(CvEventReq eventReq, bool isInviteMore, bool getMailContent = false)
        {
            // Each event is saved in its own TransactionScope: first the event row, then each of
            // its questions against the id that came back. The scope is completed only when all of
            // them succeeded, so a failing question also discards its event's changes. A failure
            // or exception for one event does not stop the loop; the remaining events are still
            // tried.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp savedEvents = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            // A null request, a null event list or an empty list skips all database work and
            // returns an empty CvEventResp with no errorDetail.
            if (eventReq != null && eventReq.events != null && eventReq.events.Count > 0)
            {
                // Without a user guid nothing is saved. This case is only written to the log, so
                // the caller receives an empty response with no error entry.
                if (eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
                {
                    // Holds the ids returned by the save procedure. These ids drive the search
                    // that builds the response, so the caller gets the events as read back from
                    // the database, not the request objects.
                    List<int> savedEventIds = new List<int>();
                    foreach (CvEvent cvevent in eventReq.events)
                    {
                        try
                        {
                            // The scope is the ambient transaction for the database work done
                            // inside it. If Complete is not reached before disposal, including
                            // when an exception leaves the block, the enlisted work is rolled
                            // back.
                            using (TransactionScope ts = new TransactionScope())
                            {
                                Error currentErr;
                                // InsertEventDetails returns the new or edited id, or 0.
                                // currentErr is set only when the procedure returned a non-zero
                                // ReturnCode. A result of 0 with a null error therefore means
                                // there was no usable result: empty XML, no row, or no valid
                                // ReturnId.
                                int eventId = InsertEventDetails(cvevent, eventReq.userInformation.userGuid, isInviteMore, out currentErr);
                                bool hasErrors = false;
                                if (eventId > 0)
                                {
                                    savedEventIds.Add(eventId);
                                    // Each question is saved against eventId. Every
                                    // InsertEventOptions call resets currentErr through its out
                                    // parameter, so after the loop currentErr reflects only the
                                    // last question.
                                    if (cvevent.eventQuestions != null && cvevent.eventQuestions.Count > 0)
                                    {
                                        foreach (CvEventQuestion eventQuestion in cvevent.eventQuestions)
                                        {
                                            if (!InsertEventOptions(eventQuestion, eventId, out currentErr))
                                            {
                                                errResp.errList.Add(currentErr);
                                                hasErrors = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    hasErrors = true;
                                }

                                // Complete is called only when the event and every one of its
                                // questions succeeded. Otherwise the scope is disposed without
                                // Complete and their changes are discarded.
                                if (!hasErrors)
                                {
                                    ts.Complete();
                                }
                                else
                                {
                                    // The database's own code and message are used when there are
                                    // any. When InsertEventDetails returned 0 without an error, a
                                    // generic FAILED_TO_ADD_EVENT entry naming the event title is
                                    // built instead.
                                    if (currentErr != null)
                                    {
                                        errResp.errList.Add(currentErr);
                                    }
                                    else
                                    {
                                        Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_ADD_EVENT, String.Format("Unable to create event titled \"{0}\"", cvevent.eventTitle));
                                        errResp.errList.Add(newErr);
                                        log.DebugLvl("sqlCvEvent::SaveEvent", 1, newErr.errLogMessage);
                                    }
                                }
                            }

                            // The search request is rebuilt after every event from all ids saved
                            // so far, and each pass overwrites savedEvents. The value left after
                            // the last pass therefore covers every saved id. Example: ids 12 and
                            // 15 are saved and a third event fails; the final search still asks
                            // for 12 and 15.
                            CvEventReq searchReq = new CvEventReq();
                            searchReq.userInformation = eventReq.userInformation;
                            // When nothing has been saved, events stays null. SearchEvents then
                            // treats the request as empty and returns empty lists.
                            if (savedEventIds.Count > 0)
                            {
                                searchReq.events = new List<CvEvent>();
                            }
                            foreach (int eventId in savedEventIds)
                            {
                                CvEvent cvEvent = new CvEvent();
                                cvEvent.eventID = eventId;
                                searchReq.events.Add(cvEvent);
                            }
                            searchReq.getMailContent = getMailContent;
                            // Passing 0 for both times leaves @i_startDate and @i_endDate out of
                            // the procedure call, so no date bounds are applied.
                            savedEvents = SearchEvents(searchReq, 0, 0, false, false);
                        }
                        catch (Exception e)
                        {
                            // An exception for one event becomes an UNEXPECTED_DB_ERROR entry with
                            // the exception message and is logged; the loop continues with the
                            // next event.
                            Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for event titled \"{0}\", exception:[{1}]", cvevent.eventTitle, e.Message));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::SaveEvent", 1, newErr.errLogMessage);
                            log.logException("sqlCvEvent::SaveEvent", e);
                        }
                    }
                }
                else
                {
                    Error userGuidMissingErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("UserGuid not provided, cannot perform searches"));
                    log.DebugLvl("sqlCvEvent::SaveEvent", 1, userGuidMissingErr.errLogMessage);
                }
            }
            //null is unexpected
            if (savedEvents == null)
            {
                savedEvents = new CvEventResp();
            }

            // errorDetail is attached only when something failed, so callers test it for null. On
            // partial success the response carries both the saved events and the error list.
            if(errResp.errList.Count > 0)
            {
                savedEvents.errorDetail = errResp; 
            }

            return savedEvents;
        }

        /// <summary>
        /// Asks the scalar function whether the event already has responses; any positive count
        /// makes the event not editable. The answer defaults to editable: a result other than
        /// exactly one row, or an exception, leaves isEditable true.
        /// </summary>
        internal bool EditEventCheck(int eventId, string userGuid)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool isEditable = true;
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "select dbo.DoesEventHasResponses(@eventId) as 'HasResponse'";
                cmd.Parameters.AddWithValue("@eventId", eventId);
                DataTable resultTable = doSelectCommand(cmd);
                // Convert.ToInt32 throws on a NULL result. The catch handles it, which also leaves
                // the event editable.
                if ((resultTable != null && resultTable.Rows != null && resultTable.Rows.Count == 1) && Convert.ToInt32(resultTable.Rows[0][0]) > 0)
                {
                    isEditable = false;
                }
            }
            catch (Exception e)
            {
                log.logException("sqlCvEvent::EditEventCheck", e);
            }
            // Logged at level 5 with the final answer, including after an exception.
            log.DebugLvl("sqlCvEvent::EditEventCheck", 5, "EventID:[{0}] Safety check to edit event:[{1}]", eventId, isEditable);
            return isEditable;
        }

        /// <summary>
        /// Request to save an event/event to database
        /// </summary>
        /// <param name="eventReq">Contains the list of events to be saved</param>        
        internal CvEventResp EditEvent(CvEventReq eventReq)
        {
            // Editing is a filtered SaveEvent. Only events with a positive eventID are forwarded,
            // and InsertEventDetails passes that id as @i_EventId so the procedure updates the
            // event instead of inserting one. isInviteMore is false on this path.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp savedEvents = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            //Validate miniumum required fields
            CvEventReq saveEventReq = new CvEventReq();
            // userInformation is copied even when it is null, so SaveEvent runs its own user-guid
            // check.
            saveEventReq.userInformation = eventReq != null ? eventReq.userInformation : null;
            if (eventReq != null && eventReq.events != null && eventReq.events.Count > 0)
            {
                saveEventReq.events = new List<CvEvent>();
                foreach (CvEvent cvevent in eventReq.events)
                {
                    try
                    {
                        /*
                         * In edit mode, we need eventid to determine its a edit operation
                         * All validation checks should be handled by backend as we don't do any validation on middleware now.
                         */
                        if (cvevent.eventID > 0)
                        {
                            saveEventReq.events.Add(cvevent);
                        }
                        else
                        {
                            // Events without an id are rejected here with MISSING_EVENT_ID and
                            // never reach the database; the rest of the list is still processed.
                            Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_EVENT_ID, String.Format("Event id not provided for event titled \"{0}\"", cvevent.eventTitle));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::EditEvent", 1, newErr.errLogMessage);
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Event:[{0}], Exception:[{1}]", cvevent.eventTitle, e.ToString()));
                        errResp.errList.Add(newErr);
                        log.DebugLvl("sqlCvEvent::EditEvent", 1, newErr.errLogMessage);
                        log.logException("sqlCvEvent::EditEvent", e);
                        continue;
                    }
                }

                // SaveEvent is skipped when every event was rejected. savedEvents then stays null
                // until the fallback below.
                if (saveEventReq.events.Count > 0)
                {
                    savedEvents = SaveEvent(saveEventReq, false);
                    if ((savedEvents != null) && (savedEvents.events != null))
                    {
                        log.DebugLvl("sqlCvEvent::EditEvent", 4, "[{0}] events edited successfully", savedEvents.events.Count);
                    }
                }
            }
            //null is unexpected
            if (savedEvents == null)
            {
                savedEvents = new CvEventResp();
            }

            // When this method collected its own errors, this assignment replaces any errorDetail
            // that SaveEvent put on the response. Without local errors, SaveEvent's errorDetail is
            // kept.
            if(errResp.errList.Count > 0)
            {
                savedEvents.errorDetail = errResp; 
            }

            return savedEvents;
        }

        /// <summary>
        /// Request to delete an Event from database
        /// </summary>
        /// <param name="eventReq">Contains the list of events to be deleted</param>        
        internal CvEventResp DeleteEvent(CvEventReq eventReq)
        {
            // Each event is deleted in its own TransactionScope through sp_dm2_cve_DeleteEvent,
            // one event id and the caller's guid per call. A failure for one event affects only
            // that event's scope, and the loop continues.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp deleteResp = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            // All preconditions are checked together. If any of them fails, including a missing
            // guid, the result is an empty response with no error entry.
            if (eventReq != null && eventReq.events != null && eventReq.events.Count > 0 && eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
            {
                foreach (CvEvent cvevent in eventReq.events)
                {
                    try
                    {
                        using (TransactionScope ts = new TransactionScope())
                        {
                            log.DebugLvl("sqlCvEvent::GetEvent", 4, "Trying to delete the event with eventId:[{0}]", cvevent.eventID);
                            bool hasErrors = false;
                            Error currentErr = null;
                            {
                                SqlCommand cmdToSave = new SqlCommand();
                                cmdToSave.CommandType = CommandType.StoredProcedure;
                                cmdToSave.CommandText = "sp_dm2_cve_DeleteEvent";
                                cmdToSave.Parameters.AddWithValue("@i_EventIds", cvevent.eventID);
                                cmdToSave.Parameters.AddWithValue("@i_UserGUID", eventReq.userInformation.userGuid);
                                DataTable resultTable = doSelectCommand(cmdToSave);
                                // An empty result table counts as no error: hasErrors stays false
                                // and the scope is completed, which is treated as a successful
                                // delete.
                                if (resultTable != null && resultTable.Rows.Count > 0)
                                {
                                    DataRow itemRow = resultTable.Rows[0];
                                    // A NULL ReturnCode is read as 0, meaning success; any other
                                    // value marks the delete as failed and keeps the database's
                                    // code and message.
                                    int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                                    if (returnCode != 0)
                                    {
                                        hasErrors = true;
                                        currentErr = new Error();
                                        string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                                        currentErr.errorCode = returnCode;
                                        currentErr.errLogMessage = returnMessage;
                                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("sqlCvEvent::GetEvent", 1,
                                            "Database returned error code:[{0}], error message:[{1}]", returnCode, returnMessage);
                                    }
                                }
                            }
                            if (!hasErrors)
                            {
                                ts.Complete();
                                log.DebugLvl("sqlCvEvent::GetEvent", 4, "Successfully deleted the event with eventId:[{0}]", cvevent.eventID);
                            }
                            else
                            {
                                if (currentErr != null)
                                {
                                    errResp.errList.Add(currentErr);
                                }
                                else
                                {
                                    Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_ADD_EVENT, String.Format("Unable to delete the event with eventId:[{0}], titled \"{1}\"", cvevent.eventID, cvevent.eventTitle));
                                    errResp.errList.Add(newErr);
                                    log.DebugLvl("sqlCvEvent::GetEvent", 1, newErr.errLogMessage);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for event titled \"{0}\", exception:[{1}]", cvevent.eventTitle, e.Message));
                        errResp.errList.Add(newErr);
                        log.DebugLvl("sqlCvEvent::GetEvent", 1, newErr.errLogMessage);
                        log.logException("sqlCvEvent::GetEvent", e);
                        continue;
                    }
                }
            }

            if (deleteResp == null)
            {
                deleteResp = new CvEventResp();
            }

            if (errResp.errList.Count > 0)
            {
                deleteResp.errorDetail = errResp;
            }

            return deleteResp;
        }

        /// <summary>
        /// Request to search events from database
        /// </summary>
        /// <param name="eventReq">Contains the list of events containing the event title be searched</param>      
        /// <param name="isQuestionOnly">Request only question detail, presently mails sent to participants only needs question details</param>
        internal CvEventResp SearchEvents(CvEventReq eventReq, long fromTime, long toTime, bool isQuestionOnly, bool participantWithResp)
        {
            // Makes one stored-procedure call per requested event and concatenates the results
            // into one response. The events and users lists in that response are never null. A
            // failing event adds an error entry and the loop moves on.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp searchResp = new CvEventResp();
            searchResp.events = new List<CvEvent>();
            searchResp.users = new List<CvEventUser>();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            // Both lists are created before any validation, so an empty request still returns
            // non-null empty lists. A missing guid is only logged and is not added to the errors.
            if (eventReq != null && eventReq.events != null && eventReq.events.Count > 0)
            {
                if (eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
                {
                    foreach (CvEvent cvevent in eventReq.events)
                    {
                        try
                        {
                            SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_SearchUserEvents");
                            cmdToSave.CommandType = CommandType.StoredProcedure;
                            cmdToSave.Parameters.AddWithValue("@i_eventId", cvevent.eventID);
                            cmdToSave.Parameters.AddWithValue("@i_userguid", eventReq.userInformation.userGuid);
                            // Filter, paging, organizer and participant options come from the
                            // request as a whole and are sent unchanged with every per-event call.
                            cmdToSave.Parameters.AddWithValue("@i_isOrganizerSearch", eventReq.isOrganizerSearch);
                            cmdToSave.Parameters.AddWithValue("@i_searchOnlyQuestion", isQuestionOnly);
                            cmdToSave.Parameters.AddWithValue("@i_participantWithResp", participantWithResp);
                            cmdToSave.Parameters.AddWithValue("@i_getMailContent", eventReq.getMailContent);
                            cmdToSave.Parameters.AddWithValue("@i_filter", eventReq.filter);
                            cmdToSave.Parameters.AddWithValue("@i_fetchCount", eventReq.fetchCount);
                            cmdToSave.Parameters.AddWithValue("@i_offset", eventReq.offset);
                            cmdToSave.Parameters.AddWithValue("@i_getInterestedParticipants", eventReq.getInterestedParticipants);
                            //Title is optional, so pass it only if its not null
                            if (!string.IsNullOrWhiteSpace(cvevent.eventTitle))
                            {
                                cmdToSave.Parameters.AddWithValue("@i_eventTitle", cvevent.eventTitle);
                            }
                            // Each time bound is sent only when it is positive, so 0 means no
                            // bound on that side. Example: fromTime 0 with toTime 1700 sends only
                            // @i_endDate.
                            if (fromTime > 0)
                            {
                                cmdToSave.Parameters.AddWithValue("@i_startDate", fromTime);
                            }
                            if (toTime > 0)
                            {
                                cmdToSave.Parameters.AddWithValue("@i_endDate", toTime);
                            }
                            DataTable resultTable = doSelectCommand(cmdToSave);
                            // An empty result table produces neither events nor an error for that
                            // event.
                            if (resultTable != null && resultTable.Rows.Count > 0)
                            {
                                DataRow itemRow = resultTable.Rows[0];
                                // The XML document holding the events is obtained through
                                // readXMLFromCommand on the same command.
                                string respString = readXMLFromCommand(cmdToSave);
                                if (!string.IsNullOrEmpty(respString))
                                {
                                    CvEventResp dbResp = new CvEventResp();
                                    // XMLDecoder.ReadXml fills dbResp. A null or differently typed
                                    // return value is reported as EVENT_NOT_FOUND for this event
                                    // id.
                                    Object status = XMLDecoder.ReadXml(respString, dbResp);
                                    if (status != null && status is CvEventResp)
                                    {
                                        if (dbResp.events != null && dbResp.events.Count > 0)
                                        {
                                            searchResp.events.AddRange(dbResp.events);
                                            // totalEvents is overwritten by each call that
                                            // returned events, so when several events are
                                            // requested the last such call decides the value.
                                            searchResp.totalEvents = dbResp.totalEvents;
                                        }
                                        if (dbResp.users != null && dbResp.users.Count > 0)
                                        {
                                            searchResp.users.AddRange(dbResp.users);
                                        }
                                    }
                                    else
                                    {
                                        Error newErr = GetEventError((int)CvEventErrorCodes.EVENT_NOT_FOUND, String.Format("EventId:[{0}] not found in DB", cvevent.eventID));
                                        errResp.errList.Add(newErr);
                                        log.DebugLvl("sqlCvEvent::SearchEvents", 1, newErr.errLogMessage);
                                    }
                                }
                                else
                                {
                                    Error newErr = GetEventError((int)CvEventErrorCodes.EVENT_NOT_FOUND, String.Format("EventId:[{0}] not found in DB", cvevent.eventID));
                                    errResp.errList.Add(newErr);
                                    log.DebugLvl("sqlCvEvent::SearchEvents", 1, newErr.errLogMessage);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception for one event is recorded as UNEXPECTED_DB_ERROR with
                            // its message and logged; the remaining events are still searched.
                            Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for event titled \"{0}\", exception:[{1}]", cvevent.eventTitle, e.Message));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::SearchEvents", 1, newErr.errLogMessage);
                            log.logException("sqlCvEvent::SearchEvents", e);
                            continue;
                        }
                    }
                }
                else
                {
                    Error userGuidMissingErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("UserGuid not provided, cannot perform searches"));
                    log.DebugLvl("sqlCvEvent::SearchEvents", 1, userGuidMissingErr.errLogMessage);
                }
            }

            if(errResp.errList.Count > 0)
            {
                searchResp.errorDetail = errResp; 
            }

            return searchResp;
        }

        /// <summary>
        /// Joins the '|'-separated parts of an address, drops empty parts and puts no separator
        /// between the parts it keeps. Example: "Bldg 2||Floor 3|" splits into "Bldg 2", "", "Floor
        /// 3" and "" and becomes "Bldg 2Floor 3". completeAddress must not be null;
        /// GetUserInformation checks this before calling.
        /// </summary>
        private StringBuilder getAddressLine(string completeAddress)
        {
            string[] genAddress = completeAddress.Split('|');
            // Address line1
            StringBuilder address = new StringBuilder();
            foreach (string addr in genAddress)
            {
                if (!string.IsNullOrEmpty(addr))
                {
                    address.Append(addr);
                }
            }
            return address;
        }

        /// <summary>
        /// Request to respond to an event from database
        /// </summary>
        /// <param name="eventReq">Contains the list of events containing the event title be searched</param>      
        internal CvEventResp RespondEvent(CvEventReq eventReq)
        {
            // Records the caller's response to each event in its own TransactionScope. The event
            // object is serialized to XML and passed to sp_dm2_cve_RespondToEvent together with
            // the caller's guid. Unlike SaveEvent, an empty request or a missing guid is added to
            // the returned errors rather than only logged.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp initialResp = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            if (eventReq != null && eventReq.events != null && eventReq.events.Count > 0)
            {
                if (eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
                {
                    foreach (CvEvent cvevent in eventReq.events)
                    {
                        try
                        {
                            using (TransactionScope ts = new TransactionScope())
                            {
                                log.DebugLvl("sqlCvEvent::RespondEvent", 4, "Trying to respond to eventId:[{0}]", cvevent.eventID);
                                bool hasErrors = false;
                                Error currentErr = null;
                                {
                                    SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_RespondToEvent");
                                    cmdToSave.CommandType = CommandType.StoredProcedure;
                                    string cveventResp = XMLHelper.encode(cvevent);
                                    // If the event serializes to nothing, it is skipped silently:
                                    // no call is made, no error is added, and the scope ends
                                    // without Complete.
                                    if (!string.IsNullOrWhiteSpace(cveventResp))
                                    {
                                        cmdToSave.Parameters.AddWithValue("@i_EventXML", cveventResp);
                                        cmdToSave.Parameters.AddWithValue("@i_UserGUID", eventReq.userInformation.userGuid);
                                        DataTable resultTable = doSelectCommand(cmdToSave);
                                        if (resultTable != null && resultTable.Rows.Count > 0)
                                        {
                                            DataRow itemRow = resultTable.Rows[0];
                                            int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                                            if (returnCode != 0)
                                            {
                                                hasErrors = true;
                                                currentErr = new Error();
                                                string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                                                currentErr.errorCode = returnCode;
                                                currentErr.errLogMessage = returnMessage;
                                                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("sqlCvEvent::RespondEvent", 1,
                                                    "Database returned error code:[{0}], error message:[{1}]", returnCode, returnMessage);
                                            }
                                        }
                                        // The scope is completed when ReturnCode is 0 or NULL, and
                                        // also when no row came back at all.
                                        if (!hasErrors)
                                        {
                                            ts.Complete();
                                            log.DebugLvl("sqlCvEvent::RespondEvent", 4, "Successfully responded to eventId:[{0}]", cvevent.eventID);
                                        }
                                        else
                                        {
                                            if (currentErr != null)
                                            {
                                                errResp.errList.Add(currentErr);
                                            }
                                            else
                                            {
                                                Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_ADD_EVENT, String.Format("Unable to respond to eventId:[{0}], titled \"{1}\"", cvevent.eventID, cvevent.eventTitle));
                                                errResp.errList.Add(newErr);
                                                log.DebugLvl("sqlCvEvent::RespondEvent", 1, newErr.errLogMessage);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for event titled \"{0}\", exception:[{1}]", cvevent.eventTitle, e.Message));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::RespondEvent", 1, newErr.errLogMessage);
                            log.logException("sqlCvEvent::RespondEvent", e);
                            continue;
                        }
                    }
                }
                else
                {
                    // A missing guid is returned as MISSING_USER_GUID, so the caller sees why
                    // nothing was recorded.
                    Error useribsent = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("UserGuid not provided, cannot proceed with responding to the event"));
                    errResp.errList.Add(useribsent);
                    log.DebugLvl("sqlCvEvent::RespondEvent", 1, useribsent.errLogMessage);
                }
            }
            else
            {
                // A null request or an empty event list is reported as EVENT_DETAIL_NOT_FOUND.
                Error eventDetailIsNotProvided = GetEventError((int)CvEventErrorCodes.EVENT_DETAIL_NOT_FOUND, String.Format("No Event detail and response is provided"));
                errResp.errList.Add(eventDetailIsNotProvided);
                log.DebugLvl("sqlCvEvent::RespondEvent", 1, eventDetailIsNotProvided.errLogMessage);
            }

            // initialResp is never filled from the database. The response carries only
            // errorDetail, and success shows up as a response without it.
            if (initialResp == null)
            {
                initialResp = new CvEventResp();
            }

            if (errResp.errList.Count > 0)
            {
                initialResp.errorDetail = errResp;
            }

            return initialResp;
        }

        /// <summary>
        /// Gets smtp server details
        /// </summary>
        internal MailServerDetails getSMTPServerDetails()
        {
            // Reads the mail settings from TFA_GetEmailSettings and copies one row into
            // MailServerDetails. Exactly one row is required; zero rows or several rows give
            // MAIL_SERVER_DETAILS_NOT_FOUND and leave the fields at their defaults.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            MailServerDetails mailDetails = new MailServerDetails();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            DataTable resTable = new DataTable();
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();
            
            String sqlCommand = "TFA_GetEmailSettings";

            try
            {
                resTable = doSelectCommand(new SqlCommand(sqlCommand, null) { CommandType = CommandType.StoredProcedure }, false);
                if (resTable != null && resTable.Rows != null && resTable.Rows.Count == 1)
                {
                    // Column names come from the MailServerDetailsColumns member names through
                    // ToString, so each member must spell its column exactly. A missing column, or
                    // a NULL in a column read with Convert.ToInt32, throws and is handled by the
                    // catch below.
                    mailDetails.smtpServer = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.SMTPServer.ToString()]);
                    mailDetails.smtpPort = Convert.ToInt32(resTable.Rows[0][MailServerDetailsColumns.SMTPPort.ToString()]);
                    mailDetails.mailFrom = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.mailFrom.ToString()]);
                    mailDetails.credRequired = Convert.ToInt32(resTable.Rows[0][MailServerDetailsColumns.credRequired.ToString()]);
                    mailDetails.smtpUsername = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.SMTPUsername.ToString()]);
                    mailDetails.smtpPassword = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.SMTPPassword.ToString()]);
                    mailDetails.smtpssl = Convert.ToInt32(resTable.Rows[0][MailServerDetailsColumns.SMTPSSL.ToString()]);
                    mailDetails.docURL = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.docURL.ToString()]);
                    mailDetails.customTFAEmailWithSecret = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.customTFAEmailWithSecret.ToString()]);
                    mailDetails.customTFAEmailWithoutSecret = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.customTFAEmailWithoutSecret.ToString()]);
                    mailDetails.customTFAEmailSubject = Convert.ToString(resTable.Rows[0][MailServerDetailsColumns.customTFAEmailSubject.ToString()]);
                    log.DebugLvl("CvEvents::EmailTFADetails", 5, "SMTPServer [{0}], SMTPPort[{1}]", ((mailDetails.smtpServer == null) ? "null" : mailDetails.smtpServer), mailDetails.smtpPort);

                }
                else
                {
                    log.DebugLvl("CvEvents::EmailTFADetails", 1, "Failed to get the details for the mail server");
                    Error newErr = GetEventError((int)CvEventErrorCodes.MAIL_SERVER_DETAILS_NOT_FOUND, String.Format("Failed to get the mail server details"));
                    errResp.errList.Add(newErr);
                    
                }
                
            }
            catch (Exception e)
            {
                // On any exception the caller gets MailServerDetails with errorDetail set. Fields
                // copied before the failing column keep their values.
                log.DebugLvl("CvEvents::EmailTFADetails", 1, "Exception: {0}", e.ToString());
                Error newErr = GetEventError((int)CvEventErrorCodes.MAIL_SERVER_DETAILS_NOT_FOUND, String.Format("Failed to get the mail server details"));
                errResp.errList.Add(newErr);
                mailDetails.errorDetail= errResp;
                debugLogger.DebugLvl("CvEvents::EmailTFADetails", 1, newErr.errLogMessage);
                debugLogger.logException("CvEvents::EmailTFADetails", e);
            }

            if (errResp.errList.Count > 0)
            {
                mailDetails.errorDetail = errResp;
            }

            return mailDetails;
        }

        /// <summary>
        /// Gets smtp server details
        /// </summary>
        internal bool getSMTPServerDetails(out SMTPInfo smtpInfo, out string decryptedSMTPPassword)
        {
            // A second source of SMTP settings. AppGetEmailConfigDetails returns the settings as
            // XML in o_responseXML and the stored password in o_smtpPassword. The XML is decoded
            // into SMTPInfo, and the password is decrypted only when it is needed. Both out values
            // are initialized first, so they are set even when false is returned.
            DataTable resTable = new DataTable();
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string sqlCommand = "AppGetEmailConfigDetails";
            string xmlSMTPResponse = string.Empty;
            string smtpPassword = string.Empty;
            decryptedSMTPPassword = string.Empty;
            smtpInfo = new SMTPInfo();

            log.DebugLvl("CvEvents::getSMTPServerDetails", 4, "Getting Email server details");

            try
            {
                resTable = doSelectCommand(new SqlCommand(sqlCommand, null) { CommandType = CommandType.StoredProcedure }, false);
                // With a row count other than one, xmlSMTPResponse stays empty and is still passed
                // to the decoder below.
                if (resTable != null && resTable.Rows != null && resTable.Rows.Count == 1)
                {
                    xmlSMTPResponse = Convert.ToString(resTable.Rows[0]["o_responseXML"]);
                    smtpPassword = Convert.ToString(resTable.Rows[0]["o_smtpPassword"]);
                }
                log.DebugLvl("CvEvents::getSMTPServerDetails", 2, "Database Response. xmlResponse : {0}", xmlSMTPResponse);
                smtpInfo = (SMTPInfo)XMLDecoder.ReadXml(xmlSMTPResponse.ToString(), smtpInfo);
            }
            catch (Exception ex)
            {
                // A database or decode exception returns false right away; the defaults below are
                // not applied in that case.
                log.logException("CvEvents::getSMTPServerDetails", ex);
                return false;
            }

            // Decryption runs only when authentication is on and a stored password exists;
            // otherwise decryptedSMTPPassword stays empty and true can still be returned. A return
            // value of 0 from PasswordWrapper.decrypt is treated as failure.
            if (smtpInfo.useAuthentication && !string.IsNullOrEmpty(smtpPassword))
            {
                if (PasswordWrapper.decrypt(smtpPassword, ref decryptedSMTPPassword) == 0)
                {
                    log.error("Failed to decrypt smtp password");
                    return false;
                }
            }
            // Fills defaults for fields the XML did not carry, as shown by the is...Set flags:
            // timeout becomes 30000 and invalid addresses are not filtered.
            if (!smtpInfo.istimeoutSet)
            {
                smtpInfo.timeout = 30000;
            }
            if (!smtpInfo.isfilterInvalidEmailsSet)
            {
                smtpInfo.filterInvalidEmails = false;
            }

            return true;
        }

        /// <summary>
        /// Insert event details to db
        /// </summary>
        private int InsertEventDetails(CvEvent cvevent, string userguid, bool isInviteMore, out Error dbErr)
        {
            // Serializes the whole event to XML and calls sp_dm2_cve_SaveEvent. A positive eventID
            // is also sent as @i_EventId; CloneEvent zeroes the id so that none is sent. Returns
            // the ReturnId when it is positive and 0 otherwise. dbErr is filled only for a
            // non-zero ReturnCode.
            int eventId = 0;
            //Serialize event
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("CvEvents::InsertEventDetails", 3, "Inserting event details.");
            dbErr = null;
            SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_SaveEvent");
            cmdToSave.CommandType = CommandType.StoredProcedure;
            string encodeCvEvent = XMLHelper.encode(cvevent);
            // An empty serialization returns 0 without calling the database, and the caller then
            // reports a generic failure.
            if (!string.IsNullOrWhiteSpace(encodeCvEvent))
            {
                if (cvevent.eventID > 0)
                {
                    //Pass if event edit is requested
                    cmdToSave.Parameters.AddWithValue("@i_EventId", cvevent.eventID);
                }
                // isInviteMore is passed through from SaveEvent; EditEvent and CloneEvent always
                // send false.
                cmdToSave.Parameters.AddWithValue("@i_EventXML", encodeCvEvent);
                cmdToSave.Parameters.AddWithValue("@i_InviteMore", isInviteMore);
                cmdToSave.Parameters.AddWithValue("@i_userGUID", userguid);
                DataTable resultTable = doSelectCommand(cmdToSave);
                if (resultTable != null && resultTable.Rows.Count > 0)
                {
                    DataRow itemRow = resultTable.Rows[0];
                    int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                    if (returnCode != 0)
                    {
                        dbErr = new Error();
                        string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                        dbErr.errorCode = returnCode;
                        dbErr.errLogMessage = returnMessage;
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::InsertEventDetails", 1,
                            "Database returned error code:[{0}], error message:[{1}]", returnCode, returnMessage);
                    }
                    else
                        if (!itemRow.IsNull("ReturnId") && Convert.ToInt32(itemRow["ReturnId"]) > 0)
                    {
                        eventId = Convert.ToInt32(itemRow["ReturnId"]);
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::InsertEventDetails", 10, "Event with id:[{0}] and title:[{1}] inserted successfully", eventId, cvevent.eventTitle);
                    }
                    else
                    {
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::InsertEventDetails", 1,
                            "Invalid eventId generated for Event with title:[{0}]", cvevent.eventTitle);
                    }
                }
            }
            return eventId;
        }

        /// <summary>
        /// Insert Event Options to db
        /// </summary>
        private bool InsertEventOptions(CvEventQuestion eventQuestion, int eventId, out Error dbErr)
        {
            // Saves one question of an event through sp_dm2_cve_SaveEventQuestion, keyed by the id
            // from InsertEventDetails. The result is true when ReturnCode is 0 or NULL, whatever
            // the ReturnId; a bad ReturnId is only logged. An empty serialization or an empty
            // result table returns false with dbErr null.
            bool isOptionSaved = false;
            dbErr = null;
            SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_SaveEventQuestion");
            cmdToSave.CommandType = CommandType.StoredProcedure;
            string encodeCvEvent = XMLHelper.encode(eventQuestion);
            if (!string.IsNullOrWhiteSpace(encodeCvEvent))
            {
                cmdToSave.Parameters.AddWithValue("@i_EventQuestionXML", encodeCvEvent);
                cmdToSave.Parameters.AddWithValue("@i_EventId", eventId);
                // The second argument is true only when the logger's level is 10 or higher.
                DataTable resultTable = doSelectCommand(cmdToSave, (DM2WebLib.EvDebugHelper.getLogger().GetLogLevel() >= 10));
                if (resultTable != null && resultTable.Rows.Count > 0)
                {
                    DataRow itemRow = resultTable.Rows[0];
                    int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                    isOptionSaved = returnCode == 0;
                    if (!isOptionSaved)
                    {
                        string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::InsertEventDetails", 1,
                            "Database returned error code:[{0}], error message:[{1}]", returnCode, returnMessage);
                        dbErr = new Error();
                        dbErr.errorCode = returnCode;
                        dbErr.errLogMessage = returnMessage;
                    }
                    else
                        if (!itemRow.IsNull("ReturnId") && Convert.ToInt32(itemRow["ReturnId"]) > 0)
                    {
                        int questionId = Convert.ToInt32(itemRow["ReturnId"]);
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::InsertEventDetails", 10, "Question with id:[{0}] for Eventid:[{1}] inserted successfully", questionId, eventId);
                    }
                    else
                    {
                        DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::InsertEventDetails", 1,
                            "Invalid questionId generated for Event with id:[{0}]", eventId);
                    }
                }
            }
            return isOptionSaved;
        }

        /// <summary>
        /// Update ImageFileName For Event
        /// </summary>
        internal GenericResp updateImageFileInEvent(int eventId, string fileName)
        {
            // Validates both inputs before touching the database and reports every failed check. A
            // call with eventId 0 and an empty fileName therefore returns two errors. On success
            // errList stays empty and messageName is "SUCCESS".
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            bool isReqValid = true;
            if (eventId <= 0)
            {
                isReqValid = false;
                Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_EVENT_ID, "Event id is not provided.");
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::updateImageFileInEvent", 1, newErr.errLogMessage);
            }
            if (string.IsNullOrEmpty(fileName))
            {
                isReqValid = false;
                Error newErr = GetEventError((int)CvEventErrorCodes.EVENT_FILE_NOT_PROVIDED, "Image file path not provided for the event.");
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::updateImageFileInEvent", 1, newErr.errLogMessage);
            }

            if (isReqValid)
            {
                log.DebugLvl("sqlCvEvent::updateImageFileInEvent", 5, "Received input param: eventId [{0}], fileName [{1}] ", eventId, fileName);
                // Only ImageFileName changes; the event id is not checked for existence
                // beforehand.
                SqlCommand cmdToSave = new SqlCommand("UPDATE CvEvents_Event SET ImageFileName = @fileName WHERE EventID = @eventId");
                cmdToSave.CommandType = CommandType.Text;
                cmdToSave.Parameters.AddWithValue("@fileName", fileName);
                cmdToSave.Parameters.AddWithValue("@eventId", eventId);

                if (!doCommand(cmdToSave))
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_UPDATE_EVENT_IMAGE, String.Format("Failed to update the image file name [{0}] for the event [{1}]", fileName, eventId));
                    errResp.errList.Add(newErr);
                    log.DebugLvl("sqlCvEvent::updateImageFileInEvent", 1, newErr.errLogMessage);
                }
                else {
                    errResp.genericRespObject = String.Format("Failed to update the image file name [{0}] for the event [{1}]", fileName, eventId);
                    errResp.messageName = "SUCCESS";
                }
            }

            return errResp;
        }

        /// <summary>
        /// reset Old Event Details
        /// </summary>
        internal GenericResp resetOldEventDetails(int eventId)
        {
            // Clears the stored previous schedule and location of an event by writing 0, 0 and an
            // empty string. eventId 0 or below is rejected before any SQL runs. Callers read the
            // outcome from messageName "SUCCESS" or from an error entry.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            bool isReqValid = true;
            if (eventId <= 0)
            {
                isReqValid = false;
                Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_EVENT_ID, "Event id is not provided.");
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::resetOldEventDetails", 1, newErr.errLogMessage);
            }

            if (isReqValid)
            {
                log.DebugLvl("sqlCvEvent::resetOldEventDetails", 5, "Received input param: eventId [{0}] ", eventId);
                SqlCommand cmdToSave = new SqlCommand("UPDATE CvEvents_Event SET OldScheduledDate = 0,OldScheduledEndDate=0,OldLocation='' WHERE EventID = @eventId");
                cmdToSave.CommandType = CommandType.Text;
                cmdToSave.Parameters.AddWithValue("@eventId", eventId);

                if (!doCommand(cmdToSave))
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_RESET_OLD_EVENT_DETAILS, String.Format("Failed to reset the old event details for the event [{0}]", eventId));
                    errResp.errList.Add(newErr);
                    log.DebugLvl("sqlCvEvent::resetOldEventDetails", 1, newErr.errLogMessage);
                }
                else
                {
                    Error debugErr = GetEventError((int)GenericErrorCodes.DEBUG_MESSAGE, string.Format("successfully reset the old event details for the event [{0}]", eventId));
                    errResp.messageName = "SUCCESS";
                }
            }

            return errResp;
        }

        internal List<CvEventUser> GetCvEventsCommcellUsersDetail(List<string> mailIds)
        {
            // Looks up user details for a list of mail ids in one procedure call. Returns null,
            // not an empty list, when the input is null or empty, when nothing decodes, or on an
            // exception, so callers must check for null.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            List<CvEventUser> eventUsers = null;
            string mailIdsString = null;
            try
            {
                if (mailIds != null && mailIds.Count > 0)
                {
                    // Ids are joined with commas, for example ["u1", "u2"] becomes "u1,u2", and
                    // sent as a single parameter.
                    mailIdsString = string.Join(",", mailIds.ToArray());
                    if (mailIdsString != null && mailIdsString.Length > 0)
                    {
                        SqlCommand cmdToSearch = new SqlCommand("sp_dm2_cve_getCvEventsCommcellUsersDetail");
                        cmdToSearch.CommandType = CommandType.StoredProcedure;
                        cmdToSearch.Parameters.AddWithValue("@i_emailIds", mailIdsString);
                        DataTable resultTable = doSelectCommand(cmdToSearch);
                        if (resultTable != null && resultTable.Rows.Count > 0)
                        {
                            DataRow itemRow = resultTable.Rows[0];
                            string respString = readXMLFromCommand(cmdToSearch);
                            if (!string.IsNullOrEmpty(respString))
                            {
                                CvEventResp dbResp = new CvEventResp();
                                Object status = XMLDecoder.ReadXml(respString, dbResp);
                                if (status != null && status is CvEventResp)
                                {
                                    if (dbResp.events != null && dbResp.events.Count > 0)
                                    {
                                        // Users are taken from the participant list of the first
                                        // event in the decoded response; any further events are
                                        // ignored.
                                        eventUsers = dbResp.events[0].eventParticipants;
                                    }
                                }
                                else
                                {
                                    log.DebugLvl("sqlCvEvent::GetCvEventsCommcellUsersDetail", 1, "failed to get the list of users");
                                }
                            }
                            else
                            {
                                log.DebugLvl("sqlCvEvent::GetCvEventsCommcellUsersDetail", 1, "failed to get the list of users");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.DebugLvl("sqlCvEvent::GetCvEventsCommcellUsersDetail", 1, ex.Message);
                log.logException("sqlCvEvent::GetCvEventsCommcellUsersDetail", ex);
            }
            return eventUsers;
        }

        internal CvEventResp mailContentOperation(CvEventReq eventReq)
        {
            // Reads, searches or rewrites the MailContent XML column of the first event in the
            // request; later events are ignored. The stored XML is loaded first for every
            // operation. SEARCH then returns it, DELETE clears it, and ADD or EDIT merge the first
            // incoming entry into it before writing it back.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp mailContentResp = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List <Error>();

            // When these preconditions fail, or eventMailContent is null, the method returns an
            // empty response without an error entry.
            if (eventReq != null && eventReq.events != null && eventReq.events.Count > 0 && eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
            {
                CvEvent cvevent = eventReq.events[0];
                bool isUpdated = false;
                SqlCommand checkEventMailContent = null;
                DataTable resultTable = null;
                if (cvevent.eventMailContent != null)
                {

                    CvEventMailContentData cvEventMailContentDataFromDb = null;
                    try
                    {
                        log.DebugLvl("sqlCvEvent::mailContentOperation", 4, "Trying to perform[{0}] operation for the event with eventId:[{1}] for mail content",
                            cvevent.eventMailContent.mailContentOperation.ToString("G"), cvevent.eventID);
                        checkEventMailContent = new SqlCommand("select MailContent from CvEvents_Event where EventID=@eventId");
                        checkEventMailContent.CommandType = CommandType.Text;
                        checkEventMailContent.Parameters.AddWithValue("@eventId", cvevent.eventID);
                        // The current column is read through readXMLFromCommand. A missing or
                        // empty value leaves cvEventMailContentDataFromDb null, which the branches
                        // below treat as no stored content.
                        resultTable = doSelectCommand(checkEventMailContent);
                        if (resultTable != null && resultTable.Rows.Count > 0)
                        {
                            DataRow itemRow = resultTable.Rows[0];
                            string respString = readXMLFromCommand(checkEventMailContent);
                            if (!string.IsNullOrEmpty(respString) && respString.Length > 0)
                            {
                                cvEventMailContentDataFromDb = new CvEventMailContentData();
                                XMLDecoder.ReadXml(respString, cvEventMailContentDataFromDb);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A read failure is recorded but does not stop the operation. For ADD or
                        // EDIT the stored content then counts as absent, and the write below
                        // replaces it with the incoming entry alone.
                        Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for event with ID[{0}] ,Error[{1}]", cvevent.eventID, e.Message));
                        errResp.errList.Add(newErr);
                        log.DebugLvl("sqlCvEvent::mailContentOperation", 1, newErr.errLogMessage);
                        log.logException("sqlCvEvent::mailContentOperation", e);
                    }

                    // SEARCH succeeds only when the stored list has at least one entry. The result
                    // is a single event that carries the event id and the decoded content.
                    if (cvevent.eventMailContent.mailContentOperation == CvEventMailContentOperation.SEARCH_MAIL_CONTENT)
                    {
                        if (cvEventMailContentDataFromDb != null && cvEventMailContentDataFromDb.mailContentList != null && cvEventMailContentDataFromDb.mailContentList.Count > 0)
                        {
                            mailContentResp = new CvEventResp();
                            mailContentResp.events = new List<CvEvent>();
                            CvEvent eventListItem = new CvEvent();
                            CvEventMailContent responseMailContent = new CvEventMailContent();
                            responseMailContent.cvEventMailContentData = cvEventMailContentDataFromDb;
                            eventListItem.eventID = cvevent.eventID;
                            eventListItem.eventMailContent = responseMailContent; 
                            mailContentResp.events.Add(eventListItem);
                        }
                        else
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_SEARCH_EVENT_MAIL_CONTENT, String.Format("Failed to get the mail content for the event id[{0}].", cvevent.eventID));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::mailContentOperation", 1, newErr.errLogMessage);
                        }
                    }
                    else
                        if (cvevent.eventMailContent.mailContentOperation == CvEventMailContentOperation.ADD_MAIL_CONTENT
                        || cvevent.eventMailContent.mailContentOperation == CvEventMailContentOperation.EDIT_MAIL_CONTENT
                        || cvevent.eventMailContent.mailContentOperation == CvEventMailContentOperation.DELETE_MAIL_CONTENT
                        )
                    {
                        try
                        {
                            string mailContent = null;
                            // DELETE writes an empty string, which discards all stored entries at
                            // once.
                            if (cvevent.eventMailContent.mailContentOperation == CvEventMailContentOperation.DELETE_MAIL_CONTENT)
                            {
                                mailContent = "";
                            }
                            else
                            {
                                if (cvEventMailContentDataFromDb != null && cvEventMailContentDataFromDb.mailContentList != null && cvEventMailContentDataFromDb.mailContentList.Count > 0)
                                {
                                    // Only the first incoming entry, mailContentList[0], is
                                    // merged. A stored entry of the same type gets its text
                                    // replaced, except EVENT_TITLE, where the whole stored list
                                    // becomes just the new title entry. Example: with
                                    // [EVENT_TITLE, A] stored, an incoming A updates A's text,
                                    // while an incoming EVENT_TITLE leaves only [EVENT_TITLE].
                                    foreach (CvEventMailTypeWithContent cvEventMailTypeWithContent in cvEventMailContentDataFromDb.mailContentList)
                                    {
                                        if (cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContentType == cvEventMailTypeWithContent.mailContentType)
                                        {
                                            if (cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContentType == CvEventMailType.EVENT_TITLE)
                                            {
                                                // The property is given a new list rather than
                                                // changing the one being enumerated, and the loop
                                                // breaks right after, so the foreach is not
                                                // disturbed.
                                                cvEventMailContentDataFromDb.mailContentList = new List<CvEventMailTypeWithContent>();
                                                CvEventMailTypeWithContent cvEventMailTypeWithContentTitle = new CvEventMailTypeWithContent();
                                                cvEventMailTypeWithContentTitle.mailContent = cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContent;
                                                cvEventMailTypeWithContentTitle.mailContentType = cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContentType;
                                                cvEventMailContentDataFromDb.mailContentList.Add(cvEventMailTypeWithContentTitle);
                                            }
                                            else
                                            {
                                                // The matched entry is updated in place and keeps
                                                // its position in the stored list.
                                                cvEventMailTypeWithContent.mailContent = cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContent;
                                            }
                                            isUpdated = true;
                                            break;
                                        }

                                    }
                                }
                                else
                                {
                                    cvEventMailContentDataFromDb = new CvEventMailContentData();
                                }

                                // When no stored entry has that type, the incoming entry is
                                // appended; the list is created first when it is null or empty.
                                if (!isUpdated)
                                {
                                    CvEventMailTypeWithContent cvEventMailTypeWithContentTemp = new CvEventMailTypeWithContent();
                                    cvEventMailTypeWithContentTemp.mailContent = cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContent;
                                    cvEventMailTypeWithContentTemp.mailContentType = cvevent.eventMailContent.cvEventMailContentData.mailContentList[0].mailContentType;
                                    if (cvEventMailContentDataFromDb.mailContentList == null || cvEventMailContentDataFromDb.mailContentList.Count <= 0)
                                    {
                                        cvEventMailContentDataFromDb.mailContentList = new List<CvEventMailTypeWithContent>();
                                    }
                                    cvEventMailContentDataFromDb.mailContentList.Add(cvEventMailTypeWithContentTemp);
                                }
                                mailContent = XMLHelper.encode(cvEventMailContentDataFromDb);
                            }
                            SqlCommand cmdToUpdateEventMailContentDetail = new SqlCommand("UPDATE CvEvents_Event SET MailContent =@mailContent  WHERE EventID = @eventId");
                            cmdToUpdateEventMailContentDetail.CommandType = CommandType.Text;
                            cmdToUpdateEventMailContentDetail.Parameters.AddWithValue("@eventId", cvevent.eventID);
                            cmdToUpdateEventMailContentDetail.Parameters.AddWithValue("@mailContent", mailContent);
                            // The update statement is run through doSelectCommand and then through
                            // doCommand. Only doCommand's result decides between the failure entry
                            // and success.
                            resultTable = doSelectCommand(cmdToUpdateEventMailContentDetail);
                            if (!doCommand(cmdToUpdateEventMailContentDetail))
                            {
                                Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_ADD_EVENT_MAIL_CONTENT, String.Format("Failed to perform[{0}] operation for the event Id[{1}] for mail content", cvevent.eventMailContent.mailContentOperation.ToString("G"), cvevent.eventID));
                                errResp.errList.Add(newErr);
                                log.DebugLvl("sqlCvEvent::mailContentOperation", 1, newErr.errLogMessage);
                            }
                            else
                            {
                                // On success a DEBUG_MESSAGE entry is also added to errList, so
                                // errorDetail is set even when the write worked. Callers tell the
                                // cases apart by messageName "SUCCESS" and by the error code.
                                Error newErr = GetEventError((int)GenericErrorCodes.DEBUG_MESSAGE, String.Format("successfully performed [{0}] operation for the event [{1}] for mail content", cvevent.eventMailContent.mailContentOperation.ToString("G"), cvevent.eventID));
                                errResp.messageName = "SUCCESS";
                                errResp.errList.Add(newErr);
                            }
                        }
                        catch (Exception e)
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for event with ID[{0}] ,Error[{1}] while updating", cvevent.eventID, e.Message));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::mailContentOperation", 1, newErr.errLogMessage);
                            log.logException("sqlCvEvent::mailContentOperation", e);
                        }
                    }
                }
            }
            //null is unexpected
            if (mailContentResp == null)
            {
                mailContentResp = new CvEventResp();
            }

            if (errResp.errList.Count > 0)
            {
                mailContentResp.errorDetail = errResp;
            }

            return mailContentResp;
        }

        /// <summary>
        /// Pairs an error code with its log message. Error entries in this class are built here, or
        /// by setting the same two fields directly.
        /// </summary>
        private Error GetEventError(int errCode, String errorMsg)
        {
            Error err = new Error();
            err.errorCode = errCode;
            err.errLogMessage = errorMsg;
            return err;
        }


        internal CvEventResp SaveGroup(CvEventReq eventReq, bool isAddMore)
        {
            // Saves groups one after another without a transaction, so an earlier group stays
            // saved when a later one fails. Each group is serialized to XML for
            // sp_dm2_cve_SaveGroup with the creator guid and the isAddMore flag. A positive
            // groupId is sent as @i_GroupId to edit an existing group. After the loop the saved
            // ids are read back once through SearchGroups.
            int eventId = 0;
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("CvEvents::SaveGroup", 3, "Saving Group");
            Error currentErr = null;
            CvEventResp savedGroups = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            if (eventReq != null && eventReq.groups != null && eventReq.groups.Count > 0)
            {
                if (eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
                {
                    List<int> savedGroupIds = new List<int>();
                    foreach (CvEventGroup cvEventGroup in eventReq.groups)
                    {
                        //Proceed to create the group
                        SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_SaveGroup");
                        cmdToSave.CommandType = CommandType.StoredProcedure;
                        string encodeCvEventGroup = XMLHelper.encode(cvEventGroup);
                        // A group that serializes to nothing is skipped without an error entry.
                        if (!string.IsNullOrEmpty(encodeCvEventGroup))
                        {
                            if (cvEventGroup.groupId > 0)
                            {
                                //Pass if group edit is requested
                                cmdToSave.Parameters.AddWithValue("@i_GroupId", cvEventGroup.groupId);
                            }
                            cmdToSave.Parameters.AddWithValue("@i_creatorUserID", eventReq.userInformation.userGuid);
                            cmdToSave.Parameters.AddWithValue("@i_GroupDetails", encodeCvEventGroup);
                            cmdToSave.Parameters.AddWithValue("@i_addMore", isAddMore);
                            DataTable resTable = doSelectCommand(cmdToSave);
                            // An empty result table adds neither an id nor an error for that
                            // group.
                            if (resTable != null && resTable.Rows.Count > 0)
                            {
                                DataRow itemRow = resTable.Rows[0];
                                int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                                if (returnCode != 0)
                                {
                                    currentErr = new Error();
                                    string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                                    currentErr.errorCode = returnCode;
                                    currentErr.errLogMessage = returnMessage;
                                    errResp.errList.Add(currentErr);
                                    DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::SaveGroup", 1,
                                        "Database returned error code:[{0}], error message:[{1}]", returnCode, returnMessage);
                                }
                                else
                                    if (!itemRow.IsNull("ReturnId") && Convert.ToInt32(itemRow["ReturnId"]) > 0)
                                {
                                    // Despite its name, eventId holds the id of the saved group
                                    // here.
                                    eventId = Convert.ToInt32(itemRow["ReturnId"]);
                                    savedGroupIds.Add(eventId);
                                    string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                                    Error debugErr = GetEventError(returnCode, returnMessage);
                                    DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::SaveGroup", 10, "Group with id:[{0}] and Name:[{1}] inserted successfully", eventId, cvEventGroup.groupName);
                                }
                                else
                                {
                                    // A ReturnCode of 0 without a positive ReturnId counts as a
                                    // failure; its message is added as an error entry with code 0.
                                    string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                                    Error debugErr = GetEventError(returnCode, returnMessage);
                                    errResp.errList.Add(debugErr);
                                    DM2WebLib.EvDebugHelper.getLogger().DebugLvl("CvEvents::SaveGroup", 1,
                                        "Invalid groupId generated for Group with Name:[{0}]", cvEventGroup.groupName);
                                }
                            }
                        }
                    }

                    CvEventReq searchReq = new CvEventReq();
                    searchReq.userInformation = eventReq.userInformation;
                    // When no group was saved, groups stays null and SearchGroups returns an empty
                    // group list. If this method has errors, they replace SearchGroups'
                    // errorDetail below.
                    if (savedGroupIds.Count > 0)
                    {
                        searchReq.groups = new List<CvEventGroup>();
                    }
                    foreach (int groupId in savedGroupIds)
                    {
                        CvEventGroup cvEventGroup = new CvEventGroup();
                        cvEventGroup.groupId = groupId;
                        searchReq.groups.Add(cvEventGroup);
                    }
                    savedGroups = SearchGroups(searchReq);
                } else {
                    // Unlike SaveEvent, a missing guid here is added to the returned errors.
                    Error userGuidMissingErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("UserGuid not provided, cannot add group"));
                    errResp.errList.Add(userGuidMissingErr);
                    log.DebugLvl("CvEvents::SaveGroup", 1, userGuidMissingErr.errLogMessage);
                }
            }
            //null is unexpected
            if (savedGroups == null)
            {
                savedGroups = new CvEventResp();
            }
            if (errResp.errList.Count > 0)
            {
                savedGroups.errorDetail = errResp; 
            }
            return savedGroups;
        }

        /// <summary>
        /// Request to delete an Group from database
        /// </summary>
        /// <param name="eventReq">Contains the list of events to be deleted</param>        
        internal CvEventResp DeleteGroup(CvEventReq eventReq)
        {
            // Deletes each group in its own TransactionScope through sp_dm2_cve_DeleteGroup; the
            // procedure receives the group id. A failure rolls back only that group, and the loop
            // continues.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp deleteResp = null;
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            if (eventReq != null && eventReq.groups != null && eventReq.groups.Count > 0)
            {
                if (eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
                {
                    foreach (CvEventGroup cvEventGroup in eventReq.groups)
                    {
                        // Only groupId 0 is rejected here, with GROUP_ID_MISSING; negative ids are
                        // still sent to the procedure.
                        if (cvEventGroup.groupId != 0)
                        {
                            try
                            {
                                using (TransactionScope ts = new TransactionScope())
                                {
                                    log.DebugLvl("sqlCvEvent::DeleteGroup", 4, "Trying to delete the group with groupId:[{0}]", cvEventGroup.groupId);
                                    bool hasErrors = false;
                                    Error currentErr = null;
                                    {
                                        SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_DeleteGroup");
                                        cmdToSave.CommandType = CommandType.StoredProcedure;
                                        cmdToSave.Parameters.AddWithValue("@i_GroupIds", cvEventGroup.groupId);
                                        DataTable resultTable = doSelectCommand(cmdToSave);
                                        if (resultTable != null && resultTable.Rows.Count > 0)
                                        {
                                            DataRow itemRow = resultTable.Rows[0];
                                            int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                                            if (returnCode != 0)
                                            {
                                                hasErrors = true;
                                                string returnMessage = itemRow.IsNull("ReturnMessage") ? string.Empty : Convert.ToString(itemRow["ReturnMessage"]);
                                                currentErr = GetEventError(returnCode, returnMessage);
                                                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("sqlCvEvent::DeleteGroup", 1,
                                                    "Database returned error code:[{0}], error message:[{1}]", returnCode, returnMessage);
                                            }
                                        }
                                        // The scope is completed when ReturnCode is 0 or NULL, and
                                        // also when the procedure returned no row.
                                        if (!hasErrors)
                                        {
                                            ts.Complete();
                                            log.DebugLvl("sqlCvEvent::DeleteGroup", 4, "Successfully deleted the group with groupId:[{0}]", cvEventGroup.groupId);
                                        }
                                        else
                                        {
                                            if (currentErr != null)
                                            {
                                                errResp.errList.Add(currentErr);
                                            }
                                            else
                                            {
                                                Error newErr = GetEventError((int)CvEventErrorCodes.FAILED_TO_DELETE_GROUP, String.Format("Unable to delete the group with groupId:[{0}], and name \"{1}\"", cvEventGroup.groupId, cvEventGroup.groupName));
                                                errResp.errList.Add(newErr);
                                                log.DebugLvl("sqlCvEvent::DeleteGroup", 1, newErr.errLogMessage);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for group :  \"{0}\", exception:[{1}]", cvEventGroup.groupName, e.Message));
                                errResp.errList.Add(newErr);
                                log.DebugLvl("sqlCvEvent::DeleteGroup", 1, newErr.errLogMessage);
                                log.logException("sqlCvEvent::DeleteGroup", e);
                                continue;
                            }
                        }
                        else
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.GROUP_ID_MISSING, "Group ID not provided");
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::DeleteGroup", 1, newErr.errLogMessage);
                        }
                    }
                }
                else
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, string.Format("UserGuid not provided, cannot perform delete"));
                    errResp.errList.Add(newErr);
                    log.DebugLvl("sqlCvEvent::DeleteGroup", 1, newErr.errLogMessage);
                }
            }
            
            if (deleteResp == null)
            {
                deleteResp = new CvEventResp();
            }

            if (errResp.errList.Count > 0)
            {
                deleteResp.errorDetail = errResp;
            }

            return deleteResp;
        }

        internal CvEventResp SearchGroups(CvEventReq eventReq)
        {
            // Makes one sp_dm2_cve_SearchUserGroups call per group in the request. Each result is
            // decoded and appended, so the response lists groups in request order.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp searchResp = new CvEventResp();
            searchResp.groups = new List<CvEventGroup>();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();

            if (eventReq != null && eventReq.groups != null && eventReq.groups.Count > 0)
            {
                if (eventReq.userInformation != null && !string.IsNullOrEmpty(eventReq.userInformation.userGuid))
                {
                    foreach (CvEventGroup inputGrp in eventReq.groups)
                    {
                        try
                        {
                            SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_SearchUserGroups");
                            cmdToSave.CommandType = CommandType.StoredProcedure;
                            // A groupId of 0 or less leaves out @i_groupID, so the procedure
                            // searches with only the user guid and the offset.
                            if (inputGrp.groupId > 0)
                            {
                                cmdToSave.Parameters.AddWithValue("@i_groupID", inputGrp.groupId);
                            }
                            cmdToSave.Parameters.AddWithValue("@i_userGuid", eventReq.userInformation.userGuid);
                            cmdToSave.Parameters.AddWithValue("@i_offset", eventReq.offset);
                            DataTable resultTable = doSelectCommand(cmdToSave);
                            if (resultTable != null && resultTable.Rows.Count > 0)
                            {
                                string respString = readXMLFromCommand(cmdToSave);
                                if (!string.IsNullOrEmpty(respString))
                                {
                                    CvEventResp dbResp = new CvEventResp();
                                    Object status = XMLDecoder.ReadXml(respString, dbResp);
                                    if (status != null && status is CvEventResp)
                                    {
                                        if (dbResp.groups != null && dbResp.groups.Count > 0)
                                        {
                                            searchResp.groups.AddRange(dbResp.groups);
                                        }
                                    }
                                    else
                                    {
                                        // A decode failure is reported as GROUP_NOT_FOUND for that
                                        // id. An empty result table adds no error.
                                        Error newErr = GetEventError((int)CvEventErrorCodes.GROUP_NOT_FOUND, String.Format("GroupId:[{0}] not found in DB", inputGrp.groupId));
                                        errResp.errList.Add(newErr);
                                        log.DebugLvl("sqlCvEvent::SearchGroups", 1, newErr.errLogMessage);
                                    }
                                }
                                else
                                {
                                    Error newErr = GetEventError((int)CvEventErrorCodes.GROUP_NOT_FOUND, String.Format("GroupId:[{0}] not found in DB", inputGrp.groupId));
                                    errResp.errList.Add(newErr);
                                    log.DebugLvl("sqlCvEvent::SearchGroups", 1, newErr.errLogMessage);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error for group \"{0}\", exception:[{1}]", inputGrp.groupName, e.Message));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::SearchGroups", 1, newErr.errLogMessage);
                            log.logException("sqlCvEvent::SearchGroups", e);
                            continue;
                        }
                    }
                }
                else
                {
                    Error userGuidMissingErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("UserGuid not provided, cannot perform searches"));
                    errResp.errList.Add(userGuidMissingErr);
                    log.DebugLvl("sqlCvEvent::SearchGroups", 1, userGuidMissingErr.errLogMessage);
                }
            }

            if (errResp.errList.Count > 0)
            {
                searchResp.errorDetail = errResp;
            }

            return searchResp;
        }

        internal CvEventResp GetNotifications(UserInfo userInformation)
        {
            // Fetches the caller's notifications with one call to sp_dm2_cve_GetNotification and
            // copies the decoded list into the response. A missing guid is only logged.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp searchResp = new CvEventResp();
            GenericResp errResp = new GenericResp();
           
            
            if (userInformation != null && !String.IsNullOrWhiteSpace(userInformation.userGuid))
                {
                try
                {
                    SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_GetNotification");
                    cmdToSave.CommandType = CommandType.StoredProcedure;
                    cmdToSave.Parameters.AddWithValue("@i_userGuid", userInformation.userGuid);
                    DataTable resultTable = doSelectCommand(cmdToSave);
                    // An empty result table leaves the response without notifications and without
                    // errors.
                    if (resultTable != null && resultTable.Rows.Count > 0)
                    {
                        string respString = readXMLFromCommand(cmdToSave);
                        if (!string.IsNullOrEmpty(respString))
                        {
                            CvEventResp dbResp = new CvEventResp();
                            Object status = XMLDecoder.ReadXml(respString, dbResp);
                            if (status != null && status is CvEventResp)
                            {
                                if (dbResp.notifications != null && dbResp.notifications.Count > 0)
                                {
                                    searchResp.notifications.AddRange(dbResp.notifications);
                                }
                            }
                            else
                            {
                                Error newErr = GetEventError((int)CvEventErrorCodes.NOTIFICATION_NOT_FOUND, String.Format("No new Notifications"));
                                errResp.errList.Add(newErr);
                                log.DebugLvl("sqlCvEvent::GetNotifications", 1, newErr.errLogMessage);
                            }
                        }
                        else
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.NOTIFICATION_NOT_FOUND, String.Format("No new notifications"));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::GetNotifications", 1, newErr.errLogMessage);
                        }
                    }
                }
                catch (Exception e)
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error with exception:[{0}]", e.Message));
                    errResp.errList.Add(newErr);
                    log.DebugLvl("sqlCvEvent::GetNotifications", 1, newErr.errLogMessage);
                    log.logException("sqlCvEvent::GetNotifications", e);
                }
            }
            else
            {
                Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("UserGuid not provided"));
                log.DebugLvl("sqlCvEvent::GetNotifications", 1, newErr.errLogMessage);
            }

            if (errResp.errList.Count > 0)
            {
                searchResp.errorDetail = errResp;
            }

            return searchResp;
        }

        internal GenericResp ControlUserProfile(CvEventReq eventReq, string userGuid, string tags, int isFavorite, int notificationCode, int status)
        {
            // Applies profile settings in one sp_dm2_cve_ControlUserProfile call.
            // eventReq.userInformation supplies the acting user, and userGuid names the user being
            // changed. Whenever a row comes back, its code and message are added to errList, even
            // for code 0, so callers read the outcome from that entry rather than from whether the
            // list is empty.
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            if (eventReq.userInformation.userGuid != null)
            {
                try
                {
                    SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_ControlUserProfile");
                    cmdToSave.CommandType = CommandType.StoredProcedure;
                    cmdToSave.Parameters.AddWithValue("@i_modifierGuid", eventReq.userInformation.userGuid);
                    cmdToSave.Parameters.AddWithValue("@i_userGuid", userGuid);
                    // Only the first event and the first group of the request are used, each only
                    // when its id is positive. A non-null but empty list throws, and the catch
                    // reports it as UNEXPECTED_DB_ERROR.
                    if (eventReq.events != null && eventReq.events[0].eventID > 0)
                    {
                        cmdToSave.Parameters.AddWithValue("@i_EventId", eventReq.events[0].eventID);
                    }
                    if (eventReq.groups != null && eventReq.groups[0].groupId > 0)
                    {
                        cmdToSave.Parameters.AddWithValue("@i_GroupId", eventReq.groups[0].groupId);
                    }
                    // Tags are sent unless they equal the empty string, so null tags are still
                    // passed as a parameter.
                    if (tags != "")
                    {
                        cmdToSave.Parameters.AddWithValue("@i_tags", tags);
                    }
                    cmdToSave.Parameters.AddWithValue("@i_favorite", isFavorite);
                    cmdToSave.Parameters.AddWithValue("@i_notificationCode", notificationCode);
                    cmdToSave.Parameters.AddWithValue("@i_status", status);
                    DataTable resTable = doSelectCommand(cmdToSave);
                    if (resTable != null && resTable.Rows.Count > 0)
                    {
                        DataRow itemRow = resTable.Rows[0];
                        int returnCode = itemRow.IsNull("ReturnCode") ? 0 : Convert.ToInt32(itemRow["ReturnCode"]);
                        string returnMessage = itemRow.IsNull("ReturnMessage") ? "" : Convert.ToString(itemRow["ReturnMessage"]);
                        Error debugErr = GetEventError(returnCode, returnMessage);
                        errResp.errList.Add(debugErr);
                    }
                }
                catch (Exception e)
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error with exception:[{0}]", e.Message));
                    errResp.errList.Add(newErr);
                }
            }
            else
            {
                Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, "UserGuid not provided");
            }
            return errResp;
        }

        internal CvEventResp GetUserInformation(UserInfo userInformation, CvEventUsers adGroups)
        {
            // Sends the user's details and adGroups, both as XML, to
            // sp_dm2_cve_GetUserInformation. The decoded response replaces the empty one created
            // above. The address lines of each event, and of its old address, are then collapsed
            // with getAddressLine.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventResp searchResp = new CvEventResp();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            if (userInformation != null && !String.IsNullOrWhiteSpace(userInformation.userGuid))
            {
                try
                {
                    string encodedUserInfo = XMLHelper.encode(userInformation);
                    string encodedGroupInfo = XMLHelper.encode(adGroups);
                    if (!string.IsNullOrWhiteSpace(encodedUserInfo))
                    {
                        SqlCommand cmdToSave = new SqlCommand("sp_dm2_cve_GetUserInformation");
                        cmdToSave.CommandType = CommandType.StoredProcedure;
                        cmdToSave.Parameters.AddWithValue("@i_userGuid", userInformation.userGuid);
                        cmdToSave.Parameters.AddWithValue("@i_userInfo", encodedUserInfo);
                        cmdToSave.Parameters.AddWithValue("@i_adGroups", encodedGroupInfo);
                        DataTable resultTable = doSelectCommand(cmdToSave);
                        if (resultTable.Rows != null && resultTable.Rows.Count > 0)
                        {
                            string respString = readXMLFromCommand(cmdToSave);
                            if (!string.IsNullOrEmpty(respString))
                            {
                                CvEventResp dbResp = new CvEventResp();
                                Object status = XMLDecoder.ReadXml(respString, dbResp);
                                // A decode failure gives USER_INFORMATION_NOT_FOUND. An empty XML
                                // string gives neither data nor an error.
                                if (status != null && status is CvEventResp)
                                {
                                    searchResp = dbResp;
                                    if (searchResp.events != null && searchResp.events.Count > 0)
                                    {
                                        // Only eventAddressLine1 is rewritten, and only when it is
                                        // non-empty, so getAddressLine never receives null.
                                        for (int cnt = 0; cnt < searchResp.events.Count; cnt++)
                                        {
                                            if (searchResp.events[cnt].eventAddr != null && !string.IsNullOrEmpty(searchResp.events[cnt].eventAddr.eventAddressLine1))
                                            {
                                                /*
                                                 * Need to send composition related event information back
                                                 */
                                                searchResp.events[cnt].eventAddr.eventAddressLine1 = getAddressLine(searchResp.events[cnt].eventAddr.eventAddressLine1).ToString();
                                            }

                                            if (searchResp.events[cnt].eventOldAddr != null && !string.IsNullOrEmpty(searchResp.events[cnt].eventOldAddr.eventAddressLine1))
                                            {
                                                /*
                                                 * Need to send composition related event information back
                                                 */
                                                searchResp.events[cnt].eventOldAddr.eventAddressLine1 = getAddressLine(searchResp.events[cnt].eventOldAddr.eventAddressLine1).ToString();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Error newErr = GetEventError((int)CvEventErrorCodes.USER_INFORMATION_NOT_FOUND, String.Format("No response from  DB"));
                                    errResp.errList.Add(newErr);
                                    log.DebugLvl("sqlCvEvent::GetUserInformation", 1, newErr.errLogMessage);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error"));
                    errResp.errList.Add(newErr);
                    log.DebugLvl("sqlCvEvent::GetUserInformation", 1, newErr.errLogMessage);
                    log.logException("sqlCvEvent::GetUserInformation", e);
                }
            }
            else
            {
                Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("Userinfo not provided"));
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::GetUserInformation", 1, newErr.errLogMessage);
            }
            if (errResp.errList.Count > 0)
            {
                searchResp.errorDetail = errResp;
            }
            return searchResp;
        }

        internal CvEventGroup checkIfGroupExists(string groupName)
        {
            // Returns a group carrying only its name when UMGroups has a row whose name equals the
            // trimmed input, and null otherwise; exceptions are logged and also give null. Only
            // the parameter is trimmed, so " Sales " finds "Sales". Blank or null input searches
            // for the empty string.
            CvEventGroup eventGroup = null;
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                SqlCommand cmdToSearch = new SqlCommand("select * from UMGroups where name= RTRIM(LTRIM(@groupName))"); ;
                cmdToSearch.CommandType = CommandType.Text;
                if (string.IsNullOrWhiteSpace(groupName))
                    groupName = "";
                cmdToSearch.Parameters.AddWithValue("@groupName", groupName);

                DataTable tags = doSelectCommand(cmdToSearch);
                if (tags != null && tags.Rows.Count > 0)
                {
                    DataRow itemRow = tags.Rows[0];
                    eventGroup = new CvEventGroup();
                    eventGroup.groupName = Convert.ToString(itemRow["name"]);
                    log.DebugLvl("sqlCvEvent::checkIfGroupExists", 1, String.Format("Found Group [{0}]", eventGroup.groupName));
                }
            }
            catch (Exception e)
            {
                log.logException("sqlCvEvent::checkIfGroupExists", e);
            }
            return eventGroup;
        }

        internal CvEventGroups getGroupSuggestions(string groupName, int pageSize)
        {
            // Prefix search over UMGroups, limited to groups with groupFlags 1 that have a
            // security association carrying CAT_EVENTS_ORGANIZER. At most pageSize names come
            // back. Example: "eng" matches every qualifying name that starts with "eng". The input
            // is used inside a LIKE pattern, so % or _ in it act as wildcards.
            CvEventGroups eventGroups = new CvEventGroups();
            List<CvEventGroup> cvEventGroups = new List<CvEventGroup>();
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                
                SqlCommand cmdToSearch = new SqlCommand("select TOP (@pageSize) * from UMGroups UG JOIN UMSecurityAssociations US ON UG.id=US.userOrGroupId and US.permissionId=@permissionId where UG.name like RTRIM(LTRIM(@groupName))+'%' and UG.groupFlags=1");
                cmdToSearch.CommandType = CommandType.Text;
                if (string.IsNullOrWhiteSpace(groupName))
                    groupName = "";
                // Only 0 is replaced with 10. A negative size makes TOP fail, and the resulting
                // exception leaves groups unset on the returned object.
                if (pageSize == 0)
                    pageSize = 10;
                cmdToSearch.Parameters.AddWithValue("@pageSize", pageSize);
                cmdToSearch.Parameters.AddWithValue("@groupName", groupName);
                cmdToSearch.Parameters.AddWithValue("@permissionId", CAT_EVENTS_ORGANIZER);

                DataTable tags = doSelectCommand(cmdToSearch);
                if (tags != null && tags.Rows.Count > 0)
                {
                    foreach (DataRow itemRow in tags.Rows)
                    {
                        CvEventGroup eventGroup = new CvEventGroup();
                        eventGroup.groupName = Convert.ToString(itemRow["name"]);
                        cvEventGroups.Add(eventGroup);
                        log.DebugLvl("sqlCvEvent::getGroupSuggestions", 1, String.Format("Found Group [{0}]", eventGroup.groupName));
                    }
                }
                eventGroups.groups = cvEventGroups;

            }
            catch (Exception e)
            {
                log.logException("sqlCvEvent::getGroupSuggestions", e);
            }
            return eventGroups;
        }

        internal CvEventResp getTagSuggestions(string pattern, int pageSize)
        {
            // Returns tag suggestions from sp_dm2_cve_GetTagsSuggestion as the decoded response
            // object itself. A pageSize of 0 becomes 10, and a blank pattern is sent as the empty
            // string.
            CvEventResp cvEventResp = new CvEventResp();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {

                SqlCommand cmdToSearch = new SqlCommand("sp_dm2_cve_GetTagsSuggestion");
                cmdToSearch.CommandType = CommandType.StoredProcedure;
                if (string.IsNullOrWhiteSpace(pattern))
                    pattern = "";
                if (pageSize == 0)
                    pageSize = 10;
                cmdToSearch.Parameters.AddWithValue("@i_pageSize", pageSize);
                cmdToSearch.Parameters.AddWithValue("@i_pattern", pattern);

                DataTable tags = doSelectCommand(cmdToSearch);
                if (tags.Rows != null && tags.Rows.Count > 0)
                {
                    string respString = readXMLFromCommand(cmdToSearch);
                    if (!string.IsNullOrEmpty(respString))
                    {
                        CvEventResp dbResp = new CvEventResp();
                        Object status = XMLDecoder.ReadXml(respString, dbResp);
                        // A decode failure is reported with USER_INFORMATION_NOT_FOUND. An empty
                        // XML string returns the empty response with no error.
                        if (status != null && status is CvEventResp)
                        {
                            cvEventResp = dbResp;
                        }
                        else
                        {
                            Error newErr = GetEventError((int)CvEventErrorCodes.USER_INFORMATION_NOT_FOUND, String.Format("No response from  DB"));
                            errResp.errList.Add(newErr);
                            log.DebugLvl("sqlCvEvent::getTagSuggestions", 1, newErr.errLogMessage);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error"));
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::getTagSuggestions", 1, newErr.errLogMessage);
                log.logException("sqlCvEvent::getTagSuggestions", e);
            }
            if (errResp.errList.Count > 0)
            {
                cvEventResp.errorDetail = errResp;
            }

            return cvEventResp;
        }

        internal CvEventResp getUserInterest(UserInfo userInformation)
        {
            // Reads the Tags column of CvEvents_User for the user. tags starts as the empty
            // string, so the response carries a string even when the user has no row.
            CvEventResp resp = new CvEventResp();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            resp.tags = "";
            try
            {
                if (userInformation != null && !String.IsNullOrWhiteSpace(userInformation.userGuid))
                {
                    SqlCommand cmdToSearch = new SqlCommand("select Tags from CvEvents_User where UserID = @userGuid");
                    cmdToSearch.CommandType = CommandType.Text;
                    cmdToSearch.Parameters.AddWithValue("@userGuid", userInformation.userGuid);

                    DataTable tags = doSelectCommand(cmdToSearch);
                    if (tags != null && tags.Rows.Count > 0)
                    {
                        foreach (DataRow itemRow in tags.Rows)
                        {
                            // A SQL NULL arrives as DBNull.Value, which passes this check and
                            // converts to the empty string. When there are several rows, the last
                            // one wins.
                            if (itemRow["Tags"] != null)
                            {
                                resp.tags = Convert.ToString(itemRow["Tags"]);
                            }
                        }
                    }
                }
                else
                {
                    Error newErr = GetEventError((int)CvEventErrorCodes.MISSING_USER_GUID, String.Format("Userinfo not provided"));
                    errResp.errList.Add(newErr);
                    log.DebugLvl("sqlCvEvent::getUserInterest", 1, newErr.errLogMessage);
                }
            }
            catch (Exception e)
            {
                Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error"));
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::getUserInterest", 1, newErr.errLogMessage);
                log.logException("sqlCvEvent::getUserInterest", e);
            }
            if (errResp.errList.Count > 0)
            {
                resp.errorDetail = errResp;
            }
            return resp;
        }

        internal CvEventResp CloneEvent(string templateTitle, string userGuid, string newEventTitle, long eventExpiryDate, int templateId)
        {
            // Creates a new event from a template. The template is found with SearchEvents by
            // templateId and templateTitle under userGuid, and the first result is then saved
            // again through SaveEvent as a new event. When nothing is found, the search response
            // is returned unchanged, including any errorDetail.
            CvEventResp resp = new CvEventResp();
            GenericResp errResp = new GenericResp();
            errResp.errList = new List<Error>();
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            CvEventType eventTypeTemplate = CvEventType.TEMPLATE_EVENT;
            String templateTypeString = eventTypeTemplate.ToString();

            CvEventReq searchReq = new CvEventReq();
            searchReq.events = new List<CvEvent>();
            searchReq.userInformation = new UserInfo();
            searchReq.userInformation.userGuid = userGuid;
            CvEvent cvEvent = new CvEvent();
            cvEvent.eventTitle = templateTitle;
            cvEvent.eventID = templateId;
            searchReq.events.Add(cvEvent);

            try
            {
                resp = SearchEvents(searchReq, 0, 0, false, false);
                if (resp.events != null && resp.events.Count > 0)
                {
                    cvEvent = resp.events[0];
                    // Zeroing the event id makes InsertEventDetails omit @i_EventId, so a new
                    // event is inserted instead of the template being edited. Every question id is
                    // zeroed as well before the questions are saved against the new id.
                    cvEvent.eventID = 0;
                    // eventQuestions must be non-null here. A null list throws, and the catch
                    // reports it as UNEXPECTED_DB_ERROR.
                    int questionLength = cvEvent.eventQuestions.Count;
                    for (int i=0; i<questionLength; ++i)
                    {
                        cvEvent.eventQuestions[i].eventQuestionID = 0;
                    }
                    // Subtracts the numeric value of TEMPLATE_EVENT from eventType. A template
                    // stored as that value plus another type value is therefore saved with only
                    // the other value.
                    cvEvent.eventType = cvEvent.eventType - (int)eventTypeTemplate;
                    // Title and expiry are overridden only when given; a null title, or an expiry
                    // of 0 or less, keeps the template's value.
                    if (newEventTitle != null)
                    {
                        cvEvent.eventTitle = newEventTitle;
                    }
                    if (eventExpiryDate > 0)
                    {
                        cvEvent.eventExpiryDate = eventExpiryDate;
                    }
                    searchReq.events[0] = cvEvent;
                    // SaveEvent's response replaces the search response, and isInviteMore is false
                    // for the clone.
                    resp = SaveEvent(searchReq, false);
                }
            }
            catch (Exception e)
            {
                Error newErr = GetEventError((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, String.Format("Unexpected database error"));
                errResp.errList.Add(newErr);
                log.DebugLvl("sqlCvEvent::CloneEvent", 1, newErr.errLogMessage);
                log.logException("sqlCvEvent::CloneEvent", e);
            }
            if (errResp.errList.Count > 0)
            {
                resp.errorDetail = errResp;
            }
            return resp;
        }

        /// <summary>
        /// getSMTPServerDetails uses the member names, through ToString, as the column names it
        /// reads. Renaming a member changes which column is looked up. The numeric values are not
        /// used, so the order of the members does not matter.
        /// </summary>
        enum MailServerDetailsColumns
        {
            SMTPServer,
            SMTPPort,
            mailFrom,
            credRequired,
            SMTPUsername,
            SMTPPassword,
            SMTPSSL,
            docURL,
            customTFAEmailWithSecret,
            customTFAEmailWithoutSecret,
            customTFAEmailSubject,
        };
    }
}
