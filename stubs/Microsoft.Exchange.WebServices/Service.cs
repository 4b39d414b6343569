// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): the service, its credentials, tracing,
// ids, views and search filters. Its operations run against the in-memory Exchange server in Server.cs.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return new WebCredentials(credentials);
        }
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) : this(new NetworkCredential(username, password))
        {
        }

        internal WebCredentials(ICredentials credentials)
        {
            Credentials = credentials;
        }

        public ICredentials Credentials { get; private set; }
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            // The id type is dropped in this stub, unlike the library's class, which keeps it as
            // IdType.
            Id = id;
        }

        public string Id { get; private set; }
    }

    public sealed class ExchangeService
    {
        private string autodiscoverAddress;

        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1)
        {
        }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
        }

        public ExchangeVersion RequestedServerVersion { get; private set; }

        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public ITraceListener TraceListener { get; set; }

        public TraceFlags TraceFlags { get; set; }

        public bool TraceEnabled { get; set; }

        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            Url = AutodiscoverService.FindEwsUrl(emailAddress, validateRedirectionUrlCallback);
            autodiscoverAddress = emailAddress;
            Trace("AutodiscoverUrl", Url.ToString());
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view)
        {
            FindItemsResults<Item> results = new FindItemsResults<Item>();
            lock (Server.Sync)
            {
                foreach (Item stored in Mailbox.Folder(parentFolderName).Where(searchFilter.Matches).Take(view.PageSize))
                    results.Items.Add(stored.Copy(this, view.PropertySet));
            }
            Trace("FindItems", parentFolderName.ToString());
            return results;
        }

        // The mailbox this service acts for: the impersonated one, else the one autodiscover ran for, else the user's.
        internal Mailbox Mailbox
        {
            get
            {
                if (Url == null)
                    throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");

                string address = ImpersonatedUserId != null ? ImpersonatedUserId.Id : autodiscoverAddress;
                if (address == null && Credentials is WebCredentials web)
                    address = (web.Credentials as NetworkCredential)?.UserName;
                return MailboxOf(address);
            }
        }

        // Another mailbox on the same server.
        internal Mailbox MailboxOf(string address)
        {
            return Server.MailboxOf(Url, address);
        }

        internal void Trace(string operation, string target)
        {
            // Only TraceEnabled and a listener are checked here and TraceFlags is ignored, whereas
            // the library traces a message only when its kind is set in TraceFlags.
            if (TraceEnabled && TraceListener != null)
                TraceListener.Trace("EwsRequest", operation + " mailbox=" + Mailbox.Address + " item=" + target);
        }
    }

    public sealed class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }
    }

    public sealed class FolderId
    {
        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        internal WellKnownFolderName FolderName { get; private set; }
    }

    public sealed class PropertySet
    {
        public PropertySet(params PropertyDefinitionBase[] additionalProperties) : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            Properties = new List<PropertyDefinitionBase>(additionalProperties);
        }

        internal BasePropertySet BasePropertySet { get; private set; }

        public BodyType? RequestedBodyType { get; set; }

        internal List<PropertyDefinitionBase> Properties { get; private set; }

        public void Add(PropertyDefinitionBase property)
        {
            Properties.Add(property);
        }
    }

    public sealed class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        internal int PageSize { get; private set; }

        public PropertySet PropertySet { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Item item);

        public sealed class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property;
            private readonly object value;

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Item item)
            {
                return Equals(item.ValueOf(property), value);
            }
        }
    }

    public sealed class FindItemsResults<TItem> where TItem : Item
    {
        /// <summary>
        /// Only Items is offered in this stub; the library's class also reports TotalCount,
        /// MoreAvailable and NextPageOffset for paging.
        /// </summary>
        public Collection<TItem> Items { get; } = new Collection<TItem>();
    }

    /// <summary>
    /// Empty in this stub; the library's class carries the appointment and meeting messages that a
    /// calendar action produced.
    /// </summary>
    public sealed class CalendarActionResults
    {
    }
}
