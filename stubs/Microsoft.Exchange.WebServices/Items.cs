// Stand-in for the Exchange Web Services managed API: items (appointments), their attendees, bodies,
// attachments, categories and extended properties. Saved, updated and deleted in the local store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Item
    {
        public ItemId Id { get; internal set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public StringList Categories { get; set; } = new StringList();
        public DateTime LastModifiedTime { get; internal set; }
        public AttachmentCollection Attachments { get; internal set; } = new AttachmentCollection();
        public bool HasAttachments => Attachments.Count > 0;
        public ExtendedPropertyCollection ExtendedProperties { get; internal set; } = new ExtendedPropertyCollection();

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            ExtendedProperties.Set(extendedPropertyDefinition, value);
        }
    }

    public class Appointment : Item
    {
        internal ExchangeService Service;
        internal string FolderPath;     // the store folder that holds the item (or its master)
        internal string MasterId;       // for an occurrence or exception: the series' id
        internal DateTime? OriginalStart; // for an occurrence or exception: the start it has in the series

        public Appointment(ExchangeService service)
        {
            Service = service;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public EmailAddress Organizer { get; internal set; }
        public bool IsMeeting => RequiredAttendees.Count + OptionalAttendees.Count + Resources.Count > 0;
        public bool IsRecurring => Recurrence != null || MasterId != null;
        public AppointmentType AppointmentType { get; internal set; } = AppointmentType.Single;
        public int AppointmentState => IsMeeting ? 1 : 0;
        public MeetingResponseType MyResponseType { get; internal set; } = MeetingResponseType.Organizer;
        public Recurrence Recurrence { get; set; }
        public AttendeeCollection RequiredAttendees { get; internal set; } = new AttendeeCollection();
        public AttendeeCollection OptionalAttendees { get; internal set; } = new AttendeeCollection();
        public AttendeeCollection Resources { get; internal set; } = new AttendeeCollection();

        public static Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            // This stub ignores the property set and loads every stored property, whereas EWS
            // loads only the properties the set names.
            return LocalStore.Bind(service, id, false);
        }

        public static Appointment BindToRecurringMaster(ExchangeService service, ItemId occurrenceId, PropertySet propertySet)
        {
            return LocalStore.Bind(service, occurrenceId, true);
        }

        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode)
        {
            // This stub sends no meeting requests, whatever the invitations mode. EWS sends them
            // for SendToAllAndSaveCopy.
            LocalStore.Save(this, destinationFolderId);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // This stub ignores both modes: it overwrites the stored copy and sends no updates or
            // cancellations.
            LocalStore.Update(this);
        }

        public void Delete(DeleteMode deleteMode)
        {
            // This stub ignores the delete mode and always removes the item from the store for
            // good.
            LocalStore.Delete(this);
        }
    }

    public class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress) : base(smtpAddress)
        {
        }

        public MeetingResponseType? ResponseType { get; set; } = MeetingResponseType.NoResponseReceived;
    }

    public class AttendeeCollection : IEnumerable<Attendee>
    {
        internal List<Attendee> list = new List<Attendee>();

        public int Count => list.Count;

        public Attendee this[int index] => list[index];

        public Attendee Add(string smtpAddress)
        {
            var a = new Attendee(smtpAddress);
            list.Add(a);
            return a;
        }

        internal void Add(Attendee attendee)
        {
            list.Add(attendee);
        }

        public IEnumerator<Attendee> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class StringList : IEnumerable<string>
    {
        internal List<string> list = new List<string>();

        public int Count => list.Count;

        /// <summary>
        /// Add is internal in this stub, while StringList.Add is public in EWS, so callers outside
        /// this assembly cannot add categories.
        /// </summary>
        internal void Add(string s)
        {
            list.Add(s);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; set; }
        public string Text { get; set; }

        public static implicit operator MessageBody(string textBody)
        {
            return new MessageBody(BodyType.HTML, textBody);
        }

        public override string ToString()
        {
            return Text ?? "";
        }
    }

    public abstract class Attachment
    {
        public string Id { get; internal set; }
        public string Name { get; set; }
        public DateTime LastModifiedTime { get; internal set; }
    }

    // The content is kept in the store beside the item (attachments/<item id>/<attachment id>).
    public class FileAttachment : Attachment
    {
        internal string FileName;   // the local file given to AddFileAttachment, until the item is saved
        internal string StoredPath; // the copy in the store

        public void Load(string fileName)
        {
            File.Copy(StoredPath ?? FileName, fileName, true);
        }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        internal List<Attachment> list = new List<Attachment>();

        public int Count => list.Count;

        public Attachment this[int index] => list[index];

        public FileAttachment AddFileAttachment(string name, string fileName)
        {
            var a = new FileAttachment { Id = Guid.NewGuid().ToString("N"), Name = name, FileName = fileName, LastModifiedTime = DateTime.Now };
            list.Add(a);
            return a;
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            PropertyDefinition = definition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; }
        public object Value { get; set; }
    }

    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal List<ExtendedProperty> list = new List<ExtendedProperty>();

        public int Count => list.Count;

        public ExtendedProperty this[int index] => list[index];

        internal void Set(ExtendedPropertyDefinition d, object value)
        {
            ExtendedProperty p = list.FirstOrDefault(x => x.PropertyDefinition.PropertySetId == d.PropertySetId && x.PropertyDefinition.Name == d.Name);
            if (p != null) p.Value = value;
            else list.Add(new ExtendedProperty(d, value));
        }

        public IEnumerator<ExtendedProperty> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
