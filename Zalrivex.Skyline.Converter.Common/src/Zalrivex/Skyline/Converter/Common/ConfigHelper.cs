/*
 * Reads and writes single settings values in one XML file shared by the converter application and
 * service. Each public call first runs CreateConfigFile, which creates the folder and an empty
 * Settings root if either is absent, then re-reads the whole file from disk. Nothing is cached, so
 * a value written by Save is seen by the next read. A setup failure is logged to the event log,
 * after which reads return null and Save does nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zalrivex.Skyline.Converter.Common
{
    public class ConfigHelper
    {
        static readonly string settingsFile = Path.Combine("C:\\Skyline", "PDFConverter.XML");

        /// <summary>
        /// Returns true once both the folder and the file exist; an existing file is left
        /// untouched, even if it is not valid XML.
        /// </summary>
        static bool CreateConfigFile()
        {
            DirectoryInfo direct = new DirectoryInfo("C:\\Skyline");
            if (!direct.Exists)
            {
                try
                {
                    direct.Create();
                }
                catch (Exception)
                {
                    EventLogHelper.WriteEventLog("Unable to create the directory C:\\Skyline", "CreateConfigFile", ConverterEnums.ErrLogType.Error);
                    return false;
                }
            }

            if (!File.Exists(settingsFile))
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Indent = true };
                try
                {
                    XmlWriter xmlWriter = XmlWriter.Create(settingsFile, xmlWriterSettings);
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteComment("Skyline PDF Converter Application and Service configuration file");
                    xmlWriter.WriteComment("First run date: " + DateTime.Now);
                    // Settings becomes the document root, under which Save appends new keys.
                    xmlWriter.WriteStartElement("Settings");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                catch (Exception e)
                {
                    EventLogHelper.WriteEventLog("Unable to create the configuration file C:\\Skyline\\PDFConverter.XML: " + e.Message, "CreateConfigFile", ConverterEnums.ErrLogType.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the text of the first element named key at any depth, or null when setup fails
        /// or no such element exists; an empty element gives an empty string.
        /// </summary>
        public static string GetString(string key)
        {
            if (!CreateConfigFile())
            {
                return null;
            }

            XDocument xdocument = XDocument.Parse(File.ReadAllText(settingsFile));
            if (xdocument.Root != null)
            {
                var element = xdocument.Descendants(key).FirstOrDefault();
                if (element != null) return element.Value;
            }
            return null;
        }

        public static bool? GetBoolean(string key)
        {
            if (!CreateConfigFile())
            {
                return null;
            }

            XDocument xdocument = XDocument.Parse(File.ReadAllText(settingsFile));
            if (xdocument.Root != null)
            {
                var element = xdocument.Descendants(key).FirstOrDefault();
                // The XElement cast accepts values such as "true", "false", "1" or "0" and throws
                // FormatException for other text, including an empty element.
                if (element != null) return (Boolean?)element;
            }
            return null;
        }

        public static int? GetInt(string key)
        {
            if (!CreateConfigFile())
            {
                return null;
            }

            XDocument xdocument = XDocument.Parse(File.ReadAllText(settingsFile));
            if (xdocument.Root != null)
            {
                var value = xdocument.Descendants(key).Select(t => t.Value).FirstOrDefault();
                // Convert.ToInt32 throws FormatException for empty or non-numeric text, and
                // OverflowException outside the Int32 range, for example "3000000000".
                if (value != null) return Convert.ToInt32(value);
            }

            return null;
        }

        public static void Save(string key, string value)
        {
            if (!CreateConfigFile())
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            // Clearing the resolver keeps LoadXml from fetching any external DTD or entity.
            doc.XmlResolver = null;
            doc.LoadXml(File.ReadAllText(settingsFile));
            // key must be a valid XML name because it serves both as this XPath query and as a new
            // element name; the first match at any depth is updated.
            XmlNode node = doc.SelectSingleNode("//" + key);
            if (node == null)
            {
                XmlElement element = doc.CreateElement(key);
                element.InnerText = value;
                // A missing key is appended as a direct child of the root.
                doc.DocumentElement.AppendChild(element);
            }
            else
            {
                node.InnerText = value;
            }
            doc.Save(settingsFile);
        }
    }
}
