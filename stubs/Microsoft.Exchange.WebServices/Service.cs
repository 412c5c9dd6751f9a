// Stand-in for the Exchange Web Services managed API: the service, credentials, ids, folders and views.
// No Exchange server can be had: every call reads or writes the local store (LocalStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(System.Net.NetworkCredential credentials)
        {
            return new WebCredentials(credentials.UserName, credentials.Password, credentials.Domain);
        }
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password, string domain)
        {
            // Only the user name is kept. The password and domain are dropped, while EWS sends
            // them to authenticate each request.
            User = username;
        }

        internal string User { get; }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        /// <summary>
        /// The token is ignored here, while EWS sends it as a bearer token with every request.
        /// </summary>
        public OAuthCredentials(string token)
        {
        }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        /// <summary>
        /// Both arguments are ignored here, while EWS uses the version for its requests and the
        /// time zone to convert dates.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
        }

        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        // The mailbox that the calls act for: the impersonated user, else the user of the credentials.
        internal string DefaultMailbox
        {
            get
            {
                if (ImpersonatedUserId != null && !string.IsNullOrEmpty(ImpersonatedUserId.Id)) return ImpersonatedUserId.Id;
                var wc = Credentials as WebCredentials;
                if (wc != null && !string.IsNullOrEmpty(wc.User)) return wc.User;
                return "default";
            }
        }

        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            return LocalStore.FindAppointments(this, parentFolderId, calendarView);
        }

        // Every property is loaded already.
        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
        }

        // Names are resolved against the mailboxes the store holds.
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            var res = new NameResolutionCollection();
            string n = (nameToResolve ?? "").Trim();
            if (n.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase)) n = n.Substring(5);
            foreach (string m in LocalStore.Mailboxes())
                if (string.Equals(m, n, StringComparison.OrdinalIgnoreCase) || m.StartsWith(n + "@", StringComparison.OrdinalIgnoreCase))
                    res.Add(new NameResolution(new EmailAddress(m, m)));
            return res;
        }

        // Room lists: the files of the store's "roomlists" folder, one per list, one room address a line.
        public EmailAddressCollection GetRoomLists()
        {
            var res = new EmailAddressCollection();
            foreach (string f in LocalStore.RoomListFiles())
                res.Add(new EmailAddress(Path.GetFileName(f), Path.GetFileName(f)));
            return res;
        }

        public Collection<EmailAddress> GetRooms(EmailAddress emailAddress)
        {
            var res = new Collection<EmailAddress>();
            foreach (string a in LocalStore.RoomListMembers(emailAddress.Address))
                res.Add(new EmailAddress(a, a));
            return res;
        }

        public ExpandGroupResults ExpandGroup(string address)
        {
            var res = new ExpandGroupResults();
            // Only a room list of the store expands here, while EWS expands any distribution
            // group.
            foreach (string a in LocalStore.RoomListMembers(address))
                res.Members.Add(new EmailAddress(a, a));
            return res;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return LocalStore.FindFolders(this, parentFolderId, view);
        }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; set; }
    }

    public class FolderId
    {
        public FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        public FolderId(WellKnownFolderName folderName, string smtpAddress) : this(folderName, new Mailbox(smtpAddress))
        {
        }

        public string UniqueId { get; }
        public WellKnownFolderName? FolderName { get; }
        public Mailbox Mailbox { get; }

        public static implicit operator FolderId(string uniqueId)
        {
            return new FolderId(uniqueId);
        }

        public static implicit operator FolderId(WellKnownFolderName folderName)
        {
            return new FolderId(folderName);
        }

        public override string ToString()
        {
            return UniqueId ?? (FolderName + (Mailbox != null ? " (" + Mailbox.Address + ")" : ""));
        }
    }

    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public static implicit operator ItemId(string uniqueId)
        {
            return new ItemId(uniqueId);
        }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    public class Folder
    {
        internal ExchangeService Service;
        internal string Path;

        public FolderId Id { get; internal set; }
        public string DisplayName { get; internal set; }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return LocalStore.BindFolder<Folder>(service, id);
        }
    }

    public class CalendarFolder : Folder
    {
        public static new CalendarFolder Bind(ExchangeService service, FolderId id)
        {
            return LocalStore.BindFolder<CalendarFolder>(service, id);
        }

        public static CalendarFolder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            // The property set is ignored and every property comes back, while EWS loads only the
            // properties it names.
            return LocalStore.BindFolder<CalendarFolder>(service, id);
        }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            return LocalStore.FindAppointments(Service, Id, view);
        }
    }

    public class CalendarView
    {
        internal CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned) : this(startDate, endDate)
        {
            MaxItemsReturned = maxItemsReturned;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int? MaxItemsReturned { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FolderView
    {
        public FolderView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem>
    {
        public FindItemsResults(IList<TItem> items)
        {
            Items = new Collection<TItem>(items);
        }

        public Collection<TItem> Items { get; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(IList<Folder> folders, int? nextPageOffset)
        {
            Folders = new Collection<Folder>(folders);
            NextPageOffset = nextPageOffset;
        }

        public Collection<Folder> Folders { get; }
        public bool MoreAvailable => NextPageOffset != null;
        public int? NextPageOffset { get; }

        public IEnumerator<Folder> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Folders.GetEnumerator();
        }
    }

    public class EmailAddress
    {
        internal EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public EmailAddress(string name, string smtpAddress)
        {
            Name = name;
            Address = smtpAddress;
        }

        public string Name { get; set; }
        public string Address { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
        }
    }

    public class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        private readonly List<EmailAddress> list = new List<EmailAddress>();

        public int Count => list.Count;

        internal void Add(EmailAddress a)
        {
            list.Add(a);
        }

        public IEnumerator<EmailAddress> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class ExpandGroupResults
    {
        public Collection<EmailAddress> Members { get; } = new Collection<EmailAddress>();
    }

    public class NameResolution
    {
        internal NameResolution(EmailAddress mailbox)
        {
            Mailbox = mailbox;
        }

        public EmailAddress Mailbox { get; }
    }

    public class NameResolutionCollection : IEnumerable<NameResolution>
    {
        private readonly List<NameResolution> list = new List<NameResolution>();

        public int Count => list.Count;

        public NameResolution this[int index] => list[index];

        internal void Add(NameResolution n)
        {
            list.Add(n);
        }

        public IEnumerator<NameResolution> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    // The calendar settings of a mailbox: <mailbox folder>/config/<name>.json, a JSON object of the dictionary.
    public class UserConfiguration
    {
        public UserConfigurationDictionary Dictionary { get; } = new UserConfigurationDictionary();

        public static UserConfiguration Bind(ExchangeService service, string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            // The properties argument is ignored here, while EWS loads only the parts of the
            // configuration it names.
            return LocalStore.BindUserConfiguration(service, name, parentFolderId);
        }
    }

    public class UserConfigurationDictionary : IEnumerable<KeyValuePair<object, object>>
    {
        internal readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public bool TryGetValue(object key, out object value)
        {
            return values.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }
}
