// Stand-in for the designer's Microsoft.Windows.Design.Metadata API: a builder that gathers attributes for
// types and their members, and the table that a designer reads them back from.
using System;
using System.Collections.Generic;

namespace Microsoft.Windows.Design.Metadata
{
    public interface IProvideAttributeTable
    {
        AttributeTable AttributeTable { get; }
    }

    public sealed class AttributeTableBuilder
    {
        private readonly Dictionary<Type, Dictionary<string, List<Attribute>>> _attributes =
            new Dictionary<Type, Dictionary<string, List<Attribute>>>();

        public void AddCustomAttributes(Type type, params Attribute[] attributes)
        {
            AddCustomAttributes(type, string.Empty, attributes);
        }

        public void AddCustomAttributes(Type ownerType, string memberName, params Attribute[] attributes)
        {
            Dictionary<string, List<Attribute>> members;
            if (!_attributes.TryGetValue(ownerType, out members))
            {
                members = new Dictionary<string, List<Attribute>>();
                _attributes.Add(ownerType, members);
            }
            List<Attribute> list;
            if (!members.TryGetValue(memberName, out list))
            {
                list = new List<Attribute>();
                members.Add(memberName, list);
            }
            list.AddRange(attributes);
        }

        public AttributeTable CreateTable()
        {
            return new AttributeTable(_attributes);
        }
    }

    public sealed class AttributeTable
    {
        private readonly Dictionary<Type, Dictionary<string, List<Attribute>>> _attributes =
            new Dictionary<Type, Dictionary<string, List<Attribute>>>();

        internal AttributeTable(Dictionary<Type, Dictionary<string, List<Attribute>>> attributes)
        {
            foreach (KeyValuePair<Type, Dictionary<string, List<Attribute>>> type in attributes)
            {
                Dictionary<string, List<Attribute>> members = new Dictionary<string, List<Attribute>>();
                foreach (KeyValuePair<string, List<Attribute>> member in type.Value)
                {
                    members.Add(member.Key, new List<Attribute>(member.Value));
                }
                _attributes.Add(type.Key, members);
            }
        }

        /// <summary>The types that the table holds attributes for.</summary>
        public IEnumerable<Type> AttributedTypes
        {
            get { return _attributes.Keys; }
        }

        /// <summary>The names of the members of a type that the table holds attributes for.</summary>
        public IEnumerable<string> GetMemberNames(Type type)
        {
            Dictionary<string, List<Attribute>> members;
            if (!_attributes.TryGetValue(type, out members))
            {
                yield break;
            }
            foreach (string name in members.Keys)
            {
                if (name.Length > 0)
                {
                    yield return name;
                }
            }
        }

        public IEnumerable<Attribute> GetCustomAttributes(Type type)
        {
            return GetCustomAttributes(type, string.Empty);
        }

        public IEnumerable<Attribute> GetCustomAttributes(Type ownerType, string memberName)
        {
            Dictionary<string, List<Attribute>> members;
            List<Attribute> list;
            if (_attributes.TryGetValue(ownerType, out members) && members.TryGetValue(memberName, out list))
            {
                return list;
            }
            return new Attribute[0];
        }
    }
}
