// Stand-in for the designer program and its SDK wrapper, an outside library that can't be had
// here. It drives no real designer: it keeps universes as plain XML files in one folder.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BusinessObjects.Bridges.Common.DesignerSdkWrapper
{
    public enum DsConnectionType
    {
        dsSQLConnection,
    }

    /// <summary>
    /// A connection known to the designer, looked up by its name.
    /// </summary>
    public class DsConnection
    {
        public string Name { get; set; }
        public DsConnectionType Type { get; set; }
    }

    public class DsObject
    {
        public string Name { get; set; }
        public string Select { get; set; }
    }

    public class DsClass
    {
        public string Name { get; set; }
        public List<DsObject> Objects { get; } = new List<DsObject>();
    }

    /// <summary>
    /// A universe: its connection's name, the file it is kept in, and its classes.
    /// </summary>
    public class DsUniverse
    {
        public string Name { get; set; }
        public string Connection { get; set; }
        public string FileName { get; set; }
        public List<DsClass> Classes { get; } = new List<DsClass>();
    }

    public interface IDesignerSdkWrapper
    {
        DsUniverse ActiveUniverse { get; }
        Dictionary<string, DsConnection> Connections { get; }
        DsUniverse createUniverse(string szName, string szConnection);
        DsUniverse openUniverse(string szFile);
        void saveUniverse(string szFile);
    }

    /// <summary>
    /// Keeps a new universe as Name.unv in the folder it is made with.
    /// </summary>
    public class DesignerSdkWrapper : IDesignerSdkWrapper
    {
        #region "Public methods"

        public DesignerSdkWrapper(string szUniverseFolder)
        {
            this.m_szUniverseFolder = szUniverseFolder;
        }

        public DsUniverse ActiveUniverse { get; private set; }

        public Dictionary<string, DsConnection> Connections { get; } = new Dictionary<string, DsConnection>();

        public DsUniverse createUniverse(string szName, string szConnection)
        {
            this.ActiveUniverse = new DsUniverse { Name = szName, Connection = szConnection, FileName = Path.Combine(this.m_szUniverseFolder, szName + ".unv") };
            return this.ActiveUniverse;
        }

        /// <summary>
        /// Returns null, and keeps the active universe, when the file is missing or holds no universe.
        /// </summary>
        public DsUniverse openUniverse(string szFile)
        {
            XmlDocument oDocument = XmlTools.load(szFile);
            if (oDocument == null || oDocument.DocumentElement.Name != "Universe")
            {
                return null;
            }

            XmlElement oRoot = oDocument.DocumentElement;
            DsUniverse oUniverse = new DsUniverse { Name = oRoot.GetAttribute("name"), Connection = oRoot.GetAttribute("connection"), FileName = szFile };
            foreach (XmlElement oClassNode in oRoot.SelectNodes("Class"))
            {
                DsClass oClass = new DsClass { Name = oClassNode.GetAttribute("name") };
                foreach (XmlElement oObjectNode in oClassNode.SelectNodes("Object"))
                {
                    oClass.Objects.Add(new DsObject { Name = oObjectNode.GetAttribute("name"), Select = oObjectNode.GetAttribute("select") });
                }
                oUniverse.Classes.Add(oClass);
            }
            this.ActiveUniverse = oUniverse;
            return oUniverse;
        }

        /// <summary>
        /// Writes the active universe to szFile, or to its own file when szFile is empty.
        /// </summary>
        public void saveUniverse(string szFile)
        {
            DsUniverse oUniverse = this.ActiveUniverse;
            if (szFile.Length > 0)
            {
                oUniverse.FileName = szFile;
            }

            XmlDocument oDocument = new XmlDocument();
            XmlElement oRoot = XmlTools.appendElement(oDocument, "Universe", "name", oUniverse.Name, "connection", oUniverse.Connection);
            foreach (DsClass oClass in oUniverse.Classes)
            {
                XmlElement oClassNode = XmlTools.appendElement(oRoot, "Class", "name", oClass.Name);
                foreach (DsObject oObject in oClass.Objects)
                {
                    XmlTools.appendElement(oClassNode, "Object", "name", oObject.Name, "select", oObject.Select);
                }
            }
            oDocument.Save(oUniverse.FileName);
        }

        #endregion

        #region "private Data"

        private string m_szUniverseFolder;

        #endregion
    }

    /// <summary>
    /// Reading and writing of the small XML files the stand-ins keep.
    /// </summary>
    internal static class XmlTools
    {
        /// <summary>
        /// Returns null when the file is missing or is not well-formed XML.
        /// </summary>
        public static XmlDocument load(string szFile)
        {
            if (!File.Exists(szFile))
            {
                return null;
            }

            XmlDocument oDocument = new XmlDocument();
            try
            {
                oDocument.Load(szFile);
            }
            catch (XmlException)
            {
                return null;
            }
            return oDocument;
        }

        /// <summary>
        /// Appends an element with the given attribute name and value pairs, and returns it.
        /// </summary>
        public static XmlElement appendElement(XmlNode oParent, string szName, params string[] aszAttributes)
        {
            XmlElement oElement = (oParent.OwnerDocument ?? (XmlDocument)oParent).CreateElement(szName);
            for (int i = 0; i < aszAttributes.Length; i += 2)
            {
                oElement.SetAttribute(aszAttributes[i], aszAttributes[i + 1]);
            }
            oParent.AppendChild(oElement);
            return oElement;
        }
    }
}
