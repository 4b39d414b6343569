// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): items (mail, meeting mail, appointments,
// tasks) and their operations, done on the in-memory Exchange server in Server.cs.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Item
    {
        internal ExchangeService Service;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();
        internal bool Partial;          // found or loaded with IdOnly: what it did not receive can't be read

        internal Item(ExchangeService service)
        {
            Service = service;
        }

        public ItemId Id { get; internal set; }

        public string Subject { get { return Get<string>(); } set { Set(value); } }

        public MessageBody Body { get { return Get<MessageBody>(); } set { Set(value); } }

        public StringList Categories { get { return Made<StringList>(); } set { Set(value); } }

        public Importance Importance { get { return Get<Importance>(); } set { Set(value); } }

        public Sensitivity Sensitivity { get { return Get<Sensitivity>(); } set { Set(value); } }

        public string ItemClass { get { return Get<string>(); } set { Set(value); } }

        public string Culture { get { return Get<string>(); } set { Set(value); } }

        public ArchiveTag ArchiveTag { get { return Get<ArchiveTag>(); } set { Set(value); } }

        public PolicyTag PolicyTag { get { return Get<PolicyTag>(); } set { Set(value); } }

        public bool IsAssociated { get { return Get<bool>(); } set { Set(value); } }

        public bool IsReminderSet { get { return Get<bool>(); } set { Set(value); } }

        public DateTime ReminderDueBy { get { return Get<DateTime>(); } set { Set(value); } }

        public int ReminderMinutesBeforeStart { get { return Get<int>(); } set { Set(value); } }

        public DateTime DateTimeCreated { get { return Get<DateTime>(); } }

        public DateTime LastModifiedTime { get { return Get<DateTime>(); } }

        public DateTime DateTimeSent { get { return Get<DateTime>(); } }

        public int Size { get { return Get<int>(); } }

        public MimeContent MimeContent { get { return Get<MimeContent>(); } }

        public ExtendedPropertyCollection ExtendedProperties { get { return Made<ExtendedPropertyCollection>(); } }

        public InternetMessageHeaderCollection InternetMessageHeaders { get { return Made<InternetMessageHeaderCollection>(); } }

        internal virtual string DefaultItemClass { get { return "IPM.Note"; } }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), "An extended property can't be set to null.");
            ExtendedProperties.RemoveAll(p => p.PropertyDefinition == extendedPropertyDefinition);
            ExtendedProperties.Add(new ExtendedProperty(extendedPropertyDefinition, value));
        }

        public bool TryGetProperty<T>(PropertyDefinition propertyDefinition, out T propertyValue)
        {
            bool held = Values.TryGetValue(propertyDefinition.Name, out object value);
            propertyValue = held ? (T)value : default(T);
            return held;
        }

        public void Load(PropertySet propertySet)
        {
            lock (Server.Sync)
            {
                Item loaded = Stored().Copy(Service, propertySet);
                Values = loaded.Values;
                Partial = loaded.Partial;
            }
            Service.Trace("Load", Id.UniqueId);
        }

        /// <summary>
        /// The conflict resolution mode is ignored in this stub, and every value this copy holds is
        /// written over the stored item, unlike EWS, where the mode decides whether a changed
        /// server copy is overwritten, merged or makes the update fail.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Write();
            Service.Trace("Update", Id.UniqueId);
        }

        /// <summary>
        /// Any mode but HardDelete, SoftDelete included, moves the item to Deleted Items in this
        /// stub, unlike EWS, where a soft delete puts the item in the recoverable items store
        /// rather than the Deleted Items folder.
        /// </summary>
        public void Delete(DeleteMode deleteMode)
        {
            lock (Server.Sync)
                Service.Mailbox.Move(Stored(), deleteMode == DeleteMode.HardDelete ? (WellKnownFolderName?)null : WellKnownFolderName.DeletedItems);
            Service.Trace("Delete", Id.UniqueId);
        }

        /// <summary>
        /// A property missing from a partial item throws PropertyException in this stub, unlike
        /// EWS, which throws ServiceObjectPropertyException for a property that was not loaded.
        /// </summary>
        internal T Get<T>([CallerMemberName] string name = null)
        {
            if (Values.TryGetValue(name, out object value))
                return (T)value;
            if (Partial)
                throw new PropertyException("The property " + name + " was not loaded for this item.");
            return default(T);
        }

        internal void Set(object value, [CallerMemberName] string name = null)
        {
            Values[name] = value;
        }

        // A collection is made on first read.
        internal T Made<T>([CallerMemberName] string name = null) where T : new()
        {
            if (!Partial && !Values.ContainsKey(name))
                Values[name] = new T();
            return Get<T>(name);
        }

        internal object ValueOf(PropertyDefinitionBase property)
        {
            if (property is PropertyDefinition schemaProperty)
                return Values.TryGetValue(schemaProperty.Name, out object value) ? value : null;
            return ExtendedProperties.FirstOrDefault(p => p.PropertyDefinition == (ExtendedPropertyDefinition)property)?.Value;
        }

        internal static T Bind<T>(ExchangeService service, ItemId id) where T : Item
        {
            T item;
            lock (Server.Sync)
                item = (T)service.Mailbox.Find(id).Copy(service);
            service.Trace("Bind", id.UniqueId);
            return item;
        }

        internal Item Stored()
        {
            return Service.Mailbox.Find(Id);
        }

        // A copy of this item for another holder, with what the property set asks for when one is given.
        internal Item Copy(ExchangeService service, PropertySet propertySet = null)
        {
            Item copy = (Item)MemberwiseClone();
            copy.Service = service;
            copy.Values = Values.ToDictionary(pair => pair.Key, pair => CopyOf(pair.Value));
            if (propertySet != null)
            {
                ExtendedPropertyCollection extended = new ExtendedPropertyCollection();
                extended.AddRange(ExtendedProperties.Where(p => propertySet.Properties.Contains(p.PropertyDefinition)));
                if (propertySet.BasePropertySet == BasePropertySet.IdOnly)
                {
                    copy.Partial = true;
                    copy.Values = copy.Values.Where(pair => propertySet.Properties.OfType<PropertyDefinition>().Any(p => p.Name == pair.Key))
                        .ToDictionary(pair => pair.Key, pair => pair.Value);
                }
                copy.Values["ExtendedProperties"] = extended;
                if (propertySet.Properties.Contains(ItemSchema.MimeContent))
                    copy.Values["MimeContent"] = new MimeContent(Encoding.UTF8.GetBytes(ToMime()));
                if (propertySet.RequestedBodyType == BodyType.Text && copy.Values.TryGetValue("Body", out object body) && ((MessageBody)body).BodyType == BodyType.HTML)
                    copy.Values["Body"] = new MessageBody(BodyType.Text, Regex.Replace(((MessageBody)body).Text ?? "", "<[^>]*>", ""));
            }
            return copy;
        }

        private static object CopyOf(object value)
        {
            if (value is ComplexProperty complex)
                return complex.Copy();
            if (value is IList list && value is not Array)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object element in list)
                    copy.Add(element);
                return copy;
            }
            return value;
        }

        // Saves a new item in the service's mailbox.
        internal void Store(WellKnownFolderName folderName)
        {
            if (Id != null)
                throw new InvalidOperationException("This item already has an Id: use Update() to change it.");
            lock (Server.Sync)
                Id = Create(folderName);
            Service.Trace("Save", Id.UniqueId);
        }

        internal ItemId Create(WellKnownFolderName folderName)
        {
            Mailbox mailbox = Service.Mailbox;
            Values["DateTimeCreated"] = DateTime.Now;
            OnCreate(mailbox);
            Stamp();
            return mailbox.Add(folderName, Copy(null));
        }

        internal virtual void OnCreate(Mailbox mailbox)
        {
        }

        // Writes this item's values over the stored copy.
        internal void Write()
        {
            lock (Server.Sync)
            {
                Item stored = Stored();
                foreach (KeyValuePair<string, object> pair in Values)
                {
                    if (pair.Value is ExtendedPropertyCollection extended)
                        extended.ForEach(p => stored.SetExtendedProperty(p.PropertyDefinition, p.Value));
                    else
                        stored.Values[pair.Key] = CopyOf(pair.Value);
                }
                stored.Stamp();
            }
        }

        // What the server works out on a save: the message class (from the 0x001A property when set), time and size.
        internal void Stamp()
        {
            ExtendedProperty messageClass = ExtendedProperties.FirstOrDefault(p => p.PropertyDefinition.Tag == 0x001A);
            Values["ItemClass"] = messageClass?.Value as string ?? ItemClass ?? DefaultItemClass;
            Values["LastModifiedTime"] = DateTime.Now;
            Values["Size"] = Encoding.UTF8.GetByteCount(ToMime());
        }

        // Puts a received copy of this item into the Inbox of the address given, on the same server.
        internal void DeliverTo(string address)
        {
            Item received = Copy(null);
            received.Values["IsRead"] = false;
            received.Values["DateTimeReceived"] = DateTime.Now;
            received.Values["ConversationTopic"] = Subject;
            received.Values["ConversationIndex"] = Guid.NewGuid().ToByteArray();
            InternetMessageHeaderCollection headers = new InternetMessageHeaderCollection();
            headers.AddRange(Headers());
            received.Values["InternetMessageHeaders"] = headers;
            Service.MailboxOf(address).Add(WellKnownFolderName.Inbox, received);
        }

        internal virtual List<InternetMessageHeader> Headers()
        {
            return new List<InternetMessageHeader>
            {
                new InternetMessageHeader("Subject", Subject),
                new InternetMessageHeader("Content-Type", (Body?.BodyType == BodyType.Text ? "text/plain" : "text/html") + "; charset=utf-8")
            };
        }

        // The item in Internet form: its headers, a blank line, the body.
        internal string ToMime()
        {
            StringBuilder mime = new StringBuilder();
            foreach (InternetMessageHeader header in Headers())
                mime.Append(header.Name + ": " + header.Value + "\r\n");
            return mime.Append("\r\n").Append(Body?.Text).ToString();
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service)
        {
        }

        public static EmailMessage Bind(ExchangeService service, ItemId id)
        {
            return Bind<EmailMessage>(service, id);
        }

        public EmailAddressCollection ToRecipients { get { return Made<EmailAddressCollection>(); } }

        public EmailAddressCollection CcRecipients { get { return Made<EmailAddressCollection>(); } }

        public EmailAddressCollection BccRecipients { get { return Made<EmailAddressCollection>(); } }

        public EmailAddress From { get { return Get<EmailAddress>(); } set { Set(value); } }

        public EmailAddress Sender { get { return Get<EmailAddress>(); } set { Set(value); } }

        public bool IsRead { get { return Get<bool>(); } set { Set(value); } }

        public bool IsDeliveryReceiptRequested { get { return Get<bool>(); } set { Set(value); } }

        public bool IsReadReceiptRequested { get { return Get<bool>(); } set { Set(value); } }

        public string References { get { return Get<string>(); } set { Set(value); } }

        public Flag Flag { get { return Get<Flag>(); } set { Set(value); } }

        public byte[] ConversationIndex { get { return Get<byte[]>(); } }

        public string ConversationTopic { get { return Get<string>(); } }

        public VotingInformation VotingInformation { get { return Get<VotingInformation>(); } }

        public DateTime? RetentionDate { get { return Get<DateTime?>(); } }

        public void Save()
        {
            Store(WellKnownFolderName.Drafts);
        }

        public void Save(FolderId parentFolderId)
        {
            Store(parentFolderId.FolderName);
        }

        // Sends the message: a copy in Sent Items (the draft, if any, is dropped) and one in each recipient's Inbox.
        public void SendAndSaveCopy()
        {
            lock (Server.Sync)
            {
                Mailbox mailbox = Service.Mailbox;
                if (From == null)
                    From = new EmailAddress(mailbox.Address);
                Values["DateTimeSent"] = DateTime.Now;
                if (Id != null)
                    mailbox.Move(Stored(), null);
                Create(WellKnownFolderName.SentItems);
                foreach (EmailAddress recipient in ToRecipients.Concat(CcRecipients).Concat(BccRecipients))
                    DeliverTo(recipient.Address);
            }
            Service.Trace("SendAndSaveCopy", Subject);
        }

        internal override List<InternetMessageHeader> Headers()
        {
            List<InternetMessageHeader> headers = base.Headers();
            headers.InsertRange(0, new[]
            {
                new InternetMessageHeader("From", From?.Address),
                new InternetMessageHeader("To", string.Join(", ", ToRecipients.Select(a => a.Address))),
                new InternetMessageHeader("Cc", string.Join(", ", CcRecipients.Select(a => a.Address)))
            });
            return headers;
        }
    }

    public sealed class MeetingRequest : EmailMessage
    {
        internal MeetingRequest(ExchangeService service) : base(service)
        {
        }

        internal override string DefaultItemClass { get { return "IPM.Schedule.Meeting.Request"; } }
    }

    public sealed class MeetingResponse : EmailMessage
    {
        internal MeetingResponse(ExchangeService service) : base(service)
        {
        }
    }

    public class Appointment : Item
    {
        // PidLidResponseStatus: 2 tentative, 3 accepted, 4 declined.
        private static readonly ExtendedPropertyDefinition ResponseStatus = new ExtendedPropertyDefinition(new Guid("00062002-0000-0000-C000-000000000046"), 0x8218, MapiPropertyType.Integer);

        public Appointment(ExchangeService service) : base(service)
        {
        }

        public static Appointment Bind(ExchangeService service, ItemId id)
        {
            return Bind<Appointment>(service, id);
        }

        public DateTime Start { get { return Get<DateTime>(); } set { Set(value); } }

        public DateTime End { get { return Get<DateTime>(); } set { Set(value); } }

        public TimeSpan Duration { get { return End - Start; } }

        public bool IsAllDayEvent { get { return Get<bool>(); } set { Set(value); } }

        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get { return Get<LegacyFreeBusyStatus>(); } set { Set(value); } }

        public string Location { get { return Get<string>(); } set { Set(value); } }

        public string NetShowUrl { get { return Get<string>(); } set { Set(value); } }

        public AttendeeCollection RequiredAttendees { get { return Made<AttendeeCollection>(); } }

        public AttendeeCollection OptionalAttendees { get { return Made<AttendeeCollection>(); } }

        public AttendeeCollection Resources { get { return Made<AttendeeCollection>(); } }

        public bool IsResponseRequested { get { return Get<bool>(); } set { Set(value); } }

        public bool IsRecurring { get { return Get<bool>(); } }

        // 0 no meeting, 1 a meeting its organizer holds, 3 a meeting received, 7 a received meeting cancelled.
        public int AppointmentState { get { return Get<int>(); } }

        public EmailAddress Organizer { get { return Get<EmailAddress>(); } }

        internal override string DefaultItemClass { get { return "IPM.Appointment"; } }

        private IEnumerable<Attendee> Attendees { get { return RequiredAttendees.Concat(OptionalAttendees).Concat(Resources); } }

        public void Save()
        {
            Save(SendInvitationsMode.SendToAllAndSaveCopy);
        }

        /// <summary>
        /// Only SendToAllAndSaveCopy sends invitations in this stub, and SendOnlyToAll saves the
        /// meeting without sending anything, unlike EWS, which sends the invitations in that mode
        /// too but keeps no copy in Sent Items.
        /// </summary>
        public void Save(SendInvitationsMode sendInvitationsMode)
        {
            Store(WellKnownFolderName.Calendar);
            if (sendInvitationsMode == SendInvitationsMode.SendToAllAndSaveCopy)
                SendInvitations();
        }

        /// <summary>
        /// Updates go out only for SendToAllAndSaveCopy in this stub, and the other sending modes
        /// send nothing, unlike EWS, where SendOnlyToAll and the send-to-changed modes also send
        /// the update to attendees.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            Update(conflictResolutionMode);
            if (sendInvitationsOrCancellationsMode == SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy)
                SendInvitations();
        }

        internal override void OnCreate(Mailbox mailbox)
        {
            Values["Organizer"] = new EmailAddress(mailbox.Address);
            Values["AppointmentState"] = Attendees.Any() ? 1 : 0;
            Values["MeetingId"] = Guid.NewGuid().ToString();
        }

        // Each attendee gets a meeting request in the Inbox and a copy of the meeting in the Calendar.
        private void SendInvitations()
        {
            lock (Server.Sync)
            {
                Appointment stored = (Appointment)Stored();
                foreach (Attendee attendee in stored.Attendees)
                {
                    MeetingRequest request = new MeetingRequest(Service) { Subject = stored.Subject, Body = stored.Body, From = stored.Organizer };
                    request.ToRecipients.AddRange(stored.RequiredAttendees);
                    request.CcRecipients.AddRange(stored.OptionalAttendees);
                    request.Stamp();
                    request.DeliverTo(attendee.Address);

                    Item copy = stored.Copy(null);
                    copy.Values["AppointmentState"] = 3;
                    Service.MailboxOf(attendee.Address).Add(WellKnownFolderName.Calendar, copy);
                }
            }
        }

        public CalendarActionResults Accept(bool sendResponse)
        {
            return Respond(3, "Accepted", "Pos", sendResponse);
        }

        public CalendarActionResults AcceptTentatively(bool sendResponse)
        {
            return Respond(2, "Tentative", "Tent", sendResponse);
        }

        public CalendarActionResults Decline(bool sendResponse)
        {
            return Respond(4, "Declined", "Neg", sendResponse);
        }

        // Records the attendee's answer on its copy and, when asked, sends it to the organizer; a decline deletes the copy.
        private CalendarActionResults Respond(int responseStatus, string answer, string messageClass, bool sendResponse)
        {
            lock (Server.Sync)
            {
                SetExtendedProperty(ResponseStatus, responseStatus);
                Write();
                if (sendResponse)
                {
                    MeetingResponse response = new MeetingResponse(Service) { Subject = answer + ": " + Subject, From = new EmailAddress(Service.Mailbox.Address) };
                    response.ItemClass = "IPM.Schedule.Meeting.Resp." + messageClass;
                    response.ToRecipients.Add(Organizer);
                    response.Stamp();
                    response.DeliverTo(Organizer.Address);
                }
                if (responseStatus == 4)
                    Service.Mailbox.Move(Stored(), WellKnownFolderName.DeletedItems);
            }
            Service.Trace(answer, Id.UniqueId);
            return new CalendarActionResults();
        }

        // The organizer's meeting goes to Deleted Items; each attendee's copy is marked cancelled.
        public CalendarActionResults CancelMeeting()
        {
            // No cancellation message reaches the attendees in this stub, and their calendar
            // copies are only marked with state 7, unlike EWS, which sends each attendee a meeting
            // cancellation.
            lock (Server.Sync)
            {
                Appointment stored = (Appointment)Stored();
                Service.Mailbox.Move(stored, WellKnownFolderName.DeletedItems);
                foreach (Attendee attendee in stored.Attendees)
                {
                    foreach (Item copy in Service.MailboxOf(attendee.Address).Folder(WellKnownFolderName.Calendar))
                    {
                        if (Equals(copy.Values.GetValueOrDefault("MeetingId"), stored.Values["MeetingId"]))
                            copy.Values["AppointmentState"] = 7;
                    }
                }
            }
            Service.Trace("CancelMeeting", Id.UniqueId);
            return new CalendarActionResults();
        }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service)
        {
        }

        public static Task Bind(ExchangeService service, ItemId id)
        {
            return Bind<Task>(service, id);
        }

        public double PercentComplete { get { return Get<double>(); } set { Set(value); } }

        public int? ActualWork { get { return Get<int?>(); } set { Set(value); } }

        public int? TotalWork { get { return Get<int?>(); } set { Set(value); } }

        public StringList Companies { get { return Made<StringList>(); } }

        public StringList Contacts { get { return Made<StringList>(); } }

        public TaskStatus Status { get { return Get<TaskStatus>(); } set { Set(value); } }

        public bool IsComplete { get { return Status == TaskStatus.Completed; } }

        public DateTime? CompleteDate { get { return Get<DateTime?>(); } set { Set(value); } }

        public DateTime? DueDate { get { return Get<DateTime?>(); } set { Set(value); } }

        public DateTime? StartDate { get { return Get<DateTime?>(); } set { Set(value); } }

        public string Mileage { get { return Get<string>(); } set { Set(value); } }

        public string Owner { get { return Get<string>(); } }

        internal override string DefaultItemClass { get { return "IPM.Task"; } }

        public void Save()
        {
            Store(WellKnownFolderName.Tasks);
        }

        internal override void OnCreate(Mailbox mailbox)
        {
            Values["Owner"] = mailbox.Address;
        }
    }
}
