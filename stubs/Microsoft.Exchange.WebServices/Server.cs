// Stand-in for an Exchange server: a process-wide store of mailboxes in memory, one set per EWS URL, each mailbox
// a set of well-known folders holding the items saved, sent and delivered into it. No Exchange server can be had here.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal static class Server
    {
        internal static readonly object Sync = new object();

        private static readonly Dictionary<string, Mailbox> mailboxes = new Dictionary<string, Mailbox>(StringComparer.OrdinalIgnoreCase);

        internal static Mailbox MailboxOf(Uri url, string address)
        {
            lock (Sync)
            {
                string key = url + " " + address;
                if (!mailboxes.TryGetValue(key, out Mailbox mailbox))
                    mailboxes[key] = mailbox = new Mailbox(address);
                return mailbox;
            }
        }
    }

    internal sealed class Mailbox
    {
        private readonly Dictionary<WellKnownFolderName, List<Item>> folders = new Dictionary<WellKnownFolderName, List<Item>>();

        internal Mailbox(string address)
        {
            Address = address;
        }

        internal string Address { get; private set; }

        internal List<Item> Folder(WellKnownFolderName folderName)
        {
            if (!folders.TryGetValue(folderName, out List<Item> items))
                folders[folderName] = items = new List<Item>();
            return items;
        }

        // Stores the item under a new unique id.
        internal ItemId Add(WellKnownFolderName folderName, Item item)
        {
            item.Id = new ItemId(Guid.NewGuid().ToString("N"));
            Folder(folderName).Add(item);
            return item.Id;
        }

        internal Item Find(ItemId id)
        {
            return folders.Values.SelectMany(items => items).FirstOrDefault(item => item.Id.UniqueId == id?.UniqueId)
                ?? throw new InvalidOperationException("The specified object was not found in the store.");
        }

        // Moves the item to another folder, or out of the mailbox when there is none.
        internal void Move(Item item, WellKnownFolderName? folderName)
        {
            foreach (List<Item> items in folders.Values)
                items.Remove(item);
            if (folderName != null)
                Folder(folderName.Value).Add(item);
        }
    }
}
