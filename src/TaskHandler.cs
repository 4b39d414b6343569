/*
 * Reads and writes fields on Exchange Web Services Task items by readable field names, mapping
 * each name either to a typed Task property or to an extended MAPI property identified by a
 * property-set GUID plus a numeric id or a string name. Callers pass a Task, a field name matched
 * case-insensitively and, for writes, a string value; SetField and GetField convert between
 * strings and typed values, while the custom-field methods keep caller-named properties in one
 * separate property set. Failures that are not exceptions are recorded in the shared EDError
 * instance and signalled by false or the "!!ERROR!!" string, so callers read GetLastError after
 * such a result. Setters change only the in-memory Task until Save sends it to the server, and
 * DeleteByID needs ExchService assigned first.
 */
using System;
using System.Collections.Generic;


using Microsoft.Exchange.WebServices.Data;

namespace LandaLio
{


    /// <summary>
    /// An instance is not tied to one task: every task method takes the Task as an argument, and
    /// only the service reference and the error recorder are kept between calls.
    /// </summary>
    public class TaskHandler
    {
        /// <summary>
        /// Read only by DeleteByID to bind an item by id; it stays null until the ExchService
        /// setter runs, so assign ExchService before calling DeleteByID.
        /// </summary>
        ExchangeService service = null;
        /// <summary>
        /// Receives SetError calls from the methods below whenever they report a failure through a
        /// return value; GetLastError and ErrorObj read it back.
        /// </summary>
        EDError taskError = null;
        /// <summary>
        /// Property-set GUIDs in registry format, parsed with new Guid at each use; a named
        /// extended property is located by its set plus an id or a name, so get and set must build
        /// the same definition for a value to round-trip.
        /// </summary>
        static string PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        static string PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        static string PSETID_Task = "{00062003-0000-0000-C000-000000000046}";
        /// <summary>
        /// Set used for every caller-named field in CreateCustomField, SetCustomField and
        /// GetCustomField.
        /// </summary>
        static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Creating the recorder here means GetLastError and ErrorObj never dereference a null
        /// field, even before any call has failed.
        /// </summary>
        public TaskHandler()
        {
            taskError = new EDError();
        }

        /// <summary>
        /// Meant to be read after SetField returns false, GetField returns "!!ERROR!!", or a
        /// custom-field method returns false.
        /// </summary>
        public string GetLastError()
        {
            return taskError.GetError();
        }

        /// <summary>
        /// Write-only; this class never exposes the service it was given.
        /// </summary>
        public ExchangeService ExchService
        {
            set { service = value; }
        }

        public EDError ErrorObj
        {
            get { return taskError; }
        }

        /// <summary>
        /// Applies one string value to the named field of the in-memory task and returns true when
        /// the field was recognised and written. It returns false with an error recorded for the
        /// read-only owner, for unsupported or unknown names and for an unrecognised status, but a
        /// value that fails conversion, such as "abc" for "% complete", throws FormatException out
        /// of the method instead of returning false.
        /// </summary>
        public bool SetField(Task theTask, string field, string value)
        {
            bool returnVal = true;
            try
            {
                // Lowercasing makes "Due Date" and "due date" the same key; a null field name
                // throws NullReferenceException, which the catch passes on.
                switch (field.ToLower())
                {
                    case "% complete":
                        theTask.PercentComplete = Convert.ToDouble(value);
                        break;

                    case "actual work":
                        // Convert.ToInt32 accepts only whole numbers, so "90" works while "1.5"
                        // throws FormatException.
                        theTask.ActualWork = Convert.ToInt32(value);
                        break;

                    case "billing information":
                        // Written into the common property set under the BILLINGINFORMATION id;
                        // GetField builds the same definition to find the value again.
                        ExtendedPropertyDefinition bi = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (int)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                        theTask.SetExtendedProperty(bi, value);
                        break;

                    case "body":
                        theTask.Body = value;
                        break;

                    case "categories":
                        // Adds rather than replaces: setting "A" then "B" leaves both, and the
                        // Contains check skips a second "A"; nothing here removes an entry.
                        if (!theTask.Categories.Contains(value))
                            theTask.Categories.Add(value);
                        break;

                    case "company":
                        if (!theTask.Companies.Contains(value))
                            theTask.Companies.Add(value);
                        break;

                    // "True" marks the task completed; "False" derives a status from the
                    // percentage instead, e.g. PercentComplete 40 gives InProgress while 0 or an
                    // unavailable percentage gives NotStarted. Convert.ToBoolean accepts only true
                    // or false in any case, so "yes" throws.
                    case "complete":
                        if (Convert.ToBoolean(value))
                            theTask.Status = TaskStatus.Completed;
                        else
                        {
                            double percent = 0;
                            // TryGetProperty returns false rather than throwing when the
                            // percentage is not available on this instance, which is why that path
                            // also falls back to NotStarted.
                            if (theTask.TryGetProperty<double>(TaskSchema.PercentComplete, out percent))
                            {
                                if (percent > 0)
                                    theTask.Status = TaskStatus.InProgress;
                                else
                                    theTask.Status = TaskStatus.NotStarted;
                            }
                            else
                                theTask.Status = TaskStatus.NotStarted;
                        }
                        break;

                    case "contacts":
                        if (!theTask.Contacts.Contains(value))
                            theTask.Contacts.Add(value);
                        break;

                    case "date completed":
                        // An empty string clears the date; any other text goes through
                        // Convert.ToDateTime using the current culture.
                        if (value == "")
                            theTask.CompleteDate = null;
                        else
                            theTask.CompleteDate = Convert.ToDateTime(value);
                        break;

                    case "due date":
                        if (value == "")
                            theTask.DueDate = null;
                        else
                            theTask.DueDate = Convert.ToDateTime(value);
                        break;

                    case "form name":
                        // This definition has only a numeric id and no property-set GUID; GetField
                        // constructs it the same way for reading.
                        ExtendedPropertyDefinition fn = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                        theTask.SetExtendedProperty(fn, value);
                        break;

                    case "importance":
                        // Accepts the full word or its first letter in any case; any other value
                        // leaves importance as it was and the method still returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                theTask.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                theTask.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                theTask.Importance = Importance.Low;
                                break;
                        }
                        break;

                    case "message class":
                        ExtendedPropertyDefinition mc = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                        theTask.SetExtendedProperty(mc, value);
                        break;

                    case "mileage":
                        theTask.Mileage = value;
                        break;

                    case "owner":
                        // Writing is refused with BadPropertyValue, while GetField still returns
                        // the owner.
                        taskError.SetError("The " + field + " field is read only.", TaskErrors.BadPropertyValue, "SetField");
                        returnVal = false;
                        break;

                    case "reminder":
                        theTask.IsReminderSet = Convert.ToBoolean(value);
                        break;

                    case "reminder override default":
                        // These names are recognised and rejected with
                        // UnsupportedPropertyDefinition, so the caller can tell them apart from an
                        // unknown name, which gets InvalidPropertyName.
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "SetField");
                        returnVal = false;
                        break;

                    case "reminder sound":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "SetField");
                        returnVal = false;
                        break;

                    case "reminder sound file":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "SetField");
                        returnVal = false;
                        break;

                    case "reminder time":
                        // Unlike the due and completion dates, there is no empty-string branch, so
                        // "" throws FormatException here.
                        theTask.ReminderDueBy = Convert.ToDateTime(value);
                        break;

                    case "role":
                        // Stored as a Long in the task property set under id 0x8127; the text must
                        // parse as Int32, so "2" works and "two" throws.
                        ExtendedPropertyDefinition ro = new ExtendedPropertyDefinition(new Guid(PSETID_Task), 0x8127, MapiPropertyType.Long);
                        theTask.SetExtendedProperty(ro, Convert.ToInt32(value));
                        break;

                    case "schedule + priority":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "SetField");
                        returnVal = false;
                        break;

                    case "sensitivity":
                        // An unrecognised value falls back to Normal, unlike importance, which
                        // leaves the old value in place.
                        switch (value.ToLower())
                        {
                            case "confidential":
                                theTask.Sensitivity = Sensitivity.Confidential;
                                break;
                            case "normal":
                                theTask.Sensitivity = Sensitivity.Normal;
                                break;
                            case "personal":
                                theTask.Sensitivity = Sensitivity.Personal;
                                break;
                            case "private":
                                theTask.Sensitivity = Sensitivity.Private;
                                break;
                            default:
                                theTask.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                        break;
                    
                    case "start date":
                        // An empty string therefore throws FormatException here rather than
                        // clearing the date.
                        theTask.StartDate = Convert.ToDateTime(value); // For some reason StartDate won't accept nil dates
                        break;

                    case "status":
                        // Only the local copy of value is lowercased; the names must match with
                        // their spaces, so "In Progress" works while "inprogress" fails with
                        // InvalidArgsPassed.
                        value = value.ToLower();
                        if (value == "completed")
                            theTask.Status = TaskStatus.Completed;
                        else if (value == "deferred")
                            theTask.Status = TaskStatus.Deferred;
                        else if (value == "in progress")
                            theTask.Status = TaskStatus.InProgress;
                        else if (value == "not started")
                            theTask.Status = TaskStatus.NotStarted;
                        else if (value == "waiting on others")
                            theTask.Status = TaskStatus.WaitingOnOthers;
                        else
                        {
                            taskError.SetError("Invalid field value passed.", TaskErrors.InvalidArgsPassed, "SetField");
                            returnVal = false;
                        }
                        break;

                    case "subject":
                        theTask.Subject = value;
                        break;

                    case "team task":
                        // Stored as a Boolean in the task property set under id 0x8103; the text
                        // must be true or false.
                        ExtendedPropertyDefinition tt = new ExtendedPropertyDefinition(new Guid(PSETID_Task), 0x8103, MapiPropertyType.Boolean);
                        theTask.SetExtendedProperty(tt, Convert.ToBoolean(value));
                        break;

                    case "total work":
                        theTask.TotalWork = Convert.ToInt32(value);
                        break;

                    default:
                        // Any name not listed above ends up here, returning false with
                        // InvalidPropertyName recorded.
                        taskError.SetError("No field found with the name " + field, TaskErrors.InvalidPropertyName, "SetField");
                        returnVal = false;
                        break;
                } // End of Switch
            }
            catch (Exception ex)
            {
                // Exceptions are not turned into a false result: conversion and API errors reach
                // the caller.
                returnVal = false;
                throw ex;
            }
            return returnVal;
        } // End of SetField

        /// <summary>
        /// Returns the field as text, using the same names as SetField. Absent optional values come
        /// back as "", unsupported or unknown names as "!!ERROR!!" with the error recorded, and a
        /// property that is not loaded also gives "" through the catch blocks below, so "" does not
        /// distinguish unset from unavailable.
        /// </summary>
        public string GetField(Task theTask, string field)
        {
            string returnVal = "";
            try
            {
                switch (field.ToLower())
                {
                    case "% complete":
                        // Formatted with the current culture, so 0.5 may come back as "0.5" or
                        // "0,5".
                        returnVal = theTask.PercentComplete.ToString();
                        break;

                    case "actual work":
                        // The HasValue check turns a missing value into ""; a value of 120 comes
                        // back as "120".
                        returnVal = theTask.ActualWork.HasValue ? theTask.ActualWork.ToString() : "";
                        break;

                    case "billing information":
                        // Scans only the extended properties already present on the task for the
                        // definition SetField uses; this method does not load them, so when none
                        // matches returnVal stays "".
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition bi = new ExtendedPropertyDefinition(new Guid(PSETID_Common), (int)NamedProperties.BILLINGINFORMATION, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in theTask.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == bi)
                                {
                                    returnVal = exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "body":
                        returnVal = theTask.Body != null ? theTask.Body.Text : "";
                        break;

                    case "categories":
                        // Joins entries with a newline: categories "A" and "B" give "A\nB", and an
                        // empty collection gives "".
                        foreach (string category in theTask.Categories)
                        {
                            if (returnVal == "")
                                returnVal = category;
                            else
                                returnVal += "\n" + category;
                        }
                        break;

                    case "company":
                        foreach (string company in theTask.Companies)
                        {
                            if (returnVal == "")
                                returnVal = company;
                            else
                                returnVal += "\n" + company;
                        }
                        break;

                    case "complete":
                        // Reports IsComplete from the task, not a comparison of Status.
                        if (theTask.IsComplete)
                            returnVal = "True";
                        else
                            returnVal = "False";
                        break;

                    case "contacts":
                        foreach (string contact in theTask.Contacts)
                        {
                            if (returnVal == "")
                                returnVal = contact;
                            else
                                returnVal += "\n" + contact;
                        }
                        break;

                    case "date completed":
                        // The date is formatted with the current culture, so it parses back
                        // through SetField's Convert.ToDateTime reliably only under the same
                        // culture.
                        returnVal = theTask.CompleteDate.HasValue ? theTask.CompleteDate.ToString() : "";
                        break;

                    case "due date":
                        returnVal = theTask.DueDate.HasValue ? theTask.DueDate.ToString() : "";
                        break;

                    case "form name":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition fn = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in theTask.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == fn)
                                {
                                    returnVal = exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "importance":
                        // Any importance other than High or Low is reported as "Normal".
                        if (theTask.Importance == Importance.High)
                            returnVal = "High";
                        else if (theTask.Importance == Importance.Low)
                            returnVal = "Low";
                        else
                            returnVal = "Normal";
                        break;

                    case "message class":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition mc = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in theTask.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == mc)
                                {
                                    returnVal = exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "mileage":
                        // A null mileage comes back as "" rather than null.
                        returnVal = theTask.Mileage != null ? theTask.Mileage : "";
                        break;

                    case "owner":
                        // Readable here even though SetField refuses to write it.
                        returnVal = theTask.Owner != null ? theTask.Owner : "";
                        break;

                    case "reminder":
                        returnVal = theTask.IsReminderSet ? "True" : "False";
                        break;

                    case "reminder override default":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "GetField");
                        // The "!!ERROR!!" marker tells the caller to read GetLastError; it is
                        // distinct from "", which means no value.
                        returnVal = "!!ERROR!!";
                        break;

                    case "reminder sound":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "reminder sound file":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "reminder time":
                        // No HasValue check is made here, so the text is whatever ReminderDueBy's
                        // ToString produces.
                        returnVal = theTask.ReminderDueBy.ToString();                        
                        break;

                    case "role":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition ro = new ExtendedPropertyDefinition(new Guid(PSETID_Task), 0x8127, MapiPropertyType.Long);
                            foreach (ExtendedProperty exProp in theTask.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == ro)
                                {
                                    returnVal = exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "schedule + priority":
                        taskError.SetError("The " + field + " field is unsupported.", TaskErrors.UnsupportedPropertyDefinition, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "sensitivity":
                        // Any sensitivity other than the three named ones is reported as "Normal".
                        if (theTask.Sensitivity == Sensitivity.Confidential)
                            returnVal = "Confidential";
                        else if (theTask.Sensitivity == Sensitivity.Personal)
                            returnVal = "Personal";
                        else if (theTask.Sensitivity == Sensitivity.Private)
                            returnVal = "Private";
                        else
                            returnVal = "Normal";
                        break;

                    case "start date":
                        returnVal = theTask.StartDate.HasValue ? theTask.StartDate.ToString() : "";
                        break;

                    case "status":
                        // A status outside these five leaves returnVal as "".
                        if (theTask.Status == TaskStatus.Completed)
                            returnVal = "Completed";
                        else if(theTask.Status == TaskStatus.Deferred)
                            returnVal = "Deferred";
                        else if(theTask.Status == TaskStatus.InProgress)
                            returnVal = "In Progress";
                        else if(theTask.Status == TaskStatus.NotStarted)
                            returnVal = "Not Started";
                        else if(theTask.Status == TaskStatus.WaitingOnOthers)
                            returnVal = "Waiting On Others";
                        break;

                    case "subject":
                        returnVal = theTask.Subject != null ? theTask.Subject : "";
                        break;

                    case "team task":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition tt = new ExtendedPropertyDefinition(new Guid(PSETID_Task), 0x8103, MapiPropertyType.Boolean);
                            foreach (ExtendedProperty exProp in theTask.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == tt)
                                {
                                    returnVal = exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "total work":
                        returnVal = theTask.TotalWork.HasValue ? theTask.TotalWork.ToString() : "";
                        break;

                    default:
                        // Unknown names return "!!ERROR!!" with InvalidPropertyName recorded.
                        taskError.SetError("No field found with the name " + field, TaskErrors.InvalidPropertyName, "GetField");
                        returnVal = "!!ERROR!!";
                        break;
                } // End of Switch

            } // End of Try
            catch (KeyNotFoundException) // Is thrown when a non existent extended property is requested
            {
                // These two catches come before the general one, so only these exception types
                // become ""; everything else propagates.
                returnVal = "";
            }
            catch (PropertyException) // Is thrown when a non existent extended property is requested
            {
                returnVal = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnVal;
        } // End of GetField(string)

        /// <summary>
        /// Binds the item by id through the stored service, deletes it with the given mode and
        /// returns true; errors from binding or deleting propagate as exceptions rather than a
        /// false result.
        /// </summary>
        public bool DeleteByID(string recID, DeleteMode deleteMode)
        {
            bool returnVal = false;
            try
            {
                // Bind fetches the item from the server, costing one round trip before the delete
                // request.
                Task task = Microsoft.Exchange.WebServices.Data.Task.Bind(service, new ItemId(recID));
                if (task == null)
                    return true;
                else
                    task.Delete(deleteMode);
                returnVal = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnVal;
        } // End of DeleteByID()

        /// <summary>
        /// Updates an item that already has an Id and creates it otherwise; either way it returns
        /// the item's UniqueId, which is available after Save for a new item.
        /// </summary>
        public string Save(Task theTask, string optParam)
        {
            string returnVal = "";
            try
            {
                if (theTask.Id != null)
                    theTask.Update(ConflictResolutionMode.AlwaysOverwrite);
                else
                    theTask.Save();
                // Reading Id after the branch works for new items because Save fills it in.
                returnVal = theTask.Id.UniqueId;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnVal;
        } // End of Save


        /// <summary>
        /// Adds a caller-named property to the custom set with a default value chosen by type and
        /// returns true; an unrecognised type records InvalidArgsPassed and returns false without
        /// touching the task. The type fixes the MAPI type, and date, time and datetime are stored
        /// as strings, so SetCustomField and GetCustomField should be given a type that maps the
        /// same way.
        /// </summary>
        public bool CreateCustomField(Task theTask, string field, string type)
        {
            bool returnVal = false;
            try
            {
                ExtendedPropertyDefinition epd = null;
                // The type is lowercased before matching; a null type throws
                // NullReferenceException.
                switch (type.ToLower())
                {
                    case "currency":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Currency);
                        break;

                    case "date":
                    case "time":
                    case "datetime":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.String);
                        break;

                    case "duration":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Integer);
                        break;

                    case "keywords":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.String);
                        break;

                    case "number":
                    case "integer":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Integer);
                        break;

                    case "percent":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Double);
                        break;

                    case "text":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.String);
                        break;

                    case "yesno":
                    case "boolean":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Boolean);
                        break;

                    default:
                        taskError.SetError("Invalid Custom Field type specified",
                                        TaskErrors.InvalidArgsPassed,
                                        "CreateCustomField");
                        break;
                } // End Switch

                // The default depends on the MAPI type: String gets "", Boolean gets false, and
                // every other type gets the integer 0, e.g. "percent" gets 0 on a Double property.
                if (epd != null)
                {
                    // By setting the field, we create it.
                    theTask.SetExtendedProperty(epd, epd.MapiType == MapiPropertyType.String ? "" : epd.MapiType == MapiPropertyType.Boolean ? (object)false : 0);
                    returnVal = true;
                }
            } // End Try
            catch (Exception ex)
            {
                returnVal = false;
                throw ex;
            }
            return returnVal;
        } // End CreateCustomField

        /// <summary>
        /// Converts the text to the .NET type matching the custom field's type and writes it,
        /// returning true when the type was recognised; because setting creates the property,
        /// CreateCustomField need not be called first. Conversion errors propagate.
        /// </summary>
        public bool SetCustomField(Task theTask, string field, string value, string type)
        {
            bool returnVal = false;
            try
            {
                ExtendedPropertyDefinition epd = null;
                switch (type.ToLower())
                {
                    case "currency":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Currency);
                        // Convert.ToDecimal parses with the current culture, so "12.50" is read
                        // according to the machine's decimal separator.
                        theTask.SetExtendedProperty(epd, Convert.ToDecimal(value));
                        break;

                    case "date":
                    case "time":
                    case "datetime":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.String);
                        // Date and time kinds keep the raw text without parsing, so any string is
                        // accepted and GetCustomField returns it unchanged.
                        theTask.SetExtendedProperty(epd, value);
                        break;

                    case "duration":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Integer);
                        theTask.SetExtendedProperty(epd, Convert.ToInt32(value));
                        break;

                    case "keywords":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.String);
                        theTask.SetExtendedProperty(epd, value);
                        break;

                    case "number":
                    case "integer":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Integer);
                        theTask.SetExtendedProperty(epd, Convert.ToInt32(value));
                        break;

                    case "percent":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Double);
                        theTask.SetExtendedProperty(epd, Convert.ToDouble(value));
                        break;

                    case "text":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.String);
                        theTask.SetExtendedProperty(epd, value);
                        break;

                    case "yesno":
                    case "boolean":
                        epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                            field, MapiPropertyType.Boolean);
                        theTask.SetExtendedProperty(epd, Convert.ToBoolean(value));
                        break;
                    default:
                        // No definition is built here, so epd stays null and the method returns
                        // false.
                        taskError.SetError("Invalid field type specified", TaskErrors.InvalidArgsPassed, "SetCustomField");
                        break;
                } // End Switch

                // epd is non-null exactly when one of the type cases matched.
                if (epd != null)
                    returnVal = true;
            } // End Try
            catch (Exception)
            {
                returnVal = false;
                throw;
            }
            return returnVal;
        } // End of SetCustomField

        /// <summary>
        /// Loads one custom property from the server into the task and returns its value as text,
        /// "" when the task has no such property, or passes on any exception. Unlike the other
        /// custom-field methods, an unknown type does not fail but is looked up as String.
        /// </summary>
        public string GetCustomField(Task theTask, string field, string type)
        {
            string returnVal = "!!ERROR!!";
            try
            {
                bool fFound = false;
                MapiPropertyType selType;

                switch (type.ToLower())
                {
                    case "currency":
                        selType = MapiPropertyType.Currency;
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        selType = MapiPropertyType.String;
                        break;
                    case "duration":
                        selType = MapiPropertyType.Integer;
                        break;
                    case "keywords":
                        selType = MapiPropertyType.String;
                        break;
                    case "number":
                    case "integer":
                        selType = MapiPropertyType.Integer;
                        break;
                    case "percent":
                        selType = MapiPropertyType.Double;
                        break;
                    case "text":
                        selType = MapiPropertyType.String;
                        break;
                    case "yesno":
                    case "boolean":
                        selType = MapiPropertyType.Boolean;
                        break;
                    default:
                        selType = MapiPropertyType.String;
                        break;
                }
                ExtendedPropertyDefinition epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom),
                                                    field, selType);
                // Requests only the item id and this one property from the server, so afterwards
                // ExtendedProperties holds what the server returned for this definition.
                theTask.Load(new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { epd }));

                // Matches by name only, case-insensitively, ignoring set and type; properties with
                // no name, such as those defined by numeric id, are skipped by the null check, and
                // if several names match, the last one wins.
                foreach (ExtendedProperty extProp in theTask.ExtendedProperties)
                {
                    string s = extProp.PropertyDefinition.Name;
                    if (s != null && s.ToLower() == field.ToLower())
                    {
                        returnVal = Convert.ToString(extProp.Value);
                        fFound = true;
                    }
                }
                // No matching property yields "" rather than the "!!ERROR!!" the method starts
                // with.
                if (!fFound)
                    returnVal = "";
            }
            catch (Exception)
            {
                // The error marker is assigned, but the rethrow means callers receive the
                // exception instead of a return value.
                returnVal = "!!ERROR!!";
                throw;
            }
            return returnVal;
        } // End of GetCustomField
    }
}
