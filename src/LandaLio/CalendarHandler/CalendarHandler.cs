/*
 * Reads and writes appointment fields through the Exchange Web Services managed API for a client
 * that names fields in a display style such as "All Day Event", and saves, sends, cancels, answers
 * or deletes appointments. SetField and GetField map each name either to an Appointment property
 * or to an extended property. For unsupported, read-only or unknown names they record a message in
 * the shared EDError object and return false or the "!!ERROR!!" string; other exceptions propagate
 * to the caller. The custom field methods keep named properties in one custom property set and
 * convert values by a type name. Save relies on state that SetField leaves behind, the meeting
 * response choice and the meeting status with its appointment, so those SetField calls must come
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Runtime.InteropServices;

namespace LandaLio
{
    /// <summary>
    /// Holds state across calls rather than per appointment: the response type and meeting status
    /// are remembered by the handler itself. A later Save acts on whichever values were set last,
    /// so one handler should not interleave work on several appointments between SetField and Save.
    /// </summary>
    public class CalendarHandler
    {
        /// <summary>
        /// Written only by SetField("MeetingResponse") and read only by Save("ApptResponse"). Until
        /// SetField assigns it, it keeps the enum's default value, which Save treats as "no
        /// response chosen" unless that default is Accept, Decline or Tentative.
        /// </summary>
        private MeetingResponseType responseType;
        // Need to set this as NonMeeting (0) as this is not a field automatically set by the ews data wrapper. It is actually set in the
        // SetField method as the value for the Meeting Status. 
        private int MeetingStatus = 0;
        /// <summary>
        /// Save compares this to its appointment by reference, so a cancel status only applies when
        /// the very same Appointment object that was passed to SetField is later passed to Save.
        /// </summary>
        private Appointment MeetingStatusItem = null;     // The appointment the Meeting Status was set on

        /// <summary>
        /// Property set GUID used for the billing information named property in both SetField and
        /// GetField.
        /// </summary>
        private static string PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        private static string PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        /// <summary>
        /// Property set GUID used only by GetField's MeetingResponse lookup, together with the
        /// numeric property id given there.
        /// </summary>
        private static string PSETID_Appointment = "{00062002-0000-0000-C000-000000000046}";
        /// <summary>
        /// Property set GUID under which every custom field is created, written and read by name.
        /// All three custom field methods must use this same GUID, or a field written by one will
        /// not be found by another.
        /// </summary>
        private static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Used only by DeleteByID to bind an item by id; the other methods work on Appointment
        /// objects the caller already holds, which carry their own service.
        /// </summary>
        ExchangeService service = null;
        
        /// <summary>
        /// Created once in the constructor and never replaced, so ErrorObj and GetLastError always
        /// refer to the same object for the lifetime of the handler.
        /// </summary>
        private EDError calError = null;
        
        // Constructor
        public CalendarHandler()
        {
            calError = new EDError();
        }

        // GetLastError - just a utility method to get the last error in the stack for calls.
        public string GetLastError()
        {
            // Returns whatever EDError last recorded. Only SetField clears it at the start of each
            // call, so after a successful GetField, Save or custom field call the text may still
            // describe an earlier failure.
            return calError.GetError();
        }

        // A setter for the service property.
        public ExchangeService ExchService
        {
            // Write-only. It must be assigned before DeleteByID is called; nothing else in this
            // class reads the service.
            set { service = value; }
        }

        // A getter for the calError property.
        public EDError ErrorObj
        {
            get { return calError; }
        }

        /***********************************************************************************
         *  SetField Method
         *  --------- ------
         *  This method takes an instance of the Calendar record, sets the provided field
         *  and returns true to indicate that the field was set, or false if there was an
         *  error while attempting to set the field.
         ***********************************************************************************/
        public bool SetField(Appointment evt, string field, string value)
        {
            // Starts as success; only the branches that reject a field set it to false, and those
            // also record an error. Exceptions bypass this value entirely.
            bool rv = true;

            // Clear the error object.
            calError.ClearError();

            // Conversion failures such as Convert.ToBoolean("yes") throw FormatException, which is
            // not turned into a false result but reaches the caller.
            try
            {
                // Remove any spaces in the field name and make sure it's lower case for comparing.
                // Any exceptions will be bubbled up to the calling function in VBScript.
                String fieldName = field.Replace(" ", "");

                // Before we start doing anything, try to set the field specified. If we hit an exception,
                // throw it back to the client application.
                switch (fieldName.ToLower())
                {
                    // Names are matched after removing spaces and lowercasing, so "All Day Event"
                    // and "alldayevent" both land here. Convert.ToBoolean accepts "True" or
                    // "false" in any case, treats a null string as false, and throws on "1" or
                    // "yes".
                    case "alldayevent":
                        evt.IsAllDayEvent = Convert.ToBoolean(value);
                        break;

                    case "billinginformation":
                        // The definition is built on every call from PSETID_Common plus the id
                        // from NamedProperties; GetField builds an identical definition so that it
                        // can find the value again.
                        ExtendedPropertyDefinition PR_BILLING_INFORMATION = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (int)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                        evt.SetExtendedProperty(PR_BILLING_INFORMATION, value);
                        break;

                    case "body":
                       evt.Body = value;
                        break;

                    case "busystatus":
                        LegacyFreeBusyStatus busyStatus;
                        // Value matching ignores case, so "OutOfOffice" and "outofoffice" both map
                        // to OOF. Any other text, including an empty string, stores NoData rather
                        // than being rejected, and the call still returns true.
                        if (value.ToLower() == "busy")
                        {
                            busyStatus = LegacyFreeBusyStatus.Busy;
                        }
                        else if (value.ToLower() == "free")
                        {
                            busyStatus = LegacyFreeBusyStatus.Free;
                        }
                        else if (value.ToLower() == "outofoffice")
                        {
                            busyStatus = LegacyFreeBusyStatus.OOF;
                        }
                        else if (value.ToLower() == "tentative")
                        {
                            busyStatus = LegacyFreeBusyStatus.Tentative;
                        }
                        else
                        {
                            busyStatus = LegacyFreeBusyStatus.NoData;
                        }
                        evt.LegacyFreeBusyStatus = busyStatus;
                        break;

                    case "categories":
                        // Adds one category per call and never removes any. An empty value or one
                        // already present leaves the list unchanged, so calling twice with the
                        // same name keeps a single entry.
                        if (value != "" && evt.Categories.Contains(value) == false)
                            evt.Categories.Add(value);
                        break;

                    case "contacts":
                        // Unsupported and read-only names do not throw; they return false with a
                        // message, so the caller has to check the result and then read
                        // GetLastError.
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "duration":
                        calError.SetError("The " + field + " field is read-only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        rv = false;
                        break;

                    case "end":
                        // Convert.ToDateTime parses with the current culture, so a value like
                        // "03/04/2024" may mean March or April depending on the machine; a null
                        // string gives DateTime.MinValue.
                        evt.End = Convert.ToDateTime(value);
                        break;

                    case "formname":
                        // Built from a property id alone, with no property set GUID, unlike the
                        // billing information definition above.
                        ExtendedPropertyDefinition PR_FORM_NAME = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                        evt.SetExtendedProperty(PR_FORM_NAME, value);
                        break;

                    case "importance":
                        // Accepts full words or single letters in any case, so "H" gives High. Any
                        // other value leaves Importance unchanged, and the call still returns
                        // true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                evt.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                evt.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                evt.Importance = Importance.Low;
                                break;
                        }
                        break;

                    case "isrecurring":
                        calError.SetError("The " + field + " field is read-only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        rv = false;
                        break;

                    case "location":
                        evt.Location = value;
                        break;

                    case "meetingresponse":
                        // Unlike most cases, this match is case-sensitive: "Accepted" is accepted
                        // but "accepted" is rejected. Nothing is written to the appointment here;
                        // the choice is only remembered and is acted on later by
                        // Save("ApptResponse").
                        if (value == "Accepted")
                        {
                            responseType = MeetingResponseType.Accept;
                        }
                        else if (value == "Tentative")
                        {
                            responseType = MeetingResponseType.Tentative;
                        }
                        else if (value == "Declined")
                        {
                            responseType = MeetingResponseType.Decline;
                        }
                        else
                        {
                            calError.SetError("Invalid value provided for " + field, -1089, "SetField");
                            rv = false;
                        }
                        break;

                    case "meetingstatus":
                        // The item reference is recorded even when the value is not recognised.
                        // The status is kept only in this handler and never written to evt, so
                        // GetField("MeetingStatus") will not reflect it. For example, "Cancelled"
                        // stores 5, which makes a later Save("Send") on this same object cancel
                        // the meeting.
                        MeetingStatusItem = evt;
                        if (value == "NonMeeting") { MeetingStatus = 0;}
                        else if (value == "Meeting"){MeetingStatus = 1;}
                        else if (value == "Received"){MeetingStatus = 3;}
                        else if (value == "Canceled" || value == "Cancelled") { MeetingStatus = 5; }
                        else
                        {
                            // Any unrecognised text resets the status to 0, which also undoes an
                            // earlier cancel status for this item.
                            MeetingStatus = 0;
                        }
                        break;

                    case "messageclass":
                        ExtendedPropertyDefinition PR_MESSAGE_CLASS = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                        evt.SetExtendedProperty(PR_MESSAGE_CLASS, value);
                        break;

                    case "mileage":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "modify":
                        calError.SetError("The " + field + " field is read only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        rv = false;
                        break;

                    case "netmeetingautostart":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "netmeetingofficedocument":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "netmeetingorganizeralias":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "netmeetingserver":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "netmeetingtype":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "netshowurl":
                        // Assigned as given, with no validation of the text.
                        evt.NetShowUrl = value;
                        break;

                    case "optionalattendees":
                        // An empty value leaves the existing attendees untouched. A non-empty
                        // value replaces the whole list: two addresses joined by ';' clear the old
                        // list and add exactly two attendees. This matches the ';' joining that
                        // GetField uses.
                        if (value != "")
                        {
                            String[] attendees = value.Split(';');
                            evt.OptionalAttendees.Clear();
                            foreach (String s in attendees)
                            {
                                evt.OptionalAttendees.Add(new Attendee(s));
                            }
                        }
                        break;

                    case "organizer":
                        calError.SetError("The " + field + " field is read-only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        rv = false;
                        break;

                    case "remindbeforehand":
                        // The value is a count of minutes; "15" becomes 15. Non-numeric text
                        // throws, and a null string gives 0.
                        evt.ReminderMinutesBeforeStart = Convert.ToInt32(value);
                        break;

                    case "reminder":
                        // Same Convert.ToBoolean rules as AllDayEvent.
                        evt.IsReminderSet = Convert.ToBoolean(value);
                        break;

                    case "reminderoverridedefault":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "remindersound":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "remindersoundfile":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        rv = false;
                        break;

                    case "requiredattendees":
                        if (value != "")
                        {
                            String[] attendees = value.Split(';');
                            // Clearing happens before adding, so after this call the list holds
                            // only the addresses from this value.
                            evt.RequiredAttendees.Clear();
                            foreach (String s in attendees)
                            {
                                evt.RequiredAttendees.Add(new Attendee(s));
                            }
                        }
                        break;

                    case "resources":
                        // Resources follow the same replace-on-non-empty rule as the attendee
                        // lists above.
                        if (value != "")
                        {
                            String[] resources = value.Split(';');
                            evt.Resources.Clear();
                            foreach (String s in resources)
                            {
                                evt.Resources.Add(new Attendee(s));
                            }
                        }
                        break;

                    case "responserequested":
                        // Same Convert.ToBoolean rules as AllDayEvent.
                        evt.IsResponseRequested = Convert.ToBoolean(value);
                        break;

                    case "sensitivity":
                        // Matching ignores case. Any unrecognised value falls back to Normal
                        // instead of being rejected, so a typo silently yields Normal.
                        switch (value.ToLower())
                        {
                            case "confidential":
                                evt.Sensitivity = Sensitivity.Confidential;
                                break;
                            case "normal":
                                evt.Sensitivity = Sensitivity.Normal;
                                break;
                            case "personal":
                                evt.Sensitivity = Sensitivity.Personal;
                                break;
                            case "private":
                                evt.Sensitivity = Sensitivity.Private;
                                break;
                            default:
                                evt.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                        break;

                    case "size":
                        calError.SetError("The " + field + " field is read-only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        rv = false;
                        break;

                    case "start":
                        // Same culture-dependent parsing as End. Start and End are set
                        // independently, and nothing here checks their order.
                        evt.Start = Convert.ToDateTime(value);
                        break;

                    case "subject":
                        evt.Subject = value;
                        break;

                    case "id":
                        // Don't try to set it because the Exchange Web Services SDK does not incorporate an Exchange specific
                        // id. The Subject property is required by EWS when updating properties, so for now, ignoring this specific
                        // request for the ID property.
                        break;

                    default:
                        // The error message uses the field name as the caller passed it, spaces
                        // and case included, not the normalised form.
                        calError.SetError("No field found with the name " + field, (int)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "SetField");
                        rv = false;
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from a conversion or property setter is rethrown to the caller
                // instead of being recorded in calError.
                throw e;
            }
            return rv;
        }

        /***********************************************************************************
         *  GetField Method
         *  --------- ------
         *  This method takes an instance of the Calendar record, and a field name to retrieve.
         *  A value is formatted as a string according to the field type being retrieved, and
         * returned to the client application.
         ***********************************************************************************/
        public String GetField(Appointment evt, String field)
        {
            // Empty is returned for fields that have no value, including extended properties that
            // are not among the item's loaded properties.
            String rv = "";

            try
            {
                // Remove any spaces in the field name, and force a lower case comparison.
                string fieldName = field.Replace(" ", "");

                ExtendedPropertyDefinition PR_BILLING_INFORMATION;
                ExtendedPropertyDefinition PR_FORM_NAME;
                ExtendedPropertyDefinition PR_RESPONSE_STATUS;

                // Before we start doing anything, try to get the field specified. If we hit an exception,
                // throw it back to the client application.
                switch (fieldName.ToLower())
                {
                    case "alldayevent":
                        // Returns lowercase "true" or "false" here, whereas cases that use
                        // bool.ToString, such as IsRecurring and Reminder, return "True" or
                        // "False".
                        if (evt.IsAllDayEvent == false)
                        {
                            rv = "false";
                        }
                        else
                        {
                            rv = "true";
                        }
                        break;

                    case "billinginformation":
                        {
                            // Searches only the extended properties already loaded on evt; it does
                            // not request them from the server. If billing information was not
                            // loaded, the result is empty even when the item has a value.
                            if (evt.ExtendedProperties.Count > 0)
                            {
                                PR_BILLING_INFORMATION = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (int)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                                foreach (ExtendedProperty p in evt.ExtendedProperties)
                                {
                                    if (p.PropertyDefinition == PR_BILLING_INFORMATION)
                                    {
                                        rv = p.Value.ToString();
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    case "body":
                        // A null body gives an empty string rather than throwing; otherwise only
                        // the body text is returned.
                        rv = evt.Body == null ? "" : evt.Body.Text;
                        break;

                    case "busystatus":
                        // Mirrors SetField's mapping, so these strings can be fed back in
                        // unchanged. NoData and any other status give an empty string.
                        if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.Busy)
                        {
                            rv = "Busy";
                        }
                        else if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.Free)
                        {
                            rv = "Free";
                        }
                        else if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.OOF)
                        {
                            rv = "OutOfOffice";
                        }
                        else if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.Tentative)
                        {
                            rv = "Tentative";
                        }
                        else
                            rv = "";
                        break;

                    case "categories":
                        // Categories are joined with a newline, not ';'. Two categories "A" and
                        // "B" come back as "A\nB"; SetField takes one category per call, so this
                        // output cannot be passed back in one call.
                        foreach (string cat in evt.Categories)
                        {
                            if (rv == "")
                            {
                                rv = cat;
                            }
                            else
                            {
                                rv = rv + "\n" + cat;
                            }
                        }
                        break;

                    case "contacts":
                        // Unsupported names do not throw; they record an error and return the
                        // "!!ERROR!!" sentinel, which the caller must test for.
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "duration":
                        // A TimeSpan string, so a 90-minute appointment gives "01:30:00".
                        rv = evt.Duration.ToString();
                        break;

                    case "end":
                        // DateTime.ToString uses the current culture, so the text format depends
                        // on the machine, just as SetField's parsing does.
                        rv = evt.End.ToString();
                        break;

                    case "formname":
                        // Same rule as billing information: only properties already loaded on evt
                        // are searched, and a missing one gives an empty string.
                        if (evt.ExtendedProperties.Count > 0)
                        {
                            PR_FORM_NAME = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty p in evt.ExtendedProperties)
                            {
                                if (p.PropertyDefinition == PR_FORM_NAME)
                                {
                                    rv = p.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "id":
                        // An appointment that was never saved has a null Id; the resulting
                        // exception is not one of those caught below, so it reaches the caller.
                        rv = evt.Id.UniqueId;
                        break;

                    case "importance":
                        // Any importance other than High or Low, Normal included, is reported as
                        // "Normal".
                        if (evt.Importance == Importance.High)
                        {
                            rv = "High";
                        }
                        else if (evt.Importance == Importance.Low)
                        {
                            rv = "Low";
                        }
                        else
                            rv = "Normal";
                        break;

                    case "isrecurring":
                        // bool.ToString gives "True" or "False" with a capital letter.
                        rv = evt.IsRecurring.ToString();
                        break;

                    case "location":
                        rv = evt.Location;
                        break;

                    case "meetingresponse":
                        if (evt.ExtendedProperties.Count > 0)
                        {
                            // Returns the raw integer stored in this property as text, not the
                            // "Accepted", "Tentative" or "Declined" words that SetField takes.
                            PR_RESPONSE_STATUS = new ExtendedPropertyDefinition(new Guid(PSETID_Appointment), 0x8218, MapiPropertyType.Integer);
                            foreach (ExtendedProperty p in evt.ExtendedProperties)
                            {
                                if (p.PropertyDefinition == PR_RESPONSE_STATUS)
                                {
                                    rv = p.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "meetingstatus":
                        // Reads the appointment's own AppointmentState as an integer, not the
                        // status that SetField keeps in the handler. 2 and 3 both read as
                        // "Received", 5 and 7 both read as "Canceled", and any unlisted value
                        // reads as "NonMeeting".
                        switch (evt.AppointmentState)
                        {
                            case 0: rv = "NonMeeting"; break;
                            case 1: rv = "Meeting"; break;
                            case 2:
                            case 3: rv = "Received"; break;
                            case 5:
                            case 7: rv = "Canceled"; break;
                            default: rv = "NonMeeting"; break;
                        }
                        break;

                    case "messageclass":
                        // Reads ItemClass directly from the appointment rather than through an
                        // extended property.
                        rv = evt.ItemClass;
                        break;

                    case "mileage":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "modify":
                        // Readable here even though SetField rejects "Modify" as read-only; the
                        // text is in the current culture's date format.
                        rv = evt.LastModifiedTime.ToString();
                        break;

                    case "netmeetingautostart":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "netmeetingofficedocument":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "netmeetingorganizeralias":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "netmeetingserver":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "netmeetingtype":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "netshowurl":
                        rv = evt.NetShowUrl;
                        break;

                    case "optionalattendees":
                        // Addresses are joined with ';', the same separator SetField splits on, so
                        // this output can be passed straight back to SetField.
                        foreach (Attendee address in evt.OptionalAttendees)
                        {
                            if (rv == "")
                            {
                                rv = address.Address;
                            }
                            else
                            {
                                rv = rv + ";" + address.Address;
                            }
                        }
                        break;

                    case "organizer":
                        // An appointment with no organizer loaded may fail here; property errors
                        // are mapped to an empty string by the catches below.
                        rv = evt.Organizer.Address;
                        break;

                    case "remindbeforehand":
                        // The minute count as plain digits, for example "15".
                        rv = evt.ReminderMinutesBeforeStart.ToString();
                        break;

                    case "reminder":
                        rv = evt.IsReminderSet.ToString();
                        break;

                    case "reminderoverridedefault":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "remindersound":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "remindersoundfile":
                        calError.SetError("The " + field + " field is unsupported.", (int)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;

                    case "requiredattendees":
                        foreach (Attendee address in evt.RequiredAttendees)
                        {
                            if (rv == "")
                            {
                                rv = address.Address;
                            }
                            else
                            {
                                rv = rv + ";" + address.Address;
                            }
                        }
                        break;

                    case "resources":
                        foreach (Attendee address in evt.Resources)
                        {
                            if (rv == "")
                            {
                                rv = address.Address;
                            }
                            else
                            {
                                rv = rv + ";" + address.Address;
                            }
                        }
                        break;

                    case "responserequested":
                        rv = evt.IsResponseRequested.ToString();
                        break;

                    case "sensitivity":
                        // Any sensitivity that none of the four checks match is reported as
                        // "Private".
                        if (evt.Sensitivity == Sensitivity.Confidential)
                        {
                            rv = "Confidential";
                        }
                        else if (evt.Sensitivity == Sensitivity.Normal)
                        {
                            rv = "Normal";
                        }
                        else if (evt.Sensitivity == Sensitivity.Personal)
                        {
                            rv = "Personal";
                        }
                        else if (evt.Sensitivity == Sensitivity.Private)
                        {
                            rv = "Private";
                        }
                        else
                            rv = "Private";
                        break;

                    case "size":
                        // Size in bytes as an integer string; SetField rejects this name as
                        // read-only.
                        rv = evt.Size.ToString();
                        break;

                    case "start":
                        rv = evt.Start.ToString();
                        break;

                    case "subject":
                        rv = evt.Subject;
                        break;

                    default:
                        // As in SetField, the unknown name is echoed as it was passed, with its
                        // spaces and case intact.
                        calError.SetError("No field found with the name " + field, (int)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "GetField");
                        rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
                        break;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                // Property lookups that fail because a value is absent or was not loaded end up in
                // these two catches and give an empty string instead of an error.
                rv = "";	// In this special case, it's genuinely an empty field.
            }
            catch (PropertyException)
            {
                rv = "";	// In this special case, it's genuinely an empty field.
            }
            catch (Exception e)
            {
                // Everything else, such as a null field name or a null Id, propagates unchanged to
                // the caller.
                throw e;
            }

            return rv;
        }

        /***********************************************************************************
         *  DeleteByID Method
         *  --------- ------
         *  This method deletes a calendar item from the user's calendar given the record ID.
         ***********************************************************************************/
        public bool DeleteByID(String recID, DeleteMode deleteMode)
        {
            bool rv = false;
            try
            {
                // Binds through the service set via ExchService; if that was never assigned, the
                // call fails and the catch below turns the failure into false.
                Appointment appt = Appointment.Bind(service, new ItemId(recID));
                if (appt == null)
                {
                    // We couldn't find it, so we didn't delete it. Consider this to be successful though, because it's
                    // not there anymore!
                    return true;
                }
                // The delete mode is passed through unchanged, so the caller chooses between a
                // soft delete and a hard delete.
                appt.Delete(deleteMode);
                rv = true;
            }
            catch (Exception ex)
            {
                // Any failure, including an id that cannot be found, becomes a false result with
                // the exception's message and source recorded; nothing is thrown.
                calError.SetError("Error deleting the calendar item: " + ex.Message, (int)ErrorCodes.ED_ERR_GENERAL_ERROR, ex.Source);
                return false;
            }
            return rv;
        }

        /***********************************************************************************
         *  Save Method
         *  --------- ------
         *  Save the item to the client in the specified mode. Can save as normal item ("Save")
         *  as a new meeting request ("Send"), or as a response to a meeting request 
         *  ("Response")
         ***********************************************************************************/
        public String Save(Appointment evt, String optParam)
        {
            // Holds the value returned on success: the item's UniqueId, or "0" when the item was
            // cancelled or declined.
            String rv = "";

            try
            {
                // Only an empty string selects the plain save path. A null optParam passes this
                // test, and calling Equals on it below then throws.
                if (optParam != "")
                {
                    // "Send" and "Appointment" take the same path. Equals is case-sensitive, so
                    // "send" falls through to the invalid-parameter error.
                    if (optParam.Equals("Send") || optParam.Equals("Appointment"))
                    {
                        if (evt.Id != null)   // If the appointment already exists...
                        {
                            // Cancels only when the status was set on this exact object and is 5
                            // or 7; otherwise the existing item is updated and invitations go to
                            // every attendee.
                            if (MeetingStatusItem == evt && (MeetingStatus == 5 || MeetingStatus == 7))
                            {
                                evt.CancelMeeting();
                            }
                            else
                            {
                                evt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
                            }
                        }
                        else
                        {
                            // A new item is created and its invitations are sent in the same call,
                            // with a copy kept in the sender's mailbox.
                            evt.Save(SendInvitationsMode.SendToAllAndSaveCopy);
                        }
                        // The same check is repeated so that a cancelled meeting returns "0"
                        // instead of an id. A new item carrying a cancel status is still saved and
                        // sent above, yet reports "0".
                        if (MeetingStatusItem == evt && (MeetingStatus == 5 || MeetingStatus == 7))
                        {
                            rv = "0";
                        }
                        else
                        {
                            rv = evt.Id.UniqueId;
                        }
                    }
                    else if (optParam.Equals("ApptResponse"))
                    {
                        // Redemption and EWS handle this differently, so need to code around it here. 
                        // Redemption supported the ability to set the response type, provide a comment and send it. The EWS, on the other
                        // have require the organiser (user) to update the appointment rather than just send it and update it to the mailbox
                        // at the same time. 
                        if (evt.Id != null)
                        {
                            // Update the calendar item to indicate the response type. 
                            evt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                        }
                        else
                        {
                            // The appointment was not already in the mailbox (in draft state), so this will be the first time it's been written
                            // to the mailbox. 
                            evt.Save();
                        }

                        // Now, we've made the update to the calendar, do the send of the response. 
                        CalendarActionResults results = null;
                        // The appointment is written first, without notifying anyone, so the
                        // response below acts on a stored item. The value set through
                        // SetField("MeetingResponse") then picks which response to send.
                        if (responseType == MeetingResponseType.Accept)
                        {
                            // The true argument asks EWS to send the response to the organizer,
                            // not only to record it.
                            results = evt.Accept(true);
                        }
                        else if (responseType == MeetingResponseType.Decline)
                        {
                            results = evt.Decline(true);
                        }
                        else if (responseType == MeetingResponseType.Tentative)
                        {
                            results = evt.AcceptTentatively(true);
                        }
                        else
                        {
                            // The user hasn't specified the type of response in Redemption (i have fixed this up in the COM wrapper), so
                            // throw an exception back to the client. 
                            calError.SetError("No meeting response type has been specified.", (int)ErrorCodes.ED_ERR_REQUEST_FAILED, "Save");
                            // Nothing has been rolled back at this point: the update or save above
                            // has already been written to the mailbox.
                            return "!!ERROR!!";
                        }

                        // Throw an exception if the results are null. This actually shouldn't happen because if there was a problem, an exception
                        // will be thrown by the previous call. Regardless, be prepared for it all! ;-)
                        if (results == null)
                        {
                            // Returns the sentinel with a recorded error, the same way as the
                            // other failures in this method.
                            calError.SetError("Error responding to the request.", (int)ErrorCodes.ED_ERR_REQUEST_FAILED, "Save");
                            return "!!ERROR!!";
                        }

                        // A declined meeting returns "0" instead of its id, matching the cancel
                        // case in the Send path.
                        if (responseType == MeetingResponseType.Decline)
                        {
                            rv = "0";
                        }
                        else
                        {
                            rv = evt.Id.UniqueId;
                        }
                    }
                    else
                    {
                        // Any other value, for example "Response" or a different letter case, is
                        // rejected here without touching the item.
                        calError.SetError("Invalid parameter specified for the Save command", (int)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "Save");
                        return "!!ERROR!!";
                    }
                }
                else
                {
                    // Plain save: an existing item is overwritten and no notices are sent.
                    if (evt.Id != null)   // If the appointment already exists...
                    {
                        evt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                    }
                    else if (evt.RequiredAttendees.Count > 0 || evt.OptionalAttendees.Count > 0 || evt.Resources.Count > 0)
                    {
                        // A new item with any attendees or resources is saved with the library's
                        // default invitation mode rather than an explicit one.
                        evt.Save();
                    }
                    else
                    {
                        // A new item with no attendees is saved without sending anything.
                        evt.Save(SendInvitationsMode.SendToNone);
                    }
                    // Both branches above leave evt with an Id, so its UniqueId is returned to the
                    // caller.
                    rv = evt.Id.UniqueId;
                }
            }
            catch (Exception e)
            {
                // Server errors from Update, Save, CancelMeeting or the response calls reach the
                // caller as exceptions, not as "!!ERROR!!".
                throw e;
            }

            return rv;
        }

        /***********************************************************************************
         *  CreateCustomField Method
         *  --------- ------
         *  Creates a custom field on the item which does not already exist given the name 
         *  of the field, and type of field.
         ***********************************************************************************/
        public bool CreateCustomField(Appointment evt, String field, String type)
        {
            // Stays false for an unknown type; it becomes true only once the property has been
            // placed on the item.
            bool rv = false;
            try
            {
                ExtendedPropertyDefinition cusDef = null;
                // The type name is matched case-insensitively. Date, time and datetime are all
                // stored as strings, and duration and number share the Integer type.
                // SetCustomField and GetCustomField must use the same mapping, since the MAPI type
                // is part of each definition.
                switch (type.ToLower())
                {
                    case "currency":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;

                    case "date":
                    case "time":
                    case "datetime":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;

                    case "duration":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;

                    case "keywords":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;

                    case "number":
                    case "integer":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;

                    case "percent":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;

                    case "text":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;

                    case "yesno":
                    case "boolean":
                        cusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;

                    default:
                        // An unknown type records an error and returns false without throwing,
                        // leaving the item unchanged.
                        calError.SetError("Invalid custom field type specified", (int)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "CreateCustomField");
                        break;
                }

                if (cusDef != null)
                {
                    // Sets an initial value chosen by type: "" for String, false for Boolean, and
                    // the integer 0 for every other type, Currency and Double included. For
                    // example, "percent" creates a Double property whose initial value is the
                    // boxed integer 0.
                    evt.SetExtendedProperty(cusDef, cusDef.MapiType == MapiPropertyType.String ? "" : cusDef.MapiType == MapiPropertyType.Boolean ? (object)false : 0);
                    rv = true;
                }
            }
            catch (Exception e)
            {
                rv = false;
                // The exception goes back to the caller, so the false assigned just before it is
                // never returned.
                throw e;
            }
            return rv;
        }

        /***********************************************************************************
         *  SetCustomField Method
         *  --------- ------
         *  Sets a custom field on the item given the name of the field, the value and the
         *  type of value to format it properly in the store.
         ***********************************************************************************/
        public bool SetCustomField(Appointment evt, String field, String value, String type)
        {
            // Becomes true only once a definition has been built; an unknown type leaves it false
            // with an error recorded.
            bool rv = false;
            try
            {
                ExtendedPropertyDefinition property = null;
                switch (type.ToLower())
                {
                    case "currency":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.Currency);
                        // Convert.ToDecimal parses with the current culture, so "12.50" and
                        // "12,50" may read differently on different machines; text that cannot be
                        // parsed throws.
                        evt.SetExtendedProperty(property, Convert.ToDecimal(value));
                        break;

                    case "date":
                    case "time":
                    case "datetime":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.String);
                        // Date and time values are stored exactly as the string given, with no
                        // parsing, so GetCustomField returns them in whatever format they were
                        // written.
                        evt.SetExtendedProperty(property, value);
                        break;

                    case "duration":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.Integer);
                        // Durations are stored as whole integers; "30" becomes 30, and "30.5"
                        // throws.
                        evt.SetExtendedProperty(property, Convert.ToInt32(value));
                        break;

                    case "keywords":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.String);
                        evt.SetExtendedProperty(property, value);
                        break;

                    case "number":
                    case "integer":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.Integer);
                        evt.SetExtendedProperty(property, Convert.ToInt32(value));
                        break;

                    case "percent":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.Double);
                        evt.SetExtendedProperty(property, Convert.ToDouble(value));
                        break;

                    case "text":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), 
                                                                field, 
                                                                MapiPropertyType.String);
                        evt.SetExtendedProperty(property, value);
                        break;

                    case "yesno":
                    case "boolean":
                        property = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                                field,
                                                                MapiPropertyType.Boolean);
                        // Same Convert.ToBoolean rules as SetField: "true" or "False" are
                        // accepted, "yes" throws.
                        evt.SetExtendedProperty(property, Convert.ToBoolean(value));
                        break;

                    default:
                        // An unknown type records an error and returns false without changing the
                        // item.
                        calError.SetError("Invalid field type specified", (int)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "SetCustomField");
                        break;
                }

                // The property has already been set by the time this runs, so a non-null
                // definition means the write succeeded.
                if (property != null)
                    rv = true;
            }
            catch (Exception)
            {
                rv = false;
                // A failed conversion is rethrown as it was raised, and the item keeps whatever
                // value it had before.
                throw;
            }
            return rv;
        }

        /***********************************************************************************
         *  GetCustomField Method
         *  --------- ------
         *  Reads a custom field's value from the item given the name of the field and the
         *  type of field to format it properly as a string.
         ***********************************************************************************/
        public String GetCustomField(Appointment evt, String field, String type)
        {
            String rv = "!!ERROR!!";	// Simulating the behavior that's happening in Redemption
            try
            {
                bool foundField = false;
                MapiPropertyType propType;
                // Unlike CreateCustomField and SetCustomField, an unknown type is not rejected
                // here; it is looked up as a String property.
                switch (type.ToLower())
                {
                    case "currency":
                        propType = MapiPropertyType.Currency;
                        break;

                    case "date":
                    case "time":
                    case "datetime":
                        propType = MapiPropertyType.String;
                        break;

                    case "duration":
                        propType = MapiPropertyType.Integer;
                        break;

                    case "keywords":
                        propType = MapiPropertyType.String;
                        break;

                    case "number":
                    case "integer":
                        propType = MapiPropertyType.Integer;
                        break;

                    case "percent":
                        propType = MapiPropertyType.Double;
                        break;

                    case "text":
                        propType = MapiPropertyType.String;
                        break;

                    case "yesno":
                    case "boolean":
                        propType = MapiPropertyType.Boolean;
                        break;

                    default:
                        propType = MapiPropertyType.String;
                        break;
                }
                // Field name, property set and MAPI type together form the definition, so the type
                // passed in must match the type the field was created with.
                ExtendedPropertyDefinition PR_CUST_PROP = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, propType);
                // Makes a server request for the item's id plus this one property, so the value
                // comes from the store rather than from a possibly stale local copy.
                evt.Load(new PropertySet(BasePropertySet.IdOnly, PR_CUST_PROP));
                foreach (ExtendedProperty p in evt.ExtendedProperties)
                {
                    // Matches by name ignoring case; if several loaded properties share the name,
                    // the last one wins because the loop does not stop at the first match.
                    String s = p.PropertyDefinition.Name;
                    if (s != null && s.ToLower() == field.ToLower())
                    {
                        rv = Convert.ToString(p.Value);
                        foundField = true;
                    }
                }
                // A field that is absent from the item gives an empty string, not the error
                // sentinel.
                if (foundField == false)
                {
                    rv = "";
                }
            }
            catch (Exception)
            {
                // Load or conversion failures are rethrown to the caller.
                rv = "!!ERROR!!";
                throw;
            }
            return rv;
        }
    }
}
