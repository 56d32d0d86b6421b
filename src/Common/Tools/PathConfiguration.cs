using System;
using System.IO;
using BusinessObjects.Bridges.Plugin.Common.Tools.Exceptions;
using System.Reflection;

namespace BusinessObjects.Bridges.Plugin.Common.Tools
{
    /// <summary>
    /// Every folder is derived from the folder holding this assembly, so moving the binaries moves
    /// the reference, log, parameter and source folders with them.
    /// </summary>
    public sealed class PathConfiguration
    {
        #region properties
        /// <summary>
        /// retieves the path where the binaries are
        /// </summary>
        public String InstallPath
        {
            get
            {
                return m_szInstallPath;
            }
            set
            {
                m_szInstallPath = value;
            }
        }

        /// <summary>
        /// retrieves the reference files path
        /// </summary>
        public String ReferenceFilesPath
        {
            get
            {
                return m_szReferenceFilesPath;
            }
            set
            {
                m_szReferenceFilesPath = value;
            }
        }

        /// <summary>
        /// retrieves the log files path
        /// </summary>
        public String LogFilesPath
        {
            get
            {
                return m_szLogFilesPath;
            }
            set
            {
                m_szLogFilesPath = value;
            }
        }

        /// <summary>
        /// retrieves the param files path
        /// </summary>
        public String ParamFilesPath
        {
            get
            {
                return m_szParamFilesPath;
            }
            set
            {
                m_szParamFilesPath = value;
            }
        }

        /// <summary>
        /// retrieves the source files path
        /// </summary>
        public String SourceFilesPath
        {
            get
            {
                return m_szSourceFilesPath;
            }
            set
            {
                m_szSourceFilesPath = value;
            }
        }
            

        #endregion


        /// <summary>
        /// Simple constructor, it computes all the needed path
        /// based on the assembly position 
        /// </summary>
        public PathConfiguration()
        {
            /* compute the curent assembly path and depending on it compute other configuration values */
            String directorySeparatorString = Path.DirectorySeparatorChar.ToString();

			/* normalize the assembly path to be independent on the opearating system */
            String assemblyPath = Assembly.GetExecutingAssembly().Location;
            // The cut position comes from the path before slashes are replaced, which gives the
            // same result since the replacement keeps the length. For example C:\App\bin\tool.dll
            // becomes C:\App\bin. A path with no separator would make the index -1 and Substring
            // throw.
            assemblyPath = assemblyPath.Replace("/", directorySeparatorString).Substring(0, assemblyPath.LastIndexOf(directorySeparatorString));

            m_szInstallPath = assemblyPath;
            // The folder names contain spaces, so anything that passes these paths on a command
            // line must quote them.
            m_szReferenceFilesPath = m_szInstallPath + directorySeparatorString + "Reference Files";
            m_szLogFilesPath = m_szInstallPath + directorySeparatorString + "Log Files";
            m_szParamFilesPath = m_szInstallPath + directorySeparatorString + "Param Files";
            m_szSourceFilesPath = m_szInstallPath + directorySeparatorString + "Source Files";
        }
        #region data members

        private String m_szInstallPath;
        private String m_szReferenceFilesPath;
        private String m_szLogFilesPath;
        private String m_szParamFilesPath;
        private String m_szSourceFilesPath;
        
        #endregion
    }
}
