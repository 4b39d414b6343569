// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): the values an item holds (bodies,
// addresses, flags, collections), extended properties and their definitions, and the schema properties.

using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ComplexProperty
    {
        internal ComplexProperty Copy()
        {
            return (ComplexProperty)MemberwiseClone();
        }
    }

    public sealed class MessageBody : ComplexProperty
    {
        /// <summary>
        /// The constructor is internal in this stub, so outside code can make a body only through
        /// the string conversion below, which gives HTML, unlike EWS, where MessageBody has public
        /// constructors, including one that takes a body type and text.
        /// </summary>
        internal MessageBody(BodyType bodyType, string text)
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
    }

    public class EmailAddress : ComplexProperty
    {
        public EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; set; }
    }

    public sealed class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress) : base(smtpAddress)
        {
        }
    }

    public sealed class Flag : ComplexProperty
    {
        public ItemFlagStatus FlagStatus { get; set; }

        public DateTime CompleteDate { get; set; }
    }

    public sealed class VotingInformation : ComplexProperty
    {
        public string VotingResponse { get; internal set; }
    }

    public sealed class ArchiveTag : ComplexProperty
    {
    }

    public sealed class PolicyTag : ComplexProperty
    {
    }

    public sealed class MimeContent : ComplexProperty
    {
        internal MimeContent(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; private set; }
    }

    public sealed class InternetMessageHeader
    {
        internal InternetMessageHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    public sealed class StringList : List<string>
    {
    }

    public sealed class EmailAddressCollection : List<EmailAddress>
    {
    }

    public sealed class AttendeeCollection : List<Attendee>
    {
    }

    public sealed class InternetMessageHeaderCollection : List<InternetMessageHeader>
    {
    }

    public sealed class ExtendedPropertyCollection : List<ExtendedProperty>
    {
    }

    public abstract class PropertyDefinitionBase
    {
    }

    // A first-class property of an item, held under its name.
    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived");
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent");
    }

    public static class TaskSchema
    {
        public static readonly PropertyDefinition PercentComplete = new PropertyDefinition("PercentComplete");
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        private readonly string propertySet;       // a GUID, PublicStrings, or null for a tagged property

        public ExtendedPropertyDefinition(Guid propertySetId, int tag, MapiPropertyType mapiType) : this(propertySetId.ToString(), tag, null, mapiType)
        {
        }

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) : this(null, tag, null, mapiType)
        {
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType) : this(propertySet.ToString(), null, name, mapiType)
        {
        }

        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType) : this(propertySetId.ToString(), null, name, mapiType)
        {
        }

        private ExtendedPropertyDefinition(string propertySet, int? tag, string name, MapiPropertyType mapiType)
        {
            this.propertySet = propertySet;
            Tag = tag;
            Name = name;
            MapiType = mapiType;
        }

        internal int? Tag { get; private set; }

        public string Name { get; private set; }

        public MapiPropertyType MapiType { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ExtendedPropertyDefinition other && propertySet == other.propertySet && Tag == other.Tag
                && Name == other.Name && MapiType == other.MapiType;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(propertySet, Tag, Name, MapiType);
        }

        public static bool operator ==(ExtendedPropertyDefinition left, ExtendedPropertyDefinition right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ExtendedPropertyDefinition left, ExtendedPropertyDefinition right)
        {
            return !Equals(left, right);
        }
    }

    public sealed class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition propertyDefinition, object value)
        {
            PropertyDefinition = propertyDefinition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }

        public object Value { get; private set; }
    }

    // Thrown when a property is read that the item did not receive when it was found or loaded.
    public class PropertyException : Exception
    {
        internal PropertyException(string message) : base(message)
        {
        }
    }
}
