/*
 * Converts objects to and from JSON text with DataContractJsonSerializer; the known types let it
 * handle the extra types listed. Serializing writes into a memory stream and reads it back as
 * text, and deserializing reads the string's UTF-8 bytes.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Updater.Classes
{
    using System;
    using System.Xml.Serialization;

    public static class Serialization
    {
        public static string SerializeJson(object obj, Type[] knownTypes)
        {
            using (var msObj = new MemoryStream())
            {

                // The contract is taken from the object's runtime type, not from the parameter's
                // declared type.
                var serialiser = new DataContractJsonSerializer(obj.GetType(),knownTypes);
                serialiser.WriteObject(msObj, obj);
                // Rewind after writing, or the reader starts at the end and returns an empty
                // string.
                msObj.Position = 0;
                using (var sr = new StreamReader(msObj))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public static Object DeserializeJson(string json, Type type, Type[] knownTypes)
        {
            using (var msObj = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var serialiser = new DataContractJsonSerializer(type, knownTypes);
                return serialiser.ReadObject(msObj);
            }
        }
    }
}
