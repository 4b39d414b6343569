/*
 * Reads and writes fields of note items held as EmailMessage objects through the Exchange Web
 * Services managed API. Lower-cased field names map to standard item properties or to integer
 * extended properties in the PSETID_Note set, and custom fields map to string-named extended
 * properties in the PSETID_Custom set. DeleteByID is the only method that uses the service, so
 * ExchService must be assigned before calling it; every other method acts on a note the caller
 * supplies. GetField only scans extended properties already present on the item, so
 * LoadExtendedProps, SetField or SetDefaultNoteProperties must have put them there first. Unknown
 * names and types are reported through noteError, while most exceptions are rethrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio
{
    public class NotesHandler
    {
        /// <summary>
        /// Used only by DeleteByID to bind an item. It stays null until ExchService is assigned,
        /// and there is no getter.
        /// </summary>
        private ExchangeService service;

        /// <summary>
        /// Created once in the constructor and shared by every method, so errors from all of them
        /// go through the same object that GetLastError and ErrorObj expose.
        /// </summary>
        private EDError noteError;
        public NotesHandler()
        {
            noteError = new EDError();
        }
        /// <summary>
        /// No method here touches noteError on success, so callers should check for a false or
        /// "!!ERROR!!" result before relying on this text.
        /// </summary>
        public string GetLastError()
        {
            return noteError.GetError();
        }
        /// <summary>
        /// Write-only. It must be assigned before DeleteByID, which passes it to EmailMessage.Bind.
        /// </summary>
        public ExchangeService ExchService
        {
            set
            {
                service = value;
            }
        }
        public EDError ErrorObj
        {
            get { return noteError; }
        }
        /// <summary>
        /// Sets one field from a string, matching the field name case-insensitively. It returns
        /// false with noteError set for unknown or read-only fields, and lets conversion and
        /// service exceptions escape. A null field throws NullReferenceException from ToLower.
        /// </summary>
        public bool SetField(EmailMessage note, string field, string value)
        {
            bool result = true;
            try
            {
                switch (field.ToLower())
                {
                    case "body":
                        // Assigning the string replaces the whole body and then forces the type to
                        // plain text. Setting "body format" must therefore come after "body", or
                        // it is overwritten.
                        note.Body = value;
                        note.Body.BodyType = BodyType.Text;
                        break;
                    case "body format":
                        // Both "html" and "rich text" map to HTML. Any other value, including
                        // "Plain Text" as returned by GetField, becomes plain text.
                        if (value.ToLower() == "html" || value.ToLower() == "rich text")
                        {
                            note.Body.BodyType = BodyType.HTML;
                        }
                        else //if the value doesn't equal HTML or RTF then default to plain text
                        {
                            note.Body.BodyType = BodyType.Text;
                        }
                        break;
                    case "categories":
                        // Adds one category per call, so repeated calls accumulate. Nothing
                        // removes existing entries or stops a duplicate.
                        note.Categories.Add(value);
                        break;
                    case "created":
                        // GetField can read "created" and "modify", but setting either reports
                        // ED_ERR_FIELD_READ_ONLY and returns false without touching the note.
                        noteError.SetError("The " + field + " field is read only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        result = false;
                        break;
                    case "form name":
                        //FORM NAME 
                        ExtendedPropertyDefinition formName = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                        note.SetExtendedProperty(formName, value);
                        break;
                    case "html body":
                        // Same as "body" except that the text is marked as HTML.
                        note.Body = value;
                        note.Body.BodyType = BodyType.HTML;
                        break;
                    case "importance":
                        // Accepts full names or single letters. Any other value matches no case,
                        // leaves Importance unchanged and still returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                note.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                note.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                note.Importance = Importance.Low;
                                break;

                        }
                        break;
                    case "message class":
                        // Stored as given. SetDefaultNoteProperties assigns a fixed class to the
                        // same property, so a later "message class" call overrides it.
                        note.ItemClass = value;
                        break;
                    case "modify":
                        noteError.SetError("The " + field + " field is read only.", (int)ErrorCodes.ED_ERR_FIELD_READ_ONLY, "SetField");
                        result = false;
                        break;
                    case "subject":
                        note.Subject = value;
                        break;
                    case "color":
                    case "colour":
                        // Five color names map to 0 through 4, and anything else is parsed as an
                        // integer. So "3" equals "yellow", while a word such as "red" makes
                        // Convert.ToInt32 throw FormatException, which the catch rethrows.
                        int colorValue = 0;
                        switch (value.ToLower())
                        {
                            case "blue":
                                colorValue = 0;
                                break;
                            case "green":
                                colorValue = 1;
                                break;
                            case "pink":
                                colorValue = 2;
                                break;
                            case "yellow":
                                colorValue = 3;
                                break;
                            case "white":
                                colorValue = 4;
                                break;
                            default:
                                colorValue = Convert.ToInt32(value);
                                break;
                        }
                        // The color goes into integer property 0x8B00 of the PSETID_Note set, and
                        // width, height, left and top use 0x8B02 to 0x8B05. GetField,
                        // LoadExtendedProps and SetDefaultNoteProperties must build identical
                        // definitions to reach the same values.
                        ExtendedPropertyDefinition colorProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B00, MapiPropertyType.Integer);
                        note.SetExtendedProperty(colorProp, colorValue);
                        break;
                    case "width":
                        ExtendedPropertyDefinition widthProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B02, MapiPropertyType.Integer);
                        // Convert.ToInt32 throws FormatException on non-numeric text and
                        // OverflowException beyond the Int32 range, and a null value becomes 0.
                        note.SetExtendedProperty(widthProp, Convert.ToInt32(value));
                        break;
                    case "height":
                        ExtendedPropertyDefinition heightProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B03, MapiPropertyType.Integer);
                        note.SetExtendedProperty(heightProp, Convert.ToInt32(value));
                        break;
                    case "left":
                        ExtendedPropertyDefinition leftProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B04, MapiPropertyType.Integer);
                        note.SetExtendedProperty(leftProp, Convert.ToInt32(value));
                        break;
                    case "top":
                        ExtendedPropertyDefinition topProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B05, MapiPropertyType.Integer);
                        note.SetExtendedProperty(topProp, Convert.ToInt32(value));
                        break;
                    default:
                        // Unknown names report ED_ERR_FIELD_DOES_NOT_EXIST and return false. This
                        // includes "rtf body", which only GetField accepts.
                        noteError.SetError("No field found with the name " + field, (int)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "SetField");
                        result = false;
                        break;
                }


            }
            catch (Exception ex)
            {
                // The exception propagates to the caller, so a false return only ever comes from
                // the reported error cases above.
                result = false;
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Returns one field as a string. The result is empty when the property is absent or
        /// unreadable, and "!!ERROR!!" with noteError set for an unknown name; other exceptions are
        /// rethrown.
        /// </summary>
        public string GetField(EmailMessage note, string field)
        {
            string result = "";
            try
            {
                MessageBody body = null;
                bool success = false;
                switch (field.ToLower())
                {
                    case "body":
                        // TryGetProperty reports a body that was not loaded as failure instead of
                        // throwing. The text is read from note.Body only after this check passes.
                        success = note.TryGetProperty(ItemSchema.Body, out body);
                        if (success && body != null)
                        {
                            result = note.Body.Text;
                        }
                        break;
                    case "body format":
                        success = note.TryGetProperty(ItemSchema.Body, out body);
                        if (success)
                        {
                            if (body != null)
                            {
                                // Only HTML and Text have labels here. Feeding "HTML" or "Plain
                                // Text" back into SetField's "body format" restores the same type,
                                // while "Unspecified" would become plain text.
                                switch (body.BodyType)
                                {
                                    case BodyType.HTML:
                                        result = "HTML";
                                        break;
                                    case BodyType.Text:
                                        result = "Plain Text";
                                        break;
                                    default:
                                        result = "Unspecified";
                                        break;
                                }
                            }
                        }
                        break;
                    case "categories":
                        // Joins categories with a newline and no trailing separator. For example,
                        // Work and Home give "Work", a newline, then "Home"; an empty list leaves
                        // "".
                        foreach (string category in note.Categories)
                        {
                            if (result == "")
                            {
                                result = category;
                                continue;
                            }
                            result += "\n" + category;
                        }
                        break;
                    case "created":
                        // Convert.ToString formats the DateTime using the current culture, so the
                        // text differs between locales.
                        result = Convert.ToString(note.DateTimeCreated);
                        break;
                    case "form name":

                        // Only the properties already loaded on the item are scanned. With none
                        // loaded, the result stays empty.
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition formName = new ExtendedPropertyDefinition((int)NamedProperties.FORMNAME, MapiPropertyType.String);
                            foreach (ExtendedProperty extProp in note.ExtendedProperties)
                            {
                                // formName is a fresh instance that is never the object stored on
                                // the note, so this comparison has to match on the definition's
                                // fields rather than on reference.
                                if (extProp.PropertyDefinition == formName)
                                {
                                    result = extProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = "";
                        }
                        break;
                    case "html body":
                        // Unlike "body", this reads note.Body directly. If that throws
                        // PropertyException or KeyNotFoundException, the catches below turn it
                        // into "".
                        if (note.Body.BodyType == BodyType.HTML)
                        {
                            result = note.Body.Text;
                        }
                        else
                        {
                            result = "";
                        }
                        break;
                    case "message class":
                        result = note.ItemClass;
                        break;
                    case "modify":
                        result = Convert.ToString(note.LastModifiedTime);
                        break;
                    case "rtf body":
                        // Returns the body text only when its type is Text, otherwise "".
                        if (note.Body.BodyType == BodyType.Text)
                        {
                            result = note.Body.Text;
                        }
                        else
                        {
                            result = "";
                        }
                        break;
                    case "subject":
                        string subject = "";
                        // When the subject is absent, the out parameter is left null, so the
                        // result can be null rather than "".
                        success = note.TryGetProperty(ItemSchema.Subject, out subject);
                        result = subject;
                        break;
                    case "color":
                    case "colour":
                        // Color and geometry use the same scan as "form name", so values appear
                        // only after another method has put them on the item. The integer comes
                        // back as decimal text, such as "1".
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition colorProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B00, MapiPropertyType.Integer);
                            foreach (ExtendedProperty extProp in note.ExtendedProperties)
                            {
                                if (extProp.PropertyDefinition == colorProp)
                                {
                                    result = extProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "width":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition widthProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B02, MapiPropertyType.Integer);
                            foreach (ExtendedProperty extProp in note.ExtendedProperties)
                            {
                                if (extProp.PropertyDefinition == widthProp)
                                {
                                    result = extProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "height":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition heightProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B03, MapiPropertyType.Integer);
                            foreach (ExtendedProperty extProp in note.ExtendedProperties)
                            {
                                if (extProp.PropertyDefinition == heightProp)
                                {
                                    result = extProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "left":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition leftProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B04, MapiPropertyType.Integer);
                            foreach (ExtendedProperty extProp in note.ExtendedProperties)
                            {
                                if (extProp.PropertyDefinition == leftProp)
                                {
                                    result = extProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "top":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition topProp = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8B05, MapiPropertyType.Integer);
                            foreach (ExtendedProperty extProp in note.ExtendedProperties)
                            {
                                if (extProp.PropertyDefinition == topProp)
                                {
                                    result = extProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        noteError.SetError("No field found with the name " + field, (int)ErrorCodes.ED_ERR_FIELD_DOES_NOT_EXIST, "GetField");
                        // A sentinel distinct from the empty string returned for a missing
                        // property, so callers can tell an unknown field name from an unset value.
                        result = "!!ERROR!!";
                        break;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {

                // A missing property is treated as an empty value rather than an error.
                result = "";
            }
            catch (PropertyException)
            {
                // A PropertyException while reading a property also yields "" instead of
                // propagating.
                result = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        //makes sure standard extended properties are loaded
        public void LoadExtendedProps(EmailMessage note)
        {
            // Starts from first-class properties so that the load keeps the standard fields and
            // adds the five note integers. The ids are the same ones SetField and GetField use.
            PropertySet extPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
            Guid noteGuid = new Guid(PSETID_Note);
            extPropertySet.Add(new ExtendedPropertyDefinition(noteGuid, 0x8B00, MapiPropertyType.Integer));
            extPropertySet.Add(new ExtendedPropertyDefinition(noteGuid, 0x8B02, MapiPropertyType.Integer));
            extPropertySet.Add(new ExtendedPropertyDefinition(noteGuid, 0x8B03, MapiPropertyType.Integer));
            extPropertySet.Add(new ExtendedPropertyDefinition(noteGuid, 0x8B04, MapiPropertyType.Integer));
            extPropertySet.Add(new ExtendedPropertyDefinition(noteGuid, 0x8B05, MapiPropertyType.Integer));
            // Asks the server for the body as plain text, so after this load GetField sees a Text
            // body type and "html body" returns "".
            extPropertySet.RequestedBodyType = BodyType.Text;
            // Load fetches from the server, so the note must already have an Id, either from a
            // bind or an earlier save.
            note.Load(extPropertySet);
        }

        //set the default note properties

        public void SetDefaultNoteProperties(EmailMessage note)
        {
            // Gives a new item the sticky-note class and fixed starting values: color 1 (green in
            // SetField's name table), width 200, height 166, and left and top 200. These are only
            // set locally until Save sends them.
            Guid noteGuid = new Guid(PSETID_Note);
            ExtendedPropertyDefinition colorProp = new ExtendedPropertyDefinition(noteGuid, 0x8B00, MapiPropertyType.Integer);
            ExtendedPropertyDefinition widthProp = new ExtendedPropertyDefinition(noteGuid, 0x8B02, MapiPropertyType.Integer);
            ExtendedPropertyDefinition heightProp = new ExtendedPropertyDefinition(noteGuid, 0x8B03, MapiPropertyType.Integer);
            ExtendedPropertyDefinition leftProp = new ExtendedPropertyDefinition(noteGuid, 0x8B04, MapiPropertyType.Integer);
            ExtendedPropertyDefinition topProp = new ExtendedPropertyDefinition(noteGuid, 0x8B05, MapiPropertyType.Integer);

            note.ItemClass = "IPM.StickyNote";
            note.SetExtendedProperty(colorProp, 1);
            note.SetExtendedProperty(widthProp, 200);
            note.SetExtendedProperty(heightProp, 166);
            note.SetExtendedProperty(leftProp, 200);
            note.SetExtendedProperty(topProp, 200);

        }

        /// <summary>
        /// Binds the item through service by its unique id and deletes it with the given mode. It
        /// returns true on success and rethrows any bind or delete failure, such as one for an
        /// unknown id.
        /// </summary>
        public bool DeleteByID(string recID, DeleteMode deleteMode)
        {
            bool success = false;
            try
            {
                EmailMessage note = EmailMessage.Bind(service, new ItemId(recID));
                if (note == null)
                {
                    return true;
                }
                note.Delete(deleteMode);
                success = true;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Updates an item that already has an Id, or otherwise creates it in whereToSave, and
        /// returns the item's unique id. optParam is never read.
        /// </summary>
        public string Save(EmailMessage note, string optParam, FolderId whereToSave)
        {
            string result = "";
            try
            {

                if (note.Id != null)
                {
                    // AlwaysOverwrite replaces changes made on the server since the item was
                    // loaded with these local values, instead of raising a conflict.
                    note.Update(ConflictResolutionMode.AlwaysOverwrite);
                }
                else
                {
                    note.Save(whereToSave);
                }
                // After the first Save the item holds its new Id, so both paths return an id
                // string that DeleteByID accepts.
                result = note.Id.UniqueId;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }



        //custom field type = text, currency, date, time, datetime, integer, percent, yesno, duration, keywords
        public bool CreateCustomField(EmailMessage note, string field, string type)
        {
            bool result = false;
            try
            {
                ExtendedPropertyDefinition prop = null;
                switch (type.ToLower())
                {
                    case "currency":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        // Dates and times are kept as strings, not as a MAPI date type.
                        // SetCustomField stores whatever text it is given, and GetCustomField
                        // returns it unchanged.
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;
                    default:
                        noteError.SetError("Invalid Custom Field type specified", (int)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "CreateCustomField");
                        break;

                }
                if (prop != null)
                {
                    // Picks the empty value by MAPI type. "text", "keywords" and the date types
                    // get "", "yesno" gets false, and "currency", "integer", "duration" and
                    // "percent" all get the boxed int 0.
                    note.SetExtendedProperty(prop, prop.MapiType == MapiPropertyType.String ? "" : prop.MapiType == MapiPropertyType.Boolean ? (object)false : 0);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Converts the value to the CLR type that matches the same type table as CreateCustomField
        /// and stores it. SetExtendedProperty adds or replaces, so the field need not be created
        /// first, and conversion errors such as FormatException propagate.
        /// </summary>
        public bool SetCustomField(EmailMessage note, string field, string value, string type)
        {
            bool result = false;
            try
            {
                ExtendedPropertyDefinition prop = null;
                switch (type.ToLower())
                {
                    case "currency":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        // Convert.ToDecimal uses the current culture, so text such as "12.50" and
                        // "12,50" parses differently depending on the locale.
                        note.SetExtendedProperty(prop, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        note.SetExtendedProperty(prop, value);
                        break;
                    case "duration":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        note.SetExtendedProperty(prop, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        note.SetExtendedProperty(prop, value);
                        break;
                    case "number":
                    case "integer":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        note.SetExtendedProperty(prop, Convert.ToInt32(value));
                        break;
                    case "percent":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        note.SetExtendedProperty(prop, Convert.ToDouble(value));
                        break;
                    case "text":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        note.SetExtendedProperty(prop, value);
                        break;
                    case "yesno":
                    case "boolean":
                        prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        note.SetExtendedProperty(prop, Convert.ToBoolean(value));
                        break;
                    default:
                        noteError.SetError("Invalid field type specified", (int)ErrorCodes.ED_ERR_COMMAND_NOT_FOUND, "SetCustomField");
                        break;
                }

                // prop stays null only when the type is unknown, which is the only case that
                // returns false without an exception.
                if (prop != null)
                    result = true;
            }
            catch (Exception)
            {
                result = false;
                throw;
            }
            return result;
        }

        /// <summary>
        /// Loads just the named custom property from the server and returns its value as text, or
        /// "" when the item lacks it. Unknown types fall back to String here instead of reporting
        /// an error.
        /// </summary>
        public string GetCustomField(EmailMessage note, string field, string type)
        {
            string result = "!!ERROR!!";
            try
            {
                bool match = false;
                MapiPropertyType mapiPropMatch;
                switch (type.ToLower())
                {
                    case "currency":
                        mapiPropMatch = MapiPropertyType.Currency;
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        mapiPropMatch = MapiPropertyType.String;
                        break;
                    case "duration":
                        mapiPropMatch = MapiPropertyType.Integer;
                        break;
                    case "keywords":
                        mapiPropMatch = MapiPropertyType.String;
                        break;
                    case "number":
                    case "integer":
                        mapiPropMatch = MapiPropertyType.Integer;
                        break;
                    case "percent":
                        mapiPropMatch = MapiPropertyType.Double;
                        break;
                    case "text":
                        mapiPropMatch = MapiPropertyType.String;
                        break;
                    case "yesno":
                    case "boolean":
                        mapiPropMatch = MapiPropertyType.Boolean;
                        break;
                    default:
                        mapiPropMatch = MapiPropertyType.String;
                        break;
                }
                // Built from the same GUID, name and type table as CreateCustomField and
                // SetCustomField, so the same type word must be used to read a field back.
                ExtendedPropertyDefinition prop = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, mapiPropMatch);
                // Needs an item with an Id. It fetches only the id and this one property from the
                // server.
                note.Load(new PropertySet(BasePropertySet.IdOnly, prop));
                foreach (ExtendedProperty extProp in note.ExtendedProperties)
                {
                    string name = extProp.PropertyDefinition.Name;

                    // Matches by name, ignoring case. Properties defined by a numeric id have a
                    // null name and are skipped.
                    if (name != null && name.ToLower() == field.ToLower())
                    {
                        result = Convert.ToString(extProp.Value);
                        match = true;
                    }
                }
                if (!match)
                {
                    // An absent property yields "", which callers can tell apart from the
                    // "!!ERROR!!" sentinel.
                    result = "";
                }
            }
            catch (Exception)
            {
                result = "!!ERROR!!";
                throw;
            }
            return result;
        }

        /// <summary>
        /// Property-set GUID strings, parsed with new Guid on each use. PSETID_Note holds the color
        /// and geometry properties, and PSETID_Custom holds the custom fields.
        /// </summary>
        private static string PSETID_Note = "{0006200E-0000-0000-C000-000000000046}";
        private static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";
    }


}
