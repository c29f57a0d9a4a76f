// Stand-in for the SharpSerializer library (namespace Polenter.Serialization), which cannot be had here.
// It keeps an object graph in the XML file whose path the caller gives: the public read-write properties
// of each object, recursively, with the object's assembly-qualified type name, so that Deserialize gives
// back an instance of the saved type. Values are written culture-invariant. Supported values are those that
// the config and licence classes hold: strings, int, bool, enums, TimeSpan, lists, and objects made of
// these. Properties without a public getter and setter, and indexers, are skipped.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Polenter.Serialization
{
    /// <summary>
    /// Writes an object graph to an XML file and reads it back.
    /// </summary>
    public class SharpSerializer
    {
        private const string NullElement = "Null";
        private const string SimpleElement = "Simple";
        private const string ComplexElement = "Complex";
        private const string CollectionElement = "Collection";
        private const string NameAttribute = "name";
        private const string TypeAttribute = "type";

        /// <summary>
        /// Writes <paramref name="data"/> and everything reachable through its public read-write
        /// properties to the XML file <paramref name="filename"/>, replacing the file.
        /// </summary>
        public void Serialize(object data, string filename)
        {
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartDocument();
                WriteValue(writer, null, data);
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Reads an object graph written by <see cref="Serialize"/> from the XML file
        /// <paramref name="filename"/> and returns its root, an instance of the saved type.
        /// </summary>
        public object Deserialize(string filename)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(filename);
            return ReadValue(document.DocumentElement, typeof(object));
        }

        private static void WriteValue(XmlWriter writer, string name, object value)
        {
            if (value == null)
            {
                writer.WriteStartElement(NullElement);
                WriteName(writer, name);
                writer.WriteEndElement();
                return;
            }

            Type type = value.GetType();
            if (IsSimple(type))
            {
                writer.WriteStartElement(SimpleElement);
                WriteName(writer, name);
                writer.WriteString(ToText(value));
                writer.WriteEndElement();
                return;
            }

            var list = value as IList;
            writer.WriteStartElement(list != null ? CollectionElement : ComplexElement);
            WriteName(writer, name);
            writer.WriteAttributeString(TypeAttribute, type.AssemblyQualifiedName);
            if (list != null)
            {
                foreach (object item in list)
                {
                    WriteValue(writer, null, item);
                }
            }
            else
            {
                foreach (PropertyInfo property in GetProperties(type))
                {
                    WriteValue(writer, property.Name, property.GetValue(value, null));
                }
            }
            writer.WriteEndElement();
        }

        private static void WriteName(XmlWriter writer, string name)
        {
            if (name != null)
            {
                writer.WriteAttributeString(NameAttribute, name);
            }
        }

        private static object ReadValue(XmlElement element, Type declaredType)
        {
            switch (element.LocalName)
            {
                case NullElement:
                    return null;
                case SimpleElement:
                    return FromText(element.InnerText, declaredType);
                case CollectionElement:
                    return ReadCollection(element);
                case ComplexElement:
                    return ReadComplex(element);
                default:
                    throw new XmlException("Unexpected element <" + element.LocalName + "> in serialized data.");
            }
        }

        private static object ReadCollection(XmlElement element)
        {
            Type type = ResolveType(element.GetAttribute(TypeAttribute));
            Type itemType = GetItemType(type);
            var list = (IList)Activator.CreateInstance(type, nonPublic: true);
            foreach (XmlElement child in ChildElements(element))
            {
                list.Add(ReadValue(child, itemType));
            }
            return list;
        }

        private static object ReadComplex(XmlElement element)
        {
            Type type = ResolveType(element.GetAttribute(TypeAttribute));
            object instance = Activator.CreateInstance(type, nonPublic: true);
            Dictionary<string, PropertyInfo> properties = GetProperties(type).ToDictionary(p => p.Name);
            foreach (XmlElement child in ChildElements(element))
            {
                PropertyInfo property;
                // A property that the type no longer has is ignored.
                if (properties.TryGetValue(child.GetAttribute(NameAttribute), out property))
                {
                    property.SetValue(instance, ReadValue(child, property.PropertyType), null);
                }
            }
            return instance;
        }

        private static IEnumerable<XmlElement> ChildElements(XmlElement element)
        {
            return element.ChildNodes.OfType<XmlElement>();
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            var names = new HashSet<string>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetGetMethod() != null
                    && property.GetSetMethod() != null
                    && property.GetIndexParameters().Length == 0
                    && names.Add(property.Name))
                {
                    yield return property;
                }
            }
        }

        private static Type GetItemType(Type collectionType)
        {
            return collectionType.GetInterfaces()
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                .GetGenericArguments()[0];
        }

        private static Type ResolveType(string name)
        {
            Type type = Type.GetType(name, false);
            if (type == null)
            {
                // Internal types of assemblies that are loaded but not found by name (for example an
                // executable, or another version) are looked up among the loaded assemblies.
                type = Type.GetType(name, FindLoadedAssembly, null, false);
            }
            if (type == null)
            {
                throw new TypeLoadException("Cannot find the serialized type '" + name + "'.");
            }
            return type;
        }

        private static Assembly FindLoadedAssembly(AssemblyName name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
        }

        private static bool IsSimple(Type type)
        {
            return type == typeof(int)
                || type == typeof(bool)
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(TimeSpan);
        }

        private static string ToText(object value)
        {
            if (value is string text)
            {
                return text;
            }
            if (value is Enum)
            {
                return value.ToString();
            }
            if (value is TimeSpan timeSpan)
            {
                return timeSpan.ToString("c", CultureInfo.InvariantCulture);
            }
            if (value is bool flag)
            {
                return XmlConvert.ToString(flag);
            }
            return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return XmlConvert.ToBoolean(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
