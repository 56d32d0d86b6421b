// Example host: does the part of the program that loads this plug-in, through the real classes
// and the designer stand-in from stubs/, which keeps universes in the current folder.
using System;
using System.IO;
using BusinessObjects.Bridges.Common.DesignerSdkWrapper;
using BusinessObjects.Bridges.Common.Parser;
using BusinessObjects.Bridges.Plugin.Common.Tools;
using BusinessObjects.Bridges.Plugin.CWM.Relational.OWB.UniverseBuilderInterface;

namespace Example
{
    /// <summary>
    /// create FILE DATABASE UNIVERSE, or update FILE DATABASE UNIVERSE.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] aszArgs)
        {
            // Exactly four arguments are accepted: the mode ("create" or "update"), then the
            // export file, the database name and the universe name. Any other count or mode prints
            // the usage line and exits with code 1.
            if (aszArgs.Length != 4 || (aszArgs[0] != "create" && aszArgs[0] != "update"))
            {
                Console.WriteLine("usage: create|update FILE DATABASE UNIVERSE");
                return 1;
            }

            string szFile = aszArgs[1];
            string szDatabase = aszArgs[2];
            string szUniverse = aszArgs[3];
            // Universes and their correspondence files are read from and written to the current
            // working folder, so the program must be run from the folder that holds them.
            string szFolder = Directory.GetCurrentDirectory();
            // The connection name is derived from the database name; for example, database SALES
            // gives connection SALES_CONNECTION.
            string szConnection = szDatabase + "_CONNECTION";
            DesignerSdkWrapper oDesigner = new DesignerSdkWrapper(szFolder);
            // The designer must know the connection before a universe is built on it. The indexer
            // replaces any earlier entry of the same name.
            oDesigner.Connections[szConnection] = new DsConnection { Name = szConnection, Type = DsConnectionType.dsSQLConnection };

            PathConfiguration oConfiguration = new PathConfiguration();
            UniverseBuilder oBuilder = new UniverseBuilder(oConfiguration);
            // Each completed parsing step reports an integer percentage, which is printed as it
            // arrives.
            oBuilder.OnCompletedParseCWMFile += nPercent => Console.WriteLine("progress: {0}%", nPercent);
            BuildProperties oProperties = oBuilder.ActiveProperties;
            oProperties.CWMFile = szFile;
            oProperties.ActiveDatabase = szDatabase;
            oProperties.UniverseName = szUniverse;

            if (aszArgs[0] == "create")
            {
                bool bFound = false;
                // Every database in the export is printed. The |= keeps the loop going after a
                // match, so the full list is shown even when the requested name is found early.
                foreach (DatabaseProvider oDatabase in oBuilder.getDatabaseList(szFile))
                {
                    Console.WriteLine("database: " + oDatabase.Name);
                    bFound |= oDatabase.Name == szDatabase;
                }
                // A database name that is not in the export stops the run with code 1, before
                // anything is built.
                if (!bFound)
                {
                    Console.WriteLine("no database {0} in {1}", szDatabase, szFile);
                    return 1;
                }

                // The connection is set only on the create path; the update branch never sets it.
                oProperties.ActiveConnection = szConnection;
                oProperties.ActionType = BuildProperties.tActionType.CreateUniverse;
                // The export tree must be built before buildUniverse, which makes the universe
                // from it.
                oBuilder.createCWMTreeDataObjectForCreation(szFile, szDatabase);
                oBuilder.buildUniverse(oDesigner);
            }
            else
            {
                oProperties.ActionType = BuildProperties.tActionType.UpdateUniverse;
                // Update order matters: export tree, then universe and correspondence, then
                // comparison, then update. Each step works on what the previous one left in the
                // builder.
                oBuilder.createCWMTreeDataObjectForUpdate(szFile, szDatabase);
                // The same correspondence path is passed twice, so the file is read from and
                // written back to one place, next to the .unv file.
                string szCorrespFile = Path.Combine(szFolder, szUniverse + ".xml");
                // A false result means the universe could not be opened, for example when Name.unv
                // is missing from the folder. Action is the one derived from ActionType, UPDATE
                // here.
                if (!oBuilder.createBOTreeDataObjectForUpdate(szFile, Path.Combine(szFolder, szUniverse + ".unv"), szUniverse, szCorrespFile, szCorrespFile, oProperties.Action, oDesigner, oConfiguration.ReferenceFilesPath))
                {
                    Console.WriteLine("cannot open universe {0} in {1}", szUniverse, szFolder);
                    return 1;
                }

                // The comparison marks nodes of BOTreeDataObject. Tables and columns found only in
                // the universe become DELETED; tables and columns found only in the export are
                // added as NEW.
                oBuilder.compareCWM_To_Universe();
                foreach (TreeDataObject oTable in oBuilder.BOTreeDataObject.ChildNodes[0].ChildNodes)
                {
                    if (oTable.Status != TreeDataStatus.UNCHANGED)
                    {
                        Console.WriteLine("{0} table {1}", oTable.Status, oTable.Name);
                    }
                    // Columns are checked even when their table is UNCHANGED, because an unchanged
                    // table can still gain or lose columns.
                    foreach (TreeDataObject oColumn in oTable.ChildNodes)
                    {
                        if (oColumn.Status != TreeDataStatus.UNCHANGED)
                        {
                            Console.WriteLine("{0} column {1}.{2}", oColumn.Status, oTable.Name, oColumn.Name);
                        }
                    }
                }
                oBuilder.updateUniverse(oDesigner);
            }

            // ActiveUniverse is the universe just created or opened, and it is listed even when it
            // was not saved to disk.
            Console.WriteLine("universe {0} ({1}):", oDesigner.ActiveUniverse.Name, oDesigner.ActiveUniverse.FileName);
            foreach (DsClass oClass in oDesigner.ActiveUniverse.Classes)
            {
                Console.WriteLine("  class " + oClass.Name);
                foreach (DsObject oObject in oClass.Objects)
                {
                    Console.WriteLine("    object {0} = {1}", oObject.Name, oObject.Select);
                }
            }
            return 0;
        }
    }
}
