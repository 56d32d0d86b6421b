// Stand-in for the CWM parser library, an outside library that can't be had here. It reads the
// CWM (XMI 1.1) export, writes and reads the parameter file and the correspondence file, and
// makes or updates universes through the designer stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BusinessObjects.Bridges.Common.DesignerSdkWrapper;

namespace BusinessObjects.Bridges.Common.Parser
{
    public enum TreeDataStatus
    {
        UNCHANGED,
        NEW,
        DELETED,
    }

    /// <summary>
    /// A node of a tree: below a root the databases, below them the tables, then the columns.
    /// </summary>
    public class TreeDataObject
    {
        public string Name { get; set; }
        public TreeDataStatus Status { get; set; }
        public List<TreeDataObject> ChildNodes { get; } = new List<TreeDataObject>();
    }

    public class LogManager
    {
        public bool Localize { get; set; }
    }

    /// <summary>
    /// A loaded CWM export and, for an update, its correspondence document.
    /// </summary>
    public class CWMDocument
    {
        #region "Public properties"

        public enum eFormat
        {
            eCWMR,
        }

        public enum eOptionUniverse
        {
            NO_CHECK_EXISTING_UNIVERSE,
            REPLACE_EXISTING_UNIVERSE,
        }

        public enum eOptionTechnicalDescription
        {
            EXISTANT_EMPTY_DISPLAY,
        }

        public enum eOptionBusinessName
        {
            CREATE_DELETED_EMPTY_CELL,
        }

        public enum eOptionDescription
        {
            CREATE_DELETED_EMPTY_CELL,
        }

        /// <summary>
        /// Null when the file is missing or is not well-formed XML.
        /// </summary>
        public XmlDocument RootNode;

        /// <summary>
        /// True when the root element is not XMI.
        /// </summary>
        public bool invalid;

        public LogManager logMgr = new LogManager();

        public eOptionTechnicalDescription OptionTechnicalDescription { get; set; }

        #endregion

        #region "Public methods"

        public CWMDocument(string szFile, eFormat eFileFormat, string szAction, eOptionUniverse eUniverseOption, string szLog)
        {
            this.RootNode = XmlTools.load(szFile);
            this.invalid = this.RootNode != null && this.RootNode.DocumentElement.Name != "XMI";
        }

        /// <summary>
        /// Also loads szCorrespFile when it exists; the correspondence is written to
        /// szCorrespFileForUpdate.
        /// </summary>
        public CWMDocument(string szFile, eFormat eFileFormat, string szCorrespFile, string szCorrespFileForUpdate, string szAction, eOptionBusinessName eBusinessName, eOptionDescription eDescription, string szLog)
            : this(szFile, eFileFormat, szAction, eOptionUniverse.NO_CHECK_EXISTING_UNIVERSE, szLog)
        {
            this.m_oCorrespDocument = XmlTools.load(szCorrespFile);
            this.m_szCorrespFileForUpdate = szCorrespFileForUpdate;
        }

        public XmlDocument getCorrespDocument()
        {
            return this.m_oCorrespDocument;
        }

        internal void setCorrespDocument(XmlDocument oCorrespDocument)
        {
            this.m_oCorrespDocument = oCorrespDocument;
            if (!string.IsNullOrEmpty(this.m_szCorrespFileForUpdate))
            {
                oCorrespDocument.Save(this.m_szCorrespFileForUpdate);
            }
        }

        #endregion

        #region "private Data"

        private XmlDocument m_oCorrespDocument;
        private string m_szCorrespFileForUpdate;

        #endregion
    }

    /// <summary>
    /// A catalog or package of the export; with a parent node it adds its tables and columns there.
    /// </summary>
    public class Database
    {
        public string baseName;

        public Database(XmlNode oNode, TreeDataObject oParentNode, CWMDocument oDocument, object oOwner)
        {
            XmlElement oDatabase = (XmlElement)oNode;
            this.baseName = oDatabase.GetAttribute("name");
            if (oParentNode == null)
            {
                return;
            }

            TreeDataObject oDatabaseNode = new TreeDataObject { Name = this.baseName };
            foreach (XmlElement oTable in oDatabase.GetElementsByTagName("CWMRDB:Table"))
            {
                TreeDataObject oTableNode = new TreeDataObject { Name = oTable.GetAttribute("name") };
                foreach (XmlElement oColumn in oTable.GetElementsByTagName("CWMRDB:Column"))
                {
                    oTableNode.ChildNodes.Add(new TreeDataObject { Name = oColumn.GetAttribute("name") });
                }
                oDatabaseNode.ChildNodes.Add(oTableNode);
            }
            oParentNode.ChildNodes.Add(oDatabaseNode);
        }
    }

    public class CWMParserForApplication
    {
        public CWMParserForApplication(CWMDocument oDocument)
        {
            this.m_oDocument = oDocument;
        }

        /// <summary>
        /// Adds the database named szDatabase under oTree; an unknown name adds nothing.
        /// </summary>
        public void parseXmlFile(string szDatabase, TreeDataObject oTree)
        {
            XmlElement oContent = this.m_oDocument.RootNode?.DocumentElement["XMI.content"];
            if (oContent == null)
            {
                return;
            }

            foreach (XmlNode oNode in oContent.ChildNodes)
            {
                if ((oNode.Name == "CWMRDB:Catalog" || oNode.Name == "CWM:Package") && ((XmlElement)oNode).GetAttribute("name") == szDatabase)
                {
                    new Database(oNode, oTree, this.m_oDocument, null);
                    return;
                }
            }
        }

        private CWMDocument m_oDocument;
    }

    /// <summary>
    /// Writes the parameter file: the run's values, then each table and column with its status.
    /// </summary>
    public class CWMFileGenerator
    {
        public CWMFileGenerator(string szParamFile, string szAction, string szUniverseName, string szDatabase, string szConnection, int nConnectionType)
        {
            this.m_szParamFile = szParamFile;
            this.m_aszAttributes = new string[] { "action", szAction, "universe", szUniverseName, "database", szDatabase, "connection", szConnection, "connectionType", nConnectionType.ToString() };
        }

        public void generateParamFile(TreeDataObject oDatabaseNode)
        {
            XmlDocument oDocument = new XmlDocument();
            XmlElement oRoot = XmlTools.appendElement(oDocument, "Parameters", this.m_aszAttributes);
            foreach (TreeDataObject oTable in oDatabaseNode.ChildNodes)
            {
                XmlElement oTableNode = XmlTools.appendElement(oRoot, "Table", "name", oTable.Name, "status", oTable.Status.ToString());
                foreach (TreeDataObject oColumn in oTable.ChildNodes)
                {
                    XmlTools.appendElement(oTableNode, "Column", "name", oColumn.Name, "status", oColumn.Status.ToString());
                }
            }
            oDocument.Save(this.m_szParamFile);
        }

        private string m_szParamFile;
        private string[] m_aszAttributes;
    }

    /// <summary>
    /// Makes or updates a universe in the designer from the parameter file.
    /// </summary>
    public class CWMParser
    {
        #region "Public methods"

        public CWMParser(string szParamFile, IDesignerSdkWrapper iDesigner, CWMDocument oDocument)
        {
            this.m_oParameters = XmlTools.load(szParamFile).DocumentElement;
            this.m_iDesigner = iDesigner;
        }

        /// <summary>
        /// A class per table with an object per column; saved only when szSaveOption is AUTO.
        /// </summary>
        public void createUniverseWithParamFile(string szSaveOption)
        {
            DsUniverse oUniverse = this.m_iDesigner.createUniverse(this.m_oParameters.GetAttribute("universe"), this.m_oParameters.GetAttribute("connection"));
            foreach (XmlElement oTable in this.m_oParameters.SelectNodes("Table"))
            {
                this.addClass(oUniverse, oTable);
            }
            if (szSaveOption == "AUTO")
            {
                this.m_iDesigner.saveUniverse("");
            }
        }

        /// <summary>
        /// Applies the NEW and DELETED statuses to the active universe; with AUTO it is saved to
        /// szUniverseFile, or to its own file when that is empty.
        /// </summary>
        public void updateUniverseWithParamFile(string szUniverseName, string szUniverseFile, string szDatabase, string szSaveOption)
        {
            DsUniverse oUniverse = this.m_iDesigner.ActiveUniverse;
            foreach (XmlElement oTable in this.m_oParameters.SelectNodes("Table"))
            {
                string szTable = oTable.GetAttribute("name");
                string szTableStatus = oTable.GetAttribute("status");
                if (szTableStatus == "NEW")
                {
                    this.addClass(oUniverse, oTable);
                    continue;
                }
                if (szTableStatus == "DELETED")
                {
                    oUniverse.Classes.Remove(findClass(oUniverse, szTable));
                    continue;
                }

                DsClass oTableClass = findClass(oUniverse, szTable);
                foreach (XmlElement oColumn in oTable.SelectNodes("Column"))
                {
                    string szSelect = szTable + "." + oColumn.GetAttribute("name");
                    if (oColumn.GetAttribute("status") == "NEW")
                    {
                        oTableClass.Objects.Add(new DsObject { Name = oColumn.GetAttribute("name"), Select = szSelect });
                    }
                    else if (oColumn.GetAttribute("status") == "DELETED")
                    {
                        oUniverse.Classes.ForEach(oClass => oClass.Objects.RemoveAll(oObject => oObject.Select == szSelect));
                    }
                }
            }
            if (szSaveOption == "AUTO")
            {
                this.m_iDesigner.saveUniverse(szUniverseFile);
            }
        }

        #endregion

        #region "private methods"

        private void addClass(DsUniverse oUniverse, XmlElement oTable)
        {
            string szTable = oTable.GetAttribute("name");
            DsClass oClass = new DsClass { Name = szTable };
            foreach (XmlElement oColumn in oTable.SelectNodes("Column"))
            {
                oClass.Objects.Add(new DsObject { Name = oColumn.GetAttribute("name"), Select = szTable + "." + oColumn.GetAttribute("name") });
            }
            oUniverse.Classes.Add(oClass);
        }

        /// <summary>
        /// The class of a table is the one whose objects select from it.
        /// </summary>
        private static DsClass findClass(DsUniverse oUniverse, string szTable)
        {
            return oUniverse.Classes.Find(oClass => oClass.Objects.Exists(oObject => oObject.Select.StartsWith(szTable + ".")));
        }

        #endregion

        #region "private Data"

        private XmlElement m_oParameters;
        private IDesignerSdkWrapper m_iDesigner;

        #endregion
    }

    /// <summary>
    /// A universe opened for an update, and its correspondence: one entry per object, with the
    /// table and column of its select.
    /// </summary>
    public class BOUniverse
    {
        #region "Public methods"

        /// <summary>
        /// Universe stays null when the file can't be opened or holds another universe.
        /// </summary>
        public BOUniverse(string szUniverseFile, string szUniverseName, IDesignerSdkWrapper iDesigner, CWMDocument oDocument, string szReferenceFileDir)
        {
            this.m_oDocument = oDocument;
            DsUniverse oUniverse = iDesigner.openUniverse(szUniverseFile);
            if (oUniverse != null && oUniverse.Name == szUniverseName)
            {
                this.Universe = oUniverse;
            }
        }

        public DsUniverse Universe { get; }

        public void createCorrespDocument(string szDatabase)
        {
            XmlDocument oCorrespDocument = new XmlDocument();
            XmlElement oRoot = XmlTools.appendElement(oCorrespDocument, "Correspondence", "database", szDatabase);
            this.getEntries().ForEach(aszEntry => XmlTools.appendElement(oRoot, "Entry", aszEntry));
            this.m_oDocument.setCorrespDocument(oCorrespDocument);
        }

        /// <summary>
        /// Entries whose object is gone leave, objects not listed get an entry.
        /// </summary>
        public void updateCorrespDocument()
        {
            XmlDocument oCorrespDocument = this.m_oDocument.getCorrespDocument();
            XmlElement oRoot = oCorrespDocument.DocumentElement;
            List<string[]> aaszMissing = this.getEntries();
            foreach (XmlElement oEntry in oRoot.SelectNodes("Entry").Cast<XmlElement>().ToList())
            {
                int nIndex = aaszMissing.FindIndex(aszEntry => Enumerable.Range(0, 4).All(i => oEntry.GetAttribute(aszEntry[2 * i]) == aszEntry[2 * i + 1]));
                if (nIndex < 0)
                {
                    oRoot.RemoveChild(oEntry);
                }
                else
                {
                    aaszMissing.RemoveAt(nIndex);
                }
            }
            aaszMissing.ForEach(aszEntry => XmlTools.appendElement(oRoot, "Entry", aszEntry));
            this.m_oDocument.setCorrespDocument(oCorrespDocument);
        }

        /// <summary>
        /// Adds under oTree the correspondence's database with its tables and columns.
        /// </summary>
        public void parseUniverseForUpdate(TreeDataObject oTree)
        {
            XmlElement oRoot = this.m_oDocument.getCorrespDocument().DocumentElement;
            TreeDataObject oDatabaseNode = new TreeDataObject { Name = oRoot.GetAttribute("database") };
            foreach (XmlElement oEntry in oRoot.SelectNodes("Entry"))
            {
                string szTable = oEntry.GetAttribute("table");
                string szColumn = oEntry.GetAttribute("column");
                TreeDataObject oTableNode = oDatabaseNode.ChildNodes.Find(oNode => oNode.Name == szTable);
                if (oTableNode == null)
                {
                    oTableNode = new TreeDataObject { Name = szTable };
                    oDatabaseNode.ChildNodes.Add(oTableNode);
                }
                if (!oTableNode.ChildNodes.Exists(oNode => oNode.Name == szColumn))
                {
                    oTableNode.ChildNodes.Add(new TreeDataObject { Name = szColumn });
                }
            }
            oTree.ChildNodes.Add(oDatabaseNode);
        }

        #endregion

        #region "private methods"

        /// <summary>
        /// The attribute name and value pairs of one entry per object of the universe.
        /// </summary>
        private List<string[]> getEntries()
        {
            List<string[]> aaszEntries = new List<string[]>();
            foreach (DsClass oClass in this.Universe.Classes)
            {
                foreach (DsObject oObject in oClass.Objects)
                {
                    string[] aszSelect = oObject.Select.Split('.', 2);
                    aaszEntries.Add(new string[] { "class", oClass.Name, "object", oObject.Name, "table", aszSelect[0], "column", aszSelect[aszSelect.Length - 1] });
                }
            }
            return aaszEntries;
        }

        #endregion

        #region "private Data"

        private CWMDocument m_oDocument;

        #endregion
    }

    public static class TreeDataObjectTools
    {
        /// <summary>
        /// Compares the first database of each tree: what only the export has is copied into the
        /// universe tree as NEW, what only the universe tree has is marked DELETED.
        /// </summary>
        public static void compare(TreeDataObject oCWMTree, TreeDataObject oUniverseTree)
        {
            compareChildren(oCWMTree.ChildNodes[0], oUniverseTree.ChildNodes[0]);
        }

        private static void compareChildren(TreeDataObject oCWMNode, TreeDataObject oUniverseNode)
        {
            foreach (TreeDataObject oUniverseChild in oUniverseNode.ChildNodes)
            {
                if (!oCWMNode.ChildNodes.Exists(oNode => oNode.Name == oUniverseChild.Name))
                {
                    oUniverseChild.Status = TreeDataStatus.DELETED;
                }
            }
            foreach (TreeDataObject oCWMChild in oCWMNode.ChildNodes)
            {
                TreeDataObject oUniverseChild = oUniverseNode.ChildNodes.Find(oNode => oNode.Name == oCWMChild.Name);
                if (oUniverseChild == null)
                {
                    oUniverseNode.ChildNodes.Add(copyAsNew(oCWMChild));
                }
                else
                {
                    compareChildren(oCWMChild, oUniverseChild);
                }
            }
        }

        private static TreeDataObject copyAsNew(TreeDataObject oNode)
        {
            TreeDataObject oCopy = new TreeDataObject { Name = oNode.Name, Status = TreeDataStatus.NEW };
            oCopy.ChildNodes.AddRange(oNode.ChildNodes.ConvertAll(copyAsNew));
            return oCopy;
        }
    }
}
