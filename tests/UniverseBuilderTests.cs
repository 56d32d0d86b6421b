using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusinessObjects.Bridges.Common.DesignerSdkWrapper;
using BusinessObjects.Bridges.Common.Parser;
using BusinessObjects.Bridges.Plugin.Common.Tools;
using BusinessObjects.Bridges.Plugin.CWM.Relational.OWB.UniverseBuilderInterface;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives UniverseBuilder as the example does, on the sample exports, with the designer
    /// stand-in keeping its universes in a folder of each test's own.
    /// </summary>
    public class UniverseBuilderTests : IDisposable
    {
        /// <summary>
        /// This is the expected shape of database SALES in sales.xmi: tables in file order, each
        /// with its columns in order. Every node is UNCHANGED, so no status suffixes appear.
        /// </summary>
        private const string SALES_TREE = "CUSTOMERS(CUSTOMER_ID,NAME,CITY) ORDERS(ORDER_ID,CUSTOMER_ID,AMOUNT)";
        /// <summary>
        /// The path climbs from the test binary's folder to the folder that holds example/, so the
        /// tests depend on that layout.
        /// </summary>
        private static readonly string s_szSales = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "example", "sales.xmi");
        private static readonly string s_szSalesV2 = s_szSales.Replace("sales.xmi", "sales-v2.xmi");
        /// <summary>
        /// Each test class instance gets its own unique folder, and Dispose deletes it recursively,
        /// with everything the designer wrote.
        /// </summary>
        private readonly string m_szFolder = Directory.CreateTempSubdirectory().FullName;
        private readonly DesignerSdkWrapper m_oDesigner;

        public UniverseBuilderTests()
        {
            this.m_oDesigner = new DesignerSdkWrapper(this.m_szFolder);
            // Type is not set here, so it takes the enum's default value, dsSQLConnection.
            this.m_oDesigner.Connections["SALES_CONNECTION"] = new DsConnection { Name = "SALES_CONNECTION" };
        }

        public void Dispose()
        {
            Directory.Delete(this.m_szFolder, true);
        }

        [Fact]
        public void getDatabaseList_lists_the_databases_and_nothing_for_a_bad_file()
        {
            UniverseBuilder oBuilder = new UniverseBuilder(new PathConfiguration());
            // Assert.Equal compares the names in sequence, so both the names and the order SALES
            // then HR are checked.
            Assert.Equal(new[] { "SALES", "HR" }, oBuilder.getDatabaseList(s_szSales).Cast<DatabaseProvider>().Select(oDatabase => oDatabase.Name));

            string szFile = Path.Combine(this.m_szFolder, "bad.xmi");
            // Truncated XML is not well-formed, and an empty list is expected rather than an
            // exception.
            File.WriteAllText(szFile, "<XMI><XMI.content>");
            Assert.Empty(oBuilder.getDatabaseList(szFile));
            // This file is well-formed and holds a package, but its root is not XMI, and again an
            // empty list is expected.
            File.WriteAllText(szFile, "<Other xmlns:CWM='x'><XMI.content><CWM:Package name='A'/></XMI.content></Other>");
            Assert.Empty(oBuilder.getDatabaseList(szFile));
        }

        [Fact]
        public void createCWMTreeDataObjectForCreation_builds_the_database_once_with_progress()
        {
            UniverseBuilder oBuilder = new UniverseBuilder(new PathConfiguration());
            List<int> anPercent = new List<int>();
            oBuilder.OnCompletedParseCWMFile += anPercent.Add;
            oBuilder.createCWMTreeDataObjectForCreation(s_szSales, "SALES");
            // Parsing twice must still leave a single database node, so the second call replaces
            // the tree rather than appending to it. The progress sequence 5, 20, 40, 60, 100 is
            // expected once per call.
            oBuilder.createCWMTreeDataObjectForCreation(s_szSales, "SALES");

            Assert.Equal(SALES_TREE, describe(Assert.Single(oBuilder.CWMTreeDataObject.ChildNodes)));
            Assert.Equal(new[] { 5, 20, 40, 60, 100, 5, 20, 40, 60, 100 }, anPercent);
        }

        [Fact]
        public void buildUniverse_makes_a_class_per_table_and_saves_only_when_automatic()
        {
            // With automatic saving off, no file is written, but the designer's active universe
            // still holds the built classes.
            this.create(false);
            Assert.False(File.Exists(this.universeFile()));
            Assert.Equal(SALES_TREE, describe(this.m_oDesigner.ActiveUniverse));

            this.create(true);
            // A fresh designer reads the file back, which proves the saved contents and not just
            // the in-memory state.
            Assert.Equal(SALES_TREE, describe(new DesignerSdkWrapper(this.m_szFolder).openUniverse(this.universeFile())));
        }

        [Fact]
        public void createBOTreeDataObjectForUpdate_fails_on_a_missing_universe_and_reads_an_existing_one()
        {
            this.create(true);
            // "before" is a sentinel value. A failed open must leave ActiveConnection untouched.
            UniverseBuilder oBuilder = this.openForUpdate(Path.Combine(this.m_szFolder, "Missing.unv"), false);
            Assert.Equal("before", oBuilder.ActiveProperties.ActiveConnection);

            oBuilder = this.openForUpdate(this.universeFile(), true);
            // After a successful open, the connection comes from the universe, which was built on
            // SALES_CONNECTION.
            Assert.Equal("SALES_CONNECTION", oBuilder.ActiveProperties.ActiveConnection);
            Assert.Equal(SALES_TREE, describe(oBuilder.BOTreeDataObject.ChildNodes[0]));
            // Sales.xml did not exist before this open, so it is expected to be created here.
            Assert.True(File.Exists(Path.Combine(this.m_szFolder, "Sales.xml")));
        }

        [Fact]
        public void compareCWM_To_Universe_marks_new_and_deleted_tables_and_columns()
        {
            this.create(true);
            UniverseBuilder oBuilder = this.openForUpdate(this.universeFile(), true);
            oBuilder.compareCWM_To_Universe();
            // sales-v2.xmi drops CITY, adds ORDER_DATE to ORDERS, and adds table PRODUCTS. Added
            // nodes go after existing ones, and every child of a new table is also NEW.
            Assert.Equal("CUSTOMERS(CUSTOMER_ID,NAME,CITY:DELETED) ORDERS(ORDER_ID,CUSTOMER_ID,AMOUNT,ORDER_DATE:NEW) PRODUCTS:NEW(PRODUCT_ID:NEW,NAME:NEW)", describe(oBuilder.BOTreeDataObject.ChildNodes[0]));
        }

        [Fact]
        public void updateUniverse_saves_the_changes_and_the_next_update_reads_them()
        {
            // After the update, CITY is gone, ORDER_DATE sits at the end of ORDERS, and PRODUCTS
            // is the last class.
            const string UPDATED_TREE = "CUSTOMERS(CUSTOMER_ID,NAME) ORDERS(ORDER_ID,CUSTOMER_ID,AMOUNT,ORDER_DATE) PRODUCTS(PRODUCT_ID,NAME)";
            this.create(true);
            UniverseBuilder oBuilder = this.openForUpdate(this.universeFile(), true);
            oBuilder.compareCWM_To_Universe();
            oBuilder.updateUniverse(this.m_oDesigner);
            // The universe is reopened from disk with a fresh designer, so the check covers what
            // was saved, not what is in memory.
            Assert.Equal(UPDATED_TREE, describe(new DesignerSdkWrapper(this.m_szFolder).openUniverse(this.universeFile())));

            // The correspondence file now exists and is brought in line with the universe.
            Assert.Equal(UPDATED_TREE, describe(this.openForUpdate(this.universeFile(), true).BOTreeDataObject.ChildNodes[0]));
        }

        [Fact]
        public void BuildProperties_maps_its_options_and_defaults_to_the_configured_folders()
        {
            BuildProperties oProperties = new BuildProperties(new PathConfiguration());
            // Only UpdateUniverse maps to "UPDATE"; the default, ExportUniverse and CreateUniverse
            // all give "CREATE".
            Assert.Equal("CREATE", oProperties.Action);
            oProperties.ActionType = BuildProperties.tActionType.UpdateUniverse;
            Assert.Equal("UPDATE", oProperties.Action);
            oProperties.ActionType = BuildProperties.tActionType.ExportUniverse;
            Assert.Equal("CREATE", oProperties.Action);
            oProperties.ActionType = BuildProperties.tActionType.CreateUniverse;
            Assert.Equal("CREATE", oProperties.Action);

            // The defaults are automatic saving and no check for an existing universe. Turning
            // each flag over switches its option.
            Assert.Equal("AUTO", oProperties.getSaveUniverseOption());
            Assert.Equal(CWMDocument.eOptionUniverse.NO_CHECK_EXISTING_UNIVERSE, oProperties.getCreateUpdateUniverseOption());
            oProperties.SaveUniverseAutomatically = false;
            oProperties.ReplaceExistingUniverse = true;
            Assert.Equal("MAN", oProperties.getSaveUniverseOption());
            Assert.Equal(CWMDocument.eOptionUniverse.REPLACE_EXISTING_UNIVERSE, oProperties.getCreateUpdateUniverseOption());

            string szFolder = Path.GetDirectoryName(typeof(BuildProperties).Assembly.Location);
            // Both paths sit under the folder of the assembly that holds BuildProperties. The
            // parameter file name is joined with a literal backslash, and the expected string
            // matches only that form.
            Assert.Equal(Path.Combine(szFolder, "Param Files") + @"\param.xml", oProperties.ParameterFile);
            Assert.Equal(Path.Combine(szFolder, "Log Files"), oProperties.TracesDirectory);
        }

        #region "helpers"

        private string universeFile()
        {
            return Path.Combine(this.m_szFolder, "Sales.unv");
        }

        private UniverseBuilder newBuilder(BuildProperties.tActionType eAction, string szConnection)
        {
            // Connection and action are the only settings that vary between tests; the database
            // and universe names are always SALES and Sales.
            UniverseBuilder oBuilder = new UniverseBuilder(new PathConfiguration());
            oBuilder.ActiveProperties.ActiveDatabase = "SALES";
            oBuilder.ActiveProperties.UniverseName = "Sales";
            oBuilder.ActiveProperties.ActiveConnection = szConnection;
            oBuilder.ActiveProperties.ActionType = eAction;
            return oBuilder;
        }

        private void create(bool bSave)
        {
            UniverseBuilder oBuilder = this.newBuilder(BuildProperties.tActionType.CreateUniverse, "SALES_CONNECTION");
            oBuilder.ActiveProperties.CWMFile = s_szSales;
            oBuilder.ActiveProperties.SaveUniverseAutomatically = bSave;
            oBuilder.createCWMTreeDataObjectForCreation(s_szSales, "SALES");
            oBuilder.buildUniverse(this.m_oDesigner);
        }

        /// <summary>
        /// Builds the update tree from sales-v2.xmi and opens szUniverseFile, with Sales.xml as
        /// the correspondence file.
        /// </summary>
        private UniverseBuilder openForUpdate(string szUniverseFile, bool bOpens)
        {
            UniverseBuilder oBuilder = this.newBuilder(BuildProperties.tActionType.UpdateUniverse, "before");
            oBuilder.createCWMTreeDataObjectForUpdate(s_szSalesV2, "SALES");
            string szCorrespFile = Path.Combine(this.m_szFolder, "Sales.xml");
            // An empty reference files path is passed. The open's boolean result is asserted here,
            // so every caller also checks whether the open succeeded.
            Assert.Equal(bOpens, oBuilder.createBOTreeDataObjectForUpdate(s_szSalesV2, szUniverseFile, "Sales", szCorrespFile, szCorrespFile, "UPDATE", this.m_oDesigner, ""));
            return oBuilder;
        }

        private static string describe(TreeDataObject oNode)
        {
            // Only two levels are flattened: the node's children as tables, and their children as
            // columns, joined with spaces and commas.
            return string.Join(" ", oNode.ChildNodes.Select(oTable => nameOf(oTable) + "(" + string.Join(",", oTable.ChildNodes.Select(nameOf)) + ")"));
        }

        private static string nameOf(TreeDataObject oNode)
        {
            // UNCHANGED nodes print as their bare name, and any other status is appended; for
            // example, CITY with DELETED prints "CITY:DELETED".
            return oNode.Status == TreeDataStatus.UNCHANGED ? oNode.Name : oNode.Name + ":" + oNode.Status;
        }

        /// <summary>
        /// Checks that each object selects its class's table and column, and lists the classes.
        /// </summary>
        private static string describe(DsUniverse oUniverse)
        {
            // Each object's Select must equal Class.Object. This ties class names to tables and
            // object names to columns before the universe is flattened into the same format as a
            // tree.
            Assert.All(oUniverse.Classes, oClass => Assert.All(oClass.Objects, oObject => Assert.Equal(oClass.Name + "." + oObject.Name, oObject.Select)));
            return string.Join(" ", oUniverse.Classes.Select(oClass => oClass.Name + "(" + string.Join(",", oClass.Objects.Select(oObject => oObject.Name)) + ")"));
        }

        #endregion
    }
}
