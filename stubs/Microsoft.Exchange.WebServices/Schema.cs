// Stand-in for the Exchange Web Services managed API: property definitions and property sets.
// The stand-in always loads every property of an item; property sets are only kept.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
            MapiType = mapiType;
        }

        public Guid? PropertySetId { get; set; }
        public string Name { get; set; }
        public MapiPropertyType MapiType { get; set; }
    }

    public class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
        public static readonly PropertyDefinition Sensitivity = new PropertyDefinition("Sensitivity");
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories");
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime");
    }

    public class EmailMessageSchema : ItemSchema
    {
    }

    public class AppointmentSchema : ItemSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start");
        public static readonly PropertyDefinition End = new PropertyDefinition("End");
        public static readonly PropertyDefinition Location = new PropertyDefinition("Location");
        public static readonly PropertyDefinition Organizer = new PropertyDefinition("Organizer");
        public static readonly PropertyDefinition IsMeeting = new PropertyDefinition("IsMeeting");
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("IsRecurring");
        public static readonly PropertyDefinition Recurrence = new PropertyDefinition("Recurrence");
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition("AppointmentType");
        public static readonly PropertyDefinition AppointmentState = new PropertyDefinition("AppointmentState");
        public static readonly PropertyDefinition MyResponseType = new PropertyDefinition("MyResponseType");
        public static readonly PropertyDefinition RequiredAttendees = new PropertyDefinition("RequiredAttendees");
        public static readonly PropertyDefinition OptionalAttendees = new PropertyDefinition("OptionalAttendees");
        public static readonly PropertyDefinition Resources = new PropertyDefinition("Resources");
        public static readonly PropertyDefinition ConflictingMeetings = new PropertyDefinition("ConflictingMeetings");
    }

    public class FolderSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> list = new List<PropertyDefinitionBase>();

        public PropertySet()
        {
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
        {
            list.AddRange(additionalProperties);
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            list.AddRange(additionalProperties);
        }

        internal BasePropertySet BasePropertySet { get; set; }
        public BodyType? RequestedBodyType { get; set; }

        public void Add(PropertyDefinitionBase property)
        {
            list.Add(property);
        }

        public void AddRange(IEnumerable<PropertyDefinitionBase> properties)
        {
            list.AddRange(properties);
        }

        public IEnumerator<PropertyDefinitionBase> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
