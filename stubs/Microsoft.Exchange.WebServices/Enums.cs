// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): the enumerations that LandaLio uses.
// No registry here serves the package; see README.md.

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The library also has Exchange2007_SP1, Exchange2010_SP1 and Exchange2010_SP2.
    /// </summary>
    public enum ExchangeVersion { Exchange2010, Exchange2013, Exchange2013_SP1 }

    /// <summary>
    /// Only All here; the library's flags enum also has None, EwsRequest, EwsResponse and others.
    /// </summary>
    public enum TraceFlags { All }

    public enum ConnectingIdType { SmtpAddress }

    public enum WellKnownFolderName { Inbox, Drafts, SentItems, DeletedItems, Calendar, Tasks, Notes }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum BodyType { HTML, Text }

    public enum Importance { Normal, Low, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum ItemFlagStatus { NotFlagged, Flagged, Complete }

    public enum LegacyFreeBusyStatus { Busy, Free, Tentative, OOF, NoData }

    public enum MeetingResponseType { Unknown, Accept, Tentative, Decline }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum MapiPropertyType { String, Integer, Long, Double, Boolean, Currency, SystemTime }

    public enum DefaultExtendedPropertySet { PublicStrings }

    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }

    public enum ConflictResolutionMode { AlwaysOverwrite }

    public enum SendInvitationsMode { SendToNone, SendToAllAndSaveCopy }

    public enum SendInvitationsOrCancellationsMode { SendToNone, SendToAllAndSaveCopy }
}
