/*
 * Reads and writes fields of Exchange Web Services mail items by case-insensitive field names,
 * stores user-defined extended properties, saves or sends messages, deletes items by ID and
 * exports MIME content to .eml files. All of it shares one ExchangeService, which must be assigned
 * through ExchService before Save, DeleteByID, AtomicCopy or any "expires" lookup runs. It also
 * shares one error object: SetField, the GetField overloads, DeleteByID, Save and SaveAsEml clear
 * it on entry and fill it on failure, while the custom field methods and AtomicCopy never clear
 * it. Getters expect the item to be loaded already, and Save first swaps an item that already has
 * an Id for a fresh copy from AtomicCopy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio
{
    /// <summary>
    /// Keeps no per-message state, because every message is passed in, so one instance can handle
    /// many items. Its error object reflects only the most recent call that set or cleared it.
    /// </summary>
    public class MailHandler
    {
        /// <summary>
        /// Property set GUID strings, parsed with new Guid on each use, that combine with a numeric
        /// or named ID and a MAPI type to form ExtendedPropertyDefinition keys. GetField builds a
        /// fresh definition and compares it with == against each loaded property, so the GUID, ID
        /// and type used for reading must equal those used by SetField for writing.
        /// </summary>
        private static String PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        private static String PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        /// <summary>
        /// Property set of the "SentMessageTag" named property, which SetField, Save and AtomicCopy
        /// write and which Save uses to search Sent Items.
        /// </summary>
        private static String PSETID_SentMessage = "{D536DEB3-C2FD-4015-B74E-180A3E17041C}";
        /// <summary>
        /// Property set for the named properties created by CreateCustomField, SetCustomField and
        /// GetCustomField, keyed by the caller's field name. All three must use this set so that a
        /// value written by one can be found by another.
        /// </summary>
        private static String PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Last-error holder shared by every method. Callers read it through GetLastError or
        /// ErrorObj right after a method returns false or "!!ERROR!!".
        /// </summary>
        private EDError mailError;
        /// <summary>
        /// Connection used for binding, saving, sending, searching Sent Items and building copies.
        /// Its RequestedServerVersion also decides how the "expires" field is handled. It is null
        /// until ExchService assigns it.
        /// </summary>
        private ExchangeService service;

        public MailHandler()
        {
            // Creating the error object here means ClearError and SetError never run against null,
            // even before any service has been assigned.
            mailError = new EDError();               // Initalize the error object
        }

        public ExchangeService ExchService
        {
            set
            {
                // Write-only. Assigning a new service switches every later call on this handler to
                // it, including the copies made by AtomicCopy.
                service = value;
            }
        }

        public EDError ErrorObj
        {
            get
            {
                // mailError is never reassigned after construction, so this returns the same
                // instance every time, and a reference kept by a caller sees later errors and
                // clears.
                return mailError;
            }
        }

        /// <summary>
        /// Gets the last error that occurred performing an operation on the MailHandler object.
        /// </summary>
        /// <returns>
        /// The last error description.
        /// </returns>
        public String GetLastError()
        {
            // The result reflects only the last method that touched the error object. Because most
            // public methods clear it on entry, read it immediately after the call that failed.
            return mailError.GetError();
        }

        /// <summary>
        /// Sets the value of a specified field.
        /// </summary>
        /// <param name="msg">
        /// Pointer to an EmailMessage object (this object represents a mail message).
        /// </param>
        /// <param name="field">
        /// Name of the field to set.
        /// </param>        
        /// <param name="value">
        /// Value to assign to a field.
        /// </param>
        /// <returns>
        /// TRUE if the field was successfully set; otherwise, FALSE is returned.
        /// </returns>
        public Boolean SetField(EmailMessage msg, String field, String value)
        {
            // Starts true and becomes false only in branches that reject the field; branches that
            // write to msg leave it true. Exceptions raised while writing, such as an unparseable
            // date for "defer until", are rethrown instead of being turned into false.
            Boolean sf = true;

            // Clearing first means a true result leaves no error behind, while a false result
            // carries the error its branch recorded.
            mailError.ClearError();

            try
            {
                // Field names match case-insensitively through ToLower. A null field throws inside
                // the try, and the catch rethrows it. Values are lowercased only in branches that
                // compare them.
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        // Rejected branches differ only in error code: ED_ERR_FIELD_UNSUPPORTED
                        // for fields this handler cannot map, and ED_ERR_FIELD_READ_ONLY for
                        // server-maintained values. Callers can use the code to tell the two
                        // apart.
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        sf = false;
                        break;
                    case "bcc":
                        // Appends one recipient per call instead of replacing the list, so call
                        // once per address to build up several. Only the address is set, with no
                        // display name.
                        EmailAddress emailBccRecipient = new EmailAddress();
                        emailBccRecipient.Address = value;
                        msg.BccRecipients.Add(emailBccRecipient);
                        break;
                    case "billing information":
                        // Stored as a string extended property in the common set. GetField reads
                        // it back with an identical definition.
                        ExtendedPropertyDefinition extBillingInformationDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                        msg.SetExtendedProperty(extBillingInformationDef, value);
                        break;
                    case "body":
                        // Assigning a string replaces the body object, so a format set earlier
                        // through "body format" does not carry over. Set the body before its
                        // format.
                        msg.Body = value;
                        break;
                    case "body format":
                        // There is no separate rich text type here, so "rich text" maps to HTML.
                        // Anything else, including an unknown word, becomes plain text. The branch
                        // works on the existing msg.Body, so a body should already have been
                        // assigned through "body".
                        if (value.ToLower() == "html" || value.ToLower() == "rich text")              // Check to see if HTML or RTF...
                            msg.Body.BodyType = BodyType.HTML;
                        else
                            msg.Body.BodyType = BodyType.Text;
                        break;
                    case "categories":
                        // Appends one category per call. GetField returns the categories joined by
                        // newlines.
                        msg.Categories.Add(value);
                        break;
                    case "cc":
                        EmailAddress emailCcRecipient = new EmailAddress();
                        emailCcRecipient.Address = value;
                        msg.CcRecipients.Add(emailCcRecipient);
                        break;
                    case "conversation index":
                        // These values are assigned by the server, so this branch only records a
                        // read-only error. GetField can still read them.
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    case "conversation topic":
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    case "created":
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    case "defer until":
                        // Unlike the common-set fields, this definition uses a bare numeric tag
                        // with no property set. The value is parsed by Convert.ToDateTime under
                        // the current culture, and text that does not parse raises a
                        // FormatException that reaches the caller.
                        ExtendedPropertyDefinition extDeferUntilDef = new ExtendedPropertyDefinition((Int32)NamedProperties.DEFERUNTILDATE, MapiPropertyType.SystemTime);
                        msg.SetExtendedProperty(extDeferUntilDef, Convert.ToDateTime(value));
                        break;
                    case "expires":
                        // Both branches return false: on Exchange 2013 or later the field is
                        // reported as read only, and on earlier versions as unsupported. Reading
                        // service here throws if ExchService was never set.
                        if (service.RequestedServerVersion >= ExchangeVersion.Exchange2013)        // Only Exchange 2013 and later
                        {
                            mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                            sf = false;
                        }
                        else
                        {
                            mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                            sf = false;
                        }
                        break;
                    case "flag status":
                        // A Flag is created only when none exists, so a loaded flag keeps its
                        // other values.
                        if (msg.Flag == null)              // have to check to make sure do not initialize, which can't be set...
                            msg.Flag = new Flag();

                        // Any value other than "complete" or "marked", including "none" and
                        // unknown words, clears the flag. GetField reports the states as
                        // "Complete", "Flagged" and "Not Flagged", which are not the words
                        // accepted here.
                        switch (value.ToLower())
                        {
                            case "none":
                                msg.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                break;
                            case "complete":
                                msg.Flag.FlagStatus = ItemFlagStatus.Complete;        // Not documented, but viable...
                                // The completion time comes from the local clock at the moment of
                                // the call.
                                msg.Flag.CompleteDate = DateTime.Now;
                                break;
                            case "marked":
                                msg.Flag.FlagStatus = ItemFlagStatus.Flagged;
                                break;
                            default:
                                msg.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                break;
                        }
                        break;
                    case "flag icon":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        sf = false;
                        break;
                    case "form name":
                        // Uses a bare numeric tag, like "defer until". GetField reads it back only
                        // when its definition matches this one exactly.
                        ExtendedPropertyDefinition extFormNameDef = new ExtendedPropertyDefinition((Int32)NamedProperties.FORMNAME, MapiPropertyType.String);
                        msg.SetExtendedProperty(extFormNameDef, value);
                        break;
                    case "from":
                    case "from1":
                    case "from2":
                        // The three names are aliases. The address string goes through the
                        // EmailAddress constructor and replaces any previous From value.
                        EmailAddress fromName = new EmailAddress(value);
                        msg.From = fromName;
                        break;
                    case "html body":
                        // Sets the text and marks it as HTML in one step, so the ordering concern
                        // that applies to "body" and "body format" does not arise.
                        msg.Body = value;
                        msg.Body.BodyType = BodyType.HTML;
                        break;
                    case "is marked as task":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        sf = false;
                        break;
                    case "importance":
                        // Accepts full words or single letters. An unknown value matches no case
                        // and leaves the importance unchanged, while the call still returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                msg.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                msg.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                msg.Importance = Importance.Low;
                                break;
                        }
                        break;
                    case "mileage":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        sf = false;
                        break;
                    case "message class":
                        ExtendedPropertyDefinition extMessageClassDef = new ExtendedPropertyDefinition((Int32)NamedProperties.FORMNAME, MapiPropertyType.String);
                        msg.SetExtendedProperty(extMessageClassDef, value);
                        break;
                    case "modify":
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    case "originator delivery requested":
                        // Only "true", in any letter case, turns the receipt on. Every other
                        // string, including "yes" or "1", turns it off. GetField returns "True" or
                        // "False", which this branch accepts back.
                        if (value.ToLower() == "true")
                            msg.IsDeliveryReceiptRequested = true;
                        else
                            msg.IsDeliveryReceiptRequested = false;
                        break;
                    case "receipt requested":
                        // Uses the same "true"-only rule as the delivery receipt above.
                        if (value.ToLower() == "true")
                            msg.IsReadReceiptRequested = true;
                        else
                            msg.IsReadReceiptRequested = false;
                        break;
                    case "received time":            // Nothing...
                        // Returns false without recording any error, so GetLastError is empty
                        // after this field.
                        sf = false;
                        break;
                    case "remote status":            // Once again, it would be so much easier... but has to use extended properties
                        // Starts at 0, so an unrecognized value is written as 0, the same as
                        // "none". The numbers 0 to 4 match the names that GetField maps back, for
                        // example "marked for copy" is written as 3 and read back as "Marked for
                        // Copy".
                        Int64 remoteStatus = 0;
                        switch (value.ToLower())
                        {
                            case "none":
                                remoteStatus = 0;
                                break;
                            case "unmarked":
                                remoteStatus = 1;
                                break;
                            case "marked for download":
                                remoteStatus = 2;
                                break;
                            case "marked for copy":
                                remoteStatus = 3;
                                break;
                            case "marked for delete":
                                remoteStatus = 4;
                                break;
                        }

                        // Stored as a Long in the common set. GetField casts the stored value back
                        // to Int64, so this type must stay Long.
                        ExtendedPropertyDefinition extRemoteStatusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.REMOTESTATUS, MapiPropertyType.Long);
                        msg.SetExtendedProperty(extRemoteStatusDef, remoteStatus);
                        break;
                    case "rtf body":
                        msg.Body = value;
                        msg.Body.BodyType = BodyType.Text;
                        break;
                    case "sensitivity":
                        // Unknown values fall back to Normal instead of failing.
                        switch (value.ToLower())
                        {
                            case "confidential":
                                msg.Sensitivity = Sensitivity.Confidential;
                                break;
                            case "normal":
                                msg.Sensitivity = Sensitivity.Normal;
                                break;
                            case "private":
                                msg.Sensitivity = Sensitivity.Private;
                                break;
                            case "personal":
                                msg.Sensitivity = Sensitivity.Personal;
                                break;
                            default:
                                msg.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                        break;
                    case "sentmessagetag":      // no field name...
                        // A named rather than numeric property. For a message without an Id, Save
                        // reuses a tag set here instead of generating one and then searches Sent
                        // Items for it. A message with an Id gets a new tag from AtomicCopy.
                        ExtendedPropertyDefinition extSentMsgTagDef = new ExtendedPropertyDefinition(new Guid(PSETID_SentMessage), "SentMessageTag", MapiPropertyType.String);
                        msg.SetExtendedProperty(extSentMsgTagDef, value);
                        break;
                    case "sent on":
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    case "send on behalf of":
                        // Sets Sender from the address string, separately from the From value that
                        // "from" sets.
                        msg.Sender = new EmailAddress(value);
                        break;
                    case "size":
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    case "subject":
                        msg.Subject = value;
                        break;
                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "SetField");
                        sf = false;
                        break;
                    case "to":
                        // Appends to the To list one address per call, like "cc" and "bcc".
                        EmailAddress emailToRecipient = new EmailAddress();
                        emailToRecipient.Address = value;
                        msg.ToRecipients.Add(emailToRecipient);
                        break;
                    case "unread":
                        msg.IsRead = value.ToLower() == "true";       // Unread is the opposite of read. How does that make any sense?
                        break;
                    case "voting response":
                        mailError.SetError("The " + field + " field is read only.", (Int32)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        sf = false;
                        break;
                    default:
                        // The error text uses the caller's original spelling of the field, not the
                        // lowercased form.
                        mailError.SetError("No field found with the name " + field, (Int32)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "SetField");
                        sf = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The caller receives the exception instead of false, and the error object stays
                // cleared, because only explicit branches call SetError.
                sf = false;
                throw ex;
            }

            return sf;
        }

        /// <summary>
        /// Gets the value of a specified field.
        /// </summary>
        /// <param name="msg">
        /// Pointer to an EmailMessage object (this object represents a mail message).
        /// </param>
        /// <param name="field">
        /// Name of the field to retrieve.
        /// </param>                
        /// <returns>
        /// The value of the field specified is returned as a String to the caller. If there is an error, "!!ERROR!!" is returned. 
        /// If ExtendedProperties does not exist on the mail object, or the item value itself does not exist, an empty string is always returned.
        /// </returns>
        //
        // You must first Load the item via folder services before attempting to get a field value...

        public String GetField(EmailMessage msg, String field)
        {
            // Starts empty, so fields with nothing to report, such as an unflagged item or a
            // missing extended property, return "" instead of an error.
            String gf = "";     // The return field value

            mailError.ClearError();     // Clear any stored errors...

            try
            {
                // Accepts the same names as SetField, plus read-only ones such as "header",
                // "received" and "sent". Rejected fields return "!!ERROR!!" but missing values
                // return "", so callers must test for the marker string, not for emptiness, to
                // detect failure. A null field throws here and is caught as a general exception.
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "bcc":
                        // Joins addresses with "\n" and no trailing separator; the empty check
                        // places the first address alone. For example, two recipients a@x and b@x
                        // give "a@x\nb@x".
                        foreach (EmailAddress bccRecipient in msg.BccRecipients)
                        {
                            if (gf == "")
                                gf = bccRecipient.Address;
                            else
                                gf += "\n" + bccRecipient.Address;
                        }
                        break;
                    case "billing information":
                        // The count check skips the scan when no extended properties were loaded.
                        // The scan stops at the first property whose definition equals the one
                        // built here and returns "" if none does.
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extBillingInfoDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                            foreach (ExtendedProperty p in msg.ExtendedProperties)
                            {
                                if (p.PropertyDefinition == extBillingInfoDef)
                                {
                                    gf = p.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "body":
                        // The text is returned as stored, whether it is HTML or plain text. Use
                        // "body format" to learn which it is.
                        gf = msg.Body.Text;
                        break;
                    case "body format":
                        // A null body yields "", not an error. The final else covers any BodyType
                        // value other than HTML and Text.
                        if (msg.Body != null)
                        {
                            BodyType bt = msg.Body.BodyType;

                            if (bt == BodyType.HTML)
                                gf = "HTML";
                            else if (bt == BodyType.Text)
                                gf = "Plain Text";
                            else
                                gf = "Unspecified";
                        }
                        break;
                    case "categories":
                        // Categories are joined with "\n" in the same way as the recipient lists.
                        foreach (String category in msg.Categories)
                        {
                            if (gf == "")
                                gf = category;
                            else
                                gf += "\n" + category;
                        }
                        break;
                    case "cc":
                        foreach (EmailAddress ccRecipient in msg.CcRecipients)
                        {
                            if (gf == "")
                                gf = ccRecipient.Address;
                            else
                                gf += "\n" + ccRecipient.Address;
                        }
                        break;
                    case "conversation index":
                        // Converts the index bytes to an uppercase hex string with no separators;
                        // for example, bytes 0x01 and 0xAB give "01AB".
                        gf = (msg.ConversationIndex == null) ? "" : Convert.ToHexString(msg.ConversationIndex);
                        break;
                    case "conversation topic":
                        gf = (msg.ConversationTopic == null) ? "" : msg.ConversationTopic;
                        break;
                    case "created":
                        // Convert.ToString formats the date under the current culture, so the text
                        // depends on machine settings. The same applies to "modify" and "sent".
                        gf = Convert.ToString(msg.DateTimeCreated);
                        break;
                    case "defer until":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            // Same scan as "billing information", but with the bare numeric tag
                            // and the SystemTime type that SetField writes. The DateTime is
                            // formatted by its own ToString.
                            ExtendedPropertyDefinition extDeferDef = new ExtendedPropertyDefinition((Int32)NamedProperties.DEFERUNTILDATE, MapiPropertyType.SystemTime);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extDeferDef)
                                {
                                    gf = prop.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "expires":
                        // Unlike other rejected fields, older servers yield the word "Unsupported"
                        // instead of "!!ERROR!!", while an error is still recorded. Newer servers
                        // return RetentionDate, or "" when it is null.
                        if (service.RequestedServerVersion >= ExchangeVersion.Exchange2013)        // Only Exchange 2013 and later
                            gf = (msg.RetentionDate == null) ? "" : Convert.ToString(msg.RetentionDate);
                        else
                        {
                            mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                            gf = "Unsupported";
                        }
                        break;
                    case "flag status":
                        // An item with no Flag returns "". The three known statuses map to words,
                        // and any other status gives "Undefined".
                        if (msg.Flag != null)
                        {
                            ItemFlagStatus fs = msg.Flag.FlagStatus;

                            if (fs == ItemFlagStatus.Complete)
                                gf = "Complete";
                            else if (fs == ItemFlagStatus.Flagged)
                                gf = "Flagged";
                            else if (fs == ItemFlagStatus.NotFlagged)
                                gf = "Not Flagged";
                            else
                                gf = "Undefined";
                        }
                        break;
                    case "flag icon":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "form name":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extFormNameDef = new ExtendedPropertyDefinition((Int32)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extFormNameDef)
                                {
                                    gf = prop.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "from":
                    case "from1":
                    case "from2":
                        // Returns only the address, not the display name. A missing From gives "".
                        gf = (msg.From == null) ? "" : msg.From.Address;
                        break;
                    case "header":
                        // Each header becomes "Name: Value" followed by CRLF, in collection order,
                        // so the result ends with a CRLF. For example, two headers give "A:
                        // 1\r\nB: 2\r\n".
                        foreach (InternetMessageHeader header in msg.InternetMessageHeaders)
                        {
                            gf += header.Name + ": " + header.Value + "\r\n";
                        }
                        break;
                    case "html body":
                        // Returns the body only when it is HTML, otherwise "". "rtf body" below
                        // returns it only for Text.
                        if (msg.Body.BodyType == BodyType.HTML)
                            gf = msg.Body.Text;
                        break;
                    case "is marked as task":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "importance":
                        // Any value that is neither High nor Low is reported as "Normal".
                        if (msg.Importance == Importance.High)
                            gf = "High";
                        else if (msg.Importance == Importance.Low)
                            gf = "Low";
                        else
                            gf = "Normal";
                        break;
                    case "mileage":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "message class":
                        gf = msg.ItemClass;
                        break;
                    case "modify":
                        gf = Convert.ToString(msg.LastModifiedTime);
                        break;
                    case "originator delivery requested":
                        // Booleans come back as "True" or "False". SetField compares
                        // case-insensitively with "true", so these strings can be passed straight
                        // back to it.
                        gf = (msg.IsDeliveryReceiptRequested) ? "True" : "False";
                        break;
                    case "receipt requested":
                        gf = (msg.IsReadReceiptRequested) ? "True" : "False";
                        break;
                    case "received time":
                    case "received":        // so inconsistent... WTF, Microsoft...
                        DateTime receivedDt;

                        // TryGetProperty returns false instead of throwing when the received time
                        // is absent or was not loaded, and this branch then yields "".
                        Boolean propExist = msg.TryGetProperty(ItemSchema.DateTimeReceived, out receivedDt);

                        if (propExist)
                            gf = receivedDt.ToString();
                        else
                            gf = "";
                        break;
                    case "remote status":
                        // Casts the stored value to Int64 and maps 0 to 4 back to the names
                        // SetField accepts. Any other number, such as 7, reads as "None". A value
                        // of another type makes the cast throw, and the general catch returns
                        // "!!ERROR!!".
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extRemoteStatusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.REMOTESTATUS, MapiPropertyType.Long);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extRemoteStatusDef)
                                {
                                    Int64 result = (Int64)prop.Value;

                                    switch (result)
                                    {
                                        case 0:
                                            gf = "None";
                                            break;
                                        case 1:
                                            gf = "Unmarked";
                                            break;
                                        case 2:
                                            gf = "Marked for Download";
                                            break;
                                        case 3:
                                            gf = "Marked for Copy";
                                            break;
                                        case 4:
                                            gf = "Marked for Delete";
                                            break;
                                        default:
                                            gf = "None";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    case "rtf body":
                        if (msg.Body.BodyType == BodyType.Text)
                            gf = msg.Body.Text;
                        break;
                    case "sensitivity":
                        // Any unlisted sensitivity value maps to "Normal", matching the setter's
                        // fallback.
                        switch (msg.Sensitivity)
                        {
                            case Sensitivity.Normal:
                                gf = "Normal";
                                break;
                            case Sensitivity.Personal:
                                gf = "Personal";
                                break;
                            case Sensitivity.Private:
                                gf = "Private";
                                break;
                            case Sensitivity.Confidential:
                                gf = "Confidential";
                                break;
                            default:
                                gf = "Normal";
                                break;
                        }
                        break;
                    case "sent on":
                    case "sent":
                        // Both names read the same sent time.
                        gf = Convert.ToString(msg.DateTimeSent);
                        break;
                    case "size":
                        // Size is returned as a decimal string.
                        gf = Convert.ToString(msg.Size);
                        break;
                    case "subject":
                        gf = (msg.Subject == null) ? "" : msg.Subject;
                        break;
                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "to":
                        foreach (EmailAddress toRecipient in msg.ToRecipients)
                        {
                            if (gf == "")
                                gf = toRecipient.Address;
                            else
                                gf += "\n" + toRecipient.Address;
                        }
                        break;
                    case "unread":
                        gf = (msg.IsRead) ? "True" : "False";
                        break;
                    case "voting response":
                        if (msg.VotingInformation != null)
                            gf = (msg.VotingInformation.VotingResponse == null) ? "" : msg.VotingInformation.VotingResponse;
                        break;
                    default:
                        // Unlike SetField, this message does not include the field name.
                        mailError.SetError("Invalid field name specified", (Int32)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "GetField");
                        gf = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)            // We can ignore this... it's not really an error, more just a quirk about EWS API... have to pay close attention
            {
                // Treated as "no value": gf is reset to "" and no error is recorded. The same
                // applies to PropertyException below.
                gf = "";
            }
            catch (PropertyException)               // See above, this is just a quirk too
            {
                gf = "";
            }
            catch (Exception ex)
            {
                // Any other exception records its message, with the exception's Source as the
                // location, and returns the marker at once.
                mailError.SetError("Error getting field value: " + ex.Message, (Int32)ErrorCodes.ED_ERR_GENERAL_ERROR, ex.Source);
                return "!!ERROR!!";
            }

            return gf;
        }

        /// <summary>
        /// Gets the value of a specified field.
        /// </summary>
        /// <param name="msg">
        /// Pointer to an EmailMessage object (this object represents a mail message).
        /// </param>
        /// <param name="field">
        /// Name of the field to retrieve.
        /// </param>                
        /// <returns>
        /// The value of the field specified is returned as a String to the caller. If there is an error, "!!ERROR!!" is returned. 
        /// If ExtendedProperties does not exist on the mail object, or the item value itself does not exist, an empty string is always returned.
        /// </returns>
        //
        // You must first Load the item via folder services before attempting to get a field value...

        public String GetField(MeetingRequest msg, String field)
        {
            // Uses the same field mapping, return values and error handling as the EmailMessage
            // overload, applied to a MeetingRequest. When a field is added or changed, keep all
            // three overloads in step so callers get the same strings for every item type.
            String gf = "";     // The return field value

            mailError.ClearError();     // Clear any stored errors...

            try
            {
                // As in the EmailMessage overload, a null field is caught by the general handler
                // and returns "!!ERROR!!", whereas SetField rethrows.
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "bcc":
                        foreach (EmailAddress bccRecipient in msg.BccRecipients)
                        {
                            if (gf == "")
                                gf = bccRecipient.Address;
                            else
                                gf += "\n" + bccRecipient.Address;
                        }
                        break;
                    case "billing information":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extBillingInfoDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                            foreach (ExtendedProperty p in msg.ExtendedProperties)
                            {
                                if (p.PropertyDefinition == extBillingInfoDef)
                                {
                                    gf = p.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "body":
                        gf = msg.Body.Text;
                        break;
                    case "body format":
                        if (msg.Body != null)
                        {
                            BodyType bt = msg.Body.BodyType;

                            if (bt == BodyType.HTML)
                                gf = "HTML";
                            else if (bt == BodyType.Text)
                                gf = "Plain Text";
                            else
                                gf = "Unspecified";
                        }
                        break;
                    case "categories":
                        foreach (String category in msg.Categories)
                        {
                            if (gf == "")
                                gf = category;
                            else
                                gf += "\n" + category;
                        }
                        break;
                    case "cc":
                        foreach (EmailAddress ccRecipient in msg.CcRecipients)
                        {
                            if (gf == "")
                                gf = ccRecipient.Address;
                            else
                                gf += "\n" + ccRecipient.Address;
                        }
                        break;
                    case "conversation index":
                        // Produces the same uppercase hex form as the EmailMessage overload.
                        gf = (msg.ConversationIndex == null) ? "" : Convert.ToHexString(msg.ConversationIndex);
                        break;
                    case "conversation topic":
                        gf = (msg.ConversationTopic == null) ? "" : msg.ConversationTopic;
                        break;
                    case "created":
                        gf = Convert.ToString(msg.DateTimeCreated);
                        break;
                    case "defer until":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extDeferDef = new ExtendedPropertyDefinition((Int32)NamedProperties.DEFERUNTILDATE, MapiPropertyType.SystemTime);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extDeferDef)
                                {
                                    gf = prop.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "expires":
                        // Reads the shared service's version, so ExchService must be set even for
                        // this read-only lookup.
                        if (service.RequestedServerVersion >= ExchangeVersion.Exchange2013)        // Only Exchange 2013 and later
                            gf = (msg.RetentionDate == null) ? "" : Convert.ToString(msg.RetentionDate);
                        else
                        {
                            mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                            gf = "Unsupported";
                        }
                        break;
                    case "flag status":
                        if (msg.Flag != null)
                        {
                            ItemFlagStatus fs = msg.Flag.FlagStatus;

                            if (fs == ItemFlagStatus.Complete)
                                gf = "Complete";
                            else if (fs == ItemFlagStatus.Flagged)
                                gf = "Flagged";
                            else if (fs == ItemFlagStatus.NotFlagged)
                                gf = "Not Flagged";
                            else
                                gf = "Undefined";
                        }
                        break;
                    case "flag icon":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "form name":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extFormNameDef = new ExtendedPropertyDefinition((Int32)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extFormNameDef)
                                {
                                    gf = prop.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "from":
                    case "from1":
                    case "from2":
                        gf = (msg.From == null) ? "" : msg.From.Address;
                        break;
                    case "header":
                        // Header lines end in CRLF, but the address lists above use a bare "\n".
                        // Callers splitting the output must use the right separator for each
                        // field.
                        foreach (InternetMessageHeader header in msg.InternetMessageHeaders)
                        {
                            gf += header.Name + ": " + header.Value + "\r\n";
                        }
                        break;
                    case "html body":
                        if (msg.Body.BodyType == BodyType.HTML)
                            gf = msg.Body.Text;
                        break;
                    case "is marked as task":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "importance":
                        if (msg.Importance == Importance.High)
                            gf = "High";
                        else if (msg.Importance == Importance.Low)
                            gf = "Low";
                        else
                            gf = "Normal";
                        break;
                    case "mileage":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "message class":
                        gf = msg.ItemClass;
                        break;
                    case "modify":
                        gf = Convert.ToString(msg.LastModifiedTime);
                        break;
                    case "originator delivery requested":
                        gf = (msg.IsDeliveryReceiptRequested) ? "True" : "False";
                        break;
                    case "receipt requested":
                        gf = (msg.IsReadReceiptRequested) ? "True" : "False";
                        break;
                    case "received time":
                    case "received":        // so inconsistent... WTF, Microsoft...
                        DateTime receivedDt;

                        Boolean propExist = msg.TryGetProperty(ItemSchema.DateTimeReceived, out receivedDt);

                        if (propExist)
                            gf = receivedDt.ToString();
                        else
                            gf = "";
                        break;
                    case "remote status":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extRemoteStatusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.REMOTESTATUS, MapiPropertyType.Long);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extRemoteStatusDef)
                                {
                                    // A stored value that is not Int64 makes this cast throw, and
                                    // the general catch turns that into "!!ERROR!!".
                                    Int64 result = (Int64)prop.Value;

                                    switch (result)
                                    {
                                        case 0:
                                            gf = "None";
                                            break;
                                        case 1:
                                            gf = "Unmarked";
                                            break;
                                        case 2:
                                            gf = "Marked for Download";
                                            break;
                                        case 3:
                                            gf = "Marked for Copy";
                                            break;
                                        case 4:
                                            gf = "Marked for Delete";
                                            break;
                                        default:
                                            gf = "None";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    case "rtf body":
                        if (msg.Body.BodyType == BodyType.Text)
                            gf = msg.Body.Text;
                        break;
                    case "sensitivity":
                        switch (msg.Sensitivity)
                        {
                            case Sensitivity.Normal:
                                gf = "Normal";
                                break;
                            case Sensitivity.Personal:
                                gf = "Personal";
                                break;
                            case Sensitivity.Private:
                                gf = "Private";
                                break;
                            case Sensitivity.Confidential:
                                gf = "Confidential";
                                break;
                            default:
                                gf = "Normal";
                                break;
                        }
                        break;
                    case "sent on":
                    case "sent":
                        gf = Convert.ToString(msg.DateTimeSent);
                        break;
                    case "size":
                        gf = Convert.ToString(msg.Size);
                        break;
                    case "subject":
                        gf = (msg.Subject == null) ? "" : msg.Subject;
                        break;
                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "to":
                        foreach (EmailAddress toRecipient in msg.ToRecipients)
                        {
                            if (gf == "")
                                gf = toRecipient.Address;
                            else
                                gf += "\n" + toRecipient.Address;
                        }
                        break;
                    case "unread":
                        gf = (msg.IsRead) ? "True" : "False";
                        break;
                    case "voting response":
                        if (msg.VotingInformation != null)
                            gf = (msg.VotingInformation.VotingResponse == null) ? "" : msg.VotingInformation.VotingResponse;
                        break;
                    default:
                        mailError.SetError("Invalid field name specified", (Int32)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "GetField");
                        gf = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)            // We can ignore this... it's not really an error, more just a quirk about EWS API... have to pay close attention
            {
                gf = "";
            }
            catch (PropertyException)               // See above, this is just a quirk too
            {
                gf = "";
            }
            catch (Exception ex)
            {
                mailError.SetError("Error getting field value: " + ex.Message, (Int32)ErrorCodes.ED_ERR_GENERAL_ERROR, ex.Source);
                return "!!ERROR!!";
            }

            return gf;
        }

        /// <summary>
        /// Gets the value of a specified field.
        /// </summary>
        /// <param name="msg">
        /// Pointer to an EmailMessage object (this object represents a mail message).
        /// </param>
        /// <param name="field">
        /// Name of the field to retrieve.
        /// </param>                
        /// <returns>
        /// The value of the field specified is returned as a String to the caller. If there is an error, "!!ERROR!!" is returned. 
        /// If ExtendedProperties does not exist on the mail object, or the item value itself does not exist, an empty string is always returned.
        /// </returns>
        //
        // You must first Load the item via folder services before attempting to get a field value...

        public String GetField(MeetingResponse msg, String field)
        {
            // A third copy of the same mapping, for MeetingResponse items. A change to the field
            // list or output format in one overload should be made in all three.
            String gf = "";     // The return field value

            mailError.ClearError();     // Clear any stored errors...

            try
            {
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "bcc":
                        foreach (EmailAddress bccRecipient in msg.BccRecipients)
                        {
                            if (gf == "")
                                gf = bccRecipient.Address;
                            else
                                gf += "\n" + bccRecipient.Address;
                        }
                        break;
                    case "billing information":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extBillingInfoDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                            foreach (ExtendedProperty p in msg.ExtendedProperties)
                            {
                                if (p.PropertyDefinition == extBillingInfoDef)
                                {
                                    gf = p.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "body":
                        // As in the other overloads, a body that cannot be read raises an
                        // exception, and the catch blocks below turn it into "" or "!!ERROR!!".
                        gf = msg.Body.Text;
                        break;
                    case "body format":
                        if (msg.Body != null)
                        {
                            BodyType bt = msg.Body.BodyType;

                            if (bt == BodyType.HTML)
                                gf = "HTML";
                            else if (bt == BodyType.Text)
                                gf = "Plain Text";
                            else
                                gf = "Unspecified";
                        }
                        break;
                    case "categories":
                        foreach (String category in msg.Categories)
                        {
                            if (gf == "")
                                gf = category;
                            else
                                gf += "\n" + category;
                        }
                        break;
                    case "cc":
                        foreach (EmailAddress ccRecipient in msg.CcRecipients)
                        {
                            if (gf == "")
                                gf = ccRecipient.Address;
                            else
                                gf += "\n" + ccRecipient.Address;
                        }
                        break;
                    case "conversation index":
                        gf = (msg.ConversationIndex == null) ? "" : Convert.ToHexString(msg.ConversationIndex);
                        break;
                    case "conversation topic":
                        gf = (msg.ConversationTopic == null) ? "" : msg.ConversationTopic;
                        break;
                    case "created":
                        gf = Convert.ToString(msg.DateTimeCreated);
                        break;
                    case "defer until":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extDeferDef = new ExtendedPropertyDefinition((Int32)NamedProperties.DEFERUNTILDATE, MapiPropertyType.SystemTime);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extDeferDef)
                                {
                                    gf = prop.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "expires":
                        // Older servers get the word "Unsupported" here, not the "!!ERROR!!"
                        // marker.
                        if (service.RequestedServerVersion >= ExchangeVersion.Exchange2013)        // Only Exchange 2013 and later
                            gf = (msg.RetentionDate == null) ? "" : Convert.ToString(msg.RetentionDate);
                        else
                        {
                            mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                            gf = "Unsupported";
                        }
                        break;
                    case "flag status":
                        if (msg.Flag != null)
                        {
                            ItemFlagStatus fs = msg.Flag.FlagStatus;

                            if (fs == ItemFlagStatus.Complete)
                                gf = "Complete";
                            else if (fs == ItemFlagStatus.Flagged)
                                gf = "Flagged";
                            else if (fs == ItemFlagStatus.NotFlagged)
                                gf = "Not Flagged";
                            else
                                gf = "Undefined";
                        }
                        break;
                    case "flag icon":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "form name":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extFormNameDef = new ExtendedPropertyDefinition((Int32)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extFormNameDef)
                                {
                                    gf = prop.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "from":
                    case "from1":
                    case "from2":
                        gf = (msg.From == null) ? "" : msg.From.Address;
                        break;
                    case "header":
                        foreach (InternetMessageHeader header in msg.InternetMessageHeaders)
                        {
                            gf += header.Name + ": " + header.Value + "\r\n";
                        }
                        break;
                    case "html body":
                        if (msg.Body.BodyType == BodyType.HTML)
                            gf = msg.Body.Text;
                        break;
                    case "is marked as task":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "importance":
                        if (msg.Importance == Importance.High)
                            gf = "High";
                        else if (msg.Importance == Importance.Low)
                            gf = "Low";
                        else
                            gf = "Normal";
                        break;
                    case "mileage":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "message class":
                        gf = msg.ItemClass;
                        break;
                    case "modify":
                        gf = Convert.ToString(msg.LastModifiedTime);
                        break;
                    case "originator delivery requested":
                        gf = (msg.IsDeliveryReceiptRequested) ? "True" : "False";
                        break;
                    case "receipt requested":
                        gf = (msg.IsReadReceiptRequested) ? "True" : "False";
                        break;
                    case "received time":
                    case "received":        // so inconsistent... WTF, Microsoft...
                        DateTime receivedDt;

                        // TryGetProperty returns false instead of throwing when the received time
                        // is missing.
                        Boolean propExist = msg.TryGetProperty(ItemSchema.DateTimeReceived, out receivedDt);

                        if (propExist)
                            gf = receivedDt.ToString();
                        else
                            gf = "";
                        break;
                    case "remote status":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition extRemoteStatusDef = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (Int32)NamedProperties.REMOTESTATUS, MapiPropertyType.Long);
                            foreach (ExtendedProperty prop in msg.ExtendedProperties)
                            {
                                if (prop.PropertyDefinition == extRemoteStatusDef)
                                {
                                    // Values outside 0 to 4 fall through to "None" below.
                                    Int64 result = (Int64)prop.Value;

                                    switch (result)
                                    {
                                        case 0:
                                            gf = "None";
                                            break;
                                        case 1:
                                            gf = "Unmarked";
                                            break;
                                        case 2:
                                            gf = "Marked for Download";
                                            break;
                                        case 3:
                                            gf = "Marked for Copy";
                                            break;
                                        case 4:
                                            gf = "Marked for Delete";
                                            break;
                                        default:
                                            gf = "None";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    case "rtf body":
                        if (msg.Body.BodyType == BodyType.Text)
                            gf = msg.Body.Text;
                        break;
                    case "sensitivity":
                        switch (msg.Sensitivity)
                        {
                            case Sensitivity.Normal:
                                gf = "Normal";
                                break;
                            case Sensitivity.Personal:
                                gf = "Personal";
                                break;
                            case Sensitivity.Private:
                                gf = "Private";
                                break;
                            case Sensitivity.Confidential:
                                gf = "Confidential";
                                break;
                            default:
                                gf = "Normal";
                                break;
                        }
                        break;
                    case "sent on":
                    case "sent":
                        gf = Convert.ToString(msg.DateTimeSent);
                        break;
                    case "size":
                        gf = Convert.ToString(msg.Size);
                        break;
                    case "subject":
                        gf = (msg.Subject == null) ? "" : msg.Subject;
                        break;
                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        mailError.SetError("The " + field + " field is unsupported.", (Int32)ErrorCodes.ED_ERR_FIELD_UNSUPPORTED, "GetField");
                        gf = "!!ERROR!!";
                        break;
                    case "to":
                        foreach (EmailAddress toRecipient in msg.ToRecipients)
                        {
                            if (gf == "")
                                gf = toRecipient.Address;
                            else
                                gf += "\n" + toRecipient.Address;
                        }
                        break;
                    case "unread":
                        gf = (msg.IsRead) ? "True" : "False";
                        break;
                    case "voting response":
                        if (msg.VotingInformation != null)
                            gf = (msg.VotingInformation.VotingResponse == null) ? "" : msg.VotingInformation.VotingResponse;
                        break;
                    default:
                        mailError.SetError("Invalid field name specified", (Int32)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "GetField");
                        gf = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)            // We can ignore this... it's not really an error, more just a quirk about EWS API... have to pay close attention
            {
                gf = "";
            }
            catch (PropertyException)               // See above, this is just a quirk too
            {
                gf = "";
            }
            catch (Exception ex)
            {
                // Records the exception text with its Source and returns the marker, as in the
                // other overloads.
                mailError.SetError("Error getting field value: " + ex.Message, (Int32)ErrorCodes.ED_ERR_GENERAL_ERROR, ex.Source);
                return "!!ERROR!!";
            }

            return gf;
        }

        /// <summary>
        /// Deletes a mail message given the specified EWS ID.
        /// </summary>
        /// <param name="recID">
        /// A string that uniquely identifies the mail message to be deleted.
        /// </param>
        /// <param name="deleteMode">
        /// The delete mode for the operation.
        /// </param>
        /// <returns>
        /// TRUE if the mail message object was deleted successfully; otherwise, FALSE. 
        /// </returns>

        public Boolean DeleteByID(String recID, DeleteMode deleteMode)
        {
            // Starts false and becomes true only after Delete returns without throwing. Any
            // exception from Bind or Delete is recorded and returns false.
            Boolean dm = false;

            mailError.ClearError();

            try
            {
                // Bind fetches the item through the shared service in a server round trip. Errors
                // it throws, such as those for a malformed ID, land in the catch.
                EmailMessage msg = EmailMessage.Bind(service, new ItemId(recID));
                
                if (msg == null)
                    return true;               // deleted successfully if not found - it's not there to delete. i think
                else
                    msg.Delete(deleteMode);

                dm = true;
            }
            catch (Exception ex)
            {
                mailError.SetError("Error deleting specific email: " + ex.Message, (Int32)ErrorCodes.ED_ERR_GENERAL_ERROR, ex.Source);
                return false;
            }
            
            return dm;
        }

        /// <summary>
        /// Saves the contents of the mail message object to disk.
        /// </summary>
        /// <param name="msg">
        /// Pointer to the mail message object.
        /// </param>
        /// <param name="optParam">
        /// Optional parameters "DontSend" causes the save operation to not send the mail message after a successful save.
        /// </param>
        /// <returns>
        /// If the mail message object is successfully saved, the (unique) ID of the mail message is returned.  If an error occurs, "!!ERROR!!" is returned.
        /// </returns>

        public String Save(EmailMessage msg, String optParam)
        {
            // Stays "" if the message is sent but the Sent Items search finds no copy, so an empty
            // result means "sent but not located", which is distinct from "!!ERROR!!".
            String saved = "";

            mailError.ClearError();     // Clear any stored errors...

            try
            {
                Boolean sendMail = true;

                // An item that already exists on the server is replaced by a new copy from
                // AtomicCopy, so saving creates another item instead of updating the original. The
                // local variable then points at the copy, so any ID returned belongs to the copy,
                // which also carries a fresh SentMessageTag.
                if (msg.Id != null)
                {
                    msg = AtomicCopy(msg);
                }
                
                // Saving happens before the send decision, so the message is stored first even
                // when it is about to be sent.
                msg.Save();

                // Only "DontSend" or "Dont Send", in any letter case, suppresses sending; any
                // other text, including an empty string, sends. A null optParam passes the != ""
                // test and then fails both Equals tests, so it also sends.
                if (optParam != "")
                {
                    if (String.Equals(optParam, "DontSend", StringComparison.OrdinalIgnoreCase) || String.Equals(optParam, "Dont Send", StringComparison.OrdinalIgnoreCase))        // Don't Send option is false
                        sendMail = false;
                }

                if (sendMail)
                {
                    String sentMessageTag = "";
                    ExtendedPropertyDefinition extSentMsgTagDef = new ExtendedPropertyDefinition(new Guid(PSETID_SentMessage), "SentMessageTag", MapiPropertyType.String);

                    // Matches the tag by name only, not by property set, and keeps the last match
                    // if several properties share the name.
                    foreach (ExtendedProperty p in msg.ExtendedProperties)              // Get the Sent Mesage Tag
                    {
                        if (p.PropertyDefinition.Name == "SentMessageTag")
                            sentMessageTag = p.Value.ToString();
                    }

                    if (sentMessageTag == "")                   // Tag the message, so that we can find it in the Sent Items
                    {
                        // Builds a tag such as "SentMessage:-123456789" from a new Random. The
                        // number is a random signed Int32, so separate sends are very likely,
                        // though not certain, to get different tags.
                        sentMessageTag = "SentMessage:" + (new Random().Next(Int32.MinValue, Int32.MaxValue));
                        msg.SetExtendedProperty(extSentMsgTagDef, sentMessageTag);
                    }

                    // Sends the saved item and has the server keep a copy in Sent Items, which is
                    // the folder the search below looks in.
                    msg.SendAndSaveCopy();                      // Send and save a copy...

                    // The fixed 1.5 second pause gives the copy time to appear in Sent Items. If
                    // it arrives later, the search finds nothing and the method returns "".
                    Thread.Sleep(1500);                         // Wait for a bit...

                    // Asks for at most five matches and fetches only their IDs and the tag. The
                    // first result is taken.
                    ItemView sentItemsView = new ItemView(5);
                    SearchFilter smSearchFilter = new SearchFilter.IsEqualTo(extSentMsgTagDef, sentMessageTag);

                    sentItemsView.PropertySet = new PropertySet(BasePropertySet.IdOnly, extSentMsgTagDef);

                    FindItemsResults<Item> sentItemResults = service.FindItems(WellKnownFolderName.SentItems, smSearchFilter, sentItemsView);

                    if (sentItemResults != null && sentItemResults.Items.Count > 0)
                    {
                        EmailMessage savedMessage = sentItemResults.Items.First() as EmailMessage;
                        saved = savedMessage.Id.UniqueId;                                       // Return the ID of the message sent after being saved...
                    }
                }
                else
                    saved = msg.Id.UniqueId;                  // Return the ID of the message after we saved it...
            }
            catch (Exception ex)
            {
                // Every failure in this method uses ED_ERR_REQUEST_FAILED, unlike the general
                // error code used by the getters.
                mailError.SetError("Error saving the record: " + ex.Message, (Int32)ErrorCodes.ED_ERR_REQUEST_FAILED, ex.Source);
                return "!!ERROR!!";
            }

            return saved;
        }

        /// <summary>
        /// Saves the contents of the mail message object to disk in Internet (.EML) format.
        /// </summary>
        /// <param name="msg">
        /// Pointer to the mail message object.
        /// </param>
        /// <param name="filePath">
        /// Full path and file name to save file as.
        /// </param>
        /// <returns>
        /// TRUE if the mail message object is successfully saved; FALSE if not.
        /// </returns>
        
        public Boolean SaveAsEml(EmailMessage msg, String filePath)
        {
            mailError.ClearError();     // Clear any stored errors...

            // Compares the last four characters case-insensitively, so "Mail.EML" passes and
            // "mail.txt" is rejected before any server call, with an error recorded.
            if (filePath.Substring(filePath.Length - 4).ToLower() != ".eml")
            {
                mailError.SetError("Error saving the mail message: The file type must be a .EML file.", (Int32)ErrorCodes.ED_ERR_REQUEST_FAILED, "SaveAsEML");
                return false;
            }

            try
            {
                msg.Load(new PropertySet(ItemSchema.MimeContent));                          // We have to load the MimeContent - it's not normally loaded

                // The MIME bytes are the raw message as the server returned it and are written
                // without any conversion.
                MimeContent mc = msg.MimeContent;

                using FileStream fs = new FileStream(filePath, FileMode.Create);

                // FileMode.Create overwrites any existing file at that path.
                fs.Write(mc.Content, 0, mc.Content.Length);
                // The using declaration disposes the stream when the try block ends, after these
                // explicit Flush and Close calls.
                fs.Flush();
                fs.Close();
            }
            catch (Exception ex)
            {
                mailError.SetError("Error saving the mail message: " + ex.Message, (Int32)ErrorCodes.ED_ERR_GENERAL_ERROR, ex.Source);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a new custom field 
        /// </summary>
        /// <param name="msg">
        /// Pointer to a mail message object.
        /// </param>
        /// <param name="field">
        /// Name of the field to create (String type)
        /// </param>
        /// <param name="type">
        /// Type of Field (as String):
        ///  "currency", "date", "datetime", "duration", "keywords", "number", "percent",  "text", or "yesno"
        /// </param>
        /// <returns>
        /// TRUE if successfully created; FALSE if an error occurred.
        /// </returns>

        public Boolean CreateCustomField(EmailMessage msg, String field, String type)
        {
            // Does not clear the error object. True means only that a known type was given. An
            // unknown type returns false with ED_ERR_COMMAND_NOT_FOUND recorded.
            Boolean create = false;

            try
            {
                ExtendedPropertyDefinition extDefinition = null;

                switch (type.ToLower())             // Sets the type of field to set, can be changed to MapiPropType in the future...
                {
                    case "currency":
                        // Each type name selects a MAPI type: dates and keywords are stored as
                        // String, duration and number as Integer, percent as Double and yes/no as
                        // Boolean. SetCustomField and GetCustomField map the names the same way,
                        // and they must stay aligned so the definitions match.
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;
                    default:
                        mailError.SetError("Invalid custom field type specified", (Int32)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "CreateCustomField");
                        break;
                }

                if (extDefinition != null)              // Don't create anything if an invalid field type was specified
                {
                    // Writes a default so the property exists on the item: "" for String, false
                    // for Boolean and the int 0 for every other type. For example, "percent" gives
                    // a Double definition holding a boxed int 0. The (Object) cast lets the nested
                    // conditional mix bool and int.
                    msg.SetExtendedProperty(extDefinition, extDefinition.MapiType == MapiPropertyType.String ? "" : extDefinition.MapiType == MapiPropertyType.Boolean ? (Object)false : 0);
                    create = true;
                }
            }
            catch (Exception ex)
            {
                create = false;
                // Exceptions, such as those caused by a null type, reach the caller instead of
                // false.
                throw ex;
            }
            
            return create;
        }

        /// <summary>
        /// Set a value into a user-defined field of the mail message
        /// </summary>
        /// <param name="msg">
        /// Pointer to a mail message object.
        /// </param>
        /// <param name="field">
        /// Name of the field to retrieve (String type)
        /// </param>
        /// <param name="value">
        /// Value the user wishes to set the field to
        /// </param>
        /// <param name="type">
        /// Type of Field that is being retrieved:
        ///  "currency", "date", "datetime", "duration", "number", "percent",  "text", or "yesno"
        /// </param>
        /// <returns>
        /// TRUE if successfully created; FALSE if an error occurred.
        /// </returns>
        /// 

        public Boolean SetCustomField(EmailMessage mail, String field, String value, String type)
        {
            // Writes the value directly and does not need CreateCustomField to have run first.
            // Like CreateCustomField, it leaves the error object uncleared.
            Boolean setField = false;

            try
            {
                ExtendedPropertyDefinition extDefinition = null;

                switch (type.ToLower())             // Sets the type of field to set, can be changed to MapiPropType in the future...
                {
                    case "currency":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        // Convert.ToDecimal parses under the current culture. Text that does not
                        // parse throws a FormatException, which reaches the caller.
                        mail.SetExtendedProperty(extDefinition, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        // Dates are kept as the caller's text, without parsing, so any format
                        // comes back unchanged from GetCustomField.
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        mail.SetExtendedProperty(extDefinition, value);
                        break;
                    case "duration":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        // Convert.ToInt32 rejects "1.5" with a FormatException and values beyond
                        // the Int32 range with an OverflowException.
                        mail.SetExtendedProperty(extDefinition, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        mail.SetExtendedProperty(extDefinition, value);
                        break;
                    case "number":
                    case "integer":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        mail.SetExtendedProperty(extDefinition, Convert.ToInt32(value));
                        break;
                    case "percent":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        mail.SetExtendedProperty(extDefinition, Convert.ToDouble(value));
                        break;
                    case "text":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        mail.SetExtendedProperty(extDefinition, value);
                        break;
                    case "yesno":
                    case "boolean":
                        extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        // Convert.ToBoolean accepts only "true" or "false", in any letter case.
                        // "yes" throws a FormatException.
                        mail.SetExtendedProperty(extDefinition, Convert.ToBoolean(value));
                        break;
                    default:
                        // An unknown type records an error and returns false without throwing.
                        mailError.SetError("Invalid field type specified", (Int32)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "SetCustomField");
                        break;
                }

                if (extDefinition != null)
                    setField = true;
            }
            catch (Exception)
            {
                setField = false;
                // Conversion and EWS errors propagate to the caller, so setField is never returned
                // on this path.
                throw;
            }

            return setField;
        }

        /// <summary>
        /// Gets a value from a user-defined field of the mail message
        /// </summary>
        /// <param name="msg">
        /// Pointer to a mail message object.
        /// </param>
        /// <param name="field">
        /// Name of the field to retrieve (String type)
        /// </param>
        /// <param name="type">
        /// Type of Field that is being retrieved:
        ///  "currency", "date", "datetime", "duration", "number", "percent",  "text", or "yesno"
        /// </param>
        /// <returns>
        /// The custom field value of the field if successful; empty if not found; and "!!ERROR!!" if an error occurred.
        /// </returns>

        public String GetCustomField(EmailMessage mail, String field, String type)
        {
            // Starts as the error marker, but the catch rethrows. Callers therefore see the value,
            // "" when nothing is found, or an exception. The error object is not cleared here.
            String cf = "!!ERROR!!";

            try
            {
                Boolean found = false;
                MapiPropertyType mapiType;

                switch (type.ToLower())
                {
                    case "currency":
                        mapiType = MapiPropertyType.Currency;
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        mapiType = MapiPropertyType.String;
                        break;
                    case "duration":
                        mapiType = MapiPropertyType.Integer;
                        break;
                    case "keywords":
                        mapiType = MapiPropertyType.String;
                        break;
                    case "number":
                    case "integer":
                        mapiType = MapiPropertyType.Integer;
                        break;
                    case "percent":
                        mapiType = MapiPropertyType.Double;
                        break;
                    case "text":
                        mapiType = MapiPropertyType.String;
                        break;
                    case "yesno":
                    case "boolean":
                        mapiType = MapiPropertyType.Boolean;
                        break;
                    default:
                        // Unknown types fall back to String instead of being rejected, unlike in
                        // the two setters.
                        mapiType = MapiPropertyType.String;
                        break;
                }

                // Must use the same set, name and type as the setters for the server to return the
                // property.
                ExtendedPropertyDefinition extDefinition = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, mapiType);

                // Set the property set based on the property definition created
                mail.Load(new PropertySet(BasePropertySet.IdOnly, extDefinition));

                // Matches by name alone, ignoring case, and keeps the last match. Load needs the
                // item to exist on the server already, so a new unsaved message cannot be read
                // this way.
                foreach (ExtendedProperty p in mail.ExtendedProperties)
                {
                    String pname = p.PropertyDefinition.Name;

                    if (pname != null && pname.ToLower() == field.ToLower())
                    {
                        // Convert.ToString formats under the current culture, so a percent of 0.5
                        // may read "0.5" or "0,5" depending on machine settings.
                        cf = Convert.ToString(p.Value);
                        found = true;
                    }
                }

                if (!found)
                    cf = "";
            }
            catch (Exception)
            {
                cf = "!!ERROR!!";
                throw;
            }

            return cf;
        }
        
        /// <summary>
        /// Gets an atomic copy of the email message (does not contain other item objects, such as attachments, etc.)
        /// </summary>
        /// <param name="msg">
        /// Pointer to a mail message object.
        /// </param>
        /// <returns>
        /// Returns an EmailMessage object that is a copy of the email message passed in, but is an entirely new object.
        /// </returns>

        public EmailMessage AtomicCopy(EmailMessage msg)
        {
            // Builds a new unsaved message on the shared service from selected properties of msg.
            // Attachments, the Id and server-set dates are not assigned, so saving the copy
            // creates a separate item.
            EmailMessage newMessage = new EmailMessage(service);

            newMessage.ArchiveTag = msg.ArchiveTag;
            newMessage.Body = msg.Body;
            newMessage.Categories = msg.Categories;
            newMessage.Culture = msg.Culture;
            newMessage.Flag = msg.Flag;
            newMessage.Importance = msg.Importance;
            newMessage.ItemClass = msg.ItemClass;
            newMessage.PolicyTag = msg.PolicyTag;
            newMessage.Sensitivity = msg.Sensitivity;
            newMessage.Subject = msg.Subject;

            newMessage.From = msg.From;
            newMessage.IsAssociated = msg.IsAssociated;
            newMessage.IsDeliveryReceiptRequested = msg.IsDeliveryReceiptRequested;
            newMessage.IsRead = msg.IsRead;
            newMessage.IsReadReceiptRequested = msg.IsReadReceiptRequested;
            newMessage.References = msg.References;
            newMessage.Sender = msg.Sender;

            foreach (EmailAddress recipient in msg.ToRecipients)
            {
                if (!newMessage.ToRecipients.Contains(recipient))
                    newMessage.ToRecipients.Add(recipient);
            }

            foreach (EmailAddress recipient in msg.CcRecipients)
            {
                if (!newMessage.ToRecipients.Contains(recipient))
                    newMessage.CcRecipients.Add(recipient);
            }

            foreach (EmailAddress recipient in msg.BccRecipients)
            {
                if (!newMessage.ToRecipients.Contains(recipient))
                    newMessage.BccRecipients.Add(recipient);
            }

            foreach (ExtendedProperty extProp in msg.ExtendedProperties)
            {
                // Every extended property loaded on the source is copied with its original
                // definition, including custom fields and any earlier tag. Properties that were
                // never loaded are not visible here.
                newMessage.SetExtendedProperty(extProp.PropertyDefinition, extProp.Value);
            }

            // Reset the "Sent Message Tag" - we need to set it as unique each time we send a message, otherwise we are stuck finding an old one that won't work

            ExtendedPropertyDefinition extSentMsgTagDef = new ExtendedPropertyDefinition(new Guid(PSETID_SentMessage), "SentMessageTag", MapiPropertyType.String);
            // Set after the copy loop so it overwrites any tag copied from the source. The tag
            // uses the same "SentMessage:" plus random Int32 format that Save generates.
            newMessage.SetExtendedProperty(extSentMsgTagDef, "SentMessage:" + (new Random().Next(Int32.MinValue, Int32.MaxValue)));

            return newMessage;
        }
    }
}
