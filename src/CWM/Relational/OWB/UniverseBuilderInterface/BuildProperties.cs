/*
 * Holds the settings for one universe build or update run: source CWM file, parameter file, chosen
 * database and universe name, connection, the save and replace flags, and the CWM document kept
 * between the update steps. The constructor fills defaults from the PathConfiguration it is given.
 * Most members are plain get/set pairs over private fields. The members that do logic turn stored
 * values into the strings and options that UniverseBuilder passes to CWMFileGenerator, CWMDocument
 * and CWMParser: Action, getSaveUniverseOption and getCreateUpdateUniverseOption.
 */
using System;
using BusinessObjects.Bridges.Plugin.Common.Tools;
using BusinessObjects.Bridges.Common.DesignerSdkWrapper;
using BusinessObjects.Bridges.Common.Parser;

namespace BusinessObjects.Bridges.Plugin.CWM.Relational.OWB.UniverseBuilderInterface
{
    public class BuildProperties
    {
        #region "Public Properties"

        /// <summary>
        /// Only CreateUniverse and UpdateUniverse get their own string in Action; ExportUniverse
        /// and UnknownAction both fall through to "CREATE".
        /// </summary>
        public enum tActionType
        {
            CreateUniverse,
            UpdateUniverse,
            ExportUniverse,
            UnknownAction,
        }

        public enum tReferenceFileType
        {
            Default,
            Custom,
        }

        /// <summary>
        /// oConfiguration must not be null, because its ParamFilesPath and LogFilesPath are read at
        /// once and the object is kept for the Configuration property.
        /// </summary>
        public BuildProperties(PathConfiguration oConfiguration)
        {
            m_PathConfiguration = oConfiguration;

            m_szCWMFile = "";
            m_szDefaultXMLFileSourceFolder = "";
            // A literal backslash joins the folder and the file name, so a ParamFilesPath of
            // "C:\App\Param Files" gives "C:\App\Param Files\param.xml".
            m_szParameterFile = oConfiguration.ParamFilesPath + @"\param.xml";
            m_szReferenceFile = "";
            m_szTracesDirectory = oConfiguration.LogFilesPath;
            m_szActiveDatabase = "";
            m_szUniverseName = "";

            // UnknownAction is the starting value, so Action returns "CREATE" until ActionType is
            // set.
            m_tActionType = tActionType.UnknownAction;
            m_szActiveConnection = "";
            m_eActiveConnectionType = DsConnectionType.dsSQLConnection;
            // With these defaults getCreateUpdateUniverseOption returns NO_CHECK_EXISTING_UNIVERSE
            // and getSaveUniverseOption returns "AUTO".
            m_bReplaceExistingUniverse = false;
            m_bSaveUniverseAutomatically = true;

            m_szUniverseFile = "";

            // Stays null until UniverseBuilder.createBOTreeDataObjectForUpdate succeeds;
            // UniverseBuilder.updateUniverse dereferences it through assignUpdateOptions.
            m_CWMDocumentForUpdate = null;

            m_tReferenceFileType = tReferenceFileType.Default;

            // Copied onto CWMDocumentForUpdate by UniverseBuilder.assignUpdateOptions just before
            // an update runs.
            m_eOptionTechnicalDescription = CWMDocument.eOptionTechnicalDescription.EXISTANT_EMPTY_DISPLAY;

        }


        public string CWMFile
        {
            get
            {
                return m_szCWMFile;
            }

            set
            {
                m_szCWMFile = value;
            }
        }


        public string ReferenceFile
        {
            get
            {
                return m_szReferenceFile;
            }

            set
            {
                m_szReferenceFile = value;
            }
        }

        public string ParameterFile
        {
            get
            {
                return m_szParameterFile;
            }

            set
            {
                m_szParameterFile = value;
            }
        }


        public string ActiveDatabase
        {
            get
            {
                return m_szActiveDatabase;
            }

            set
            {
                m_szActiveDatabase = value;
            }
        }

        public string UniverseName
        {
            get
            {
                return m_szUniverseName;
            }

            set
            {
                m_szUniverseName = value;
            }
        }

        public string DefaultXMLFileSourceFolder
        {
            get
            {
                return m_szDefaultXMLFileSourceFolder;
            }

            set
            {
                m_szDefaultXMLFileSourceFolder = value;
            }
        }

        

        public tActionType ActionType
        {
            get
            {
                return m_tActionType;
            }

            set
            {
                m_tActionType = value;
            }
        }

        public tReferenceFileType ReferenceFileType
        {
            get
            {
                return m_tReferenceFileType;
            }

            set
            {
                m_tReferenceFileType = value;
            }
        }


        /// <summary>
        /// Gives the action string that is passed to CWMFileGenerator and CWMDocument;
        /// UpdateUniverse gives "UPDATE", and every other value, including ExportUniverse and
        /// UnknownAction, gives "CREATE".
        /// </summary>
        public string Action
        {
            get {
                switch (this.ActionType)
                {
                    case tActionType.CreateUniverse:
                        return "CREATE";
                    case tActionType.UpdateUniverse:
                        return "UPDATE";
                    default:
                        return "CREATE";
                }
            }
        }

        /// <summary>
        /// Holds a connection name; createBOTreeDataObjectForUpdate overwrites it with the name of
        /// the designer's active universe connection.
        /// </summary>
        public string ActiveConnection
        {
            get
            {
                return m_szActiveConnection;
            }

            set
            {
                m_szActiveConnection = value;
            }
        }

        /// <summary>
        /// Defaults to dsSQLConnection and is passed to CWMFileGenerator as an int; an update run
        /// sets it from the named designer connection, or back to dsSQLConnection when the name is
        /// empty.
        /// </summary>
        public DsConnectionType ActiveConnectionType
        {
            get
            {
                return m_eActiveConnectionType;
            }

            set
            {
                m_eActiveConnectionType = value;
            }
        }

        public bool ReplaceExistingUniverse
        {
            get
            {
                return m_bReplaceExistingUniverse;
            }

            set
            {
                m_bReplaceExistingUniverse = value;
            }
        }

        public bool SaveUniverseAutomatically
        {
            get
            {
                return m_bSaveUniverseAutomatically;
            }

            set
            {
                m_bSaveUniverseAutomatically = value;
            }
        }



        public string TracesDirectory
        {
            get
            {
                return m_szTracesDirectory;
            }

            set
            {
                m_szTracesDirectory = value;
            }
        }

        /// <summary>
        /// Read-only: it is the object given to the constructor and cannot be replaced afterwards.
        /// </summary>
        public PathConfiguration Configuration
        {
            get
            {
                return m_PathConfiguration;
            }
        }

        public string UniverseFile
        {
            get
            {
                return m_szUniverseFile;
            }

            set
            {
                m_szUniverseFile = value;
            }
        }

        /// <summary>
        /// Shares the parsed CWM document between the two update steps:
        /// createBOTreeDataObjectForUpdate stores it and updateUniverse hands it to CWMParser.
        /// </summary>
        public CWMDocument CWMDocumentForUpdate
        {
            get
            {
                return m_CWMDocumentForUpdate;
            }

            set
            {
                m_CWMDocumentForUpdate = value;
            }
        }

        public CWMDocument.eOptionTechnicalDescription  OptionTechnicalDescription
        {
            get
            {
                return m_eOptionTechnicalDescription;
            }

            set
            {
                m_eOptionTechnicalDescription = value;
            }
        }



        #endregion

        #region "Public Methods"

        /// <summary>
        /// Turns SaveUniverseAutomatically into the save mode string the parser expects: true gives
        /// "AUTO" and false gives "MAN".
        /// </summary>
        public string  getSaveUniverseOption()
        {
            if (this.SaveUniverseAutomatically == true)
            {
                return "AUTO";
            }
            return "MAN";
        }

        /// <summary>
        /// Turns ReplaceExistingUniverse into the universe option used when the creation
        /// CWMDocument is built: true gives REPLACE_EXISTING_UNIVERSE and false gives
        /// NO_CHECK_EXISTING_UNIVERSE.
        /// </summary>
        public CWMDocument.eOptionUniverse getCreateUpdateUniverseOption()
        {
            if (this.ReplaceExistingUniverse == true)
            {
                return CWMDocument.eOptionUniverse.REPLACE_EXISTING_UNIVERSE;
            }
            return CWMDocument.eOptionUniverse.NO_CHECK_EXISTING_UNIVERSE;

        }

        #endregion

        #region "Private Data"

        private tActionType m_tActionType;
        private string m_szActiveDatabase;
        private string m_szDefaultXMLFileSourceFolder;
        private string m_szCWMFile;
        private string m_szParameterFile;
        private string m_szReferenceFile;
        private string m_szUniverseName;

        private string m_szActiveConnection;
        private DsConnectionType m_eActiveConnectionType;
        private bool m_bReplaceExistingUniverse;
        private bool m_bSaveUniverseAutomatically;
        private PathConfiguration m_PathConfiguration;
        private string m_szTracesDirectory;

        private string m_szUniverseFile;
        private CWMDocument m_CWMDocumentForUpdate;
        private tReferenceFileType m_tReferenceFileType;
        private  CWMDocument.eOptionTechnicalDescription m_eOptionTechnicalDescription;

        #endregion
    }
}
