/*
 * Thin facade for the event and group operations. Every public method creates a fresh sqlCvEvent,
 * passes its arguments through in the same order and returns that object's result unchanged, so no
 * state is shared between calls and calls may come in any order. The only logic here is choosing
 * fixed flag values. Short overloads of SaveEvent and SearchEvents pass false for the flags they
 * leave out. Group create and group edit both route to the same SaveGroup routine, told apart only
 * by the isAddMore flag.
 */
using System.Collections.Generic;

using DM2WebLib;
using AppMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB.DorneNia.CvEvents;
using DM2WebLib.Utils;


namespace DM2WebDB.CvEvents
{
    public class dmCvEvent : dbBase
    {        
        /// <summary>
        /// Shortest save path: forwards to the three-argument overload with isInviteMore and
        /// getMailContent both false.
        /// </summary>
        public CvEventResp SaveEvent(CvEventReq eventReq)
        {
            return SaveEvent(eventReq, false, false);
        }

        /// <summary>
        /// Because getMailContent defaults to false, a two-argument call such as SaveEvent(req,
        /// true) binds here and requests an invite-more save without mail content.
        /// </summary>
        public CvEventResp SaveEvent(CvEventReq eventReq, bool isInviteMore, bool getMailContent = false)
        {            
            sqlCvEvent objSaveEvent = new sqlCvEvent();
            return objSaveEvent.SaveEvent(eventReq, isInviteMore, getMailContent);
        }

        /// <summary>
        /// Events have a separate EditEvent routine, whereas group edits in EditGroup reuse the
        /// SaveGroup routine.
        /// </summary>
        public CvEventResp EditEvent(CvEventReq eventReq)
        {
            sqlCvEvent objSaveEvent = new sqlCvEvent();
            return objSaveEvent.EditEvent(eventReq);
        }

        public CvEventResp DeleteEvent(CvEventReq eventReq)
        {
            sqlCvEvent objDeleteEvent = new sqlCvEvent();
            return objDeleteEvent.DeleteEvent(eventReq);
        }

        /// <summary>
        /// Sends participantWithResp as false; the other overload sends the caller's value.
        /// </summary>
        public CvEventResp SearchEvents(CvEventReq eventReq, long time1, long time2, bool isQuestionOnly)
        {
            sqlCvEvent objSearchEvents = new sqlCvEvent();
            return objSearchEvents.SearchEvents(eventReq, time1, time2, isQuestionOnly, false);
        }

        /// <summary>
        /// Same as the four-argument overload except that participantWithResp is forwarded as given
        /// rather than forced to false; time1 and time2 are not checked or reordered here.
        /// </summary>
        public CvEventResp SearchEvents(CvEventReq eventReq, long time1, long time2, bool isQuestionOnly, bool participantWithResp)
        {
            sqlCvEvent objSearchEvents = new sqlCvEvent();
            return objSearchEvents.SearchEvents(eventReq, time1, time2, isQuestionOnly, participantWithResp);
        }

        /// <summary>
        /// The boolean answer comes straight from sqlCvEvent; this layer adds no permission logic
        /// of its own.
        /// </summary>
        public bool EditEventCheck(int eventId, string userGuid)
        {
            sqlCvEvent obj = new sqlCvEvent();
            return obj.EditEventCheck(eventId, userGuid);
        }

        public CvEventResp RespondEvent(CvEventReq eventReq)
        {
            sqlCvEvent objRespondEvent = new sqlCvEvent();
            return objRespondEvent.RespondEvent(eventReq);
        }

        public GenericResp updateImageFileInEvent(int eventId, string fileName)
        {
            return new sqlCvEvent().updateImageFileInEvent(eventId, fileName);
        }

        /// <summary>
        /// Overload that returns the details as one object; the overload below returns a success
        /// flag and hands back the values through out parameters.
        /// </summary>
        public MailServerDetails getSMTPServerDetails()
        {
            sqlCvEvent objSearchEvents = new sqlCvEvent();
            return objSearchEvents.getSMTPServerDetails();
        }

        /// <summary>
        /// Both out parameters are assigned by the sqlCvEvent call before it returns normally, as
        /// C# requires, so callers can read them whatever the returned bool is.
        /// </summary>
        public bool getSMTPServerDetails(out AppMsg.SMTPInfo smtpInfoResponse, out string decryptedSMTPPassword)
        {
            sqlCvEvent objSearchEvents = new sqlCvEvent();
            return objSearchEvents.getSMTPServerDetails(out smtpInfoResponse, out decryptedSMTPPassword);
        }

        public GenericResp resetOldEventDetails(int eventId)
        {
            sqlCvEvent objSearchEvents = new sqlCvEvent();
            return objSearchEvents.resetOldEventDetails(eventId);
        }

        public List<CvEventUser> GetCvEventsCommcellUsersDetail(List<string> mailIds)
        {
            sqlCvEvent objCvEvents = new sqlCvEvent();
            return objCvEvents.GetCvEventsCommcellUsersDetail(mailIds);
        }

        public CvEventResp mailContentOperation(CvEventReq eventReq)
        {
            sqlCvEvent objmailContent = new sqlCvEvent();
            return objmailContent.mailContentOperation(eventReq);
        }

        /// <summary>
        /// New groups always go through SaveGroup with isAddMore false; EditGroup shares this
        /// routine and passes its own flag.
        /// </summary>
        public CvEventResp SaveGroup(CvEventReq eventReq)
        {
            sqlCvEvent objSaveEvent = new sqlCvEvent();
            return objSaveEvent.SaveGroup(eventReq, false);
        }

        public CvEventResp DeleteGroup(CvEventReq eventReq)
        {
            sqlCvEvent objDeleteGroup = new sqlCvEvent();
            return objDeleteGroup.DeleteGroup(eventReq);
        }

        public CvEventResp SearchGroups(CvEventReq eventReq)
        {
            sqlCvEvent objSearchGroups = new sqlCvEvent();
            return objSearchGroups.SearchGroups(eventReq);
        }

        /// <summary>
        /// Calls SaveGroup, not a separate edit routine, so creating and editing a group share one
        /// code path and differ only in isAddMore.
        /// </summary>
        public CvEventResp EditGroup(CvEventReq eventReq, bool isAddMore)
        {
            sqlCvEvent objEditGroup = new sqlCvEvent();
            return objEditGroup.SaveGroup(eventReq, isAddMore);
        }

        public CvEventResp GetNotifications(UserInfo userInformation)
        {
            sqlCvEvent objNotifications = new sqlCvEvent();
            return objNotifications.GetNotifications(userInformation);
        }

        /// <summary>
        /// All six arguments go through without validation here, so the integer flags isFavorite,
        /// notificationCode and status reach sqlCvEvent exactly as supplied.
        /// </summary>
        public GenericResp ControlUserProfile(CvEventReq eventReq, string userGuid, string tags, int isFavorite, int notificationCode, int status)
        {
            sqlCvEvent objNotifications = new sqlCvEvent();
            return objNotifications.ControlUserProfile(eventReq, userGuid, tags, isFavorite, notificationCode, status);
        }

        public CvEventResp GetUserInformation(UserInfo userInformation, CvEventUsers adGroups)
        {
            sqlCvEvent objNotifications = new sqlCvEvent();
            return objNotifications.GetUserInformation(userInformation, adGroups);
        }

        public CvEventGroup checkIfGroupExists(string groupName)
        {
            sqlCvEvent obj = new sqlCvEvent();
            return obj.checkIfGroupExists(groupName);
        }

        public CvEventGroups getGroupSuggestions(string groupName, int pageSize)
        {
            sqlCvEvent obj = new sqlCvEvent();
            return obj.getGroupSuggestions(groupName, pageSize);
        }

        public CvEventResp getTagSuggestions(string pattern, int pageSize)
        {
            sqlCvEvent objSearchEvents = new sqlCvEvent();
            return objSearchEvents.getTagSuggestions(pattern, pageSize);
        }

        public CvEventResp getUserInterest(UserInfo userInformation)
        {
            sqlCvEvent objNotifications = new sqlCvEvent();
            return objNotifications.getUserInterest(userInformation);
        }
        /// <summary>
        /// Arguments are forwarded in the order given; eventExpiryDate stays a raw long and this
        /// layer applies no conversion.
        /// </summary>
        public CvEventResp CloneEvent(string templateTitle, string userGuid, string newTitle, long eventExpiryDate, int templateId)
        {            
            sqlCvEvent objCloneEvent = new sqlCvEvent();
            return objCloneEvent.CloneEvent(templateTitle, userGuid, newTitle, eventExpiryDate, templateId);
        }
    }
}
