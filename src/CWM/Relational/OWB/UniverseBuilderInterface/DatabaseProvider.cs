/*
 * Keeps a list of database names found in a CWM file. DatabaseProvider wraps a single mutable
 * name. DatabaseProviderCollection is a typed wrapper over CollectionBase: Add returns the same
 * object it stores, and the indexer casts with "as", which gives null for any item that is not a
 * DatabaseProvider.
 */
using System.Collections.Generic;
using BusinessObjects.Bridges.Common.DesignerSdkWrapper;
using BusinessObjects.Bridges.Plugin.Common.Tools;
using BusinessObjects.Bridges.Plugin.Common.Tools.Exceptions;
using BusinessObjects.Bridges.Common.Parser;

namespace BusinessObjects.Bridges.Plugin.CWM.Relational.OWB.UniverseBuilderInterface
{
    public class DatabaseProvider
    {
        private string m_szName;

        public DatabaseProvider(string name)
        {
            m_szName = name;
        }

        public string Name
        {
            get { return m_szName; }
            set { m_szName = value; }
        }

    }

    public class DatabaseProviderCollection : System.Collections.CollectionBase
    {
        public DatabaseProviderCollection()
            : base()
        {
        }

        public DatabaseProvider Add(DatabaseProvider oDatabase)
        {
            this.List.Add(oDatabase);
            return oDatabase;
        }

        public DatabaseProvider this[int index]
        {
            get
            {
                return this.List[index] as DatabaseProvider;
            }

            set
            {
                this.List[index] = value;
            }
        }


    }
}
