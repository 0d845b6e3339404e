/*
 * Tests for the event calls of dmCvEvent (save, edit, respond, user profile and search) with no
 * database server. Each test builds its request through Request, and a Guid in the titles ties
 * each log line to its own test. The event is sent as XML inside the logged procedure call, and a
 * failed call comes back as a single UNEXPECTED_DB_ERROR in the response instead of an exception.
 * Edit is the exception to that pattern: events without a usable id are refused before any call,
 * and their errors replace the edit's own.
 */
using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB.CvEvents;
using Xunit;

namespace DM2WebDB.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Builds a request for user guid holding exactly one event with the given id and title.
        /// Tests may add more events afterwards.
        /// </summary>
        private static CvEventReq Request(string guid, int eventId, string title)
        {
            CvEventReq req = new CvEventReq { userInformation = new UserInfo { userGuid = guid }, events = new List<CvEvent>() };
            req.events.Add(new CvEvent { eventID = eventId, eventTitle = title });
            return req;
        }

        [Fact]
        public void SaveEventSendsTheEventAsXmlAndReportsTheDatabaseError()
        {
            string guid = Guid.NewGuid().ToString("N");
            CvEventResp resp = null;
            string log = TestLog.During(() => resp = new dmCvEvent().SaveEvent(Request(guid, 0, "Launch " + guid)));
            // Assert.Single requires exactly one error in the list, namely the database error.
            Assert.Equal((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, Assert.Single(resp.errorDetail.errList).errorCode);
            Assert.Empty(resp.events);
            // Save sends the whole event serialized as an App_CvEvent element. Title and id show
            // up in the XML in that order.
            Assert.Contains("Executing [sp_dm2_cve_SaveEvent] with @i_EventXML:[<App_CvEvent>", log);
            Assert.Contains("<eventTitle>Launch " + guid + "</eventTitle><eventID>0</eventID>", log);
            // The invite-more flag is sent as False, and the user guid comes from the request's
            // userInformation.
            Assert.Contains("@i_InviteMore:[False] , @i_userGUID:[" + guid + "]", log);
        }

        [Fact]
        public void EditAndRespondSendTheRequestEventWithItsId()
        {
            string guid = Guid.NewGuid().ToString("N");
            CvEventReq edit = Request(guid, 4242, "Edit " + guid);
            // Ids of -1 and 0 both count as missing. Each yields its own MISSING_EVENT_ID, two in
            // all.
            edit.events.Add(new CvEvent { eventID = -1, eventTitle = "No id " + guid });
            edit.events.Add(new CvEvent { eventID = 0, eventTitle = "No id " + guid });
            CvEventResp edited = null, responded = null;
            string log = TestLog.During(() =>
            {
                edited = new dmCvEvent().EditEvent(edit);
                responded = new dmCvEvent().RespondEvent(Request(guid, 77, "Respond " + guid));
            });
            // The events without an id are refused before any call; the edit's own failure is
            // then replaced by those id errors.
            Assert.Equal(new[] { (int)CvEventErrorCodes.MISSING_EVENT_ID, (int)CvEventErrorCodes.MISSING_EVENT_ID }, edited.errorDetail.errList.ConvertAll(e => e.errorCode));
            // Only the event with id 4242 is sent, and its id goes in @i_EventId as well as in the
            // XML.
            Assert.Contains("Executing [sp_dm2_cve_SaveEvent] with @i_EventId:[4242] , @i_EventXML:[<App_CvEvent>", log);
            Assert.Contains("<eventTitle>Edit " + guid + "</eventTitle><eventID>4242</eventID>", log);
            // Neither id-less event appears in any logged XML.
            Assert.DoesNotContain("No id " + guid + "</eventTitle>", log);
            Assert.Equal((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, Assert.Single(responded.errorDetail.errList).errorCode);
            Assert.Contains("Executing [sp_dm2_cve_RespondToEvent] with @i_EventXML:[<App_CvEvent>", log);
            Assert.Contains("<eventTitle>Respond " + guid + "</eventTitle><eventID>77</eventID>", log);
            // Respond sends the request's user guid as @i_UserGUID.
            Assert.Contains("@i_UserGUID:[" + guid + "]", log);
        }

        [Fact]
        public void ProfileOfAnEventWithoutGroupsReachesItsCommand()
        {
            string guid = Guid.NewGuid().ToString("N");
            GenericResp resp = null;
            // The request's user guid goes out as @i_modifierGuid. The second argument is the
            // profile's @i_userGuid, and the 1 that follows is @i_favorite. The events carry no
            // groups.
            string log = TestLog.During(() => resp = new dmCvEvent().ControlUserProfile(Request(guid, 58, "Profile " + guid), "u-" + guid, "", 1, 0, 2));
            Assert.Equal((int)CvEventErrorCodes.UNEXPECTED_DB_ERROR, Assert.Single(resp.errList).errorCode);
            Assert.Contains("Executing [sp_dm2_cve_ControlUserProfile] with @i_modifierGuid:[" + guid + "] , @i_userGuid:[u-" + guid + "] , @i_EventId:[58] , @i_favorite:[1]", log);
        }

        [Fact]
        public void SearchSendsTheCallersParticipantWithResponseValue()
        {
            string guid = Guid.NewGuid().ToString("N");
            CvEventReq search = Request(guid, 31, "Search " + guid);
            string log = TestLog.During(() =>
            {
                // Passing true as the fifth argument sends @i_participantWithResp as True.
                new dmCvEvent().SearchEvents(search, 100, 200, false, true);
                // With the fifth argument left out, the flag goes out as False.
                new dmCvEvent().SearchEvents(search, 100, 200, false);
            });
            Assert.Contains("Executing [sp_dm2_cve_SearchUserEvents] with @i_eventId:[31] , @i_userguid:[" + guid + "]", log);
            Assert.Contains("@i_participantWithResp:[True] , @i_getMailContent", log);
            Assert.Contains("@i_participantWithResp:[False] , @i_getMailContent", log);
        }
    }
}
