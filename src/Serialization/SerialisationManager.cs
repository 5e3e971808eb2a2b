/*
 * Reads and writes data files. Generic Load and Save turn any XML-serializable type into a file
 * and back, with wrappers for projects, avatar data and scripts; LoadProject also fills a missing
 * id from the name. SaveBinary and LoadBinary use BinaryFormatter, and loading passes through
 * RestrictedBinder, which decides which type names may become objects.
 */
using PELVOTIX.Avatar;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using UnityEngine;
namespace PELVOTIX.Serialization
{

    public class SerialisationManager : MonoBehaviour
    {
        public static void LoadProject(string path, out ComicData targetProject)
        {
            Load(path, out targetProject);

            // A project file without an id gets its name as its id.
            if (targetProject.id == null)
            {
                targetProject.id = targetProject.name;
            }
        }

        public static void SaveProject(string path, ComicData project)
        {
            Save(path, project);
        }

        public static void LoadAvatarData(string path, out AvatarData targetAvatarData)
        {

            Load(path, out targetAvatarData);
        }

        public static void SaveAvatarData(string path, AvatarData avatarData)
        {
            Save(path, avatarData);

        }

        public static void LoadScript(string path, out ScriptData targetScript)
        {
            Load(path, out targetScript);
        }
        public static void SaveScript(string path, ScriptData script)
        {
            Save(path, script);
        }


        public static void Load<T>(string path, out T target)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // FileMode.Open throws when the file is missing.
            FileStream reader = new FileStream(path, FileMode.Open);
            // DTD processing is prohibited and no resolver is set, so the reader fetches no DTD or
            // external entity.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XmlReader xmlReader = XmlReader.Create(reader, settings);
            // The cast requires the file's root element to deserialize as T.
            target = (T)serializer.Deserialize(xmlReader);
            reader.Close();
        }

        public static void Save<T>(string path, T source)
        {
            XmlSerializer saver = new XmlSerializer(typeof(T));
            // FileMode.Create truncates an existing file or creates a new one.
            FileStream writer = new FileStream(path, FileMode.Create);
            saver.Serialize(writer, source);
            writer.Close();
        }

        /// <summary>
        /// An existing file is deleted first; on a serialization error the log is written, the
        /// partial file is removed and the error is rethrown.
        /// </summary>
        public static void SaveBinary<T>(string path, T source)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            if (File.Exists(path))
                File.Delete(path);
            FileStream stream = new FileStream(path, FileMode.Create);  
            try{
                formatter.Serialize(stream, source);
            }catch(System.Runtime.Serialization.SerializationException)
            {
                Debug.LogError("Binary Save - Serialisation error");
                stream.Close();
                File.Delete(path);
                throw;
            }


            stream.Close();
        }

        public static void LoadBinary<T>(string path, out T target)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder limits deserialized types to this assembly and the core library's
            // primitives, strings, Guids, arrays and generic collections.
            formatter.Binder = new RestrictedBinder();
            FileStream stream = new FileStream(path, FileMode.Open);
            target = (T)formatter.Deserialize(stream);
            stream.Close();

        }

        private sealed class RestrictedBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Unknown types, other core library types and types from any other assembly throw
            /// instead of being created.
            /// </summary>
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                System.Type type = System.Type.GetType(typeName + ", " + assemblyName, false);
                // For example, List<PageData> passes because its generic definition sits in the
                // core library's System.Collections.Generic namespace, while a core type such as
                // System.Text.StringBuilder is rejected.
                if (type == null || (type.Assembly != typeof(SerialisationManager).Assembly && (type.Assembly != typeof(object).Assembly
                    || !(type.IsPrimitive || type.IsArray || type == typeof(string) || type == typeof(System.Guid) || type.Namespace == "System.Collections.Generic"))))
                    throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
                return type;
            }
        }

    }
}
