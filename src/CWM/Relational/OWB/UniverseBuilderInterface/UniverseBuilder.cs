/*
 * Drives universe creation and update from a CWM file, working through one BuildProperties object
 * and two TreeDataObject trees. For a creation, createCWMTreeDataObjectForCreation fills the CWM
 * tree, and buildUniverse then writes the parameter file from that tree's first child and creates
 * the universe. For an update, createCWMTreeDataObjectForUpdate and
 * createBOTreeDataObjectForUpdate fill both trees and store the CWM document and connection in the
 * properties. compareCWM_To_Universe compares the two trees, and updateUniverse writes the
 * parameter file from the BO tree and applies it. Each long step reports progress through
 * OnCompletedParseCWMFile.
 */
using System;
using System.Xml;
using BusinessObjects.Bridges.Common.DesignerSdkWrapper;
using BusinessObjects.Bridges.Plugin.Common.Tools;
using BusinessObjects.Bridges.Plugin.Common.Tools.Exceptions;
using BusinessObjects.Bridges.Common.Parser;



namespace BusinessObjects.Bridges.Plugin.CWM.Relational.OWB.UniverseBuilderInterface
{
    public class UniverseBuilder
    {
        #region "Event declaration"

        /// <summary>
        /// The handler gets a completion percentage; each reporting method raises 5 first and 100
        /// last, with steps such as 20, 40 and 60 in between.
        /// </summary>
        public delegate void CompletedParseCWMFileHandler(int nPercent);
        public event CompletedParseCWMFileHandler OnCompletedParseCWMFile;

        #endregion

        #region "Public properties"
        public BuildProperties ActiveProperties
        {
            get
            {
                return m_ActiveProperties;
            }

        }

        public TreeDataObject CWMTreeDataObject
        {
            get
            {
                return m_CWMTreeDataObject;
            }

            
        }

        public TreeDataObject BOTreeDataObject
        {
            get
            {
                return m_BOTreeDataObject;
            }


        }

        #endregion

        #region "Public methods"

        public UniverseBuilder(PathConfiguration oConfiguration)
        {
            m_ActiveProperties = new BuildProperties(oConfiguration);
            m_CWMTreeDataObject = new TreeDataObject();
            m_BOTreeDataObject = new TreeDataObject();
        }

        /// <summary>
        /// Finds the databases in a CWM file by walking the document, then each top-level element,
        /// then its "XMI.content" children, and adds one provider for each "CWMRDB:Catalog" or
        /// "CWM:Package" node. Names are not checked for duplicates, so two catalogs with the same
        /// baseName give two entries.
        /// </summary>
        public DatabaseProviderCollection getDatabaseList(string szCWMFile)
        {
            DatabaseProviderCollection oDatabaseCollection = new DatabaseProviderCollection();
            CWMDocument oCWMDoc;
            oCWMDoc = new CWMDocument(szCWMFile, CWMDocument.eFormat.eCWMR, "CREATE", CWMDocument.eOptionUniverse.NO_CHECK_EXISTING_UNIVERSE, "NO_LOG");

            if (oCWMDoc.RootNode == null)
            {
                // the xml file is malformed
                return oDatabaseCollection;
            }

            
            // A document that loaded but is flagged invalid gives an empty list rather than an
            // exception.
            if (oCWMDoc.invalid == true)
            {
                return oDatabaseCollection;
            }


            Database databaseNode = null;

            // Only a Document root is walked; any other root node type falls through and returns
            // the empty collection.
            if (oCWMDoc.RootNode.NodeType == XmlNodeType.Document)
            {
                foreach (XmlNode rootElemNode in oCWMDoc.RootNode.ChildNodes)
                {
                    if (rootElemNode.NodeType == XmlNodeType.Element)
                    {
                        foreach (XmlNode childRootElemNode in rootElemNode.ChildNodes)
                        {
                            if (childRootElemNode.Name.Equals("XMI.content"))
                            {
                                foreach (XmlNode XMIContentNode in childRootElemNode.ChildNodes)
                                {
                                    if ((XMIContentNode.Name.Equals("CWMRDB:Catalog")) || (XMIContentNode.Name.Equals("CWM:Package")))
                                    {
                                        // The Database is built with null context arguments, and
                                        // only its baseName is used here.
                                        databaseNode = new Database(XMIContentNode, null, oCWMDoc, null);
                                        oDatabaseCollection.Add(new DatabaseProvider (databaseNode.baseName));
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
            
            return oDatabaseCollection;
            
        }

        /// <summary>
        /// CWMTreeDataObject must already hold at least one child, because ChildNodes[0] is read;
        /// in practice this means createCWMTreeDataObjectForCreation has run first. The parameter
        /// file is written first because the CWMParser built below reads it from the same
        /// ParameterFile path.
        /// </summary>
        public void buildUniverse(IDesignerSdkWrapper iDesigner)
        {
            CWMFileGenerator CWMGeneratorObj = new CWMFileGenerator(this.ActiveProperties.ParameterFile, this.ActiveProperties.Action, this.ActiveProperties.UniverseName, this.ActiveProperties.ActiveDatabase, this.ActiveProperties.ActiveConnection, (int) this.ActiveProperties.ActiveConnectionType);
            CWMGeneratorObj.generateParamFile(this.CWMTreeDataObject.ChildNodes[0]);

            
            CWMDocument oCWMDocumentObj = new CWMDocument (this.ActiveProperties.CWMFile, CWMDocument.eFormat.eCWMR, this.ActiveProperties.Action, this.ActiveProperties.getCreateUpdateUniverseOption(), "NO_LOG");
            CWMParser oCWMParserObj = new CWMParser(this.ActiveProperties.ParameterFile, iDesigner, oCWMDocumentObj);
            oCWMParserObj.createUniverseWithParamFile(this.ActiveProperties.getSaveUniverseOption());
        }

        /// <summary>
        /// This must follow a successful createBOTreeDataObjectForUpdate, which fills
        /// BOTreeDataObject and sets CWMDocumentForUpdate; otherwise ChildNodes[0] or
        /// assignUpdateOptions fails.
        /// </summary>
        public void updateUniverse(IDesignerSdkWrapper iDesigner)
        {
            CWMFileGenerator CWMGeneratorObj = new CWMFileGenerator(this.ActiveProperties.ParameterFile, this.ActiveProperties.Action, this.ActiveProperties.UniverseName, this.ActiveProperties.ActiveDatabase, this.ActiveProperties.ActiveConnection, (int)this.ActiveProperties.ActiveConnectionType);
            CWMGeneratorObj.generateParamFile(this.BOTreeDataObject.ChildNodes[0]);

            // The technical-description option is copied onto the stored document before the
            // parser is given that document.
            this.assignUpdateOptions();
            CWMParser oCWMParserObj = new CWMParser(this.ActiveProperties.ParameterFile, iDesigner, this.ActiveProperties.CWMDocumentForUpdate);
            oCWMParserObj.updateUniverseWithParamFile(this.ActiveProperties.UniverseName, "", this.ActiveProperties.ActiveDatabase, this.ActiveProperties.getSaveUniverseOption());
        }

        /// <summary>
        /// Rebuilds the CWM tree for one database from a document opened in "CREATE" mode, raising
        /// progress at 5, 20, 40, 60 and 100.
        /// </summary>
        public void createCWMTreeDataObjectForCreation(string szCWMFile, string szActiveDatabase)
        {
            this.delegate_CompletedParseCWMFile(5);
            CWMDocument oCWMDocument = new CWMDocument(szCWMFile, CWMDocument.eFormat.eCWMR, "CREATE", CWMDocument.eOptionUniverse.NO_CHECK_EXISTING_UNIVERSE, "NO_LOG");
            this.delegate_CompletedParseCWMFile(20);

            // The tree is cleared first so that a second call replaces the earlier result instead
            // of adding to it.
            this.m_CWMTreeDataObject.ChildNodes.Clear();
            this.delegate_CompletedParseCWMFile(40);

            oCWMDocument.logMgr.Localize = false;
            CWMParserForApplication oParser = new CWMParserForApplication(oCWMDocument);

            this.delegate_CompletedParseCWMFile(60);
            oParser.parseXmlFile(szActiveDatabase, this.m_CWMTreeDataObject);
            this.delegate_CompletedParseCWMFile(100);
        }

        /// <summary>
        /// Same steps as the creation variant; the only difference is that the document is opened
        /// with the "UPDATE" action.
        /// </summary>
        public void createCWMTreeDataObjectForUpdate(string szCWMFile, string szActiveDatabase)
        {
            this.delegate_CompletedParseCWMFile(5);
            CWMDocument oCWMDocument = new CWMDocument(szCWMFile, CWMDocument.eFormat.eCWMR, "UPDATE", CWMDocument.eOptionUniverse.NO_CHECK_EXISTING_UNIVERSE, "NO_LOG");
            this.delegate_CompletedParseCWMFile(20);

            this.m_CWMTreeDataObject.ChildNodes.Clear();
            this.delegate_CompletedParseCWMFile(40);

            oCWMDocument.logMgr.Localize = false;
            CWMParserForApplication oParser = new CWMParserForApplication(oCWMDocument);

            this.delegate_CompletedParseCWMFile(60);
            oParser.parseXmlFile(szActiveDatabase, this.m_CWMTreeDataObject);
            this.delegate_CompletedParseCWMFile(100);
        }

        /// <summary>
        /// Builds the BO tree from an existing universe. It opens the CWM document with the
        /// correspondence files, loads the universe, creates or updates the correspondence
        /// document, then parses the universe into BOTreeDataObject. It returns false and stops at
        /// 40 percent when the universe cannot be loaded; in that case the BO tree is left empty
        /// and the properties are unchanged.
        /// </summary>
        public bool createBOTreeDataObjectForUpdate(string szCWMFile, string paramUniverseFileName, string paramUniverseName, string paramCorrespFile, string paramCorrespFileForUpdate, string paramOptionCreateUpdate, IDesignerSdkWrapper iDesignerWrapper, string paramReferenceFileDir)
        {
            this.delegate_CompletedParseCWMFile(5);
            // build the CWM document
            CWMDocument oCWMDoc = new CWMDocument(szCWMFile, 
                                                  CWMDocument.eFormat.eCWMR,
                                                  paramCorrespFile,
                                                  paramCorrespFileForUpdate,
                                                  paramOptionCreateUpdate,
                                                  CWMDocument.eOptionBusinessName.CREATE_DELETED_EMPTY_CELL,
                                                  CWMDocument.eOptionDescription.CREATE_DELETED_EMPTY_CELL,
                                                  "NO_LOG");
            this.delegate_CompletedParseCWMFile(20);

            this.m_BOTreeDataObject.ChildNodes.Clear();
            this.delegate_CompletedParseCWMFile(40);

            oCWMDoc.logMgr.Localize = false;

            // build the universe document
            BOUniverse oBOUniverse = new BOUniverse(paramUniverseFileName, paramUniverseName, iDesignerWrapper, oCWMDoc, paramReferenceFileDir);
            if (oBOUniverse.Universe == null)
            {
                return false;
            }

            this.delegate_CompletedParseCWMFile(60);


            // With no existing correspondence document, a new one is built for ActiveDatabase, so
            // that property should be set before this call.
            if (oCWMDoc.getCorrespDocument() == null)
            {
                // update with new corresp file
                oBOUniverse.createCorrespDocument(this.ActiveProperties.ActiveDatabase);
            }
            else
            {
                // update from an existing corresp file
                oBOUniverse.updateCorrespDocument();
            }
            this.delegate_CompletedParseCWMFile(70);


        

            oBOUniverse.parseUniverseForUpdate(this.m_BOTreeDataObject);

            // The connection name comes from the designer's active universe; an empty name skips
            // the lookup in Connections and falls back to dsSQLConnection.
            ActiveProperties.ActiveConnection = iDesignerWrapper.ActiveUniverse.Connection;
            if (ActiveProperties.ActiveConnection.Length > 0)
            {
                ActiveProperties.ActiveConnectionType = iDesignerWrapper.Connections[ActiveProperties.ActiveConnection].Type;
            }
            else
            {
                ActiveProperties.ActiveConnectionType = DsConnectionType.dsSQLConnection;
            }

            

            // The document is stored so that updateUniverse can reuse it instead of parsing the
            // CWM file again.
            ActiveProperties.CWMDocumentForUpdate = oCWMDoc;


            this.delegate_CompletedParseCWMFile(100);
            return true;
        }

        /// <summary>
        /// Compares the CWM tree with the BO tree, so both trees should be built before this is
        /// called.
        /// </summary>
        public void compareCWM_To_Universe()
        {
            this.delegate_CompletedParseCWMFile(5);
            TreeDataObjectTools.compare(this.m_CWMTreeDataObject, this.m_BOTreeDataObject);
            this.delegate_CompletedParseCWMFile(100);
        }

        #endregion

        #region "private methods"

        

        /// <summary>
        /// The event is copied to a local before the null check, so that removing a handler between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        public void delegate_CompletedParseCWMFile(int nPercent)
        {
            CompletedParseCWMFileHandler handler = OnCompletedParseCWMFile;
            if (handler != null)
            {
                handler(nPercent);
            }
        }

        /// <summary>
        /// Throws NullReferenceException when CWMDocumentForUpdate has not been set by
        /// createBOTreeDataObjectForUpdate.
        /// </summary>
        private void assignUpdateOptions()
        {
            ActiveProperties.CWMDocumentForUpdate.OptionTechnicalDescription = ActiveProperties.OptionTechnicalDescription;
        }

        #endregion

        #region "private Data"

        private BuildProperties m_ActiveProperties;
        private TreeDataObject m_CWMTreeDataObject;
        private TreeDataObject m_BOTreeDataObject;

        #endregion
    }

}
